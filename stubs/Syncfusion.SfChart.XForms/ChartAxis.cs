// Stands in for Syncfusion's chart axes and strip lines (Syncfusion.SfChart.XForms): holders of what the app sets and binds.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public abstract class ChartAxis : BindableObject
    {
        private ChartAxisTitle _title;
        private ChartAxisLabelStyle _labelStyle;

        public ChartAxisTitle Title
        {
            get => _title;
            set => _title = ChartContext.Pass(this, value);
        }

        public ChartAxisLabelStyle LabelStyle
        {
            get => _labelStyle;
            set => _labelStyle = ChartContext.Pass(this, value);
        }

        /// <summary>
        /// In the library these axis settings are bindable properties; here they are plain ones, so
        /// XAML can set them to values but not bind them.
        /// </summary>
        public bool ShowMajorGridLines { get; set; } = true;

        public double LabelRotationAngle { get; set; }

        public bool IsVisible { get; set; } = true;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ChartContext.Pass(this, _title);
            ChartContext.Pass(this, _labelStyle);
        }
    }

    public class CategoryAxis : ChartAxis
    {
    }

    public class DateTimeAxis : ChartAxis
    {
    }

    public class NumericalAxis : ChartAxis
    {
        public static readonly BindableProperty MaximumProperty =
            BindableProperty.Create(nameof(Maximum), typeof(double?), typeof(NumericalAxis));

        public NumericalAxis()
        {
            StripLines.CollectionChanged += OnStripLinesChanged;
        }

        public double? Maximum
        {
            get => (double?)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public NumericalPadding RangePadding { get; set; }

        public bool ShowMinorGridLines { get; set; } = true;

        public ObservableCollection<NumericalStripLine> StripLines { get; } = new ObservableCollection<NumericalStripLine>();

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            ChartContext.PassAll(this, StripLines);
        }

        private void OnStripLinesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ChartContext.PassAll(this, e.NewItems?.Cast<NumericalStripLine>());
        }
    }

    public class ChartAxisTitle : BindableObject
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(ChartAxisTitle));

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }
    }

    public abstract class ChartStripLine : BindableObject
    {
        public static readonly BindableProperty WidthProperty =
            BindableProperty.Create(nameof(Width), typeof(double), typeof(ChartStripLine), 0d);

        public double Width
        {
            get => (double)GetValue(WidthProperty);
            set => SetValue(WidthProperty, value);
        }

        public Color FillColor { get; set; } = Color.Default;
    }

    public class NumericalStripLine : ChartStripLine
    {
        public static readonly BindableProperty StartProperty =
            BindableProperty.Create(nameof(Start), typeof(double), typeof(NumericalStripLine), 0d);

        public double Start
        {
            get => (double)GetValue(StartProperty);
            set => SetValue(StartProperty, value);
        }
    }
}
