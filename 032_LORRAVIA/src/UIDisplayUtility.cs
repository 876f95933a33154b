using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LORRAVIA.IO.Shapefiles.TreAltamira;

namespace LORRAVIA
{
    /// <summary>
    /// How import windows show values in their lists and boxes.
    /// </summary>
    public static class UIDisplayUtility
    {
        /// <summary>
        /// The names shown for the value columns of a point shapefile's attribute table.
        /// </summary>
        private static readonly Dictionary<string, string> s_FullNamesByDbfColumnName = new Dictionary<string, string>()
        {
            { DbfFileReader.VelocityColumnName, "Velocity" },
            { DbfFileReader.VelocityVerticalColumnName, "Vertical Velocity" },
            { DbfFileReader.VelocityEastwardColumnName, "Eastward Velocity" },
            { DbfFileReader.AccelerationColumnName, "Acceleration" },
            { DbfFileReader.HeightColumnName, "Height" },
        };

        /// <summary>
        /// The name shown for an attribute table column ("VEL" shows "Velocity"); a column without
        /// one shows its own name.
        /// </summary>
        public static string GetFullNameByDbfColumnName(string column_name)
        {
            return column_name != null && s_FullNamesByDbfColumnName.TryGetValue(column_name, out string full_name) ? full_name : column_name;
        }

        /// <summary>
        /// The column a shown name stands for, the reverse of GetFullNameByDbfColumnName; a name that
        /// is no column's full name (such as "Deformation") is the column name itself.
        /// </summary>
        public static string GetDbfColumnNameByFullName(string full_name)
        {
            var entry = s_FullNamesByDbfColumnName.FirstOrDefault(kv => kv.Value == full_name);
            return entry.Key ?? full_name;
        }

        /// <summary>
        /// A reference point coordinate as shown in its text box, with every digit kept (round-trip
        /// format) in the current culture, so reading the box back gives the same value.
        /// </summary>
        public static string ConvertReferencePointValueToText(double value)
        {
            return value.ToString("R", CultureInfo.CurrentCulture);
        }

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
