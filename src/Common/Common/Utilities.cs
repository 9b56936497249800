/*
 * Helpers that read and write typed ViewState entries and format a time as a compact UTC stamp.
 * The setter stores only non-null values that differ from the given default, and the getter falls
 * back to a default when the key is missing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web.UI;

namespace CysaRix.CalendarPro.Common {
    public static class Utilities {
        /// <summary>
        /// Retrieves properly typed value from the specified ViewState StateBag
        /// </summary>
        public static T GetViewStateValue<T>(StateBag viewstate, string key, T valueDefault) {
            object val = viewstate[key];
            // The cast unboxes to exactly T, so a stored value of another type makes it throw
            // InvalidCastException.
            return val == null ? valueDefault : (T)val;
        }

        /// <summary>
        /// Sets specified typed value into the viewstate bag
        /// </summary>
        public static void SetViewStateValue<T>(StateBag viewstate, string key, T value, T valueDefault) {
            // A null value or one equal to the default removes the key. For example,
            // SetViewStateValue(bag, "k", 0, 0) drops "k", and a later GetViewStateValue(bag, "k",
            // 0) returns the caller's 0.
            bool valueIsDefault = value != null && value.Equals(valueDefault);
            if (value != null && !valueIsDefault) {
                viewstate[key] = value;
            } else {
                viewstate.Remove(key);
            }
        }

        public static string ISO8601BasicDate(DateTime dt) {
            // Backslash-escaped T and Z are literal characters; converting to UTC first is what
            // makes the Z suffix true.
            string dateFormatString = @"yyyyMMdd\THHmmss\Z";
            return dt.ToUniversalTime().ToString(dateFormatString, DateTimeFormatInfo.InvariantInfo);
        }
    }
}
