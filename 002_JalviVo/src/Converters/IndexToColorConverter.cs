using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace JalviVo.Converters
{
    /// <summary>
    /// Row background that alternates by the item's index in the ItemsSource of the list view
    /// given as the parameter: white for even rows, the light page grey for odd ones.
    /// </summary>
    public class IndexToColorConverter : IValueConverter
    {
        private static readonly Color EvenColor = Color.White;

        // The value of pageBackgroundLightColorResource in App.xaml.
        private static readonly Color OddColor = Color.FromHex("#F5F5F5");

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Read by reflection, so any list view with an ItemsSource property works (SfListView,
            // ListView, CollectionView).
            var items = parameter?.GetType().GetProperty("ItemsSource")?.GetValue(parameter) as IEnumerable;
            return IndexOf(items, value) % 2 == 1 ? OddColor : EvenColor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static int IndexOf(IEnumerable items, object item)
        {
            if (items is IList list)
            {
                return list.IndexOf(item);
            }

            var index = 0;
            foreach (var current in items ?? new object[0])
            {
                if (Equals(current, item))
                {
                    return index;
                }

                index++;
            }

            return -1;
        }
    }
}
