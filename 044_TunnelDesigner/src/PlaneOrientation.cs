/*
 * Holds one plane orientation in several interchangeable forms: a type selector, dip and dip
 * direction in degrees, a Cartesian vector, and a separate normal vector. Setting dip or dip
 * direction rewrites the Cartesian vector, and setting the Cartesian vector or any of its
 * components rewrites dip and dip direction, so those two forms stay in step. Every change raises
 * property notifications for the values it touches and then the PlaneDefinitionChanged signal.
 * GetPlaneNormal picks the form that matches the selected type, and toXML and fromXML save and
 * restore these fields.
 */
using LORRAVIA;
using System;
using devDept.Eyeshot.Entities;
using devDept.Graphics;
using devDept.Geometry;
using System.Xml.Serialization;

namespace TunnelDesigner
{
    public class PlaneOrientation : PropertyChangedRaiser, IXMLConvertible, ICloneable
    {
        public PlaneOrientation() { }
        /// <summary>
        /// Both vectors are cloned because X, Y, Z and DipDipDirToVector change vector components
        /// in place; sharing instances would let edits to the copy show up in the source.
        /// </summary>
        public PlaneOrientation(PlaneOrientation p)
        {
            _directionType = p._directionType;
            _dip = p._dip;
            _dipDirection = p._dipDirection;
            _vector = p._vector.Clone() as Vector3D;
            _normalVector = p._normalVector.Clone() as Vector3D;
        }
        /// <summary>
        /// Only the two vectors are set; the type stays XY and dip and dip direction stay 0, so
        /// they do not match v until a setter runs a conversion.
        /// </summary>
        public PlaneOrientation(Vector3D v,Vector3D n) 
        {
            _vector = v.Clone() as Vector3D;
            _normalVector = n.Clone() as Vector3D;
        }
        public object Clone()
        {
            return new PlaneOrientation(this);
        }
        public XObjectElement toXML(XObjectElement xPlanarDirection, XDocumentWithMetadata xDoc)
        {
            xPlanarDirection.Item("DirectionType", EnumViewConverter.GetEnumFileLabel(_directionType));
            xPlanarDirection.Item("DipDirection", _dipDirection);
            xPlanarDirection.Item("Dip", _dip);
            // The Cartesian vector is stored under the element name NormalDirection, and fromXML
            // reads the same name back into it.
            xPlanarDirection.Item("NormalDirection", _vector);
            return xPlanarDirection;
        }
        /// <summary>
        /// The current field values act as defaults, so any element missing from the file leaves
        /// that field unchanged. Fields are written directly, so no conversion runs and no
        /// notification is raised.
        /// </summary>
        public void fromXML(XObjectElement xPlanarDirection, XDocumentWithMetadata xDoc)
        {
            string _defaultFileLable = EnumViewConverter.GetEnumFileLabel(_directionType);
            string e = xPlanarDirection.Item("DirectionType", _defaultFileLable);
            _directionType = (PlaneOrientationType)EnumViewConverter.GetEnumValueFromFileLabel(typeof(PlaneOrientationType), e);
            _dipDirection = xPlanarDirection.Item("DipDirection", _dipDirection);
            _dip = xPlanarDirection.Item("Dip", _dip);
            _vector = xPlanarDirection.Item("NormalDirection", _vector);
        }
        /// <summary>
        /// Raised as a property name after every change to the plane definition, so listeners can
        /// watch one name instead of each property.
        /// </summary>
        public const string PlaneDefinitionChanged = "PlaneDefinitionChanged";
        double _dipDirection, _dip;
        PlaneOrientationType _directionType = PlaneOrientationType.XY;
        Vector3D _vector = new Vector3D(0, 0, 1);
        Vector3D _normalVector = new Vector3D(0, 0, 1);

        [DisplayProperty("Defined By", nameof(DirectionType))]
        [ResettingProperty]
        [ComboProperty(typeof(PlaneOrientationType))]
        public PlaneOrientationType DirectionType
        {
            get => _directionType;
            set
            {
                if (_directionType != value)
                {
                    PlaneOrientationType old = _directionType;
                    _directionType = value;
                    RaisePropertyChanged(nameof(DirectionType), old, value);
                    RaisePropertyChanged(nameof(normalized_text));
                    RaisePropertyChanged(PlaneDefinitionChanged);
                }
            }
        }
        [DisplayProperty("Dip Direction", nameof(DipDirection))]
        public double DipDirection
        {
            get => _dipDirection;
            set
            {
                // Values within 0.001 count as unchanged, so setting 45.0005 over 45.0 does
                // nothing and raises nothing.
                if (!IsSame(value, _dipDirection))
                {
                    double old = _dipDirection;
                    _dipDirection = value;
                    RaisePropertyChanged(nameof(Dip));
                    RaisePropertyChanged(nameof(DipDirection), old, value);
                    // Runs after the new value is stored, because the conversion reads both _dip
                    // and _dipDirection.
                    DipDipDirToVector();
                    RaisePropertyChanged(nameof(normalized_text));
                    RaisePropertyChanged(PlaneDefinitionChanged);
                }
            }
        }
        [DisplayProperty("Dip", nameof(Dip))]
        public double Dip
        {
            get => _dip;
            set
            {
                if (!IsSame(value, _dip))
                {
                    double old = _dip;
                    _dip = value;
                    RaisePropertyChanged(nameof(Dip), old, value);
                    RaisePropertyChanged(nameof(DipDirection));
                    DipDipDirToVector();
                    RaisePropertyChanged(nameof(normalized_text));
                    RaisePropertyChanged(PlaneDefinitionChanged);
                }
            }
        }
        [DisplayProperty("Cartesian Vector", nameof(CartesianVector))]
        public Vector3D CartesianVector
        {
            get => _vector;
            set
            {
                // The test is on angle only, so a vector that is parallel to the current one
                // within 0.01 degrees, such as (0,0,2) against (0,0,1), is ignored even though its
                // length differs. An accepted value is stored as the given instance, not a copy.
                if (!IsSame(_vector, value))
                {
                    Vector3D old = _vector;
                    _vector = value;
                    RaisePropertyChanged(nameof(CartesianVector), old, value);
                    RaisePropertyChanged(nameof(X));
                    RaisePropertyChanged(nameof(Y));
                    RaisePropertyChanged(nameof(Z));
                    VectorToDipDipDir();
                    RaisePropertyChanged(nameof(normalized_text));
                    RaisePropertyChanged(PlaneDefinitionChanged);
                }
            }

        }
        [DisplayProperty("Normal Vector", nameof(NormalVector))]
        public Vector3D NormalVector
        {
            get => _normalVector;
            set
            {
                // Uses != instead of the angle test, and no old value is passed with the
                // notification.
                if (_normalVector != value)
                {
                    _normalVector = value;
                    RaisePropertyChanged(nameof(NormalVector));
                    RaisePropertyChanged(nameof(normalized_text));
                    RaisePropertyChanged(PlaneDefinitionChanged);
                }
            }
        }

        /// <summary>
        /// Builds a display string for the unit normal. The NORMAL type uses the normal vector and
        /// every other type uses the Cartesian vector. Normalizing a new copy leaves the stored
        /// vectors unchanged. A vector that cannot be normalized, such as (0,0,0), gives "Invalid
        /// Vector", and (1,1,0) gives [0.707, 0.707, 0].
        /// </summary>
        public string normalized_text
        {
            get
            {
                Vector3D normal;
                if (_directionType == PlaneOrientationType.NORMAL)
                    normal = new Vector3D(_normalVector.X, _normalVector.Y, _normalVector.Z);
                else
                    normal = new Vector3D(X, Y, Z);
                if (!normal.Normalize())
                    return $"Invalid Vector";
                return $"Normalized: [{Math.Round(normal.X, 3)}, {Math.Round(normal.Y, 3)}, {Math.Round(normal.Z, 3)}]";
            }
        }
        [DisplayProperty("X", nameof(X))]
        public double X
        {
            get => _vector.X;
            set
            {
                if (!IsSame(_vector.X, value))
                {
                    double old = _vector.X;
                    // The component is changed in place on the shared _vector, so anything holding
                    // that instance sees the new value.
                    _vector.X = value;
                    RaisePropertyChanged(nameof(X), old, value);
                    RaisePropertyChanged(nameof(Y));
                    RaisePropertyChanged(nameof(Z));
                    VectorToDipDipDir();
                    RaisePropertyChanged(nameof(normalized_text));
                    RaisePropertyChanged(PlaneDefinitionChanged);
                }
            }
        }
        [DisplayProperty("Y", nameof(Y))]
        public double Y
        {
            get => _vector.Y;
            set
            {
                if (!IsSame(_vector.Y, value))
                {
                    double old = _vector.Y;
                    _vector.Y = value;
                    RaisePropertyChanged(nameof(X));
                    RaisePropertyChanged(nameof(Y), old, value);
                    RaisePropertyChanged(nameof(Z));
                    VectorToDipDipDir();
                    RaisePropertyChanged(nameof(normalized_text));
                    RaisePropertyChanged(PlaneDefinitionChanged);
                }
            }
        }
        [DisplayProperty("Z", nameof(Z))]
        public double Z
        {
            get => _vector.Z;
            set
            {
                if (!IsSame(_vector.Z, value))
                {
                    double old = _vector.Z;
                    _vector.Z = value;
                    RaisePropertyChanged(nameof(X));
                    RaisePropertyChanged(nameof(Y));
                    RaisePropertyChanged(nameof(Z), old, value);
                    VectorToDipDipDir();
                    RaisePropertyChanged(nameof(normalized_text));
                    RaisePropertyChanged(PlaneDefinitionChanged);
                }
            }

        }
      
        /// <summary>
        /// Returns the stored instance for VECTOR and NORMAL, so a caller that changes the result
        /// changes this object. Any type not matched by a case returns null.
        /// </summary>
        public Vector3D GetPlaneNormal()
        {
            Vector3D result = null;
            switch (_directionType)
            {
                case PlaneOrientationType.DIP_DIRECTION_AND_DIP:
                    // Uses the same degree-to-radian and dip-minus-90 conversion as
                    // DipDipDirToVector.
                    result = LinearDirection.toVector(_dipDirection * Math.PI / 180.0, (_dip - 90.0) * Math.PI / 180.0);
                    break;
                case PlaneOrientationType.VECTOR:
                    result = _vector;
                    break;
                case PlaneOrientationType.NORMAL:
                    result = _normalVector;
                    break;
                case PlaneOrientationType.XY:
                    result = Vector3D.AxisZ;
                    break;
                case PlaneOrientationType.XZ:
                    result = Vector3D.AxisY;
                    break;
                case PlaneOrientationType.YZ:
                    result = Vector3D.AxisX;
                    break;

            }
            return result;
        }
        /// <summary>
        /// Compares only the data that the shared type depends on, with a per-component tolerance
        /// of 0.001. Two XY, XZ or YZ orientations of the same type are never different, whatever
        /// their stored dip or vectors.
        /// </summary>
        public bool IsDifferent(PlaneOrientation p)
        {
            if (_directionType != p.DirectionType)
                return true;
            if (_directionType == PlaneOrientationType.DIP_DIRECTION_AND_DIP)
            {
                if (!IsSame(_dip, p.Dip) || !IsSame(_dipDirection, p.DipDirection))
                    return true;
            }
            if (_directionType == PlaneOrientationType.NORMAL)
            {
                if (!IsSame(_normalVector.X, p.NormalVector.X) || !IsSame(_normalVector.Y, p.NormalVector.Y) ||
                    !IsSame(_normalVector.Z, p.NormalVector.Z))
                    return true;
            }
            if (_directionType == PlaneOrientationType.VECTOR)
            {
                if (!IsSame(_vector.X, p.CartesianVector.X) || !IsSame(_vector.Y, p.CartesianVector.Y) ||
                    !IsSame(_vector.Z, p.CartesianVector.Z))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the fields directly instead of through the Dip and DipDirection setters, which
        /// would call DipDipDirToVector and start converting back.
        /// </summary>
        void VectorToDipDipDir()
        {
            Vector2D v = LinearDirection.toTrendPlunge(_vector.X, _vector.Y, _vector.Z);
            _dipDirection = v.X * 180.0 / Math.PI;
            // Adds 90 degrees to the second angle. For example, a plunge of -60 degrees gives a
            // dip of 30; DipDipDirToVector subtracts the same 90.
            _dip = v.Y * 180 / Math.PI + 90;
            RaisePropertyChanged(nameof(Dip));
            RaisePropertyChanged(nameof(DipDirection));
            RaisePropertyChanged(PlaneDefinitionChanged);
        }
        /// <summary>
        /// Converts the angles to radians, with dip 30 becoming -60 degrees (-π/3), and copies the
        /// result into the existing _vector components instead of replacing the instance. It
        /// bypasses the X, Y and Z setters so VectorToDipDipDir is not called back.
        /// </summary>
        void DipDipDirToVector()
        {
            double dip = ((_dip - 90.0) * Math.PI / 180.0);
            Vector3D v = LinearDirection.toVector(_dipDirection * Math.PI / 180.0, dip);
            _vector.X = v.X;_vector.Y=v.Y;_vector.Z=v.Z;
            RaisePropertyChanged(nameof(X));
            RaisePropertyChanged(nameof(Y));
            RaisePropertyChanged(nameof(Z));
            RaisePropertyChanged(nameof(CartesianVector));
            RaisePropertyChanged(nameof(normalized_text));
            RaisePropertyChanged(PlaneDefinitionChanged);
        }
        /// <summary>
        /// A strict less-than test, so a difference of exactly 0.001 counts as different.
        /// </summary>
        static bool IsSame(double a, double b, double tol = 0.001)
        {
            return Math.Abs(a - b) < tol;
        }
        /// <summary>
        /// Compares direction only, with a tolerance of 0.01 degrees converted to radians; length
        /// is ignored.
        /// </summary>
        static bool IsSame(Vector3D a, Vector3D b, double degtol=0.01)
        {
            return Vector3D.AngleBetween(a, b) < Utility.DegToRad(degtol);
        }
    }
}
