/*
 * Two small helpers: reading the DisplayAttribute name of an enum value, and turning Persian
 * digits in a string into ASCII digits.
 */
using System;
using System.Linq;
using System.Reflection;

namespace JalviVo.Helpers
{
    public static class CommonExtentions
    {
        public static string GetDisplayName(this Enum enumValue)
        {
            var type = enumValue.GetType();
            var memInfo = type.GetMember(enumValue.ToString());
            // For a value with no named member, such as an undefined number, ToString gives digits
            // and First throws; a member without DisplayAttribute makes the next line throw.
            var enumDisplayAttribute = memInfo.First().GetCustomAttribute<System.ComponentModel.DataAnnotations.DisplayAttribute>();
            return enumDisplayAttribute.Name;
        }

        public static string ConvertPersianNumbersToEnglish(this string stringWithPersianNumbers)
        {
            string[] persian = { "۰", "۱", "۲", "۳", "۴", "۵", "۶", "۷", "۸", "۹" };

            string result = stringWithPersianNumbers;
            for (int i = 0; i < persian.Length; i++)
            {
                // Index i is the digit's value, so "۱۲" becomes "12".
                result = result.Replace(persian[i], i.ToString());
            }

            return result;
        }
    }
}
