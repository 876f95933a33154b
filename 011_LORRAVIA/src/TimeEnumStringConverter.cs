/*
 * Turns an enum time unit into a label "Time (x)". x is the member's DescriptionAttribute text
 * when it has one and its name otherwise, lowercased. ConvertBack maps a description or name back
 * to the enum member.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows.Data;

namespace LORRAVIA
{
    public class TimeEnumStringConverter:IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // GetField by name returns null for values that are not a single named member, so the
            // fallback uses ToString.
            var descriptions = (DescriptionAttribute[])value.GetType().GetField(value.ToString())?.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (descriptions != null && descriptions.Length > 0)
            { 
               return "Time (" + descriptions[0].Description.ToLower() + ")";
            }
            return "Time (" + value.ToString().ToLower() + ")";
        }

        /// <summary>
        /// Compares the bare description or field name using case-sensitive Equals, not the "Time
        /// (...)" label that Convert produces. Throws ArgumentException when nothing matches.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            foreach (var f in targetType.GetFields())
            {
                var descriptionAttribute = Attribute.GetCustomAttribute(f, typeof(DescriptionAttribute)) as DescriptionAttribute;

                if (descriptionAttribute != null)
                {
                    // test for the description attribute
                    if (descriptionAttribute.Description.Equals(value))
                        return f.GetValue(null);
                }
                else
                {

                    // fall back to the name comparison
                    if (f.Name.Equals(value))
                        return f.GetValue(null);
                }

            }

            throw new ArgumentException("Not found.", "description");
        }
    }
}
