using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalviVo.Converters
{
    /// <summary>
    /// Gives an int? view model value to a numeric box as decimal? and takes the box's number back
    /// as int?, rounded; null stays null both ways.
    /// </summary>
    public class IntNullableToDecimalConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int number ? (decimal?)number : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string text)
            {
                return decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var parsed)
                    ? (int?)Math.Round(parsed, MidpointRounding.AwayFromZero)
                    : null;
            }

            return value is IConvertible number
                ? (int?)Math.Round(System.Convert.ToDecimal(number, CultureInfo.InvariantCulture), MidpointRounding.AwayFromZero)
                : null;
        }
    }
}
