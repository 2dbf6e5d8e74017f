using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Reflection;
using JalviVo.Helpers;
using Xamarin.Forms;

namespace JalviVo.Converters
{
    /// <summary>
    /// Display name of an enum member (its DisplayAttribute Name), or the member name when it has
    /// no DisplayAttribute.
    /// </summary>
    public class EnumToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Enum member))
            {
                return value?.ToString();
            }

            // GetDisplayName throws for a member without the attribute, e.g. an undefined value.
            var field = member.GetType().GetField(member.ToString());
            return field?.GetCustomAttribute<DisplayAttribute>() != null ? member.GetDisplayName() : member.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
