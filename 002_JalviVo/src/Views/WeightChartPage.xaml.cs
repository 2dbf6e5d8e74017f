using System;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;

namespace JalviVo.Views
{
    /// <summary>
    /// The user's weights over time, drawn as the chart type picked; the view model is autowired
    /// by Prism.
    /// </summary>
    public partial class WeightChartPage : ContentPage
    {
        public WeightChartPage()
        {
            InitializeComponent();
        }

        private void Series_DataMarkerLabelCreated(object sender, ChartDataMarkerLabelCreatedEventArgs e)
        {
            e.DataMarkerLabel.LabelStyle = new DataMarkerLabelStyle
            {
                BackgroundColor = e.DataMarkerLabel.BackgroundColor.WithLuminosity(0.2)
            };
        }

        /// <summary>
        /// Rebuilds the chart for the chosen type with one series bound to "Weights". Each case
        /// must equal an item of WeightChartTypes exactly.
        /// </summary>
        private void WeightChartTypeChanged(object sender, EventArgs e)
        {
            // The new series starts without data markers, so the switch goes back to off.
            ShowDataMarkerSwitchWeight.IsToggled = false;

            if (WeightChart.Series == null)
            {
                WeightChart.Series = new ChartSeriesCollection();
            }

            foreach (var series in WeightChart.Series)
            {
                series.DataMarkerLabelCreated -= Series_DataMarkerLabelCreated;
            }

            WeightChart.Series.Clear();

            ChartSeries weightSeries;
            switch ((sender as Picker)?.SelectedItem as string)
            {
                case "میله ای":
                    weightSeries = new ColumnSeries { DataMarkerPosition = DataMarkerPosition.Top, IsTransposed = true };
                    break;
                case "سطحی":
                    weightSeries = new SplineAreaSeries();
                    break;
                case "خطی":
                    weightSeries = new LineSeries();
                    break;
                case "ستونی":
                    weightSeries = new ColumnSeries { DataMarkerPosition = DataMarkerPosition.Top };
                    break;
                default:
                    return;
            }

            weightSeries.XBindingPath = "MeasuermentDate.LocalDateTime";
            weightSeries.YBindingPath = "Value";
            weightSeries.Label = Strings.Resources.Weight;
            weightSeries.EnableAnimation = true;
            weightSeries.EnableTooltip = true;
            weightSeries.SetBinding(ChartSeries.ItemsSourceProperty, "Weights");
            weightSeries.DataMarkerLabelCreated += Series_DataMarkerLabelCreated;
            WeightChart.Series.Add(weightSeries);
        }

        private void Switch_OnToggled(object sender, ToggledEventArgs e)
        {
            if (WeightChart.Series == null)
            {
                return;
            }

            foreach (var series in WeightChart.Series)
            {
                series.DataMarker = e.Value ? new ChartDataMarker() : null;
            }
        }

        private void WeightChartTypePicker_BindingContextChanged(object sender, EventArgs e)
        {
            if (WeightChartTypePicker.BindingContext != null)
            {
                // "خطی", the fourth chart type; setting the index builds the first series.
                WeightChartTypePicker.SelectedIndex = 3;
            }
        }
    }
}
