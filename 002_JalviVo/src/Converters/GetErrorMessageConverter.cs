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
            return MessagesFor(value, parameter);
        }

        /// <summary>
        /// The messages the errors (ValidationBase.Errors) hold for the property, one a line, or
        /// null when there are none.
        /// </summary>
        internal static string MessagesFor(object errors, object propertyName)
        {
            if (errors is Dictionary<string, List<string>> errorsByProperty && propertyName is string name &&
                errorsByProperty.TryGetValue(name, out var messages) && messages.Count > 0)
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
