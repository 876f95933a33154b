/*
 * Derives a companion colour from a bound System.Windows.Media.Color for one-way WPF bindings.
 * Convert picks a strategy from a ColourToCompanionColourType parameter and falls back to a
 * darken-or-lift default. Some strategies return fixed named colours. The lighter, darker and
 * bluer ones go through the nested structs in order: RGB.fromColor, rgbToHSV, a change to value
 * and saturation, hsvToRGB, then toColor. Every strategy gives a fixed fallback colour when the
 * value is not a Color.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using DevExpress.Xpf.Core;
using System.Windows.Media;
using System.Windows.Markup;
using System.Globalization;
using LORRAVIA;

namespace LORRAVIA.UserInterface
{
    /// <summary>
    /// binding converter for colours: generates a companion colour for a given base colour with most core colours accounted for. OneWay bindings only
    /// </summary>
    public class ColourToCompanionColourConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// A null parameter, a parameter of another type, or an enum value with no case all lead to
        /// ConvertDefault, so a binding without a ConverterParameter still works.
        /// </summary>
        public object Convert(object value, Type targetType,
           object parameter, CultureInfo culture)
        {
            if (parameter == null)
            {
                return ConvertDefault(value);
            }

            if (parameter is ColourToCompanionColourType ctporct)
            {
                switch (ctporct)
                {
                    case ColourToCompanionColourType.GrayscaleDark:
                        {
                            return ConvertToGrayscaleDark(value);
                        }
                    case ColourToCompanionColourType.Bluescale:
                        {
                            return ConvertToBluescale(value);
                        }
                    case ColourToCompanionColourType.Lighter:
                        {
                            return ConvertToLighter(value);
                        }
                    case ColourToCompanionColourType.Darker:
                        {
                            return ConvertToDarker(value);
                        }
                    case ColourToCompanionColourType.BluerTint:
                        {
                            return ConvertToBluerTint(value);
                        }
                    case ColourToCompanionColourType.BluerShade:
                        {
                            return ConvertToBluerShade(value);
                        }
                    case ColourToCompanionColourType.Identity:
                        {
                            return ConvertToIdentity(value);
                        }
                    default:
                        {
                            return ConvertDefault(value);
                        }
                }
            }
            else
            {
                return ConvertDefault(value);
            }
        }

        /// <summary>
        /// Only the forward direction is supported, so a TwoWay or OneWayToSource binding would
        /// throw here.
        /// </summary>
        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returning the instance lets XAML use the converter inline as a markup extension, without
        /// declaring it as a resource.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        //default policy for lighting
        private Color ConvertDefault(object value)
        {
            if (value is Color c)
            {
                // Colours with every channel below 128 are lifted channel by channel through
                // GetDesaturatedValue. If any channel is 128 or more, the colour is dimmed
                // instead.
                if (c.R < 128 && c.G < 128 && c.B < 128)
                {
                    return CreateDesaturatedColour(c);
                }
                else
                {
                    // Each colour channel is scaled to 67% and alpha is kept; for example an opaque
                    // 200,150,100 gives 134,100,67.
                    return Color.FromArgb(c.A, (byte)(c.R * 0.67), (byte)(c.G * 0.67), (byte)(c.B * 0.67));
                }
            }
            else
            {
                return Colors.Gray;
            }
        }

        //gray for near-black colours, otherwise black
        private Color ConvertToGrayscaleDark(object value)
        {
            if (value is Color c)
            {
                // Near-black means every channel is below 24, so 23,23,23 gives gray and 24,0,0
                // gives black.
                if (c.R < 24 && c.G < 24 && c.B < 24)
                {
                    return Colors.Gray;
                }
                else
                {
                    return Colors.Black;
                }
            }
            else
            {
                return Colors.Black;
            }
        }

        //generates a blue or parity color as appropriate
        private Color ConvertToBluescale(object value)
        {
            if (value is Color c)
            {
                // A colour counts as blue-dominant when blue exceeds 1.5 times both red and green,
                // so 40,40,200 gives orange. Every other colour, whichever branch it takes, gives
                // DodgerBlue.
                if (c.B > 1.5 * c.R && c.B > 1.5 * c.G)
                { return Colors.Orange; }
                if (c.R < 24 && c.G < 24 && c.B > 24)
                {
                    return Colors.DodgerBlue;
                }
                else
                { return Colors.DodgerBlue; }
            }
            else
            {
                return Colors.DodgerBlue;
            }
        }

        //generates a lighter colour for ColourToCompanionColourType.Lighter

        public static object ConvertToLighter(object value)
        {
            if (value is Color color)
            {
                var cRGB = RGB.fromColor(color);
                var hsv = rgbToHSV(cRGB);

                // S and V are percentages here, so V times 1.25 can pass 100, and hsvToRGB clamps
                // the resulting channels to 255. Example: 255,0,0 is H 0, S 100, V 100; it becomes
                // S 90, V 125 and returns 255,32,32.
                hsv.V *= 1.25;
                hsv.S *= .9;

                // toColor uses FromRgb, so every HSV-based strategy returns a fully opaque colour
                // whatever the input alpha was.
                return hsvToRGB(hsv).toColor();

            }
            else
            {
                return Colors.White;
            }
        }

        public static object ConvertToDarker(object value)
        {
            if (value is Color color)
            {
                var cRGB = RGB.fromColor(color);
                var hsv = rgbToHSV(cRGB);

                // S times 1.1 can pass 100, which makes p negative; hsvToRGB clamps that channel
                // to 0. Example: 200,100,50 is H 20, S 75, V 78; it becomes S 82.5, V 58.5 and
                // returns 149,67,26.
                hsv.V *= .75;
                hsv.S *= 1.1;

                return hsvToRGB(hsv).toColor();

            }
            else
            {
                return Colors.Black;
            }
        }

        private object ConvertToBluerTint(object value)
        {
            if (value is Color color)
            {
                var cRGB = RGB.fromColor(color);
                // Before conversion, red and green drop to 80% and blue becomes 120% plus 20. This
                // moves the hue toward blue; a blue result above 255 is clamped inside rgbToHSV.
                cRGB.R *= .8;
                cRGB.G *= .8;
                cRGB.B = cRGB.B * 1.2 + 20.0; ;
                var hsv = rgbToHSV(cRGB);

                // Value rises by 20% plus 20 points and saturation falls to 65%. Example: black
                // shifts to 0,0,20, which is H 240, S 100, V 8; that becomes V 29.6, S 65 and
                // returns 26,26,75.
                hsv.V = hsv.V * 1.2 + 20.0;
                hsv.S *= .65;

                return hsvToRGB(hsv).toColor();
            }
            else
            {
                return Colors.White;
            }
        }

        private object ConvertToBluerShade(object value)
        {
            if (value is Color color)
            {
                var cRGB = RGB.fromColor(color);
                cRGB.R *= .8;
                cRGB.G *= .8;
                cRGB.B = cRGB.B * 1.2 + 20.0;
                var hsv = rgbToHSV(cRGB);

                // Value falls to 80% minus 20 points, so any shifted colour with V of 25 or less
                // ends at 0 or below. The channels then clamp to 0, giving black.
                hsv.V = hsv.V * .8 - 20.0;
                hsv.S *= 1.1;

                return hsvToRGB(hsv).toColor();
            }
            else
            {
                return Colors.Black;
            }
        }

        private object ConvertToIdentity(object value)
        {
            // Unlike the HSV strategies, this keeps alpha.
            if (value is Color c)
            {
                return c;
            }
            else
            {
                return Colors.Black;
            }
        }

        private Color CreateDesaturatedColour(Color c)
        {
            return Color.FromArgb(c.A, GetDesaturatedValue(c.R), GetDesaturatedValue(c.G), GetDesaturatedValue(c.B));

        }

        private byte GetDesaturatedValue(byte x)
        {
            // Only reached for channels below 128. Below 30 the curve uses integer division: 0
            // gives 48, 20 gives 400/10 + 48 = 88, and 29 gives 132. From 30 up the result is
            // (2.125 − x/128)·x truncated: 30 gives 56, 64 gives 104, and 127 gives 143.
            if (x < 30)
            {
                return (byte)((x * x / 10) + 48);
            }
            else
            {
                return (byte)((2.125 - 0.0078125 * x) * x);
            }
        }
        #region RGBandHSVconversions
        /// <summary>
        /// rgbToHSV fills H in degrees from 0 to 360 and S and V as percentages from 0 to 100. The
        /// strategies may push S and V past these ranges before calling hsvToRGB.
        /// </summary>
        public struct HSV
        {
            public double H;
            public double S;
            public double V;
        };
        public struct RGB
        {
            public double R;
            public double G;
            public double B;

            public Color toColor()
            {
                // Channels are doubles on the 0–255 scale and may lie outside it. They are clamped
                // before the byte cast, which truncates fractions, so out-of-range doubles still
                // give 0 or 255.
                var R = this.R > 255 ? 255 : this.R;
                var G = this.G > 255 ? 255 : this.G;
                var B = this.B > 255 ? 255 : this.B;
                R = R < 0 ? 0 : R;
                G = G < 0 ? 0 : G;
                B = B < 0 ? 0 : B;

                return Color.FromRgb((byte)R, (byte)G, (byte)B);
            }
            public static RGB fromColor(Color c)
            {
                return new RGB { R = c.R, G = c.G, B = c.B };
            }

        };

        public static HSV rgbToHSV(RGB rgb)
        {
            const double scale = 255;
            // Input is clamped first because callers pass scaled channels, such as the bluer
            // strategies' raised blue.
            if (rgb.R > scale)
            {
                rgb.R = scale;
            }
            if (rgb.G > scale)
            {
                rgb.G = scale;
            }
            if (rgb.B > scale)
            {
                rgb.B = scale;
            }

            if (rgb.R < 0)
            {
                rgb.R = 0;
            }
            if (rgb.G < 0)
            {
                rgb.G = 0;
            }
            if (rgb.B < 0)
            {
                rgb.B = 0;
            }
            HSV hsv = default(HSV);

            var min = rgb.R;
            if (rgb.G < min)
            {
                min = rgb.G;
            }
            if (rgb.B < min)
            {
                min = rgb.B;
            }

            var max = rgb.R;
            if (rgb.G > max)
            {
                max = rgb.G;
            }
            if (rgb.B > max)
            {
                max = rgb.B;
            }
            //compute V
            var V = 100.0 * max / scale;
            // V is max as a percentage of 255 and S is delta as a percentage of max, so 200,100,50
            // gives V 78.4 and S 75. S is zero only when delta is zero, so the hue branch never
            // divides by zero.
            var delta = max - min;

            //potential divide by zero error
            if (max == 0)
            {
                hsv.S = (0);
            }
            else
            {
                hsv.S = (100.0 * delta / max);
            }

            //temp potential divide by zero issue
            if (hsv.S == 0)
            {
                hsv.H = 0;
            }
            else
            {
                // Hue is measured from the largest channel: red sits at 0, green at 120 and blue
                // at 240 degrees, each offset by the other two channels' difference over delta.
                // For 200,100,50 red is max, so H = 50·60/150 = 20.
                if (((rgb.R) == max))
                {
                    hsv.H = ((rgb.G) - (rgb.B)) * 60.0 / delta;
                }
                else
                {
                    if ((rgb.G) == max)
                    {
                        hsv.H = (120.0 + (rgb.B - rgb.R) * 60.0 / delta);
                    }
                    else
                    {
                        if ((rgb.B) == max)
                        {
                            hsv.H = (240.0 + (rgb.R - rgb.G) * 60.0 / delta);
                        }
                    }
                }
                // Red-max colours with blue above green give a negative angle, which is wrapped
                // into 0–360 here.
                if (hsv.H < 0)
                {
                    hsv.H += 360.0;
                }
            }
            // Rounding can turn a hue such as 359.7 into 360; hsvToRGB wraps that back to sector
            // 0.
            hsv.H = Math.Round(hsv.H);
            hsv.S = Math.Round(hsv.S);
            hsv.V = Math.Round(V);

            return hsv;
        }
        public static RGB hsvToRGB(HSV hsv)
        {
            RGB rgb;

            // This branch returns without the clamping below, so a V above 100 is clamped later by
            // toColor.
            if (hsv.S == 0)
            {
                //shade of gray
                rgb.R = rgb.G = rgb.B = Math.Round(hsv.V * 2.55);
                return rgb;
            }

            //make sure our arguments stay in range
            hsv.S = (hsv.S / 100.0);
            hsv.V = (hsv.V / 100.0);
            hsv.H /= 60.0;        //sector 0 to 5
            // After dividing by 60, H selects one of six sectors, and a hue of 360 becomes 6,
            // which wraps to 0.
            if (hsv.H >= 6.0)
            {
                hsv.H -= 6.0;
            }

            //potential negative zero error
            var region = (Math.Floor(hsv.H));
            // fpart is the position within the sector, from 0 up to but not including 1. p is the
            // lowest channel level, while q falls and t rises across the sector.
            var fpart = hsv.H - region;

            var p = (hsv.V * (1.0 - hsv.S));
            var q = (hsv.V * (1.0 - hsv.S * fpart));
            var t = (hsv.V * (1.0 - hsv.S * (1.0 - fpart)));

            // The default case covers sector 5 and also any negative sector.
            switch ((int)(region))
            {
                case 0:
                    rgb.R = (hsv.V);
                    rgb.G = (t);
                    rgb.B = (p);
                    break;
                case 1:
                    rgb.R = (q);
                    rgb.G = (hsv.V);
                    rgb.B = (p);
                    break;
                case 2:
                    rgb.R = (p);
                    rgb.G = (hsv.V);
                    rgb.B = (t);
                    break;
                case 3:
                    rgb.R = (p);
                    rgb.G = (q);
                    rgb.B = (hsv.V);
                    break;
                case 4:
                    rgb.R = (t);
                    rgb.G = (p);
                    rgb.B = (hsv.V);
                    break;
                default:
                    rgb.R = (hsv.V);
                    rgb.G = (p);
                    rgb.B = (q);
                    break;
            }

            // S or V above 100 gives channels outside 0–255, so each channel is rounded and then
            // clamped.
            rgb.R = Math.Round(rgb.R * 255.0);
            rgb.G = Math.Round(rgb.G * 255.0);
            rgb.B = Math.Round(rgb.B * 255.0);

            if (rgb.R > 255)
            {
                rgb.R = 255;
            }
            if (rgb.G > 255)
            {
                rgb.G = 255;
            }
            if (rgb.B > 255)
            {
                rgb.B = 255;
            }

            if (rgb.R < 0)
            {
                rgb.R = 0;
            }
            if (rgb.G < 0)
            {
                rgb.G = 0;
            }
            if (rgb.B < 0)
            {
                rgb.B = 0;
            }

            return rgb;
        }
        #endregion
    }
}
