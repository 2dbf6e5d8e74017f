/*
 * Lists the user's non-draft orders from an OData endpoint and lets the user open an order's
 * details or reorder it. Every server call runs through one async policy taken from the policy
 * registry under the API call key. A FlurlHttpException that escapes the policy is handled in one
 * of three ways: with no response received, a connection alert is shown; a 401 logs the user out
 * through the App; any other status is reported to App Center Crashes with the current user id.
 * Reordering chains a duplicate-order POST, a basket-count GET that updates Settings, and
 * navigation to the basket page.
 */
using System;
using System.Net;
using System.Threading.Tasks;

using Flurl;
using Flurl.Http;

using JalviVo.Helpers;
using JalviVo.Models;
using JalviVo.Models.DTO;

using MvvmHelpers;

using Newtonsoft.Json;

using Polly;
using Polly.Registry;

using Prism.Commands;
using Prism.Logging;
using Prism.Navigation;
using Prism.Services;

using Xamarin.Essentials;

namespace JalviVo.ViewModels
{
    public class OrdersPageViewModel : ViewModelBase
    {
        private readonly IReadOnlyPolicyRegistry<string> _policyRegistry;
        private readonly IAsyncPolicy _asyncPolicy;

        private ObservableRangeCollection<MyOrderDto> _orders;
        private DelegateCommand<MyOrderDto> _showOrderDetailCommand;
        private DelegateCommand<MyOrderDto> _reOrderCommand;

        public OrdersPageViewModel(
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            IDeviceService deviceService,
            IReadOnlyPolicyRegistry<string> policyRegistry,
            ILogger logger)
            : base(
                navigationService,
                pageDialogService,
                deviceService)
        {
            _policyRegistry = policyRegistry;
            // Resolved once at construction. If nothing is registered under this key, Polly's
            // registry Get throws here, before the page is shown.
            _asyncPolicy = _policyRegistry.Get<IAsyncPolicy>(AppConstants.ApiCallPolicyKey);
        }

        /// <summary>
        /// Created lazily and then kept, so bindings hold one instance whose contents ReplaceRange
        /// swaps in place.
        /// </summary>
        public ObservableRangeCollection<MyOrderDto> Orders => _orders ?? (_orders = new ObservableRangeCollection<MyOrderDto>());

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            // IsBusy stays true for the whole policy run, including any retries the policy
            // performs, and is cleared only after the request and its error handling finish.
            IsBusy = true;

            try
            {
                await _asyncPolicy.ExecuteAsync(GetOrdersHistoryFromServerAsync);
            }
            catch (FlurlHttpException fe)
            {
                // Completed is false when no HTTP response arrived, such as a timeout or network
                // failure, so no status code can be checked.
                if (!fe.Call.Completed)
                {
                    await _pageDialogService.DisplayAlertAsync("خطا در برقراری ارتباط با سرور",
                        "در حال حاضر سرویس در دسترس نمی باشد، لطفا بعدا امتحان کنید.", Strings.Resources.Ok);
                }
                else
                {
                    var httpStatus = fe.Call.HttpStatus;
                    if (httpStatus == HttpStatusCode.Unauthorized)
                    {
                        // A 401 means the stored token was rejected, so the user is logged out
                        // instead of being shown an alert.
                        await (Prism.PrismApplicationBase.Current as App).LogoutUserAsync();
                    }
                    else
                    {
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(fe,
                            new System.Collections.Generic.Dictionary<string, string>
                            {
                                {"UserId", Settings.CurrentUserId},
                            });
                    }
                }
            }

            IsBusy = false;
        }

        private async Task GetOrdersHistoryFromServerAsync()
        {
            // Builds "{OdataServiceUri}/MyOrderDto?$filter=...&$orderby=FinalizedByUserDateTime".
            // The filter drops orders whose status is Draft, and the ordering is ascending because
            // no direction is given.
            var response = await $"{AppConstants.OdataServiceUri}/{nameof(MyOrderDto)}"
                .SetQueryParam("$filter", "(OrderStatus ne Papyrus.Domain.Enums.OrderStatus'Draft')")
                .SetQueryParam("$orderby", "FinalizedByUserDateTime")
                .WithOAuthBearerToken(Settings.CurrentUserToken)
                .GetJsonAsync<OdataResponse<System.Collections.Generic.List<MyOrderDto>>>();

            // response.Value is the OData result array. ReplaceRange clears the old list and adds
            // the new items in one step, so reloading on each navigation does not duplicate
            // entries.
            Orders.ReplaceRange(response.Value);
        }

        public DelegateCommand<MyOrderDto> ShowOrderDetailCommand =>
            _showOrderDetailCommand ?? (_showOrderDetailCommand = new DelegateCommand<MyOrderDto>(ExecuteShowOrderDetailCommand));

        private async void ExecuteShowOrderDetailCommand(MyOrderDto order)
        {
            // The order id travels as a query parameter in the navigation URI, for the detail page
            // to read.
            await _navigationService.NavigateAsync($"ShowOrderDetailPage?OrderId={order.Id}");
        }

        public DelegateCommand<MyOrderDto> ReOrderCommand =>
            _reOrderCommand ?? (_reOrderCommand = new DelegateCommand<MyOrderDto>(ExecuteReOrderCommand));

        /// <summary>
        /// Each of the two calls handles its own failure, so the basket count is still refreshed
        /// and the basket page is opened even when duplicating the order failed, unless the user
        /// was logged out.
        /// </summary>
        private async void ExecuteReOrderCommand(MyOrderDto order)
        {
            try
            {
                // A lambda is needed because the policy takes a parameterless delegate and the
                // order id must be captured.
                await _asyncPolicy.ExecuteAsync(() => CallDuplicateOrderApiAsync(order.Id));
            }
            catch (FlurlHttpException fe)
            {
                if (!fe.Call.Completed)
                {
                    await _pageDialogService.DisplayAlertAsync("خطا در برقراری ارتباط با سرور",
                        "در حال حاضر سرویس در دسترس نمی باشد، لطفا بعدا امتحان کنید.", Strings.Resources.Ok);
                }
                else
                {
                    var httpStatus = fe.Call.HttpStatus;
                    if (httpStatus == HttpStatusCode.Unauthorized)
                    {
                        await (Prism.PrismApplicationBase.Current as App).LogoutUserAsync();
                        // Returning stops the basket refresh and the navigation after the user has
                        // been logged out.
                        return;
                    }
                    else
                    {
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(fe,
                            new System.Collections.Generic.Dictionary<string, string>
                            {
                                {"UserId", Settings.CurrentUserId},
                            });
                        // Unlike the order-list load, this path also tells the user with a dialog
                        // after reporting the error.
                        await _pageDialogService.DisplayAlertAsync("وجود اشکال در سرور", "لطفا دوباره تلاش کنید", "تایید");
                    }
                }
            }
            try
            {
                // The count is refreshed so the basket reflects any lines the duplicated order
                // added.
                await _asyncPolicy.ExecuteAsync(GetBasketCountAsync);
            }
            catch (FlurlHttpException fe)
            {
                if (!fe.Call.Completed)
                {
                    await _pageDialogService.DisplayAlertAsync("خطا در برقراری ارتباط با سرور",
                        "در حال حاضر سرویس در دسترس نمی باشد، لطفا بعدا امتحان کنید.", Strings.Resources.Ok);
                }
                else
                {
                    var httpStatus = fe.Call.HttpStatus;
                    if (httpStatus == HttpStatusCode.Unauthorized)
                    {
                        await (Prism.PrismApplicationBase.Current as App).LogoutUserAsync();
                        return;
                    }
                    else
                    {
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(fe,
                            new System.Collections.Generic.Dictionary<string, string>
                            {
                                {"UserId", Settings.CurrentUserId},
                            });
                    }
                }

            }
            // Reached whenever neither step ended in logout, even if either request failed.
            await _navigationService.NavigateAsync("CheckoutBasketPage");
        }

        private async Task CallDuplicateOrderApiAsync(Guid orderId)
        {
            // Posts the JSON body {"OrderId": id} and ignores the response body. Flurl throws
            // FlurlHttpException on a non-success status, and the caller handles it.
            await $"{AppConstants.DuplicateOrderUri}"
                .WithOAuthBearerToken(Settings.CurrentUserToken)
                .PostJsonAsync(new { OrderId = orderId });
        }

        private async Task GetBasketCountAsync()
        {
            var response = await $"{AppConstants.CurrentOrderUri}"
                .WithOAuthBearerToken(Settings.CurrentUserToken)
                .GetJsonAsync<OrderCount>();

            // The server's current draft order id and item count are saved in Settings, so other
            // pages see the updated basket.
            Settings.CurrentDraftOrderId = response.OrderId;
            Settings.BasketCount = response.Count;
        }
    }
}
