/*
 * Builds the app's side menu and hosts the current screen as its detail page, turning a
 * payment-result URI into either an order-details view or a failure alert. The Syncfusion list
 * handlers keep at most one menu group open and hide blank items. The back button goes back to the
 * home page first and then asks before closing the app. The basket badge on the toolbar is redrawn
 * from the stored basket count whenever the detail page or its current page changes, or when the
 * view model reports a new count.
 */
using JalviVo.Converters;
using JalviVo.Helpers;
using JalviVo.Services.Interfaces;
using JalviVo.ViewModels;
using Prism.Navigation;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using Syncfusion.DataSource;
using Syncfusion.DataSource.Extensions;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : MasterDetailPage
    {
        private INavigationService _navigationService;
        private readonly IToolbarItemBadgeService _badgeService;
        /// <summary>
        /// The group opened last. Expanding this same key again skips the collapse pass.
        /// </summary>
        private GroupResult _expandedGroup;
        public static string OrderData;
        /// <summary>
        /// The detail navigation page whose PropertyChanged this page listens to. It is kept so the
        /// handler can be detached when Detail is replaced.
        /// </summary>
        private NavigationPage _currentNavigationPage;

        public ShowOrderResult ShowOrderResult { get; set; }

        public MainPage(INavigationService navigationService,
            IToolbarItemBadgeService badgeService)
        {
            InitializeComponent();

            _navigationService = navigationService;
            _badgeService = badgeService;
            // Any caller that invokes ShowOrderResult with the payment-return data string runs
            // this handler.
            ShowOrderResult += async (data) =>
            {
                // The data is a URI whose query carries OrderId and IsSuccessful, for example
                // "...?OrderId=12&IsSuccessful=true". Data that is no absolute URI is dropped, and
                // an IsSuccessful that does not read "true" or "false" in any case is a failure.
                if (!Uri.TryCreate(data, UriKind.Absolute, out Uri myUri))
                    return;
                var orderId = HttpUtility.ParseQueryString(myUri.Query).Get("OrderId");
                string myIsSuccessful = HttpUtility.ParseQueryString(myUri.Query).Get("IsSuccessful");

                // A missing or unreadable value makes TryParse fail and leaves isSuccessful false,
                // so the failure branch runs.
                bool.TryParse(myIsSuccessful, out var isSuccessful);

                if (isSuccessful)
                {
                    // Errors from ShowOrderDetails are shown to the user as an alert with the
                    // exception's message, not rethrown.
                    try
                    {
                        (this.BindingContext as MainPageViewModel)?.ShowOrderDetails(orderId);
                    }
                    catch (Exception exception)
                    {
                        await DisplayAlert("خطا", exception.Message, "تایید");
                    }
                }
                else
                {
                    await this.DisplayAlert("پرداخت شما ناموفق بوده است.",
                            "در صورت تمایل سفارش خود را یک بار دیگر ثبت کنید و یا با پشتیبانی تماس حاصل فرمایید.",
                            "تایید");
                }
            };
        }




        private void SfListView_OnLoaded(object sender, ListViewLoadedEventArgs e)
        {
            SfListView sfListView = (SfListView)sender;

            // The menu starts with every group folded.
            sfListView.CollapseAll();
        }

        /// <summary>
        /// Keeps the menu to one open group. For example, when group B expands while A is open,
        /// every group whose key differs from B's is collapsed, and B is recorded and expanded.
        /// Only the first group in the event is considered.
        /// </summary>
        private void SfListView_OnGroupExpanding(object sender, GroupExpandCollapseChangingEventArgs e)
        {
            SfListView sfListView = (SfListView)sender;

            if (e.Groups.Count > 0)
            {
                GroupResult currentGroup = e.Groups[0];

                if (_expandedGroup == null || currentGroup.Key != _expandedGroup.Key)
                {
                    foreach (var group in sfListView.DataSource.Groups)
                    {
                        if (currentGroup.Key != group.Key)
                        {
                            sfListView.CollapseGroup(group);
                        }
                    }

                    _expandedGroup = currentGroup;
                    sfListView.ExpandGroup(_expandedGroup);
                }
            }
        }

        private void SfListView_OnQueryItemSize(object sender, QueryItemSizeEventArgs e)
        {
            // A menu record with an empty Title gets zero height, so it takes no space in the
            // list.
            if (e.ItemType == ItemType.Record && (e.ItemData as Models.MenuItem).Title == "")
            {
                e.ItemSize = 0;
                e.Handled = true;
            }
        }

        private void SfListView_OnGroupExpanded(object sender, GroupExpandCollapseChangedEventArgs e)
        {
            SfListView sfListView = (SfListView)sender;

            if (e.Groups.Count > 0)
            {
                GroupResult currentGroup = e.Groups[0];

                // A group whose only item is blank has nothing to show when opened, so the whole
                // menu folds back.
                if (currentGroup.Count == 1 && currentGroup.Items.ToList<Models.MenuItem>().First().Title == "")
                {
                    sfListView.CollapseAll();
                }
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // The base call returns false when nothing consumed the back press, for example when
            // there is no page to pop. Only then does the home or exit logic run.
            if (!base.OnBackButtonPressed())
            {
                var currentPage = ((Detail as NavigationPage))?.CurrentPage;

                if (currentPage != null && currentPage.GetType() != typeof(HomePage))
                {
                    // The absolute URI rebuilds the stack as MainPage, NavigationPage, HomePage.
                    // It is not awaited.
                    _navigationService.NavigateAsync("/MainPage/NavigationPage/HomePage");
                }
                else
                {
                    // Not awaited, so the back press returns at once while the confirmation dialog
                    // stays open.
                    HandleApplicationExitAsync();
                }
            }

            // Returning true always stops the platform's default back handling, so the app closes
            // only through the confirmation dialog.
            return true;
        }

        private async Task HandleApplicationExitAsync()
        {
            var isExitConfirmed = await DisplayAlert("خروج", "آیا مایل هستید از برنامه خارج شوید؟", "بله", "خیر");

            if (isExitConfirmed)
            {
                DependencyService.Get<ICommonServices>().CloseApp();
            }
        }

        /// <summary>
        /// Draws the basket count (none for an empty basket) on the basket toolbar item, once the
        /// toolbar of the page just shown is built.
        /// </summary>
        private async void UpdateBasketCount(int count)
        {
            await Task.Delay(1000);
            var currentView = (Detail as NavigationPage).CurrentPage;
            // The item's index in ToolbarItems tells the badge service which toolbar entry to
            // mark. A count of 5 draws "5" in white on red.
            _badgeService.SetBadge(currentView, BasketToolbarItem, ToolbarItems.IndexOf(BasketToolbarItem), count > 0 ? count.ToString() : string.Empty, Color.Red, Color.White);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext is MainPageViewModel vm)
            {
                // Lets the view model push a new basket count straight to the badge.
                vm.UpdateBasketCount = (count => UpdateBasketCount(count));
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == "Detail")
            {
                if (Detail is NavigationPage nav)
                {
                    // Detaching the old navigation page first means its later page changes no
                    // longer trigger badge updates.
                    if (_currentNavigationPage != null)
                    {
                        _currentNavigationPage.PropertyChanged -= NavigationPage_PropertyChanged;

                        _currentNavigationPage = null;
                    }
                    _currentNavigationPage = nav;
                    _currentNavigationPage.PropertyChanged += NavigationPage_PropertyChanged;
                }

                // A new detail page brings its own toolbar, so the badge is drawn again from the
                // stored count.
                UpdateBasketCount(Settings.BasketCount);
            }
        }

        private void NavigationPage_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Pushing or popping a page changes CurrentPage. The new page's toolbar needs the
            // badge too.
            if (e.PropertyName == "CurrentPage")
            {
                UpdateBasketCount(Settings.BasketCount);
            }
        }


    }
}
