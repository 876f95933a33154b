/*
 * Two WPF value converters map Eyeshot view and light enums to display strings and back.
 * ViewPointConverter names the six standard views, showing Rear as "Back" and any other view as
 * "Askew". Its back conversion accepts both "Back" and "Rear" and falls back to the layout's
 * default perspective view. LightTypeConverter covers three light types, throws for other values
 * and returns null for unknown strings.
 */
using System;
using System.Globalization;
using System.Windows.Data;

using devDept.Eyeshot;
using devDept.Graphics;

namespace LORRAVIA
{
    public class ViewPointConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            // Unboxing throws when value is null or not a viewType.
            switch ( (viewType)value )
            {
                case viewType.Top:
                    return "Top";
                case viewType.Bottom:
                    return "Bottom";
                case viewType.Left:
                    return "Left";
                case viewType.Right:
                    return "Right";
                case viewType.Front:
                    return "Front";
                case viewType.Rear:
                    return "Back";
                default:
                    return "Askew";
            }
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            if ( value == null )
                return null;

            // Equals against a string literal matches only an exact, case-sensitive string, so
            // "top" falls through to the default.
            if ( value.Equals( "Top" ) )
                return viewType.Top;
            if ( value.Equals( "Bottom" ) )
                return viewType.Bottom;
            if ( value.Equals( "Left" ) )
                return viewType.Left;
            if ( value.Equals( "Right" ) )
                return viewType.Right;
            if ( value.Equals( "Front" ) )
                return viewType.Front;
            if ( value.Equals( "Back" ) )
                return viewType.Rear;
            if ( value.Equals( "Rear" ) )
                return viewType.Rear;
            // Any other text, including "Askew", gives the default perspective view, so a round
            // trip does not restore a non-standard view.
            return Eyeshot3DView.LORRAVIAViewportLayout.DEFAULT_PERSPECTIVE_VIEW;
        }
    }

    public class LightTypeConverter : IValueConverter
    {
        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            switch ( (lightType)value )
            {
                case lightType.Directional:
                    return "Directional";
                case lightType.Point:
                    return "Point";
                case lightType.Spot:
                    return "Spot";
                default:
                    // Unlike ViewPointConverter there is no fallback label, so an unmapped light
                    // type throws.
                    throw new ArgumentOutOfRangeException( nameof( value ) );
            }
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            if ( value == null )
                return null;

            if ( value.Equals( "Directional" ) )
                return lightType.Directional;
            if ( value.Equals( "Point" ) )
                return lightType.Point;
            if ( value.Equals( "Spot" ) )
                return lightType.Spot;

            // Unknown text gives null rather than a default light type.
            return null;
        }
    }

}
