using JalviVo.Helpers;
using JalviVo.Models;
using MvvmHelpers;
using Prism.Commands;
using Prism.Logging;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Flurl.Http;
using Microsoft.AppCenter.Crashes;
using Xamarin.Forms;

namespace JalviVo.ViewModels
{
    /// <summary>
    /// Lists the user's non-deleted addresses, main postal address first, and lets the user add,
    /// edit or delete them.
    /// </summary>
    public class AddressPageViewModel : ViewModelBase
    {
        private readonly ILogger _logger;

        private ObservableRangeCollection<City> _cities;
        private ObservableRangeCollection<UserAddress> _userAddresses;
        private DelegateCommand _addNewAddressCommand;
        private DelegateCommand<UserAddress> _editUserAddressCommand;
        private DelegateCommand<UserAddress> _deleteUserAddressCommand;

        public AddressPageViewModel(INavigationService navigationService, IPageDialogService pageDialogService,
            IDeviceService deviceService, ILogger logger) : base(navigationService, pageDialogService, deviceService)
        {
            _logger = logger;
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            IsBusy = true;

            await LoadUserAddressAsync();

            IsBusy = false;
        }

        /// <summary>
        /// On any failed address request the list falls back to empty, so the displayed addresses
        /// are cleared rather than kept.
        /// </summary>
        private async Task LoadUserAddressAsync()
        {
            List<UserAddress> userAddresses = new List<UserAddress>();

            try
            {
                userAddresses =
                    (await $"{AppConstants.OdataServiceUri}/UserAddress?$filter=((IsDeleted ne true) and (UserId eq {Settings.CurrentUserId}))&$orderby=IsMainPostalAddress desc"
                        .WithOAuthBearerToken(Settings.CurrentUserToken)
                        .GetJsonAsync<OdataResponse<List<UserAddress>>>()).Value;
            }
            catch (FlurlHttpException ex)
            {
                if (ex.Call.Completed)
                {
                    switch (ex.Call.HttpStatus)
                    {
                        case HttpStatusCode.BadRequest:
                            await _pageDialogService.DisplayAlertAsync(null, await ex.Call.Response.Content.ReadAsStringAsync(), "تایید");
                            break;
                        case HttpStatusCode.Unauthorized:
                            // After a successful re-login the load runs again from the start and
                            // fills the list itself, so this call returns rather than replace it.
                            if (await ((App)Prism.PrismApplicationBase.Current).RetryLoginAsync())
                            {
                                await LoadUserAddressAsync();
                                return;
                            }
                            else
                            {
                                await ((App)Prism.PrismApplicationBase.Current).LogoutUserAsync();
                            }
                            break;
                        default:
                            Crashes.TrackError(ex, new Dictionary<string, string>
                            {
                                {"UserId", Settings.CurrentUserId}
                            });
                            await _pageDialogService.DisplayAlertAsync(
                                "وجود اشکال در سرور", "لطفا دوباره تلاش کنید", "تایید");
                            break;
                    }
                }
                else
                {
                    await _pageDialogService.DisplayAlertAsync("خطا در ارتباط با سرور", "لطفا دوباره تلاش کنید", "تایید");
                }
            }

            // Cities work as a cache across loads: each missing city is fetched once and reused
            // for every address with that CityId.
            foreach (var userAddress in userAddresses)
            {
                if (Cities.All(a => a.Id != userAddress.CityId))
                {
                    try
                    {
                        var result = await ($"{AppConstants.OdataServiceUri}/AddressCity?$filter=(Id eq {userAddress.CityId})&$select=Id,Name&$orderby=Name desc"
                            .WithOAuthBearerToken(Settings.CurrentUserToken)
                            .GetJsonAsync<OdataResponse<List<City>>>());

                        // A city Id the server no longer knows leaves the address without a city.
                        var city = result.Value.FirstOrDefault();
                        if (city != null) Cities.Add(city);
                    }
                    catch (FlurlHttpException e)
                    {

                        if (e.Call.Completed)
                        {
                            if (e.Call.HttpStatus == HttpStatusCode.Unauthorized)
                            {
                                if (await ((App)Prism.PrismApplicationBase.Current).RetryLoginAsync())
                                {
                                    await LoadUserAddressAsync();
                                }
                                else
                                    await ((App)Prism.PrismApplicationBase.Current).LogoutUserAsync();

                                // Any failure while loading cities ends the load before
                                // ReplaceRange, so the previously shown addresses stay.
                                return;

                            }

                            if (e.Call.HttpStatus == HttpStatusCode.BadRequest)
                            {
                                await _pageDialogService.DisplayAlertAsync(null,
                                    await e.Call.Response.Content.ReadAsStringAsync(), "تایید");
                                return;
                            }

                            await _pageDialogService.DisplayAlertAsync("وجود اشکال در سرور", "لطفا دوباره تلاش کنید", "تایید");
                            return;
                        }

                        await _pageDialogService.DisplayAlertAsync("خطا در ارتباط با سرور", "لطفا دوباره تلاش کنید", "تایید");
                        return;
                    }
                }

                userAddress.City = Cities.FirstOrDefault(c => c.Id == userAddress.CityId);
            }

            UserAddresses.ReplaceRange(userAddresses);
        }

        public ObservableRangeCollection<City> Cities =>
            _cities ?? (_cities = new ObservableRangeCollection<City>());

        public ObservableRangeCollection<UserAddress> UserAddresses =>
            _userAddresses ?? (_userAddresses = new ObservableRangeCollection<UserAddress>());

        public DelegateCommand AddNewAddressCommand => _addNewAddressCommand ?? (_addNewAddressCommand =
            new DelegateCommand(ExecuteAddNewAddressCommand).ObservesCanExecute(() => IsNotBusy));

        private async void ExecuteAddNewAddressCommand()
        {
            IsBusy = true;
            await _navigationService.NavigateAsync("EditUserAddressPage", useModalNavigation: true);
            IsBusy = false;
        }

        public DelegateCommand<UserAddress> EditUserAddressCommand => _editUserAddressCommand ??
            (_editUserAddressCommand = new DelegateCommand<UserAddress>(ExecuteEditUserAddressCommand)
            .ObservesCanExecute(() => IsNotBusy));

        private async void ExecuteEditUserAddressCommand(UserAddress userAddress)
        {
            IsBusy = true;
            var navigationParameters = new NavigationParameters();
            navigationParameters.Add("UserAddress", userAddress);
            await _navigationService.NavigateAsync("EditUserAddressPage", navigationParameters, true);
            IsBusy = false;
        }

        /// <summary>
        /// Unlike add and edit, this command does not observe IsBusy, so it can be invoked while a
        /// load is running.
        /// </summary>
        public DelegateCommand<UserAddress> DeleteUserAddressCommand => _deleteUserAddressCommand ??
            (_deleteUserAddressCommand = new DelegateCommand<UserAddress>(ExecuteDeleteUserAddressCommand));

        /// <summary>
        /// Deletion is a soft delete: IsDeleted is patched to true, and the load filter hides such
        /// records.
        /// </summary>
        private async void ExecuteDeleteUserAddressCommand(UserAddress userAddress)
        {
            if (!await _pageDialogService.DisplayAlertAsync(null,
                Strings.Resources.AreYouSureToDeleteThisRecord, Strings.Resources.Yes, Strings.Resources.No))
                return;

            IsBusy = true;
            try
            {
                await $"{AppConstants.OdataServiceUri}/UserAddress({userAddress.Id})"
                    .WithOAuthBearerToken(Settings.CurrentUserToken)
                    .PatchJsonAsync(new {userAddress.Id, IsDeleted = true});
            }
            catch (FlurlHttpException)
            {
                await _pageDialogService.DisplayAlertAsync(null, Strings.Resources.RemoveFailed, Strings.Resources.Ok);
            }
            finally
            {
                IsBusy = false;
            }

            IsBusy = true;
            await LoadUserAddressAsync();
            IsBusy = false;
        }
    }
}
