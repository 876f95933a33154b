/*
 * Stores pattern settings for a line element property. For each of two directions it keeps a
 * spacing, a row count, a flag for whether that row count is used, an offset and a two-value
 * range. Every setter stores the new value and calls RaisePropertyChanged with the property name,
 * the old value and the new value, but only when the value differs, so setting the same value
 * again reports nothing. The copy constructor writes fields directly and raises no notifications.
 * The default constructor sets both ranges through their properties.
 */
using System;

namespace LORRAVIA
{
    public class PatternedLineElementProperty : LineElementProperty
    {
        #region members
        protected double _horizontalSpacing;
        protected int _horizontal_rows;
        protected bool _use_horizontal_rows;

        protected double _verticalSpacing;
        protected int _vertical_rows;
        protected bool _use_vertical_rows;

        protected double _horizontal_offset;
        protected double _vertical_offset;

        /// <summary>
        /// Each range holds a pair whose first item defaults to negative infinity and whose second
        /// item defaults to positive infinity.
        /// </summary>
        protected Tuple<double, double> _horizontal_range;
        protected Tuple<double, double> _vertical_range;
#endregion
        /// <summary>
        /// Defaults in both directions are spacing 1.0, offset 0.0 and 10 rows, with row use off.
        /// The ranges are assigned through the properties rather than the fields, so each
        /// assignment raises a change notification from null to the infinite pair.
        /// </summary>
        public PatternedLineElementProperty() : base()
        {
            _horizontalSpacing = 1.0;
            _use_horizontal_rows = false;
            _horizontal_rows = 10;
            _horizontal_offset = 0.0;
            _verticalSpacing = 1.0;
            _use_vertical_rows = false;
            _vertical_rows = 10;
            _vertical_offset = 0.0;
            HorizontalRange = new Tuple<double, double>(Double.NegativeInfinity, Double.PositiveInfinity);
            VerticalRange = new Tuple<double, double>(Double.NegativeInfinity, Double.PositiveInfinity);
        }

        /// <summary>
        /// Reads the other instance's getters into the fields, so no change notification is raised.
        /// The range tuples are shared by reference with other, but Tuple items are read-only, so
        /// neither instance can alter the shared bounds.
        /// </summary>
        public PatternedLineElementProperty(PatternedLineElementProperty other) : base(other)
        {
            _horizontalSpacing = other.HorizontalSpacing;
            _use_horizontal_rows = other.UseHorizontalRows;
            _horizontal_rows = other.HorizontalRows;
            _horizontal_offset = other.HorizontalOffset;
            _verticalSpacing = other.VerticalSpacing;
            _use_vertical_rows = other.UseVerticalRows;
            _vertical_rows = other.VerticalRows;
            _vertical_offset = other.VerticalOffset;
            _horizontal_range = other.HorizontalRange;
            _vertical_range = other.VerticalRange;
        }

        public double HorizontalSpacing
        {
            get { return _horizontalSpacing; }
            set 
            {
                // This is an exact floating-point comparison, so any difference, however small,
                // counts as a change and raises a notification.
                if (_horizontalSpacing != value)
                {
                    double old = _horizontalSpacing;
                    _horizontalSpacing = value;
                    this.RaisePropertyChanged("HorizontalSpacing", old, value);
                }
            }
        }

        public int HorizontalRows
        {
            get { return _horizontal_rows; }
            set
            {
                if (_horizontal_rows != value)
                {
                    int old = _horizontal_rows;
                    _horizontal_rows = value;
                    this.RaisePropertyChanged("HorizontalRows", old, value);
                }
            }
        }

        public bool UseHorizontalRows
        {
            get { return _use_horizontal_rows; }
            set
            {
                // The old value is read before the check. When the value is unchanged, nothing is
                // written and nothing is raised.
                var old = _use_horizontal_rows;
                if (_use_horizontal_rows != value)
                {
                    _use_horizontal_rows = value;
                    this.RaisePropertyChanged("UseHorizontalRows", old, value);
                }
            }
        }

        public double VerticalSpacing
        {
            get { return _verticalSpacing; }
            set 
            {
                if (_verticalSpacing != value)
                {
                    double old = _verticalSpacing;
                    _verticalSpacing = value;
                    this.RaisePropertyChanged("VerticalSpacing", old, value);
                }
            }
        }

        public int VerticalRows
        {
            get { return _vertical_rows; }
            set
            {
                if (_vertical_rows != value)
                {
                    int old = _vertical_rows;
                    _vertical_rows = value;
                    this.RaisePropertyChanged("VerticalRows", old, value);
                }
            }
        }

        public bool UseVerticalRows
        {
            get { return _use_vertical_rows; }
            set
            {
                var old = _use_vertical_rows;
                if (_use_vertical_rows != value)
                {
                    _use_vertical_rows = value;
                    this.RaisePropertyChanged("UseVerticalRows", old, value);
                }
            }
        }

        public double HorizontalOffset
        {
            get { return _horizontal_offset; }
            set
            {
                if (_horizontal_offset != value)
                {
                    double old = _horizontal_offset;
                    _horizontal_offset = value;
                    this.RaisePropertyChanged("HorizontalOffset", old, value);
                }
            }
        }
        
        public double VerticalOffset
        {
            get { return _vertical_offset; }
            set
            {
                if (_vertical_offset != value)
                {
                    double old = _vertical_offset;
                    _vertical_offset = value;
                    this.RaisePropertyChanged("VerticalOffset", old, value);
                }
            }
        }

        public Tuple<double, double> HorizontalRange
        {
            get { return _horizontal_range; }
            set
            {
                // Tuple is a reference type without an overloaded != operator, so this compares
                // references. Assigning a new Tuple with the same bounds still counts as a change
                // and raises a notification.
                if (_horizontal_range != value)
                {
                    Tuple<double, double> old = _horizontal_range;
                    _horizontal_range = value;
                    this.RaisePropertyChanged("HorizontalRange", old, value);
                }
            }
        }

        public Tuple<double, double> VerticalRange
        {
            get { return _vertical_range; }
            set
            {
                // This uses the same reference comparison as HorizontalRange, so an equal but
                // distinct Tuple also raises a notification.
                if (_vertical_range != value)
                {
                    Tuple<double, double> old = _vertical_range;
                    _vertical_range = value;
                    this.RaisePropertyChanged("VerticalRange", old, value);
                }
            }
        }
}
}
