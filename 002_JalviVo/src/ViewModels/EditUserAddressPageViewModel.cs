/*
 * Edits a user's delivery address through the OData service rather than the local store. On
 * navigation it loads the city list first, then, if an address was passed, copies its fields into
 * the bindable properties and finds its city in that list. Saving validates, copies the properties
 * onto the passed address or onto a new one for the current user, and then POSTs the new address
 * or PATCHes the existing one by Id. HTTP failures from both the load and the save go through one
 * handler, which separates a call that got no response, a 401, and any other server error.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Flurl.Http;
using JalviVo.Helpers;
using JalviVo.Models;
using MvvmHelpers;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace JalviVo.ViewModels
{
    /// <summary>
    /// Adds a delivery address, or edits the one passed under "UserAddress", with its city and
    /// the map point the page sets in GeoLocation.
    /// </summary>
    public class EditUserAddressPageViewModel : ValidationBase
    {
        /// <summary>
        /// The address passed in. When it is null, save POSTs a new address; otherwise save changes
        /// this object and PATCHes it.
        /// </summary>
        private UserAddress _userAddress;
        private City _selectedCity;
        private string _postalCode;
        private string _phoneNumber;
        private bool _isDefault;
        private string _address;

        public EditUserAddressPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
            IDeviceService deviceService)
            : base(navigationService, pageDialogService, deviceService)
        {
            SaveCommand = new DelegateCommand(ExecuteSaveCommand).ObservesCanExecute(() => IsNotBusy);
            CancelCommand = new DelegateCommand(async () => await _navigationService.GoBackAsync());
        }

        public DelegateCommand SaveCommand { get; }

        public DelegateCommand CancelCommand { get; }

        public ObservableRangeCollection<City> Cities { get; } = new ObservableRangeCollection<City>();

        [Required(ErrorMessage = "شهر را انتخاب کنید")]
        public City SelectedCity
        {
            get => _selectedCity;
            set
            {
                ValidateProperty(value);
                SetProperty(ref _selectedCity, value);
            }
        }

        public string PostalCode
        {
            get => _postalCode;
            set => SetProperty(ref _postalCode, value);
        }

        public string PhoneNumber
        {
            get => _phoneNumber;
            set => SetProperty(ref _phoneNumber, value);
        }

        public bool IsDefault
        {
            get => _isDefault;
            set => SetProperty(ref _isDefault, value);
        }

        [Required(ErrorMessage = "آدرس را وارد کنید")]
        public string Address
        {
            get => _address;
            set
            {
                ValidateProperty(value);
                SetProperty(ref _address, value);
            }
        }

        /// <summary>
        /// "lat,lng" of the point the user tapped on the map.
        /// </summary>
        public string GeoLocation { get; set; }

        /// <summary>
        /// The city list is awaited before the passed address is read, because SelectedCity is
        /// matched against Cities and would find nothing in an empty list. IsBusy covers the whole
        /// load.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            IsBusy = true;
            await LoadCitiesAsync();
            if (parameters.TryGetValue("UserAddress", out UserAddress userAddress))
            {
                _userAddress = userAddress;
                // If the address's CityId is not in the loaded list, SelectedCity is left null.
                SelectedCity = Cities.FirstOrDefault(c => c.Id == userAddress.CityId);
                PostalCode = userAddress.PostalCode;
                PhoneNumber = userAddress.PhoneNumber;
                IsDefault = userAddress.IsMainPostalAddress;
                Address = userAddress.Address;
                GeoLocation = userAddress.GEOLocation;
            }
            IsBusy = false;
        }

        private async Task LoadCitiesAsync()
        {
            try
            {
                // The $select option trims each city to Id and Name, and $orderby sorts the cities
                // by name on the server.
                var response = await $"{AppConstants.OdataServiceUri}/AddressCity?$select=Id,Name&$orderby=Name"
                    .WithOAuthBearerToken(Settings.CurrentUserToken).GetJsonAsync<OdataResponse<List<City>>>();
                // ReplaceRange swaps in the whole list with one change notification instead of one
                // per city.
                Cities.ReplaceRange(response.Value);
            }
            catch (FlurlHttpException ex)
            {
                // On failure the list keeps its previous contents, which on the first load means
                // it stays empty.
                await HandleHttpErrorAsync(ex);
            }
        }

        private async void ExecuteSaveCommand()
        {
            if (HasErrors)
            {
                var errors = GetAllErrors();
                await _pageDialogService.DisplayAlertAsync(null, errors.ConcatAllInOne(), Strings.Resources.Ok);
                return;
            }

            IsBusy = true;
            // The fields are copied onto the passed object before the request, so even a failed
            // call leaves those edits on it.
            var userAddress = _userAddress ?? new UserAddress { UserId = Settings.CurrentUserId };
            userAddress.CityId = SelectedCity.Id;
            userAddress.PostalCode = PostalCode;
            userAddress.PhoneNumber = PhoneNumber;
            userAddress.IsMainPostalAddress = IsDefault;
            userAddress.Address = Address;
            userAddress.GEOLocation = GeoLocation;
            try
            {
                var request = $"{AppConstants.OdataServiceUri}/UserAddress".WithOAuthBearerToken(Settings.CurrentUserToken);
                if (_userAddress == null)
                {
                    // A POST to the collection creates the address; a PATCH to UserAddress(Id)
                    // updates only that entity.
                    await request.PostJsonAsync(userAddress);
                }
                else
                {
                    await $"{AppConstants.OdataServiceUri}/UserAddress({userAddress.Id})"
                        .WithOAuthBearerToken(Settings.CurrentUserToken).PatchJsonAsync(userAddress);
                }

                // IsBusy is cleared on both the success and the HTTP-failure paths, and always
                // before any navigation or alert.
                IsBusy = false;
                await _navigationService.GoBackAsync();
            }
            catch (FlurlHttpException ex)
            {
                IsBusy = false;
                await HandleHttpErrorAsync(ex);
            }
        }

        /// <summary>
        /// Completed is false when no response arrived, for example on a network error. A 401 logs
        /// the user out through App. Any other status gets a generic server-error alert.
        /// </summary>
        private async Task HandleHttpErrorAsync(FlurlHttpException ex)
        {
            if (!ex.Call.Completed)
            {
                await _pageDialogService.DisplayAlertAsync("خطا در ارتباط با سرور", "لطفا دوباره تلاش کنید", "تایید");
            }
            else if (ex.Call.HttpStatus == HttpStatusCode.Unauthorized)
            {
                await ((App)App.Current).LogoutUserAsync();
            }
            else
            {
                await _pageDialogService.DisplayAlertAsync("وجود اشکال در سرور", "لطفا دوباره تلاش کنید", "تایید");
            }
        }
    }
}
