// The Persian date picker binding's PersianCalendar, called as an app would call it (the fake JVM runs the Java side).
using System;
using System.Text;
using Com.Evmedor.Persianmaterialdatetimepicker.Utils;

// Sends UTF-8 to the console so the Persian text in the results is printed intact.
Console.OutputEncoding = Encoding.UTF8;

var today = new PersianCalendar();
Console.WriteLine($"Now:              {today.PersianLongDateAndTime} ({today.PersianShortDateTime})");

// This constructor takes milliseconds since the Unix epoch; noon UTC keeps the same calendar day
// in time zones near UTC.
var nowruz = new PersianCalendar(new DateTimeOffset(2024, 3, 20, 12, 0, 0, TimeSpan.Zero).ToUnixTimeMilliseconds());
Console.WriteLine($"2024-03-20:       {nowruz.PersianLongDate} = year {nowruz.PersianYear}, month {nowruz.PersianMonth} ({nowruz.PersianMonthName}), day {nowruz.PersianDay}");

var calendar = new PersianCalendar();
// Takes year, month and day in Persian-calendar numbering, and IsPersianLeapYear then reports on
// that year.
calendar.SetPersianDate(1403, 12, 25);
Console.WriteLine($"Set 1403/12/25:   {calendar.PersianLongDate} ({calendar.PersianShortDate}), leap year: {calendar.IsPersianLeapYear}");
calendar.AddPersianDate(PersianCalendar.DayOfMonth, 10);
Console.WriteLine($"+10 days:         {calendar.PersianLongDate} ({calendar.PersianShortDate})");

// Set before Parse so the delimiter matches the '-' between the parts of the input.
calendar.Delimiter = "-";
calendar.Parse("1357-11-22");
Console.WriteLine($"Parse 1357-11-22: {calendar.PersianLongDate} ({calendar.PersianShortDate})");
