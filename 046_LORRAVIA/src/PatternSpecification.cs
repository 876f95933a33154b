/*
 * Holds the settings for a grid or path pattern: spacing and offset in two directions, row counts,
 * min and max bounds, and a UseSecondary flag. The spacing setters clamp their values so they
 * never fall below MinSpacing. Offsets, row counts and bounds are stored exactly as given.
 * truncate_offset reduces an offset by whole multiples of a spacing.
 */
using System;
using devDept.Geometry;

namespace LORRAVIA
{
    public class PatternSpecification
    {
        public enum PatternType { GRID = 0, PATH = 1 }

        /// <summary>
        /// Both spacing setters clamp to this lower limit, so setting a spacing of -2.5 stores 0.
        /// </summary>
        public const double MinSpacing = 0.0;
        private double _horizontal_spacing = 1.0;
        public double HorizontalSpacing
        {
            get { return _horizontal_spacing; }
            set
            {
                _horizontal_spacing = value;
                if (_horizontal_spacing < PatternSpecification.MinSpacing)
                {
                    _horizontal_spacing = PatternSpecification.MinSpacing;
                }
            }
        }

        private double _vertical_spacing = 1.0;
        public double VerticalSpacing
        {
            get { return _vertical_spacing; }
            set
            {
                _vertical_spacing = value;
                if (_vertical_spacing < PatternSpecification.MinSpacing)
                {
                    _vertical_spacing = PatternSpecification.MinSpacing;
                }
            }
        }

        private double _horizontal_offset;
        public double HorizontalOffset
        {
            get { return _horizontal_offset; }
            set
            {
                _horizontal_offset = value;
            }
        }

        private double _vertical_offset;
        public double VerticalOffset
        {
            get { return _vertical_offset; }
            set
            {
                _vertical_offset = value;
            }
        }

        /// <summary>
        /// Removes whole multiples of spacing when offset is larger than spacing in magnitude. The
        /// int cast truncates toward zero, so the sign of offset is kept: 7.5 with spacing 2 gives
        /// steps 3 and a result of 1.5, and -7.5 gives -1.5. An offset no larger than the spacing
        /// in magnitude is returned unchanged, so 2 with spacing 2 stays 2.
        /// </summary>
        private double truncate_offset(double offset, double spacing)
        {
            double result = offset;
            if (Math.Abs(offset) > Math.Abs(spacing))
            {
                int steps = (int)(offset / spacing);
                result = offset - steps * spacing;
            }
            return result;
        }

        int _horizontal_rows = -1;
        public int HorizontalRows
        {
            get { return _horizontal_rows;}
            set { _horizontal_rows = value; }
        }

        int _vertical_rows = -1;
        public int VerticalRows
        {
            get { return _vertical_rows; }
            set { _vertical_rows = value; }
        }

        /// <summary>
        /// Both pairs of bounds default to the full infinite range.
        /// </summary>
        public double HorizontalMin = Double.NegativeInfinity;
        public double HorizontalMax = Double.PositiveInfinity;

        public double VerticalMin = Double.NegativeInfinity;
        public double VerticalMax = Double.PositiveInfinity;

        public PatternType Type = PatternType.PATH;

        private bool _use_secondary = false;
        public bool UseSecondary
        {
            get { return _use_secondary; }
            set { _use_secondary = value; }
        }
    }
}
