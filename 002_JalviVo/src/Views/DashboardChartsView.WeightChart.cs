/*
 * Rebuilds the weight chart's series whenever the chart-type picker changes. It turns off the
 * data-marker switch, detaches the label handler from any existing series and clears them. It then
 * adds one new series chosen by the picker's selected text, bound to Weights with dates on X and
 * values on Y. Finally it reattaches the label handler, so no series ends up subscribed twice by
 * this method.
 */
using Prism.DryIoc;
using Prism.Logging;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using ChartDataMarkerLabelCreatedEventArgs = Syncfusion.SfChart.XForms.ChartDataMarkerLabelCreatedEventArgs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
    using Strings = JalviVo.Strings.Resources;

    public partial class DashboardChartsView
    {
        private void WeightChartTypeChanged(object sender, EventArgs e)
        {
            // The switch is reset because the rebuilt series are new objects, so its old toggle
            // state no longer describes them.
            ShowDataMarkerSwitchWeight.IsToggled = false;
            // A SelectedItem that is null or not a string becomes null in the switch below,
            // reaches the default case and leaves the chart empty.
            var newChartType = (sender as Picker).SelectedItem;

            // Ensures a collection exists so the Clear and Add calls below always have a target.
            if (WeightChart.Series is null)
            {
                WeightChart.Series = new Syncfusion.SfChart.XForms.ChartSeriesCollection();
            }
            if (WeightChart.Series != null && WeightChart.Series.Any())
            {
                foreach (var series in WeightChart.Series)
                {
                    // Detaches the handler before clearing so the discarded series stop raising
                    // label events into this view.
                    series.DataMarkerLabelCreated -= Series_DataMarkerLabelCreated;
                }
                WeightChart.Series.Clear();
            }
            switch (newChartType as string)
            {
                // Column series with IsTransposed set, which swaps the axes so bars run
                // horizontally with dates on the vertical axis.
                case "میله ای":
                    var weightCloumn = new Syncfusion.SfChart.XForms.ColumnSeries
                    {
                        XBindingPath = "MeasuermentDate.LocalDateTime",
                        YBindingPath = "Value",
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = Syncfusion.SfChart.XForms.DataMarkerPosition.Top,
                        Label = Strings.Weight,
                        IsTransposed=true,
                    }
;
                    // The path is resolved against the series' BindingContext, and each Weights
                    // item must expose MeasuermentDate.LocalDateTime and Value.
                    weightCloumn.SetBinding(Syncfusion.SfChart.XForms.ChartSeries.ItemsSourceProperty, "Weights");
                    WeightChart.Series.Add(weightCloumn);
                    break;
                case "سطحی":
                    Syncfusion.SfChart.XForms.SplineAreaSeries weightArea = new Syncfusion.SfChart.XForms.SplineAreaSeries()
                    {
                        XBindingPath = "MeasuermentDate.LocalDateTime",
                        YBindingPath = "Value",
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Weight,
                    };
                    weightArea.SetBinding(Syncfusion.SfChart.XForms.ChartSeries.ItemsSourceProperty, "Weights");
                    WeightChart.Series.Add(weightArea);
                    break;
                case "خطی":
                    Syncfusion.SfChart.XForms.LineSeries weightSpline = new Syncfusion.SfChart.XForms.LineSeries()
                    {
                        XBindingPath = "MeasuermentDate.LocalDateTime",
                        YBindingPath = "Value",
                        EnableAnimation = true,
                        EnableTooltip = true,
                        Label = Strings.Weight,
                    };
                    weightSpline.SetBinding(Syncfusion.SfChart.XForms.ChartSeries.ItemsSourceProperty, "Weights");
                    WeightChart.Series.Add(weightSpline);
                    break;

                // Same settings as the transposed column case but without IsTransposed, so columns
                // stand vertically.
                case "ستونی":
                    var weightDefaultChart = new Syncfusion.SfChart.XForms.ColumnSeries
                    {
                        XBindingPath = "MeasuermentDate.LocalDateTime",
                        YBindingPath = "Value",
                        EnableAnimation = true,
                        EnableTooltip = true,
                        DataMarkerPosition = Syncfusion.SfChart.XForms.DataMarkerPosition.Top,
                        Label = Strings.Weight
                    };
                    weightDefaultChart.SetBinding(Syncfusion.SfChart.XForms.ChartSeries.ItemsSourceProperty, "Weights");

                    WeightChart.Series.Add(weightDefaultChart);
                    break;
                // Any unmatched selection leaves the chart with no series, since the old ones were
                // already cleared.
                default:
                    break;
            }

            // Runs after the switch so whichever series was added gets the handler.
            foreach (var series in WeightChart.Series)
            {
                series.DataMarkerLabelCreated += Series_DataMarkerLabelCreated;
            }

        }
    }
}
