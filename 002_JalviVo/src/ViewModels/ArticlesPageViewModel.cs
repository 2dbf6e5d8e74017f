/*
 * Shows the non-deleted knowledge articles filtered by an applied title term and article type,
 * with the highest Version first. Every filter change goes through
 * UpdateKnowledgesWithApplingSearchFilters, which stores the filters, queries Realm again and
 * replaces the contents of Knowledges in place. The search button forwards the applied filters so
 * the search screen starts from them. A back arrival carrying its results applies them. Tapping an
 * item opens ShowArticlePage with that item.
 */
using MvvmHelpers;
using Prism.Commands;
using Prism.Logging;
using Prism.Navigation;
using Prism.Services;
using System;
using Syncfusion.ListView.XForms;
using Realms;
using System.Linq;
using System.Collections.Generic;
using JalviVo.Models;
using Microsoft.AppCenter.Crashes;
using JalviVo.Helpers;

namespace JalviVo.ViewModels
{
	public class ArticlesPageViewModel : ViewModelBase
    {
        private readonly ILogger _logger;
        private readonly Realm _realm;
        private ObservableRangeCollection<Knowledge> _knowledges;
		private string _appliedArticleTitleSearchTerm;
		private KnowledgeType _appliedSearchArticleType;
		private DelegateCommand _clearAppliedSearchArticleTypeCommand;
		private DelegateCommand _clearAppliedArticleTitleSearchTermCommand;

		public ArticlesPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IDeviceService deviceService, ILogger logger)
            : base(navigationService, pageDialogService, deviceService)
        {
            _logger = logger;
            _realm = Realm.GetInstance(App.RealmConfiguration);
            Knowledges = new ObservableRangeCollection<Knowledge>();

            ShowSearchPopupCommand = new DelegateCommand(NavigateToArticleSearchPageAsync);
            // ItemData is the tapped Knowledge, and it is passed under the "Article" key.
            ShowArticleCommand = new DelegateCommand<ItemTappedEventArgs>(async (args) =>
            {
                var navigationParameters = new NavigationParameters
                    {
                        { "Article", args.ItemData }
                    };
                await _navigationService.NavigateAsync("ShowArticlePage", navigationParameters);
            });
        }

        private async void NavigateToArticleSearchPageAsync()
		{
			// Both keys are sent even when they are empty or null, and the search screen pre-fills
			// from whichever are set.
			var parameters = new NavigationParameters
			{
				{ "ArticleTitle", AppliedArticleTitleSearchTerm },
				{ "ArticleType", AppliedSearchArticleType }
			};

			await _navigationService.NavigateAsync("ArticleSearchPage", parameters);
        }

		/// <summary>
		/// The applied properties are set before the query, so HasAnyFilters and the clear commands
		/// are notified even if the query later throws. For example, ("abc", null) keeps the
		/// non-deleted articles whose Title contains "abc", with no type condition.
		/// </summary>
		private void UpdateKnowledgesWithApplingSearchFilters(string articleTitle, KnowledgeType articleType)
		{
			AppliedArticleTitleSearchTerm = articleTitle;
			AppliedSearchArticleType = articleType;

			var filteredKnowledges = _realm.All<Knowledge>().Where(k => !k.IsDeleted);

			// A term of only spaces is still stored and counts for HasAnyFilters, but it adds no
			// title condition.
			if (!string.IsNullOrWhiteSpace(AppliedArticleTitleSearchTerm))
			{
				filteredKnowledges = filteredKnowledges.Where(k => k.Title.Contains(AppliedArticleTitleSearchTerm));
			}

			if (AppliedSearchArticleType != null)
			{
				filteredKnowledges = filteredKnowledges.Where(k => k.KnowledgeTypeId == AppliedSearchArticleType.Id);
			}

			try
			{
				// The query runs at ToList, so a failure is caught here. The error is reported to
				// App Center with the current user id, and Knowledges keeps its previous items.
				var resultedKnowledges = filteredKnowledges.OrderByDescending(k => k.Version).ToList();
				// The collection instance stays the same, so the Knowledges setter and its
				// notifications are not involved.
				Knowledges.ReplaceRange(resultedKnowledges);
			}
			catch (Exception e)
			{
				Crashes.TrackError(e, new Dictionary<string, string> { { "UserId", Settings.CurrentUserId } });
			}
		}

        public ObservableRangeCollection<Knowledge> Knowledges
        {
            get { return _knowledges; }
			set 
			{
				// The collection is compared by reference, so assigning the same instance raises
				// nothing.
				if (object.Equals(Knowledges, value))
				{
					return;
				}

				SetProperty(ref _knowledges, value);
				OnPropertyChanged(nameof(ClearAppliedSearchArticleTypeCommand));
				OnPropertyChanged(nameof(ClearAppliedArticleTitleSearchTermCommand));
				OnPropertyChanged();
			}
        }

		/// <summary>
		/// This property has no backing field. The two applied-filter setters raise its change
		/// notification.
		/// </summary>
		public bool HasAnyFilters
		{ 
			get => (_appliedSearchArticleType != null) || (!string.IsNullOrEmpty(_appliedArticleTitleSearchTerm));
		}

		public string AppliedArticleTitleSearchTerm
		{
			get => _appliedArticleTitleSearchTerm;
			set
			{
				if (string.Equals(_appliedArticleTitleSearchTerm, value, System.StringComparison.Ordinal))
				{
					return;
				}

				SetProperty(ref _appliedArticleTitleSearchTerm, value);

				// HasAnyFilters and the commands raise no notifications of their own, so bindings
				// on them refresh only from here.
				OnPropertyChanged(nameof(HasAnyFilters));
				OnPropertyChanged(nameof(ClearAppliedSearchArticleTypeCommand));
				OnPropertyChanged(nameof(ClearAppliedArticleTitleSearchTermCommand));
				OnPropertyChanged();
			}
		}

		public KnowledgeType AppliedSearchArticleType
		{
			get => _appliedSearchArticleType;
			set
			{
				if (Equals(_appliedSearchArticleType, value))
				{
					return;
				}

				SetProperty(ref _appliedSearchArticleType, value);

				OnPropertyChanged(nameof(HasAnyFilters));
				OnPropertyChanged(nameof(ClearAppliedSearchArticleTypeCommand));
				OnPropertyChanged(nameof(ClearAppliedArticleTitleSearchTermCommand));
				OnPropertyChanged();
			}
		}

		public override void OnNavigatedTo(INavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);

			// A back arrival with the search results applies them; a cancel flag, or a return
			// from an article, keeps the filters. Any other arrival resets both filters.
			if (parameters.GetNavigationMode() == NavigationMode.Back)
			{
				if (parameters.ContainsKey("Cancelled") || !parameters.ContainsKey("ArticleTitle"))
				{
					return;
				}

				// The search screen sends both keys on every non-cancel return.
				var articleTitle = (string)parameters["ArticleTitle"];
				// A null type here means no type filter.
				var articleType = (KnowledgeType)parameters["ArticleType"];

				UpdateKnowledgesWithApplingSearchFilters(articleTitle, articleType);
			}
			else
			{
				// For example, a first open passes "" and null, which lists every non-deleted
				// article.
				UpdateKnowledgesWithApplingSearchFilters(string.Empty, null);
			}
		}

		public DelegateCommand ShowSearchPopupCommand
        {
            get;
            private set;
        }

        public DelegateCommand<ItemTappedEventArgs> ShowArticleCommand
        {
            get;
            private set;
        }

		public DelegateCommand ClearAppliedSearchArticleTypeCommand =>
			_clearAppliedSearchArticleTypeCommand ??
			(_clearAppliedSearchArticleTypeCommand = new DelegateCommand(ExecuteClearAppliedSearchArticleTypeCommand));

		void ExecuteClearAppliedSearchArticleTypeCommand()
		{
			// The title term is kept, and the list is queried again without the type condition.
			UpdateKnowledgesWithApplingSearchFilters(AppliedArticleTitleSearchTerm, null);
		}

		public DelegateCommand ClearAppliedArticleTitleSearchTermCommand =>
			_clearAppliedArticleTitleSearchTermCommand ??
			(_clearAppliedArticleTitleSearchTermCommand = new DelegateCommand(ExecuteClearAppliedArticleTitleSearchTermCommand));

		void ExecuteClearAppliedArticleTitleSearchTermCommand()
		{
			// The type is kept, and the list is queried again without the title condition.
			UpdateKnowledgesWithApplingSearchFilters(string.Empty, AppliedSearchArticleType);
		}
    }
}
