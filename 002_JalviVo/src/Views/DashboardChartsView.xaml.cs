/*
 * Rebuilds the Syncfusion series of two charts, blood pressure and heart rate, whenever a
 * chart-type picker changes, and presets the chart-type pickers once a binding context arrives.
 * Each handler follows the same order: reset the matching data-marker switch, detach the shared
 * label handler from the old series and clear them, build new series for the selected text, then
 * attach the label handler to whatever series now exist. The new series are not given data
 * directly. Their ItemsSource is bound to the BloodPressures property of the inherited binding
 * context, and the X and Y paths name properties on each item.
 */
using Prism.Logging;
using Syncfusion.SfChart.XForms;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    public partial class DashboardChartsView : ContentView
    {
        private readonly ILogger _logger;
        /// <summary>
        /// InitializeComponent creates the XAML-declared pickers, switches and charts that the
        /// handlers below reach by name, so the handlers can only run after it.
        /// </summary>
        public DashboardChartsView(ILogger logger)
        {
            _logger = logger;
            InitializeComponent();
        }
        /// <summary>
        /// Presets the chart-type pickers each time a non-null binding context is assigned,
        /// including when the context is replaced.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A null context skips the presets, so clearing the context leaves the pickers and
            // charts as they were.
            if (BindingContext != null)
            {
                // These indices are positions in each picker's item list, so reordering the items
                // in markup changes which chart type is preselected. Blood pressure and heart rate
                // both use position 4, while weight and glucose use position 3.
                BloodPressureChartTypePicker.SelectedIndex = 4;
                HeartRateChartTypePicker.SelectedIndex = 4;
                WeightChartTypePicker.SelectedIndex = 3;
                BloodGlucoseChartTypePicker.SelectedIndex = 3;
            }
        }
        /// <summary>
        /// Replaces the blood pressure chart's series with a pair built for the picker's selected
        /// text. The first series in each pair reads DbValue and the second reads SbValue from the
        /// same BloodPressures items.
        /// </summary>
        private void BloodPressureChartTypeChanged(object sender, EventArgs e)
        {
            // The data-marker switch is turned off because the series created below are not given
            // data markers here.
            ShowDataMarkerSwitchBloodPressure.IsToggled = false;
            Picker picker = sender as Picker;
            // This guarantees a collection exists, so the Clear and Add calls below always have a
            // target.
            if (BloodPressureChart.Series == null)
            {
                BloodPressureChart.Series = new ChartSeriesCollection();
            }
            // Unsubscribing and clearing only happen when there are old series. An empty
            // collection goes straight to rebuilding.
            if (BloodPressureChart.Series != null && BloodPressureChart.Series.Any())
            {
                foreach (ChartSeries series in BloodPressureChart.Series)
                {
                    // Detaching before Clear matters because the loop at the end subscribes every
                    // current series. Without it, the removed series would keep a handler pointing
                    // at this view.
                    series.DataMarkerLabelCreated -= Series_DataMarkerLabelCreated;
                }
                // After Clear, the chart holds no series until a case below adds the new pair.
                BloodPressureChart.Series.Clear();
            }
            //Set chart series
            switch (picker.SelectedItem as string)
            {
                // This case builds column series with IsTransposed set, which swaps the axes, so
                // the bars run along the horizontal axis with dates on the vertical one.
                case "میله ای":
                    var columnSeries2 = new ColumnSeries
                    {
                        XBindingPath = "TestDate.LocalDateTime",
                        YBindingPath = "DbValue",
                        Label = JalviVo.Strings.Resources.DiastolicBloodPressure,
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Auto,
                        IsTransposed = true,
                    };
                    // Binding ItemsSource by name ties the series to the current binding context,
                    // so it follows later changes of BloodPressures without this code running
                    // again.
                    columnSeries2.SetBinding(ChartSeries.ItemsSourceProperty, "BloodPressures");
                    BloodPressureChart.Series.Add(columnSeries2);
                    // Adding the diastolic series first places it first in the Series collection.
                    // The systolic series, using SbValue, follows it.
                    var columnSeries1 = new ColumnSeries()
                    {
                        XBindingPath = "TestDate.LocalDateTime",
                        YBindingPath = "SbValue",
                        Label = JalviVo.Strings.Resources.SystolicBloodPressure,
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Auto,
                        IsTransposed = true,
                    };
                    columnSeries1.SetBinding(ChartSeries.ItemsSourceProperty, "BloodPressures");
                    BloodPressureChart.Series.Add(columnSeries1);
                    break;
                // This case builds two pie series over the same items. Only the first one sets
                // smart labels, a Bezier connector line and outside-extended marker placement.
                case "دایره ای":
                    var pieSeries = new PieSeries
                    {
                        XBindingPath = "TestDate.LocalDateTime",
                        YBindingPath = "DbValue",
                        Label = JalviVo.Strings.Resources.DiastolicBloodPressure,
                        EnableAnimation = true,
                        EnableTooltip = true,
                        EnableSmartLabels = true,
                        ConnectorLineType = ConnectorLineType.Bezier,
                        DataMarkerPosition = CircularSeriesDataMarkerPosition.OutsideExtended,
                    };
                    pieSeries.SetBinding(ChartSeries.ItemsSourceProperty, "BloodPressures");
                    BloodPressureChart.Series.Add(pieSeries);
                    // This second pie series keeps the library defaults for labels and connectors.
                    // It differs from the first only in reading SbValue.
                    var pieSeries2 = new PieSeries()
                    {
                        XBindingPath = "TestDate.LocalDateTime",
                        YBindingPath = "SbValue",
                        Label = JalviVo.Strings.Resources.SystolicBloodPressure,
                        EnableAnimation = true,
                        EnableTooltip = true
                    };
                    pieSeries2.SetBinding(ChartSeries.ItemsSourceProperty, "BloodPressures");
                    BloodPressureChart.Series.Add(pieSeries2);
                    break;
                // This case uses spline area series, which draw a smoothed filled curve through
                // each date's diastolic and systolic values.
                case "سطحی":
                    var areaSeries1 = new SplineAreaSeries()
                    {
                        XBindingPath = "TestDate.LocalDateTime",
                        YBindingPath = "DbValue",
                        Label = JalviVo.Strings.Resources.DiastolicBloodPressure,
                        EnableAnimation = true,
                        EnableTooltip = true,
                    };
                    areaSeries1.SetBinding(ChartSeries.ItemsSourceProperty, "BloodPressures");
                    BloodPressureChart.Series.Add(areaSeries1);
                    var areaSeries2 = new SplineAreaSeries()
                    {
                        XBindingPath = "TestDate.LocalDateTime",
                        YBindingPath = "SbValue",
                        Label = JalviVo.Strings.Resources.SystolicBloodPressure,
                        EnableAnimation = true,
                        EnableTooltip = true
                    };
                    areaSeries2.SetBinding(ChartSeries.ItemsSourceProperty, "BloodPressures");
                    BloodPressureChart.Series.Add(areaSeries2);
                    break;
                // This case uses plain line series for the same two value paths.
                case "خطی":
                    var lineSeries1 = new LineSeries()
                    {
                        XBindingPath = "TestDate.LocalDateTime",
                        YBindingPath = "DbValue",
                        Label = JalviVo.Strings.Resources.DiastolicBloodPressure,
                        EnableAnimation = true,
                        EnableTooltip = true,
                    };
                    lineSeries1.SetBinding(ChartSeries.ItemsSourceProperty, "BloodPressures");
                    BloodPressureChart.Series.Add(lineSeries1);
                    var lineSeries2 = new LineSeries()
                    {
                        XBindingPath = "TestDate.LocalDateTime",
                        YBindingPath = "SbValue",
                        Label = JalviVo.Strings.Resources.SystolicBloodPressure,
                        EnableAnimation = true,
                        EnableTooltip = true
                    };
                    lineSeries2.SetBinding(ChartSeries.ItemsSourceProperty, "BloodPressures");
                    BloodPressureChart.Series.Add(lineSeries2);
                    break;
                // This case builds column series without IsTransposed. They look like the first
                // case, but with dates on the horizontal axis.
                case "ستونی":
                    var defaultSeries1 = new ColumnSeries
                    {
                        XBindingPath = "TestDate.LocalDateTime",
                        YBindingPath = "DbValue",
                        Label = JalviVo.Strings.Resources.DiastolicBloodPressure,
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Auto,
                    };
                    defaultSeries1.SetBinding(ChartSeries.ItemsSourceProperty, "BloodPressures");
                    BloodPressureChart.Series.Add(defaultSeries1);
                    var defaultSeries2 = new ColumnSeries()
                    {
                        XBindingPath = "TestDate.LocalDateTime",
                        YBindingPath = "SbValue",
                        Label = JalviVo.Strings.Resources.SystolicBloodPressure,
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Auto,
                    };
                    defaultSeries2.SetBinding(ChartSeries.ItemsSourceProperty, "BloodPressures");
                    BloodPressureChart.Series.Add(defaultSeries2);
                    break;
                // Any selected text not matched above, including a null selection, leaves the
                // chart empty, and the loop below then subscribes nothing.
                default:
                    break;
            }
            // Subscribing after the switch covers exactly the series just added. That keeps one
            // label handler per series, matching the detach loop above.
            foreach (ChartSeries series in BloodPressureChart.Series)
            {
                series.DataMarkerLabelCreated += Series_DataMarkerLabelCreated;
            }
        }
        /// <summary>
        /// Does the same rebuild as the blood pressure handler, but for a single series. It reads
        /// HeartRate from each item of the same BloodPressures collection, so both charts draw from
        /// the same records.
        /// </summary>
        private void HeartRateChartTypeChanged(object sender, EventArgs e)
        {
            // The data-marker switch is reset here so it matches the new series, none of which set
            // data markers.
            ShowDataMarkerSwitchHeartRate.IsToggled = false;

            Picker picker = sender as Picker;
            // An empty chart gets a fresh collection so that the Add in the selected case has
            // somewhere to go.
            if (HeartRateChart.Series == null)
            {
                HeartRateChart.Series = new ChartSeriesCollection();
            }
            // Old series lose their label handler before being cleared, which prevents a series
            // from keeping a subscription after removal.
            if (HeartRateChart.Series != null && HeartRateChart.Series.Any())
            {
                foreach (ChartSeries series in HeartRateChart.Series)
                {
                    series.DataMarkerLabelCreated -= Series_DataMarkerLabelCreated;
                }
                HeartRateChart.Series.Clear();
            }
            //Set chart series
            switch (picker.SelectedItem as string)
            {
                // IsTransposed swaps the axes here, giving horizontal bars of heart rate per test
                // date.
                case "میله ای":
                    var columnSeries = new ColumnSeries
                    {
                        XBindingPath = "TestDate.LocalDateTime",
                        YBindingPath = "HeartRate",
                        Label = JalviVo.Strings.Resources.HeartBeatsInMinutes,
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Auto,
                        IsTransposed = true,
                    };
                    // Heart rate values come from the BloodPressures items, so any record in that
                    // collection supplies a point through its HeartRate property.
                    columnSeries.SetBinding(ChartSeries.ItemsSourceProperty, "BloodPressures");
                    HeartRateChart.Series.Add(columnSeries);
                    break;
                // Each test date becomes a pie slice sized by its HeartRate value, with smart
                // labels and Bezier connectors placed outside the pie.
                case "دایره ای":
                    var pieSeries = new PieSeries
                    {
                        XBindingPath = "TestDate.LocalDateTime",
                        YBindingPath = "HeartRate",
                        Label = JalviVo.Strings.Resources.HeartBeatsInMinutes,
                        EnableAnimation = true,
                        EnableTooltip = true,
                        EnableSmartLabels = true,
                        ConnectorLineType = ConnectorLineType.Bezier,
                        DataMarkerPosition = CircularSeriesDataMarkerPosition.OutsideExtended,
                    };
                    pieSeries.SetBinding(ChartSeries.ItemsSourceProperty, "BloodPressures");
                    HeartRateChart.Series.Add(pieSeries);
                    break;
                // This case builds a spline area series, a smoothed filled curve of heart rate
                // over the test dates.
                case "سطحی":
                    var areaSeries = new SplineAreaSeries()
                    {
                        XBindingPath = "TestDate.LocalDateTime",
                        YBindingPath = "HeartRate",
                        Label = JalviVo.Strings.Resources.HeartBeatsInMinutes,
                        EnableAnimation = true,
                        EnableTooltip = true
                    };
                    areaSeries.SetBinding(ChartSeries.ItemsSourceProperty, "BloodPressures");
                    HeartRateChart.Series.Add(areaSeries);
                    break;
                // This case builds a plain line series of heart rate over time, with animation and
                // tooltips like the others.
                case "خطی":
                    var lineSeries = new LineSeries()
                    {
                        XBindingPath = "TestDate.LocalDateTime",
                        YBindingPath = "HeartRate",
                        Label = JalviVo.Strings.Resources.HeartBeatsInMinutes,
                        EnableAnimation = true,
                        EnableTooltip = true
                    };
                    lineSeries.SetBinding(ChartSeries.ItemsSourceProperty, "BloodPressures");
                    HeartRateChart.Series.Add(lineSeries);
                    break;
                // This case builds a column series without transposition, so dates run along the
                // horizontal axis.
                case "ستونی":
                    var defaultSeries = new ColumnSeries
                    {
                        XBindingPath = "TestDate.LocalDateTime",
                        YBindingPath = "HeartRate",
                        Label = JalviVo.Strings.Resources.HeartBeatsInMinutes,
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = DataMarkerPosition.Auto,
                    };
                    defaultSeries.SetBinding(ChartSeries.ItemsSourceProperty, "BloodPressures");
                    HeartRateChart.Series.Add(defaultSeries);
                    break;
                // An unmatched selection leaves the heart rate chart with no series.
                default:
                    break;
            }
            // The label handler is attached only to the series added above, one subscription each.
            foreach (ChartSeries series in HeartRateChart.Series)
            {
                series.DataMarkerLabelCreated += Series_DataMarkerLabelCreated;
            }
        }
    }
}
