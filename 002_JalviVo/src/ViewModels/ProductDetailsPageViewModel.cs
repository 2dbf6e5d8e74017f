/*
 * Shows one catalogue product and adds a single unit of it to the user's draft order. The product
 * arrives as a navigation parameter. The add command posts the order through the retry policy
 * fetched from the registry. Only if that succeeds does it fetch the basket count, store it with
 * the draft order id in Settings and broadcast an update. Network, authorization and server
 * failures of the order call each get their own handling, while a failed count fetch is only
 * recorded.
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Flurl.Http;
using JalviVo.Helpers;
using JalviVo.Models;
using JalviVo.Strings;
using Microsoft.AppCenter.Crashes;
using Polly;
using Polly.Registry;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace JalviVo.ViewModels
{
    /// <summary>
    /// One product of the catalogue; the user can put one of it in the basket.
    /// </summary>
    public class ProductDetailsPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds the shared API policy, looked up by key on each add.
        /// </summary>
        private readonly IReadOnlyPolicyRegistry<string> _policyRegistry;
        private MedicalDeviceViewModel _medicalDevice;

        public ProductDetailsPageViewModel(INavigationService navigationService,
            IPageDialogService pageDialogService,
            IDeviceService deviceService,
            IReadOnlyPolicyRegistry<string> policyRegistry)
            : base(navigationService, pageDialogService, deviceService)
        {
            _policyRegistry = policyRegistry;

            // Enabled only while IsNotBusy holds; Prism re-queries it when that property changes,
            // so setting IsBusy in the handler blocks a second tap during the request.
            AddToBasketCommand = new DelegateCommand(ExecuteAddToBasketCommand).ObservesCanExecute(() => IsNotBusy);
        }

        public MedicalDeviceViewModel MedicalDevice
        {
            get => _medicalDevice;
            set => SetProperty(ref _medicalDevice, value);
        }

        public DelegateCommand AddToBasketCommand { get; }

        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            // The key matches the one ProductsPageViewModel sends; if it is absent, MedicalDevice
            // keeps its earlier value, and a null one makes the add command do nothing.
            if (parameters.TryGetValue<MedicalDeviceViewModel>("MedicalDevice", out var medicalDevice))
            {
                MedicalDevice = medicalDevice;
            }
        }

        /// <summary>
        /// Adds one of the product to the draft order, then refreshes the basket count and badge.
        /// A failed refresh is not reported, since the product is already in the basket.
        /// </summary>
        private async void ExecuteAddToBasketCommand()
        {
            if (MedicalDevice == null)
            {
                return;
            }

            IsBusy = true;

            // Both calls below run through this policy, so any retry it performs repeats the whole
            // HTTP request.
            var policy = _policyRegistry.Get<IAsyncPolicy>(AppConstants.ApiCallPolicyKey);

            try
            {
                await policy.ExecuteAsync(PlaceOrderAsync);
            }
            catch (FlurlHttpException httpEx)
            {
                // Completed is false when no response came back, so there is no status or body to
                // read.
                if (!httpEx.Call.Completed)
                {
                    await _pageDialogService.DisplayAlertAsync("خطا در برقراری ارتباط با سرور", "در حال حاضر سرویس در دسترس نمی باشد، لطفا بعدا امتحان کنید.", Resources.Ok);
                }
                else if (httpEx.Call.HttpStatus == HttpStatusCode.Unauthorized)
                {
                    // A 401 means the stored token was refused; the user is logged out instead of
                    // being shown an error.
                    await ((App)App.Current).LogoutUserAsync();
                }
                else
                {
                    // The body is read once and used both for the crash report and as the alert
                    // text.
                    var responseBody = await httpEx.Call.Response.Content.ReadAsStringAsync();
                    Crashes.TrackError(httpEx, new Dictionary<string, string>
                    {
                        {"UserId", Settings.CurrentUserId},
                        {"ResponseBody", responseBody}
                    });
                    await _pageDialogService.DisplayAlertAsync(null, responseBody, Resources.Ok);
                }

                // Reset here because the early return skips the reset at the end.
                IsBusy = false;
                return;
            }

            try
            {
                // Reached only after the order was placed; the count and draft order id are
                // written to Settings before the message below is sent.
                await policy.ExecuteAsync(GetBasketCountAsync);
                MessagingCenter.Send(Application.Current, "UpdateBasketCount");
            }
            catch (FlurlHttpException httpEx)
            {
                Crashes.TrackError(httpEx, new Dictionary<string, string>
                {
                    {"UserId", Settings.CurrentUserId}
                });
            }

            // Shown even when the count refresh failed, since the product was already added.
            await _pageDialogService.DisplayAlertAsync(null, "محصول به سبد خرید شما اضافه شد", Resources.Ok);

            IsBusy = false;

            await _navigationService.GoBackAsync();
        }

        private async Task PlaceOrderAsync()
        {
            // Quantity is always 1, so each tap adds one unit; MedicalDevice is read each time the
            // policy runs the call.
            await $"{AppConstants.PlaceOrderUri}"
                .WithOAuthBearerToken(Settings.CurrentUserToken)
                .PostJsonAsync(new { MedicalDeviceId = MedicalDevice.Id, Quantity = 1 });
        }

        private async Task GetBasketCountAsync()
        {
            var orderCount = await $"{AppConstants.CurrentOrderUri}"
                .WithOAuthBearerToken(Settings.CurrentUserToken)
                .GetJsonAsync<OrderCount>();

            // Both settings take the server's values rather than being changed locally.
            Settings.CurrentDraftOrderId = orderCount.OrderId;
            Settings.BasketCount = orderCount.Count;
        }
    }
}
