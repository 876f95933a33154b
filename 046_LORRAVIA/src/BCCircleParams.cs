/*
 * Describes a circular profile as editable parameters and turns it into Eyeshot geometry sampled
 * at steps of one sixteenth of the circumference. BCPoint wraps a Point3D plus a common value and
 * raises PropertyChanged when a coordinate or the value changes. BCCircleParams holds the radius,
 * anchor offsets, translation, rotation and a list of such points. Each of its geometry methods
 * samples a fresh circle of the current radius, so they can be called in any order. Write and Read
 * store the points, radius and translation as a flat sequence that must be read back in the order
 * it was written.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Entities = devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    /// <summary>
    /// Observable point used as a per-point entry of a circle parameter set; X, Y and Z edit the
    /// wrapped Point3D in place and each notifies under its own name.
    /// </summary>
    public class BCPoint : INotifyPropertyChanged
    {
        private Point3D point_;
        private double _commonValue;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When no name is passed, CallerMemberName supplies the caller's name, so a call from the
        /// X setter raises PropertyChanged for "X"; the null-conditional invoke does nothing when
        /// no handler is attached.
        /// </summary>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public Point3D point
        {
            get
            {
                return point_;
            }
            private set
            {
                // The setter is private, so the point is only replaced from the constructors; a
                // change raises PropertyChanged for "point".
                if (this.point != value)
                {
                    point_ = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        public double CommonValue
        {
            get
            {
                return _commonValue;
            }
            set
            {
                if (_commonValue != value)
                {
                    _commonValue = value;
                    this.RaisePropertyChanged("CommonValue");
                }
            }
        }

        public BCPoint()
        {
            point = new Point3D(0, 0, 0);
            CommonValue = 0;
        }

        public BCPoint(double x, double y, double z, double common_value)
        {
            point = new Point3D(x, y, z);
            this.CommonValue = common_value;
        }

        public BCPoint(BCPoint other)
        {
            // Builds a new Point3D from the other point's coordinates instead of sharing its
            // reference, so later X/Y/Z edits on either object stay separate.
            point = new Point3D(other.X, other.Y, other.Z);
            this.CommonValue = other.CommonValue;
        }

        public double X
        {
            get
            {
                return point.X;
            }
            set
            {
                if (point.X != value)
                {
                    // Point3D is changed in place rather than replaced, so the point setter does
                    // not run and only "X" is reported.
                    point.X = value;
                    this.RaisePropertyChanged();
                }
            }
        }
        public double Y
        {
            get
            {
                return point.Y;
            }
            set
            {
                if (point.Y != value)
                {
                    point.Y = value;
                    this.RaisePropertyChanged();
                }
            }
        }
        public double Z
        {
            get
            {
                return point.Z;
            }
            set
            {
                if (point.Z != value)
                {
                    point.Z = value;
                    this.RaisePropertyChanged();
                }
            }
        }
    }

    /// <summary>
    /// Parameter set for a circular primitive: radius, anchor offsets subtracted from sampled
    /// points, a translation, and a rotation whose X component is read as an angle in degrees, plus
    /// a list of BCPoint entries.
    /// </summary>
    public class BCCircleParams : IBCPrimitive
    {
        public bool is_custom_anchor { get; set; }
        public double anchor_x { get; set; }
        public double anchor_y { get; set; }
        public ObservableCollection<BCPoint> points { get; set; }
        public double radius { get; set; }
        public Point3D translation { get; set; }
        public Point3D rotation { get; set; }

        public BCCircleParams()
        {
            // Defaults: radius 50, zero rotation and translation, and 16 points at the origin
            // whose common value is 100.
            this.radius = 50;
            this.rotation = new Point3D(0, 0, 0);
            this.translation = new Point3D(0, 0, 0);
            List<BCPoint> blank_points = new List<BCPoint>();
            for (int i = 0; i < 16; i++)
            {
                blank_points.Add(new BCPoint(0, 0, 0, 100));
            }
            this.points = new ObservableCollection<BCPoint>(blank_points);
        }

        public BCCircleParams(BCCircleParams other)
        {
            this.radius = other.radius;
            this.translation = new Point3D(other.translation.X, other.translation.Y, other.translation.Z);
            // Each BCPoint is copied, so editing a point in the copy leaves the original alone.
            // Rotation is shared, while translation is copied.
            this.points = new ObservableCollection<BCPoint>(other.points.Select(p => new BCPoint(p)));
            this.rotation = other.rotation;
        }

        public List<ICurve> getOuter2DPolyline()
        {
            List<ICurve> curves = new List<ICurve>();
            Entities.Circle circle = new Entities.Circle(0, 0, 0, radius);
            // Spacing is one sixteenth of the length: with the default radius 50 the circumference
            // is about 314.16, so samples fall about 19.63 apart.
            Point3D[] ps = circle.GetPointsByLength(circle.Length() / 16);
            List<Point3D> points = new List<Point3D>();
            points.AddRange(ps);
            LinearPath variableellipse = new LinearPath(points);
            variableellipse.Regen();
            // Moves the path so the midpoint of its bounding box sits at the origin; Regen runs
            // before BoxMin and BoxMax are read.
            Point3D center = (variableellipse.BoxMax + variableellipse.BoxMin) / 2;
            Transformation move = new Translation(-center.X, -center.Y, -center.Z);
            variableellipse.TransformBy(move);
            variableellipse.Regen();
            curves.Add(variableellipse);
            return curves;
        }
        public List<ICurve> getOuterPolyline(Plane plane)
        {
            List<ICurve> curves = new List<ICurve>();
            Entities.Circle circle = new Entities.Circle(Plane.XY, radius);
            Point3D[] ps = circle.GetPointsByLength(circle.Length() / 16);
            List<Point2D> points = new List<Point2D>();
            foreach(var point in ps)
            {
                // Anchor offsets shift the profile before it is placed: with anchor_x 50 and
                // radius 50, a sample at (50, 0) becomes (0, 0) in plane coordinates.
                points.Add(new Point2D(point.X - anchor_x, point.Y - anchor_y));
            }
            // The 2D coordinates are taken in the given plane's own axes, which lifts the profile
            // into 3D.
            LinearPath variableellipse = new LinearPath(plane, points.ToArray());
            variableellipse.Regen();
            // The first three coefficients of the plane equation give the plane's normal, used as
            // the rotation axis.
            var normal_dir = new Vector3D(plane.Equation.X, plane.Equation.Y, plane.Equation.Z);
            Point3D center = (variableellipse.BoxMax + variableellipse.BoxMin) / 2;
            // rotation.X is in degrees: 90 becomes Math.PI / 2 radians. Only the X component of
            // rotation is used.
            Transformation rotate_z = new Rotation((this.rotation.X * Math.PI) / 180, normal_dir);
            Transformation move = new Translation(this.translation.X, this.translation.Y, this.translation.Z);

            // The product applies the rotation first and then the translation, so the profile
            // turns about the normal axis before it is moved.
            variableellipse.TransformBy(move * rotate_z);
            variableellipse.Regen();
            curves.Add(variableellipse);
            return curves;
        }

        public Entity getBlankEntity(Plane plane)
        {
            Entities.Circle curve = new Entities.Circle(Plane.XY, radius);
            Point3D[] ps = curve.GetPointsByLength(curve.Length() / 16);
            List<Point2D> points = new List<Point2D>();
            // A quarter turn about the world Z axis: a sample at (r, 0) lands at (0, r) before the
            // anchor offsets are subtracted.
            Transformation rotate_z = new Rotation(Math.PI / 2, Vector3D.AxisZ);
            foreach (var point in ps)
            {
                // TransformBy changes each sampled Point3D in the array itself, so the next line
                // reads the rotated coordinates.
                point.TransformBy(rotate_z);
                points.Add(new Point2D(point.X - anchor_x, point.Y - anchor_y));
            }

            // Wrapping the outline in a Region gives a planar face rather than just a curve.
            Entity cad_entity = new Entities.Region(new LinearPath(plane, points.ToArray()));
            cad_entity.Regen();
            var normal_dir = new Vector3D(plane.Equation.X, plane.Equation.Y, plane.Equation.Z);
            Point3D center = (cad_entity.BoxMax + cad_entity.BoxMin) / 2;
            Transformation rotate_z2 = new Rotation((this.rotation.X * Math.PI) / 180, normal_dir);
            Transformation move = new Translation(this.translation.X, this.translation.Y, this.translation.Z);

            // Same rotate-then-translate placement as getOuterPolyline, using rotation.X degrees
            // about the plane normal.
            cad_entity.TransformBy(move * rotate_z2);
            cad_entity.Regen();
            return cad_entity;
        }

        public Entity getBlank2DEntity()
        {
            // Unlike getBlankEntity, this uses no anchor, rotation or translation: the region
            // stays centred on the origin in the XY plane.
            Entities.Circle curve = new Entities.Circle(0, 0, 0, radius);
            Point3D[] ps = curve.GetPointsByLength(curve.Length() / 16);
            List<Point3D> points = new List<Point3D>();
            points.AddRange(ps);
            Entity cad_entity = new Entities.Region(new LinearPath(points));
            cad_entity.Regen();
            Plane curve_plane = Plane.XY;
            Point3D center = (cad_entity.BoxMax + cad_entity.BoxMin) / 2;
            cad_entity.Regen();
            return cad_entity;
        }

        public void Write(SerialHierarchicalObjectElement obj)
        {
            // Everything goes into a child object named "circle". Read takes the next child
            // element and expects this exact order: point count, then X, Y, Z and CommonValue per
            // point, then radius and the translation's X, Y and Z.
            var circle_obj = obj.beginWriteNewObject("circle");
            circle_obj.Write(points.Count);
            for (int i = 0; i < points.Count; i++)
            {
                circle_obj.Write(points[i].X);
                circle_obj.Write(points[i].Y);
                circle_obj.Write(points[i].Z);
                circle_obj.Write(points[i].CommonValue);
            }
            // Only radius and translation follow the points; anchor fields and rotation keep
            // whatever values the reading instance already has.
            circle_obj.Write(radius);
            circle_obj.Write(translation.X);
            circle_obj.Write(translation.Y);
            circle_obj.Write(translation.Z);
            obj.endWriteNewObject();
        }

        public void Read(SerialHierarchicalObjectElement obj)
        {
            SerialHierarchicalObjectElement child = obj.ReadObjectElement();
            // count sets how many four-value point records follow; zero gives an empty point list.
            int count = child.ReadInt32();
            List<BCPoint> circle_points = new List<BCPoint>();
            for (int i = 0; i < count; i++)
            {
                BCPoint new__point = new BCPoint();
                new__point.X = child.ReadDouble();
                new__point.Y = child.ReadDouble();
                new__point.Z = child.ReadDouble();
                new__point.CommonValue = child.ReadDouble();
                circle_points.Add(new__point);
            }
            // The property is typed ObservableCollection, so DelayedObservableCollection must
            // derive from it.
            this.points = new DelayedObservableCollection<BCPoint>(circle_points);
            this.radius = child.ReadDouble();
            // translation is updated in place rather than replaced, which compiles only because
            // Point3D is a class. The copy constructor gives each instance its own translation
            // object, so reading into a copy leaves the source's translation unchanged.
            this.translation.X = child.ReadDouble();
            this.translation.Y = child.ReadDouble();
            this.translation.Z = child.ReadDouble();
        }
    }
}
