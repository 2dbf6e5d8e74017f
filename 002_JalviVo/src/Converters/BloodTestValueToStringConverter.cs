using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalviVo.Converters
{
    /// <summary>
    /// Text of a blood glucose reading's Value; the -1 of an empty placeholder row shows as "-".
    /// </summary>
    public class BloodTestValueToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is double number))
            {
                return null;
            }

            return number < 0 ? "-" : number.ToString("0.##", CultureInfo.InvariantCulture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
