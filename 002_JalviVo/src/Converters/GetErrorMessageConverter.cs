using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace JalviVo.Converters
{
    /// <summary>
    /// Gives the messages that ValidationBase.Errors holds for the property named by the
    /// parameter, one a line, or null when it has none.
    /// </summary>
    public class GetErrorMessageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Dictionary<string, List<string>> errors && parameter is string propertyName &&
                errors.TryGetValue(propertyName, out var messages) && messages.Count > 0)
            {
                return string.Join(Environment.NewLine, messages);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
