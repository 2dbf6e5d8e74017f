/*
 * Event handlers for the dashboard charts' data markers. One darkens each marker label as it is
 * created. The other adds or removes markers on every series of a chart, which it finds by walking
 * up from the toggled switch.
 */
using Syncfusion.SfChart.XForms;
using Syncfusion.SfNumericUpDown.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    public partial class DashboardChartsView : ContentView
    {
        private void Series_DataMarkerLabelCreated(object sender, ChartDataMarkerLabelCreatedEventArgs e)
        {
            ChartDataMarkerLabel label = e.DataMarkerLabel;
            DataMarkerLabelStyle style = new DataMarkerLabelStyle();
            // Keeps the label's colour but sets its luminosity to 0.2, so the background is dark.
            style.BackgroundColor = e.DataMarkerLabel.BackgroundColor.WithLuminosity(0.2);
            label.LabelStyle = style;
        }

        private void Switch_OnToggled(object sender, ToggledEventArgs e)
        {
            // Expects the switch to sit in a StackLayout inside a Grid whose first child is the
            // chart.
            var data = ((sender as Switch).Parent as StackLayout).Parent as Grid;
            var chart =  data.Children[0] as SfChart;
            if(chart.Series == null)
                return;
            if (e.Value)
            {
                foreach (ChartSeries TB in chart.Series)
                {
                    // Each series gets its own default marker.
                    TB.DataMarker = new ChartDataMarker();
                }
            }
            else
            {
                foreach (ChartSeries TB in chart.Series)
                {
                    // Setting the marker to null hides it again.
                    TB.DataMarker = null;
                }
            }
        }
    }
}
