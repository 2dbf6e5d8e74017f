using System;
using System.Globalization;
using JalviVo.Helpers;
using Xamarin.Forms;

namespace JalviVo.Converters
{
    /// <summary>
    /// int? to text and back; empty or unreadable text gives null. Persian digits are accepted.
    /// </summary>
    public class IntNullableToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int number ? number.ToString(CultureInfo.InvariantCulture) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = (value as string)?.Trim().ConvertPersianNumbersToEnglish();
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) ? (int?)number : null;
        }
    }
}
