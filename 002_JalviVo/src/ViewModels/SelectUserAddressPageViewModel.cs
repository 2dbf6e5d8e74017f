/*
 * Loads the current user's non-deleted addresses from an OData service whenever the page is shown,
 * attaches each address's city, and lets the user pick one before moving on to order finalizing.
 * OnNavigatedTo clears the selection, awaits LoadUserAddressAsync, and then marks the first loaded
 * address as selected. Cities acts as a cache that persists across loads, so each city id is
 * requested once. The add, edit and select commands are disabled while IsBusy is set.
 * NextStepCommand refuses to continue without a selection, and otherwise forwards the selection
 * under "SelectedAddress".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Flurl.Http;
using JalviVo.Helpers;
using JalviVo.Models;
using JalviVo.Strings;
using MvvmHelpers;
using Polly;
using Polly.Registry;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;

namespace JalviVo.ViewModels
{
    public class SelectUserAddressPageViewModel : ViewModelBase
    {
        private readonly IReadOnlyPolicyRegistry<string> _policyRegistry;
        private UserAddress _selectedUserAddress;
        private ObservableRangeCollection<City> _cities;
        private ObservableRangeCollection<UserAddress> _userAddresses;

        public SelectUserAddressPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService, IDeviceService deviceService,
            IReadOnlyPolicyRegistry<string> policyRegistry)
            : base(navigationService, pageDialogService, deviceService)
        {
            _policyRegistry = policyRegistry;
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // While busy, the commands that observe IsNotBusy cannot run, so the user cannot edit
            // or select an address during the load.
            IsBusy = true;

            // Cleared first so a selection from an earlier visit cannot be forwarded while the
            // list is reloading.
            SelectedUserAddress = null;

            await LoadUserAddressAsync();

            // Runs after the await, so it sees the freshly replaced list. The server sorts the
            // main postal address first, so the main address is the one preselected when it
            // exists.
            SelectFirstAddressIfPossible();

            IsBusy = false;
        }

        private void SelectFirstAddressIfPossible()
        {
            // With no addresses nothing is selected, and NextStepCommand then shows its alert
            // instead of navigating.
            if (UserAddresses == null || !UserAddresses.Any())
                return;

            var firstAddress = UserAddresses.First();
            firstAddress.IsSelected = true;
            SelectedUserAddress = firstAddress;
        }

        private async Task LoadUserAddressAsync()
        {
            // Starts empty, so a failed address request that falls through the catch still reaches
            // ReplaceRange and clears the visible list.
            List<UserAddress> userAddresses = new List<UserAddress>();
            try
            {
                // Excludes deleted addresses and other users' addresses, and orders by
                // IsMainPostalAddress descending so flagged addresses come first.
                var response = await $"{AppConstants.OdataServiceUri}/UserAddress?$filter=((IsDeleted ne true) and (UserId eq {Settings.CurrentUserId}))&$orderby=IsMainPostalAddress desc".WithOAuthBearerToken(Settings.CurrentUserToken).GetJsonAsync<OdataResponse<List<UserAddress>>>();
                userAddresses = response.Value;
            }
            catch (FlurlHttpException ex)
            {
                // A completed call means the server answered with an error status. Otherwise no
                // response arrived, for example on a network failure, and the else branch handles
                // that.
                if (ex.Call.Completed)
                {
                    if (ex.Call.HttpStatus == HttpStatusCode.Unauthorized)
                    {
                        // After a successful re-login the whole load reruns with the new token.
                        // The return keeps this call from also applying its empty list.
                        var success = await ((App)App.Current).RetryLoginAsync();
                        if (success)
                        {
                            await LoadUserAddressAsync();
                            return;
                        }
                        else
                        {
                            // After logout, execution falls through with the empty list.
                            await ((App)App.Current).LogoutUserAsync();
                        }
                    }
                    else if (ex.Call.HttpStatus == HttpStatusCode.BadRequest)
                    {
                        // The body of a 400 response is shown to the user as the alert text.
                        var message = await ex.Call.Response.Content.ReadAsStringAsync();
                        await _pageDialogService.DisplayAlertAsync(null, message, "تایید");
                    }
                    //Other status codes
                    else
                    {
                        await _pageDialogService.DisplayAlertAsync("وجود اشکال در سرور", "لطفا دوباره تلاش کنید", "تایید");
                    }
                }
                else
                {
                    await _pageDialogService.DisplayAlertAsync("خطا در ارتباط با سرور", "لطفا دوباره تلاش کنید", "تایید");
                }
            }

            foreach (var userAddress in userAddresses)
            {
                // Cities is only requested for ids that are not yet cached. For example, three
                // addresses with CityId 5 cause one request, and a later reload causes none.
                if (Cities.All(a => a.Id != userAddress.CityId))
                {
                    try
                    {
                        // Filters by the single id and selects only Id and Name.
                        var response = await $"{AppConstants.OdataServiceUri}/AddressCity?$filter=(Id eq {userAddress.CityId})&$select=Id,Name&$orderby=Name desc".WithOAuthBearerToken(Settings.CurrentUserToken).GetJsonAsync<OdataResponse<List<City>>>();
                        // A city id the service no longer knows leaves the address without a city.
                        var city = response.Value.FirstOrDefault();
                        if (city != null) Cities.Add(city);
                    }
                    catch (FlurlHttpException ex)
                    {
                        if (ex.Call.Completed)
                        {
                            if (ex.Call.HttpStatus == HttpStatusCode.Unauthorized)
                            {
                                var success = await ((App)App.Current).RetryLoginAsync();
                                if (success)
                                {
                                    // Reruns the full load, addresses included. Cities fetched
                                    // before the 401 stay cached, so they are not requested again.
                                    await LoadUserAddressAsync();
                                    return;
                                }
                                await ((App)App.Current).LogoutUserAsync();
                                return;
                            }
                            else if (ex.Call.HttpStatus == HttpStatusCode.BadRequest)
                            {
                                var message = await ex.Call.Response.Content.ReadAsStringAsync();
                                await _pageDialogService.DisplayAlertAsync(null, message, "تایید");
                                // Every failure in the city loop returns before ReplaceRange, so
                                // UserAddresses keeps whatever it held before this load.
                                return;
                            }
                            //Other status codes
                            else
                            {
                                await _pageDialogService.DisplayAlertAsync("وجود اشکال در سرور", "لطفا دوباره تلاش کنید", "تایید");
                                return;
                            }
                        }
                        else
                        {
                            await _pageDialogService.DisplayAlertAsync("خطا در ارتباط با سرور", "لطفا دوباره تلاش کنید", "تایید");
                            return;
                        }
                    }
                }
                // Reads from the cache whether or not a request was just made. The result is null
                // when the service returned no city for the id.
                userAddress.City = Cities.FirstOrDefault(c => c.Id == userAddress.CityId);
            }

            // Swaps in the whole list in one step, after every address has had its City set.
            UserAddresses.ReplaceRange(userAddresses);
        }

        public UserAddress SelectedUserAddress
        {
            get { return _selectedUserAddress; }
            set
            {
                // Skips the update when the new value equals the current one.
                if (object.Equals(_selectedUserAddress, value))
                    return;
                SetProperty(ref _selectedUserAddress, value);
                OnPropertyChanged("SelectedUserAddress");
            }
        }

        /// <summary>
        /// Created on first access and kept for the view model's lifetime, which makes it the city
        /// cache that survives reloads.
        /// </summary>
        public ObservableRangeCollection<City> Cities => _cities ?? (_cities = new ObservableRangeCollection<City>());

        public ObservableRangeCollection<UserAddress> UserAddresses => _userAddresses ?? (_userAddresses = new ObservableRangeCollection<UserAddress>());

        private DelegateCommand _addNewAddressCommand;
        /// <summary>
        /// The can-execute state follows IsNotBusy, so the command is disabled while a load or
        /// navigation is in progress.
        /// </summary>
        public DelegateCommand AddNewAddressCommand =>
            _addNewAddressCommand ?? (_addNewAddressCommand = new DelegateCommand(ExecuteAddNewAddressCommand).ObservesCanExecute(() => IsNotBusy));

        private async void ExecuteAddNewAddressCommand()
        {
            // Holding IsBusy until the navigation completes disables the commands, so repeated
            // taps cannot start a second navigation.
            IsBusy = true;

            await _navigationService.NavigateAsync("EditUserAddressPage");

            IsBusy = false;
        }

        private DelegateCommand<UserAddress> _editUserAddressCommand;
        public DelegateCommand<UserAddress> EditUserAddressCommand =>
            _editUserAddressCommand ?? (_editUserAddressCommand = new DelegateCommand<UserAddress>(ExecuteEditUserAddressCommand).ObservesCanExecute(() => IsNotBusy));

        /// <summary>
        /// Navigates to the same page as the add command, but passes the address under the
        /// "UserAddress" key.
        /// </summary>
        private async void ExecuteEditUserAddressCommand(UserAddress userAddress)
        {
            IsBusy = true;

            var navigationParameters = new NavigationParameters
            {
                {"UserAddress", userAddress }
            };
            await _navigationService.NavigateAsync("EditUserAddressPage", navigationParameters);

            IsBusy = false;
        }

        private DelegateCommand<UserAddress> _selectUserAddressCommand;
        public DelegateCommand<UserAddress> SelectUserAddressCommand =>
            _selectUserAddressCommand ?? (_selectUserAddressCommand = new DelegateCommand<UserAddress>(ExecuteSelectUserAddressCommand).ObservesCanExecute(() => IsNotBusy));

        private void ExecuteSelectUserAddressCommand(UserAddress userAddress)
        {
            // Matches by Id rather than by reference, and clears IsSelected on every other address
            // so that at most one is marked.
            foreach (var ad in UserAddresses)
                ad.IsSelected = ad.Id == userAddress.Id;

            SelectedUserAddress = userAddress;
        }

        private DelegateCommand _nextStepCommand;
        /// <summary>
        /// This command has no busy check. During a load the selection is null because
        /// OnNavigatedTo cleared it, so the command only shows the alert.
        /// </summary>
        public DelegateCommand NextStepCommand =>
            _nextStepCommand ?? (_nextStepCommand = new DelegateCommand(ExecuteNextStepCommand));

        private async void ExecuteNextStepCommand()
        {
            if (SelectedUserAddress == null)
            {
                await _pageDialogService.DisplayAlertAsync(null, "لطفا یک آدرس برای ارسال کالا انتخاب کنید", Resources.Ok);
                return;
            }

            var navigationParameters = new NavigationParameters
            {
                {"SelectedAddress", SelectedUserAddress }
            };
            // The receiving page gets the selected address under the "SelectedAddress" key.
            await _navigationService.NavigateAsync("FinalizingOrderPage", navigationParameters);
        }

        private DelegateCommand _returnCommand;
        public DelegateCommand ReturnCommand =>
            _returnCommand ?? (_returnCommand = new DelegateCommand(ExecuteReturnCommand));

        private async void ExecuteReturnCommand()
        {
            // Returns to the previous page without passing anything back.
            await _navigationService.GoBackAsync();
        }
    }
}
