using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace LORRAVIA
{
    /// <summary>
    /// Maps enum values to the text shown for them (their Description) and to the label written to
    /// files (the FileLabel of DescriptionWithFileLabel), and back. As a converter it turns an enum
    /// value into its description for a combo box whose items are descriptions, and the selected
    /// description back into the enum value.
    /// </summary>
    public class EnumViewConverter : IValueConverter
    {
        /// <summary>
        /// The Description attribute's text, else a registered description getter's, else the
        /// member name.
        /// </summary>
        public static string GetEnumDescription(Enum value)
        {
            return value.GetDescription();
        }

        /// <summary>
        /// The FileLabel of a DescriptionWithFileLabel attribute, else the member name.
        /// </summary>
        public static string GetEnumFileLabel(Enum value)
        {
            DescriptionWithFileLabelAttribute attribute = value.GetAttribute<DescriptionWithFileLabelAttribute>();
            return attribute != null ? attribute.FileLabel : value.ToString();
        }

        /// <summary>
        /// The member of enumType whose file label (see GetEnumFileLabel) is fileLabel. A label no
        /// member has throws ArgumentException.
        /// </summary>
        public static object GetEnumValueFromFileLabel(Type enumType, string fileLabel)
        {
            foreach (Enum value in Enum.GetValues(enumType))
            {
                if (GetEnumFileLabel(value) == fileLabel)
                {
                    return value;
                }
            }
            throw new ArgumentException(String.Format("No member of {0} has the file label \"{1}\".", enumType.Name, fileLabel), nameof(fileLabel));
        }

        /// <summary>
        /// The member of enumType whose description (see GetEnumDescription) is description, or null
        /// when none has it.
        /// </summary>
        public static Enum GetEnumValue(Type enumType, string description)
        {
            foreach (Enum value in Enum.GetValues(enumType))
            {
                if (GetEnumDescription(value) == description)
                {
                    return value;
                }
            }
            return null;
        }

        /// <summary>
        /// The descriptions of the given members of enumType, in the order given.
        /// </summary>
        public static Array GetDisplayValues(Type enumType, IEnumerable values)
        {
            List<string> descriptions = new List<string>();
            foreach (object value in values)
            {
                descriptions.Add(GetEnumDescription((Enum)Enum.ToObject(enumType, value)));
            }
            return descriptions.ToArray();
        }

        /// <summary>
        /// An enum value becomes its description; anything else passes through unchanged.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Enum enumValue ? GetEnumDescription(enumValue) : value;
        }

        /// <summary>
        /// A description becomes the member of the target enum type that has it; an unknown
        /// description gives Binding.DoNothing, so the bound value stays as it was.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (object)GetEnumValue(targetType, value as string) ?? Binding.DoNothing;
        }
    }
}
