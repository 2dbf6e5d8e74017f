using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;

namespace JalviVo.Converters
{
    /// <summary>
    /// True when ValidationBase.Errors holds a message for the property named by the parameter.
    /// </summary>
    public class CheckPropertyHasErrorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Dictionary<string, List<string>> errors && parameter is string propertyName &&
                   errors.TryGetValue(propertyName, out var messages) && messages.Count > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
