using JalviVo.Models;
using MvvmHelpers;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace JalviVo.ViewModels
{
    /// <summary>
    /// No state or commands; only passes its services to the base view model.
    /// </summary>
    public class AllChartsOverviewPageViewModel : ViewModelBase
    {
        public AllChartsOverviewPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IDeviceService deviceService) : base(navigationService, pageDialogService, deviceService)
        {
        }
    }
}
