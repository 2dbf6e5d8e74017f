// Stands in for Syncfusion's chart series, data markers and label styles (Syncfusion.SfChart.XForms): holders of bound items and settings; no marker is drawn.
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public abstract class ChartSeries : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(ChartSeries));

        private ChartDataMarker _dataMarker;

        /// <summary>
        /// This stub never raises this event, because it creates no data marker labels.
        /// Syncfusion's series raises it for each label it creates.
        /// </summary>
        public event EventHandler<ChartDataMarkerLabelCreatedEventArgs> DataMarkerLabelCreated;

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public string XBindingPath { get; set; }

        public string YBindingPath { get; set; }

        public string Label { get; set; }

        public bool EnableAnimation { get; set; }

        public bool EnableTooltip { get; set; }

        public Color Color { get; set; } = Color.Default;

        public ChartDataMarker DataMarker
        {
            get => _dataMarker;
            set => _dataMarker = ChartContext.Pass(this, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ChartContext.Pass(this, _dataMarker);
        }
    }

    public class ColumnSeries : ChartSeries
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(ColumnSeries), default(CornerRadius));

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public DataMarkerPosition DataMarkerPosition { get; set; }

        public bool IsTransposed { get; set; }

        public double Width { get; set; } = 0.8;

        public Color StrokeColor { get; set; } = Color.Default;
    }

    public class StackingColumnSeries : ChartSeries
    {
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(CornerRadius), typeof(StackingColumnSeries), default(CornerRadius));

        public CornerRadius CornerRadius
        {
            get => (CornerRadius)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public double Width { get; set; } = 0.8;
    }

    public class StackingColumn100Series : StackingColumnSeries
    {
    }

    public class LineSeries : ChartSeries
    {
    }

    public class SplineAreaSeries : ChartSeries
    {
    }

    public class PieSeries : ChartSeries
    {
        public bool EnableSmartLabels { get; set; }

        public ConnectorLineType ConnectorLineType { get; set; }

        public CircularSeriesDataMarkerPosition DataMarkerPosition { get; set; }
    }

    public class ChartDataMarker : BindableObject
    {
        private DataMarkerLabelStyle _labelStyle;

        public DataMarkerLabelStyle LabelStyle
        {
            get => _labelStyle;
            set => _labelStyle = ChartContext.Pass(this, value);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ChartContext.Pass(this, _labelStyle);
        }
    }

    public class ChartDataMarkerLabel : BindableObject
    {
        public Color BackgroundColor { get; set; } = Color.Default;

        public DataMarkerLabelStyle LabelStyle { get; set; }
    }

    public class ChartDataMarkerLabelCreatedEventArgs : EventArgs
    {
        internal ChartDataMarkerLabelCreatedEventArgs(ChartDataMarkerLabel dataMarkerLabel)
        {
            DataMarkerLabel = dataMarkerLabel;
        }

        public ChartDataMarkerLabel DataMarkerLabel { get; }
    }

    public class ChartLabelStyle : BindableObject
    {
        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(ChartLabelStyle), 12d);

        [TypeConverter(typeof(ChartFontSizeConverter))]
        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public string FontFamily { get; set; }

        public Color TextColor { get; set; } = Color.Default;

        public Color BackgroundColor { get; set; } = Color.Default;

        public Thickness Margin { get; set; }
    }

    public class DataMarkerLabelStyle : ChartLabelStyle
    {
    }

    public class ChartAxisLabelStyle : ChartLabelStyle
    {
        public string LabelFormat { get; set; }
    }

    // Turns a named size ("Micro", "Small", "Medium", "Large", "Default") or a number into a font size,
    // with the same sizes the Android stand-in reports.
    public class ChartFontSizeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            switch (value?.Trim())
            {
                case "Micro":
                    return 10d;
                case "Small":
                    return 14d;
                case "Medium":
                    return 17d;
                case "Large":
                    return 22d;
                case "Default":
                    return 14d;
            }
            if (double.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out var size))
            {
                return size;
            }
            throw new InvalidOperationException($"Cannot convert \"{value}\" into a chart font size.");
        }
    }
}
