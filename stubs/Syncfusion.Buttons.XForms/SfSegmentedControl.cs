// Stands in for Syncfusion's segmented control (Syncfusion.Buttons.XForms): a view keeping its segments and two-way bound SelectedIndex.
using System.Collections;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public enum SegmentDisplayMode
    {
        Text
    }

    public class SfSegmentedControl : View
    {
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfSegmentedControl), -1, BindingMode.TwoWay);

        /// <summary>
        /// Only code or a binding sets this here: nothing draws segments or takes taps, unlike the
        /// library's control, which sets it on a tap.
        /// </summary>
        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public IEnumerable ItemsSource { get; set; }

        public SegmentDisplayMode DisplayMode { get; set; }

        public int VisibleSegmentsCount { get; set; }

        public double SegmentHeight { get; set; }

        public double FontSize { get; set; }

        public Color FontColor { get; set; } = Color.Default;

        public Color Color { get; set; } = Color.Default;

        public Color BorderColor { get; set; } = Color.Default;

        public Color SegmentBackgroundColor { get; set; } = Color.Default;

        public Color SelectionTextColor { get; set; } = Color.Default;

        public SelectionIndicatorSettings SelectionIndicatorSettings { get; set; }
    }

    public class SelectionIndicatorSettings
    {
        public double CornerRadius { get; set; }

        public Color Color { get; set; } = Color.Default;
    }
}
