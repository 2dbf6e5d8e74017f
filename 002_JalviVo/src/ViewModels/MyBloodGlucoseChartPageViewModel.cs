namespace JalviVo.ViewModels
{
    using System.Collections.Generic;
    using System.Linq;
    using Helpers;
    using Models;
    using Prism.Navigation;
    using Prism.Services;
    using Realms;

    /// <summary>
    /// The user's blood glucose readings split by test state, one chart series each, shared like
    /// the continuous chart.
    /// </summary>
    public class MyBloodGlucoseChartPageViewModel : CGMChartPageViewModel
    {
        private IList<BloodGlucose> _beforeBfBloodGlucoses;
        private IList<BloodGlucose> _afterBfBloodGlucoses;
        private IList<BloodGlucose> _beforeLunchBloodGlucoses;
        private IList<BloodGlucose> _afterLunchBloodGlucoses;
        private IList<BloodGlucose> _beforeDinnerBloodGlucoses;
        private IList<BloodGlucose> _afterDinnerBloodGlucoses;
        private IList<BloodGlucose> _otherBloodGlucoses;
        private IList<BloodGlucose> _hbA1cBloodGlucoses;

        public MyBloodGlucoseChartPageViewModel(INavigationService navigationService,
            IPageDialogService pageDialogService, IDeviceService deviceService)
            : base(navigationService, pageDialogService, deviceService)
        {
        }

        public IList<BloodGlucose> BeforeBfBloodGlucoses { get => _beforeBfBloodGlucoses; set => SetProperty(ref _beforeBfBloodGlucoses, value); }
        public IList<BloodGlucose> AfterBfBloodGlucoses { get => _afterBfBloodGlucoses; set => SetProperty(ref _afterBfBloodGlucoses, value); }
        public IList<BloodGlucose> BeforeLunchBloodGlucoses { get => _beforeLunchBloodGlucoses; set => SetProperty(ref _beforeLunchBloodGlucoses, value); }
        public IList<BloodGlucose> AfterLunchBloodGlucoses { get => _afterLunchBloodGlucoses; set => SetProperty(ref _afterLunchBloodGlucoses, value); }
        public IList<BloodGlucose> BeforeDinnerBloodGlucoses { get => _beforeDinnerBloodGlucoses; set => SetProperty(ref _beforeDinnerBloodGlucoses, value); }
        public IList<BloodGlucose> AfterDinnerBloodGlucoses { get => _afterDinnerBloodGlucoses; set => SetProperty(ref _afterDinnerBloodGlucoses, value); }
        public IList<BloodGlucose> OtherBloodGlucoses { get => _otherBloodGlucoses; set => SetProperty(ref _otherBloodGlucoses, value); }
        public IList<BloodGlucose> HbA1cBloodGlucoses { get => _hbA1cBloodGlucoses; set => SetProperty(ref _hbA1cBloodGlucoses, value); }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // The base list leaves HbA1c out, so the split reads the readings again, oldest first.
            var bloodGlucoses = Realm.GetInstance(App.RealmConfiguration).All<BloodGlucose>()
                .Where(b => b.UserId == Settings.CurrentUserId && !b.IsDeleted)
                .OrderBy(b => b.TestDate).ToList();

            BeforeBfBloodGlucoses = bloodGlucoses.Where(b => b.TestState.Code == "101").ToList();
            AfterBfBloodGlucoses = bloodGlucoses.Where(b => b.TestState.Code == "201").ToList();
            BeforeLunchBloodGlucoses = bloodGlucoses.Where(b => b.TestState.Code == "301").ToList();
            AfterLunchBloodGlucoses = bloodGlucoses.Where(b => b.TestState.Code == "401").ToList();
            BeforeDinnerBloodGlucoses = bloodGlucoses.Where(b => b.TestState.Code == "501").ToList();
            AfterDinnerBloodGlucoses = bloodGlucoses.Where(b => b.TestState.Code == "601").ToList();
            OtherBloodGlucoses = bloodGlucoses.Where(b => b.TestState.Code == "701").ToList();
            HbA1cBloodGlucoses = bloodGlucoses.Where(b => b.TestState.Code == "801").ToList();
        }
    }
}
