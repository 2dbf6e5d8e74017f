/*
 * Four parallel sets of private fields, one set per measure (blood glucose, blood pressure, heart
 * rate, weight). Each set is a chart, a picker for the chart's type and a switch for its data
 * markers; none is assigned here, so each starts as null.
 */
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;

namespace JalviVo.Views
{
    /// <summary>
    /// The charts, chart type pickers and data marker switches that InitializeComponent builds.
    /// </summary>
    public partial class DashboardChartsView
    {
        private SfChart BloodGlucoseChart;
        private SfChart BloodPressureChart;
        private SfChart HeartRateChart;
        private SfChart WeightChart;

        private Picker BloodGlucoseChartTypePicker;
        private Picker BloodPressureChartTypePicker;
        private Picker HeartRateChartTypePicker;
        private Picker WeightChartTypePicker;

        private Switch ShowDataMarkerSwitchBloodGlucose;
        private Switch ShowDataMarkerSwitchBloodPressure;
        private Switch ShowDataMarkerSwitchHeartRate;
        private Switch ShowDataMarkerSwitchWeight;
    }
}
