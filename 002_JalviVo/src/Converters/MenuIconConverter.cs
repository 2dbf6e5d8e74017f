using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalviVo.Converters
{
    /// <summary>
    /// Icon glyph of a menu group title such as "\uF015 صفحه اصلی": the text before the first
    /// space.
    /// </summary>
    public class MenuIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var title = value as string;
            if (title == null)
            {
                return null;
            }

            var space = title.IndexOf(' ');
            return space < 0 ? string.Empty : title.Substring(0, space);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
