/*
 * Represents a line direction in 3D, given either as a vector or as trend and plunge angles, and
 * keeps the two forms in step. Vector and component setters recompute the stored degree angles
 * through toTrendPlunge. The angle setters rebuild the vector through the static toVector. The two
 * conversions are inverses, with trend measured clockwise from +Y and plunge positive downward.
 * Changes raise property-changed events for the dependent display values, the state round-trips
 * through XML and a binary stream, and buildTree exposes whichever inputs match DirectionType.
 */
using devDept.Geometry;
using System;
using System.ComponentModel;
using System.Linq;

namespace LORRAVIA
{
	public class LinearDirection : PropertyChangedRaiser, IXMLConvertible, ISerialHierarchicalConvertible, IRFCProperty
	{
		#region Members

		/// <summary>
		/// Direction in model coordinates; the angle setters leave it at unit length, but the
		/// Vector setter and fromVector store whatever length they are given.
		/// </summary>
		Vector3D _vector;
		/// <summary>
		/// Trend and plunge are held in degrees; the Trend and Plunge properties convert to and
		/// from radians on every access.
		/// </summary>
		double deg_trend;
		double deg_plunge;
		bool flip_direction;
		/// <summary>
		/// Chooses which inputs buildTree exposes; it does not change how the vector and angles are
		/// stored or derived.
		/// </summary>
		LinearDirectionType _directionType = LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE;

		#endregion Members

		#region Constructors

		/// <summary>
		/// Angles are in degrees; they are stored first, then read back through Trend and Plunge as
		/// radians to build the unit vector, so (90, 0) gives (1, 0, 0).
		/// </summary>
		public LinearDirection(double deg_trend_, double deg_plunge_)
		{
			_vector = new Vector3D(0, 0, -1);
			deg_plunge = deg_plunge_;
			deg_trend = deg_trend_;
			flip_direction = false;
			fromTrendPlunge(Trend, Plunge);
		}

		/// <summary>
		/// Straight down: trend 0 and plunge 90 degrees match the vector (0, 0, -1) without going
		/// through toVector.
		/// </summary>
		public LinearDirection()
		{
			_vector = new Vector3D(0, 0, -1);
			deg_plunge = 90;
			deg_trend = 0;
			flip_direction = false;
		}

		public LinearDirection(LinearDirection other)
		{
			// A fresh vector is allocated so copyFrom copies components into it and the two
			// objects never share one vector instance.
			_vector = new Vector3D();
			copyFrom(other);
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Copies component by component into this object's own vector rather than taking other's
		/// instance, and raises no change events.
		/// </summary>
		public void copyFrom(LinearDirection other)
		{
			_directionType = other._directionType;
			_vector.X = other._vector.X;
			_vector.Y = other._vector.Y;
			_vector.Z = other._vector.Z;
			deg_plunge = other.deg_plunge;
			deg_trend = other.deg_trend;
			flip_direction = other.flip_direction;
		}

		#endregion Methods

		#region Properties

		[DisplayProperty("Defined By", "DirectionType")]
		[ComboProperty(typeof(LinearDirectionType))]
		[ResettingProperty]
		[DisplayName("Type")]
		[SearchableProperty(true, true)]
		public LinearDirectionType DirectionType
		{
			get { return _directionType; }
			set
			{
				// Only the input mode changes; events are still raised for every value-bearing
				// property even though their values stay the same.
				if (_directionType != value)
				{
					LinearDirectionType old = _directionType;
					_directionType = value;
					RaisePropertyChanged("DirectionType", old, value, null);
					RaisePropertyChanged("X");
					RaisePropertyChanged("Y");
					RaisePropertyChanged("Z");
					RaisePropertyChanged("Trend");
					RaisePropertyChanged("Plunge");
					RaisePropertyChanged("normalized_text");
				}
			}
		}

		[DisplayProperty("Vector", "Vector")]
		public Vector3D Vector
		{
			// Returns the stored instance itself, not a copy; the angle setters replace that
			// instance, so a reference obtained here earlier stops tracking later changes.
			get
			{
				_vector.X = X;
				_vector.Y = Y;
				_vector.Z = Z;
				return _vector;
			}
			set
			{
				// Compares exact components, then chops tiny components to zero before deriving
				// the angles, so (1, 0, 0) gives trend 90 and plunge 0 degrees. A zero vector is
				// accepted here and yields 0 and 0 degrees.
				if (_vector.X != value.X || _vector.Y != value.Y || _vector.Z != value.Z)
				{
					_vector.X = ChoptoZero(value.X);
					_vector.Y = ChoptoZero(value.Y);
					_vector.Z = ChoptoZero(value.Z);
					Vector2D asTrendPlunge = toTrendPlunge();
					deg_trend = asTrendPlunge.X / Math.PI * 180;
					deg_plunge = asTrendPlunge.Y / Math.PI * 180;
					RaisePropertyChanged("Vector");
					RaisePropertyChanged("X");
					RaisePropertyChanged("Y");
					RaisePropertyChanged("Z");
					RaisePropertyChanged("Trend");
					RaisePropertyChanged("Plunge");
					RaisePropertyChanged("normalized_text");
				}
			}
		}

		public double X
		{
			get { return _vector.X; }
			set
			{
				if (_vector.X != value)
				{
                    // The old vector and angles are captured first so the Trend, Plunge and Vector
                    // events can carry before-and-after values.
                    Vector3D oldVector = new Vector3D(_vector.X, _vector.Y, _vector.Z);
                    Vector2D oldTrendPlunge = toTrendPlunge();
                    // The change is dropped if it would leave every component at zero, because
                    // such a vector has no direction; for example, with (1, 0, 0), setting X to 0
                    // is rejected.
                    if (ChoptoZero(Y) != 0 || ChoptoZero(Z) != 0 || ChoptoZero(value) != 0)
                    {
                        _vector.X = ChoptoZero(value);
                        Vector2D newTrendPlunge = toTrendPlunge();
                        // this is unusual, typically assigning a property to another property is a no-no
                        // but, in this case we are keeping the trend plunge values in sync with the vector values
                        deg_trend = newTrendPlunge.X / Math.PI * 180;
                        deg_plunge = newTrendPlunge.Y / Math.PI * 180;

                        // Trend and Plunge events carry radians, while the stored fields just set
                        // are in degrees.
                        RaisePropertyChanged("Trend", oldTrendPlunge.X, newTrendPlunge.X);
                        RaisePropertyChanged("Plunge", oldTrendPlunge.Y, newTrendPlunge.Y);
                        RaisePropertyChanged("Vector", oldVector, _vector);
                        RaisePropertyChanged("X", oldVector.X, _vector.X);
                        RaisePropertyChanged("DegTrend");
                        RaisePropertyChanged("DegPlunge");
                        RaisePropertyChanged("normalized_text");
                    }
				}
			}
		}

		public double Y
		{
			get { return _vector.Y; }
			set
			{
				if (_vector.Y != value)
				{
                    Vector3D oldVector = new Vector3D(_vector.X, _vector.Y, _vector.Z);
                    Vector2D oldTrendPlunge = toTrendPlunge();
                    // Same all-zero guard as X, checked against the incoming Y.
                    if (ChoptoZero(value) != 0 || ChoptoZero(Z) != 0 || ChoptoZero(X) != 0)
                    {
                        _vector.Y = ChoptoZero(value);
                        Vector2D newTrendPlunge = toTrendPlunge();
                        // this is unusual, typically assigning a property to another property is a no-no
                        // but, in this case we are keeping the trend plunge values in sync with the vector values
                        deg_trend = newTrendPlunge.X / Math.PI * 180;
                        deg_plunge = newTrendPlunge.Y / Math.PI * 180;

                        RaisePropertyChanged("Trend", oldTrendPlunge.X, newTrendPlunge.X);
                        RaisePropertyChanged("Plunge", oldTrendPlunge.Y, newTrendPlunge.Y);
                        RaisePropertyChanged("Vector", oldVector, _vector);
                        RaisePropertyChanged("Y", oldVector.Y, _vector.Y);
                        RaisePropertyChanged("DegTrend");
                        RaisePropertyChanged("DegPlunge");
                        RaisePropertyChanged("normalized_text");
                    }
				}
			}
		}

		public double Z
		{
			get { return _vector.Z; }
			set
			{
				if (_vector.Z != value)
				{
                    Vector3D oldVector = new Vector3D(_vector.X, _vector.Y, _vector.Z);
                    Vector2D oldTrendPlunge = toTrendPlunge();
                    // Same all-zero guard as X, checked against the incoming Z.
                    if (ChoptoZero(Y) != 0 || ChoptoZero(value) != 0 || ChoptoZero(X) != 0)
                    {
                        _vector.Z = ChoptoZero(value);
                        Vector2D newTrendPlunge = toTrendPlunge();
                        // this is unusual, typically assigning a property to another property is a no-no
                        // but, in this case we are keeping the trend plunge values in sync with the vector values
                        deg_trend = newTrendPlunge.X / Math.PI * 180;
                        deg_plunge = newTrendPlunge.Y / Math.PI * 180;

                        RaisePropertyChanged("Trend", oldTrendPlunge.X, newTrendPlunge.X);
                        RaisePropertyChanged("Plunge", oldTrendPlunge.Y, newTrendPlunge.Y);
                        RaisePropertyChanged("Vector", oldVector, _vector);
                        RaisePropertyChanged("Z", oldVector.Z, _vector.Z);
                        RaisePropertyChanged("DegTrend");
                        RaisePropertyChanged("DegPlunge");
                        RaisePropertyChanged("normalized_text");
                    }
                }
			}
		}

		/// <summary>
		/// Radians view of deg_trend. The setter rebuilds the vector from both angles through
		/// toVector, replacing the instance, and raises no events; DegTrend does the notifying.
		/// </summary>
		public double Trend
		{
			get { return deg_trend * Math.PI / 180.0; }
			set
			{
				deg_trend = (value / Math.PI) * 180;
				_vector = toVector(Trend, Plunge);
			}
		}

        [DisplayProperty("Trend", "(-inf,inf)", LORRAVIA.Unit.UnitType.ANGLE, "DegTrend")]
		public double DegTrend
		{
			get { return deg_trend; }
			set
			{
				// deg_trend is assigned first, then Trend stores the same angle again and rebuilds
				// the vector; for example, 90 with plunge 0 gives (1, 0, 0).
				if (value != deg_trend)
				{
					deg_trend = value;
					Trend = (value * Math.PI / 180.0);
					RaisePropertyChanged("X");
					RaisePropertyChanged("Y");
					RaisePropertyChanged("Z");
					RaisePropertyChanged("Trend");
					RaisePropertyChanged("Plunge");
					RaisePropertyChanged("normalized_text");
					RaisePropertyChanged("Vector");
					RaisePropertyChanged("DegTrend", deg_trend);
				}
			}
		}

		/// <summary>
		/// Radians, positive downward; like Trend, the setter rebuilds the vector and raises no
		/// events.
		/// </summary>
		public double Plunge
		{
			get { return deg_plunge * Math.PI / 180.0; }
			set
			{
				deg_plunge = ((value / Math.PI) * 180);
				_vector = toVector(Trend, Plunge);
			}
		}

		/// <summary>
		/// Plunge shifted by 90 degrees: a plunge of 0 reads as 90, and setting 120 stores a plunge
		/// of 30 through DegPlunge.
		/// </summary>
		public double convertedDegPlunge
		{
			get
			{
				return DegPlunge + 90;
			}
			set
			{
				DegPlunge = value - 90;
			}
		}
		[DisplayProperty("Plunge", "(-inf,inf)",LORRAVIA.Unit.UnitType.ANGLE, "DegPlunge")]
		public double DegPlunge
		{
			get { return deg_plunge; }
			set
			{
				if (value != deg_plunge)
				{
					deg_plunge = value;
					Plunge = value * Math.PI / 180.0;
					RaisePropertyChanged("X");
					RaisePropertyChanged("Y");
					RaisePropertyChanged("Z");
					RaisePropertyChanged("Trend");
					RaisePropertyChanged("Plunge");
					RaisePropertyChanged("normalized_text");
					RaisePropertyChanged("Vector");
					RaisePropertyChanged("DegPlunge", deg_plunge);
				}
			}
		}

		public bool FlipDirection
		{
			get { return flip_direction; }
			// Only the flag changes; the vector and angles stay as they are, though the same
			// dependent events are raised.
			set
			{
				if (flip_direction != value)
				{
					flip_direction = value;
					RaisePropertyChanged("X");
					RaisePropertyChanged("Y");
					RaisePropertyChanged("Z");
					RaisePropertyChanged("Trend");
					RaisePropertyChanged("Plunge");
					RaisePropertyChanged("normalized_text");
					RaisePropertyChanged("Vector");
					RaisePropertyChanged("FlipDirection");
				}
			}
		}

		#endregion Properties

		#region Functions

		/// <summary>
		/// Values whose magnitude is below the threshold become exactly 0, clearing trig residue
		/// such as cos(pi/2) of about 6e-17 so that components compare equal to zero.
		/// </summary>
		public static double ChoptoZero(double input)
		{
			if (Math.Abs(input) < 0.000000014901161193847656)
			{
				return 0;
			}
			return input;
		}

		/// <summary>
		/// trend is the direction of the linear direction, clockwise from +y, radians
		/// plunge is the angle down from the horizontal plane, positive downward: radians
		/// </summary>
		public Vector2D toTrendPlunge()
		{
			Vector3D vec = new Vector3D(_vector.X, _vector.Y, _vector.Z);
			return (toTrendPlunge(vec.X, vec.Y, vec.Z));
		}

		/// <summary>
		/// A zero vector returns (0, 0). Otherwise the vector is normalized, plunge is asin(-z) so
		/// that a downward z gives positive plunge, and trend is atan2(x, y) in (-pi, pi]; for
		/// example, (-1, 0, 0) gives trend -pi/2, not 3pi/2. Result X holds trend and Y holds
		/// plunge.
		/// </summary>
		public static Vector2D toTrendPlunge(double x, double y, double z)
		{
			Vector2D trendPlungeVector = new Vector2D();
			if (x == 0 && y == 0 && z == 0)
				return trendPlungeVector;
			double length = Math.Sqrt(x * x + y * y + z * z);
			double nx = x / length;
			double ny = y / length;
			double nz = z / length;
			trendPlungeVector.Y = Math.Asin((-nz));
			// edge case for vertical vector, (after we normalize
			// sin and cos functions have rounding errors,trend is indeterminate for vertical vectors, anyway, set trend to zero
			if (Math.Abs((Math.Abs(trendPlungeVector.Y) - Math.PI / 2)) < 0.000000014901161193847656)
			{
				trendPlungeVector.X = 0;
			}
			else
			{
				trendPlungeVector.X = Math.Atan2(nx, ny);
			}
			return trendPlungeVector;
		}

		/// <summary>
		/// Normalized copy; the stored vector is left as it is.
		/// </summary>
		public Vector3D toVector()
		{
			Vector3D vec = new Vector3D(_vector.X, _vector.Y, _vector.Z);
			vec.Normalize();
			return vec;
		}

		/// <summary>
		/// Trend is the angle clockwise from yaxis, in radians
		/// Plunge is the angle down from the horizontal plane, in radians.  vertical downward is  pi/2 radians
		/// </summary>
		public static Vector3D toVector(double trendRadians, double plungeRadians)
		{
			// Inverse of toTrendPlunge: the horizontal part is scaled by cos(plunge) and z is
			// -sin(plunge). For example, trend 90 and plunge 30 degrees give (0.866, 0, -0.5),
			// with the residual y chopped to zero.
			Vector3D vec = new Vector3D();
			vec.X = ChoptoZero(Math.Sin(trendRadians) * Math.Cos(plungeRadians));
			vec.Y = ChoptoZero(Math.Cos(trendRadians) * Math.Cos(plungeRadians));
			vec.Z = ChoptoZero(-Math.Sin(plungeRadians));
			vec.Normalize();
			return vec;
		}

		/// <summary>
		/// Replaces the vector but leaves deg_trend and deg_plunge untouched; the constructor
		/// passes angles read from those fields, so there the two forms agree.
		/// </summary>
		public void fromTrendPlunge(double trendRadians, double plungeRadians)
		{
			_vector = toVector(trendRadians, plungeRadians);
			RaisePropertyChanged("Trend");
			RaisePropertyChanged("Plunge");
			RaisePropertyChanged("Vector");
			RaisePropertyChanged("X");
			RaisePropertyChanged("Y");
			RaisePropertyChanged("Z");
		}

		/// <summary>
		/// Stores the components as given, without chopping or normalizing, and leaves the degree
		/// fields as they were.
		/// </summary>
		public void fromVector(double x, double y, double z)
		{
			this._vector = new Vector3D(x, y, z);
			RaisePropertyChanged("Trend");
			RaisePropertyChanged("Plunge");
			RaisePropertyChanged("Vector");
			RaisePropertyChanged("X");
			RaisePropertyChanged("Y");
			RaisePropertyChanged("Z");
		}

        public void fromXML(XObjectElement xLinearDirection, XDocumentWithMetadata xDoc)
		{
			// Each Item call passes the current value as its default, so an entry absent from the
			// element keeps what this object already holds; the type is stored as a file label and
			// mapped back to the enum.
			string directionTypeString = xLinearDirection.Item("DirectionType", EnumViewConverter.GetEnumFileLabel(_directionType));
			_directionType = (LinearDirectionType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(LinearDirectionType), directionTypeString);
			_vector = xLinearDirection.Item("Vector", _vector);
			deg_trend = xLinearDirection.Item("deg_trend", deg_trend);
			deg_plunge = xLinearDirection.Item("deg_plunge", deg_plunge);
			flip_direction = xLinearDirection.Item("flip_direction", flip_direction);
		}

        public XObjectElement toXML(XObjectElement xLinearDirection, XDocumentWithMetadata xDoc)
		{
			xLinearDirection.Item("DirectionType", EnumViewConverter.GetEnumFileLabel(_directionType));
			xLinearDirection.Item("Vector", _vector);
			xLinearDirection.Item("deg_trend", deg_trend);
			xLinearDirection.Item("deg_plunge", deg_plunge);
			xLinearDirection.Item("flip_direction", flip_direction);
			return xLinearDirection;
		}

        public void fromSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
		{
			// Reads in exactly the order toSerialObject writes, with the vector going through the
			// document rather than the element; a change on one side must be mirrored on the
			// other.
			_directionType = shObject.ReadEnum<LinearDirectionType>();
			_vector = shDoc.vector3DFromBinary();
			deg_trend = shObject.ReadDouble();
			deg_plunge = shObject.ReadDouble();
			flip_direction = shObject.ReadBoolean();
		}

        public SerialHierarchicalObjectElement toSerialObject(SerialHierarchicalObjectElement shObject, SerialHierarchicalDocumentWithMetadata shDoc)
		{
			shObject.WriteEnum(_directionType);
			shDoc.vectorToBinary(_vector);
			shObject.Write(deg_trend);
			shObject.Write(deg_plunge);
			shObject.Write(flip_direction);
			return shObject;
		}

		public RFCPropertyTree buildTree(IStagedProject proj)
		{
			// With a null project the tree has no child nodes. Otherwise DirectionType is listed,
			// followed by the vector or the degree angles for the matching mode; any other mode
			// lists only DirectionType.
			RFCPropertyTree root = new RFCPropertyTree(this);
			if (proj != null)
			{
				root.AddNodeToRoot("DirectionType", eRFCPropertyTreeFilters.NONE);
				if (DirectionType == LinearDirectionType.LINEAR_DIRECTION_VECTOR)
				{
					root.AddNodeToRoot("Vector", eRFCPropertyTreeFilters.NONE);
				}
				else if (DirectionType == LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE)
				{
					root.AddNodeToRoot("DegTrend", eRFCPropertyTreeFilters.NONE);
					root.AddNodeToRoot("DegPlunge", eRFCPropertyTreeFilters.NONE);
				}
			}
			return root;
		}

		public string normalized_text
		{
			get
			{
				return getNormalizedText(X, Y, Z);
			}
		}

		public static string getNormalizedText(double x, double y, double z, int roundingDigits = 3)
		{
			string ret = "";
			Vector3D vector = new Vector3D(x, y, z);
			// A vector that Normalize cannot scale gives "Invalid Vector"; otherwise each
			// component is rounded, so (0, 3, 4) gives Normalized: [0, 0.6, 0.8].
			if (vector.Normalize())
			{
				ret = "Normalized: [" +
					Math.Round(vector.X, roundingDigits).ToString() + ", " +
					Math.Round(vector.Y, roundingDigits).ToString() + ", " +
					Math.Round(vector.Z, roundingDigits).ToString() + "]";
			}
			else
			{
				ret = "Invalid Vector";
			}
			return ret;
		}

        /// <summary>
        /// Overwrites the degree angles directly without rebuilding the vector, and raises only the
        /// DegTrend and DegPlunge events.
        /// </summary>
        public void SetAdjustedTrendPlungeValues(double trendDeg, double plungeDeg)
        {
            deg_trend = trendDeg;
            deg_plunge = plungeDeg;
            RaisePropertyChanged("DegTrend");
            RaisePropertyChanged("DegPlunge");
        }
        #endregion Functions
    }
}
