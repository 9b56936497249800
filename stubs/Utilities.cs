// Stand-in for Microsoft.SharePoint.Utilities: date parsing and ISO 8601 dates. See README.
using System;
using System.Globalization;

namespace Microsoft.SharePoint.Utilities
{
    public enum SPDateFormat
    {
        DateOnly,
        DateTime
    }

    public static class SPUtility
    {
        public static DateTime ParseDate(SPWeb web, string date, SPDateFormat format, bool bCalendarDate)
        {
            return DateTime.Parse(date, CultureInfo.InvariantCulture);
        }

        /// <summary>yyyy-MM-ddTHH:mm:ssZ or the basic yyyyMMddTHHmmssZ, its clock kept as UTC.</summary>
        public static DateTime CreateDateTimeFromISO8601DateTimeString(string date)
        {
            return DateTime.ParseExact(date, new[] { @"yyyy-MM-dd\THH:mm:ss\Z", @"yyyyMMdd\THHmmss\Z" },
                CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }

        public static string CreateISO8601DateTimeFromSystemDateTime(DateTime date)
        {
            return date.ToString(@"yyyy-MM-dd\THH:mm:ss\Z", CultureInfo.InvariantCulture);
        }
    }
}
