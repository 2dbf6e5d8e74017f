/*
 * Exercises the PersianCalendar binding through its public members: Gregorian-to-Persian
 * conversion with month and weekday names, leap years, adding days, months and years across month
 * and year ends, parsing with different delimiters, and the release of JNI local references. Each
 * test builds its own calendar instances. The last test reads FakeJvm's local reference counter
 * before and after, so it depends on the fake JVM counting every string that crosses into Java.
 */
namespace JalviVo.Tests
{
    using System;
    using Com.Evmedor.Persianmaterialdatetimepicker.Utils;
    using Java.Interop;
    using Xunit;

    /// <summary>The binding's PersianCalendar through its public calls, the Java side run by the fake JVM.</summary>
    public class PersianCalendarTests
    {
        /// <summary>
        /// The third row depends on 1403 being a leap year, checked below: 2025-03-20 falls on its
        /// 30th of Esfand, the year's last day.
        /// </summary>
        [Theory]
        [InlineData(2024, 3, 20, 1403, 1, 1, "فروردین", "چهارشنبه")]
        [InlineData(1979, 2, 11, 1357, 11, 22, "بهمن", "یکشنبه")]
        [InlineData(2025, 3, 20, 1403, 12, 30, "اسفند", "پنجشنبه")]
        public void GregorianDateGivesPersianDateAndNames(int year, int month, int day, int persianYear, int persianMonth, int persianDay, string monthName, string weekDay)
        {
            // Noon UTC is the same day in every time zone the device may have.
            var calendar = new PersianCalendar(new DateTimeOffset(year, month, day, 12, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds());

            // Comparing tuples checks year, month and day in one assertion, and a failure shows
            // all three values.
            Assert.Equal((persianYear, persianMonth, persianDay), (calendar.PersianYear, calendar.PersianMonth, calendar.PersianDay));
            Assert.Equal((monthName, weekDay), (calendar.PersianMonthName, calendar.PersianWeekDayName));
            // The long date is the weekday, the unpadded day, the month name and the year,
            // separated by spaces.
            Assert.Equal($"{weekDay} {persianDay} {monthName} {persianYear}", calendar.PersianLongDate);
            // The short date pads month and day to two digits, so 1403, 1, 1 gives "1403/01/01".
            // With no Delimiter set, "/" is expected.
            Assert.Equal($"{persianYear}/{persianMonth:00}/{persianDay:00}", calendar.PersianShortDate);
        }

        [Theory]
        [InlineData(1399, true)]
        [InlineData(1400, false)]
        [InlineData(1403, true)]
        [InlineData(1404, false)]
        public void LeapYears(int year, bool leap)
        {
            // Setting the first day of the year makes IsPersianLeapYear refer to that year.
            var calendar = new PersianCalendar();
            calendar.SetPersianDate(year, 1, 1);

            Assert.Equal(leap, calendar.IsPersianLeapYear);
        }

        /// <summary>
        /// Rows trace month and year ends. 6/31 plus one day becomes 7/01. 1403/12/25 plus 40 days
        /// takes 5 days to 12/30, 1 day to 1404/01/01 and 31 more to 02/01, then 3 more to 02/04.
        /// Adding a month to 6/31 clamps to 7/30. Adding a year to 1403/12/30 clamps to 1404/12/29.
        /// </summary>
        [Theory]
        [InlineData(1403, 6, 31, PersianCalendar.DayOfMonth, 1, "1403/07/01")]
        [InlineData(1403, 12, 30, PersianCalendar.DayOfMonth, 1, "1404/01/01")]
        [InlineData(1402, 12, 29, PersianCalendar.DayOfMonth, 1, "1403/01/01")]
        [InlineData(1404, 1, 1, PersianCalendar.DayOfMonth, -1, "1403/12/30")]
        [InlineData(1403, 12, 25, PersianCalendar.DayOfMonth, 40, "1404/02/04")]
        [InlineData(1403, 6, 31, PersianCalendar.Month, 1, "1403/07/30")]
        [InlineData(1403, 12, 30, PersianCalendar.Year, 1, "1404/12/29")]
        public void AddPersianDateCrossesMonthAndYearEnds(int year, int month, int day, int field, int amount, string expected)
        {
            var calendar = new PersianCalendar();
            calendar.SetPersianDate(year, month, day);

            calendar.AddPersianDate(field, amount);

            Assert.Equal(expected, calendar.PersianShortDate);
        }

        /// <summary>
        /// The unpadded input "1402-1-9" is accepted, but the short date comes back padded as
        /// "1402-01-09".
        /// </summary>
        [Theory]
        [InlineData("/", "1357/11/22", 1357, 11, 22, "1357/11/22")]
        [InlineData("-", "1402-1-9", 1402, 1, 9, "1402-01-09")]
        [InlineData(".", "1403.12.30", 1403, 12, 30, "1403.12.30")]
        public void ParseAndSetPersianDateRoundTrip(string delimiter, string text, int year, int month, int day, string shortDate)
        {
            // Both calendars use the same delimiter, so parsing text and setting the numbers
            // directly must give identical dates and strings.
            var parsed = new PersianCalendar { Delimiter = delimiter };
            var set = new PersianCalendar { Delimiter = delimiter };

            parsed.Parse(text);
            set.SetPersianDate(year, month, day);

            Assert.Equal(delimiter, parsed.Delimiter);
            Assert.Equal((year, month, day), (parsed.PersianYear, parsed.PersianMonth, parsed.PersianDay));
            Assert.Equal(shortDate, parsed.PersianShortDate);
            Assert.Equal(parsed.PersianLongDate, set.PersianLongDate);
            // Feeding the set calendar's own short date back into Parse must reproduce its
            // PersianShortDateTime.
            parsed.Parse(set.PersianShortDate);
            Assert.Equal(set.PersianShortDateTime, parsed.PersianShortDateTime);
        }

        [Fact]
        public void StringCallsLeaveNoLocalReferences()
        {
            // Each string read from or passed to Java goes through a JNI local reference, and the
            // count must return to this value.
            var before = FakeJvm.LocalReferenceCount;
            var calendar = new PersianCalendar(0) { Delimiter = "-" };

            calendar.Parse("1400-01-01");
            var texts = calendar.Delimiter + calendar.PersianShortDateTime + calendar.PersianLongDateAndTime + calendar.PersianMonthName;
            Assert.NotEmpty(texts);
            // A "/" date does not match the "-" delimiter. The FormatException path must also
            // release its references.
            Assert.Throws<FormatException>(() => calendar.Parse("1400/01/01"));

            Assert.Equal(before, FakeJvm.LocalReferenceCount);
        }
    }
}
