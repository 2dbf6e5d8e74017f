using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace JalviVo.Converters
{
    /// <summary>
    /// ImageSource of a base64-encoded image string; null, empty or invalid base64 gives null.
    /// </summary>
    public class Base64ToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string base64) || string.IsNullOrWhiteSpace(base64))
            {
                return null;
            }

            byte[] bytes;
            try
            {
                bytes = System.Convert.FromBase64String(base64);
            }
            catch (FormatException)
            {
                return null;
            }

            // A new stream on each call, because an image source may be loaded more than once.
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
