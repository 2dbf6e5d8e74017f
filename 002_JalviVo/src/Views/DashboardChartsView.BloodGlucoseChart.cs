/*
 * Rebuilds the blood glucose chart each time the chart-type picker changes. It turns the
 * data-marker switch off, detaches the label handler from the old series and clears them. It then
 * creates eight new series of the chosen kind, each bound by name to one glucose collection of the
 * binding context. Finally it attaches the label handler to every new series. The picker text
 * selects one of four layouts (transposed columns, spline areas, lines or upright columns), and
 * each layout plots the same eight collections in the same order, with the test date's local time
 * on X and the reading's Value on Y.
 */
using System;
using System.Linq;
using JalviVo.Models;
using JalviVo.ViewModels;
using JalviVo.Views;
using Prism.Navigation;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppResources = JalviVo.Strings.Resources;

namespace JalviVo.Views {
    public partial class DashboardChartsView : ContentView {
        /// <summary>
        /// Handles a change of the chart-type picker. The picker's SelectedItem decides which
        /// series type is built. If the item is not a string, or its text matches none of the four
        /// cases, the chart ends up with no series, because the old ones are cleared first and
        /// nothing is added.
        /// </summary>
        private void BloodGlucoseChartTypeChanged(object sender, EventArgs e) {
            // Turns the data-marker switch off before rebuilding, so after every type change the
            // switch starts in its off position for the new series.
            ShowDataMarkerSwitchBloodGlucose.IsToggled = false;
            // The sender is cast with as, so an event raised by anything other than a Picker
            // yields null here and reading SelectedItem throws.
            var type = (sender as Picker).SelectedItem;
            // Makes sure a collection exists, so the Add calls in every case and the subscription
            // loop at the end have something to work on.
            if (BloodGlucoseChart.Series == null) {
                BloodGlucoseChart.Series = new ChartSeriesCollection();
            }
            // Only a collection that already holds series needs detaching and clearing; an empty
            // one is left as it is.
            if (BloodGlucoseChart.Series != null && BloodGlucoseChart.Series.Any()) {
                foreach (var series in BloodGlucoseChart.Series) {
                    // Detaches the label handler from each old series before it is dropped, so
                    // series removed from the chart no longer call back into this view.
                    series.DataMarkerLabelCreated -= Series_DataMarkerLabelCreated;
                }
                // Removes every old series, so the series built below replace the previous layout
                // and the chart never shows two layouts at once.
                BloodGlucoseChart.Series.Clear();
            }
            // The picker text is compared with these literals by exact string equality, so the
            // picker items must match them character for character, spacing included.
            switch (type as string) {
                // Builds eight ColumnSeries with IsTransposed set, which swaps the axes so the
                // dates run along the vertical axis and the bars grow sideways. Apart from that
                // flag, this case matches the "ستونی" case.
                case "میله ای": {
                    var series1 = new ColumnSeries();
                    // ItemsSource is bound by property name rather than assigned, and the path is
                    // resolved against the series' binding context. A collection that is replaced
                    // later is therefore picked up when its property change is raised.
                    series1.SetBinding(ChartSeries.ItemsSourceProperty, "BeforeBfBloodGlucoses");
                    // X values come from the nested path TestDate.LocalDateTime of each item and Y
                    // values from its Value property. Every layout uses these two paths, so every
                    // item in all eight collections needs both.
                    series1.XBindingPath = "TestDate.LocalDateTime";
                    series1.YBindingPath = "Value";
                    // Animation and tooltips are switched on for every series in every layout.
                    series1.EnableAnimation = true;
                    series1.EnableTooltip = true;
                    // Centres data marker labels inside each bar; only the two column layouts set
                    // this.
                    series1.DataMarkerPosition = DataMarkerPosition.Center;
                    // The label text comes from the string resources; the HbA1c series below uses
                    // a fixed literal instead.
                    series1.Label = AppResources.BeforeBf;
                    series1.IsTransposed = true;
                    BloodGlucoseChart.Series.Add(series1);

                    // The remaining seven series repeat the same settings and differ only in bound
                    // collection and label. They keep a fixed order: before and after breakfast,
                    // before and after lunch, before and after dinner, other, then HbA1c.
                    var series2 = new ColumnSeries();
                    series2.SetBinding(ChartSeries.ItemsSourceProperty, "AfterBfBloodGlucoses");
                    series2.XBindingPath = "TestDate.LocalDateTime";
                    series2.YBindingPath = "Value";
                    series2.EnableAnimation = true;
                    series2.EnableTooltip = true;
                    series2.DataMarkerPosition = DataMarkerPosition.Center;
                    series2.Label = AppResources.AfterBf;
                    series2.IsTransposed = true;
                    BloodGlucoseChart.Series.Add(series2);

                    var series3 = new ColumnSeries();
                    series3.SetBinding(ChartSeries.ItemsSourceProperty, "BeforeLunchBloodGlucoses");
                    series3.XBindingPath = "TestDate.LocalDateTime";
                    series3.YBindingPath = "Value";
                    series3.EnableAnimation = true;
                    series3.EnableTooltip = true;
                    series3.DataMarkerPosition = DataMarkerPosition.Center;
                    series3.Label = AppResources.BeforeLunch;
                    series3.IsTransposed = true;
                    BloodGlucoseChart.Series.Add(series3);

                    var series4 = new ColumnSeries();
                    series4.SetBinding(ChartSeries.ItemsSourceProperty, "AfterLunchBloodGlucoses");
                    series4.XBindingPath = "TestDate.LocalDateTime";
                    series4.YBindingPath = "Value";
                    series4.EnableAnimation = true;
                    series4.EnableTooltip = true;
                    series4.DataMarkerPosition = DataMarkerPosition.Center;
                    series4.Label = AppResources.AfterLunch;
                    series4.IsTransposed = true;
                    BloodGlucoseChart.Series.Add(series4);

                    var series5 = new ColumnSeries();
                    series5.SetBinding(ChartSeries.ItemsSourceProperty, "BeforeDinnerBloodGlucoses");
                    series5.XBindingPath = "TestDate.LocalDateTime";
                    series5.YBindingPath = "Value";
                    series5.EnableAnimation = true;
                    series5.EnableTooltip = true;
                    series5.DataMarkerPosition = DataMarkerPosition.Center;
                    series5.Label = AppResources.BeforeDinner;
                    series5.IsTransposed = true;
                    BloodGlucoseChart.Series.Add(series5);

                    var series6 = new ColumnSeries();
                    series6.SetBinding(ChartSeries.ItemsSourceProperty, "AfterDinnerBloodGlucoses");
                    series6.XBindingPath = "TestDate.LocalDateTime";
                    series6.YBindingPath = "Value";
                    series6.EnableAnimation = true;
                    series6.EnableTooltip = true;
                    series6.DataMarkerPosition = DataMarkerPosition.Center;
                    series6.Label = AppResources.AfterDinner;
                    series6.IsTransposed = true;
                    BloodGlucoseChart.Series.Add(series6);

                    var series7 = new ColumnSeries();
                    // Collection names are plain strings, so renaming a view model property breaks
                    // the binding silently instead of failing to compile.
                    series7.SetBinding(ChartSeries.ItemsSourceProperty, "OtherBloodGlucoses");
                    series7.XBindingPath = "TestDate.LocalDateTime";
                    series7.YBindingPath = "Value";
                    series7.EnableAnimation = true;
                    series7.EnableTooltip = true;
                    series7.DataMarkerPosition = DataMarkerPosition.Center;
                    series7.Label = AppResources.Other;
                    series7.IsTransposed = true;
                    BloodGlucoseChart.Series.Add(series7);

                    var series8 = new ColumnSeries();
                    // HbA1c values share the Y axis with the other seven collections, since no
                    // separate axis is assigned to this series.
                    series8.SetBinding(ChartSeries.ItemsSourceProperty, "HbA1cBloodGlucoses");
                    series8.XBindingPath = "TestDate.LocalDateTime";
                    series8.YBindingPath = "Value";
                    series8.EnableAnimation = true;
                    series8.EnableTooltip = true;
                    series8.DataMarkerPosition = DataMarkerPosition.Center;
                    // A fixed literal rather than a resource, so this label does not change with
                    // the resource culture.
                    series8.Label = "HbA1c";
                    series8.IsTransposed = true;
                    BloodGlucoseChart.Series.Add(series8);

                    // Leaves the switch; the subscription loop after it runs for whichever case
                    // was taken.
                    break;
                }
                // Builds eight SplineAreaSeries, which draw a smoothed curve with the area beneath
                // it filled. Neither DataMarkerPosition nor IsTransposed is set here, so the
                // chart's defaults apply.
                case "سطحی": {
                    var series1 = new SplineAreaSeries();
                    series1.SetBinding(ChartSeries.ItemsSourceProperty, "BeforeBfBloodGlucoses");
                    series1.XBindingPath = "TestDate.LocalDateTime";
                    series1.YBindingPath = "Value";
                    series1.EnableAnimation = true;
                    series1.EnableTooltip = true;
                    series1.Label = AppResources.BeforeBf;
                    BloodGlucoseChart.Series.Add(series1);

                    var series2 = new SplineAreaSeries();
                    series2.SetBinding(ChartSeries.ItemsSourceProperty, "AfterBfBloodGlucoses");
                    series2.XBindingPath = "TestDate.LocalDateTime";
                    series2.YBindingPath = "Value";
                    series2.EnableAnimation = true;
                    series2.EnableTooltip = true;
                    series2.Label = AppResources.AfterBf;
                    BloodGlucoseChart.Series.Add(series2);

                    var series3 = new SplineAreaSeries();
                    series3.SetBinding(ChartSeries.ItemsSourceProperty, "BeforeLunchBloodGlucoses");
                    series3.XBindingPath = "TestDate.LocalDateTime";
                    series3.YBindingPath = "Value";
                    series3.EnableAnimation = true;
                    series3.EnableTooltip = true;
                    series3.Label = AppResources.BeforeLunch;
                    BloodGlucoseChart.Series.Add(series3);

                    var series4 = new SplineAreaSeries();
                    series4.SetBinding(ChartSeries.ItemsSourceProperty, "AfterLunchBloodGlucoses");
                    series4.XBindingPath = "TestDate.LocalDateTime";
                    series4.YBindingPath = "Value";
                    series4.EnableAnimation = true;
                    series4.EnableTooltip = true;
                    series4.Label = AppResources.AfterLunch;
                    BloodGlucoseChart.Series.Add(series4);

                    var series5 = new SplineAreaSeries();
                    series5.SetBinding(ChartSeries.ItemsSourceProperty, "BeforeDinnerBloodGlucoses");
                    series5.XBindingPath = "TestDate.LocalDateTime";
                    series5.YBindingPath = "Value";
                    series5.EnableAnimation = true;
                    series5.EnableTooltip = true;
                    series5.Label = AppResources.BeforeDinner;
                    BloodGlucoseChart.Series.Add(series5);

                    var series6 = new SplineAreaSeries();
                    series6.SetBinding(ChartSeries.ItemsSourceProperty, "AfterDinnerBloodGlucoses");
                    series6.XBindingPath = "TestDate.LocalDateTime";
                    series6.YBindingPath = "Value";
                    series6.EnableAnimation = true;
                    series6.EnableTooltip = true;
                    series6.Label = AppResources.AfterDinner;
                    BloodGlucoseChart.Series.Add(series6);

                    var series7 = new SplineAreaSeries();
                    series7.SetBinding(ChartSeries.ItemsSourceProperty, "OtherBloodGlucoses");
                    series7.XBindingPath = "TestDate.LocalDateTime";
                    series7.YBindingPath = "Value";
                    series7.EnableAnimation = true;
                    series7.EnableTooltip = true;
                    series7.Label = AppResources.Other;
                    BloodGlucoseChart.Series.Add(series7);

                    // The HbA1c collection gets the same smoothed area style and the same fixed
                    // label as in the column layout.
                    var series8 = new SplineAreaSeries();
                    series8.SetBinding(ChartSeries.ItemsSourceProperty, "HbA1cBloodGlucoses");
                    series8.XBindingPath = "TestDate.LocalDateTime";
                    series8.YBindingPath = "Value";
                    series8.EnableAnimation = true;
                    series8.EnableTooltip = true;
                    series8.Label = "HbA1c";
                    BloodGlucoseChart.Series.Add(series8);

                    break;
                }
                // Builds eight LineSeries that join each collection's points with straight
                // segments, using the same bindings, paths and labels as the other layouts.
                case "خطی": {
                    var series1 = new LineSeries();
                    series1.SetBinding(ChartSeries.ItemsSourceProperty, "BeforeBfBloodGlucoses");
                    series1.XBindingPath = "TestDate.LocalDateTime";
                    series1.YBindingPath = "Value";
                    series1.EnableAnimation = true;
                    series1.EnableTooltip = true;
                    series1.Label = AppResources.BeforeBf;
                    BloodGlucoseChart.Series.Add(series1);

                    var series2 = new LineSeries();
                    series2.SetBinding(ChartSeries.ItemsSourceProperty, "AfterBfBloodGlucoses");
                    series2.XBindingPath = "TestDate.LocalDateTime";
                    series2.YBindingPath = "Value";
                    series2.EnableAnimation = true;
                    series2.EnableTooltip = true;
                    series2.Label = AppResources.AfterBf;
                    BloodGlucoseChart.Series.Add(series2);

                    var series3 = new LineSeries();
                    series3.SetBinding(ChartSeries.ItemsSourceProperty, "BeforeLunchBloodGlucoses");
                    series3.XBindingPath = "TestDate.LocalDateTime";
                    series3.YBindingPath = "Value";
                    series3.EnableAnimation = true;
                    series3.EnableTooltip = true;
                    series3.Label = AppResources.BeforeLunch;
                    BloodGlucoseChart.Series.Add(series3);

                    var series4 = new LineSeries();
                    series4.SetBinding(ChartSeries.ItemsSourceProperty, "AfterLunchBloodGlucoses");
                    series4.XBindingPath = "TestDate.LocalDateTime";
                    series4.YBindingPath = "Value";
                    series4.EnableAnimation = true;
                    series4.EnableTooltip = true;
                    series4.Label = AppResources.AfterLunch;
                    BloodGlucoseChart.Series.Add(series4);

                    var series5 = new LineSeries();
                    series5.SetBinding(ChartSeries.ItemsSourceProperty, "BeforeDinnerBloodGlucoses");
                    series5.XBindingPath = "TestDate.LocalDateTime";
                    series5.YBindingPath = "Value";
                    series5.EnableAnimation = true;
                    series5.EnableTooltip = true;
                    series5.Label = AppResources.BeforeDinner;
                    BloodGlucoseChart.Series.Add(series5);

                    var series6 = new LineSeries();
                    series6.SetBinding(ChartSeries.ItemsSourceProperty, "AfterDinnerBloodGlucoses");
                    series6.XBindingPath = "TestDate.LocalDateTime";
                    series6.YBindingPath = "Value";
                    series6.EnableAnimation = true;
                    series6.EnableTooltip = true;
                    series6.Label = AppResources.AfterDinner;
                    BloodGlucoseChart.Series.Add(series6);

                    var series7 = new LineSeries();
                    series7.SetBinding(ChartSeries.ItemsSourceProperty, "OtherBloodGlucoses");
                    series7.XBindingPath = "TestDate.LocalDateTime";
                    series7.YBindingPath = "Value";
                    series7.EnableAnimation = true;
                    series7.EnableTooltip = true;
                    series7.Label = AppResources.Other;
                    BloodGlucoseChart.Series.Add(series7);

                    var series8 = new LineSeries();
                    series8.SetBinding(ChartSeries.ItemsSourceProperty, "HbA1cBloodGlucoses");
                    series8.XBindingPath = "TestDate.LocalDateTime";
                    series8.YBindingPath = "Value";
                    series8.EnableAnimation = true;
                    series8.EnableTooltip = true;
                    series8.Label = "HbA1c";
                    BloodGlucoseChart.Series.Add(series8);

                    break;
                }
                // Builds eight upright ColumnSeries with the same settings as the "میله ای" case,
                // except that IsTransposed is left at its default.
                case "ستونی": {
                    var series1 = new ColumnSeries();
                    series1.SetBinding(ChartSeries.ItemsSourceProperty, "BeforeBfBloodGlucoses");
                    series1.XBindingPath = "TestDate.LocalDateTime";
                    series1.YBindingPath = "Value";
                    series1.EnableAnimation = true;
                    series1.EnableTooltip = true;
                    series1.DataMarkerPosition = DataMarkerPosition.Center;
                    series1.Label = AppResources.BeforeBf;
                    BloodGlucoseChart.Series.Add(series1);

                    var series2 = new ColumnSeries();
                    series2.SetBinding(ChartSeries.ItemsSourceProperty, "AfterBfBloodGlucoses");
                    series2.XBindingPath = "TestDate.LocalDateTime";
                    series2.YBindingPath = "Value";
                    series2.EnableAnimation = true;
                    series2.EnableTooltip = true;
                    series2.DataMarkerPosition = DataMarkerPosition.Center;
                    series2.Label = AppResources.AfterBf;
                    BloodGlucoseChart.Series.Add(series2);

                    var series3 = new ColumnSeries();
                    series3.SetBinding(ChartSeries.ItemsSourceProperty, "BeforeLunchBloodGlucoses");
                    series3.XBindingPath = "TestDate.LocalDateTime";
                    series3.YBindingPath = "Value";
                    series3.EnableAnimation = true;
                    series3.EnableTooltip = true;
                    series3.DataMarkerPosition = DataMarkerPosition.Center;
                    series3.Label = AppResources.BeforeLunch;
                    BloodGlucoseChart.Series.Add(series3);

                    var series4 = new ColumnSeries();
                    series4.SetBinding(ChartSeries.ItemsSourceProperty, "AfterLunchBloodGlucoses");
                    series4.XBindingPath = "TestDate.LocalDateTime";
                    series4.YBindingPath = "Value";
                    series4.EnableAnimation = true;
                    series4.EnableTooltip = true;
                    series4.DataMarkerPosition = DataMarkerPosition.Center;
                    series4.Label = AppResources.AfterLunch;
                    BloodGlucoseChart.Series.Add(series4);

                    var series5 = new ColumnSeries();
                    series5.SetBinding(ChartSeries.ItemsSourceProperty, "BeforeDinnerBloodGlucoses");
                    series5.XBindingPath = "TestDate.LocalDateTime";
                    series5.YBindingPath = "Value";
                    series5.EnableAnimation = true;
                    series5.EnableTooltip = true;
                    series5.DataMarkerPosition = DataMarkerPosition.Center;
                    series5.Label = AppResources.BeforeDinner;
                    BloodGlucoseChart.Series.Add(series5);

                    var series6 = new ColumnSeries();
                    series6.SetBinding(ChartSeries.ItemsSourceProperty, "AfterDinnerBloodGlucoses");
                    series6.XBindingPath = "TestDate.LocalDateTime";
                    series6.YBindingPath = "Value";
                    series6.EnableAnimation = true;
                    series6.EnableTooltip = true;
                    series6.DataMarkerPosition = DataMarkerPosition.Center;
                    series6.Label = AppResources.AfterDinner;
                    BloodGlucoseChart.Series.Add(series6);

                    var series7 = new ColumnSeries();
                    series7.SetBinding(ChartSeries.ItemsSourceProperty, "OtherBloodGlucoses");
                    series7.XBindingPath = "TestDate.LocalDateTime";
                    series7.YBindingPath = "Value";
                    series7.EnableAnimation = true;
                    series7.EnableTooltip = true;
                    series7.DataMarkerPosition = DataMarkerPosition.Center;
                    series7.Label = AppResources.Other;
                    BloodGlucoseChart.Series.Add(series7);

                    var series8 = new ColumnSeries();
                    // Last series of the upright layout, bound like every other HbA1c series so
                    // that switching layouts keeps the same data visible.
                    series8.SetBinding(ChartSeries.ItemsSourceProperty, "HbA1cBloodGlucoses");
                    series8.XBindingPath = "TestDate.LocalDateTime";
                    series8.YBindingPath = "Value";
                    series8.EnableAnimation = true;
                    series8.EnableTooltip = true;
                    series8.DataMarkerPosition = DataMarkerPosition.Center;
                    series8.Label = "HbA1c";
                    BloodGlucoseChart.Series.Add(series8);

                    break;
                }
            }

            // Attaches the label handler to every series now in the chart. When no case matched,
            // the collection is empty and nothing is attached.
            foreach (var series in BloodGlucoseChart.Series) {
                // Each series here is new and the old ones were detached above, so every series
                // carries the handler exactly once, however many times the type changes.
                series.DataMarkerLabelCreated += Series_DataMarkerLabelCreated;
            }
        }
    }
}
