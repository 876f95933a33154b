/*
 * Holds an editable polyline outline as a list of BCPoints plus a placement, made of a translation
 * and an angle in rotation.X, and turns it into Eyeshot geometry. Each geometry method copies the
 * points and appends the first point when the list is not already closed. It then reverses a
 * closed clockwise path so the result runs counterclockwise. getOuterPolyline and getBlankEntity
 * also subtract the anchor from X and Y, build the path on the given plane, rotate about that
 * plane's normal and then translate; the 2D variants skip the anchor and placement and work in
 * Plane.XY. Write and Read store the points and placement in one fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
namespace LORRAVIA
{
    public class BCPolylineParams : IBCPrimitive
    {
        public bool is_custom_anchor { get; set; }
        public double anchor_x { get; set; }
        public double anchor_y { get; set; }

        /// <summary>
        /// Each BCPoint carries X, Y, Z and a CommonValue; the geometry methods read only
        /// positions, while Write and Read also carry CommonValue.
        /// </summary>
        public DelayedObservableCollection<BCPoint> points { get; set; }
        public Point3D translation { get; set; }
        public Point3D rotation { get; set; }

        public BCPolylineParams()
        {
            points = new DelayedObservableCollection<BCPoint>();

            // The default outline is seven points spanning -50 to 50 on both axes, all with
            // CommonValue 100; the last point differs from the first, so the geometry methods
            // close it by repeating the first point.
            points.Add(new BCPoint(50, 0, 0, 100));
            points.Add(new BCPoint(50, 50, 0, 100));
            points.Add(new BCPoint(0, 50, 0, 100));
            points.Add(new BCPoint(0, 0, 0, 100));

            points.Add(new BCPoint(-50, 0, 0, 100));
            points.Add(new BCPoint(-50, -50, 0, 100));
            points.Add(new BCPoint(50, -50, 0, 100));
            points.ForceNotification();
            rotation = new Point3D(0, 0, 0);
            translation = new Point3D(0, 0, 0);
        }

        /// <summary>
        /// Anchor fields are not copied; the new collection holds copies of the source's BCPoints.
        /// </summary>
        public BCPolylineParams(BCPolylineParams other)
        {
            points = new DelayedObservableCollection<BCPoint>(other.points.Select(p => new BCPoint(p)));
            // Rotation and translation get new Point3D objects, so Read's in-place writes to one
            // instance leave the other unchanged.
            rotation = new Point3D(other.rotation.X, other.rotation.Y, other.rotation.Z);
            translation = new Point3D(other.translation.X, other.translation.Y, other.translation.Z);
        }

        public List<ICurve> getOuter2DPolyline()
        {
            var pol = new List<ICurve>();

            List<Point3D> pp = new List<Point3D>();
            foreach (var p in this.points)
            {
                // Full 3D coordinates are taken from p.point, and the anchor is ignored here.
                pp.Add(new Point3D(p.point.X, p.point.Y, p.point.Z));
            }
            // Closing step: for three points A, B, C with A not equal to C the list becomes A, B,
            // C, A; a list whose ends already compare equal is left as is.
            if (this.points.Count > 0 && pp.First() != pp.Last())
            {
                pp.Add(new Point3D(pp.First().X, pp.First().Y, pp.First().Z));
            }

            var pplin = new LinearPath(pp);
            pplin.Regen(0);
            var plane = Plane.XY;

            // A closed clockwise path is reversed so closed outlines come out counterclockwise in
            // XY; paths of one point skip the test.
            if (this.points.Count > 1 && pplin.IsClosed && pplin.IsOrientedClockwise(plane))
            {
                pplin.Reverse();
            }
            pplin.Regen(0);

            Point3D origin = (pplin.BoxMax + pplin.BoxMin) / 2;

            pplin.Regen(0);

            // The returned list holds exactly one curve.
            pol.Add(pplin);

            return pol;
        }

        public List<ICurve> getOuterPolyline(Plane plane)
        {
            var pol = new List<ICurve>();

            List<Point2D> pp = new List<Point2D>();
            foreach (var p in this.points)
            {
                // The anchor becomes the local origin: with anchor (10, 0), point (50, 0) goes to
                // (40, 0).
                pp.Add(new Point2D(p.X - this.anchor_x, p.Y - this.anchor_y));
            }
            // Closure is decided on the BCPoint objects, not on the shifted Point2D values.
            if (this.points.Count > 0 && this.points.First() != this.points.Last())
            {
                pp.Add(
                    new Point2D(
                    this.points.First().X - this.anchor_x,
                    this.points.First().Y - this.anchor_y));
            }

            var pplin = new LinearPath(plane, pp.ToArray());

            if (this.points.Count > 1 && pplin.IsClosed && pplin.IsOrientedClockwise(plane))
            {
                pplin.Reverse();
            }

            pplin.Regen(0);
            // The rotation axis is the plane's normal, taken from its equation coefficients; only
            // rotation.X is used, in degrees, so 90 becomes pi/2 radians.
            var normal = new Vector3D(plane.Equation.X, plane.Equation.Y, plane.Equation.Z);
            Point3D origin = (pplin.BoxMax + pplin.BoxMin) / 2;
            var rot1 = new Rotation(
                this.rotation.X * Math.PI / 180,
                normal);

            var trans = new Translation(this.translation.X, this.translation.Y, this.translation.Z);

            // The shifted path is rotated about an axis through the world origin along the normal,
            // then moved by translation.
            pplin.TransformBy(trans * rot1);
            pplin.Regen(0);

            pol.Add(pplin);

            return pol;
        }

        public Entity getBlankEntity(Plane plane)
        {
            // An empty list yields a 10 by 10 rectangle region so callers still get an entity;
            // this check also keeps First() below from throwing on an empty sequence.
            if (this.points.Count == 0)
            {
                return Region.CreateRectangle(10, 10, true);
            }

            List<Point2D> pp = new List<Point2D>();
            foreach (var p in this.points)
            {
                pp.Add(new Point2D(p.X - this.anchor_x, p.Y - this.anchor_y));
            }
            if (this.points.First() != this.points.Last())
            {
                pp.Add(
                    new Point2D(
                    this.points.First().X - this.anchor_x,
                    this.points.First().Y - this.anchor_y));
            }

            var pplin = new LinearPath(plane, pp.ToArray());

            if (this.points.Count > 1 && pplin.IsClosed && pplin.IsOrientedClockwise(plane))
            {
                pplin.Reverse();
            }

            pplin.Regen(0);
            // The closed, counterclockwise path becomes the boundary of a planar Region, which is
            // then placed the same way as getOuterPolyline's curve.
            var reg = new Region(pplin);
            reg.Regen(0);
            var normal = new Vector3D(plane.Equation.X, plane.Equation.Y, plane.Equation.Z);
            Point3D origin = (reg.BoxMax + reg.BoxMin) / 2;
            var rot1 = new Rotation(
                this.rotation.X * Math.PI / 180,
                normal);

            var trans = new Translation(this.translation.X, this.translation.Y, this.translation.Z);

            reg.TransformBy(trans * rot1);
            reg.Regen(0);

            return reg;
        }

        /// <summary>
        /// Flat region from the full 3D points, with no placement applied. An empty list returns a
        /// 10 by 10 rectangle region, as getBlankEntity does.
        /// </summary>
        public Entity getBlank2DEntity()
        {
            List<Point3D> pp = new List<Point3D>();
            var plane = Plane.XY;

            foreach (var p in this.points)
            {
                pp.Add(new Point3D(p.point.X, p.point.Y, p.point.Z));
            }
            if (pp.Count == 0)
            {
                return Region.CreateRectangle(10, 10, true);
            }
            // Closure here compares Point3D copies, unlike getBlankEntity, which compares
            // BCPoints.
            if (pp.First() != pp.Last())
            {
                pp.Add(new Point3D(pp.First().X, pp.First().Y, pp.First().Z));
            }

            var pplin = new LinearPath(pp);

            // The test uses the original point count, so paths with one point or fewer are never
            // reversed.
            if (this.points.Count > 1 && pplin.IsClosed && pplin.IsOrientedClockwise(plane))
            {
                pplin.Reverse();
            }

            pplin.Regen(0);
            var reg = new Region(pplin);
            reg.Regen(0);

            return reg;
        }

        public void Write(SerialHierarchicalObjectElement obj)
        {
            // Layout of the "polyline" object: count, then X, Y, Z and CommonValue per point, then
            // translation X, Y, Z and rotation X, Y, Z; anchor fields are not written, and Read
            // must consume values in this order.
            SerialHierarchicalObjectElement poly = obj.beginWriteNewObject("polyline");
            poly.Write(points.Count);
            for (int i = 0; i < points.Count; i++)
            {
                poly.Write(points[i].X);
                poly.Write(points[i].Y);
                poly.Write(points[i].Z);
                poly.Write(points[i].CommonValue);
            }

            poly.Write(translation.X);
            poly.Write(translation.Y);
            poly.Write(translation.Z);
            poly.Write(rotation.X);
            poly.Write(rotation.Y);
            poly.Write(rotation.Z);

            obj.endWriteNewObject();
        }

        public void Read(SerialHierarchicalObjectElement obj)
        {
            // Reads the next child object and expects the layout produced by Write.
            SerialHierarchicalObjectElement poly = obj.ReadObjectElement(null);
            var count = poly.ReadInt32();
            var pts = new List<BCPoint>();
            for (int i = 0; i < count; i++)
            {
                var p = new BCPoint();
                p.X = poly.ReadDouble();
                p.Y = poly.ReadDouble();
                p.Z = poly.ReadDouble();
                p.CommonValue = poly.ReadDouble();
                pts.Add(p);
            }
            // The points property gets a new collection rather than a refill of the old one, so
            // anything still holding the previous collection keeps the old points.
            this.points = new DelayedObservableCollection<BCPoint>(pts);

            // Translation and rotation are updated in place on the existing Point3D objects; the
            // anchor fields keep their current values.
            this.translation.X = poly.ReadDouble();
            this.translation.Y = poly.ReadDouble();
            this.translation.Z = poly.ReadDouble();
            this.rotation.X = poly.ReadDouble();
            this.rotation.Y = poly.ReadDouble();
            this.rotation.Z = poly.ReadDouble();
        }
    }
}
