/*
 * Joins a sequence of strings into one, each on its own line.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace JalviVo.Helpers
{
    public static class ListExtensions
    {
        public static string ConcatAllInOne(this IEnumerable<string> stringsList)
        {
            if (stringsList == null)
            {
                throw new ArgumentNullException("StringsList cannot be null");
            }

            StringBuilder stringBuilder = new StringBuilder();

            foreach (var str in stringsList)
            {
                // AppendLine puts a line break after every item, the last included, so two items
                // give "a\nb\n" (with the platform newline); a null item adds only the break.
                stringBuilder.AppendLine(str);
            }

            return stringBuilder.ToString();
        }
    }
}
