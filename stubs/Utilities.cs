// Stand-in for Microsoft.SharePoint.Utilities: date parsing, ISO 8601 dates and the form digest
// check. See README.
using System;
using System.Globalization;
using System.Web;
using Microsoft.SharePoint.WebControls;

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
            // The web, format and bCalendarDate are ignored here, and the date is parsed as
            // invariant. SharePoint uses the web's regional settings.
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

        /// <summary>True when the request posts the digest that a FormDigest control wrote.</summary>
        public static bool ValidateFormDigest()
        {
            return HttpContext.Current.Request.Form[FormDigest.FieldName] == FormDigest.Digest;
        }
    }
}
