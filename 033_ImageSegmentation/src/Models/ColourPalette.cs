/*
 * Builds an ordered list of ColourInfo entries, either from a bitmap's distinct pixel colours or
 * from a dictionary keyed by position, for display. Loaders append without clearing, so repeated
 * calls accumulate entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using Color = System.Drawing.Color;

namespace ImageSegmentation.Models
{
    public class ColourPalette
    {

        public readonly List<ColourInfo> colours;

        public ColourPalette()
        {
            colours = new List<ColourInfo>();
        }

        public void BitmapPalette(System.Drawing.Bitmap image)
        {
            Mat matImage = image.ToMat();

            List<(int, int, int)> colorList = new List<(int, int, int)>();

            // Format of data in OpenCVSharp is different than excepted; Needs manual Iteration
            for (int index = 0; index < (matImage.Width*matImage.Height); index++)
            {
                // OpenCV holds pixels in blue, green, red channel order, hence the tuple order
                // here and the swap when building ColourInfo.
                Vec3b color = matImage.At<Vec3b>(0, index);
                (int blue, int green, int red) = (color.Item0, color.Item1, color.Item2);

                // Linear search keeps only the first occurrence, so colours stay in first-seen
                // order.
                if(!colorList.Contains((blue, green, red)))
                {
                    colorList.Add((blue, green, red));
                    colours.Add(new ColourInfo(red, green, blue));
                }
            }
        }

        public void BitmapPalette(Dictionary<int, Color> indexToColor)
        {
            Color[] cInOrder = new Color[indexToColor.Count];
            foreach (KeyValuePair<int, Color> cInfo in indexToColor)
            {
                // Keys serve as array slots, so they must run from 0 to Count-1; with three
                // entries, a key of 3 throws.
                cInOrder[cInfo.Key] = cInfo.Value;
            }

            foreach (Color color in cInOrder)
            {
                (int blue, int green, int red) = (color.B, color.G, color.R);
                colours.Add(new ColourInfo(red, green, blue));
            }
        }

        public IEnumerable<ColourInfo> GetColorsForUI()
        {
            return colours;
        }

        public void AddColorToList(int r, int g, int b)
        {
            colours.Add(new ColourInfo(r, g, b));
        }
    }
}
