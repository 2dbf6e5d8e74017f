/*
 * Shows the current draft order's basket and lets the user change line quantities, delete lines,
 * go back to shopping or continue to address selection. On navigation it loads the order whose id
 * is in Settings.CurrentDraftOrderId and fills OrderDetails, OrderNumber, OrderStatus and
 * TotalPrice from the response. Every server call runs through the async Polly policy taken from
 * the registry under AppConstants.ApiCallPolicyKey. The three handlers that call the server treat
 * FlurlHttpException the same way: a call that never completed shows a connection alert, a 401
 * logs the user out, and any other status is reported to App Center Crashes with the user id.
 * IsBusy is raised around these calls, and the next-step, delete and return commands are disabled
 * while it is set.
 */
using JalviVo.Helpers;
using JalviVo.Models;
using Flurl.Http;
using Microsoft.AppCenter.Crashes;
using Polly.Registry;
using Prism.Commands;
using Prism.Logging;
using Prism.Navigation;
using Prism.Services;
using Syncfusion.DataSource.Extensions;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace JalviVo.ViewModels
{
    public class CheckoutBasketPageViewModel : ValidationBase
    {
        private readonly IReadOnlyPolicyRegistry<string> _policyRegistry;
        private readonly ILogger _logger;

        private string _orderNumber;
        public string OrderNumber
        {
            get => _orderNumber;
            set
            {
                // Ordinal comparison means only an exact character match counts as unchanged and
                // skips the notification.
                if (string.Equals(_orderNumber, value, StringComparison.Ordinal)) return;
                SetProperty(ref _orderNumber, value);
                OnPropertyChanged();
            }
        }

        private OrderStatus _orderStatus;
        public OrderStatus OrderStatus
        {
            get => _orderStatus;
            set
            {
                if (_orderStatus == value) return;
                SetProperty(ref _orderStatus, value);
                OnPropertyChanged();
            }
        }

        private double _totalPrice;
        public double TotalPrice
        {
            get => _totalPrice;
            set
            {
                if (_totalPrice == value) return;
                SetProperty(ref _totalPrice, value);
                OnPropertyChanged();
            }
        }

        private ObservableCollection<OrderDetailInfoRowData> _orderDetails;
        public ObservableCollection<OrderDetailInfoRowData> OrderDetails
        {
            get => _orderDetails;
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check and
                // any new collection instance replaces the old one and notifies the view.
                if (Equals(OrderDetails, value)) return;
                SetProperty(ref _orderDetails, value);
                OnPropertyChanged();
            }
        }

        public CheckoutBasketPageViewModel(
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            IDeviceService deviceService,
            IReadOnlyPolicyRegistry<string> policyRegistry,
            ILogger logger) : base(navigationService, pageDialogService, deviceService)
        {
            _policyRegistry = policyRegistry;
            _logger = logger;
        }

        DelegateCommand _nextStepCommand;
        /// <summary>
        /// The command is created once on first access, and ObservesCanExecute re-queries IsNotBusy
        /// whenever it changes, so the button is disabled during any busy period.
        /// </summary>
        public DelegateCommand NextStepCommand =>
            _nextStepCommand ?? (_nextStepCommand = new DelegateCommand(ExecuteNextStepCommandAsync).ObservesCanExecute(() => IsNotBusy));

        async void ExecuteNextStepCommandAsync()
        {
            // Nothing happens when the basket is not loaded (null) or has no lines, so an empty
            // order never reaches address selection.
            if (OrderDetails != null && OrderDetails.Any())
            {
                await _navigationService.NavigateAsync("SelectUserAddressPage");
            }
        }

        private DelegateCommand<OrderDetailInfoRowData> _deleteItemCommand;
        public DelegateCommand<OrderDetailInfoRowData> DeleteItemCommand =>
            _deleteItemCommand ?? (_deleteItemCommand = new DelegateCommand<OrderDetailInfoRowData>(ExecuteDeleteItemCommand).ObservesCanExecute(() => IsNotBusy));

        /// <summary>
        /// The order of steps matters: the line is marked deleted first, then the order is reloaded
        /// so the removed line and the new total disappear from the view, then the basket count is
        /// refreshed and broadcast.
        /// </summary>
        async void ExecuteDeleteItemCommand(OrderDetailInfoRowData detail)
        {
            IsBusy = true;

            var retryPolicy = _policyRegistry.Get<Polly.IAsyncPolicy>(AppConstants.ApiCallPolicyKey);

            try
            {
                await retryPolicy.ExecuteAsync(() => DeleteOrderDetailWithOdataAsync(detail));
                // Reads .Value on the nullable draft id, so it expects a draft order to be set; an
                // empty id throws InvalidOperationException, which this catch does not handle.
                await retryPolicy.ExecuteAsync(() => GetOrderInfoFromApiAsync(Settings.CurrentDraftOrderId.Value));
                await retryPolicy.ExecuteAsync(GetBasketCountAsync);
                // Runs only after GetBasketCountAsync has stored the new count in Settings, so
                // subscribers to "UpdateBasketCount" on the application read the updated value.
                MessagingCenter.Send(Application.Current, "UpdateBasketCount");
            }
            catch (FlurlHttpException httpEx)
            {
                // A call that did not complete never received a response, for example a timeout or
                // no network, so there is no status code to inspect.
                if (!httpEx.Call.Completed)
                {
                    await _pageDialogService.DisplayAlertAsync("خطا در برقراری ارتباط با سرور", "در حال حاضر سرویس در دسترس نمی باشد، لطفا بعدا امتحان کنید.", JalviVo.Strings.Resources.Ok);
                }
                else
                {
                    if (httpEx.Call.HttpStatus == HttpStatusCode.Unauthorized)
                    {
                        await ((App)App.Current).LogoutUserAsync();
                    }
                    else
                    {
                        Crashes.TrackError(httpEx, new System.Collections.Generic.Dictionary<string, string>
                        {
                            {"UserId", Settings.CurrentUserId },
                        });
                    }
                }
            }

            // Reached after success and after a handled HTTP error alike, so the commands are
            // enabled again in both cases.
            IsBusy = false;
        }

        DelegateCommand _returnToShoppingCommand;
        public DelegateCommand ReturnToShoppingCommand =>
            _returnToShoppingCommand ?? (_returnToShoppingCommand = new DelegateCommand(ExecuteReturnToShoppingCommand).ObservesCanExecute(() => IsNotBusy));

        async void ExecuteReturnToShoppingCommand()
        {
            // The leading "/" makes this an absolute URI, which replaces the navigation stack with
            // MainPage, a NavigationPage and ProductsPage.
            await _navigationService.NavigateAsync("/MainPage/NavigationPage/ProductsPage");
        }

        private async Task GetBasketCountAsync()
        {
            // The current-order endpoint returns the active draft order's id and line count; both
            // are written to Settings, so the stored draft id can change here.
            var cnt = await $"{AppConstants.CurrentOrderUri}"
                .WithOAuthBearerToken(Settings.CurrentUserToken)
                .GetJsonAsync<OrderCount>();
            Settings.CurrentDraftOrderId = cnt.OrderId;
            Settings.BasketCount = cnt.Count;
        }

        async Task GetOrderInfoFromApiAsync(Guid orderId)
        {
            var orderInfo = await $"{AppConstants.OrderDetailInfoUri}"
                .WithOAuthBearerToken(Settings.CurrentUserToken)
                .SetQueryParam("OrderId", orderId, Flurl.NullValueHandling.NameOnly)
                .GetJsonAsync<OrderDetailInfoData>();

            // Replaces the whole collection rather than editing it in place, so the list view is
            // rebuilt from the server's lines.
            OrderDetails = orderInfo.Details.ToObservableCollection();
            OrderNumber = orderInfo.OrderNumber.ToString();
            OrderStatus = orderInfo.OrderStatus;
            TotalPrice = orderInfo.Amount;
        }

        async Task DeleteOrderDetailWithOdataAsync(OrderDetailInfoRowData data)
        {
            // Deletes through an OData PATCH that sets IsDeleted (sent as the string "true") on
            // the OrderDetail entity keyed by its id.
            await $"{AppConstants.OdataServiceUri}/OrderDetail({data.OrderDetailId})"
                .WithOAuthBearerToken(Settings.CurrentUserToken)
                .PatchJsonAsync(new { data.OrderDetailId, IsDeleted = "true" });
        }

        /// <summary>
        /// Static because it reads only Settings and the row; the PATCH sends just the id and the
        /// row's current Quantity.
        /// </summary>
        static async Task UpdateOrderDetailWithOdataAsync(OrderDetailInfoRowData detail)
        {
            await $"{AppConstants.OdataServiceUri}/OrderDetail({detail.OrderDetailId})"
                .WithOAuthBearerToken(Settings.CurrentUserToken)
                .PatchJsonAsync(new { detail.OrderDetailId, detail.Quantity });
        }

        DelegateCommand<OrderDetailInfoRowData> _updateDetailCountCommand;
        /// <summary>
        /// Unlike the other commands, this one is not tied to IsNotBusy, so it stays enabled while
        /// a request is in progress.
        /// </summary>
        public DelegateCommand<OrderDetailInfoRowData> UpdateDetailCountCommand =>
            _updateDetailCountCommand ?? (_updateDetailCountCommand = new DelegateCommand<OrderDetailInfoRowData>(ExecuteUpdateDetailCount));

        async void ExecuteUpdateDetailCount(OrderDetailInfoRowData detail)
        {
            if (detail is null) return;
            IsBusy = true;

            var retryPolicy = _policyRegistry.Get<Polly.IAsyncPolicy>(AppConstants.ApiCallPolicyKey);

            try
            {
                await retryPolicy.ExecuteAsync(() => UpdateOrderDetailWithOdataAsync(detail));
            }
            catch (FlurlHttpException httpEx)
            {
                if (!httpEx.Call.Completed)
                {
                    await _pageDialogService.DisplayAlertAsync("خطا در برقراری ارتباط با سرور", "در حال حاضر سرویس در دسترس نمی باشد، لطفا بعدا امتحان کنید.", JalviVo.Strings.Resources.Ok);
                }
                else
                {
                    if (httpEx.Call.HttpStatus == HttpStatusCode.Unauthorized)
                    {
                        await ((App)App.Current).LogoutUserAsync();
                    }
                    else
                    {
                        Crashes.TrackError(httpEx, new System.Collections.Generic.Dictionary<string, string>
                        {
                            {"UserId", Settings.CurrentUserId },
                        });
                    }
                }
            }

            // The total is recomputed locally from every loaded row without reloading the order;
            // for example, rows of 2 × 15000 and 1 × 8000 give 38000.
            TotalPrice = OrderDetails.Sum(d => d.Quantity * d.UnitPrice);

            IsBusy = false;
        }

        /// <summary>
        /// Loads only when a draft order id is stored; otherwise the page keeps whatever values it
        /// already had.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            var orderId = Settings.CurrentDraftOrderId;
            if (orderId.HasValue)
            {
                IsBusy = true;

                var retryPolicy = _policyRegistry.Get<Polly.IAsyncPolicy>(AppConstants.ApiCallPolicyKey);

                try
                {
                    await retryPolicy.ExecuteAsync(() => GetOrderInfoFromApiAsync(orderId.Value));
                }
                catch (FlurlHttpException httpEx)
                {
                    if (!httpEx.Call.Completed)
                    {
                        await _pageDialogService.DisplayAlertAsync("خطا در برقراری ارتباط با سرور", "در حال حاضر سرویس در دسترس نمی باشد، لطفا بعدا امتحان کنید.", JalviVo.Strings.Resources.Ok);
                    }
                    else
                    {
                        if (httpEx.Call.HttpStatus == HttpStatusCode.Unauthorized)
                        {
                            await ((App)App.Current).LogoutUserAsync();
                        }
                        else
                        {
                            Crashes.TrackError(httpEx, new System.Collections.Generic.Dictionary<string, string>
                            {
                                {"UserId", Settings.CurrentUserId },
                            });
                        }
                    }
                }

                IsBusy = false;
            }
        }
    }
}
