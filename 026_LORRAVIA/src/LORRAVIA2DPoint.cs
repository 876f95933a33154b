using System;
using System.ComponentModel;

namespace LORRAVIA
{
    /// <summary>
    /// A location in the 2D model. Every change of its coordinates raises PropertyChanged for the
    /// coordinate and then PointGeometryChanged, so nodes holding the point can redraw.
    /// </summary>
    public class LORRAVIA2DPoint : LORRAVIA2DComparable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public RFCSenderEventHandler PointGeometryChanged;

        public LORRAVIA2DPoint() : this(0, 0) { }
        public LORRAVIA2DPoint(double x, double y) : base(x, y) { }
        public LORRAVIA2DPoint(LORRAVIA2DPoint other) : this(other.X, other.Y) { }
        public LORRAVIA2DPoint(System.Windows.Point point) : this(point.X, point.Y) { }

        /// <summary>
        /// A new point at negative infinity on both axes on each call.
        /// </summary>
        public static LORRAVIA2DPoint MinValue => new LORRAVIA2DPoint(double.NegativeInfinity, double.NegativeInfinity);

        /// <summary>
        /// A new point at positive infinity on both axes on each call.
        /// </summary>
        public static LORRAVIA2DPoint MaxValue => new LORRAVIA2DPoint(double.PositiveInfinity, double.PositiveInfinity);

        public override double X
        {
            get { return base.X; }
            set
            {
                if (base.X != value)
                {
                    base.X = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(X)));
                    PointGeometryChanged?.Invoke(this);
                }
            }
        }

        public override double Y
        {
            get { return base.Y; }
            set
            {
                if (base.Y != value)
                {
                    base.Y = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Y)));
                    PointGeometryChanged?.Invoke(this);
                }
            }
        }

        /// <summary>
        /// Moves the point to (x, y), raising the change events once.
        /// </summary>
        public void Set(double x, double y)
        {
            bool changed = base.X != x || base.Y != y;
            base.X = x;
            base.Y = y;
            if (changed)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(X)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Y)));
                PointGeometryChanged?.Invoke(this);
            }
        }

        public void Translate(LORRAVIA2DVector offset)
        {
            Set(X + offset.X, Y + offset.Y);
        }

        /// <summary>
        /// True when both coordinates differ by no more than epsilon; the default compares
        /// exactly.
        /// </summary>
        public bool IsEqualTo(LORRAVIA2DPoint other, double epsilon = 0.0)
        {
            return other != null && Math.Abs(X - other.X) <= epsilon && Math.Abs(Y - other.Y) <= epsilon;
        }

        public double DistanceTo(LORRAVIA2DPoint other)
        {
            return Math.Sqrt(DistanceToSquared(other));
        }

        public double DistanceToSquared(LORRAVIA2DPoint other)
        {
            return LORRAVIA2DComparableMath.DistanceToSquared(this, other);
        }

        public System.Windows.Point GetSystemPoint()
        {
            return new System.Windows.Point(X, Y);
        }

        /// <summary>
        /// The value copy does not follow later changes of this point.
        /// </summary>
        public LORRAVIA2DValuePoint GetValuePoint()
        {
            return new LORRAVIA2DValuePoint(this);
        }

        /// <summary>
        /// The midpoint of a and b.
        /// </summary>
        public static LORRAVIA2DPoint AverageOf(LORRAVIA2DPoint a, LORRAVIA2DPoint b)
        {
            return new LORRAVIA2DPoint((a.X + b.X) / 2.0, (a.Y + b.Y) / 2.0);
        }

        public static LORRAVIA2DPoint operator +(LORRAVIA2DPoint left, LORRAVIA2DVector right)
        {
            return LORRAVIA2DComparableMath.Add<LORRAVIA2DPoint, LORRAVIA2DVector, LORRAVIA2DPoint>(left, right);
        }

        public static LORRAVIA2DPoint operator +(LORRAVIA2DPoint left, LORRAVIA2DPoint right)
        {
            return LORRAVIA2DComparableMath.Add<LORRAVIA2DPoint, LORRAVIA2DPoint, LORRAVIA2DPoint>(left, right);
        }

        /// <summary>
        /// The coordinate difference, as a point.
        /// </summary>
        public static LORRAVIA2DPoint operator -(LORRAVIA2DPoint left, LORRAVIA2DPoint right)
        {
            return LORRAVIA2DComparableMath.Subtract<LORRAVIA2DPoint, LORRAVIA2DPoint, LORRAVIA2DPoint>(left, right);
        }

        public static LORRAVIA2DPoint operator /(LORRAVIA2DPoint left, double right)
        {
            return LORRAVIA2DComparableMath.Divide<LORRAVIA2DPoint, LORRAVIA2DPoint>(left, right);
        }

        public override object Clone()
        {
            // The copy has no listeners.
            return new LORRAVIA2DPoint(this);
        }
    }
}
