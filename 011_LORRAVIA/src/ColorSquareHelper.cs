using System.Windows;
using System.Windows.Media;

namespace LORRAVIA
{
    /// <summary>
    /// Small square icons showing a colour (a group's) or a material property's fill, hatch
    /// included, as the model tree shows them beside the names.
    /// </summary>
    public static class ColorSquareHelper
    {
        /// <summary>
        /// A size x size square filled with the property's colour, or with its hatch when it is a
        /// hatched property, outlined in grey.
        /// </summary>
        public static ImageSource GetColorSquareImageSource(PropertyData prop, int size)
        {
            Brush fill;
            if (prop is HatchedProperty hp)
            {
                // The hatch cell is made a quarter of the square, so the pattern shows in the icon.
                double cellCm = size / 4.0 * 2.54 / 96.0;
                fill = HatchBrushes.GetHatchBrush(hp.HatchStyle, hp.Colour, hp.HatchLineColour, cellCm, 1);
            }
            else
            {
                fill = new SolidColorBrush(prop.Colour);
            }
            return GetSquare(fill, size);
        }

        /// <summary>
        /// A size x size square of the colour, outlined in grey.
        /// </summary>
        public static ImageSource StaticGetColorSquareImageSource(Color colour, int size)
        {
            return GetSquare(new SolidColorBrush(colour), size);
        }

        private static ImageSource GetSquare(Brush fill, int size)
        {
            var outline = new Pen(Brushes.Gray, 1);
            var square = new GeometryDrawing(fill, outline, new RectangleGeometry(new Rect(0.5, 0.5, size - 1, size - 1)));
            var image = new DrawingImage(square);
            image.Freeze();
            return image;
        }
    }
}
