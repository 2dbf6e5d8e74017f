/*
 * Builds the dashboard's view tree in code: four charts for blood glucose, blood pressure, heart
 * rate and weight, each with a chart-type picker and a data-marker switch. Shared factory methods
 * produce the charts, column series, pickers, switches and layout rows. Each chart and its two
 * controls go into a two-row, two-column grid inside a frame, and the frames are stacked
 * vertically. Series and pickers bind by relative paths, so their data comes from the view's
 * BindingContext.
 */
using System;
using System.Collections.Generic;
using JalviVo.i18n;
using Syncfusion.SfChart.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace JalviVo.Views
{
	public partial class DashboardChartsView : ContentView
	{
		/// <summary>
		/// The blood glucose chart gets no series here. Heart rate reads its values from the same
		/// BloodPressures collection as the blood pressure chart.
		/// </summary>
		private void InitializeComponent() {
			SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.NavigationPage.PrefersLargeTitlesProperty, true);
			SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.LargeTitleDisplayProperty, Xamarin.Forms.PlatformConfiguration.iOSSpecific.LargeTitleDisplayMode.Always);
			SetValue(Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.UseSafeAreaProperty, true);

			BloodGlucoseChart = CreateChart("BloodGlucose");
			BloodGlucoseChartTypePicker = CreateChartTypePicker("BloodGlucoseChartTypes", BloodGlucoseChartTypeChanged);
			ShowDataMarkerSwitchBloodGlucose = CreateDataMarkerSwitch();

			BloodPressureChart = CreateChart("BloodPressure");
			BloodPressureChart.Series.Add(CreateColumnSeries("BloodPressures", "TestDate.LocalDateTime", "SbValue"));
			BloodPressureChart.Series.Add(CreateColumnSeries("BloodPressures", "TestDate.LocalDateTime", "DbValue"));
			BloodPressureChartTypePicker = CreateChartTypePicker("BloodPressureChartTypes", BloodPressureChartTypeChanged);
			ShowDataMarkerSwitchBloodPressure = CreateDataMarkerSwitch();

			HeartRateChart = CreateChart("HeartBeatsInMinutes");
			var heartRateSeries = CreateColumnSeries("BloodPressures", "TestDate.LocalDateTime", "HeartRate");
			heartRateSeries.Label = Translate("HeartBeatsInMinutes");
			heartRateSeries.DataMarker = new ChartDataMarker();
			HeartRateChart.Series.Add(heartRateSeries);
			HeartRateChartTypePicker = CreateChartTypePicker("HeartRateChartTypes", HeartRateChartTypeChanged);
			ShowDataMarkerSwitchHeartRate = CreateDataMarkerSwitch();

			WeightChart = CreateChart("Weight");
			var weightSeries = CreateColumnSeries("Weights", "MeasuermentDate.LocalDateTime", "Value");
			weightSeries.Label = Translate("Weight");
			weightSeries.DataMarker = new ChartDataMarker();
			WeightChart.Series.Add(weightSeries);
			WeightChartTypePicker = CreateChartTypePicker("WeightChartTypes", WeightChartTypeChanged);
			ShowDataMarkerSwitchWeight = CreateDataMarkerSwitch();

			var root = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
			root.Children.Add(CreateChartFrame(BloodGlucoseChart, BloodGlucoseChartTypePicker, ShowDataMarkerSwitchBloodGlucose));
			root.Children.Add(CreateChartFrame(BloodPressureChart, BloodPressureChartTypePicker, ShowDataMarkerSwitchBloodPressure));
			root.Children.Add(CreateChartFrame(HeartRateChart, HeartRateChartTypePicker, ShowDataMarkerSwitchHeartRate));
			root.Children.Add(CreateChartFrame(WeightChart, WeightChartTypePicker, ShowDataMarkerSwitchWeight));
			Content = root;
		}

		private static string Translate(string key) {
			// Calls the markup extension directly so code-built controls get the same localized
			// text as XAML would.
			return (string)new TranslateExtension { Text = key }.ProvideValue(null);
		}

		private static SfChart CreateChart(string titleKey) {
			// The "chartColorsResource" application resource must exist and be a list of colours,
			// or the cast fails for every chart.
			var chart = new SfChart {
				HeightRequest = 500d,
				ColorModel = new ChartColorModel {
					CustomBrushes = (IList<Color>)Application.Current.Resources["chartColorsResource"],
					Palette = ChartColorPalette.Custom
				},
				Title = new ChartTitle { Text = Translate(titleKey) },
				PrimaryAxis = new DateTimeAxis {
					Title = new ChartAxisTitle { Text = Translate("TestTime") },
					LabelStyle = new ChartAxisLabelStyle { LabelFormat = "yyyy/MM/dd" }
				},
				SecondaryAxis = new NumericalAxis(),
				Legend = new ChartLegend {
					OverflowMode = ChartLegendOverflowMode.Wrap,
					ToggleSeriesVisibility = true
				}
			};
			// The chart fills row 0 across both columns. The controls below it share row 1.
			Grid.SetColumnSpan(chart, 2);
			chart.ChartBehaviors.Add(new ChartZoomPanBehavior {
				EnableSelectionZooming = true,
				ZoomMode = ZoomMode.X
			});
			chart.ChartBehaviors.Add(new ChartTrackballBehavior {
				LabelDisplayMode = TrackballLabelDisplayMode.NearestPoint,
				ShowLabel = true,
				ShowLine = true
			});
			return chart;
		}

		private static ColumnSeries CreateColumnSeries(string itemsSourcePath, string xBindingPath, string yBindingPath) {
			var series = new ColumnSeries {
				DataMarkerPosition = DataMarkerPosition.Inner,
				EnableAnimation = true,
				XBindingPath = xBindingPath,
				YBindingPath = yBindingPath
			};
			// The binding has no source, so it resolves against the inherited BindingContext.
			series.SetBinding(ChartSeries.ItemsSourceProperty, new Binding(itemsSourcePath));
			return series;
		}

		private static Picker CreateChartTypePicker(string itemsSourcePath, EventHandler selectedIndexChanged) {
			var picker = new Picker {
				Title = Translate("ChartType"),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.Black,
				WidthRequest = 70d
			};
			picker.SetBinding(Picker.ItemsSourceProperty, new Binding(itemsSourcePath));
			picker.SelectedIndexChanged += selectedIndexChanged;
			return picker;
		}

		/// <summary>
		/// This is an instance method because all four switches share the Switch_OnToggled handler.
		/// Each picker gets its own handler.
		/// </summary>
		private Switch CreateDataMarkerSwitch() {
			var toggle = new Switch();
			toggle.Toggled += Switch_OnToggled;
			return toggle;
		}

		private static Label CreateRowLabel(string textKey) {
			return new Label {
				HorizontalOptions = LayoutOptions.Center,
				Text = Translate(textKey),
				VerticalOptions = LayoutOptions.Center
			};
		}

		private static StackLayout CreateRow(int column, string labelKey, View control) {
			var row = new StackLayout {
				Orientation = StackOrientation.Horizontal,
				Spacing = 10d
			};
			Grid.SetRow(row, 1);
			Grid.SetColumn(row, column);
			row.Children.Add(CreateRowLabel(labelKey));
			row.Children.Add(control);
			return row;
		}

		private static Frame CreateChartFrame(SfChart chart, Picker chartTypePicker, Switch dataMarkerSwitch) {
			var grid = new Grid {
				Padding = new Thickness(7d),
				BackgroundColor = Color.White
			};
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			grid.Children.Add(chart);
			grid.Children.Add(CreateRow(1, "ChartType", chartTypePicker));
			// The switch sits in the left column and the picker in the right, both under the
			// chart.
			grid.Children.Add(CreateRow(0, "ShowDataMarkers", dataMarkerSwitch));

			return new Frame {
				Padding = new Thickness(7d),
				BackgroundColor = Color.LightGray,
				CornerRadius = 0f,
				HasShadow = false,
				WidthRequest = 300d,
				Content = grid
			};
		}
	}
}
