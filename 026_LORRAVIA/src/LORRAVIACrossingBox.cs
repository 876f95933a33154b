/*
 * Tests segments and points against one axis-aligned box, with Top above Bottom. In crossing mode
 * LineCrosses runs Cohen–Sutherland clipping and returns true when any part of the segment lies in
 * the box. In window mode both endpoints must lie in the box, edges included. The point and
 * rectangle tests use the same box.
 */
namespace LORRAVIA
{
    public class LORRAVIACrossingBox
    {
        public LORRAVIACrossingBox(LORRAVIA2DRect boxToCross, bool lineMustBeContained = false)
        {
            _box = boxToCross;
            // The default false gives crossing mode; true gives window mode.
            _crossingType = !lineMustBeContained;
        }
        public void UseWindow()
        {
            _crossingType = false;
        }
        public void UseCrossing()
        {
            _crossingType = true;
        }
        public bool LineCrosses(LORRAVIA2DPoint pt1, LORRAVIA2DPoint pt2)
        {
            double x1 = pt1.X;
            double y1 = pt1.Y;
            double x2 = pt2.X;
            double y2 = pt2.Y;

            if (_crossingType)
            {
                bool inside = false;
                while (true)
                {
                    bool[] outcodes1;
                    outcodes(x1, y1, out outcodes1, _box);
                    bool[] outcodes2;
                    outcodes(x2, y2, out outcodes2, _box);

                    // Both endpoints lie beyond the same edge, so the segment cannot reach the box
                    // and the loop ends with inside still false.
                    if (rejectCheck(outcodes1, outcodes2))
                    {
                        break;
                    }
                    // Both endpoints inside, with no flags set, means the remaining piece lies in
                    // the box.
                    inside = acceptCheck(outcodes1, outcodes2);
                    if (inside)
                    {
                        break;
                    }
                    if (!outcodes1[0] || !outcodes1[1] || !outcodes1[2] || !outcodes1[3])
                    {
                        swap(ref outcodes1, ref outcodes2, ref x1, ref y1, ref x2, ref y2);
                    }
                    // Moves point 1 along the segment onto the edge it lies beyond. For (0,-5) to
                    // (10,5) against Bottom 0, x1 = 0 + 10*5/10 = 5 and y1 = 0. The divisor is
                    // never zero here: equal y values with point 1 below would put point 2 below
                    // too, which rejectCheck has already caught.
                    if (outcodes1[0])
                    {
                        x1 = x1 + (x2 - x1) * (1.0 * (_box.Bottom - y1)) / (1.0 * (y2 - y1));
                        y1 = _box.Bottom;
                    }
                    else if (outcodes1[1])
                    {
                        x1 = x1 + (x2 - x1) * (1.0 * (_box.Top - y1)) / (1.0 * (y2 - y1));
                        y1 = _box.Top;
                    }
                    else if (outcodes1[2])
                    {
                        y1 = y1 + (y2 - y1) * (1.0 * (_box.Right - x1)) / (1.0 * (x2 - x1));
                        x1 = _box.Right;
                    }
                    else if (outcodes1[3])
                    {
                        y1 = y1 + (y2 - y1) * (1.0 * (_box.Left - x1)) / (1.0 * (x2 - x1));
                        x1 = _box.Left;
                    }
                }
                // False when the loop ended through rejection.
                return inside;
            }
            else
            {
                // Inclusive bounds here, unlike IsPointInsideBox, so a segment lying on an edge
                // counts as contained.
                if (pt1.X >= _box.Left && pt1.X <= _box.Right && pt2.X >= _box.Left && pt2.X <= _box.Right &&
                pt1.Y <= _box.Top && pt1.Y >= _box.Bottom && pt2.Y <= _box.Top && pt2.Y >= _box.Bottom)
                {
                    return true;
                }
            }
            return false;
        }
        public bool IsPointInsideBox(LORRAVIA2DPoint point)
        {
            return IsPointInsideBox(point, _box);
        }
        public static bool IsPointInsideBox(LORRAVIA2DPoint point, LORRAVIA2DRect box)
        {
            // Strict comparisons, so a point exactly on an edge is outside.
            return point.X > box.Left &&
                   point.X < box.Right &&
                   point.Y > box.Bottom &&
                   point.Y < box.Top;
        }
        public bool DoesRectOverlap(LORRAVIA2DRect rect)
        {
            return _box.DoesRectOverlap(rect);
        }
        public bool DoesRectCompletelyContain(LORRAVIA2DRect rect)
        {
            return _box.DoesRectCompletelyContain(rect);
        }
        private void outcodes(double x, double y, out bool[] codes, LORRAVIA2DRect box)
        {
            // Flags: 0 is below Bottom, 1 above Top, 2 right of Right, 3 left of Left. A point can
            // set at most one flag per axis.
            codes = new bool[4];
            if (y < box.Bottom)
                codes[0] = true;
            if (y > box.Top)
                codes[1] = true;
            if (x > box.Right)
                codes[2] = true;
            if (x < box.Left)
                codes[3] = true;
        }
        private bool acceptCheck(bool[] outCodes1, bool[] outCodes2)
        {
            for (int i = 0; i < 4; i++)
                if (outCodes1[i] || outCodes2[i])
                    return false;
            return true;
        }
        private bool rejectCheck(bool[] outCodes1, bool[] outCodes2)
        {
            for (int i = 0; i < 4; i++)
                if (outCodes1[i] && outCodes2[i])
                    return true;
            return false;
        }

        /// <summary>
        /// Swaps the coordinates and the flag contents in place, so the caller's arrays stay the
        /// same objects.
        /// </summary>
        private void swap(ref bool[] outCodes1, ref bool[] outCodes2, ref double x1, ref double y1, ref double x2, ref double y2)
        {
            double tempx = x1;
            double tempy = y1;
            x1 = x2;
            y1 = y2;
            x2 = tempx;
            y2 = tempy;

            bool[] tempOut = new bool[] { outCodes1[0], outCodes1[1], outCodes1[2], outCodes1[3] };
            outCodes1[0] = outCodes2[0];
            outCodes1[1] = outCodes2[1];
            outCodes1[2] = outCodes2[2];
            outCodes1[3] = outCodes2[3];

            outCodes2[0] = tempOut[0];
            outCodes2[1] = tempOut[1];
            outCodes2[2] = tempOut[2];
            outCodes2[3] = tempOut[3];
        }
        private readonly LORRAVIA2DRect _box;
        /// <summary>
        /// True means crossing mode, false means window mode.
        /// </summary>
        private bool _crossingType;
    }
}
