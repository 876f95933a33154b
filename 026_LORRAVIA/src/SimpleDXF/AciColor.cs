using System;

namespace SimpleDXF
{
    /// <summary>
    /// The AutoCAD Color Index (ACI) palette of DXF files.
    /// </summary>
    public static class AciColor
    {
        /// <summary>
        /// The colour of an index as a packed, opaque ARGB value (0xAARRGGBB). 1 to 9 are the
        /// standard colours; 10 to 249 run through 24 hues in steps of 15 degrees, each with five
        /// brightness levels, an even index fully saturated and an odd one pale; 250 to 255 are
        /// greys. Index 0 (by block) throws, since it names no colour.
        /// </summary>
        public static uint ACItoARGB(byte index)
        {
            switch (index)
            {
                case 0: throw new ArgumentOutOfRangeException(nameof(index), "ACI 0 is the colour of the block, not a colour.");
                case 1: return argb(255, 0, 0);
                case 2: return argb(255, 255, 0);
                case 3: return argb(0, 255, 0);
                case 4: return argb(0, 255, 255);
                case 5: return argb(0, 0, 255);
                case 6: return argb(255, 0, 255);
                case 7: return argb(255, 255, 255);
                case 8: return argb(128, 128, 128);
                case 9: return argb(192, 192, 192);
            }

            if (index >= 250)
            {
                byte grey = (byte)(51 + (index - 250) * 204 / 5);
                return argb(grey, grey, grey);
            }

            int hueStep = (index - 10) / 10;
            int shade = index % 10;
            double[] values = { 255, 204, 153, 127, 76 };
            double value = values[shade / 2];
            double saturation = shade % 2 == 0 ? 1.0 : 0.5;
            return fromHsv(hueStep * 15.0, saturation, value);
        }

        private static uint fromHsv(double hue, double saturation, double value)
        {
            double c = value * saturation;
            double x = c * (1.0 - Math.Abs((hue / 60.0) % 2.0 - 1.0));
            double m = value - c;
            double r, g, b;
            if (hue < 60.0) { r = c; g = x; b = 0.0; }
            else if (hue < 120.0) { r = x; g = c; b = 0.0; }
            else if (hue < 180.0) { r = 0.0; g = c; b = x; }
            else if (hue < 240.0) { r = 0.0; g = x; b = c; }
            else if (hue < 300.0) { r = x; g = 0.0; b = c; }
            else { r = c; g = 0.0; b = x; }
            return argb((byte)Math.Round(r + m), (byte)Math.Round(g + m), (byte)Math.Round(b + m));
        }

        private static uint argb(byte r, byte g, byte b)
        {
            return 0xFF000000u | ((uint)r << 16) | ((uint)g << 8) | b;
        }
    }
}
