// Stands in for the value conversion Prism's parameters and commands do (Prism.Core), which no registry serves.
using System;
using System.ComponentModel;
using System.Globalization;

namespace Prism.Common
{
    internal static class Converter
    {
        /// <summary>Gives the value as the type: as is, or parsed from a string, or changed between convertible types.</summary>
        public static bool TryConvert(object value, Type type, out object result)
        {
            result = null;
            if (value == null)
            {
                if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
                {
                    result = Activator.CreateInstance(type);
                }
                return true;
            }
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value))
            {
                result = value;
                return true;
            }
            try
            {
                if (value is string text)
                {
                    if (target.IsEnum)
                    {
                        result = Enum.Parse(target, text, true);
                        return true;
                    }
                    var fromString = TypeDescriptor.GetConverter(target);
                    if (fromString.CanConvertFrom(typeof(string)))
                    {
                        result = fromString.ConvertFromInvariantString(text);
                        return true;
                    }
                }
                if (target == typeof(string))
                {
                    result = Convert.ToString(value, CultureInfo.InvariantCulture);
                    return true;
                }
                if (target.IsEnum && value is IConvertible)
                {
                    result = Enum.ToObject(target, Convert.ChangeType(value, Enum.GetUnderlyingType(target), CultureInfo.InvariantCulture));
                    return true;
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                {
                    result = Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                    return true;
                }
                var converter = TypeDescriptor.GetConverter(target);
                if (converter.CanConvertFrom(value.GetType()))
                {
                    result = converter.ConvertFrom(null, CultureInfo.InvariantCulture, value);
                    return true;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is ArgumentException
                || ex is OverflowException || ex is NotSupportedException)
            {
            }
            result = null;
            return false;
        }
    }
}
