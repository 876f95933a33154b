/*
 * Converts between TreAltamira date column names (a D followed by eight yyyyMMdd digits) and
 * DateTime values, and tests whether a name has that form.
 */
using System.Text.RegularExpressions;
using System;
using System.Globalization;

namespace LORRAVIA.IO.Shapefiles.TreAltamira
{
    class Utility
    {
        /// <summary>
        /// The pattern is not anchored, so any name that contains D and eight digits anywhere
        /// matches.
        /// </summary>
        private static readonly Regex TreAltamiraDateRex = new Regex(@"D\d{8}", RegexOptions.Compiled | RegexOptions.Singleline);

        public static bool IsTreAltamiraDateFormat(string column_name)
        {
            return TreAltamiraDateRex.Match(column_name).Success;
        }

        public static DateTime ConvertTreAltamiraDateStringToDateTime(string date)
        {
            // Drops the first character and requires the rest to be exactly yyyyMMdd; any extra
            // text makes ParseExact throw a FormatException.
            return DateTime.ParseExact(date.Substring(1), "yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public static string ConvertDatetimeToTreAltamiraDate(DateTime date)
        {
            // Month 3 and day 7 become 03 and 07 after the D and the year; the year itself is not
            // padded.
            return ('D' + date.Year.ToString() + NumberToString(date.Month) + NumberToString(date.Day));
        }

        // If the number is less than 10, add a 0 in the front, otherwise return its string format
        private static string NumberToString(int number)
        {
            if(number < 10)
            {
                return ("0" + number.ToString());
            }

            return number.ToString();
        }
    }
}
