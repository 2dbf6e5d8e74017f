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
            InitializeComponent();
        }
        /// <summary>
        /// The view model arrives through Prism autowiring after the constructor runs, so the
        /// delegate is handed over here rather than in the constructor.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext != null)
            {
                if (BindingContext is MyBloodGlucoseChartPageViewModel vm)
                {
                    // The view model gets a delegate that renders the chart on demand, so the
                    // share command can export an image without referencing the view. This is set
                    // only when the context is MyBloodGlucoseChartPageViewModel; with any other
                    // context the delegate stays unset.
                    vm.GetCurrentlyVisibleChartStream = GetChartStream;
                }
            }
        }
        
        private System.IO.Stream GetChartStream()
        {
            // GetStream renders the chart as it currently stands, so the shared image shows the
            // selected chart type, the marker state and any legend toggles.
            return BloodGlucoseChart.GetStream();
        }

        private void BloodGlucoseChartTypeChanged(object sender, EventArgs e)
        {
            // Turning the switch off here runs Switch_OnToggled on the old series before they are
            // cleared. The new series are created without a DataMarker, so the switch then matches
            // what is shown. Without this reset, the switch could read on while the new chart has
            // no markers.
            ShowDataMarkerSwitchBloodGlucose.IsToggled = false;

            var selectedItem = (sender as Xamarin.Forms.Picker).SelectedItem;

            // Series can be null before the first build; a fresh collection lets the Add calls
            // below run without a null check each.
            if (BloodGlucoseChart.Series == null)
            {
                BloodGlucoseChart.Series = new ChartSeriesCollection();
            }

            // Handlers are detached before Clear so the discarded series keep no reference to this
            // page. Each rebuild subscribes all series again below, so the new series never carry
            // a duplicate subscription.
            if (BloodGlucoseChart.Series != null && BloodGlucoseChart.Series.Any())
            {
                foreach (var series in BloodGlucoseChart.Series)
                {
                    series.DataMarkerLabelCreated -= Series_DataMarkerLabelCreated;
                }

                BloodGlucoseChart.Series.Clear();
            }


            // The cases are compared as exact strings with the items of BloodGlucoseChartTypes, so
            // the two must stay in step. If nothing is selected, or an item matches no case, no
            // series are added and the chart stays empty.
            switch (selectedItem as string)
            {
                
                // This case uses the same ColumnSeries as the last case, with IsTransposed set.
                // That swaps the axes, so dates run along the vertical axis and values along the
                // horizontal one, drawing horizontal bars.
                case "میله ای":
                    // In every case the series are added in the same order: before/after
                    // breakfast, before/after lunch, before/after dinner, other, HbA1c. The custom
                    // palette assigns colours by series position, so each group keeps its colour
                    // and legend place across chart types. Reordering one case would recolour it.
                    var wbefore = new ColumnSeries
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Outer,
                        Label = Strings.Resources.BeforeBf,
                       IsTransposed = true,
                    };
                    // ItemsSource is bound by name against the series' inherited BindingContext,
                    // which is the page's view model. nameof turns a rename of the view model
                    // property into a compile error instead of a silently empty series.
                    wbefore.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.BeforeBfBloodGlucoses));

                    BloodGlucoseChart.Series.Add(wbefore);

                    var cbeforeAfter = new ColumnSeries
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Outer,
                        Label = Strings.Resources.AfterBf,
                       IsTransposed = true,
                    };
                    cbeforeAfter.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.AfterBfBloodGlucoses));

                    BloodGlucoseChart.Series.Add(cbeforeAfter);


                    var cbeforelunch = new ColumnSeries
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Outer,
                        Label = Strings.Resources.BeforeLunch,
                       IsTransposed = true,
                    };
                    cbeforelunch.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.BeforeLunchBloodGlucoses));

                    BloodGlucoseChart.Series.Add(cbeforelunch);

                    var cafterlunch = new ColumnSeries
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Outer,
                        Label = Strings.Resources.AfterLunch,
                       IsTransposed = true,
                    };
                    cafterlunch.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.AfterLunchBloodGlucoses));

                    BloodGlucoseChart.Series.Add(cafterlunch);

                    var cbeforedinner = new ColumnSeries
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Outer,
                        Label = Strings.Resources.BeforeDinner,
                       IsTransposed = true,
                    };
                    cbeforedinner.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.BeforeDinnerBloodGlucoses));

                    BloodGlucoseChart.Series.Add(cbeforedinner);

                    var cafterdinner = new ColumnSeries
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Outer,
                        Label = Strings.Resources.AfterDinner,
                       IsTransposed = true,
                    };
                    cafterdinner.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.AfterDinnerBloodGlucoses));

                    BloodGlucoseChart.Series.Add(cafterdinner);

                    var cother = new ColumnSeries
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Outer,
                        Label = Strings.Resources.Other,
                       IsTransposed = true,
                    };
                    cother.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.OtherBloodGlucoses));

                    BloodGlucoseChart.Series.Add(cother);


                    // This series uses a fixed "HbA1c" label instead of a resource string, so it
                    // reads the same in every language.
                    var chba1c = new ColumnSeries
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Outer,
                        Label = "HbA1c",
                       IsTransposed = true,
                    };
                    chba1c.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.HbA1cBloodGlucoses));

                    BloodGlucoseChart.Series.Add(chba1c);

                    break;


                // The spline area and line cases set no DataMarkerPosition, so those marker labels
                // use the chart's default placement.
                case "سطحی":
                    var aSbefore = new SplineAreaSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.BeforeBf,
                    };
                    aSbefore.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.BeforeBfBloodGlucoses));

                    BloodGlucoseChart.Series.Add(aSbefore);

                    var aSbeforeAfter = new SplineAreaSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.AfterBf,
                    };
                    aSbeforeAfter.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.AfterBfBloodGlucoses));

                    BloodGlucoseChart.Series.Add(aSbeforeAfter);


                    var aSbeforelunch = new SplineAreaSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.BeforeLunch,
                    };
                    aSbeforelunch.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.BeforeLunchBloodGlucoses));

                    BloodGlucoseChart.Series.Add(aSbeforelunch);

                    var aSafterlunch = new SplineAreaSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.AfterLunch,
                    };
                    aSafterlunch.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.AfterLunchBloodGlucoses));

                    BloodGlucoseChart.Series.Add(aSafterlunch);

                    var aSbeforedinner = new SplineAreaSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.BeforeDinner,
                    };
                    aSbeforedinner.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.BeforeDinnerBloodGlucoses));

                    BloodGlucoseChart.Series.Add(aSbeforedinner);


                    var aSafterdinner = new SplineAreaSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.AfterDinner,
                    };
                    aSafterdinner.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.AfterDinnerBloodGlucoses));

                    BloodGlucoseChart.Series.Add(aSafterdinner);

                    var aSother = new SplineAreaSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.Other,
                    };
                    aSother.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.OtherBloodGlucoses));

                    BloodGlucoseChart.Series.Add(aSother);

                    var aS1c = new SplineAreaSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = "HbA1c",
                    };
                    aS1c.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.HbA1cBloodGlucoses));

                    BloodGlucoseChart.Series.Add(aS1c);

                    break;


                case "خطی":
                    var lTbefore = new LineSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.BeforeBf,
                    };
                    lTbefore.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.BeforeBfBloodGlucoses));

                    BloodGlucoseChart.Series.Add(lTbefore);

                    var lTbeforeAfter = new LineSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.AfterBf,
                    };
                    lTbeforeAfter.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.AfterBfBloodGlucoses));

                    BloodGlucoseChart.Series.Add(lTbeforeAfter);


                    var lTsbeforelunch = new LineSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.BeforeLunch,
                    };
                    lTsbeforelunch.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.BeforeLunchBloodGlucoses));

                    BloodGlucoseChart.Series.Add(lTsbeforelunch);

                    var lTsafterlunch = new LineSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.AfterLunch,
                    };
                    lTsafterlunch.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.AfterLunchBloodGlucoses));

                    BloodGlucoseChart.Series.Add(lTsafterlunch);

                    var lTsbeforedinner = new LineSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.BeforeDinner,
                    };
                    lTsbeforedinner.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.BeforeDinnerBloodGlucoses));

                    BloodGlucoseChart.Series.Add(lTsbeforedinner);

                    var lTsafterdinner = new LineSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.AfterDinner,
                    };
                    lTsafterdinner.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.AfterDinnerBloodGlucoses));

                    BloodGlucoseChart.Series.Add(lTsafterdinner);

                    var lother = new LineSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Resources.Other,
                    };
                    lother.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.OtherBloodGlucoses));

                    BloodGlucoseChart.Series.Add(lother);


                    var lS1c = new LineSeries()
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = "HbA1c",
                    };
                    lS1c.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.HbA1cBloodGlucoses));

                    BloodGlucoseChart.Series.Add(lS1c);
                    break;


                case "ستونی":
                    var colBefore = new ColumnSeries
                    {
                        XBindingPath = nameof(MyBloodGlucose.TestDate) + Constants.BindingPathDelimiter + nameof(DateTimeOffset.LocalDateTime),
                        YBindingPath = nameof(MyBloodGlucose.Value),
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Outer,
                        Label = Strings.Resources.BeforeBf,
                    };
                    colBefore.SetBinding(ChartSeries.ItemsSourceProperty, nameof(MyBloodGlucoseChartPageViewModel.BeforeBfBloodGlucoses));

                    BloodGlucoseChart.Series.Add(colBefore);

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

                    BloodGlucoseChart.Series.Add(colHba1c);
                    break;
            }

            // Subscribing here, after the switch, covers whichever case ran with one loop. When no
            // case matched, the collection is empty and nothing is subscribed.
            foreach (ChartSeries series in BloodGlucoseChart.Series)
            {
                series.DataMarkerLabelCreated += Series_DataMarkerLabelCreated;
            }

        }

        /// <summary>
        /// Every series in the chart shares this handler, so the styling depends only on each
        /// label's own background colour.
        /// </summary>
        private void Series_DataMarkerLabelCreated(object sender, ChartDataMarkerLabelCreatedEventArgs e)
        {
            ChartDataMarkerLabel dataMarkerLabel = e.DataMarkerLabel;
            {
                // A new style is built for each label, so changing one label's style never affects
                // another's.
                var labelStyle = new DataMarkerLabelStyle();
                // WithLuminosity keeps the hue and saturation of the label's own background and
                // sets only its lightness, on a 0 to 1 scale. For example, a series colour at
                // lightness 0.6 becomes the same hue at 0.2. Each label is therefore a darker
                // shade of its series colour rather than one shared colour.
                labelStyle.BackgroundColor = e.DataMarkerLabel.BackgroundColor.WithLuminosity(0.2);
                dataMarkerLabel.LabelStyle = labelStyle;
            }
        }

        /// <summary>
        /// This applies only to the series present now. Series built later by a type change start
        /// without markers, which is why the type change resets this switch.
        /// </summary>
        private void Switch_OnToggled(object sender, ToggledEventArgs e)
        {

            var chart = BloodGlucoseChart;

            // Series is null until the first chart type has been built, so toggling the switch
            // before that does nothing.
            if (chart.Series == null)
            {
                return;
            }

            if (e.Value)
            {
                foreach (var chartSeries in chart.Series)
                {
                    // Each series gets its own ChartDataMarker instance. Once markers exist, their
                    // labels raise DataMarkerLabelCreated, which Series_DataMarkerLabelCreated
                    // restyles.
                    chartSeries.DataMarker = new ChartDataMarker();
                }
            }
            else
            {
                foreach (var chartSeries in chart.Series)
                {
                    // A null DataMarker removes the markers; the series themselves are left in
                    // place.
                    chartSeries.DataMarker = null;
                }
            }
        }


        private void BloodGlucoseChartTypePicker_BindingContextChanged(object sender, EventArgs e)
        {
            if (BloodGlucoseChartTypePicker.BindingContext != null)
            {
                // Series are built only in BloodGlucoseChartTypeChanged, so the chart stays empty
                // until an item is selected. Setting SelectedIndex fires SelectedIndexChanged,
                // which builds the first chart. Index 3 is the fourth entry of
                // BloodGlucoseChartTypes, so the starting chart type depends on that list's order.
                BloodGlucoseChartTypePicker.SelectedIndex = 3;
            }
        }
    }
}
