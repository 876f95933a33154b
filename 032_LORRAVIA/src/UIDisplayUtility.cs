using System;
using System.Globalization;

namespace LORRAVIA
{
    /// <summary>
    /// How import windows show values in their lists and boxes.
    /// </summary>
    public static class UIDisplayUtility
    {
        /// <summary>
        /// A date of a day list whose year is picked separately: month and day ("Mar 05"), with
        /// the time of day when it is not midnight ("Mar 05 14:30:00").
        /// </summary>
        public static string GetDateString(DateTime date)
        {
            return date.TimeOfDay == TimeSpan.Zero
                ? date.ToString("MMM dd", CultureInfo.CurrentCulture)
                : date.ToString("MMM dd HH:mm:ss", CultureInfo.CurrentCulture);
        }
    }
}
