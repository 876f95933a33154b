/*
 * Turns a load type into a relative icon image for WPF bindings. Uniform, non-uniform and
 * ponded-water loads each get their own icon under ../Icons/entities, and any other type keeps the
 * null icon. Conversion is one way; ConvertBack returns null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace LORRAVIA
{
    public class ConvertLoadTypeToIcon : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string icon_path = string.Format("../Icons/null.ico");
            // A null value returns the fallback path as a string rather than as an image.
            if (value == null) { return icon_path; }

            // The cast expects the bound value to be a LoadType, and a value matching no case
            // falls through to the default branch with the null icon path.
            LoadConditions.LoadType l = (LoadConditions.LoadType)value;
            switch (l)
            {
                case LoadConditions.LoadType.UNIFORM:
                    icon_path = string.Format("../Icons/entities/uniform_load.ico");
                    break;
                case LoadConditions.LoadType.NON_UNIFORM:
                    icon_path = string.Format("../Icons/entities/linear_load.ico");
                    break;
                case LoadConditions.LoadType.PONDED_WATER:
                    icon_path = string.Format("../Icons/entities/ponded_water_load.ico");
                    break;
                default:
                    break;
            }

            return new BitmapImage(new Uri(icon_path, UriKind.Relative));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
