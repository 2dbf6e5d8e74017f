/*
 * Lists the orderable products from the local Realm database, sorted by title, and opens the
 * details page for the one tapped. The list is rebuilt on every arrival. Each stored device is
 * copied into a MedicalDeviceViewModel, and that copy is what gets passed on as a navigation
 * parameter.
 */
using System.Linq;
using JalviVo.Models;
using MvvmHelpers;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Realms;

namespace JalviVo.ViewModels
{
    /// <summary>
    /// The synced device catalogue's products that can be ordered; a tap opens the product.
    /// </summary>
    public class ProductsPageViewModel : ViewModelBase
    {
        private readonly Realm _realm;

        public ProductsPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
            IDeviceService deviceService)
            : base(navigationService, pageDialogService, deviceService)
        {
            _realm = Realm.GetInstance(App.RealmConfiguration);
            // The product is sent under the key that ProductDetailsPageViewModel reads.
            ShowProductCommand = new DelegateCommand<MedicalDeviceViewModel>(async product =>
                await _navigationService.NavigateAsync("ProductDetailsPage", new NavigationParameters { { "MedicalDevice", product } }));
        }

        public ObservableRangeCollection<MedicalDeviceViewModel> Products { get; } = new ObservableRangeCollection<MedicalDeviceViewModel>();

        public DelegateCommand<MedicalDeviceViewModel> ShowProductCommand { get; }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // ReplaceRange swaps the whole list in with a single change notification.
            Products.ReplaceRange(_realm.All<MedicalDevice>()
                .Where(d => !d.IsDeleted && d.IsAvailableToOrder)
                .OrderBy(d => d.Title)
                .ToList()
                .Select(d => new MedicalDeviceViewModel
                {
                    Id = d.Id,
                    Title = d.Title,
                    Mark = d.Mark,
                    Model = d.Model,
                    Price = d.Price,
                    Descriptions = d.Descriptions,
                    OEMAndFacilitiesCountryName = d.OEMAndFacilitiesCountryName,
                    MedicalDeviceTypePersianTitle = d.MedicalDeviceType?.PersianTitle,
                    IsAvailableToOrder = d.IsAvailableToOrder
                }));
        }
    }
}
