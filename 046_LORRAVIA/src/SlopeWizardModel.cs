/*
 * Holds the inputs of a slope wizard: three angles, three heights, three lengths, two flags that
 * choose which height and which length is entered and which is derived, plus extrusion settings,
 * an origin, a path and material planes. Every property setter raises a change notification
 * through the base class. The two calculate methods derive h2 or h3 and l2 or l3 from the other
 * values and write the result back through those setters. fromXML and toXML round-trip the
 * numeric, flag and extrusion settings under fixed keys. A comparator orders material planes by
 * left elevation, then right elevation.
 */
using System;
using System.Collections.Generic;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public class SlopeWizardModel : PropertyChangedRaiser
    {
        /// <summary>
        /// Shared by both calculate methods: while either one runs, a call to either returns 0 at
        /// once. This is why a length calculation triggered during a height calculation yields 0
        /// and changes nothing.
        /// </summary>
        private bool prevent_recursion = false;
        /// <summary>
        /// toXML writes the second label of each member and fromXML maps it back, so renaming a
        /// member is harmless but changing a file label breaks existing files.
        /// </summary>
        public enum SlopeWizardExtrusionType
        {
            [DescriptionWithFileLabel("X-Axis", "XAxis")] X_AXIS,
            [DescriptionWithFileLabel("Y-Axis", "YAxis")] Y_AXIS,
            [DescriptionWithFileLabel("Trend", "Trend")] TREND,
            [DescriptionWithFileLabel("Z-Axis", "ZAxis")] Z_AXIS,
            [DescriptionWithFileLabel("Vector", "Vector")] VECTOR,
        }
        public SlopeWizardModel()
        {
            restoreDefaults();
        }
        /// <summary>
        /// restoreDefaults runs first, so the fields copy leaves alone keep their defaults:
        /// path_entity is null, BaseMaterialID is null and material_planes is a fresh empty list.
        /// </summary>
        public SlopeWizardModel(SlopeWizardModel other)
        {
            restoreDefaults();
            copy(other);
        }
        /// <summary>
        /// Assigns through the public properties, so each assignment raises a change notification.
        /// </summary>
        protected void copy(SlopeWizardModel other)
        {
            this.a1 = other.a1;
            this.a2 = other.a2;
            this.a3 = other.a3;
            this.h1 = other.h1;
            this.h2 = other.h2;
            this.h3 = other.h3;
            this.l1 = other.l1;
            this.l2 = other.l2;
            this.l3 = other.l3;
            this.use_h2 = other.use_h2;
            this.use_l2 = other.use_l2;
            this.extrusion_type = other.extrusion_type;
            this.extrusion_distance = other.extrusion_distance;
            // Vectors and origin are built as new objects from X, Y and Z, so later changes to the
            // other model's objects do not reach this one.
            this.extrusion_vector = new Vector3D(((Vector2D)other.extrusion_vector).X, ((Vector2D)other.extrusion_vector).Y, other.extrusion_vector.Z);
            this.origin = new Point3D(((Point2D)other.origin).X, ((Point2D)other.origin).Y, other.origin.Z);
            this.path_vector = new Vector3D(((Vector2D)other.path_vector).X, ((Vector2D)other.path_vector).Y, other.path_vector.Z);
        }
        /// <summary>
        /// Writes backing fields directly, so no notifications are raised. The defaults are
        /// consistent: h1 + h2 = 50 = h3, and with a1 ≈ 33.33° the tangent is about 0.658, so l1 +
        /// l2 + h1/tan(a1) ≈ 50 + 50 + 30.4 ≈ 130.4, close to l3 = 130.
        /// </summary>
        public void restoreDefaults()
        {
            this._origin = new Point3D(0, 0, 0);
            this._a1 = 33.333333333333336;
            this._a2 = 0;
            this._a3 = 0;
            this._h1 = 20;
            this._h2 = 30;
            this._h3 = 50;
            this._l1 = 50;
            this._l2 = 50;
            this._l3 = 130;
            this._use_h2 = true;
            this._use_l2 = true;
            this._extrusion_type = SlopeWizardExtrusionType.Y_AXIS;
            this._extrusion_distance = 260;
            this._extrusion_vector = new Vector3D(0, 1, 0);
            this._path_vector = new Vector3D(0, 1, 0);
            this._path_entity = null;
        }
        /// <summary>
        /// Each item falls back to the current value, so keys missing from the element keep what
        /// the model already holds. Origin, path vector, path entity, base material and material
        /// planes are not read here.
        /// </summary>
        public void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            this.a1 = xData.Item("a1", this.a1);
            this.a2 = xData.Item("a2", this.a2);
            this.a3 = xData.Item("a3", this.a3);
            this.h1 = xData.Item("h1", this.h1);
            this.h2 = xData.Item("h2", this.h2);
            this.h3 = xData.Item("h3", this.h3);
            this.l1 = xData.Item("l1", this.l1);
            this.l2 = xData.Item("l2", this.l2);
            this.l3 = xData.Item("l3", this.l3);
            this.use_h2 = xData.Item("use_h2", this.use_h2);
            this.use_l2 = xData.Item("use_l2", this.use_l2);
            // The type is stored as its file label. The fallback is the label of the current type,
            // so a missing key leaves the type unchanged.
            string extrusion_type_label = xData.Item("extrusion_type", LORRAVIA.EnumViewConverter.GetEnumFileLabel(this.extrusion_type));
            this.extrusion_type = (SlopeWizardExtrusionType) LORRAVIA.EnumViewConverter.GetEnumValueFromFileLabel((typeof(SlopeWizardExtrusionType)), extrusion_type_label);
            this.extrusion_distance = xData.Item("extrusion_distance", this.extrusion_distance);
            this.extrusion_vector = xData.Item("extrusion_vector", this.extrusion_vector);
        }
        /// <summary>
        /// Writes the same keys fromXML reads and returns the element passed in.
        /// </summary>
        public XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            xData.Item("a1", this.a1);
            xData.Item("a2", this.a2);
            xData.Item("a3", this.a3);
            xData.Item("h1", this.h1);
            xData.Item("h2", this.h2);
            xData.Item("h3", this.h3);
            xData.Item("l1", this.l1);
            xData.Item("l2", this.l2);
            xData.Item("l3", this.l3);
            xData.Item("use_h2", this.use_h2);
            xData.Item("use_l2", this.use_l2);
            xData.Item("extrusion_type", LORRAVIA.EnumViewConverter.GetEnumFileLabel(this.extrusion_type));
            xData.Item("extrusion_distance", this.extrusion_distance);
            xData.Item("extrusion_vector", this.extrusion_vector);
            return xData;
        }
        //functions
        public double calculate_length_value()
        {
            // A nested call made while this method or calculate_height_value is running returns 0
            // and leaves the lengths untouched.
            if (prevent_recursion) return 0;
            prevent_recursion = true;
            // Converts degrees to radians; 180.0f is exactly 180 after widening to double.
            double t = System.Math.Tan(a1 * (System.Math.PI / 180.0f));
            // A zero tangent, for example a1 = 0, would divide by zero below, so the method clears
            // the flag and returns 0 without changing either length.
            if (t == 0) { prevent_recursion = false; return 0; }
            // With use_l2 set, l2 is the entered value and l3 is derived. With defaults: 50 + 50 +
            // 20/0.658 ≈ 130.4.
            if (use_l2)
            {
                l3 = l2 + l1 + h1 / t;
                prevent_recursion = false;
                return l3;
            }
            else
            {
                // Otherwise l3 is entered and l2 is derived. With defaults: 130 − 50 − 30.4 ≈
                // 49.6.
                l2 = l3 - l1 - h1 / t;
                prevent_recursion = false;
                // Returns the backing field, which holds the value just assigned to l2.
                return _l2;
            }
        }
        public double calculate_height_value()
        {
            if (prevent_recursion) return 0;
            prevent_recursion = true;
            // With use_h2 set, h3 = h1 + h2 (20 + 30 = 50 with defaults). Otherwise h2 = h3 − h1
            // (50 − 20 = 30).
            if (use_h2)
            {
                h3 = h1 + h2;
                prevent_recursion = false;
                return h3;
            }
            else
            {
                h2 = h3 - h1;
                prevent_recursion = false;
                return h2;
            }
        }
        //properties
        private double _a1;
        private double _a2;
        private double _a3;
        private double _h1;
        private double _h2;
        private double _h3;
        private double _l1;
        private double _l2;
        private double _l3;
        private bool _use_h2;
        private bool _use_l2;
        private Point3D _origin;
        private SlopeWizardExtrusionType _extrusion_type;
        private double _extrusion_distance;
        private Vector3D _extrusion_vector;
        private Vector3D _path_vector;
        private Entity _path_entity;
        /// <summary>
        /// Not set by restoreDefaults, so it stays null unless assigned.
        /// </summary>
        private string _baseMaterialID;
        /// <summary>
        /// Initialised here because restoreDefaults does not touch it.
        /// </summary>
        private List<SlopeWizard_MaterialPlane> _material_planes = new List<SlopeWizard_MaterialPlane>();
        
        /// <summary>
        /// Held in degrees; calculate_length_value converts it before taking the tangent.
        /// </summary>
        public double a1
        {
            get => _a1;
            set { var old = this._a1; this._a1 = value; this.RaisePropertyChanged("a1", old, value); }
        }

        public double a2
        {
            get => _a2;
            set { var old = this._a2; this._a2 = value; this.RaisePropertyChanged("a2", old, value); }
        }
        public double a3
        {
            get => _a3;
            set { var old = this._a3; this._a3 = value; this.RaisePropertyChanged("a3", old, value); }
        }
        /// <summary>
        /// Degree-to-radian helpers, for example a1 = 90 gives about 1.5708.
        /// </summary>
        public double a1rad() { return 3.141592653589793 * a1 / 180.0f; }
        public double a2rad() { return 3.141592653589793 * a2 / 180.0f; }
        public double a3rad() { return 3.141592653589793 * a3 / 180.0f; }
        public double h1
        {
            get => _h1;
            set { var old = this._h1; this._h1 = value; this.RaisePropertyChanged("h1", old, value); }
        }
        public double h2
        {
            get => _h2;
            set { var old = this._h2; this._h2 = value; this.RaisePropertyChanged("h2", old, value); }
        }
        public double h3
        {
            get => _h3;
            set { var old = this._h3; this._h3 = value; this.RaisePropertyChanged("h3", old, value); }
        }
        public double l1
        {
            get => _l1;
            set { var old = this._l1; this._l1 = value; this.RaisePropertyChanged("l1", old, value); }
        }
        public double l2
        {
            get => _l2;
            set { var old = this._l2; this._l2 = value; this.RaisePropertyChanged("l2", old, value); }
        }
        public double l3
        {
            get => _l3;
            set { var old = this._l3; this._l3 = value; this.RaisePropertyChanged("l3", old, value); }
        }

        
        /// <summary>
        /// Unlike the other setters, this one and use_l2 raise the notification with the property
        /// name only, without old and new values.
        /// </summary>
        public bool use_h2
        {
            get => _use_h2;
            set { var old = this._use_h2; this._use_h2 = value; this.RaisePropertyChanged("use_h2"); }
        }
        public bool use_l2
        {
            get => _use_l2;
            set { var old = this._use_l2; this._use_l2 = value; this.RaisePropertyChanged("use_l2"); }
        }
        public Point3D origin
        {
            get => _origin;
            set { var old = this._origin; this._origin = value; this.RaisePropertyChanged("origin", old, value); }
        }
        public SlopeWizardExtrusionType extrusion_type
        {
            get => _extrusion_type;
            set { var old = this._extrusion_type; this._extrusion_type = value; this.RaisePropertyChanged("extrusion_type", old, value); }
        }
        public double extrusion_distance
        {
            get => _extrusion_distance;
            set { var old = this._extrusion_distance; this._extrusion_distance = value; this.RaisePropertyChanged("extrusion_distance", old, value); }
        }
        public Vector3D extrusion_vector
        {
            get => _extrusion_vector;
            set { var old = this._extrusion_vector; this._extrusion_vector = value; this.RaisePropertyChanged("extrusion_vector", old, value); }
        }
        public Vector3D path_vector
        {
            get => _path_vector;
            set { var old = this._path_vector; this._path_vector = value; this.RaisePropertyChanged("path_vector", old, value); }
        }
        public Entity path_entity
        {
            get => _path_entity;
            set { var old = this._path_entity; this._path_entity = value; this.RaisePropertyChanged("path_entity", old, value); }
        }
        public string BaseMaterialID
        {
            get => _baseMaterialID;
            set { var old = this._baseMaterialID; this._baseMaterialID = value; this.RaisePropertyChanged("BaseMaterialID", old, value); }
        }
        /// <summary>
        /// The notification fires only when the list is replaced; adding or removing planes in the
        /// existing list raises nothing.
        /// </summary>
        public List<SlopeWizard_MaterialPlane> material_planes
        {
            get => _material_planes;
            set { var old = this._material_planes; this._material_planes = value; this.RaisePropertyChanged("material_planes", old, value); }
        }
    }
    /// <summary>
    /// Orders planes by ascending elevation_left and breaks ties with elevation_right. For example,
    /// left 5/right 2 sorts before left 5/right 3, and equal values on both sides compare as 0.
    /// </summary>
    public class SlopeWizard_MatPlaneComparator : IComparer<SlopeWizard_MaterialPlane> {
        public int Compare(SlopeWizard_MaterialPlane p1, SlopeWizard_MaterialPlane p2)
        {
            if (p1.elevation_left < p2.elevation_left) return -1;
            if (p1.elevation_left > p2.elevation_left) return 1;
            if (p1.elevation_right < p2.elevation_right) return -1;
            if (p1.elevation_right > p2.elevation_right) return 1;
            return 0;
        }
    }
}
