/*
 * Hosts a blood pressure chart whose series are rebuilt each time a chart type is picked, always
 * as a diastolic series followed by a systolic series bound to the page's BloodPressures data. A
 * switch adds or removes data markers on the current series, and every series gets a handler that
 * darkens its marker labels. When the view model arrives as the picker's binding context, a
 * default type is selected, which builds the first series.
 */
using System;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;

namespace JalviVo.Views
{
    /// <summary>
    /// The user's systolic and diastolic readings over time, drawn as the chart type picked; the
    /// view model is autowired by Prism.
    /// </summary>
    public partial class BloodPressureChartPage : ContentPage
    {
        public BloodPressureChartPage()
        {
            InitializeComponent();
        }

        private void Series_DataMarkerLabelCreated(object sender, ChartDataMarkerLabelCreatedEventArgs e)
        {
            // Keeps the label's hue and saturation but sets luminosity to 0.2, a dark shade of the
            // series color.
            e.DataMarkerLabel.LabelStyle = new DataMarkerLabelStyle
            {
                BackgroundColor = e.DataMarkerLabel.BackgroundColor.WithLuminosity(0.2)
            };
        }

        /// <summary>
        /// Rebuilds the chart for the chosen type: the diastolic series first, then the systolic
        /// one, both bound to "BloodPressures". Each case must equal an item of
        /// BloodPressureChartTypes exactly.
        /// </summary>
        private void BloodPressureChartTypeChanged(object sender, EventArgs e)
        {
            // New series start without data markers, so the switch goes back to off.
            ShowDataMarkerSwitchBloodPressure.IsToggled = false;

            // A fresh chart may have no collection yet; creating one lets the Clear and Add calls
            // below run.
            if (BloodPressureChart.Series == null)
            {
                BloodPressureChart.Series = new ChartSeriesCollection();
            }

            foreach (var series in BloodPressureChart.Series)
            {
                // Detaches the label handler from the old series before they are cleared, so
                // removed series keep no link to this page.
                series.DataMarkerLabelCreated -= Series_DataMarkerLabelCreated;
            }

            BloodPressureChart.Series.Clear();

            // A sender that is not a Picker, or an item that is not a string, matches no case and
            // leaves the chart empty.
            switch ((sender as Picker)?.SelectedItem as string)
            {
                case "میله ای":
                    // IsTransposed swaps the axes, drawing horizontal bars; this is how it differs
                    // from the last case.
                    AddSeries(new ColumnSeries { DataMarkerPosition = DataMarkerPosition.Auto, IsTransposed = true },
                        new ColumnSeries { DataMarkerPosition = DataMarkerPosition.Auto, IsTransposed = true });
                    break;
                case "دایره ای":
                    // Here diastolic is drawn as a pie while systolic is drawn as a spline area.
                    AddSeries(new PieSeries
                        {
                            EnableSmartLabels = true,
                            ConnectorLineType = ConnectorLineType.Bezier,
                            DataMarkerPosition = CircularSeriesDataMarkerPosition.OutsideExtended
                        },
                        new SplineAreaSeries());
                    break;
                case "سطحی":
                    AddSeries(new SplineAreaSeries(), new SplineAreaSeries());
                    break;
                case "خطی":
                    AddSeries(new LineSeries(), new LineSeries());
                    break;
                case "ستونی":
                    AddSeries(new ColumnSeries { DataMarkerPosition = DataMarkerPosition.Auto },
                        new ColumnSeries { DataMarkerPosition = DataMarkerPosition.Auto });
                    break;
            }

            // Attaches the handler to whichever series the switch added; with no match the loop
            // has nothing to do.
            foreach (var series in BloodPressureChart.Series)
            {
                series.DataMarkerLabelCreated += Series_DataMarkerLabelCreated;
            }
        }

        /// <summary>
        /// Sets the Y path and label that differ per series, then the shared settings, adding
        /// diastolic before systolic.
        /// </summary>
        private void AddSeries(ChartSeries diastolic, ChartSeries systolic)
        {
            diastolic.YBindingPath = "DbValue";
            diastolic.Label = Strings.Resources.DiastolicBloodPressure;
            systolic.YBindingPath = "SbValue";
            systolic.Label = Strings.Resources.SystolicBloodPressure;

            foreach (var series in new[] { diastolic, systolic })
            {
                // The nested path takes LocalDateTime from each item's TestDate, so points are
                // placed by local time.
                series.XBindingPath = "TestDate.LocalDateTime";
                series.EnableAnimation = true;
                series.EnableTooltip = true;
                // Bound by name, so the items come from the series' binding context and follow
                // changes to BloodPressures.
                series.SetBinding(ChartSeries.ItemsSourceProperty, "BloodPressures");
                BloodPressureChart.Series.Add(series);
            }
        }

        private void Switch_OnToggled(object sender, ToggledEventArgs e)
        {
            if (BloodPressureChart.Series == null)
            {
                return;
            }

            foreach (var series in BloodPressureChart.Series)
            {
                // A new marker object per series on, null off; series built later do not get one,
                // which is why a type change resets the switch.
                series.DataMarker = e.Value ? new ChartDataMarker() : null;
            }
        }

        private void BloodPressureChartTypePicker_BindingContextChanged(object sender, EventArgs e)
        {
            // Skipped while the context is null, so the default is set only once the view model is
            // there.
            if (BloodPressureChartTypePicker.BindingContext != null)
            {
                // "خطی", the fifth chart type; setting the index builds the first series.
                BloodPressureChartTypePicker.SelectedIndex = 4;
            }
        }
    }
}
