/*
 * Builds a Syncfusion blood glucose chart whose series type follows a picker and whose data
 * markers follow a switch. Each type change discards the old series and creates a new one bound to
 * the view model's BloodGlucoses, with TestDate.LocalDateTime on X and Value on Y. It also hooks
 * the handler that darkens marker labels. The switch then adds or removes markers on whatever
 * series exist, and it is turned off on every type change. When a CGMChartPageViewModel becomes
 * the binding context, it receives a delegate that captures the chart as a stream.
 */
using System;
using System.IO;
using System.Linq;
using JalviVo.ViewModels;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CGMChartPage : ContentPage
    {
        public CGMChartPage()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext != null)
            {
                if (BindingContext is CGMChartPageViewModel viewModel)
                {
                    // This is assigned on every context change, so the newest view model always
                    // gets the delegate; any other binding context type is left without it.
                    viewModel.GetCurrentlyVisibleChartStream = GetChartStream;
                }
            }
        }

        private Stream GetChartStream()
        {
            // Reads the chart as it is currently drawn, so the stream reflects the selected series
            // type and marker state at call time.
            return BloodGlucoseChart.GetStream();
        }

        private void Series_DataMarkerLabelCreated(object sender, ChartDataMarkerLabelCreatedEventArgs e)
        {
            var dataMarkerLabel = e.DataMarkerLabel;
            DataMarkerLabelStyle labelStyle = new DataMarkerLabelStyle();
            // WithLuminosity(0.2) keeps the label's hue and saturation but sets luminosity to 0.2,
            // giving a dark background derived from the original color.
            labelStyle.BackgroundColor =
                e.DataMarkerLabel.BackgroundColor.WithLuminosity(0.2); // Specifies the background color of the data marker label

            dataMarkerLabel.LabelStyle = labelStyle;
        }

        private void BloodGlucoseChartTypeChanged(object sender, EventArgs e)
        {
            // New series are created without markers, so the switch is reset to match them.
            ShowDataMarkerSwitchBloodGlucose.IsToggled = false;
            var selectedItem = (sender as Picker).SelectedItem;
            if (BloodGlucoseChart.Series == null)
            {
                BloodGlucoseChart.Series = new ChartSeriesCollection();
            }

            if (BloodGlucoseChart.Series != null && BloodGlucoseChart.Series.Any())
            {
                // Handlers are detached from the old series before clearing, so discarded series
                // no longer reference this page.
                foreach (var s in BloodGlucoseChart.Series)
                {
                    s.DataMarkerLabelCreated -= Series_DataMarkerLabelCreated;
                }

                BloodGlucoseChart.Series.Clear();
            }

            // Text matching none of the four labels leaves the chart with no series after the
            // clear above.
            switch (selectedItem as string)
            {
                case @"میله ای":
                    var barSeries = new ColumnSeries();
                    barSeries.SetBinding(ChartSeries.ItemsSourceProperty, "BloodGlucoses");
                    barSeries.XBindingPath = "TestDate.LocalDateTime";
                    barSeries.YBindingPath = "Value";
                    barSeries.EnableAnimation = true;
                    barSeries.EnableTooltip = true;
                    barSeries.DataMarkerPosition = DataMarkerPosition.Outer;
                    // IsTransposed swaps the axes, so this column series draws horizontal bars,
                    // unlike the last case, which keeps vertical columns.
                    barSeries.IsTransposed = true;
                    BloodGlucoseChart.Series.Add(barSeries);
                    break;
                case @"سطحی":
                    var splineSeries = new SplineAreaSeries();
                    splineSeries.SetBinding(ChartSeries.ItemsSourceProperty, "BloodGlucoses");
                    splineSeries.XBindingPath = "TestDate.LocalDateTime";
                    splineSeries.YBindingPath = "Value";
                    splineSeries.EnableAnimation = true;
                    splineSeries.EnableTooltip = true;
                    BloodGlucoseChart.Series.Add(splineSeries);
                    break;
                case @"خطی":
                    var lineSeries = new LineSeries();
                    lineSeries.SetBinding(ChartSeries.ItemsSourceProperty, "BloodGlucoses");
                    lineSeries.XBindingPath = "TestDate.LocalDateTime";
                    lineSeries.YBindingPath = "Value";
                    lineSeries.EnableAnimation = true;
                    lineSeries.EnableTooltip = true;
                    BloodGlucoseChart.Series.Add(lineSeries);
                    break;
                case @"ستونی":
                    var columnSeries = new ColumnSeries();
                    columnSeries.SetBinding(ChartSeries.ItemsSourceProperty, "BloodGlucoses");
                    columnSeries.XBindingPath = "TestDate.LocalDateTime";
                    columnSeries.YBindingPath = "Value";
                    columnSeries.EnableAnimation = true;
                    columnSeries.EnableTooltip = true;
                    columnSeries.DataMarkerPosition = DataMarkerPosition.Outer;
                    BloodGlucoseChart.Series.Add(columnSeries);
                    break;
            }

            // Runs after the switch, so only the newly added series get the label handler, exactly
            // once each.
            foreach (var s in BloodGlucoseChart.Series)
            {
                s.DataMarkerLabelCreated += Series_DataMarkerLabelCreated;
            }
        }

        private void Switch_OnToggled(object sender, ToggledEventArgs e)
        {
            if (BloodGlucoseChart.Series == null)
            {
                return;
            }

            // Each series gets its own marker instance, and its labels then raise
            // DataMarkerLabelCreated for styling; null removes the markers.
            if (e.Value)
            {
                foreach (var s in BloodGlucoseChart.Series)
                {
                    s.DataMarker = new ChartDataMarker();
                }
            }
            else
            {
                foreach (var s in BloodGlucoseChart.Series)
                {
                    s.DataMarker = null;
                }
            }
        }

        private void BloodGlucoseChartTypePicker_BindingContextChanged(object sender, EventArgs e)
        {
            if (BloodGlucoseChartTypePicker.BindingContext != null)
            {
                // Picks the fourth picker item as the default selection once the picker has a
                // binding context.
                BloodGlucoseChartTypePicker.SelectedIndex = 3;
            }
        }
    }
}
