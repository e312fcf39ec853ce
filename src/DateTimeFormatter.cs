/*
 * Builds .NET date and time format strings from the current thread's culture, so dates can be
 * formatted or parsed the way the user's regional settings show them; each method reads
 * CultureInfo.CurrentCulture again on every call.
 */
using System.Globalization;

namespace Utilities
{
    public static class DateTimeFormatter
    {
        public static string GetShortDateTimeFormatFromCurrentWindowsUser() {
            CultureInfo cultureInfo = CultureInfo.CurrentCulture;
            string shortDatePattern = cultureInfo.DateTimeFormat.ShortDatePattern;
            string shortTimePattern = cultureInfo.DateTimeFormat.ShortTimePattern;
            // Joins the two patterns with one space, e.g. en-US gives "M/d/yyyy h:mm tt".
            return shortDatePattern + " " + shortTimePattern;
        }

        public static string GetShortDateFormatFromCurrentWindowsUser() {
            CultureInfo cultureInfo = CultureInfo.CurrentCulture;
            string shortDatePattern = cultureInfo.DateTimeFormat.ShortDatePattern;
            return shortDatePattern;
        }

        public static string GetShortDateLongTimeFormatFromCurrentWindowsUser() {
            CultureInfo cultureInfo = CultureInfo.CurrentCulture;
            string shortDatePattern = cultureInfo.DateTimeFormat.ShortDatePattern;
            // LongTimePattern adds seconds, so en-US gives "M/d/yyyy h:mm:ss tt".
            string longTimePattern = cultureInfo.DateTimeFormat.LongTimePattern;
            return shortDatePattern + " " + longTimePattern;
        }

    }
}
