/*
 * Property data for a section plane: a display name, a colour, a position (x, y) and a strike
 * angle in degrees, plus dictionaries of 2D contours keyed by geometry node and by material
 * property. Setters notify through the shared helper, and the name and colour setters also mirror
 * their values into the base Name and Colour. The position and strike are turned into Eyeshot
 * transformations that carry the plane's local frame into world coordinates. copyProperties writes
 * backing fields directly and assigns the same dictionary objects, so a copy shares its contour
 * dictionaries with its source.
 */
using devDept.Geometry;
using EntityOperators.Map;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace LORRAVIA
{
    public class SectionPlaneNodeData : PropertyData
    {
        public const string SECTION_DATA_STRING = "Section Data";
        /// <summary>
        /// Wraps the display name and the colour, converted to a media colour, in a new
        /// ColourPropertyData.
        /// </summary>
        public PropertyData create_property_data()
        {
            return new ColourPropertyData(display_name, this.color.ToMediaColor());
        }

        /// <summary>
        /// Runs the default constructor first so the base name and file label are set before the
        /// fields are copied.
        /// </summary>
        public SectionPlaneNodeData(SectionPlaneNodeData other) : this()
        {
            this.copyProperties(other);
        }
        string _display_name = "";
        protected IDictionary<GeometryNode, List<PolygonWithHoles>> _geometryTo2DContoursDictionary = new Dictionary<GeometryNode, List<PolygonWithHoles>>();
        public IDictionary<PropertyData, List<PolygonWithHoles>> _materialRegionContoursDictionary = new Dictionary<PropertyData, List<PolygonWithHoles>>();
        Color _color;
        double _x, _y, _strike_degrees;

        public SectionPlaneNodeData() : base(SECTION_DATA_STRING, null)
        {
            FileLabel = SECTION_DATA_STRING;
        }

        public string display_name
        {
            get => _display_name;

            set
            {
                
                this._set_field_and_notify_if_changed(ref _display_name, value, nameof(display_name));
                // Name is refreshed on every assignment, even when the notify helper finds no
                // change.
                this.Name = _display_name;
            }
        }
        public System.Drawing.Color color
        {
            get => _color;

            set
            {
                this._set_field_and_notify_if_changed(ref _color, value, nameof(color));
                // The base Colour is kept as the converted form of the System.Drawing colour held
                // here.
                this.Colour = ColourManagement.ConvertColour(_color);
            }
        }
        public double x
        {
            get => _x;

            set
            {
                this._set_field_and_notify_if_changed(ref _x, value, nameof(x));
            }
        }
        public double y
        {
            get => _y;

            set
            {
                this._set_field_and_notify_if_changed(ref _y, value, nameof(y));
            }
        }
        public double strike_degrees
        {
            get => _strike_degrees;

            set
            {
                this._set_field_and_notify_if_changed(ref _strike_degrees, value, nameof(strike_degrees));
            }
        }

        public IDictionary<GeometryNode, List<PolygonWithHoles>> GeometryTo2DContoursDictionary { get => _geometryTo2DContoursDictionary; set { if (this._geometryTo2DContoursDictionary != value) { _geometryTo2DContoursDictionary = value; } } }
        public IDictionary<PropertyData, List<PolygonWithHoles>> MaterialRegionContoursDictionary { get => _materialRegionContoursDictionary; }
        
        /// <summary>
        /// Sets x, y and strike together and raises only "transform_data", not the three individual
        /// names. It does nothing when all three values compare equal under IsEqualTo.
        /// </summary>
        public (double, double, double) transform_data
        {
            get
            {
                return (x, y, strike_degrees);
            }
            
            set
            {
                if (x.IsEqualTo(value.Item1) && y.IsEqualTo(value.Item2) && strike_degrees.IsEqualTo(value.Item3))
                    return;

                _x = value.Item1;
                _y = value.Item2;
                _strike_degrees = value.Item3;
                this.RaisePropertyChanged(nameof(transform_data));
            }
        }

        /// <summary>
        /// Applied right to left. First, a rotation of 90 degrees about X turns the local XY plane
        /// upright, so (u, v, 0) becomes (u, 0, v). Next, a rotation about Z by 90 minus strike is
        /// applied: strike 90 gives 0 and leaves the horizontal axis along X, while strike 0 turns
        /// it onto Y. flip_z adds a half turn about Z, reversing that direction. Finally the result
        /// is moved to (x, y, depth). Example: strike 90, x=10, y=20, depth=-5, local (1, 2, 0)
        /// maps to (1, 0, 2) and then to (11, 20, -3).
        /// </summary>
        public Transformation get_transformation3(double depth, bool flip_z = false)
        {
            Transformation xy2xz = new Transformation();
            xy2xz.Rotation(0.5 * Math.PI, Vector3D.AxisX);

            Transformation xz2xStrike = new Transformation();
            var az = (90.0 - _strike_degrees).ToRadians();
            xz2xStrike.Rotation(az, Vector3D.AxisZ);

            if (flip_z)
            {
                Transformation xz2xStrike2 = new Transformation();
                xz2xStrike2.Rotation(Math.PI, Vector3D.AxisZ);
                xz2xStrike = xz2xStrike2 * xz2xStrike;
            }

            Transformation xStrikeToGlobal = new Transformation();
            xStrikeToGlobal.Translation(x, y, depth);

            // Eyeshot transformation products apply the rightmost factor first, so this order
            // rotates upright, then turns to strike, then translates.
            return xStrikeToGlobal * xz2xStrike * xy2xz;
        }

        /// <summary>
        /// A plan-view version without the upright rotation: turn about Z by 90 minus strike, then
        /// translate by (x, y, 0). Example: strike 0, local (1, 0, 0) maps to (0, 1, 0) and then to
        /// (x, y+1, 0).
        /// </summary>
        public Transformation get_transformation2()
        {
            Transformation xStrikeToGlobal = new Transformation();
            var az = (90.0 - _strike_degrees).ToRadians();
            xStrikeToGlobal.Rotation(az, Vector3D.AxisZ);

            Transformation globalTotransformedCRS = new Transformation();
            globalTotransformedCRS.Translation(x, y, 0);

            return  globalTotransformedCRS*xStrikeToGlobal ;
        }

        /// <summary>
        /// Base fields are copied first. Extra fields are copied only when other is a
        /// SectionPlaneNodeData, and they bypass the setters, so no change notifications are raised
        /// for them.
        /// </summary>
        public override void copyProperties(PropertyData other)
        {
            this.copyPropertyDataFrom(other);

            var o = other as SectionPlaneNodeData;
            if (o != null)
            {
                _display_name = o._display_name;
                _color = o._color;
                _x = o._x;
                _y = o._y;
                _strike_degrees = o._strike_degrees;
                GeometryTo2DContoursDictionary = o.GeometryTo2DContoursDictionary;
                _materialRegionContoursDictionary = o._materialRegionContoursDictionary;
            }
        }
    }
}
