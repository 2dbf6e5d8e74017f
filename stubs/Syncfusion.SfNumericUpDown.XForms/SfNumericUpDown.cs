// Stands in for Syncfusion's numeric up-down (Syncfusion.SfNumericUpDown.XForms): a view keeping its two-way bound Value.
using Xamarin.Forms;

namespace Syncfusion.SfNumericUpDown.XForms
{
    public class SfNumericUpDown : View
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(object), typeof(SfNumericUpDown), null, BindingMode.TwoWay);

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public bool AllowNull { get; set; }

        public string Watermark { get; set; }

        public Color WatermarkColor { get; set; } = Color.Default;
    }
}
