/*
 * Holds the settings for straight line elements grown from points: which way they point, whether
 * that way is reversed, and how long they are. Each setter raises a change notice with the old and
 * new value, but only when the value differs. PointCloudPatternGeometryNode.GetDirection reads
 * Orientation together with its matching inputs, and generate_start_and_end_locations scales the
 * resulting unit direction by Length.
 */
using devDept.Geometry;

namespace LORRAVIA
{
    public class LineElementProperty : PropertyChangedRaiser
    {
        /// <summary>
        /// Selects the rule GetDirection uses. NORMAL takes the piece's face normal. RADIAL points
        /// from RadialPoint to the location. TREND_PLUNGE converts the two angles. VECTOR, LocalX,
        /// LocalY and LocalZ all use the stored vector as given. The numeric values are set
        /// explicitly, so reordering the members does not change them.
        /// </summary>
        public enum OrientationType
        {
            [DescriptionWithFileLabel("Normal", "Normal")]
            NORMAL = 0,
            [DescriptionWithFileLabel("Radial", "Radial")]
            RADIAL = 1,
            [DescriptionWithFileLabel("Trend & Plunge", "TrendAndPlunge")]
            TREND_PLUNGE = 2,
            [DescriptionWithFileLabel("Vector", "Vector")]
            VECTOR = 3,
            [DescriptionWithFileLabel("LocalX", "LocalX")]
            LocalX = 4,
            [DescriptionWithFileLabel("LocalY", "LocalY")]
            LocalY = 5,
            [DescriptionWithFileLabel("LocalZ", "LocalZ")]
            LocalZ = 6
        }

        protected OrientationType _orientation;
        /// <summary>
        /// When true, GetDirection negates the direction after normalizing it, so lines grow the
        /// opposite way.
        /// </summary>
        protected bool _flipOrientation;

        /// <summary>
        /// Used only by RADIAL; while it is null, GetDirection falls back to its default (0,0,1).
        /// </summary>
        protected Point3D _radialPoint;

        /// <summary>
        /// Both angles are in degrees; GetDirection multiplies them by PI/180 before it builds the
        /// vector.
        /// </summary>
        protected double _trend;
        protected double _plunge;

        /// <summary>
        /// This field is public, so writes through it or its components raise none of the notices
        /// that VectorX, VectorY and VectorZ raise. It need not have unit length, because
        /// GetDirection normalizes a clone; a zero vector makes GetDirection return null.
        /// </summary>
        public Vector3D vector;

        /// <summary>
        /// Line length along the unit direction. For example, start (1,2,3), direction (0,0,1) and
        /// length 5 give the end (1,2,8).
        /// </summary>
        protected double _length;

        public LineElementProperty() : base()
        {
            this._orientation = OrientationType.NORMAL;
            this._flipOrientation = false;

            this._radialPoint = null;

            this._trend = 0;
            this._plunge = 0;
            this.vector = new Vector3D(0, 0, 0);

            // A nonzero default, so the below-1e-6 length check in
            // generate_start_and_end_locations does not suppress every line.
            this._length = 5;
        }

        /// <summary>
        /// Copies another instance, building new RadialPoint and vector objects so that in-place
        /// edits such as VectorX on one copy leave the other unchanged. With a null source no field
        /// is assigned, so the fields keep type defaults (NORMAL, length 0, null vector) instead of
        /// the parameterless constructor's values.
        /// </summary>
        public LineElementProperty(LineElementProperty other) : base()
        {
            if (other != null)
            {
                _orientation = other.Orientation;
                _flipOrientation = other.FlipOrientation;

                this._radialPoint = other.RadialPoint != null ? new Point3D(other.RadialPoint.X, other.RadialPoint.Y, other.RadialPoint.Z) : null;

                this._trend = other.Trend;
                this._plunge = other.Plunge;
                this.vector = other.vector != null ? new Vector3D(other.vector.X, other.vector.Y, other.vector.Z) : new Vector3D();

                this._length = other.Length;
            }
        }

        #region public properties
        public OrientationType Orientation
        {
            get
            {
                return _orientation;
            }
            set
            {
                if (_orientation != value)
                {
                    var oldValue = _orientation;
                    _orientation = value;
                    RaisePropertyChanged("Orientation", oldValue, value);
                }
            }
        }

        public bool FlipOrientation
        {
            get
            {
                return _flipOrientation;
            }
            set
            {
                if (_flipOrientation != value)
                {
                    var oldValue = _flipOrientation;
                    _flipOrientation = value;
                    RaisePropertyChanged("FlipOrientation", oldValue, value);
                }
            }
        }

        public Point3D RadialPoint
        {
            get
            {
                return _radialPoint;
            }
            set
            {
                if (_radialPoint != value)
                {
                    var oldValue = _radialPoint;
                    _radialPoint = value;
                    RaisePropertyChanged("RadialPoint", oldValue, value);
                }
            }
        }

        public double Trend
        {
            get
            {
                return _trend;
            }
            set
            {
                if (_trend != value)
                {
                    var oldVal = _trend;
                    _trend = value;
                    RaisePropertyChanged("Trend", oldVal, value);
                }
            }
        }

        public double Plunge
        {
            get
            {
                return _plunge;
            }
            set
            {
                if (_plunge != value)
                {
                    var oldVal = _plunge;
                    _plunge = value;
                    RaisePropertyChanged("Plunge", oldVal, value);
                }
            }
        }

        public double VectorX
        {
            get
            {
                return vector.X;
            }
            set
            {
                // Changes the vector object in place; the notice carries only this component's old
                // and new number, not whole vectors.
                if (vector.X != value)
                {
                    var oldVal = vector.X;
                    vector.X = value;
                    RaisePropertyChanged("VectorX", oldVal, value);
                }
            }
        }

        public double VectorY
        {
            get
            {
                return vector.Y;
            }
            set
            {
                if (vector.Y != value)
                {
                    var oldVal = vector.Y;
                    vector.Y = value;
                    RaisePropertyChanged("VectorY", oldVal, value);
                }
            }
        }

        public double VectorZ
        {
            get
            {
                return vector.Z;
            }
            set
            {
                if (vector.Z != value)
                {
                    var oldVal = vector.Z;
                    vector.Z = value;
                    RaisePropertyChanged("VectorZ", oldVal, value);
                }
            }
        }

        public double Length
        {
            get
            {
                return _length;
            }
            set
            {
                if (_length != value)
                {
                    var oldValue = _length;
                    _length = value;
                    RaisePropertyChanged("Length", oldValue, value);
                }
            }
        }
        #endregion
    }

}
