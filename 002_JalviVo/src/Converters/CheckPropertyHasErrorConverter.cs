using System;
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
            return GetErrorMessageConverter.MessagesFor(value, parameter) != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
