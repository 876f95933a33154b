/*
 * Holds factors that turn a flat base colour into material diffuse, ambient, specular and
 * shininess values, and notifies bound views when a factor changes. Settings persist like the
 * other CAD settings classes, to a flat dictionary or an XObjectElement under fixed keys.
 * ApplyShadingSettingsToMaterial does the colour work: it splits the base colour into HSV hue,
 * saturation and value, scales saturation and value by the factors, and rebuilds RGB through
 * HsvToRgb. Clamp then limits each channel to 0..255.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using devDept.Geometry;
using devDept.Graphics;

namespace LORRAVIA
{
    public class CADMaterialShadingSettings : PropertyChangedRaiser 
    {
        private bool _enableShadingMode;
        private double _brightnessFactor;
        private double _saturationFactor;
        private double _specularFactor;
        private double _shininessFactor;

        public CADMaterialShadingSettings()
        {
            restore_defaults();
        }
        public CADMaterialShadingSettings(CADMaterialShadingSettings value)
        {
            Copy(value);
        }

        /// <summary>
        /// Assigns through the properties, so each of the five values raises PropertyChanged,
        /// unlike restore_defaults, which writes fields silently.
        /// </summary>
        public void Copy(CADMaterialShadingSettings value)
        {
            BrightnessFactor = value.BrightnessFactor;
            SaturationFactor = value.SaturationFactor;
            SpecularFactor = value.SpecularFactor;
            ShininessFactor = value.ShininessFactor;
            EnableShadingMode = value.EnableShadingMode;
        }

        public void restore_defaults()
        {
            // Brightness and saturation factors act relatively, as value times (1 + factor): 0
            // keeps the quantity and the default -0.5 halves saturation.
            _brightnessFactor = 0.0; 
            _saturationFactor = -0.5; 
            _specularFactor = 0.0;
            _shininessFactor = 0.0;
            _enableShadingMode = true;
        }

        /// <summary>
        /// Returns a map of the persistence settings to be saved in an *.sph file.
        /// </summary>
        public void toDictionary(Dictionary<string, object> DisplaySettingsMap)
        {
            // Values are stored boxed as double and bool, not as text.
            DisplaySettingsMap["Brightness_Factor"] = BrightnessFactor;
            DisplaySettingsMap["Saturation_Factor"] = SaturationFactor;
            DisplaySettingsMap["Specular_Factor"] = SpecularFactor;
            DisplaySettingsMap["Shininess_Factor"] = ShininessFactor;
            DisplaySettingsMap["Enable_Shade_Mode"] = EnableShadingMode;
        }

        /// <summary>
        /// Load the settings from a Dictionary loaded from an *.sph file
        /// </summary>
        public virtual void fromDictionary(Dictionary<string, object> DisplaySettingsMap)
        {
            object value;

            double brightness_factor;
            if (DisplaySettingsMap.TryGetValue("Brightness_Factor", out value))
            {
                brightness_factor = -1.0;
                // Double.TryParse uses the current culture; a non-string value or unparsable text
                // leaves the factor unchanged.
                if (Double.TryParse(value as string, out brightness_factor))
                {
                    BrightnessFactor = brightness_factor;
                }
            }
            double saturation_factor;
            if (DisplaySettingsMap.TryGetValue("Saturation_Factor", out value))
            {
                saturation_factor = -1.0; 
                if (Double.TryParse(value as string, out saturation_factor))
                {
                    SaturationFactor = saturation_factor;
                }
            }

            double specular_factor = -1.0;
            if (DisplaySettingsMap.TryGetValue("Specular_Factor", out value))
            {
                if (Double.TryParse(value as string, out specular_factor))
                {
                    SpecularFactor = specular_factor;
                }
            }

            double shininess_factor = -1.0; 
            if (DisplaySettingsMap.TryGetValue("Shininess_Factor", out value))
            {
                if (Double.TryParse(value as string, out shininess_factor))
                {
                    ShininessFactor = shininess_factor;
                }
            }

            if(DisplaySettingsMap.TryGetValue("Enable_Shade_Mode", out value)) {
                bool enable_shadeMode = false;
                if(bool.TryParse(value as string, out enable_shadeMode)) {
                    EnableShadingMode = enable_shadeMode;
                }
            }
        }


        /// <summary>
        /// Saves the state of the CAD editor to Xml
        /// </summary>
        public void toXML(XObjectElement xml_element)
        {
            xml_element.Item("Brightness_Factor", BrightnessFactor);
            xml_element.Item("Saturation_Factor", SaturationFactor);
            xml_element.Item("Specular_Factor", SpecularFactor);
            xml_element.Item("Shininess_Factor", ShininessFactor);
            xml_element.Item("Enable_Shade_Mode", EnableShadingMode);
        }

        /// <summary>
        /// Loads the parameters from a previously saved xml element.
        /// </summary>
        public void fromXML(XObjectElement xml_element)
        {
            // Current values are the defaults, so missing items keep the existing settings.
            BrightnessFactor = xml_element.Item("Brightness_Factor", BrightnessFactor);
            SaturationFactor = xml_element.Item("Saturation_Factor", SaturationFactor);
            SpecularFactor = xml_element.Item("Specular_Factor", SpecularFactor);
            ShininessFactor = xml_element.Item("Shininess_Factor", ShininessFactor);
            EnableShadingMode = xml_element.Item("Enable_Shade_Mode", EnableShadingMode);
        }

   #region Accessors 
        public bool EnableShadingMode
        {
            get { return _enableShadingMode; }
            set { _enableShadingMode = value; RaisePropertyChanged("EnableShadingMode"); }
        }
        public double BrightnessFactor
        {
            get { return _brightnessFactor; }
            set { _brightnessFactor = value; RaisePropertyChanged("BrightnessFactor"); }
        }
        public double SaturationFactor
        {
            get { return _saturationFactor; }
            set { _saturationFactor = value; RaisePropertyChanged("SaturationFactor"); }
        }
        public double SpecularFactor
        {
            get { return _specularFactor; }
            set { _specularFactor = value; RaisePropertyChanged("SpecularFactor"); }
        }

        public double ShininessFactor
        {
            get { return _shininessFactor; }
            set { _shininessFactor = value; RaisePropertyChanged("ShininessFactor"); }
        }
#endregion 
        

        /// <summary>
        /// A function to convert the given base color and alpha to a shaded material.
        /// </summary>
        public static void ApplyShadingSettingsToMaterial(ref devDept.Graphics.Material mat, CADMaterialShadingSettings shade_settings, System.Drawing.Color colour, int alpha)
        {
            // GetHue gives degrees 0..360; maxC and minC are the largest and smallest channels
            // scaled to 0..1, maxC being the HSV value.
            var hue = colour.GetHue();
            var maxC = Math.Max(colour.R, Math.Max(colour.G, colour.B)) / 255f;
            var minC = Math.Min(colour.R, Math.Min(colour.G, colour.B)) / 255f;
            // Black (maxC 0) gets saturation 0, which avoids a division by zero.
            var hsvSaturation = maxC > 0 ? (maxC - minC) / maxC : 0f;
            // Example with pure red (255, 0, 0) and defaults: hue 0, maxC 1, minC 0, hsvSaturation
            // 1, saturation 0.5, value 1, which HsvToRgb turns into (255, 127, 127).
            var saturation = hsvSaturation +
                hsvSaturation * (float)shade_settings.SaturationFactor;
            // The result may exceed 1 and is left to Clamp; brightness factor 0.5 on pure red
            // gives V = 1.5, so R = 382, clamped to 255.
            var value = maxC + maxC * (float)shade_settings.BrightnessFactor;
            int r, g, b;
            HsvToRgb(hue, saturation, value, out r, out g, out b);
                System.Drawing.Color shadedColour = System.Drawing.Color.FromArgb(alpha, r, g, b);

                // With shading on, diffuse gets the shaded colour and ambient the original; with
                // it off, diffuse is black and ambient takes the shaded colour. In both cases
                // every colour carries the given alpha.
                mat.Diffuse = shade_settings.EnableShadingMode ? shadedColour : System.Drawing.Color.FromArgb(alpha, 0, 0, 0);
                System.Drawing.Color ambientColour = shade_settings.EnableShadingMode ? colour : shadedColour;
                mat.Ambient = System.Drawing.Color.FromArgb(alpha, ambientColour.R, ambientColour.G, ambientColour.B );

                // Truncated grey level, e.g. 0.5 gives 127; System.Drawing.Color.FromArgb throws
                // ArgumentException for components outside 0..255, so SpecularFactor must lie
                // within 0..1 and alpha within 0..255.
                var specular_value = (int)(255 * shade_settings.SpecularFactor);
                mat.Specular = System.Drawing.Color.FromArgb(alpha, specular_value, specular_value, specular_value);

                // Factor 0 gives 0.1 and factor 1 gives 0; larger factors give a negative
                // shininess.
                mat.Shininess = 0.1f * (1.0f - (float)shade_settings.ShininessFactor);
        }


        /// <summary>
        /// Convert an HSV encoded colour to an RGB colour int values between 0 and 255 encoded in int output parameters.
        /// </summary>
        /// <param name="h">hue degree in the colour circle, 0 to 360.0</param>
        /// <param name="S">saturation - in the range of 0 to 1, 0 gives white gray or black, 1.0 gives fully saturated colour</param>
        /// <param name="V">brightness value from 0.0 to 1.0</param>
        /// <param name="r">return value 0 to 255 red</param>
        /// <param name="g">return value 0 to 255 green</param>
        /// <param name="b">return value 0 to 255 blue</param>
        public static void HsvToRgb(double h, double S, double V, out int r, out int g, out int b)
        {
            // Sanity check
            double hh = h;
            // Wraps the hue into [0, 360): -30 becomes 330 and 725 becomes 5.
            while (hh < 0)
                hh += 360.0;
            while (hh >= 360)
                hh -= 360;
            double R, G, B;
            // Zero brightness is black whatever the hue; zero saturation gives a grey of level V.
            if (V <= 0)
            {
                R = G = B = 0;
            }
            else if (S <= 0)
            {
                R = G = B = V;
            }
            else
            {
                // hf splits the colour circle into six 60-degree sectors; i picks the sector and f
                // is the position inside it, while pv, qv and tv are the low, falling and rising
                // channel levels. Example h = 90, S = 1, V = 1: i = 1, f = 0.5, pv = 0, qv = 0.5,
                // tv = 0.5, giving R = 0.5, G = 1, B = 0 in case 1.
                double hf = hh / 60.0;
                int i = (int)Math.Floor(hf);
                double f = hf - i;
                double pv = V * (1 - S);
                double qv = V * (1 - S * f);
                double tv = V * (1 - S * (1 - f));

                switch (i)
                {

                    // Red is the dominant colour
                    case 0:
                        R = V;
                        G = tv;
                        B = pv;
                        break;

                    // Green is the dominant colour
                    case 1:
                        R = qv;
                        G = V;
                        B = pv;
                        break;
                    case 2:
                        R = pv;
                        G = V;
                        B = tv;
                        break;

                    // Blue is the dominant colour
                    case 3:
                        R = pv;
                        G = qv;
                        B = V;
                        break;
                    case 4:
                        R = tv;
                        G = pv;
                        B = V;
                        break;

                    // Red is the dominant colour
                    case 5:
                        R = V;
                        G = pv;
                        B = qv;
                        break;

                    // Just in case we overshoot on our math by a little, we put these here. Since its a switch it won't slow us down at all to put these here.
                    case 6:
                        R = V;
                        G = tv;
                        B = pv;
                        break;
                    case -1:
                        R = V;
                        G = pv;
                        B = qv;
                        break;

                    // The color is not defined
                    default:
                        R = G = B = V; // Just pretend its black/white
                        break;
                }
            }
            // Truncates rather than rounds, so 0.5 maps to 127; Clamp catches results pushed
            // outside 0..255 when S or V lie beyond 0..1.
            r = Clamp((int)(R * 255.0));
            g = Clamp((int)(G * 255.0));
            b = Clamp((int)(B * 255.0));
        }

        /// <summary>
        /// Clamp a value to 0-255
        /// </summary>
        public static int Clamp(int i)
        {
            if (i < 0) return 0;
            if (i > 255) return 255;
            return i;
        }
    }
}
