using System.Windows;
using System.Windows.Media;

namespace LORRAVIA
{
    /// <summary>
    /// Brushes that fill an area with a hatch pattern (lines, grids, bricks or a texture) in a
    /// line colour over a background colour, as hatched material properties are drawn.
    /// </summary>
    public static class HatchBrushes
    {
        /// <summary>
        /// Device-independent units (1/96 inch) per centimetre.
        /// </summary>
        private const double UNITS_PER_CM = 96.0 / 2.54;

        /// <summary>
        /// A frozen brush repeating one cell of the pattern. size is the side of the cell in
        /// centimetres on the screen; thickness is the width of the hatch lines in device-independent
        /// units. NONE gives a solid brush of the background colour.
        /// </summary>
        public static Brush GetHatchBrush(HatchedProperty.HatchStyles style, Color backColour, Color lineColour, double size, double thickness)
        {
            if (style == HatchedProperty.HatchStyles.NONE)
            {
                var solid = new SolidColorBrush(backColour);
                solid.Freeze();
                return solid;
            }

            double cell = size * UNITS_PER_CM;
            // The pattern is drawn in a 1 x 1 cell, so the pen width is given in cell units.
            var pen = new Pen(new SolidColorBrush(lineColour), thickness / cell);
            var lineBrush = new SolidColorBrush(lineColour);
            var pattern = new GeometryGroup();
            double rotation = 0;

            switch (style)
            {
                case HatchedProperty.HatchStyles.HORIZONTAL:
                    AddLine(pattern, 0, 0.5, 1, 0.5);
                    break;
                case HatchedProperty.HatchStyles.VERTICAL:
                    AddLine(pattern, 0.5, 0, 0.5, 1);
                    break;
                case HatchedProperty.HatchStyles.DOWN_DIAGONAL:
                    AddLine(pattern, 0, 0, 1, 1);
                    break;
                case HatchedProperty.HatchStyles.UP_DIAGONAL:
                    AddLine(pattern, 0, 1, 1, 0);
                    break;
                case HatchedProperty.HatchStyles.DIAGONAL_CROSS:
                    AddLine(pattern, 0, 0, 1, 1);
                    AddLine(pattern, 0, 1, 1, 0);
                    break;
                case HatchedProperty.HatchStyles.LARGE_GRID:
                    AddLine(pattern, 0, 0.5, 1, 0.5);
                    AddLine(pattern, 0.5, 0, 0.5, 1);
                    break;
                case HatchedProperty.HatchStyles.SMALL_GRID:
                    AddLine(pattern, 0, 0.25, 1, 0.25);
                    AddLine(pattern, 0, 0.75, 1, 0.75);
                    AddLine(pattern, 0.25, 0, 0.25, 1);
                    AddLine(pattern, 0.75, 0, 0.75, 1);
                    break;
                case HatchedProperty.HatchStyles.HORIZONTAL_BRICK:
                case HatchedProperty.HatchStyles.DIAGONAL_UP_BRICK:
                case HatchedProperty.HatchStyles.DIAGONAL_DOWN_BRICK:
                    // Two courses of bricks, the joints of the second offset by half a brick.
                    AddLine(pattern, 0, 0, 1, 0);
                    AddLine(pattern, 0, 0.5, 1, 0.5);
                    AddLine(pattern, 0, 0, 0, 0.5);
                    AddLine(pattern, 0.5, 0.5, 0.5, 1);
                    if (style == HatchedProperty.HatchStyles.DIAGONAL_UP_BRICK)
                        rotation = -45;
                    else if (style == HatchedProperty.HatchStyles.DIAGONAL_DOWN_BRICK)
                        rotation = 45;
                    break;
                case HatchedProperty.HatchStyles.VERTICAL_BRICK:
                    AddLine(pattern, 0, 0, 0, 1);
                    AddLine(pattern, 0.5, 0, 0.5, 1);
                    AddLine(pattern, 0, 0, 0.5, 0);
                    AddLine(pattern, 0.5, 0.5, 1, 0.5);
                    break;
                case HatchedProperty.HatchStyles.SOIL_TEXTURE:
                    // Short strokes and grains spread over the cell.
                    AddLine(pattern, 0.1, 0.2, 0.3, 0.2);
                    AddLine(pattern, 0.6, 0.6, 0.85, 0.6);
                    AddLine(pattern, 0.2, 0.8, 0.35, 0.8);
                    AddDot(pattern, 0.7, 0.15, 0.03);
                    AddDot(pattern, 0.45, 0.4, 0.03);
                    AddDot(pattern, 0.9, 0.9, 0.03);
                    break;
                case HatchedProperty.HatchStyles.SAND_TEXTURE:
                    AddDot(pattern, 0.15, 0.2, 0.04);
                    AddDot(pattern, 0.6, 0.1, 0.04);
                    AddDot(pattern, 0.4, 0.55, 0.04);
                    AddDot(pattern, 0.85, 0.45, 0.04);
                    AddDot(pattern, 0.2, 0.85, 0.04);
                    AddDot(pattern, 0.7, 0.8, 0.04);
                    break;
            }

            var drawing = new DrawingGroup();
            drawing.Children.Add(new GeometryDrawing(new SolidColorBrush(backColour), null, new RectangleGeometry(new Rect(0, 0, 1, 1))));
            drawing.Children.Add(new GeometryDrawing(lineBrush, pen, pattern));
            // Clipped to the cell so lines on its edges do not widen the tile.
            drawing.ClipGeometry = new RectangleGeometry(new Rect(0, 0, 1, 1));

            var brush = new DrawingBrush(drawing)
            {
                TileMode = TileMode.Tile,
                Viewbox = new Rect(0, 0, 1, 1),
                ViewboxUnits = BrushMappingMode.Absolute,
                Viewport = new Rect(0, 0, cell, cell),
                ViewportUnits = BrushMappingMode.Absolute,
            };
            if (rotation != 0)
                brush.Transform = new RotateTransform(rotation);
            brush.Freeze();
            return brush;
        }

        private static void AddLine(GeometryGroup pattern, double x1, double y1, double x2, double y2)
        {
            pattern.Children.Add(new LineGeometry(new Point(x1, y1), new Point(x2, y2)));
        }

        private static void AddDot(GeometryGroup pattern, double x, double y, double radius)
        {
            pattern.Children.Add(new EllipseGeometry(new Point(x, y), radius, radius));
        }
    }
}
