using System;
using System.Globalization;
using JalviVo.Helpers;
using Xamarin.Forms;

namespace JalviVo.Converters
{
    /// <summary>
    /// decimal? to Entry text and back; empty or unreadable text gives null. Persian digits and
    /// the Persian decimal separator are accepted.
    /// </summary>
    public class DecimalToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is decimal number ? number.ToString(CultureInfo.InvariantCulture) : string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = (value as string)?.Trim().ConvertPersianNumbersToEnglish().Replace('٫', '.');
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            // While "72." is being typed the source is left alone; otherwise the value would come
            // back as "72" and remove the point the user just typed.
            if (text.EndsWith(".", StringComparison.Ordinal))
            {
                return Binding.DoNothing;
            }

            return decimal.TryParse(text, NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var number)
                ? (decimal?)number
                : null;
        }
    }
}
