/*
 * Extends the stock time picker with a bindable SelectedTime that mirrors its Time. A new
 * SelectedTime is copied into Time by the property's change callback, and a new Time is copied
 * back into SelectedTime by the OnPropertyChanged override, so either side can be bound. The round
 * trip stops because setting a bindable property to the value it already holds raises no change.
 */
using System;
using Xamarin.Forms;

namespace JalviVo.Controls
{
    /// <summary>
    /// Time picker whose SelectedTime follows Time both ways. EnableLooping, PickerMode,
    /// PickerHeight, PickerWidth and SelectedItemTextColor are the settings of a wheel picker;
    /// they are stored for a platform renderer and do not change this picker.
    /// </summary>
    public class RalronexCustomTimePicker : TimePicker
    {
        /// <summary>
        /// TwoWay by default, so a picked time reaches the bound property without a Mode in XAML.
        /// For example, the user picks 08:30 and Time changes. OnPropertyChanged sets SelectedTime
        /// to 08:30, and this callback writes 08:30 back to Time, which is unchanged and raises
        /// nothing further.
        /// </summary>
        public static readonly BindableProperty SelectedTimeProperty =
            BindableProperty.Create(nameof(SelectedTime), typeof(TimeSpan), typeof(RalronexCustomTimePicker), default(TimeSpan),
                                    defaultBindingMode: BindingMode.TwoWay,
                                    propertyChanged: (bindable, oldValue, newValue) => ((RalronexCustomTimePicker)bindable).Time = (TimeSpan)newValue);

        public static readonly BindableProperty EnableLoopingProperty =
            BindableProperty.Create(nameof(EnableLooping), typeof(bool), typeof(RalronexCustomTimePicker), false);

        public static readonly BindableProperty PickerModeProperty =
            BindableProperty.Create(nameof(PickerMode), typeof(string), typeof(RalronexCustomTimePicker), "Default");

        public static readonly BindableProperty PickerHeightProperty =
            BindableProperty.Create(nameof(PickerHeight), typeof(double), typeof(RalronexCustomTimePicker), -1d);

        public static readonly BindableProperty PickerWidthProperty =
            BindableProperty.Create(nameof(PickerWidth), typeof(double), typeof(RalronexCustomTimePicker), -1d);

        public static readonly BindableProperty SelectedItemTextColorProperty =
            BindableProperty.Create(nameof(SelectedItemTextColor), typeof(Color), typeof(RalronexCustomTimePicker), Color.Default);

        public TimeSpan SelectedTime
        {
            get { return (TimeSpan)GetValue(SelectedTimeProperty); }
            set { SetValue(SelectedTimeProperty, value); }
        }

        public bool EnableLooping
        {
            get { return (bool)GetValue(EnableLoopingProperty); }
            set { SetValue(EnableLoopingProperty, value); }
        }

        public string PickerMode
        {
            get { return (string)GetValue(PickerModeProperty); }
            set { SetValue(PickerModeProperty, value); }
        }

        public double PickerHeight
        {
            get { return (double)GetValue(PickerHeightProperty); }
            set { SetValue(PickerHeightProperty, value); }
        }

        public double PickerWidth
        {
            get { return (double)GetValue(PickerWidthProperty); }
            set { SetValue(PickerWidthProperty, value); }
        }

        public Color SelectedItemTextColor
        {
            get { return (Color)GetValue(SelectedItemTextColorProperty); }
            set { SetValue(SelectedItemTextColorProperty, value); }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // The base call runs first, so Time already holds the new value when it is copied.
            // Changes to any other property are ignored here.
            if (propertyName == TimeProperty.PropertyName)
            {
                SelectedTime = Time;
            }
        }
    }
}
