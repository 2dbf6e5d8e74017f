/*
 * Code-behind for a chart page that plots blood glucose readings, split into collections named by
 * meal time plus one for HbA1c, and rebuilds the chart's series whenever a chart type is picked.
 * When the page's binding context becomes a MyBloodGlucoseChartPageViewModel, the page gives that
 * view model a delegate that returns the chart rendered as a stream. The type-change handler
 * detaches the label handler from the old series, clears them, and builds eight new series of the
 * chosen kind, each bound by name to one view-model collection. It then attaches the label-styling
 * handler to every new series. The switch handler adds or removes data markers on whatever series
 * exist at that moment, and the type-change handler turns that switch off on every rebuild.
 */
using System;
using System.Linq;
using JalviVo.i18n;
using JalviVo.Models;
using JalviVo.ViewModels;
using MyBloodGlucose = JalviVo.Models.BloodGlucose;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyBloodGlucoseChartPage : ContentPage
    {
        public MyBloodGlucoseChartPage()
        {
            // InitializeComponent loads the XAML and creates the named elements
            // (BloodGlucoseChart, BloodGlucoseChartTypePicker, ShowDataMarkerSwitchBloodGlucose)
            // that every other method here uses, so none of them may run before it.
            InitializeComponent();
        }
        /// <summary>
        /// Runs each time the page's BindingContext is set or replaced, so a new view model gets
        /// the chart-stream delegate as well. A context of any other type, or null, leaves the
        /// previous view model's delegate in place.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext != null)
            {
                if (BindingContext is MyBloodGlucoseChartPageViewModel vm)
                {
                    // The view model can only reach the chart through this delegate; it is stored
                    // as a method group, so each call renders the chart as it looks at that
                    // moment, not as it looked when the context was set.
                    vm.GetCurrentlyVisibleChartStream = GetChartStream;
                }
            }
        }
        
        /// <summary>
        /// Returns the chart's current visual as a stream through SfChart.GetStream; the caller is
        /// handed the stream and is responsible for reading and disposing it.
        /// </summary>
        private System.IO.Stream GetChartStream()
        {
            return BloodGlucoseChart.GetStream();
        }

        /// <summary>
        /// Rebuilds every series for the chart type chosen in the picker. Each case adds eight
        /// series in the same order (before/after breakfast, before/after lunch, before/after
        /// dinner, other, HbA1c), so legend order is the same across chart types.
        /// </summary>
        private void BloodGlucoseChartTypeChanged(object sender, EventArgs e)
        {
            // New series are created without a DataMarker, so the switch is turned off first so
            // that it does not show markers as on while the rebuilt series have none.
            ShowDataMarkerSwitchBloodGlucose.IsToggled = false;

            // The direct cast assumes the sender is a Picker; any other sender makes this line
            // throw a NullReferenceException when SelectedItem is read.
            var selectedItem = (sender as Xamarin.Forms.Picker).SelectedItem;

            // Guarantees a collection to add to, so the switch below can call Add without checking
            // for null.
            if (BloodGlucoseChart.Series == null)
            {
                BloodGlucoseChart.Series = new ChartSeriesCollection();
            }

            // The null check is already met after the line above; only the Any test decides
            // whether there is anything to detach and clear.
            if (BloodGlucoseChart.Series != null && BloodGlucoseChart.Series.Any())
            {
                foreach (var series in BloodGlucoseChart.Series)
                {
                    // Detaching before Clear keeps the discarded series from holding a reference
                    // to this page's handler. It also stops a double subscription, since the loop
                    // at the end of this method attaches the handler again.
                    series.DataMarkerLabelCreated -= Series_DataMarkerLabelCreated;
                }

                BloodGlucoseChart.Series.Clear();
            }


            // The match is on exact picker text. A null selection or text that matches none of the
            // four cases adds no series, and the chart is left empty.
            switch (selectedItem as string)
            {
                
                // Builds column series with IsTransposed set, which swaps the axes so the columns
                // are drawn as horizontal bars. Apart from that flag, these eight match the plain
                // column case further down.
                case "میله ای":
                    // X comes from the nested path TestDate, then its LocalDateTime, joined by
                    // Constants.BindingPathDelimiter, so points are placed by the reading's local
                    // clock time rather than by the raw offset value. Y is the reading's Value.
                    var barBeforeBf = new ColumnSeries
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Outer,
                        Label = Strings.Resources.BeforeBf,
                       IsTransposed = true,
                    };
                    // The ItemsSource is bound by property name rather than set directly. It
                    // resolves against the series' binding context, so the view model must expose
                    // a collection with exactly this name, and replacing that collection updates
                    // the series.
                    barBeforeBf.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.BeforeBfBloodGlucoses));

                    BloodGlucoseChart.Series.Add(barBeforeBf);

                    var barAfterBf = new ColumnSeries
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Outer,
                        Label = Strings.Resources.AfterBf,
                       IsTransposed = true,
                    };
                    barAfterBf.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.AfterBfBloodGlucoses));

                    BloodGlucoseChart.Series.Add(barAfterBf);


                    var barBeforeLunch = new ColumnSeries
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Outer,
                        Label = Strings.Resources.BeforeLunch,
                       IsTransposed = true,
                    };
                    barBeforeLunch.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.BeforeLunchBloodGlucoses));

                    BloodGlucoseChart.Series.Add(barBeforeLunch);

                    var barAfterLunch = new ColumnSeries
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Outer,
                        Label = Strings.Resources.AfterLunch,
                       IsTransposed = true,
                    };
                    barAfterLunch.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.AfterLunchBloodGlucoses));

                    BloodGlucoseChart.Series.Add(barAfterLunch);

                    var barBeforeDinner = new ColumnSeries
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Outer,
                        Label = Strings.Resources.BeforeDinner,
                       IsTransposed = true,
                    };
                    barBeforeDinner.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.BeforeDinnerBloodGlucoses));

                    BloodGlucoseChart.Series.Add(barBeforeDinner);

                    var barAfterDinner = new ColumnSeries
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Outer,
                        Label = Strings.Resources.AfterDinner,
                       IsTransposed = true,
                    };
                    barAfterDinner.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.AfterDinnerBloodGlucoses));

                    BloodGlucoseChart.Series.Add(barAfterDinner);

                    var barOther = new ColumnSeries
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Outer,
                        Label = Strings.Resources.Other,
                       IsTransposed = true,
                    };
                    barOther.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.OtherBloodGlucoses));

                    BloodGlucoseChart.Series.Add(barOther);


                    var barHbA1c = new ColumnSeries
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Outer,
                        Label = "HbA1c",
                       IsTransposed = true,
                    };
                    barHbA1c.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.HbA1cBloodGlucoses));

                    BloodGlucoseChart.Series.Add(barHbA1c);

                    break;


                // Builds spline area series. DataMarkerPosition is not set here, so marker labels
                // use the series' default position when the switch turns markers on.
                case "سطحی":
                    var areaBeforeBf = new SplineAreaSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.BeforeBf,
                    };
                    areaBeforeBf.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.BeforeBfBloodGlucoses));

                    // Series are stacked in the order they are added, so later areas are drawn
                    // over earlier ones and the HbA1c area is drawn last.
                    BloodGlucoseChart.Series.Add(areaBeforeBf);

                    var areaAfterBf = new SplineAreaSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.AfterBf,
                    };
                    areaAfterBf.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.AfterBfBloodGlucoses));

                    BloodGlucoseChart.Series.Add(areaAfterBf);


                    var areaBeforeLunch = new SplineAreaSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.BeforeLunch,
                    };
                    areaBeforeLunch.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.BeforeLunchBloodGlucoses));

                    BloodGlucoseChart.Series.Add(areaBeforeLunch);

                    var areaAfterLunch = new SplineAreaSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.AfterLunch,
                    };
                    areaAfterLunch.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.AfterLunchBloodGlucoses));

                    BloodGlucoseChart.Series.Add(areaAfterLunch);

                    var areaBeforeDinner = new SplineAreaSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.BeforeDinner,
                    };
                    areaBeforeDinner.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.BeforeDinnerBloodGlucoses));

                    BloodGlucoseChart.Series.Add(areaBeforeDinner);


                    var areaAfterDinner = new SplineAreaSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.AfterDinner,
                    };
                    areaAfterDinner.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.AfterDinnerBloodGlucoses));

                    BloodGlucoseChart.Series.Add(areaAfterDinner);

                    var areaOther = new SplineAreaSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.Other,
                    };
                    areaOther.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.OtherBloodGlucoses));

                    BloodGlucoseChart.Series.Add(areaOther);

                    var areaHbA1c = new SplineAreaSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = "HbA1c",
                    };
                    areaHbA1c.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.HbA1cBloodGlucoses));

                    BloodGlucoseChart.Series.Add(areaHbA1c);

                    break;


                // Builds plain line series bound to the same eight collections. Like the area
                // case, it leaves DataMarkerPosition at its default.
                case "خطی":
                    var lineBeforeBf = new LineSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.BeforeBf,
                    };
                    lineBeforeBf.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.BeforeBfBloodGlucoses));

                    // Each series needs its own instance; one series object cannot sit in the
                    // collection twice with different bindings, which is why every case creates
                    // eight separate objects.
                    BloodGlucoseChart.Series.Add(lineBeforeBf);

                    var lineAfterBf = new LineSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.AfterBf,
                    };
                    lineAfterBf.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.AfterBfBloodGlucoses));

                    BloodGlucoseChart.Series.Add(lineAfterBf);


                    var lineBeforeLunch = new LineSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.BeforeLunch,
                    };
                    lineBeforeLunch.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.BeforeLunchBloodGlucoses));

                    BloodGlucoseChart.Series.Add(lineBeforeLunch);

                    var lineAfterLunch = new LineSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.AfterLunch,
                    };
                    lineAfterLunch.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.AfterLunchBloodGlucoses));

                    BloodGlucoseChart.Series.Add(lineAfterLunch);

                    var lineBeforeDinner = new LineSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.BeforeDinner,
                    };
                    lineBeforeDinner.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.BeforeDinnerBloodGlucoses));

                    BloodGlucoseChart.Series.Add(lineBeforeDinner);

                    var lineAfterDinner = new LineSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.AfterDinner,
                    };
                    lineAfterDinner.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.AfterDinnerBloodGlucoses));

                    BloodGlucoseChart.Series.Add(lineAfterDinner);

                    var lineOther = new LineSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.Other,
                    };
                    lineOther.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.OtherBloodGlucoses));

                    BloodGlucoseChart.Series.Add(lineOther);


                    var lineHbA1c = new LineSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = "HbA1c",
                    };
                    lineHbA1c.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.HbA1cBloodGlucoses));

                    BloodGlucoseChart.Series.Add(lineHbA1c);
                    // Ends the line case; the shared loop after the switch still has to attach the
                    // label handler to these series.
                    break;


                // Builds upright column series; it differs from the first case only in leaving
                // IsTransposed unset.
                case "ستونی":
                    var colBeforeBf = new ColumnSeries
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Outer,
                        Label = Strings.Resources.BeforeBf,
                    };
                    colBeforeBf.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.BeforeBfBloodGlucoses));

                    BloodGlucoseChart.Series.Add(colBeforeBf);

                    var colAfterBf = new ColumnSeries
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Outer,
                        Label = Strings.Resources.AfterBf,
                    };
                    colAfterBf.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.AfterBfBloodGlucoses));

                    BloodGlucoseChart.Series.Add(colAfterBf);

                    var colBeforeLunch = new ColumnSeries
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Outer,
                        Label = Strings.Resources.BeforeLunch,
                    };
                    colBeforeLunch.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.BeforeLunchBloodGlucoses));

                    BloodGlucoseChart.Series.Add(colBeforeLunch);

                    var colAfterLunch = new ColumnSeries
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Outer,
                        Label = Strings.Resources.AfterLunch,
                    };
                    colAfterLunch.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.AfterLunchBloodGlucoses));

                    BloodGlucoseChart.Series.Add(colAfterLunch);

                    var colBeforeDinner = new ColumnSeries
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Outer,
                        Label = Strings.Resources.BeforeDinner,
                    };
                    colBeforeDinner.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.BeforeDinnerBloodGlucoses));

                    BloodGlucoseChart.Series.Add(colBeforeDinner);

                    var colAfterDinner = new ColumnSeries
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Outer,
                        Label = Strings.Resources.AfterDinner,
                    };
                    colAfterDinner.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.AfterDinnerBloodGlucoses));

                    BloodGlucoseChart.Series.Add(colAfterDinner);

                    var colOther = new ColumnSeries
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Outer,
                        Label = Strings.Resources.Other,
                    };
                    colOther.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.OtherBloodGlucoses));

                    BloodGlucoseChart.Series.Add(colOther);

                    var colHba1c = new ColumnSeries
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Outer,
                        Label = "HbA1c",
                    };
                    colHba1c.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.HbA1cBloodGlucoses));

                    // This is the eighth series of the case; all four cases end with the HbA1c
                    // series, so index 7 of Series is always HbA1c when a case matched.
                    BloodGlucoseChart.Series.Add(colHba1c);
                    break;
            }

            // Runs for every chart type, including when no case matched (then the loop does
            // nothing). Labels are only created once markers are on, so the handler has no effect
            // until the switch is turned on.
            foreach (ChartSeries series in BloodGlucoseChart.Series)
            {
                series.DataMarkerLabelCreated += Series_DataMarkerLabelCreated;
            }

        }

        /// <summary>
        /// Fires for each data marker label a series creates. It gives the label a background at
        /// HSL luminosity 0.2 based on the label's current background colour. For example, a
        /// mid-grey at luminosity 0.5 becomes a dark grey with the same hue and saturation.
        /// </summary>
        private void Series_DataMarkerLabelCreated(object sender, ChartDataMarkerLabelCreatedEventArgs e)
        {
            ChartDataMarkerLabel dataMarkerLabel = e.DataMarkerLabel;
            {
                // A fresh style object is made for each label, so labels never share a style.
                // Assigning it replaces the whole LabelStyle, so any font or border settings on
                // the previous style are not kept.
                var labelStyle = new DataMarkerLabelStyle();
                // WithLuminosity keeps hue and saturation and only sets lightness, so each series
                // keeps its own colour family in its labels.
                labelStyle.BackgroundColor = e.DataMarkerLabel.BackgroundColor.WithLuminosity(0.2);
                dataMarkerLabel.LabelStyle = labelStyle;
            }
        }

        /// <summary>
        /// Turns data markers on or off for the series present at that moment. Series added later
        /// by a type change start with no marker, which is why that handler resets the switch.
        /// </summary>
        private void Switch_OnToggled(object sender, ToggledEventArgs e)
        {

            var chart = BloodGlucoseChart;

            // A chart that has never been given series has nothing to change, so the toggle is
            // ignored.
            if (chart.Series == null)
            {
                return;
            }

            // e.Value is the switch's new state: true adds markers, false removes them.
            if (e.Value)
            {
                foreach (var chartSeries in chart.Series)
                {
                    // Each series gets its own ChartDataMarker with default settings. Assigning it
                    // is what makes the chart create marker labels and so raise
                    // DataMarkerLabelCreated.
                    chartSeries.DataMarker = new ChartDataMarker();
                }
            }
            else
            {
                foreach (var chartSeries in chart.Series)
                {
                    // Setting the marker to null removes the markers and their labels from the
                    // series entirely, rather than hiding them.
                    chartSeries.DataMarker = null;
                }
            }
        }


        /// <summary>
        /// Runs when the picker's binding context changes. Once a context is present it selects the
        /// item at index 3. Until a selection produces series through BloodGlucoseChartTypeChanged,
        /// the chart has none.
        /// </summary>
        private void BloodGlucoseChartTypePicker_BindingContextChanged(object sender, EventArgs e)
        {
            if (BloodGlucoseChartTypePicker.BindingContext != null)
            {
                // Index 3 must exist in the picker's item list. Setting the same index again does
                // not change the selection, so repeated context changes do not rebuild the series
                // unless the index was different.
                BloodGlucoseChartTypePicker.SelectedIndex = 3;
            }
        }
    }
}
