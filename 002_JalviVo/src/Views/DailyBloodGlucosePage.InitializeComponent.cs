/*
 * Assembles the page in code: a top row with a date picker bound to TestDate that fires
 * SelectedDateChangedCommand on DateSelected, a header row, and a swipeable multi-select list of
 * BloodGlucoseTests whose rows the selector picks from five templates, with the view model wired
 * by ViewModelLocator.
 */
using JalviVo.Converters;
using JalviVo.DataTemplateSelectors;
using JalviVo.i18n;
using Prism.Behaviors;
using Prism.Mvvm;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace JalviVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DailyBloodGlucosePage : ContentPage
    {
        private static string Translate(string text)
        {
            // Runs the translation markup extension from code so strings built here use the same
            // lookup as XAML.
            return (string)new TranslateExtension { Text = text }.ProvideValue(null);
        }

        /// <summary>
        /// Builds the whole page in code. The item templates sit both in the selector and in
        /// Resources under their keys.
        /// </summary>
        private void InitializeComponent()
        {
            var hbA1cTemplate = new DataTemplate(CreateHbA1cTemplateContent);
            var noneTemplate = new DataTemplate(CreateNoneTemplateContent);
            var highTemplate = new DataTemplate(CreateHighTemplateContent);
            var normalTemplate = new DataTemplate(CreateNormalTemplateContent);
            var lowTemplate = new DataTemplate(CreateLowTemplateContent);

            var bloodGlucoseDataTemplateSelector = new BloodGlucoseDataTemplateSelector
            {
                HbA1c = hbA1cTemplate,
                HighState = highTemplate,
                LowState = lowTemplate,
                None = noneTemplate,
                NormalState = normalTemplate
            };

            var resources = new ResourceDictionary();
            resources.Add("hbA1cTemplate", hbA1cTemplate);
            resources.Add("noneTemplate", noneTemplate);
            resources.Add("highTemplate", highTemplate);
            resources.Add("normalTemplate", normalTemplate);
            resources.Add("lowTemplate", lowTemplate);
            resources.Add("bloodGlucoseDataTemplateSelectorResource", bloodGlucoseDataTemplateSelector);
            resources.Add("bloodTestValueToStringConverterResource", new BloodTestValueToStringConverter());
            resources.Add("dateTimeToTimeStringConverterResource", new DateTimeToTimeStringConverter());
            resources.Add("indexToColorConverterResource", new IndexToColorConverter());
            resources.Add("bloodGlucoseValueToIsVisibleConverterResource", new BloodGlucoseValueToIsVisibleConverter());
            Resources = resources;

            Title = Translate("BloodGlucose");
            SetValue(iOSSpecific.NavigationPage.PrefersLargeTitlesProperty, true);
            SetValue(iOSSpecific.Page.LargeTitleDisplayProperty, iOSSpecific.LargeTitleDisplayMode.Always);
            SetValue(iOSSpecific.Page.UseSafeAreaProperty, true);
            ViewModelLocator.SetAutowireViewModel(this, true);
            BackgroundColor = (Color)Application.Current.Resources["pageBackgroundLightColorResource"];

            var mainGrid = new Grid
            {
                Padding = new Thickness(10, 10, 10, 0),
                ColumnSpacing = 10,
                RowSpacing = 10
            };
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            mainGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var testDateLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Text = Translate("TestDate"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(testDateLabel, 0);
            Grid.SetColumn(testDateLabel, 0);
            mainGrid.Children.Add(testDateLabel);

            TestDatePicker = new DatePicker
            {
                StyleId = "TestDatePicker",
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 110
            };
            Grid.SetRow(TestDatePicker, 0);
            Grid.SetColumn(TestDatePicker, 1);
            TestDatePicker.SetBinding(DatePicker.DateProperty, "TestDate");
            var dateSelectedBehavior = new EventToCommandBehavior { EventName = "DateSelected" };
            dateSelectedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "SelectedDateChangedCommand");
            TestDatePicker.Behaviors.Add(dateSelectedBehavior);
            mainGrid.Children.Add(TestDatePicker);

            var headerGrid = new Grid();
            Grid.SetRow(headerGrid, 1);
            Grid.SetColumn(headerGrid, 0);
            Grid.SetColumnSpan(headerGrid, 2);
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            headerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var testTimeLabel = new Label { Text = "زمان تست" };
            Grid.SetRow(testTimeLabel, 0);
            Grid.SetColumn(testTimeLabel, 2);
            headerGrid.Children.Add(testTimeLabel);

            var bloodGlucoseLabel = new Label { Text = "قند خون" };
            Grid.SetRow(bloodGlucoseLabel, 0);
            Grid.SetColumn(bloodGlucoseLabel, 1);
            headerGrid.Children.Add(bloodGlucoseLabel);

            var testStateLabel = new Label { Text = "وضعیت تست" };
            Grid.SetRow(testStateLabel, 0);
            Grid.SetColumn(testStateLabel, 0);
            headerGrid.Children.Add(testStateLabel);

            var separator = new BoxView
            {
                HeightRequest = 1,
                Color = Color.Gray
            };
            Grid.SetRow(separator, 1);
            Grid.SetColumn(separator, 0);
            Grid.SetColumnSpan(separator, 4);
            headerGrid.Children.Add(separator);

            mainGrid.Children.Add(headerGrid);

            SfListView = new SfListView
            {
                StyleId = "SfListView",
                Margin = new Thickness(0),
                AllowSwiping = true,
                AutoFitMode = AutoFitMode.Height,
                ItemTemplate = bloodGlucoseDataTemplateSelector,
                SelectionMode = Syncfusion.ListView.XForms.SelectionMode.Multiple
            };
            Grid.SetRow(SfListView, 2);
            Grid.SetColumn(SfListView, 0);
            Grid.SetColumnSpan(SfListView, 2);
            SfListView.SetBinding(Syncfusion.ListView.XForms.SfListView.ItemsSourceProperty, "BloodGlucoseTests");
            SfListView.SwipeThreshold = new OnIdiom<double> { Desktop = 100, Phone = 50, Tablet = 100 };
            SfListView.SwipeOffset = new OnIdiom<double> { Desktop = 200, Phone = 100, Tablet = 200 };
            SfListView.LeftSwipeTemplate = new DataTemplate(CreateLeftSwipeTemplateContent);
            mainGrid.Children.Add(SfListView);

            Content = mainGrid;
        }
    }
}
