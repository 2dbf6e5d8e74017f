/*
 * Loads the signed-in user's stored weight records from a Realm database each time the page is
 * navigated to, and exposes them to the view as a date-ordered collection, along with four fixed
 * chart-type labels for selection.
 */
using JalviVo.Helpers;
using JalviVo.Models;
using MvvmHelpers;
using Prism.Navigation;
using Prism.Services;
using Realms;
using System.Collections.ObjectModel;
using System.Linq;

namespace JalviVo.ViewModels
{
    public class WeightChartPageViewModel : ViewModelBase
    {
        private ObservableRangeCollection<Weight> _weights;
        private ObservableCollection<string> _weightChartTypes;

        /// <summary>
        /// Opened when the view model is constructed, using the app-wide configuration, and reused
        /// by every reload.
        /// </summary>
        private readonly Realm _realm = Realm.GetInstance(App.RealmConfiguration);

        public WeightChartPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
            IDeviceService deviceService) : base(navigationService, pageDialogService, deviceService)
        {
            WeightChartTypes = new ObservableCollection<string> { "ستونی", "میله ای", "سطحی", "خطی" };
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // Reloading on each arrival picks up weights added or deleted while the page was away.
            UpdateWeights();
        }

        private void UpdateWeights()
        {
            // Keeps only the current user's non-deleted entries, oldest measurement first; ToList
            // copies the results into a list before wrapping.
            var weights = _realm.All<Weight>().Where(w => w.UserId == Settings.CurrentUserId && !w.IsDeleted)
                .OrderBy(w => w.MeasuermentDate).ToList();

            Weights = new ObservableRangeCollection<Weight>(weights);
        }

        public ObservableRangeCollection<Weight> Weights
        {
            get => _weights;
            set
            {
                // Collections compare by reference here, so each newly built collection from
                // UpdateWeights replaces the old one.
                if (Equals(Weights, value)) return;
                SetProperty(ref _weights, value);
                OnPropertyChanged();
            }
        }

        public ObservableCollection<string> WeightChartTypes
        {
            get => _weightChartTypes;
            set
            {
                if (Equals(WeightChartTypes, value)) return;
                SetProperty(ref _weightChartTypes, value);
                OnPropertyChanged();
            }
        }
    }
}
