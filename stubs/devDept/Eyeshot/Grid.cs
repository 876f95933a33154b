// Stand-in for devDept.Eyeshot.Grid (outside library not served by any registry): a viewport's grid as plain state (extent, step, plane, colours); it is never drawn.
using System.Drawing;
using devDept.Geometry;

namespace devDept.Eyeshot
{

    public class Grid
    {
        public Grid()
        {
            Min = new Point2D(-100, -100);
            Max = new Point2D(100, 100);
            Step = 10;
            Plane = Plane.XY;
            Visible = true;
            MajorLinesEvery = 10;
            LineColor = Color.Gray;
            MajorLineColor = Color.DimGray;
        }

        public Grid(Point3D min, Point3D max, double step, Plane plane, Color lineColor, Color colorAxisX, Color colorAxisY,
            bool autoSize, bool visible, bool alwaysBehind, bool autoStep, int majorLinesEvery, int maxNumberOfLines, int minNumberOfLines,
            Color majorLineColor, Color fillColor, bool lighting)
        {
            Min = min;
            Max = max;
            Step = step;
            Plane = plane;
            LineColor = lineColor;
            ColorAxisX = colorAxisX;
            ColorAxisY = colorAxisY;
            AutoSize = autoSize;
            Visible = visible;
            AlwaysBehind = alwaysBehind;
            AutoStep = autoStep;
            MajorLinesEvery = majorLinesEvery;
            MaxNumberOfLines = maxNumberOfLines;
            MinNumberOfLines = minNumberOfLines;
            MajorLineColor = majorLineColor;
            FillColor = fillColor;
            Lighting = lighting;
        }

        public Point2D Min { get; set; }

        public Point2D Max { get; set; }

        public double Step { get; set; }

        public Plane Plane { get; set; }

        public bool Visible { get; set; }

        public bool AutoSize { get; set; }

        public bool AutoStep { get; set; }

        public bool AlwaysBehind { get; set; }

        public bool Lighting { get; set; }

        public int MajorLinesEvery { get; set; }

        public int MaxNumberOfLines { get; set; }

        public int MinNumberOfLines { get; set; }

        public Color LineColor { get; set; }

        public Color MajorLineColor { get; set; }

        public Color ColorAxisX { get; set; }

        public Color ColorAxisY { get; set; }

        public Color FillColor { get; set; }
    }
}
