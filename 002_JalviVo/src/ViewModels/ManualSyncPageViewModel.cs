/*
 * Shows progress for a sync the user starts by hand. On arrival it runs the service sync with the
 * manual configuration and mirrors the service's percent-complete events into ProgressValue. A
 * label spins while IsBusy is true, and the page goes back once the sync ends, after an alert if
 * it failed. The handler attached in the constructor is detached in Destroy.
 */
using JalviVo.Helpers;
using JalviVo.Services;
using JalviVo.Strings;
using Prism.Navigation;
using Prism.Services;
using System.Threading.Tasks;

namespace JalviVo.ViewModels
{
    public class ManualSyncPageViewModel : ViewModelBase
    {
        private readonly SyncService _syncService;

        public ManualSyncPageViewModel(INavigationService navigationService,
                                       IPageDialogService pageDialogService,
                                       IDeviceService deviceService,
                                       SyncService syncService) : base(navigationService, pageDialogService, deviceService)
        {
            _syncService = syncService;
            _syncService.CompletedPercentChanged += SyncServiceOnCompletedPercentChanged;
        }

        public override void Destroy()
        {
            base.Destroy();
            _syncService.CompletedPercentChanged -= SyncServiceOnCompletedPercentChanged;
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // Not awaited, so the spinner runs beside the sync, adding 10 degrees every 100 ms and
            // wrapping at 360, e.g. 350 becomes 0. The loop exits at the first check that finds
            // IsBusy false, so it never turns if IsBusy is already false.
            Task.Run(async () =>
            {
                while (IsBusy)
                {
                    SyncLabelRotation = (SyncLabelRotation + 10) % 360;
                    await Task.Delay(100);
                }
            });
            // A false result shows the alert, then resets the spinner and the bar to 0; on success
            // or failure the page then goes back.
            if (!await _syncService.SyncWithServerAsync(SyncConfigurations.ManualSyncConfig))
            {
                await _pageDialogService.DisplayAlertAsync(null, Resources.SyncFailed, Resources.Ok);
                SyncLabelRotation = 0;
                ProgressValue = 0;
            }

            await _navigationService.GoBackAsync();
        }

        private void SyncServiceOnCompletedPercentChanged(object sender, PercentChangedEventArgs percentChangedEventArgs)
        {
            ProgressValue = percentChangedEventArgs.CompletedPercent;
        }

        private int _progressValue;
        public int ProgressValue
        {
            get => _progressValue;
            set
            {
                if (_progressValue == value)
                    return;
                SetProperty(ref _progressValue, value);
                OnPropertyChanged();
            }
        }

        private int _syncLabelRotation;
        public int SyncLabelRotation
        {
            get => _syncLabelRotation ;
            set
            {
                if (_syncLabelRotation == value)
                    return;
                SetProperty(ref _syncLabelRotation, value);
                OnPropertyChanged();
            }
        }
    }
}
