using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalviVo.Converters
{
    /// <summary>
    /// Title text of a menu group title such as "\uF015 صفحه اصلی": what follows the icon glyph,
    /// trimmed.
    /// </summary>
    public class MenuTitleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var title = value as string;
            if (title == null)
            {
                return null;
            }

            var space = title.IndexOf(' ');
            return space < 0 ? title.Trim() : title.Substring(space + 1).Trim();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
