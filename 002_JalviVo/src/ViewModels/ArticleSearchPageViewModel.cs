/*
 * Edits the article list's search filters, a title term and an article type, and hands them back
 * to the screen that opened it. Each arrival reloads the non-deleted knowledge types from the
 * Realm database and then pre-fills both filters from the navigation parameters. The two clear
 * commands reset one filter each. Applying goes back with both values, and cancelling goes back
 * with only a Cancelled flag.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Realms;
using JalviVo.Models;

namespace JalviVo.ViewModels
{
	public class ArticleSearchPageViewModel : ValidationBase
	{
		private readonly Realm _realm;
		private string _articleTitleSearchTerm;
		private List<KnowledgeType> _articleTypes;
		private KnowledgeType _searchArticleType;
		private DelegateCommand _clearSearchArticleTypeCommand;
		private DelegateCommand _clearArticleTitleSearchTermCommand;
		private DelegateCommand _applySearchFiltersCommand;
		private DelegateCommand _cancelCommand;

		public ArticleSearchPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IDeviceService deviceService)
		   : base(navigationService, pageDialogService, deviceService)
		{
			_realm = Realm.GetInstance(App.RealmConfiguration);
		}

		public override void OnNavigatedTo(INavigationParameters parameters)
		{
			base.OnNavigatedTo(parameters);

			// The list is rebuilt on every arrival, and it must be loaded before the ArticleType
			// lookup below, because that lookup searches it.
			ArticleTypes = _realm.All<KnowledgeType>().Where(k => !k.IsDeleted).ToList();

			if (parameters.ContainsKey("ArticleTitle"))
			{
				ArticleTitleSearchTerm = (string)parameters["ArticleTitle"];
			}

			if (parameters.ContainsKey("ArticleType"))
			{
				var articleType = (KnowledgeType)parameters["ArticleType"];

				if (articleType != null)
				{
					// The passed type is matched by Id, so the selected value is an element of
					// ArticleTypes and not the passed-in object. If no loaded type has that Id,
					// for example because it was deleted, ?? keeps the current selection.
					SearchArticleType = ArticleTypes.FirstOrDefault(t => t.Id == articleType.Id) ?? SearchArticleType;
				}
			}
		}

		public string ArticleTitleSearchTerm
		{
			get => _articleTitleSearchTerm;
			set
			{
				// With ordinal comparison, null equals null but "" does not equal null, so
				// clearing a null term to "" still notifies.
				if (string.Equals(_articleTitleSearchTerm, value, System.StringComparison.Ordinal))
				{
					return;
				}

				SetProperty(ref _articleTitleSearchTerm, value);
				OnPropertyChanged();
			}
		}

		public List<KnowledgeType> ArticleTypes
		{
			get => _articleTypes;
			set
			{
				// List equality is by reference, so the new list from each arrival always passes
				// this check.
				if (Equals(ArticleTypes, value))
				{
					return;
				}

				SetProperty(ref _articleTypes, value);
				OnPropertyChanged();
			}
		}

		public KnowledgeType SearchArticleType
		{
			get => _searchArticleType;
			set
			{
				if (Equals(_searchArticleType, value))
				{
					return;
				}

				SetProperty(ref _searchArticleType, value);
				OnPropertyChanged();
			}
		}

		public DelegateCommand ClearSearchArticleTypeCommand =>
			_clearSearchArticleTypeCommand ??
			(_clearSearchArticleTypeCommand = new DelegateCommand(ExecuteClearSearchArticleType));

		void ExecuteClearSearchArticleType()
		{
			// Null means the list screen adds no type condition.
			SearchArticleType = null;
		}

		public DelegateCommand ClearArticleTitleSearchTermCommand =>
			_clearArticleTitleSearchTermCommand ??
			(_clearArticleTitleSearchTermCommand = new DelegateCommand(ExecuteClearArticleTitleSearchTerm));

		void ExecuteClearArticleTitleSearchTerm()
		{
			// An empty term adds no title condition on the list screen, the same as null.
			ArticleTitleSearchTerm = string.Empty;
		}

		public DelegateCommand ApplySearchFiltersCommand =>
			_applySearchFiltersCommand ??
			(_applySearchFiltersCommand = new DelegateCommand(ExecuteApplySearchFiltersCommand));

		/// <summary>
		/// Both keys are always sent, even when null or empty, because the list screen takes a
		/// back navigation without them for one that keeps its filters.
		/// </summary>
		async void ExecuteApplySearchFiltersCommand()
		{
			var parameters = new NavigationParameters
			{
				{ "ArticleTitle", ArticleTitleSearchTerm },
				{ "ArticleType", SearchArticleType }
			};

			await _navigationService.GoBackAsync(parameters);
		}

		public DelegateCommand CancelCommand =>
			_cancelCommand ??
			(_cancelCommand = new DelegateCommand(ExecuteCancelCommand));

		async void ExecuteCancelCommand()
		{
			// The query string yields a "Cancelled" key, and the list screen only checks that the
			// key is present.
			await _navigationService.GoBackAsync(new NavigationParameters("?Cancelled=true"));
		}
	}
}
