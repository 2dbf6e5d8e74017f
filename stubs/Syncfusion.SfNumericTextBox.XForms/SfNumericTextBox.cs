// Stands in for Syncfusion's numeric entry (Syncfusion.SfNumericTextBox.XForms): a view keeping its two-way bound Value and input settings.
using Xamarin.Forms;

namespace Syncfusion.SfNumericTextBox.XForms
{
    /// <summary>
    /// Numeric entry view whose Value alone is bindable and two-way by default; the other settings
    /// are plain properties.
    /// </summary>
    public enum Parsers
    {
        Double,
        Decimal
    }

    public enum ValueChangeMode
    {
        OnLostFocus,
        OnKeyFocus
    }

    public class SfNumericTextBox : View
    {
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(nameof(Value), typeof(object), typeof(SfNumericTextBox), null, BindingMode.TwoWay);

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public bool AllowNull { get; set; }

        public int MaximumNumberDecimalDigits { get; set; } = 2;

        public Parsers ParserMode { get; set; }

        public TextAlignment TextAlignment { get; set; }

        public ValueChangeMode ValueChangeMode { get; set; }

        public string Watermark { get; set; }
    }
}
