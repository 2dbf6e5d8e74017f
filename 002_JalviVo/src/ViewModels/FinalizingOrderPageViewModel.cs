/*
 * View model for the last checkout step. On navigation it takes the chosen address, loads payment
 * gateways from the OData service and preselects the gateway with the lowest SortOrder. The
 * finalize command checks that online payment has a gateway, asks for confirmation and posts the
 * order. It then refreshes the stored draft order id and basket count, navigates to the order
 * detail page and, for online payment, opens the returned URL in the external browser. Every
 * server call runs through one Polly policy, and Flurl errors become a connectivity alert, a
 * logout on 401 or an App Center error report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Flurl;
using Flurl.Http;
using Microsoft.AppCenter.Crashes;
using Polly;
using Polly.Registry;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using JalviVo.Helpers;
using JalviVo.Models;
using JalviVo.Strings;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace JalviVo.ViewModels
{
    public class FinalizingOrderPageViewModel : ValidationBase
    {
        private readonly IReadOnlyPolicyRegistry<string> _policyRegistry;
        /// <summary>
        /// Resolved once in the constructor under ApiCallPolicyKey, and every API call in this
        /// class is executed through it.
        /// </summary>
        private IAsyncPolicy _asyncPolicy;

        /// <summary>
        /// Taken from the "SelectedAddress" navigation parameter; its Id is posted as addressId
        /// when finalizing.
        /// </summary>
        private UserAddress _selectedAddress;
        /// <summary>
        /// Starts as online payment. It decides whether a gateway is required, which payment method
        /// and gatewayId are posted, and whether the success message or the browser is shown after
        /// finalizing.
        /// </summary>
        private bool _paymentOnline = true;
        private string _description;

        private Gateway _selectedGateway;
        private List<Gateway> _gateways;

        private DelegateCommand _finalizeCommand;
        private DelegateCommand _returnCommand;

        public FinalizingOrderPageViewModel(
            INavigationService navigationService,
            IPageDialogService pageDialogService,
            IDeviceService deviceService,
            IReadOnlyPolicyRegistry<string> policyRegistry)
            : base(navigationService, pageDialogService, deviceService)
        {
            _policyRegistry = policyRegistry;
            _asyncPolicy = _policyRegistry.Get<IAsyncPolicy>(AppConstants.ApiCallPolicyKey);
        }

        public bool PaymentOnline
        {
            get => _paymentOnline;
            set
            {
                // An equal value returns early, so no change notification is raised.
                if (_paymentOnline == value)
                {
                    return;
                }

                SetProperty(ref _paymentOnline, value);
                OnPropertyChanged();
            }
        }

        public string Description
        {
            get => _description;
            set
            {
                // The comparison is ordinal, so a change only in letter case still counts as a new
                // value.
                if (string.Equals(_description, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetProperty(ref _description, value);
                OnPropertyChanged();
            }
        }

        public Gateway SelectedGateway
        {
            get => _selectedGateway;
            set
            {
                if (Equals(_selectedGateway, value))
                {
                    return;
                }

                SetProperty(ref _selectedGateway, value);
                OnPropertyChanged();
            }
        }

        public List<Gateway> Gateways
        {
            get => _gateways;
            set
            {
                // List equality is by reference, so a freshly loaded list always replaces the old
                // one and notifies, even with identical items.
                if (Equals(Gateways,value))
                {
                    return;
                }

                SetProperty(ref _gateways, value);
                OnPropertyChanged();
            }
        }


        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            _selectedAddress = (UserAddress) parameters["SelectedAddress"];

            try
            {
                // The method group is passed rather than a started task, so the policy can run the
                // whole request again if it retries.
                await _asyncPolicy.ExecuteAsync(LoadGatewaysAsync);

                // Picks the smallest SortOrder; with orders 3, 1 and 2, the gateway with 1 is
                // selected. An empty list leaves SelectedGateway as it was.
                var firstGatway = Gateways.OrderBy(gateway => gateway.SortOrder).FirstOrDefault();
                if (firstGatway != null)
                {
                    SelectedGateway = firstGatway;
                }
            }
            catch (FlurlHttpException ex)
            {
                // An incomplete call means no response arrived, such as a timeout or network
                // failure, so there is no status code to inspect.
                if (!ex.Call.Completed)
                {
                    await _pageDialogService.DisplayAlertAsync("خطا در برقراری ارتباط با سرور",
                        "در حال حاضر سرویس در دسترس نمی باشد، لطفا بعدا امتحان کنید.",
                        Resources.Ok);
                    return;
                }

                if (ex.Call.HttpStatus == HttpStatusCode.Unauthorized)
                {
                    await ((App) App.Current).LogoutUserAsync();
                }
                else
                {
                    Crashes.TrackError(ex, new Dictionary<string, string>
                    {
                        {"UserId", Settings.CurrentUserId}
                    });
                }
            }
        }

        /// <summary>
        /// Requests the Gateway entity set with the current bearer token and keeps the list from
        /// the OData Value property.
        /// </summary>
        private async Task LoadGatewaysAsync()
        {
            var odataResult = await $"{AppConstants.OdataServiceUri}".AppendPathSegment("Gateway")
                .WithOAuthBearerToken(Settings.CurrentUserToken)
                .GetJsonAsync<OdataResponse<List<Gateway>>>();

            Gateways = odataResult.Value;
        }

        /// <summary>
        /// ObservesCanExecute ties the command to IsNotBusy, so it stays disabled while a
        /// finalization is running.
        /// </summary>
        public DelegateCommand FinalizeCommand =>
            _finalizeCommand ?? (_finalizeCommand =
                new DelegateCommand(ExecuteFinalizeCommand).ObservesCanExecute(()=>IsNotBusy));

        private async void ExecuteFinalizeCommand()
        {
            // Only online payment needs a gateway; cash at place continues without one.
            if (PaymentOnline && SelectedGateway == null)
            {
                await _pageDialogService.DisplayAlertAsync(null,
                    "برای پرداخت آنلاین باید یکی از درگاه ها را انتخاب نمایید",
                    "تایید");
                return;
            }

            var isConfirm =
                await _pageDialogService.DisplayAlertAsync(null,
                    "آیا از نهایی سازی این سفارش اطمینان دارید؟", Resources.Yes,
                    Resources.No);
            if (!isConfirm)
            {
                return;
            }

            // Set only after confirmation, so cancelling the dialog never leaves the command
            // disabled.
            IsBusy = true;

            try
            {
                // Read before the calls below, because GetBasketCountAsync overwrites
                // CurrentDraftOrderId with the server's new current order.
                var orderId = Settings.CurrentDraftOrderId.Value;
                
                var url = await _asyncPolicy.ExecuteAsync(CallFinalizeApiAsync);

                // Refreshes the stored basket state, then broadcasts "UpdateBasketCount" from
                // Application.Current so subscribers can update their badge.
                await _asyncPolicy.ExecuteAsync(GetBasketCountAsync);
                MessagingCenter.Send(Application.Current, "UpdateBasketCount");

                // The relative path leaves three pages and pushes the order detail page. The
                // success message is requested only for cash payment, because online payment
                // continues in the browser.
                await _navigationService.NavigateAsync("../../../ShowOrderDetailPage",
                    new NavigationParameters
                    {
                        {"OrderId", orderId.ToString()},
                        {"ShowSuccessfulMessage", !PaymentOnline}
                    });

                if (PaymentOnline)
                {
                    // A blank URL produces an error alert, but the order is already finalized and
                    // the detail page is already shown.
                    if (string.IsNullOrWhiteSpace(url))
                    {
                        await _pageDialogService.DisplayAlertAsync("خطا در اطلاعات برگشتی از سمت سرور", "",
                            "تایید");
                        return;
                    }

                    await Browser.OpenAsync(url, BrowserLaunchMode.External);
                }
            }
            catch (FlurlHttpException ex)
            {
                // Handled the same way as in OnNavigatedTo: no response, then 401 logout, then
                // anything else reported with the user id.
                if (!ex.Call.Completed)
                {
                    await _pageDialogService.DisplayAlertAsync("خطا در برقراری ارتباط با سرور",
                        "در حال حاضر سرویس در دسترس نمی باشد، لطفا بعدا امتحان کنید.",
                        Resources.Ok);
                }
                else if (ex.Call.HttpStatus == HttpStatusCode.Unauthorized)
                {
                    await ((App) App.Current).LogoutUserAsync();
                }
                else
                {
                    Crashes.TrackError(ex, new Dictionary<string, string>
                    {
                        {"UserId", Settings.CurrentUserId}
                    });
                }
            }

            // Reached after success or after a handled Flurl error, which re-enables
            // FinalizeCommand.
            IsBusy = false;
        }


        public DelegateCommand ReturnCommand =>
            _returnCommand ?? (_returnCommand = new DelegateCommand(ExecuteReturnCommand));

        private async void ExecuteReturnCommand()
        {
            await _navigationService.GoBackAsync();
        }

        /// <summary>
        /// Reads the current order endpoint and stores its order id and count in Settings,
        /// replacing the draft order id used for the finalized order.
        /// </summary>
        private async Task GetBasketCountAsync()
        {
            var result = await $"{AppConstants.CurrentOrderUri}"
                .WithOAuthBearerToken(Settings.CurrentUserToken)
                .GetJsonAsync<OrderCount>();

            Settings.CurrentDraftOrderId = result.OrderId;
            Settings.BasketCount = result.Count;
        }

        /// <summary>
        /// Posts the order, address, payment method, description and gateway, with gatewayId null
        /// for cash. The JSON string reply is the URL opened for online payment.
        /// </summary>
        private async Task<string> CallFinalizeApiAsync()
        {
            return await $"{AppConstants.FinalizeUri}"
                .WithOAuthBearerToken(Settings.CurrentUserToken)
                .PostJsonAsync(new
                {
                    orderId = Settings.CurrentDraftOrderId,
                    addressId = _selectedAddress.Id,
                    paymentName = PaymentOnline ? PaymentMethod.Online : PaymentMethod.CashAtPlace,
                    description = Description,
                    gatewayId = PaymentOnline ? SelectedGateway?.Id : default(Guid?)
                })
                .ReceiveJson<string>();
        }
    }
}
