/*
 * Supplies a chart page with the current user's live blood pressure records in oldest-first order,
 * plus a fixed list of five chart-type labels. The records are reloaded from Realm each time the
 * page is navigated to, and BloodPressures is replaced as a whole list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JalviVo.Helpers;
using JalviVo.Models;
using Prism.Navigation;
using Prism.Services;
using Realms;

namespace JalviVo.ViewModels
{
    public class BloodPressureChartPageViewModel : ViewModelBase
    {
        private readonly Realm _realm;
        public BloodPressureChartPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
            IDeviceService deviceService) : base(navigationService, pageDialogService, deviceService)
        {
            _realm = Realm.GetInstance(App.RealmConfiguration);
            // Five fixed chart-type labels, created once when the view model is constructed.
            BloodPressureChartTypes = new ObservableCollection<string>() { "ستونی", "میله ای", "دایره ای", "سطحی", "خطی" };
        }

        private void UpdateBloodPressures()
        {
            // Sorted by ascending TestDate, unlike the overview pages, so a chart reads from
            // oldest to newest. Each call assigns a new list instance, which fails the Equals
            // check in the setter and therefore raises a change.
            BloodPressures = _realm.All<BloodPressure>()
                .Where(b => b.UserId == Settings.CurrentUserId && !b.IsDeleted)
                .OrderBy(b => b.TestDate)
                .ToList();
        }

        private ObservableCollection<string> _bloodPressureChartTypes;

        public ObservableCollection<string> BloodPressureChartTypes
        {
            get => _bloodPressureChartTypes;
            set
            {
                if (Equals(BloodPressureChartTypes, value))
                    return;
                SetProperty(ref _bloodPressureChartTypes, value);
                OnPropertyChanged();
            }
        }

        private IList<BloodPressure> _bloodPressures;

        public IList<BloodPressure> BloodPressures
        {
            get => _bloodPressures;
            set
            {
                if (Equals(BloodPressures, value))
                    return;
                SetProperty(ref _bloodPressures, value);
                OnPropertyChanged();
            }
        }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            UpdateBloodPressures();
        }
    }
}
