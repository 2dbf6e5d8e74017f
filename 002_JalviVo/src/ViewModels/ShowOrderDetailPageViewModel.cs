/*
 * Loads one order's details from the server and lets the user order the same items again. A fresh
 * navigation reads the order id, fetches the details and can show a confirmation alert. After that
 * first navigation, OnAppearing fetches again each time the page reappears. Every server call runs
 * through one policy taken from the registry and handles failures the same way: no response gives
 * a connection alert, a 401 logs the user out, and any other status is reported to Crashes with
 * the user id. Reordering posts a duplicate request, then refreshes the basket state in Settings,
 * then opens the checkout basket.
 */
using Flurl;
using Flurl.Http;
using JalviVo.Helpers;
using JalviVo.Models;
using JalviVo.Strings;
using JalviVo.Views;
using MvvmHelpers;
using Polly;
using Polly.Registry;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using System.Net;

namespace JalviVo.ViewModels
{
    public class ShowOrderDetailPageViewModel : ValidationBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Looked up once under ApiCallPolicyKey. Every API call in this class is executed through
        /// it, so whatever behaviour that registered policy defines applies to fetches and reorders
        /// alike.
        /// </summary>
        private readonly IAsyncPolicy _asyncPolicy;

        /// <summary>
        /// Holds Guid.Empty until a New navigation parses the "OrderId" parameter. Both the detail
        /// fetch and the reorder use it.
        /// </summary>
        private Guid _orderId;
        /// <summary>
        /// Stays false until OnNavigatedTo has run once, so OnAppearing refreshes only after that
        /// first pass. It is set even when the navigation mode is not New.
        /// </summary>
        private bool _pageLoaded;
        private string _orderNumber;
        private OrderStatus _orderStatus;
        private int _totalCost;
        private PaymentMethod? _paymentMethod;
        private PaymentStatus _paymentStatus;
        private string _description;
        private string _address;
        private DelegateCommand _reOrderCommand;
        private ObservableRangeCollection<OrderDetailInfoRowData> _orderDetails;

        public ShowOrderDetailPageViewModel(INavigationService navigationService,
                                            IPageDialogService pageDialogService,
                                            IDeviceService deviceService,
                                            IReadOnlyPolicyRegistry<string> policyRegistry)
            : base(navigationService, pageDialogService, deviceService)
        {
            _asyncPolicy = policyRegistry.Get<IAsyncPolicy>(AppConstants.ApiCallPolicyKey);

            // ObservesCanExecute ties the command to IsNotBusy, so it is re-evaluated whenever
            // IsNotBusy changes and stays disabled while a fetch or reorder keeps IsBusy set.
            ReOrderCommand = new DelegateCommand(ExecuteReOrderCommand)
                .ObservesCanExecute(() => IsNotBusy);
        }

        public string OrderNumber
        {
            get => _orderNumber;
            set
            {
                if (_orderNumber == value) { return; }
                SetProperty(ref _orderNumber, value);
                OnPropertyChanged();
            }
        }

        public OrderStatus OrderStatus
        {
            get => _orderStatus;
            set
            {
                if (_orderStatus == value) { return; }
                SetProperty(ref _orderStatus, value);
                OnPropertyChanged();
            }
        }

        public int TotalCost
        {
            get => _totalCost;
            set
            {
                if (_totalCost == value) { return; }
                SetProperty(ref _totalCost, value);
                OnPropertyChanged();
            }
        }

        public PaymentMethod? PaymentMethod
        {
            get => _paymentMethod;
            set
            {
                // Compares through the getter, which reads the same field. Two nulls count as
                // equal, so assigning null again raises nothing.
                if (PaymentMethod == value) { return; }
                SetProperty(ref _paymentMethod, value);
                OnPropertyChanged();
            }
        }

        public PaymentStatus PaymentStatus
        {
            get => _paymentStatus;
            set
            {
                if (_paymentStatus == value) { return; }
                SetProperty(ref _paymentStatus, value);
                OnPropertyChanged();
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                if (_description == value) { return; }
                SetProperty(ref _description, value);
                OnPropertyChanged();
            }
        }

        public string Address
        {
            get => _address;
            set
            {
                if (_address == value) { return; }
                SetProperty(ref _address, value);
                OnPropertyChanged();
            }
        }

        public DelegateCommand ReOrderCommand
        {
            get => _reOrderCommand;
            set
            {
                if (Equals(_reOrderCommand, value)) { return; }
                // Unlike the other setters, this assigns the field directly and raises a single
                // notification itself.
                _reOrderCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Created lazily on first read. The bound view and later ReplaceRange calls therefore
        /// always work on this one instance rather than a replaced collection.
        /// </summary>
        public ObservableRangeCollection<OrderDetailInfoRowData> OrderDetails => _orderDetails ??=
            new ObservableRangeCollection<OrderDetailInfoRowData>();

        private async Task GetOrderInfoFromApiAsync(Guid orderId)
        {
            // GET with the stored bearer token and the order id as the OrderId query parameter.
            // The JSON reply is deserialized into OrderDetailInfoData.
            var orderInfoModel = await $"{AppConstants.OrderDetailInfoUri}"
                .WithOAuthBearerToken(Settings.CurrentUserToken)
                .SetQueryParam("OrderId", orderId, NullValueHandling.Ignore)
                .GetJsonAsync<OrderDetailInfoData>();

            // ReplaceRange swaps every row at once, so a refetch from OnAppearing shows fresh rows
            // instead of appending duplicates. If the request throws, none of these assignments
            // run and the previous values stay on screen.
            OrderDetails.ReplaceRange(orderInfoModel.Details);
            // Kept as text because it is only displayed and concatenated into the confirmation
            // message.
            OrderNumber = orderInfoModel.OrderNumber.ToString();
            OrderStatus = orderInfoModel.OrderStatus;
            TotalCost = orderInfoModel.Amount;
            PaymentMethod = orderInfoModel.PaymentMethod;
            PaymentStatus = orderInfoModel.PaymentStatus;
            Description = orderInfoModel.Description;
            Address = orderInfoModel.Address;
        }

        private async Task CallDuplicateOrderApiAsync(Guid orderId)
        {
            // The response body is ignored. Success means only that Flurl did not throw.
            await $"{AppConstants.DuplicateOrderUri}"
                .WithOAuthBearerToken(Settings.CurrentUserToken)
                .PostJsonAsync(new { OrderId = orderId });
        }

        private async Task GetBasketCountAsync()
        {
            var orderCount = await $"{AppConstants.CurrentOrderUri}"
               .WithOAuthBearerToken(Settings.CurrentUserToken).GetJsonAsync<OrderCount>();

            // Writes the server's current draft order id and item count into Settings, where code
            // outside this class can read them.
            Settings.CurrentDraftOrderId = orderCount.OrderId;
            Settings.BasketCount = orderCount.Count;
        }

        /// <summary>
        /// The two server steps sit in separate try blocks. A failed duplicate call that is not a
        /// 401 therefore still lets the basket refresh and the navigation run.
        /// </summary>
        private async void ExecuteReOrderCommand()
        {
            IsBusy = true;

            try
            {
                await _asyncPolicy.ExecuteAsync(() =>
                    CallDuplicateOrderApiAsync(_orderId));
            }
            catch (FlurlHttpException ex)
            {
                // Completed is false when no response was received at all, so this branch covers
                // network failures and timeouts rather than error status codes.
                if (!ex.Call.Completed)
                {
                    await _pageDialogService.DisplayAlertAsync(
                        "خطا در برقراری ارتباط با سرور",
                        "در حال حاضر سرویس در دسترس نمی باشد، لطفا بعدا امتحان کنید.",
                        Resources.Ok);
                }
                else
                {
                    if (ex.Call.HttpStatus == HttpStatusCode.Unauthorized)
                    {
                        // A 401 means the stored token is no longer accepted, so the session is
                        // ended rather than reported, and nothing more is asked of the server.
                        await ((App)App.Current).LogoutUserAsync();
                        return;
                    }
                    else
                    {
                        // The user id is attached so the report can be matched to the account,
                        // then a generic server-error alert is shown.
                        Crashes.TrackError(ex, new System.Collections.Generic.Dictionary<string, string>
                        {
                            { "UserId", Settings.CurrentUserId}
                        });
                        await _pageDialogService.DisplayAlertAsync("وجود اشکال در سرور", "لطفا دوباره تلاش کنید", "تایید");
                    }
                }
            }

            try
            {
                // Runs after the duplicate request so the stored count includes the newly copied
                // items.
                await _asyncPolicy.ExecuteAsync(GetBasketCountAsync);
            }
            catch (FlurlHttpException ex)
            {
                if (!ex.Call.Completed)
                {
                    await _pageDialogService.DisplayAlertAsync(
                        "خطا در برقراری ارتباط با سرور",
                        "در حال حاضر سرویس در دسترس نمی باشد، لطفا بعدا امتحان کنید.",
                        Resources.Ok);
                }
                else
                {
                    if (ex.Call.HttpStatus == HttpStatusCode.Unauthorized)
                    {
                        await ((App)App.Current).LogoutUserAsync();
                        return;
                    }
                    else
                    {
                        // A non-401 failure here is only reported to Crashes, with no alert, and
                        // the method goes on to navigate with whatever basket values Settings
                        // already held.
                        Crashes.TrackError(ex, new System.Collections.Generic.Dictionary<string, string>
                        {
                            {"UserId", Settings.CurrentUserId}
                        });
                    }
                }
            }

            IsBusy = false;

            // Navigation to the basket happens after both calls, whether or not they succeeded,
            // unless the user was logged out.
            await _navigationService.NavigateAsync(nameof(CheckoutBasketPage));
        }

        /// <summary>
        /// Only a New navigation reads parameters and fetches. Returning to this page by going back
        /// keeps the loaded data and leaves refreshing to OnAppearing.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                // The value must be a string. Guid.Parse throws FormatException if it is not a
                // valid GUID, and the cast fails if the value is another type.
                _orderId = Guid.Parse((string)parameters["OrderId"]);

                // TryGetValue leaves the flag false when the key is absent, so the confirmation
                // alert appears only for callers that pass true.
                parameters.TryGetValue("ShowSuccessfulMessage", out bool showSuccessfulMessage);

                await GetOrderDetailsAsync();

                // Shown after the fetch so OrderNumber holds the fetched number. If the first
                // fetch failed, OrderNumber is still null and concatenates as an empty string.
                if (showSuccessfulMessage)
                {
                    await _pageDialogService.DisplayAlertAsync("سفارش شما با موفقیت ثبت شد", "شماره سفارش شما " + OrderNumber + " می باشد." + Environment.NewLine + "همکاران ما برای هماهنگی ارسال سفارش با شما تماس خواهند گرفت." + Environment.NewLine + "از همراهی شما بسیار متشکریم.", "تایید");
                }
            }

            // Set after the awaited first load completes, including the alert when it is shown.
            _pageLoaded = true;
        }

        public override async void OnAppearing()
        {
            base.OnAppearing();

            if (_pageLoaded)
            {
                await GetOrderDetailsAsync();
            }
        }

        /// <summary>
        /// Shares the reorder's error handling, except that a 401 does not return early. Every
        /// path, including logout, reaches the line that clears IsBusy.
        /// </summary>
        private async Task GetOrderDetailsAsync()
        {
            IsBusy = true;

            try
            {
                await _asyncPolicy.ExecuteAsync(() =>
                    GetOrderInfoFromApiAsync(_orderId));
            }
            catch (FlurlHttpException ex)
            {
                if (!ex.Call.Completed)
                {
                    await _pageDialogService.DisplayAlertAsync(
                        "خطا در برقراری ارتباط با سرور",
                        "در حال حاضر سرویس در دسترس نمی باشد، لطفا بعدا امتحان کنید.",
                        Resources.Ok);
                }
                else
                {
                    if (ex.Call.HttpStatus == HttpStatusCode.Unauthorized)
                    {
                        await ((App)App.Current).LogoutUserAsync();
                    }
                    else
                    {
                        Crashes.TrackError(ex, new System.Collections.Generic.Dictionary<string, string>
                        {
                            { "UserId", Settings.CurrentUserId}
                        });
                        await _pageDialogService.DisplayAlertAsync("وجود اشکال در سرور", "لطفا دوباره تلاش کنید", "تایید");
                    }
                }
            }

            IsBusy = false;
        }
    }
}
