/*
 * Derives a companion colour from a bound Color for WPF bindings, and the
 * ColourToCompanionColourType passed as the converter parameter picks the rule. ProvideValue
 * returns the object itself, so XAML can create it inline as a converter. The shade rules go
 * through the nested RGB and HSV structs: RGB.fromColor copies the bytes, and rgbToHSV turns them
 * into hue 0–359 and saturation and value 0–100. The rule then scales those numbers, and hsvToRGB
 * plus RGB.toColor clamp the result back into bytes. Input that is not a Color gets a fixed named
 * colour for each rule.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace LORRAVIA
{
    public class ColourToCompanionColourConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Channels are Double so intermediate math can go below 0 or above 255 before toColor
        /// clamps them.
        /// </summary>
        public struct RGB
        {
            public Double R;
            public Double G;
            public Double B;

            /// <summary>
            /// Clamps each channel to 0–255 and then truncates toward zero, so 127.9 becomes 127.
            /// FromRgb sets alpha to 255, so the result is always opaque. This is the only clamp on
            /// hsvToRGB's grey result, which returns before hsvToRGB's own clamp.
            /// </summary>
            public Color toColor()
            {
                Double r = R;
                r = (r > 255 ? 255 : r);
                Double g = G;
                g = (g > 255 ? 255 : g);
                Double b = B;
                b = (b > 255 ? 255 : b);

                if (r < 0) { r = 0; }
                if (g < 0) { g = 0; }
                if (b < 0) { b = 0; }

                return Color.FromRgb((byte)r, (byte)g, (byte)b);
            }

            /// <summary>
            /// Alpha is not copied, so every rule that goes through RGB loses the input's
            /// transparency.
            /// </summary>
            public static RGB fromColor(Color c)
            {
                RGB rgb = new RGB();
                rgb.R = c.R;
                rgb.G = c.G;
                rgb.B = c.B;
                return rgb;
            }
        }

        /// <summary>
        /// rgbToHSV produces H in degrees 0–359 and S and V in percent 0–100. The converter rules
        /// may push V or S outside that range before calling hsvToRGB.
        /// </summary>
        public struct HSV
        {
            public Double H;
            public Double S;
            public Double V;
        }

        #region IValueConverter Members

        /// <summary>
        /// A null parameter, a parameter that is not the enum, and any enum value not listed all
        /// use ConvertDefault. The result is a Color whatever targetType asks for.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter == null)
            {
                return ConvertDefault(value);
            }
            if (parameter is ColourToCompanionColourType)
            {
                switch ((ColourToCompanionColourType)parameter)
                {
                    case ColourToCompanionColourType.GrayscaleDark:
                        return ConvertToGrayscaleDark(value);
                    case ColourToCompanionColourType.Bluescale:
                        return ConvertToBluescale(value);
                    case ColourToCompanionColourType.Default:
                    default:
                        return ConvertDefault(value);
                    case ColourToCompanionColourType.Lighter:
                        return ConvertToLighter(value);
                    case ColourToCompanionColourType.Darker:
                        return ConvertToDarker(value);
                    case ColourToCompanionColourType.BluerTint:
                        return ConvertToBluerTint(value);
                    case ColourToCompanionColourType.BluerShade:
                        return ConvertToBluerShade(value);
                    case ColourToCompanionColourType.Identity:
                        return ConvertToIdentity(value);
                }
            }
            return ConvertDefault(value);
        }

        /// <summary>
        /// This throws, so the converter only supports one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion

        /// <summary>
        /// Returning this lets XAML use the extension itself as the converter instance.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        /// <summary>
        /// A dark colour (every channel below 128) is lifted through GetDesaturatedValue. Any other
        /// colour is scaled by 0.67 with alpha kept. Example: (200,100,50) gives (134,67,33),
        /// because the byte cast truncates 33.5.
        /// </summary>
        private Color ConvertDefault(object value)
        {
            if (value is Color)
            {
                Color color = (Color)value;
                if ((color.R < 128) && (color.G < 128) && (color.B < 128))
                {
                    return CreateDesaturatedColour(color);
                }
                else
                {
                    return Color.FromArgb(color.A, (byte)(color.R * 0.67), (byte)(color.G * 0.67), (byte)(color.B * 0.67));
                }
            }
            return Colors.Gray;
        }

        /// <summary>
        /// Near-black input, with all channels under 24, gets Gray. Every other colour, and any
        /// input that is not a Color, gets Black.
        /// </summary>
        private Color ConvertToGrayscaleDark(object value)
        {
            if (value is Color)
            {
                Color color = (Color)value;
                if ((color.R < 24) && (color.G < 24) && (color.B < 24))
                {
                    return Colors.Gray;
                }
                else
                {
                    return Colors.Black;
                }
            }
            return Colors.Black;
        }

        /// <summary>
        /// A colour whose blue exceeds 1.5 times both red and green gets Orange; for example
        /// (40,60,100) qualifies because 100 &gt; 90. Every other colour, and any input that is not
        /// a Color, gets DodgerBlue.
        /// </summary>
        private Color ConvertToBluescale(object value)
        {
            if (value is Color)
            {
                Color color = (Color)value;
                if ((color.B > 1.5 * color.R) && (color.B > 1.5 * color.G))
                {
                    return Colors.Orange;
                }
                else if ((color.R < 24) && (color.G < 24) && (color.B >= 48))
                {
                    return Colors.DodgerBlue;
                }
                else return Colors.DodgerBlue;
            }
            return Colors.DodgerBlue;
        }

        /// <summary>
        /// Raises V by 25% and cuts S by 10% in HSV space. V can pass 100. For example, white
        /// becomes V 125 and S 0, which hsvToRGB turns into 319 on each channel and toColor clamps
        /// to 255. Being public static, it can be called without a converter instance.
        /// </summary>
        public static object ConvertToLighter(object value)
        {
            if (value is Color)
            {
                Color color = (Color)value;
                Color c = new Color();
                var rgb = RGB.fromColor(color);
                var hsv = rgbToHSV(rgb);
                
                hsv.V *= 1.25;
                hsv.S *= 0.9;

                rgb = hsvToRGB(hsv);
                c = rgb.toColor();
                return c;
            }
            else
            {
                return Colors.White;
            }
        }

        /// <summary>
        /// Lowers V by 25% and raises S by 10%. Once S passes 100, p in hsvToRGB goes negative, and
        /// that method clamps it to 0.
        /// </summary>
        public static object ConvertToDarker(object value)
        {
            if (value is Color)
            {
                Color color = (Color)value;
                Color c = new Color();
                var rgb = RGB.fromColor(color);
                var hsv = rgbToHSV(rgb);

                hsv.V *= 0.75;
                hsv.S *= 1.1;

                rgb = hsvToRGB(hsv);
                c = rgb.toColor();
                return c;
            }
            else
            {
                return Colors.Black;
            }
        }

        /// <summary>
        /// First shifts the colour toward blue in RGB: red and green are multiplied by 0.8, and
        /// blue by 1.2 plus 20, which rgbToHSV clamps at 255. It then brightens and desaturates in
        /// HSV. Example: (100,150,200) becomes (80,120,255), then HSV (226,69,100). V becomes 140
        /// and S 44.85, giving (197,234,255).
        /// </summary>
        private object ConvertToBluerTint(object value)
        {
            if (value is Color)
            {
                Color color = (Color)value;
                var rgb = RGB.fromColor(color);
                rgb.R *= 0.80;
                rgb.G *= 0.80;
                rgb.B = (rgb.B * 1.2) + 20;
                var hsv = rgbToHSV(rgb);
                hsv.V = (hsv.V * 1.2) + 20;
                hsv.S *= 0.65;
                rgb = hsvToRGB(hsv);
                Color c;
                c = rgb.toColor();
                return c;
            }
            return Colors.White;
        }

        /// <summary>
        /// Applies the same blue shift as ConvertToBluerTint but darkens, setting V to 0.8V−20. Any
        /// V below 25 therefore becomes negative, and hsvToRGB and toColor clamp negative channels
        /// to 0.
        /// </summary>
        private object ConvertToBluerShade(object value)
        {
            if (value is Color)
            {
                Color color = (Color)value;
                var rgb = RGB.fromColor(color);
                rgb.R *= 0.80;
                rgb.G *= 0.80;
                rgb.B = (rgb.B * 1.2) + 20;
                var hsv = rgbToHSV(rgb);
                hsv.V = (hsv.V * 0.8) - 20;
                hsv.S *= 1.1;
                rgb = hsvToRGB(hsv);
                Color c;
                c = rgb.toColor();
                return c;
            }
            return Colors.Black;
        }

        /// <summary>
        /// Returns the input unchanged, alpha included. Input that is not a Color gives Black.
        /// </summary>
        private object ConvertToIdentity(object value)
        {
            if (value is Color)
            {
                Color c = (Color)value;
                return c;
            }
            return Colors.Black;
        }

        /// <summary>
        /// Keeps alpha and maps each colour channel on its own through the same curve.
        /// </summary>
        private Color CreateDesaturatedColour(Color c)
        {
            return Color.FromArgb(c.A, GetDesaturatedValue(c.R), GetDesaturatedValue(c.G), GetDesaturatedValue(c.B));
        }

        /// <summary>
        /// Below 30 the curve is x²/10+48 with integer division, e.g. 20→88 and 29→132. From 30 it
        /// is 2.125x−x²/128, e.g. 60→99 and 127→143. Only channels below 128 reach this, so results
        /// fit in a byte.
        /// </summary>
        private byte GetDesaturatedValue(byte x)
        {
            if (x < 30)
            {
                return (byte)((x * x / 10) + 48);
            }
            else
            {
                return (byte)((2.125 - 0.0078125 * x) * x);
            }
        }


        /// <summary>
        /// Returns whole-number H, S and V. Example: (255,128,0) has max 255 and min 0, so V is
        /// 100, S is 100 and H is 60·128/255 ≈ 30.
        /// </summary>
        public static HSV rgbToHSV(RGB rgb)
        {
            var result = new HSV();

            // Validate the RGB values based on [0, 255]
            // Not expecting the caller to ever exceed this
            if (rgb.R > 255)
                rgb.R = 255;
            if (rgb.G > 255)
                rgb.G = 255;
            if (rgb.B > 255)
                rgb.B = 255;

            if (rgb.R < 0)
                rgb.R = 0;
            if (rgb.G < 0)
                rgb.G = 0;
            if (rgb.B < 0)
                rgb.B = 0;

            // The minimum and maximum feed S, the spread relative to the maximum, and V, the
            // maximum as a percent of 255.
            double minimum = rgb.R;
            if (rgb.G < minimum)
                minimum = rgb.G;
            if (rgb.B < minimum)
                minimum = rgb.B;

            double maximum = rgb.R;
            if (rgb.G > maximum)
                maximum = rgb.G;
            if (rgb.B > maximum)
                maximum = rgb.B;

            double v = (100.0 * maximum) / 255.0;
            double delta = maximum - minimum;

            // Prevent Div by 0
            if (maximum == 0)
            {
                result.S = 0;
            }
            else
            {
                result.S = 100.0 * delta / maximum;
            }

            // A grey has zero spread, which also makes delta 0, so the hue is set to 0 instead of
            // dividing by delta.
            if (result.S == 0)
            {
                result.H = 0;
            }
            else
            {
                // The == checks are exact because maximum was copied from one of the channels. On
                // a tie the red branch wins, then green.
                if (rgb.R == maximum)
                    result.H = 60.0 * (rgb.G - rgb.B) / delta;
                else if (rgb.G == maximum)
                    result.H = 120 + (60.0 * (rgb.B - rgb.R) / delta);
                else if (rgb.B == maximum)
                    result.H = 240 + (60.0 * (rgb.R - rgb.G) / delta);

                // The red branch yields −60 to 60, so negative hues are moved into 0–360.
                if (result.H < 0)
                    result.H += 360;
            }
            // Rounding can give H = 360; it is wrapped to 0 so hsvToRGB gives the same colour as
            // hue 0.
            result.H = Math.Round(result.H) % 360;
            result.S = Math.Round(result.S);
            result.V = Math.Round(v);

            return result;
        }

        /// <summary>
        /// Expects H in degrees and S and V in percent. When S is zero it returns a grey of V·2.55
        /// on every channel. For example, V 50 gives 127.5, which Math.Round's default to-even
        /// rounding makes 128. This early return skips the clamp below.
        /// </summary>
        public static RGB hsvToRGB(HSV hsv)
        {
            var result = new RGB();

            if (hsv.S == 0)
            {
                result.R = result.G = result.B = Math.Round(hsv.V * 2.55);
                return result;
            }

            hsv.S = hsv.S / 100.0;
            hsv.V = hsv.V / 100.0;
            hsv.H /= 60;

            // i is the 60-degree sector and f is the position inside it. p is the lowest channel
            // level, q falls across the sector and t rises.
            double i = Math.Floor(hsv.H);
            double f = hsv.H - i;
            double p = hsv.V * (1 - hsv.S);
            double q = hsv.V * (1 - hsv.S * f);
            double t = hsv.V * (1 - hsv.S * (1 - f));

            // Sector 5 falls to the default case. Continuing the example, H 30, S 100 and V 100
            // give i 0, f 0.5, t 0.5 and p 0, so the result is (255,128,0) again.
            switch ((int)i)
            {
                case 0:
                    result.R = hsv.V;
                    result.G = t;
                    result.B = p;
                    break;
                case 1:
                    result.R = q;
                    result.G = hsv.V;
                    result.B = p;
                    break;
                case 2:
                    result.R = p;
                    result.G = hsv.V;
                    result.B = t;
                    break;
                case 3:
                    result.R = p;
                    result.G = q;
                    result.B = hsv.V;
                    break;
                case 4:
                    result.R = t;
                    result.G = p;
                    result.B = hsv.V;
                    break;
                default:
                    result.R = hsv.V;
                    result.G = p;
                    result.B = q;
                    break;
            }

            result.R = Math.Round(result.R * 255.0);
            result.G = Math.Round(result.G * 255.0);
            result.B = Math.Round(result.B * 255.0);

            // Clamp, just in case
            if (result.R > 255)
                result.R = 255;
            if (result.G > 255)
                result.G = 255;
            if (result.B > 255)
                result.B = 255;

            if (result.R < 0)
                result.R = 0;
            if (result.G < 0)
                result.G = 0;
            if (result.B < 0)
                result.B = 0;
            return result;
        }
    }
}
