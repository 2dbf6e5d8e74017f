using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalviVo.Converters
{
    /// <summary>
    /// Local time of day (HH:mm) of a DateTimeOffset or DateTime; the default value that empty
    /// placeholder rows carry gives an empty string.
    /// </summary>
    public class DateTimeToTimeStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case DateTimeOffset dateTimeOffset when dateTimeOffset != default(DateTimeOffset):
                    return dateTimeOffset.LocalDateTime.ToString("HH:mm", CultureInfo.InvariantCulture);
                case DateTime dateTime when dateTime != default(DateTime):
                    return dateTime.ToString("HH:mm", CultureInfo.InvariantCulture);
                default:
                    return string.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
