using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalviVo.Converters
{
    /// <summary>
    /// True when a blood glucose Value is a real reading, so the row's state icon shows; false for
    /// the -1 of an empty placeholder row.
    /// </summary>
    public class BloodGlucoseValueToIsVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is double number && number > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
