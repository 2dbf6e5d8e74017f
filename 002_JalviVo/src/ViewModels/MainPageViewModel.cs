/*
 * Drives the app's slide-out main menu and its shell actions. These are a fixed list of grouped
 * menu entries, tap handling that turns an entry into a Prism navigation path, logout, sync and
 * basket shortcuts, and the user's displayed name read from the local Realm database. On each
 * navigation to the page it refreshes the basket count from the server through a Polly policy,
 * stores it in Settings and pushes it to the UpdateBasketCount callback, which the
 * "UpdateBasketCount" MessagingCenter message also fires. It then consumes any pending payment
 * return URI in MainPage.OrderData, showing the order details on success or an alert otherwise.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web;
using AspNetIdentityAuthenticationService.Interfaces;
using Flurl.Http;
using JalviVo.Helpers;
using JalviVo.Models;
using JalviVo.Strings;
using JalviVo.Views;
using Polly;
using Polly.Registry;
using Prism;
using Prism.Commands;
using Prism.Navigation;
using Prism.Services;
using Realms;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Xamarin.Essentials;
using Xamarin.Forms;
using MenuItem = JalviVo.Models.MenuItem;
using ItemTappedEventArgs = Syncfusion.ListView.XForms.ItemTappedEventArgs;

namespace JalviVo.ViewModels
{
    /// <summary>
    /// Commands are built once in the constructor; only ShowBasketCommand has a setter, so the
    /// others stay fixed for the view model's life.
    /// </summary>
    public class MainPageViewModel : ViewModelBase
    {
        /// <summary>
        /// Looked up in OnNavigatedTo by AppConstants.ApiCallPolicyKey to wrap the basket-count
        /// request, so how a failing request is handled depends on the policy registered under that
        /// key.
        /// </summary>
        private readonly IReadOnlyPolicyRegistry<string> _policyRegistry;
        /// <summary>
        /// Callback that receives the basket count; it stays null until assigned, and every
        /// invocation goes through ?. so nothing happens without one.
        /// </summary>
        private UpdateBasketCount _updateBasketCount;
        /// <summary>
        /// Opened when the view model is built, using the app-wide configuration; used only to look
        /// up the current user by id.
        /// </summary>
        private readonly Realm _realm = Realm.GetInstance(App.RealmConfiguration);

        public MainPageViewModel(INavigationService navigationService,
                                 IPageDialogService pageDialogService,
                                 IDeviceService deviceService,
                                 IAuthenticationService authenticationService,
                                 IReadOnlyPolicyRegistry<string> policyRegistry) :
            base(navigationService, pageDialogService, deviceService) 
        {
            _policyRegistry = policyRegistry;

            // The handler ignores any payload and re-pushes the count already stored in Settings;
            // Destroy removes this subscription.
            MessagingCenter.Subscribe<Application>(this, "UpdateBasketCount",sender =>
            {
                UpdateBasketCount?.Invoke(JalviVo.Helpers.Settings.BasketCount);
            });

            NavigateCommand = new DelegateCommand<ItemTappedEventArgs>(NavigateAsync);
            // ObservesCanExecute re-evaluates the command when IsNotBusy changes; LogoutAsync sets
            // IsBusy around its navigation, so the command's availability follows that flag during
            // logout.
            LogoutCommand = new DelegateCommand(LogoutAsync).ObservesCanExecute(() => IsNotBusy);
            NavigateToHomeCommand = new DelegateCommand(NavigateToHomeAsync);
            NavigateToUserProfileCommand = new DelegateCommand(NavigateToUserProfileAsync);
            SyncCommand = new DelegateCommand(NavigateToSyncPage);
            UpdateUserFullNameCommand = new DelegateCommand(ExecuteUpdateUserFullNameCommand);
            ShowBasketCommand = new DelegateCommand(ExecuteShowBasketCommand);
           
            // Several entries repeat the same GroupTitle, while entries with an empty Title stand
            // alone under their own GroupTitle. NavigateAsync opens such a lone entry when its
            // group header is tapped. IsModal and UseNavigationPage are passed straight into the
            // navigation call, so UserProfilePage, for example, opens modally without a
            // NavigationPage wrapper.
            MenuItems = new ObservableCollection<MenuItem>
            {
                new MenuItem{
                    GroupTitle = "\uF015 صفحه اصلی",
                    Title = "",
                    PageName = "HomePage",
                    Icon = ""
                },
                new MenuItem{
                    GroupTitle = "\uF406  پروفایل من",
                    Title = "مشخصات من",
                    PageName = "UserProfilePage",
                    Icon = "\uF406",
                    IsModal = true,
                    UseNavigationPage = false
                },
                new MenuItem{
                    GroupTitle = "\uF406  پروفایل من",
                    Title = "سوابق سفارش ها",
                    PageName = "OrdersPage",
                    Icon = "\uF07A"
                },
                new MenuItem{
                    GroupTitle = "\uF406  پروفایل من",
                    Title = "تغییر رمز عبور",
                    PageName = "ChangePasswordPage",
                    Icon = "\uF084",
                    IsModal = true,
                    UseNavigationPage = false
                },
                
                new MenuItem{
                    GroupTitle = "\uF043  قند خون",
                    Title = "قند خون من",
                    PageName = "BloodGlucosePage",
                    Icon = "\uF0CA"
                },
                new MenuItem{
                    GroupTitle = "\uF043  قند خون",
                    Title = "دفترچه قند خون روزانه",
                    PageName = "MyBloodGlucoseNotebookPage",
                    Icon = "\uF31C"
                },
                new MenuItem{
                    GroupTitle = "\uF043  قند خون",
                    Title = "نمودار های قند خون",
                    PageName = "BloodGlucoseChartsPage",
                    Icon = "\uF080"
                },
                new MenuItem{
                    GroupTitle = "\uF21E  فشار خون",
                    Title = "فشار خون من",
                    PageName = "BloodPressurePage",
                    Icon = "\uF0CA"
                },
                new MenuItem{
                    GroupTitle = "\uF21E  فشار خون",
                    Title = "نمودار فشار خون من",
                    PageName = "BloodPressureChartPage",
                    Icon = "\uF080"
                },
                new MenuItem{
                    GroupTitle = "\uF496  وزن",
                    Title = "وزن من",
                    PageName = "WeightPage",
                    Icon = "\uF0CA"
                },
                new MenuItem{
                    GroupTitle = "\uF496  وزن",
                    Title = Resources.MyWeightChart,
                    PageName = "WeightChartPage",
                    Icon = "\uF080"
                },
                new MenuItem{
                    GroupTitle = "\uF0FE  حملات میگرنی",
                    Title = "حملات میگرنی من",
                    PageName = "MigraneAttackPage",
                    Icon = "\uF0CA"
                },
                new MenuItem{
                    GroupTitle = "\uF0F3  یادآوری ها",
                    Title = "",
                    PageName = "RemindersPage",
                    Icon = "Btn_Reminders"
                },
                new MenuItem{
                    GroupTitle = "\uF63E تجهیزات پزشکی مورد استفاده من",
                    Title = "",
                    PageName = "MedicalDevicesPage",
                    Icon = "DevicesBtn"
                },
                new MenuItem{
                    GroupTitle = "\uF02D  دانستنیهای سلامت",
                    Title = "",
                    PageName = "ArticlesPage",
                    Icon = "\uF02D"
                },
                new MenuItem{
                    GroupTitle = "\uF05A  قوانین و نحوه فروش و ارسال کالا",
                    Title = "",
                    PageName = "RulesPage",
                    Icon = "\uF05A"
                },
                new MenuItem{
                    GroupTitle = "\uF075 ثبت شکایت، نظرات و پیشنهادات",
                    Title = "",
                    PageName = "TicketPage",
                    Icon = "\uF075",
                    IsModal = true,
                    UseNavigationPage = false
                },
                new MenuItem
                {
                    GroupTitle = "\uF129  درباره ما",
                    Title = "",
                    PageName = "AboutRalronexPage",
                    Icon = "Contactus",
                },
                new MenuItem
                {
                    GroupTitle = "\uF095  تماس با ما",
                    Title = "",
                    PageName = "ContactusPage",
                    Icon = "Phonecall",
                },
                
            };
        }

        /// <summary>
        /// Refreshes the name only while the drawer is shown. It finds the user whose primary key
        /// is Settings.CurrentUserId and joins first and last name with one space, e.g. FirstName
        /// "A" and LastName "B" give "A B".
        /// </summary>
        private void ExecuteUpdateUserFullNameCommand()
        {
            if (SlideDrawerIsPresented)
            {
                User user = _realm.Find<User>(JalviVo.Helpers.Settings.CurrentUserId);
                CurrentUserFullName = user.FirstName + " " + user.LastName;
            }
        }

        /// <summary>
        /// Delegate Equals compares target and method list, so assigning the same handler again
        /// raises no PropertyChanged.
        /// </summary>
        public UpdateBasketCount UpdateBasketCount
        {
            get => _updateBasketCount;
            set
            {
                if (Equals(_updateBasketCount, value))
                    return;
                _updateBasketCount = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand<ItemTappedEventArgs> NavigateCommand { get; }
        public DelegateCommand LogoutCommand { get; }
        public DelegateCommand NavigateToHomeCommand { get; }
        public DelegateCommand NavigateToUserProfileCommand { get; }
        public DelegateCommand SyncCommand { get; }
        
        private DelegateCommand _showBasketCommand;

        public DelegateCommand ShowBasketCommand
        {
            get => _showBasketCommand;
            set
            {
                if (Equals(_showBasketCommand, value))
                    return;
                _showBasketCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand UpdateUserFullNameCommand { get; }

        private bool _slideDrawerIsPresented;

        /// <summary>
        /// Bound to the drawer's open state; LogoutAsync closes the drawer through it, and
        /// ExecuteUpdateUserFullNameCommand reads it to decide whether to refresh the name.
        /// </summary>
        public bool SlideDrawerIsPresented
        {
            get => _slideDrawerIsPresented;
            set
            {
                if (_slideDrawerIsPresented == value)
                    return;
                SetProperty(ref _slideDrawerIsPresented, value);
                OnPropertyChanged();
            }
        }
        
        private ObservableCollection<MenuItem> _menuItems;

        public ObservableCollection<MenuItem> MenuItems
        {
            get => _menuItems;
            set
            {
                if (Equals(MenuItems, value))
                    return;
                SetProperty(ref _menuItems, value);
                OnPropertyChanged();
            }
        }
        
        
        private string _currentUserFullName;

        public string CurrentUserFullName
        {
            get => _currentUserFullName;
            set
            {
                // Ordinal comparison, so names that differ only in letter case still count as a
                // change.
                if (string.Equals(_currentUserFullName, value, StringComparison.Ordinal))
                    return;
                SetProperty(ref _currentUserFullName, value);
                OnPropertyChanged();
            }
        }

        
        /// <summary>
        /// Opens the checkout basket wrapped in a NavigationPage, without modal navigation.
        /// </summary>
        private async void ExecuteShowBasketCommand()
        {
            await _navigationService.NavigateAsync($"NavigationPage/{nameof(CheckoutBasketPage)}");
        }

        

        private async void NavigateToHomeAsync()
        {
            await _navigationService.NavigateAsync("NavigationPage/HomePage");
        }

        /// <summary>
        /// Modal path with no NavigationPage prefix, the same way the UserProfilePage menu entry
        /// opens.
        /// </summary>
        private async void NavigateToUserProfileAsync()
        {
            await _navigationService.NavigateAsync("UserProfilePage", useModalNavigation: true);
        }

        /// <summary>
        /// Opens ManualSyncPage modally; that page runs the sync itself and goes back when it ends.
        /// </summary>
        private async void NavigateToSyncPage()
        {
            await _navigationService.NavigateAsync("ManualSyncPage", useModalNavigation: true);
        }

        /// <summary>
        /// Asks for confirmation first, and declining returns before any state changes. Clearing
        /// Settings.LoginCredentials and then opening SyncPage with the shutdown sync configuration
        /// hands the rest of logout to that page. IsBusy is reset only after that navigation call
        /// completes.
        /// </summary>
        private async void LogoutAsync()
        {
            if (!await _pageDialogService.DisplayAlertAsync("خروج از حساب کاربری",
                "آیا میخواهید از حساب کاربری خودخارج شوید؟", "بله", "خیر")) return;
            IsBusy = true;
            SlideDrawerIsPresented = false;
            Settings.LoginCredentials = null;
            var navigationParams = new NavigationParameters
            {
                {"syncConfig",SyncConfigurations.ShutDownSyncConfig}
            };
            await _navigationService.NavigateAsync("SyncPage", navigationParams, useModalNavigation: true);
            IsBusy = false;
        }

        /// <summary>
        /// Public, and also called from OnNavigatedTo after a successful payment. The flag tells
        /// the detail page to show its success message. orderId is null when the return URI has no
        /// OrderId key, because NameValueCollection.Get returns null for a missing key.
        /// </summary>
        public async void ShowOrderDetails(string orderId)
        {
            await _navigationService.NavigateAsync($"NavigationPage/{nameof(ShowOrderDetailPage)}",new NavigationParameters
            {
                {"OrderId",orderId},
                {"ShowSuccessfulMessage",true}
            });
        }

        /// <summary>
        /// Turns a list tap into a navigation call. A record tap uses that entry. A group-header
        /// tap navigates only when the group holds exactly one entry with an empty Title, as with
        /// HomePage; other headers and other item types return. UseNavigationPage prefixes the
        /// path, e.g. PageName "OrdersPage" becomes "NavigationPage/OrdersPage", and IsModal
        /// selects modal navigation.
        /// </summary>
        private async void NavigateAsync(ItemTappedEventArgs args)
        {
            string navigationPath;
            bool isModal;
            switch (args.ItemType)
            {
                case ItemType.Record:
                {
                    MenuItem item = (MenuItem) args.ItemData;
                    navigationPath = item.UseNavigationPage ? $"NavigationPage/{item.PageName}" : item.PageName;
                    isModal = item.IsModal;
                    break;
                }
                case ItemType.GroupHeader:
                {
                    GroupResult item = (GroupResult) args.ItemData;
                    // Count is tested first, so First() is reached only on a group with one item.
                    if (item.Count == 1 && item.Items.ToList<MenuItem>().First().Title == "")
                    {
                        var menuItem = item.Items.ToList<MenuItem>().First();
                        navigationPath = menuItem.UseNavigationPage ? $"NavigationPage/{menuItem.PageName}" : menuItem.PageName;
                        isModal = menuItem.IsModal;
                    }
                    else
                    {
                        return;
                    }
                    break;
                }
                default:
                    return;
            }
            // navigationPath is assigned on every branch that reaches this line; the ?? "" only
            // covers a null PageName.
            await _navigationService.NavigateAsync(navigationPath??"",useModalNavigation:isModal);
        }


        /// <summary>
        /// Requests the current draft order from AppConstants.CurrentOrderUri with the user's
        /// bearer token, then stores its id and count in Settings. The MessagingCenter handler and
        /// OnNavigatedTo read the count from there.
        /// </summary>
        private async System.Threading.Tasks.Task GetBasketCountAsync()
        {
            var output = await $"{AppConstants.CurrentOrderUri}"
                    .WithOAuthBearerToken(JalviVo.Helpers.Settings.CurrentUserToken)
                    .GetJsonAsync<OrderCount>();
            Helpers.Settings.CurrentDraftOrderId = output.OrderId;
            Helpers.Settings.BasketCount = output.Count;
        }
        
        /// <summary>
        /// With no internet access the server refresh is skipped and the callback is not fired. A
        /// FlurlHttpException escaping the policy is caught. A completed 401 response logs the user
        /// out through App; any other status, or a call with no response, is ignored. In every
        /// online case the count last stored in Settings is pushed to the callback, whether fresh
        /// or from an earlier fetch.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                var policy = _policyRegistry.Get<IAsyncPolicy>(AppConstants.ApiCallPolicyKey);
                try
                {
                    await policy.ExecuteAsync(GetBasketCountAsync);
                }
                catch (FlurlHttpException e)
                {
                    // Completed is false when no response arrived, so the status is only read for
                    // a received response.
                    if (e.Call.Completed)
                    {
                        switch (e.Call.HttpStatus)
                        {
                            case HttpStatusCode.Unauthorized:
                                await ((App) PrismApplicationBase.Current).LogoutUserAsync();
                                break;
                        }
                    }
                }
                UpdateBasketCount?.Invoke(JalviVo.Helpers.Settings.BasketCount);
            }

            // OrderData holds the payment return URI and is cleared before parsing, so a result is
            // handled only once; data that is no absolute URI is dropped.
            if (MainPage.OrderData != null)
            {
                var orderData = MainPage.OrderData;
                MainPage.OrderData = null;
                if (!Uri.TryCreate(orderData, UriKind.Absolute, out Uri result))
                    return;
                // ParseQueryString decodes the query, e.g. "?OrderId=42&IsSuccessful=true" yields
                // "42" for OrderId and "true" for IsSuccessful.
                string orderId = HttpUtility.ParseQueryString(result.Query).Get("OrderId");
                // A missing IsSuccessful, or one that is not "true" or "false" (case-insensitive),
                // reads as an unsuccessful payment.
                bool.TryParse(HttpUtility.ParseQueryString(result.Query).Get("IsSuccessful"), out bool isSuccessful);
                if (isSuccessful)
                {
                    ShowOrderDetails(orderId);
                }
                else
                {
                    await _pageDialogService.DisplayAlertAsync("پرداخت شما ناموفق بوده است.",
                        "در صورت تمایل سفارش خود را یک بار دیگر ثبت کنید و یا با پشتیبانی تماس حاصل فرمایید.",
                        "تایید");
                }
            }
        }

        /// <summary>
        /// Detaches the MessagingCenter subscription made in the constructor.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            MessagingCenter.Unsubscribe<Application>(this, "UpdateBasketCount");
        }
    }
}
