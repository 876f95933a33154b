/*
 * Describes a rectangle of width by height centred on the local origin and turns it into Eyeshot
 * curves and regions. Corners are listed counterclockwise from the lower left, with the first
 * corner repeated to close the path. getOuterPolyline and getBlankEntity subtract the anchor,
 * build on the given plane, rotate by rotation.X degrees about the plane normal and then
 * translate; the 2D variants stay in Plane.XY with no anchor or placement. The points list is
 * stored and restored by Write and Read but does not feed the geometry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
namespace LORRAVIA
{
    public class BCRectangularParams : IBCPrimitive
    {
        public bool is_custom_anchor { get; set; }
        public double anchor_x { get; set; }
        public double anchor_y { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<BCPoint> points { get; set; }
        public double width { get; set; }
        public double height { get; set; }
        public Point3D translation { get; set; }
        public Point3D rotation { get; set; }

        public BCRectangularParams()
        {
            // Defaults: a 100 by 100 square, no placement, anchor at the local origin.
            width = 100;
            height = 100;
            rotation = new Point3D(0, 0, 0);
            translation = new Point3D(0, 0, 0);
            anchor_x = 0;
            anchor_y = 0;
            is_custom_anchor = false;

            // Four BCPoints at the origin with CommonValue 100 fill the list; they are serialized
            // but not read by the geometry methods.
            List<BCPoint> pts = new List<BCPoint>();
            for (int i = 0; i < 4; i++)
            {
                pts.Add(new BCPoint(0, 0, 0, 100));
            }
            points = new System.Collections.ObjectModel.ObservableCollection<BCPoint>(pts);
        }

        /// <summary>
        /// Anchor fields are copied along with the other values. The new collection holds copies
        /// of the source's BCPoints.
        /// </summary>
        public BCRectangularParams(BCRectangularParams other)
        {
            is_custom_anchor = other.is_custom_anchor;
            anchor_x = other.anchor_x;
            anchor_y = other.anchor_y;
            width = other.width;
            height = other.height;
            // New Point3D objects keep Read's in-place edits on one instance from reaching the
            // other.
            rotation = new Point3D(other.rotation.X, other.rotation.Y, other.rotation.Z);
            translation = new Point3D(other.translation.X, other.translation.Y, other.translation.Z);
            points = new System.Collections.ObjectModel.ObservableCollection<BCPoint>(other.points.Select(p => new BCPoint(p)));
        }

        public List<ICurve> getOuter2DPolyline()
        {
            var pol = new List<ICurve>();

            var plane = Plane.XY;

            var wdw = this.width;
            var hgt = this.height;

            var pp = new List<Point2D>();
            // Example: width 100 and height 40 give (-50,-20), (50,-20), (50,20), (-50,20) and
            // back to (-50,-20), a counterclockwise loop in XY.
            pp.Add(new Point2D(-wdw / 2, -hgt / 2));
            pp.Add(new Point2D(wdw / 2, -hgt / 2));
            pp.Add(new Point2D(wdw / 2, hgt / 2));
            pp.Add(new Point2D(-wdw / 2, hgt / 2));
            pp.Add(new Point2D(-wdw / 2, -hgt / 2)); // supply closed

            var pplin = new LinearPath(plane, pp.ToArray());
            pplin.Regen(0);

            var normal = new Vector3D(plane.Equation.X, plane.Equation.Y, plane.Equation.Z);
            Point3D origin = (pplin.BoxMax + pplin.BoxMin) / 2;

            pplin.Regen(0);

            // No anchor shift or placement is applied here; the list holds one curve.
            pol.Add(pplin);

            return pol;
        }

        public List<ICurve> getOuterPolyline(Plane plane)
        {
            var pol = new List<ICurve>();

            var wdw = this.width;
            var hgt = this.height;

            var pp = new List<Point2D>();
            pp.Add(new Point2D(-wdw / 2, -hgt / 2));
            pp.Add(new Point2D(wdw / 2, -hgt / 2));
            pp.Add(new Point2D(wdw / 2, hgt / 2));
            pp.Add(new Point2D(-wdw / 2, hgt / 2));
            pp.Add(new Point2D(-wdw / 2, -hgt / 2)); // supply closed

            // Anchor shift: with anchor (10, 5) and a 100 by 40 rectangle, x spans -60 to 40 and y
            // spans -25 to 15.
            for (int i = 0; i < pp.Count; i++)
            {
                pp[i].X -= this.anchor_x;
                pp[i].Y -= this.anchor_y;
            }

            var pplin = new LinearPath(plane, pp.ToArray());
            pplin.Regen(0);
            // Only rotation.X is applied, converted from degrees to radians, about the plane
            // normal.
            var normal = new Vector3D(plane.Equation.X, plane.Equation.Y, plane.Equation.Z);
            Point3D origin = (pplin.BoxMax + pplin.BoxMin) / 2;
            var rot1 = new Rotation(
                this.rotation.X * Math.PI / 180,
                normal);
            var trans = new Translation(this.translation.X, this.translation.Y, this.translation.Z);

            // The shifted rectangle is rotated about an axis through the world origin, then moved
            // by translation.
            pplin.TransformBy(trans * rot1);
            pplin.Regen(0);

            pol.Add(pplin);

            return pol;
        }

        public Entity getBlankEntity(Plane plane)
        {
            var wdw = this.width;
            var hgt = this.height;

            var pp = new List<Point2D>();
            pp.Add(new Point2D(-wdw / 2, -hgt / 2));
            pp.Add(new Point2D(wdw / 2, -hgt / 2));
            pp.Add(new Point2D(wdw / 2, hgt / 2));
            pp.Add(new Point2D(-wdw / 2, hgt / 2));
            pp.Add(new Point2D(-wdw / 2, -hgt / 2)); // supply closed

            for (int i = 0; i < pp.Count; i++)
            {
                pp[i].X -= this.anchor_x;
                pp[i].Y -= this.anchor_y;
            }

            // The region's boundary is the same shifted rectangle as in getOuterPolyline, placed
            // by the same rotation and translation.
            var reg = new Region(new LinearPath(plane, pp.ToArray()));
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

        public Entity getBlank2DEntity()
        {
            var wdw = this.width;
            var hgt = this.height;
            var angle = this.rotation.X;
            var plane = Plane.XY;

            // The region stays centred on the origin in XY; anchor, rotation and translation are
            // not applied, and no Regen is called before returning.
            var pp = new List<Point2D>();
            pp.Add(new Point2D(-wdw / 2, -hgt / 2));
            pp.Add(new Point2D(wdw / 2, -hgt / 2));
            pp.Add(new Point2D(wdw / 2, hgt / 2));
            pp.Add(new Point2D(-wdw / 2, hgt / 2));
            pp.Add(new Point2D(-wdw / 2, -hgt / 2)); // supply closed

            var reg = new Region(new LinearPath(plane, pp.ToArray()));
            var normal = new Vector3D(plane.Equation.X, plane.Equation.Y, plane.Equation.Z);
            return reg;
        }

        public void Write(SerialHierarchicalObjectElement obj)
        {
            // Layout of the "rect" object: point count, four doubles per point, width, height,
            // translation X, Y, Z, then rotation X, Y, Z; anchors are not written.
            SerialHierarchicalObjectElement poly = obj.beginWriteNewObject("rect");
            poly.Write(points.Count);
            for (int i = 0; i < points.Count; i++)
            {
                poly.Write(points[i].X);
                poly.Write(points[i].Y);
                poly.Write(points[i].Z);
                poly.Write(points[i].CommonValue);
            }

            poly.Write(width);
            poly.Write(height);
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
            // Values are read back in exactly the order Write emits them.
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
            // A DelayedObservableCollection is assigned to the ObservableCollection-typed
            // property, replacing the previous collection instead of refilling it.
            this.points = new DelayedObservableCollection<BCPoint>(pts);

            this.width = poly.ReadDouble();
            this.height = poly.ReadDouble();

            // The existing Point3D objects are changed in place; the anchor fields keep whatever
            // values they had before Read.
            this.translation.X = poly.ReadDouble();
            this.translation.Y = poly.ReadDouble();
            this.translation.Z = poly.ReadDouble();
            this.rotation.X = poly.ReadDouble();
            this.rotation.Y = poly.ReadDouble();
            this.rotation.Z = poly.ReadDouble();
        }
    }
}
