/*
 * Builds the average blood glucose chart page in code and binds each control by property name to
 * the view model that Prism autowires. Android gets a share button and a busy indicator; other
 * platforms get hidden placeholders. A segmented range selector sits above a tab view with two
 * tabs: a column chart of averages over coloured range bands, and percentage totals above 100%
 * stacked columns.
 */
namespace JalviVo.Views {
    using System.Collections.Generic;
    using JalviVo.i18n;
    using Prism.Mvvm;
    using Syncfusion.SfChart.XForms;
    using Syncfusion.XForms.Buttons;
    using Syncfusion.XForms.TabView;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using iOSSpecific = Xamarin.Forms.PlatformConfiguration.iOSSpecific;
    using SegmentIndicatorSettings = Syncfusion.XForms.Buttons.SelectionIndicatorSettings;
    using TabIndicatorSettings = Syncfusion.XForms.TabView.SelectionIndicatorSettings;

    public partial class BloodGlucoseChartPage : ContentPage {

        /// <summary>
        /// Used for the range and tab selection indicators, the tab selection colour and the
        /// food-state labels.
        /// </summary>
        private static readonly Color AccentColor = Color.FromRgb(0, 79, 155);
        private static readonly Color DarkTextColor = Color.FromRgb(62, 62, 62);
        private static readonly Color CaptionColor = Color.FromRgb(85, 85, 85);

        /// <summary>
        /// On the glucose axis, the low band runs from 0 for LowLength. The middle band starts at
        /// LowLength, so with LowLength 70 and MiddleLength 110 it covers 70–180. The high band
        /// starts at HighStart, which is bound on its own.
        /// </summary>
        private void InitializeComponent() {
            Title = (string)new TranslateExtension { Text = "AverageBloodGlucoseChart" }.ProvideValue(null);
            SetValue(iOSSpecific.NavigationPage.PrefersLargeTitlesProperty, true);
            SetValue(iOSSpecific.Page.LargeTitleDisplayProperty, iOSSpecific.LargeTitleDisplayMode.Always);
            SetValue(iOSSpecific.Page.UseSafeAreaProperty, false);
            ViewModelLocator.SetAutowireViewModel(this, true);
            BackgroundColor = Color.WhiteSmoke;

            var normalFont = (string)Application.Current.Resources["NormalFont"];
            var chartFont = (string)Application.Current.Resources["SyncfusionNormalFont"];

            var mainLayout = new StackLayout {
                Margin = new Thickness(0, 10, 0, 0),
                Spacing = 8
            };

            Button shareButton;
            if (Device.RuntimePlatform == Device.Android) {
                shareButton = new Button {
                    Padding = new Thickness(12, 0),
                    HorizontalOptions = LayoutOptions.Center,
                    Style = (Style)Application.Current.Resources["buttonStyleResource"],
                    Text = "اشتراک گذاری نمودار"
                };
                shareButton.SetBinding(Button.CommandProperty, "ShareChartCommand");
                shareButton.SetBinding(VisualElement.IsVisibleProperty, "IsNotBusy");
            }
            else {
                shareButton = new Button { IsVisible = false };
            }
            mainLayout.Children.Add(shareButton);

            ActivityIndicator busyIndicator;
            if (Device.RuntimePlatform == Device.Android) {
                busyIndicator = new ActivityIndicator();
                busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
                busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
            }
            else {
                busyIndicator = new ActivityIndicator { IsVisible = false };
            }
            mainLayout.Children.Add(busyIndicator);

            var rangeSelector = new SfSegmentedControl {
                Margin = new Thickness(20, 0, 20, 0),
                BorderColor = Color.Transparent,
                DisplayMode = SegmentDisplayMode.Text,
                FlowDirection = FlowDirection.LeftToRight,
                FontColor = DarkTextColor,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(SfSegmentedControl)),
                HeightRequest = 35,
                HorizontalOptions = LayoutOptions.Center,
                SegmentBackgroundColor = Color.Transparent,
                SegmentHeight = 35,
                SelectionTextColor = Color.FromRgb(192, 209, 228),
                VisibleSegmentsCount = 5,
                Color = Color.Transparent,
                SelectionIndicatorSettings = new SegmentIndicatorSettings {
                    CornerRadius = 10,
                    Color = AccentColor
                },
                ItemsSource = new List<string> { "90 روز", "30 روز", "14 روز", "7 روز", "همه" }
            };
            rangeSelector.SetBinding(SfSegmentedControl.SelectedIndexProperty, "SelectedRangeIndex");
            mainLayout.Children.Add(rangeSelector);

            tabView = new SfTabView {
                DisplayMode = TabDisplayMode.Text,
                TabHeaderBackgroundColor = Color.Gainsboro,
                TabHeaderPosition = TabHeaderPosition.Bottom,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VisibleHeaderCount = 2,
                SelectionIndicatorSettings = new TabIndicatorSettings {
                    Position = Syncfusion.XForms.TabView.SelectionIndicatorPosition.Top,
                    StrokeThickness = 7,
                    Color = AccentColor
                }
            };
            tabView.SetBinding(SfTabView.SelectedIndexProperty, "SelectedTabIndex");

            var averageTab = new SfTabItem {
                Title = "میانگین قند خون",
                SelectionColor = AccentColor,
                TitleFontFamily = chartFont
            };
            var averageLayout = new StackLayout { Spacing = 5 };

            var foodStateLayout = new StackLayout {
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };
            foodStateLayout.Children.Add(CreateFoodStateLabel("قبل از غذا", "True"));
            var foodStateSwitch = new Switch();
            foodStateSwitch.SetBinding(Switch.IsToggledProperty, "SelectedFoodState");
            foodStateLayout.Children.Add(foodStateSwitch);
            foodStateLayout.Children.Add(CreateFoodStateLabel("بعد از غذا", "False"));
            averageLayout.Children.Add(foodStateLayout);

            var averageText = new FormattedString();
            averageText.Spans.Add(new Span { FontFamily = normalFont, Text = "میانگین قند خون " });
            var averageValueSpan = new Span {
                FontFamily = normalFont,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Span)),
                TextColor = Color.FromRgb(11, 62, 145)
            };
            averageValueSpan.SetBinding(Span.TextProperty, new Binding("AverageBloodGlucose", BindingMode.OneWay));
            averageText.Spans.Add(averageValueSpan);
            averageText.Spans.Add(new Span { FontFamily = normalFont, Text = " میلیگرم / دسی لیتر" });
            var rowCountSpan = new Span { FontFamily = normalFont };
            rowCountSpan.SetBinding(Span.TextProperty, new Binding("AverageRowCount", BindingMode.OneWay, stringFormat: " (برمبنای {0} رکورد)"));
            averageText.Spans.Add(rowCountSpan);
            averageLayout.Children.Add(new Label {
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                FormattedText = averageText
            });

            averageChart = new SfChart {
                AreaBackgroundColor = Color.Transparent,
                BackgroundColor = Color.WhiteSmoke,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            averageChart.PrimaryAxis = new CategoryAxis {
                LabelRotationAngle = 0,
                ShowMajorGridLines = false,
                LabelStyle = CreateAxisLabelStyle(chartFont, "Micro")
            };

            var glucoseAxis = new NumericalAxis {
                RangePadding = NumericalPadding.Normal,
                ShowMajorGridLines = false,
                ShowMinorGridLines = false,
                LabelStyle = CreateAxisLabelStyle(chartFont, "Medium")
            };
            glucoseAxis.SetBinding(NumericalAxis.MaximumProperty, new Binding("MaximumChartValue", BindingMode.OneWay));

            var highStrip = new NumericalStripLine { FillColor = Color.FromRgba(255, 165, 0, 156) };
            highStrip.SetBinding(ChartStripLine.WidthProperty, "HighLength");
            highStrip.SetBinding(NumericalStripLine.StartProperty, "HighStart");
            glucoseAxis.StripLines.Add(highStrip);

            var middleStrip = new NumericalStripLine { FillColor = Color.FromRgb(0, 230, 118) };
            middleStrip.SetBinding(ChartStripLine.WidthProperty, "MiddleLength");
            middleStrip.SetBinding(NumericalStripLine.StartProperty, "LowLength");
            glucoseAxis.StripLines.Add(middleStrip);

            var lowStrip = new NumericalStripLine { FillColor = Color.FromRgba(255, 0, 0, 156), Start = 0 };
            lowStrip.SetBinding(ChartStripLine.WidthProperty, "LowLength");
            glucoseAxis.StripLines.Add(lowStrip);

            averageChart.SecondaryAxis = glucoseAxis;

            var averageSeries = new ColumnSeries {
                Width = 0.5,
                DataMarkerPosition = DataMarkerPosition.Top,
                StrokeColor = Color.Transparent,
                XBindingPath = "TestState",
                YBindingPath = "Average",
                Color = Color.FromRgb(14, 87, 158)
            };
            averageSeries.SetValue(ColumnSeries.CornerRadiusProperty, new CornerRadiusTypeConverter().ConvertFromInvariantString("5"));
            averageSeries.SetBinding(ChartSeries.ItemsSourceProperty, "AverageInfos");

            var dataMarkerLabelStyle = new DataMarkerLabelStyle {
                Margin = new Thickness(5),
                BackgroundColor = Color.Transparent,
                FontFamily = chartFont,
                TextColor = DarkTextColor
            };
            dataMarkerLabelStyle.SetValue(ChartLabelStyle.FontSizeProperty, new ChartFontSizeConverter().ConvertFromInvariantString("Medium"));
            averageSeries.DataMarker = new ChartDataMarker { LabelStyle = dataMarkerLabelStyle };
            averageChart.Series.Add(averageSeries);

            averageLayout.Children.Add(averageChart);
            averageTab.Content = averageLayout;
            tabView.Items.Add(averageTab);

            var stateTab = new SfTabItem {
                Title = "وضعیت قند خون",
                SelectionColor = AccentColor,
                TitleFontFamily = chartFont
            };

            var stateGrid = new Grid();
            stateGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            stateGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            stateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            stateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            stateGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            stateGrid.Children.Add(CreateStatePercentLayout("OveralHighStatePercent", Color.Orange, "بالا"), 0, 0);
            stateGrid.Children.Add(CreateStatePercentLayout("OveralNormalStatePercent", Color.Green, "خوب"), 1, 0);
            stateGrid.Children.Add(CreateStatePercentLayout("OveralLowStatePercent", Color.Red, "پایین"), 2, 0);

            stateChart = new SfChart {
                AreaBackgroundColor = Color.Transparent,
                BackgroundColor = Color.WhiteSmoke,
                VerticalOptions = LayoutOptions.Center
            };
            stateChart.PrimaryAxis = new CategoryAxis {
                LabelRotationAngle = -90,
                ShowMajorGridLines = false,
                LabelStyle = CreateAxisLabelStyle(chartFont, "Micro")
            };
            stateChart.SecondaryAxis = new NumericalAxis {
                IsVisible = false,
                RangePadding = NumericalPadding.Normal,
                ShowMajorGridLines = false,
                ShowMinorGridLines = false
            };
            stateChart.Series.Add(CreateStateSeries("HighStateInfos", Color.Orange));
            stateChart.Series.Add(CreateStateSeries("NormalStateInfos", Color.Green));
            stateChart.Series.Add(CreateStateSeries("LowStateInfos", Color.Red));
            stateGrid.Children.Add(stateChart, 0, 3, 1, 2);

            stateTab.Content = stateGrid;
            tabView.Items.Add(stateTab);

            mainLayout.Children.Add(tabView);

            Content = new ScrollView {
                Orientation = ScrollOrientation.Vertical,
                Content = mainLayout
            };
        }

        private static Label CreateFoodStateLabel(string text, string mutedValue) {
            var label = new Label {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Text = text,
                TextColor = AccentColor
            };
            // The trigger compares SelectedFoodState with a string, so "True" mutes the first
            // label when the switch is on and "False" mutes the second when it is off.
            var trigger = new DataTrigger(typeof(Label)) {
                Binding = new Binding("SelectedFoodState"),
                Value = mutedValue
            };
            trigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Gray });
            // The muted label turns gray and drops to the small size; the trigger's setters
            // reverse this when the value no longer matches.
            trigger.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = Device.GetNamedSize(NamedSize.Small, typeof(Label)) });
            label.Triggers.Add(trigger);
            return label;
        }

        private static ChartAxisLabelStyle CreateAxisLabelStyle(string fontFamily, string fontSize) {
            var style = new ChartAxisLabelStyle { FontFamily = fontFamily };
            // Named sizes such as "Micro" or "Medium" pass through the chart's converter, as
            // markup would.
            style.SetValue(ChartLabelStyle.FontSizeProperty, new ChartFontSizeConverter().ConvertFromInvariantString(fontSize));
            return style;
        }

        private static StackLayout CreateStatePercentLayout(string percentPath, Color color, string caption) {
            var boldFont = (string)Application.Current.Resources["BoldFont"];

            var percentText = new FormattedString();
            var valueSpan = new Span {
                FontFamily = boldFont,
                FontSize = 40,
                TextColor = color
            };
            valueSpan.SetBinding(Span.TextProperty, new Binding(percentPath, BindingMode.OneWay));
            percentText.Spans.Add(valueSpan);
            percentText.Spans.Add(new Span {
                FontFamily = boldFont,
                FontSize = 25,
                Text = "%",
                TextColor = color
            });

            var layout = new StackLayout {
                Spacing = 0,
                VerticalOptions = LayoutOptions.Center
            };
            layout.Children.Add(new Label {
                HorizontalOptions = LayoutOptions.Center,
                FormattedText = percentText
            });
            // The negative offset tucks the caption up under the 40-point percentage.
            layout.Children.Add(new Label {
                FontFamily = boldFont,
                FontSize = 15,
                HorizontalOptions = LayoutOptions.Center,
                Text = caption,
                TextColor = CaptionColor,
                TranslationY = -15
            });
            return layout;
        }

        private static StackingColumn100Series CreateStateSeries(string itemsPath, Color color) {
            // All three series share the TestState categories, so each category's values are
            // scaled to fill 100% of the column.
            var series = new StackingColumn100Series {
                Width = 0.5,
                XBindingPath = "TestState",
                YBindingPath = "Value",
                Color = color
            };
            series.SetValue(StackingColumnSeries.CornerRadiusProperty, new CornerRadiusTypeConverter().ConvertFromInvariantString("5"));
            series.SetBinding(ChartSeries.ItemsSourceProperty, itemsPath);
            return series;
        }
    }
}
