using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace JalviVo.Converters
{
    /// <summary>
    /// True when the bound list has at least one item; false for null or empty.
    /// </summary>
    public class ListCountToIsVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return HasItems(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        internal static bool HasItems(object value)
        {
            if (value is ICollection collection)
            {
                return collection.Count > 0;
            }

            return value is IEnumerable items && items.GetEnumerator().MoveNext();
        }
    }
}
