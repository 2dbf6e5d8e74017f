// Stands in for Syncfusion's radio group and button (Syncfusion.Buttons.XForms): checking one button of a group unchecks the others.
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    /// <summary>
    /// Buttons are unchecked together only when the radio buttons are direct children of the group.
    /// </summary>
    public class SfRadioGroup : StackLayout
    {
    }

    public class SfRadioButton : View
    {
        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(SfRadioButton), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfRadioButton)b).OnIsCheckedChanged((bool)n));

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SfRadioButton));

        public bool IsChecked
        {
            get => (bool)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        private void OnIsCheckedChanged(bool isChecked)
        {
            if (isChecked && Parent is SfRadioGroup group)
            {
                foreach (var other in group.Children.OfType<SfRadioButton>().Where(b => b != this))
                {
                    other.IsChecked = false;
                }
            }
        }
    }
}
