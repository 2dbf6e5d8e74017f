/*
 * Drives the chart, notebook and sharing screens and the medical-device and shop screens as a user
 * would. Each test begins with server.LogInAsNewUser, whose callback may first seed that user's
 * server records, and then checks both what the screens show and what server.Store holds. The
 * helpers at the end seed addresses, readings and past orders under server.Store.Gate. They also
 * open the basket, walk to the finalizing page, find list rows by their bound view-model property
 * and fetch a shared link's page over HTTP. Loading, sync and sharing finish asynchronously, so
 * checks go through Phone.WaitUntil with a limit of 20.
 */
namespace JalviVo.Tests
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using Android.App;
    using Android.Content;
    using JalviVo.Models;
    using JalviVo.Views;
    using Realms;
    using Syncfusion.SfChart.XForms;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xunit;
    using static JalviVo.Tests.ServerFixture;

    /// <summary>
    /// The chart, notebook and sharing jobs (issue 9) and the medical device and shop jobs
    /// (issue 10), each from the app's start as a user would.
    /// </summary>
    [Collection("server")]
    public class ChartAndShopTests
    {
        /// <summary>
        /// Kept as a string because seeded rows and DTO fields compare the id as text; Guid.Parse
        /// converts it where the store's typed rows need a Guid.
        /// </summary>
        private const string OneTouch = "7d9daa14-57e1-4612-8a2c-dd4f0c7a6093";
        /// <summary>
        /// City ids the server serves; an address with any other city id is listed without a city.
        /// </summary>
        private static readonly Guid Tehran = Guid.Parse("5f42756f-2e11-48fa-be70-ce6a73e40dc0");
        private static readonly Guid Mashhad = Guid.Parse("5ba569da-8cfa-4a2c-8366-8adda81638fc");

        private readonly ServerFixture server;

        public ChartAndShopTests(ServerFixture server) => this.server = server;

        /// <summary>
        /// Opened on each use from App.RealmConfiguration, the database the app itself reads and
        /// writes.
        /// </summary>
        private static Realm Db => Realm.GetInstance(App.RealmConfiguration);

        // ---- charts, notebook and sharing ----

        [Fact]
        public void ChartMenusOpenEachChartPage()
        {
            // Nothing is seeded, because only navigation is checked.
            server.LogInAsNewUser();

            Phone.Tap("NavigateToCommand", "AllChartsOverviewPage");
            Phone.WaitForPage<AllChartsOverviewPage>();
            // Each pair gives a menu text and the page it must open; the overview offers six
            // charts.
            Phone.OpensEach(new[]
            {
                ("میانگین و وضعیت قند خون", typeof(BloodGlucoseChartPage)), ("نمودار قند خون من", typeof(MyBloodGlucoseChartPage)),
                ("نمودار CGM", typeof(CGMChartPage)), ("دفترچه قند خون روزانه", typeof(MyBloodGlucoseNotebookPage)),
                ("نمودار فشار خون من", typeof(BloodPressureChartPage)), ("نمودار وزن من", typeof(WeightChartPage)),
            });

            // The glucose submenu offers only the four glucose pages.
            Phone.TapMenu("قند خون", "نمودار های قند خون");
            Phone.WaitForPage<BloodGlucoseChartsPage>();
            Phone.OpensEach(new[]
            {
                ("میانگین و وضعیت قند خون", typeof(BloodGlucoseChartPage)), ("نمودار قند خون من", typeof(MyBloodGlucoseChartPage)),
                ("نمودار CGM", typeof(CGMChartPage)), ("دفترچه قند خون روزانه", typeof(MyBloodGlucoseNotebookPage)),
            });
        }

        [Fact]
        public void AverageAndInRangeStatisticsFollowRangeAndMealAndAreSharedAsALink()
        {
            // All readings are created on the server and reach the app by sync; each Reading gives
            // a state code, a value and how many days ago it was taken.
            server.LogInAsNewUser(user =>
            {
                // Limits: before a meal 70..130, after a meal 70..180.
                Reading(user, "101", 100, 0);
                Reading(user, "301", 200, 1);
                Reading(user, "701", 150, 2);
                Reading(user, "201", 60, 10);
                Reading(user, "701", 250, 40);
            });
            Phone.TapMenu("قند خون", "نمودار های قند خون");
            Phone.WaitForPage<BloodGlucoseChartsPage>();
            Phone.TapText("میانگین و وضعیت قند خون");
            var page = Phone.WaitForPage<BloodGlucoseChartPage>();

            // Seven days before a meal: 100, 200 and the "other" 150.
            Assert.Equal("میانگین قند خون 150 میلیگرم / دسی لیتر (برمبنای 3 رکورد)", Average());
            // Only 100 and 200 are counted here, one inside and one above the before-meal limits,
            // giving 50%, 50% and 0%; the other 150 counts toward the average but not the
            // percentages.
            Assert.Equal(new[] { "50%", "50%", "0%" }, Percents());

            // The wider range adds the 60 from ten days ago, so each band holds one of three
            // readings: 33.3%.
            Phone.Find<Syncfusion.XForms.Buttons.SfSegmentedControl>().SelectedIndex = 2;
            Assert.Equal(new[] { "33.3%", "33.3%", "33.3%" }, Percents());
            Phone.Find<Switch>().IsToggled = true;
            // The after-meal switch averages 60 and 150 from the last fourteen days: (60 + 150) /
            // 2 = 105.
            Assert.Equal("میانگین قند خون 105 میلیگرم / دسی لیتر (برمبنای 2 رکورد)", Average());
            var bars = ((IEnumerable)Phone.Find<SfChart>().Series[0].ItemsSource).Cast<ViewModels.AverageChartInfo>();
            // The bars list one average per category; only two hold readings, 60 and 150, and the
            // others show 0.
            Assert.Equal(new[] { 60.0, 0, 0, 150 }, bars.Select(bar => bar.Average));

            // SharedPage fetches the page behind the shared link, as anyone who opens the link
            // would get it.
            var html = SharedPage(() => Phone.Tap("ShareChartCommand"));
            Assert.Contains("میانگین قند خون بعد از غذا", html);
            Assert.Contains("<span class=\"activeTimeRange\">۱۴ روز</span>", html);
            Assert.Contains("میانگین: 105 میلی گرم در دسی لیتر، از 2 رکورد", html);
            // No %name% template placeholder may be left unfilled in the shared page.
            Assert.DoesNotMatch("%[A-Za-z0-9]+%", html);
            // The chart image must be embedded inline as base64 data, not linked.
            Assert.Contains("base64,iVBOR", html);

            // The in-range tab of all readings is shared with its own page.
            Phone.Find<Syncfusion.XForms.Buttons.SfSegmentedControl>().SelectedIndex = 4;
            // Selecting the second tab switches to the in-range view before sharing.
            Phone.Find<Syncfusion.XForms.TabView.SfTabView>().SelectedIndex = 1;
            html = SharedPage(() => Phone.Tap("ShareChartCommand"));
            Assert.Contains("<span class=\"activeTimeRange\">همه</span>", html);
            // The shared in-range page shows the same 33.3% for the high and low bands as the
            // screen did.
            Assert.Contains("بالا: 33.3٪", html);
            Assert.Contains("پایین: 33.3٪", html);

            // Ninety days before a meal; the highest reading is the same after a meal, yet the
            // bands move to the before-meal limits.
            Phone.Find<Syncfusion.XForms.TabView.SfTabView>().SelectedIndex = 0;
            Phone.Find<Syncfusion.XForms.Buttons.SfSegmentedControl>().SelectedIndex = 0;
            Phone.Find<Switch>().IsToggled = false;
            Assert.Equal(130.0, ((NumericalAxis)Phone.Find<SfChart>().SecondaryAxis).StripLines.First().Start);
            // Ninety days before a meal takes 100, 200, 150 and the 250 from forty days ago: 700 /
            // 4 = 175.
            Assert.Equal("میانگین قند خون 175 میلیگرم / دسی لیتر (برمبنای 4 رکورد)", Average());
            // A page opened over it and closed again leaves the chosen range.
            Phone.TapMenu("ثبت شکایت");
            Phone.WaitForPage<TicketPage>();
            Phone.Tap("CancelCommand");
            Phone.WaitForPage<BloodGlucoseChartPage>();
            Assert.Equal("میانگین قند خون 175 میلیگرم / دسی لیتر (برمبنای 4 رکورد)", Average());

            // The null-safe check skips labels whose text is null; the first label with this
            // prefix is the average line.
            string Average() => Phone.Texts(page).First(text => text?.StartsWith("میانگین قند خون") == true);
            // Every text ending in % counts as a band percentage, in the order the page draws
            // them.
            string[] Percents() => Phone.Texts(page).Where(text => text?.EndsWith("%") == true).ToArray();
        }

        [Fact]
        public void PerTestStateChartShowsASeriesPerStateAndIsSharedAsALink()
        {
            server.LogInAsNewUser(user =>
            {
                // The two readings in the first series are 90 from three days ago and 110 from one
                // day ago, so oldest-first order gives 90 then 110.
                Reading(user, "101", 90, 3);
                Reading(user, "101", 110, 1);
                Reading(user, "601", 170, 2);
                Reading(user, "801", 6.1, 4);
            });
            Phone.Tap("NavigateToCommand", "AllChartsOverviewPage");
            Phone.WaitForPage<AllChartsOverviewPage>();
            Phone.TapText("نمودار قند خون من");
            Phone.WaitForPage<MyBloodGlucoseChartPage>();

            var chart = Phone.Find<SfChart>();
            Assert.All(chart.Series, series => Assert.IsType<LineSeries>(series));
            Assert.Equal(new[] { "قبل از صبحانه", "بعد از صبحانه", "قبل از ناهار", "بعد از ناهار", "قبل از شام", "بعد از شام", "سایر", "HbA1c" },
                chart.Series.Select(series => series.Label));
            // Series follow the fixed label order above, so index 0 is the first state, 5 the
            // sixth and 7 the HbA1c series.
            Assert.Equal(new[] { 90.0, 110 }, Values(chart.Series[0]));
            Assert.Equal(new[] { 170.0 }, Values(chart.Series[5]));
            Assert.Equal(new[] { 6.1 }, Values(chart.Series[7]));
            // Changing the chart type rebuilds every series as columns with the same data.
            Phone.Pick("BloodGlucoseChartTypes", "ستونی");
            Assert.All(chart.Series, series => Assert.IsType<ColumnSeries>(series));
            Assert.Equal(new[] { 90.0, 110 }, Values(chart.Series[0]));

            // A per-state chart is shared the same way, as a page with its image inline.
            Assert.Contains("<img src=\"data:image/jpeg;base64,iVBOR", SharedPage(() => Phone.Tap("ShareChartCommand")));
        }

        [Fact]
        public void ContinuousChartShowsAllReadingsButHbA1cAndIsSharedAsALink()
        {
            server.LogInAsNewUser(user =>
            {
                Reading(user, "501", 140, 1);
                Reading(user, "101", 95, 2);
                Reading(user, "801", 6.4, 3);
            });
            Phone.Tap("NavigateToCommand", "AllChartsOverviewPage");
            Phone.WaitForPage<AllChartsOverviewPage>();
            Phone.TapText("نمودار CGM");
            Phone.WaitForPage<CGMChartPage>();

            var chart = Phone.Find<SfChart>();
            Assert.IsType<LineSeries>(chart.Series.Single());
            // 95 from two days ago comes before 140 from one day ago, and the HbA1c 6.4 is left
            // out.
            Assert.Equal(new[] { 95.0, 140 }, Values(chart.Series[0]));
            Phone.Pick("BloodGlucoseChartTypes", "میله ای");
            // This chart type is drawn as transposed columns, so the bars lie across the chart.
            Assert.True(((ColumnSeries)chart.Series.Single()).IsTransposed);

            var link = "";
            // The second callback captures the link itself, so its address can be checked as well
            // as its page.
            var html = SharedPage(() => Phone.Tap("ShareChartCommand"), uri => link = uri);
            // The link must point into the test server's shared-page path, which is why SharedPage
            // can fetch it.
            Assert.StartsWith(server.BaseUri + "sharedhtml/", link);
            Assert.Contains("<img src=\"data:image/jpeg;base64,iVBOR", html);
        }

        [Fact]
        public void BloodPressureAndWeightChartsPlotTheReadingsOldestFirst()
        {
            server.LogInAsNewUser(user =>
            {
                // Seeded newest first, so the oldest-first assertions below are not just the
                // seeding order.
                server.Seed("BloodPressure", user, new { SbValue = 135, DbValue = 85, TestDate = DateTimeOffset.Now.AddDays(-1) });
                server.Seed("BloodPressure", user, new { SbValue = 120, DbValue = 80, TestDate = DateTimeOffset.Now.AddDays(-5) });
                server.Seed("Weight", user, new { Value = 71.5, MeasuermentTime = DateTimeOffset.Now.AddDays(-2) });
                server.Seed("Weight", user, new { Value = 73.0, MeasuermentTime = DateTimeOffset.Now.AddDays(-9) });
            });

            Phone.TapMenu("فشار خون", "نمودار فشار خون من");
            Phone.WaitForPage<BloodPressureChartPage>();
            var chart = Phone.Find<SfChart>();
            Assert.Equal(new[] { "فشار خون دیاستولیک", "فشار خون سیستولیک" }, chart.Series.Select(series => series.Label));
            Assert.All(chart.Series, series => Assert.IsType<LineSeries>(series));
            // The diastolic series comes first; 80 from five days ago precedes 85 from one day
            // ago.
            Assert.Equal(new[] { 80, 85 }, ((IEnumerable)chart.Series[0].ItemsSource).Cast<BloodPressure>().Select(b => b.DbValue));
            Assert.Equal(new[] { 120, 135 }, ((IEnumerable)chart.Series[1].ItemsSource).Cast<BloodPressure>().Select(b => b.SbValue));
            Phone.Pick("BloodPressureChartTypes", "ستونی");
            Assert.All(chart.Series, series => Assert.IsType<ColumnSeries>(series));

            Phone.TapMenu("وزن", JalviVo.Strings.Resources.MyWeightChart);
            Phone.WaitForPage<WeightChartPage>();
            chart = Phone.Find<SfChart>();
            Assert.IsType<LineSeries>(chart.Series.Single());
            // 73.0 from nine days ago precedes 71.5 from two days ago.
            Assert.Equal(new[] { 73.0, 71.5 }, ((IEnumerable)chart.Series[0].ItemsSource).Cast<Weight>().Select(w => w.Value));
            Phone.Pick("WeightChartTypes", "سطحی");
            Assert.IsType<SplineAreaSeries>(chart.Series.Single());
        }

        [Fact]
        public void NotebookOfADateRangeIsViewedPrintedAndSharedAsAPdf()
        {
            var today = DateTime.Today;
            server.LogInAsNewUser(user =>
            {
                // With an hour given, the reading falls at that hour of its day, so 95 is shown at
                // 08:00 today.
                Reading(user, "101", 95, 0, 8);
                Reading(user, "201", 190, 0, 10);
                Reading(user, "301", 111, 5, 12);
                server.Seed("Weight", user, new { Value = 72.5, MeasuermentTime = new DateTimeOffset(today.AddHours(7)) });
            });
            Phone.TapMenu("قند خون", "دفترچه قند خون روزانه");
            Phone.WaitForPage<MyBloodGlucoseNotebookPage>();
            Phone.Set("FromDate", today.AddDays(-2));
            // The range is the last three days, today included, so the 111 from five days ago
            // stays out.
            Phone.Set("ToDate", today);

            Phone.Tap("ShowNotebookCommand");
            Phone.WaitForPage<MyBloodGlucoseWebViewPage>();
            var webView = Phone.Find<JalviVo.Controls.RalronexWebView>();
            // The web view shows a local HTML file; its Url is turned into a path and read from
            // disk.
            var notebook = File.ReadAllText(new Uri(((UrlWebViewSource)webView.Source).Url).LocalPath);
            Assert.Contains($"<td>{today:yyyy/MM/dd}</td><td>72.5</td><td><span>95</span><br /><span class=\"time\">08:00</span>", notebook);
            Assert.Contains("<span class=\"out\">190</span>", notebook);
            // A day with no readings still gets its own row.
            Assert.Contains($"<td>{today.AddDays(-2):yyyy/MM/dd}</td>", notebook);
            Assert.DoesNotContain("111", notebook);
            Phone.Tap("PrintCommand");
            // The printed job must carry exactly the HTML that was shown.
            Assert.Equal(notebook, AndroidHost.PrintManager.Jobs.Single().Html);

            AndroidHost.PressBack();
            Phone.WaitForPage<MyBloodGlucoseNotebookPage>();
            // The count of started activities is taken first, so the wait below sees only the
            // activity this share starts.
            var started = AndroidHost.StartedActivities.Count;
            Phone.Tap("ShareNotebookCommand");
            Phone.WaitUntil(() => AndroidHost.StartedActivities.Count > started, 20, "the share sheet to open");
            var chooser = AndroidHost.StartedActivities.Last();
            // The chooser wraps the real send intent, which is read from the chooser's extra.
            var send = (Intent)chooser.GetParcelableExtra(Intent.ExtraIntent);
            Assert.Equal(Intent.ActionChooser, chooser.Action);
            Assert.Equal("دفترچه قند خون من", chooser.GetStringExtra(Intent.ExtraTitle));
            Assert.Equal(Intent.ActionSend, send.Action);
            Assert.Equal("application/pdf", send.Type);
            // Read as ASCII so the binary bytes of the PDF cannot break the decoding; the row
            // texts appear as literal strings in Tj operators.
            var pdf = File.ReadAllText(new Uri(send.GetParcelableExtra(Intent.ExtraStream).ToString()).LocalPath, System.Text.Encoding.ASCII);
            Assert.StartsWith("%PDF-", pdf);
            // The PDF carries today's row with the weight and the 95 reading.
            Assert.Contains($"({today:yyyy/MM/dd} 72.5 95) Tj", pdf);
            Assert.Contains("(08:00 190) Tj", pdf);
        }

        // ---- medical devices and shop ----

        [Fact]
        public void MyDevicesAreListedByTypeAndOneIsTurnedOn()
        {
            var user = server.LogInAsNewUser(id =>
            {
                // One active glucometer and one inactive blood-pressure device, both on the server
                // before the app starts.
                server.Seed("UserMedicalDevice", id, new { MedicalDeviceId = AccuChek, IsActive = true, CreatedById = id });
                server.Seed("UserMedicalDevice", id, new { MedicalDeviceId = OmronM3, IsActive = false, CreatedById = id });
            });
            Phone.TapMenu("تجهیزات پزشکی");
            Phone.WaitForPage<MedicalDevicesPage>();
            // The lists are read only once the view model has finished loading.
            Phone.WaitUntil(() => Phone.CurrentPage.BindingContext is ViewModels.MedicalDevicesPageViewModel { IsNotBusy: true }, 20, "the devices to load");

            Assert.Equal("Accu-Chek", Shown<Models.DTO.UserMedicalDeviceShowDto>("BloodGlucoseDevices").Single().Mark);
            // No weight device is seeded, so the empty-list message for weight must be visible.
            Assert.True(Phone.Find<Label>(label => label.Text?.StartsWith("شما هنوز دستگاه اندازه گیری وزن") == true).IsVisible);
            var omron = Shown<Models.DTO.UserMedicalDeviceShowDto>("BloodPressureDevices").Single();
            Assert.False(omron.IsActive);

            // Tapping an inactive device asks for confirmation; the question carries the brand and
            // model.
            TapRow(omron);
            var question = Phone.Answer("تایید");
            Assert.Equal("آیا مایل به فعال سازی دستگاه زیر می باشید؟", question.Title);
            Assert.Equal("Omron/M3", question.Message);
            // After activation, the device must show as active in the list, in the server's rows
            // and, through sync, in the local Realm.
            Phone.WaitUntil(() => Shown<Models.DTO.UserMedicalDeviceShowDto>("BloodPressureDevices").Single().IsActive, 20, "the list to show the device on");
            Assert.True((bool)server.Store.Visible("UserMedicalDevice", user).Single(row => (string)row.Data["MedicalDeviceId"] == OmronM3).Data["IsActive"]);
            Phone.WaitUntil(() => Db.All<UserMedicalDevice>().ToList().Single(d => d.MedicalDeviceId == OmronM3).IsActive, 20, "the sync to bring the change");
        }

        [Fact]
        public void ADeviceOfATypeIsFoundByBrandAndModelAndAdded()
        {
            var user = server.LogInAsNewUser(id => server.Seed("UserMedicalDevice", id, new { MedicalDeviceId = AccuChek, IsActive = true, CreatedById = id }));
            Phone.TapMenu("تجهیزات پزشکی");
            Phone.WaitForPage<MedicalDevicesPage>();
            Phone.WaitUntil(() => Shown<Models.DTO.UserMedicalDeviceShowDto>("BloodGlucoseDevices").Length == 1, 20, "the devices to load");

            // No server: the catalogue can't load, the user is told and may still type a search.
            Phone.PointAt(new Uri($"http://127.0.0.1:{FailingServer.FreePort()}/"));
            Phone.Tap("AddMedicalDeviceCommand", "Glucometer");
            Phone.WaitForPage<AddMedicalDevicePage>();
            // With no server the catalogue fails to load and a connection-error alert is shown.
            Assert.Equal("خطا در برقراری ارتباط با سرور", Phone.Answer(JalviVo.Strings.Resources.Ok).Title);
            Phone.PointAt(server.BaseUri);
            var search = Phone.Find<SearchBar>();
            search.Text = "touch";
            ((ISearchBarController)search).OnSearchButtonPressed();
            // A search over the catalogue that never loaded gives an empty list rather than an
            // error.
            Assert.Empty(Shown<Models.DTO.MedicalDeviceSelectDto>("FilteredMedicalDevices"));
            AndroidHost.PressBack();
            Phone.WaitForPage<MedicalDevicesPage>();

            Phone.Tap("AddMedicalDeviceCommand", "Glucometer");
            Phone.WaitForPage<AddMedicalDevicePage>();
            Phone.WaitUntil(() => Shown<Models.DTO.MedicalDeviceSelectDto>("FilteredMedicalDevices").Length > 0, 20, "the catalogue to load");
            // The glucometers the user doesn't have yet, by brand and model.
            Assert.Equal(new[] { "Medisign MM1100", "OneTouch Select Plus" }, Shown<Models.DTO.MedicalDeviceSelectDto>("FilteredMedicalDevices").Select(d => d.MarkModel));
            // Nothing chosen yet: the add button does nothing.
            Assert.False(Phone.Find<Button>(button => button.Text == "افزودن").IsEnabled);

            search = Phone.Find<SearchBar>();
            // The longer search narrows the catalogue to exactly one device.
            search.Text = "touch sel";
            ((ISearchBarController)search).OnSearchButtonPressed();
            var oneTouch = Shown<Models.DTO.MedicalDeviceSelectDto>("FilteredMedicalDevices").Single();
            TapRow(oneTouch);
            // The device picture is loaded from the server by the chosen device's id.
            Assert.Equal($"{server.BaseUri}api/app/MedicalDevicePicture?MedicalDeviceId={OneTouch}",
                ((UriImageSource)Phone.Find<FFImageLoading.Forms.CachedImage>().Source).Uri.ToString());
            Phone.Tap("AddMedicalDeviceCommand");

            Phone.WaitForPage<MedicalDevicesPage>();
            Phone.WaitUntil(() => Shown<Models.DTO.UserMedicalDeviceShowDto>("BloodGlucoseDevices").Length == 2, 20, "the new device in the list");
            // The added device must be active on the server and also present in the local Realm.
            Assert.True((bool)server.Store.Visible("UserMedicalDevice", user).Single(row => (string)row.Data["MedicalDeviceId"] == OneTouch).Data["IsActive"]);
            Assert.Contains(Db.All<UserMedicalDevice>().ToList(), device => device.MedicalDeviceId == OneTouch);
        }

        [Fact]
        public void ProductsAreBrowsedAndOneIsAddedToTheBasket()
        {
            var user = server.LogInAsNewUser();
            Phone.Tap("ShowBasketCommand");
            Phone.WaitForPage<CheckoutBasketPage>();
            // A new user starts with an empty basket, which the page says.
            Assert.True(Phone.Find<Label>(label => label.Text == "سبد خرید شما خالی است").IsVisible);
            Phone.Tap("ReturnToShoppingCommand");
            Phone.WaitForPage<ProductsPage>();

            // What can be ordered, by title; a device that isn't sold is not offered.
            Assert.Equal(5, Phone.Find<StackLayout>(layout => BindableLayout.GetItemsSource(layout) != null).Children.Count);
            Assert.DoesNotContain(Phone.Texts(Phone.CurrentPage), text => text == "دستگاه تست قند خون مدیساین");
            Phone.TapText("دستگاه تست قند خون وان تاچ سلکت پلاس");
            var details = Phone.WaitForPage<ProductDetailsPage>();
            // The price is shown with thousands separators.
            Assert.Contains("3,900,000 ریال", Phone.Texts(details));
            Assert.Contains("انگلستان", Phone.Texts(details));

            Phone.Tap("AddToBasketCommand");
            Assert.Equal("محصول به سبد خرید شما اضافه شد", Phone.Answer(JalviVo.Strings.Resources.Ok).Message);
            Phone.WaitForPage<ProductsPage>();
            // The server's draft order must hold exactly one row for the added device.
            var row = server.Store.DetailsOf(server.Store.DraftOrderOf(Guid.Parse(user), false).Id).Single();
            Assert.Equal((Guid.Parse(OneTouch), 1, 3900000), (row.MedicalDeviceId, row.Quantity, row.UnitPrice));
            // The basket count kept on the phone follows the server: one item.
            Assert.Equal(1, Helpers.Settings.BasketCount);
        }

        [Fact]
        public void BasketQuantityIsChangedAndARowRemoved()
        {
            var user = server.LogInAsNewUser(id => server.Basket(id, (OneTouch, 1), (OmronM3, 1)));
            var page = OpenBasket();
            // The total 10,100,000 is 3,900,000 for one OneTouch plus 6,200,000 for one Omron.
            Assert.Contains("10,100,000", Phone.Texts(page));

            var oneTouch = Shown<OrderDetailInfoRowData>("OrderDetails").Single(row => row.Title.Contains("وان تاچ"));
            // The row's quantity picker is set directly, as choosing 3 in it would do.
            RowOf(oneTouch).Descendants().OfType<Picker>().Single().SelectedItem = 3;
            // Three OneTouch make 11,700,000, and adding the Omron's 6,200,000 gives 17,900,000.
            Phone.WaitUntil(() => Phone.Texts(page).Contains("17,900,000"), 20, "the new total");
            Assert.Contains("11,700,000", Phone.Texts(RowOf(oneTouch)));
            Phone.WaitUntil(() => server.Store.OrderDetails.Single(d => d.Id == oneTouch.OrderDetailId).Quantity == 3, 20, "the quantity to reach the server");

            var omron = Shown<OrderDetailInfoRowData>("OrderDetails").Single(row => row.Title.Contains("امرن"));
            ((Button)RowOf(omron).Descendants().Single(view => view is Button)).SendClicked();
            // The delete button is clicked and the list must shrink to one row.
            Phone.WaitUntil(() => Shown<OrderDetailInfoRowData>("OrderDetails").Length == 1, 20, "the row to go");
            Assert.Contains("11,700,000", Phone.Texts(page));
            // The removed row stays on the server, marked as deleted.
            Assert.True(server.Store.OrderDetails.Single(d => d.Id == omron.OrderDetailId).IsDeleted);
            // The basket count sums quantities, not rows: three OneTouch give 3.
            Assert.Equal(3, Helpers.Settings.BasketCount);
        }

        [Fact]
        public void ADeliveryAddressIsAddedWithAMapPinAndChosen()
        {
            var user = server.LogInAsNewUser(id =>
            {
                server.Basket(id, (OneTouch, 1));
                Address(id, Tehran, "خیابان آزادی، پلاک ۵", main: true);
                // Its city is no longer served: the address is listed without one.
                Address(id, Guid.NewGuid(), "کوچه باغ، پلاک ۲", main: false);
            });
            OpenBasket();
            Phone.Tap("NextStepCommand");
            Phone.WaitForPage<SelectUserAddressPage>();
            // The main address comes first and is chosen.
            Phone.WaitUntil(() => Chosen() == "خیابان آزادی، پلاک ۵", 20, "the main address to be chosen");
            // The address whose city the server no longer serves must still be listed.
            Phone.WaitUntil(() => Phone.Texts(Phone.CurrentPage).Contains("کوچه باغ، پلاک ۲"), 20, "the address without a city");

            Phone.Tap("AddNewAddressCommand");
            Phone.WaitForPage<EditUserAddressPage>();
            // The city picker is used only once the cities have loaded.
            Phone.WaitUntil(() => Phone.CurrentPage.BindingContext is ViewModels.EditUserAddressPageViewModel { IsNotBusy: true }, 20, "the cities to load");
            Phone.Pick("SelectedCity", "مشهد");
            Phone.Type("PostalCode", "9177948974");
            Phone.Type("PhoneNumber", "05138001234");
            // Saving without the address itself is refused.
            Phone.Tap("SaveCommand");
            // Trim allows for whitespace around the refusal message.
            Assert.Equal("آدرس را وارد کنید", Phone.Answer(JalviVo.Strings.Resources.Ok).Message.Trim());
            Phone.Type("Address", "بلوار سجاد، پلاک ۱۰");
            var map = Phone.Find<Xamarin.Forms.GoogleMaps.Map>();
            // A click on the map places the pin whose position is saved.
            map.SendMapClicked(new Xamarin.Forms.GoogleMaps.Position(36.3152, 59.5663));
            Assert.Equal(36.3152, map.Pins.Single().Position.Latitude);
            Phone.Tap("SaveCommand");

            Phone.WaitForPage<SelectUserAddressPage>();
            Phone.WaitUntil(() => Phone.Texts(Phone.CurrentPage).Contains("بلوار سجاد، پلاک ۱۰"), 20, "the new address in the list");
            var saved = server.Store.UserAddresses.Single(a => a.UserId == Guid.Parse(user) && a.Address == "بلوار سجاد، پلاک ۱۰");
            // The location is stored as latitude and longitude joined by a comma, and a newly
            // added address is not the main one.
            Assert.Equal((Mashhad, "9177948974", "05138001234", "36.3152,59.5663", false),
                (saved.CityId, saved.PostalCode, saved.PhoneNumber, saved.GEOLocation, saved.IsMainPostalAddress));
            Assert.Contains("مشهد", Phone.Texts(Phone.CurrentPage));
            // Adding an address leaves the main address chosen.
            Assert.Equal("خیابان آزادی، پلاک ۵", Chosen());

            Phone.TapText("بلوار سجاد، پلاک ۱۰");
            Assert.Equal("بلوار سجاد، پلاک ۱۰", Chosen());
            Phone.Tap("NextStepCommand");
            Phone.WaitForPage<FinalizingOrderPage>();

            // The chosen row is the one whose check-mark label is visible; its address is the
            // third label under that label's parent. With no mark visible the result is null.
            static string Chosen() => Phone.CurrentPage.Descendants().OfType<Label>().FirstOrDefault(label => label.Text == "\uf00c" && label.IsVisible)
                ?.Parent.Descendants().OfType<Label>().ElementAt(2).Text;
        }

        [Fact]
        public void AnOrderIsPlacedToBePaidOnDelivery()
        {
            var user = server.LogInAsNewUser(id =>
            {
                server.Basket(id, (OmronM3, 2));
                Address(id, Mashhad, "بلوار سجاد، پلاک ۱۰", main: true);
            });
            // The number of opened browser pages is recorded so the test can show that paying on
            // delivery opens none.
            var opened = Browser.Opened.Count;
            // While the callback runs the shop offers no gateway, so online payment must be
            // refused.
            ToFinalizing(() =>
            {
                // No bank gateway is in service today: online payment can't be chosen without one.
                Phone.Tap("FinalizeCommand");
                Assert.Equal("برای پرداخت آنلاین باید یکی از درگاه ها را انتخاب نمایید", Phone.Answer("تایید").Message);
            });
            // Paying on delivery is chosen by checking its radio button.
            Phone.Find<Syncfusion.XForms.Buttons.SfRadioButton>(radio => radio.Text == "پرداخت در محل").IsChecked = true;
            Phone.Type("Description", "لطفا عصر تحویل دهید");
            Phone.Tap("FinalizeCommand");
            Phone.Answer(JalviVo.Strings.Resources.Yes);

            var page = Phone.WaitForPage<ShowOrderDetailPage>();
            var order = server.Store.Orders.Single(o => o.UserId == Guid.Parse(user));
            var placed = Phone.Answer("تایید");
            Assert.Equal("سفارش شما با موفقیت ثبت شد", placed.Title);
            Assert.StartsWith($"شماره سفارش شما {order.OrderNumber} می باشد.", placed.Message);
            // The amount 12,400,000 is two Omron devices at 6,200,000 each.
            Assert.Equal((ApiServer.OrderStatus.New, ApiServer.PaymentMethod.CashAtPlace, ApiServer.PaymentStatus.Unpaid, 12400000, "لطفا عصر تحویل دهید"),
                (order.OrderStatus, order.PaymentMethod, order.PaymentStatus, order.AmountSentToGateway, order.Description));
            Phone.WaitUntil(() => Phone.Texts(page).Contains("پرداخت نقدی در محل"), 20, "the order to show");
            Assert.Contains($"شماره سفارش: {order.OrderNumber}", Phone.Texts(page));
            Assert.Contains("جدید", Phone.Texts(page));
            Assert.Contains("مبلغ: 12,400,000", Phone.Texts(page));
            Assert.Contains(Phone.Texts(page), text => text?.StartsWith("مشهد، بلوار سجاد، پلاک ۱۰") == true);
            // Paying on delivery opens no bank page.
            Assert.Equal(opened, Browser.Opened.Count);
            Assert.Equal(0, Helpers.Settings.BasketCount);
            // A placed order empties the basket, so the user has no draft order left.
            Assert.Null(server.Store.DraftOrderOf(Guid.Parse(user), false));
        }

        [Fact]
        public void ReturnFromThePaymentPageShowsTheFailureThenThePaidOrder()
        {
            var user = server.LogInAsNewUser(id =>
            {
                server.Basket(id, (OneTouch, 1));
                Address(id, Tehran, "خیابان آزادی، پلاک ۵", main: true);
            });
            ToFinalizing();
            // A gateway is already selected by default, so finalizing goes straight to online
            // payment.
            Assert.Equal("درگاه بانک ملت", ((ViewModels.FinalizingOrderPageViewModel)Phone.CurrentPage.BindingContext).SelectedGateway.Name);
            var started = AndroidHost.StartedActivities.Count;
            Phone.Tap("FinalizeCommand");
            Phone.Answer(JalviVo.Strings.Resources.Yes);

            // The bank page (unpaid) sends the browser back to the app, which says so.
            var failed = Phone.Answer("تایید");
            Assert.Equal("پرداخت شما ناموفق بوده است.", failed.Title);
            var order = server.Store.Orders.Single(o => o.UserId == Guid.Parse(user));
            var payment = Browser.Opened.Last();
            // GetLeftPart drops the query, so only the path to the order's payment page is
            // compared.
            Assert.Equal($"{server.BaseUri}payment/{order.Id}", payment.GetLeftPart(UriPartial.Path));
            Assert.Equal(ApiServer.PaymentStatus.UnsuccessfulPayment, order.PaymentStatus);
            var link = $"ralronex://payment?OrderId={order.Id}&IsSuccessful=false";
            var intents = AndroidHost.StartedActivities.Skip(started).ToList();
            // The return link opens a view intent, and MainActivity receives the same link under
            // the Referer Link extra.
            Assert.Contains(intents, intent => intent.Action == Intent.ActionView && intent.Data?.ToString() == link);
            Assert.Contains(intents, intent => intent.Component?.ClassName == typeof(Droid.MainActivity).FullName && intent.GetStringExtra("Referer Link") == link);
            var details = Phone.WaitForPage<ShowOrderDetailPage>();

            // Paid after all: going back to the bank page returns to the order, shown as paid.
            Assert.True(server.Store.MarkPaid(order.Id));
            Browser.OpenAsync(payment, BrowserLaunchMode.External).Wait();
            Assert.Equal("سفارش شما با موفقیت ثبت شد", Phone.Answer("تایید").Title);
            var paid = Phone.WaitForPage<ShowOrderDetailPage>();
            // The paid order opens on a new details page, not the earlier one.
            Assert.NotSame(details, paid);
            Phone.WaitUntil(() => Phone.Texts(paid).Contains("پرداخت شده"), 20, "the order to show as paid");
            Assert.Contains("پرداخت اینترنتی", Phone.Texts(paid));

            // A return link without its result is no success.
            AndroidHost.OpenLink($"ralronex://payment?OrderId={order.Id}");
            Assert.Equal("پرداخت شما ناموفق بوده است.", Phone.Answer("تایید").Title);
        }

        [Fact]
        public void OrderHistoryListsPlacedOrdersAndOneIsOrderedAgain()
        {
            var user = server.LogInAsNewUser(id =>
            {
                PastOrder(id, (OmronM3, 1), (OneTouch, 2));
                server.Basket(id, (AccuChek, 1));
            });
            Phone.TapMenu("پروفایل", "سوابق سفارش ها");
            var page = Phone.WaitForPage<OrdersPage>();
            // Only placed orders are taken, because the basket is itself a draft order of the same
            // user.
            var placed = server.Store.Orders.Single(o => o.UserId == Guid.Parse(user) && o.OrderStatus != ApiServer.OrderStatus.Draft);
            // The basket is no placed order.
            Phone.WaitUntil(() => Phone.Texts(page).Contains($"شماره سفارش: {placed.OrderNumber}"), 20, "the orders to load");
            Assert.Single(Phone.Texts(page), text => text.StartsWith("شماره سفارش"));
            Assert.Contains("دریافت شده", Phone.Texts(page));
            // The quantity is 1 + 2 = 3 across the order's rows.
            Assert.Contains("تعداد: 3", Phone.Texts(page));
            // One Omron at 6,200,000 plus two OneTouch at 3,900,000 each gives 14,000,000.
            Assert.Contains("مبلغ: 14,000,000 ریال", Phone.Texts(page));

            Phone.TapText("سفارش دوباره");
            Phone.WaitForPage<CheckoutBasketPage>();
            Phone.WaitUntil(() => Shown<OrderDetailInfoRowData>("OrderDetails").Length == 3, 20, "the order's rows in the basket");
            // Ordering again adds the order's rows to the basket that already held one AccuChek;
            // the quantities are sorted because row order is not fixed.
            Assert.Equal(new[] { 1, 1, 2 }, Shown<OrderDetailInfoRowData>("OrderDetails").Select(row => row.Quantity).OrderBy(q => q));
            // The basket count is 1 + 1 + 2 = 4.
            Assert.Equal(4, Helpers.Settings.BasketCount);
        }

        [Fact]
        public void AnOrdersDetailsAreShownAndItIsOrderedAgain()
        {
            var user = server.LogInAsNewUser(id => PastOrder(id, (OneTouch, 2)));
            Phone.TapMenu("پروفایل", "سوابق سفارش ها");
            Phone.WaitForPage<OrdersPage>();
            var placed = server.Store.Orders.Single(o => o.UserId == Guid.Parse(user));
            Phone.WaitUntil(() => Phone.Texts(Phone.CurrentPage).Contains($"شماره سفارش: {placed.OrderNumber}"), 20, "the orders to load");

            Phone.TapText($"شماره سفارش: {placed.OrderNumber}");
            var page = Phone.WaitForPage<ShowOrderDetailPage>();
            Phone.WaitUntil(() => Phone.Texts(page).Contains("دستگاه تست قند خون وان تاچ سلکت پلاس"), 20, "the order to load");
            // The three texts after the first device title are its title, quantity and line total:
            // 2 × 3,900,000 = 7,800,000.
            Assert.Equal(new[] { "دستگاه تست قند خون وان تاچ سلکت پلاس", "2", "7,800,000" }, Phone.Texts(page).SkipWhile(text => text?.StartsWith("دستگاه") != true).Take(3));
            Assert.Contains("دریافت شده", Phone.Texts(page));
            Assert.Contains("پرداخت نقدی در محل", Phone.Texts(page));
            Assert.Contains(Phone.Texts(page), text => text?.StartsWith("تهران، خیابان آزادی، پلاک ۵") == true);

            Phone.Tap("ReOrderCommand");
            Phone.WaitForPage<CheckoutBasketPage>();
            Phone.WaitUntil(() => Shown<OrderDetailInfoRowData>("OrderDetails").Length == 1, 20, "the order's rows in the basket");
            var row = server.Store.DetailsOf(server.Store.DraftOrderOf(Guid.Parse(user), false).Id).Single();
            // Ordering again copies the quantity 2 into the new draft order.
            Assert.Equal((Guid.Parse(OneTouch), 2), (row.MedicalDeviceId, row.Quantity));

            // With a token the server no longer accepts, ordering again logs the user out, once,
            // and opens no basket.
            AndroidHost.PressBack();
            Phone.WaitForPage<ShowOrderDetailPage>();
            Phone.WaitUntil(() => Phone.CurrentPage.BindingContext is ViewModels.ShowOrderDetailPageViewModel { IsNotBusy: true }, 20, "the order to load again");
            // The number of pages shown so far is recorded, so that only pages pushed after the
            // tap are counted.
            var shown = Xamarin.Forms.Platform.Android.FormsPlatform.History.Count;
            Helpers.Settings.CurrentUserToken = "revoked";
            Phone.Tap("ReOrderCommand");
            Phone.WaitForPage<LoginByPhoneNumberPage>();
            // The pause lets any second logout push its page before the count is checked.
            System.Threading.Thread.Sleep(2000);
            // Exactly one login page may be pushed after the tap.
            Assert.Single(Xamarin.Forms.Platform.Android.FormsPlatform.History.Skip(shown), page => page is LoginByPhoneNumberPage);
            Assert.IsType<LoginByPhoneNumberPage>(Phone.CurrentPage);
        }

        // ---- helpers ----

        /// <summary>
        /// An order the user placed last month, paid on delivery and received.
        /// </summary>
        private void PastOrder(string user, params (string Device, int Quantity)[] rows)
        {
            // The address is added first; the order below takes the most recently added address.
            Address(user, Tehran, "خیابان آزادی، پلاک ۵", main: true);
            // The order is built under the store's gate so that no request sees it half made.
            lock (server.Store.Gate)
            {
                server.Basket(user, rows);
                var order = server.Store.DraftOrderOf(Guid.Parse(user), false);
                // Last() is the address added just above.
                order.UserAddressId = server.Store.UserAddresses.Last().Id;
                order.PaymentMethod = ApiServer.PaymentMethod.CashAtPlace;
                // The amount is whatever the store computes for the order's rows.
                order.AmountSentToGateway = server.Store.AmountOf(order.Id);
                order.FinalizedByUserDateTime = DateTimeOffset.Now.AddDays(-30);
                order.OrderStatus = ApiServer.OrderStatus.Received;
            }
        }

        /// <summary>
        /// The user taps the basket once the app knows what it holds (the home page fetches it),
        /// and waits for its rows.
        /// </summary>
        private static CheckoutBasketPage OpenBasket()
        {
            // The basket button needs the draft order id, which the home page fetches after login.
            Phone.WaitUntil(() => Helpers.Settings.CurrentDraftOrderId != null, 20, "the app to learn the basket");
            Phone.Tap("ShowBasketCommand");
            var page = Phone.WaitForPage<CheckoutBasketPage>();
            // The rows come first, then the order's number, state and total.
            Phone.WaitUntil(() => Shown<OrderDetailInfoRowData>("OrderDetails").Length > 0 && !((ViewModels.CheckoutBasketPageViewModel)page.BindingContext).IsBusy, 20, "the basket to load");
            return page;
        }

        /// <summary>
        /// An address the user saved earlier.
        /// </summary>
        private void Address(string user, Guid city, string text, bool main)
        {
            // The gate keeps the list from changing while the server reads it.
            lock (server.Store.Gate)
            {
                // A fresh Version from the store lets sync pick the address up as a new record.
                server.Store.UserAddresses.Add(new ApiServer.UserAddress
                {
                    Id = Guid.NewGuid(), UserId = Guid.Parse(user), CityId = city, Address = text, PhoneNumber = "09120001122",
                    GEOLocation = "35.7,51.4", IsMainPostalAddress = main, Version = server.Store.NextVersion("UserAddress"),
                });
            }
        }

        /// <summary>
        /// From the basket through the address (the main one) to the page that places the order;
        /// the arrangement runs while the shop offers no bank gateway.
        /// </summary>
        private void ToFinalizing(Action withoutGateways = null)
        {
            OpenBasket();
            Phone.Tap("NextStepCommand");
            Phone.WaitForPage<SelectUserAddressPage>();
            Phone.WaitUntil(() => Phone.CurrentPage.BindingContext is ViewModels.SelectUserAddressPageViewModel { SelectedUserAddress: not null }, 20, "an address to be chosen");
            // Only gateways active now are saved, so only those are switched back on.
            var gateways = server.Store.Gateways.Where(g => g.IsActive).ToList();
            try
            {
                // With a callback every gateway is switched off; without one they stay on.
                gateways.ForEach(g => g.IsActive = withoutGateways == null);
                Phone.Tap("NextStepCommand");
                Phone.WaitForPage<FinalizingOrderPage>();
                Phone.WaitUntil(() => Phone.CurrentPage.BindingContext is ViewModels.FinalizingOrderPageViewModel { Gateways: not null }, 20, "the gateways to load");
                withoutGateways?.Invoke();
            }
            finally
            {
                // The finally block restores the gateways even if the callback's assertion fails,
                // because the server is shared with later tests.
                gateways.ForEach(g => g.IsActive = true);
            }
        }

        /// <summary>
        /// A glucose reading the user recorded on another phone, the given days ago (now, or at the
        /// given hour), with the profile's limits of the day.
        /// </summary>
        private void Reading(string user, string stateCode, double value, int daysAgo, int hour = -1)
        {
            // With no hour the time is now minus the given days; otherwise it is midnight of that
            // day plus the hour, so 5 days and hour 12 gives noon five days ago.
            var time = hour < 0 ? DateTimeOffset.Now.AddDays(-daysAgo) : new DateTimeOffset(DateTime.Today.AddDays(-daysAgo).AddHours(hour));
            // server.Reading builds the record with the user's limits for that day.
            server.Seed("BloodGlucose", user, server.Reading(stateCode, value, time));
        }

        /// <summary>
        /// The items of the list whose rows are bound to the given view-model property.
        /// </summary>
        private static T[] Shown<T>(string boundList)
        {
            // The list is found by the view-model property its ItemsSource is bound to, not by its
            // position on the page.
            var list = Phone.Find<ItemsView<Cell>>(view => Phone.BoundPath(view, ItemsView<Cell>.ItemsSourceProperty) == boundList);
            // A list with no items source yet gives an empty array, so waits on Length see 0
            // rather than throwing.
            return ((IEnumerable)list.ItemsSource)?.Cast<T>().ToArray() ?? new T[0];
        }

        /// <summary>
        /// Taps the row of the list that shows the item.
        /// </summary>
        private static void TapRow(object item)
        {
            // Only visible lists are searched, and the item must be in the list's items source.
            var list = Phone.Find<ListView>(view => view.IsVisible && ((IEnumerable)view.ItemsSource)?.Cast<object>().Contains(item) == true);
            // The item's index in the items source is the row that gets tapped.
            list.NotifyRowTapped(((IEnumerable)list.ItemsSource).Cast<object>().ToList().IndexOf(item), null);
        }

        /// <summary>
        /// The row of a list that shows the item, as the list draws it.
        /// </summary>
        private static View RowOf(object item)
        {
            var list = Phone.Find<ListView>(view => ((IEnumerable)view.ItemsSource)?.Cast<object>().Contains(item) == true);
            // The drawn cell is matched by binding context, so it must be the very item object,
            // not an equal copy.
            return ((ITemplatedItemsView<Cell>)list).TemplatedItems.OfType<ViewCell>().Single(cell => cell.BindingContext == item).View;
        }

        private static double[] Values(ChartSeries series)
        {
            // The series must hold blood-glucose readings; their values are returned in the
            // series' order.
            return ((IEnumerable)series.ItemsSource).Cast<BloodGlucose>().Select(reading => reading.Value).ToArray();
        }

        /// <summary>
        /// The page behind the link the user shared last, as anyone who opens the link gets it.
        /// </summary>
        private static string SharedPage(Action share, Action<string> sharedLink = null)
        {
            // The request count is taken first, so the wait sees only the share this call makes.
            var shared = Share.Requests.Count;
            share();
            Phone.WaitUntil(() => Share.Requests.Count > shared, 20, "the chart to be shared");
            var link = Share.Requests.Last().Uri;
            sharedLink?.Invoke(link);
            using var client = new HttpClient();
            // The page is fetched with a plain HttpClient, outside the app and without its login,
            // as anyone opening the link would fetch it.
            return client.GetStringAsync(link).Result;
        }
    }
}
