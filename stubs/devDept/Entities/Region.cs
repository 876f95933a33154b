// Stand-in for devDept.Eyeshot.Entities.Region (outside library not served by any registry): a flat area bounded
// by closed contours in a plane (the first contour the outline, the others holes). Its triangulation, point tests,
// offsets, extrusions and the simple shapes are worked out here; the region booleans and the splitting by curves
// hand on to NetTopologySuite in the region's plane; sweeps, trimming and conversion to solids or surfaces are
// plain stand-ins that give no result.
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using NTS = NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Polygonize;

namespace devDept.Eyeshot.Entities
{
    public class Region : PlanarEntity, IFace
    {
        public Region() : base(Plane.XY)
        {
            ContourList = new List<ICurve>();
            Triangles = new IndexTriangle[0];
            Vertices = new Point3D[0];
        }

        public Region(ICurve contour) : this(new List<ICurve> { contour }) { }

        public Region(ICurve contour, Plane plane) : this(new List<ICurve> { contour }, plane) { }

        /// <summary>The region of the contours (the first the outline, the others holes) in the plane they lie in.</summary>
        public Region(IList<ICurve> contours) : this(contours, null) { }

        public Region(IList<ICurve> contours, Plane plane) : this()
        {
            ContourList = contours.ToList();
            Plane fitted;
            if (plane != null)
                Plane = (Plane)plane.Clone();
            else if (ContourList.Count > 0 && ContourList[0].IsPlanar(double.MaxValue, out fitted))
                Plane = fitted;
            Regen(0);
        }

        public Region(params ICurve[] contours) : this((IList<ICurve>)contours) { }

        /// <summary>Copy constructor: the contours are copied.</summary>
        public Region(Region another) : base(another)
        {
            ContourList = another.ContourList.Select(c => (ICurve)((Entity)c).Clone()).ToList();
            Triangles = another.Triangles?.Select(t => (IndexTriangle)t.Clone()).ToArray();
        }

        public List<ICurve> ContourList { get; set; }

        /// <summary>The triangles of the region's triangulation (on Vertices).</summary>
        public IndexTriangle[] Triangles { get; set; }

        #region Triangulation

        /// <summary>Triangulates the region: Vertices are the contours' points, Triangles fill the outline minus the holes.</summary>
        public override void Regen(double chordalErr)
        {
            if (ContourList == null || ContourList.Count == 0)
            {
                Vertices = new Point3D[0];
                Triangles = new IndexTriangle[0];
                UpdateBoundingBox(null);
                return;
            }
            List<Point3D> outer = Ring(ContourList[0]);
            var holes = ContourList.Skip(1).Select(Ring).Where(r => r.Count >= 3).ToList();
            var vertices = new List<Point3D>(outer);
            foreach (var h in holes)
                vertices.AddRange(h);
            Vertices = vertices.ToArray();
            Triangles = outer.Count >= 3 ? Mesh.TriangulatePolygon(outer, holes, Plane.AxisZ).ToArray() : new IndexTriangle[0];
            UpdateBoundingBox(null);
        }

        public override void Regen(RegenParams data)
        {
            Regen(0);
        }

        public override void TransformBy(Transformation xform)
        {
            foreach (ICurve c in ContourList)
                ((Entity)c).TransformBy(xform);
            Plane.TransformBy(xform);
            Regen(0);
        }

        /// <summary>The contour's points, without the repeated closing point.</summary>
        private static List<Point3D> Ring(ICurve contour)
        {
            var points = Curve.Polyline(contour).Select(p => (Point3D)p.Clone()).ToList();
            if (points.Count > 1 && points[0].DistanceTo(points[points.Count - 1]) <= 1e-12)
                points.RemoveAt(points.Count - 1);
            return points;
        }

        /// <summary>The region's triangulation as a mesh.</summary>
        public Mesh ConvertToMesh(double chordalErr = 0, Mesh.natureType nature = Mesh.natureType.Plain)
        {
            Regen(chordalErr);
            var mesh = new Mesh(Vertices.Select(p => (Point3D)p.Clone()).ToArray(), Triangles.Select(t => (IndexTriangle)t.Clone()).ToArray(), nature)
            {
                Color = Color,
                ColorMethod = ColorMethod,
                LayerName = LayerName
            };
            if (Mesh.IsSmoothNature(nature))
                mesh.UpdateNormals();
            return mesh;
        }

        /// <summary>The region's triangulation as a mesh of the given mesh type.</summary>
        public T ConvertToMesh<T>(double chordalErr = 0, Mesh.natureType nature = Mesh.natureType.Plain) where T : Mesh, new()
        {
            var source = ConvertToMesh(chordalErr, nature);
            var mesh = new T
            {
                MeshNature = nature,
                Vertices = source.Vertices,
                Triangles = source.Triangles,
                Normals = source.Normals,
                Color = Color,
                ColorMethod = ColorMethod,
                LayerName = LayerName
            };
            mesh.UpdateBoundingBox(null);
            return mesh;
        }

        public Mesh[] GetPolygonMeshes() => new[] { ConvertToMesh() };

        public ICurve[] Section(Plane plane, double tolerance) => ConvertToMesh().Section(plane, tolerance);

        /// <summary>Turns the region over: every contour is reversed and the plane flips.</summary>
        public void FlipNormal()
        {
            foreach (ICurve c in ContourList)
                c.Reverse();
            Plane.Flip();
            Regen(0);
        }

        #endregion

        #region Point tests

        /// <summary>Whether the point (projected on the plane) is inside the outline and outside every hole.</summary>
        public bool IsPointInside(Point3D point)
        {
            if (ContourList.Count == 0)
                return false;
            Point2D p = Plane.Project(point);
            if (!InPolygon(p, ContourList[0]))
                return false;
            return !ContourList.Skip(1).Any(h => InPolygon(p, h));
        }

        /// <summary>Whether the point, given in the plane's coordinates, is inside the outline and outside every hole.</summary>
        public bool IsPointInside(Point2D point) => IsPointInside(Plane.PointAt(point));

        /// <summary>Whether the point is within the tolerance of a contour.</summary>
        public bool IsPointOnContour(Point3D point, double tolerance)
        {
            foreach (ICurve c in ContourList)
            {
                double t;
                c.ClosestPointTo(point, out t);
                if (c.PointAt(t).DistanceTo(point) <= tolerance)
                    return true;
            }
            return false;
        }

        private bool InPolygon(Point2D p, ICurve contour)
        {
            Point2D[] ring = Curve.Polyline(contour).Select(q => Plane.Project(q)).ToArray();
            bool inside = false;
            for (int i = 0, j = ring.Length - 1; i < ring.Length; j = i++)
            {
                if ((ring[i].Y > p.Y) != (ring[j].Y > p.Y) &&
                    p.X < (ring[j].X - ring[i].X) * (p.Y - ring[i].Y) / (ring[j].Y - ring[i].Y) + ring[i].X)
                    inside = !inside;
            }
            return inside;
        }

        #endregion

        #region Shapes built from the region

        /// <summary>The contours moved outwards by the distance (inwards when negative), in the region's plane.</summary>
        public ICurve[] QuickOffset(double distance, cornerType corner, double tolerance)
        {
            var result = new List<ICurve>();
            for (int i = 0; i < ContourList.Count; i++)
            {
                Point3D[] points = Curve.Polyline(ContourList[i]);
                // Outwards is to the right of a counter-clockwise outline and to the right of a clockwise hole.
                bool counterclockwise = Vector3D.Dot(LinearPath.NewellNormal(points), Plane.AxisZ) > 0;
                bool outline = i == 0;
                double amount = (counterclockwise == outline) ? distance : -distance;
                result.Add(new LinearPath(LinearPath.OffsetPolyline(points, amount, Plane.AxisZ)));
            }
            return result.ToArray();
        }

        /// <summary>The closed solid mesh made by moving the region along the vector: both caps and the side walls.</summary>
        public Mesh ExtrudeAsMesh(Vector3D amount, double tolerance, Mesh.natureType nature)
        {
            Regen(tolerance);
            int n = Vertices.Length;
            bool alongNormal = Vector3D.Dot(amount, Plane.AxisZ) >= 0;
            var vertices = new List<Point3D>(Vertices.Select(p => (Point3D)p.Clone()));
            vertices.AddRange(Vertices.Select(p => p + amount));
            var triangles = new List<IndexTriangle>();
            foreach (IndexTriangle t in Triangles)
            {
                // The bottom cap faces away from the extrusion, the top cap towards it.
                if (alongNormal)
                {
                    triangles.Add(new IndexTriangle(t.V1, t.V3, t.V2));
                    triangles.Add(new IndexTriangle(t.V1 + n, t.V2 + n, t.V3 + n));
                }
                else
                {
                    triangles.Add(new IndexTriangle(t.V1, t.V2, t.V3));
                    triangles.Add(new IndexTriangle(t.V1 + n, t.V3 + n, t.V2 + n));
                }
            }
            int start = 0;
            for (int c = 0; c < ContourList.Count; c++)
            {
                int count = Ring(ContourList[c]).Count;
                if (count < 2)
                    continue;
                for (int i = 0; i < count; i++)
                {
                    int a = start + i, b = start + (i + 1) % count;
                    triangles.Add(new IndexTriangle(a, b, b + n));
                    triangles.Add(new IndexTriangle(a, b + n, a + n));
                }
                start += count;
            }
            var mesh = new Mesh(vertices.ToArray(), triangles.ToArray(), nature);
            mesh.FixNormals();
            if (Mesh.IsSmoothNature(nature))
                mesh.UpdateNormals();
            return mesh;
        }

        /// <summary>Whether the region has an outline of three points at least and all its points are numbers.</summary>
        public override bool IsValid() => ContourList.Count > 0 && Ring(ContourList[0]).Count >= 3 && base.IsValid();

        /// <summary>Puts the contour enclosing the largest area first, turns it counter-clockwise about the plane's normal and the holes clockwise.</summary>
        public void SortAndOrient()
        {
            if (ContourList.Count == 0)
                return;
            Func<ICurve, double> area = c => Vector3D.Dot(LinearPath.NewellNormal(Curve.Polyline(c)), Plane.AxisZ);
            ContourList = ContourList.OrderByDescending(c => Math.Abs(area(c))).ToList();
            for (int i = 0; i < ContourList.Count; i++)
            {
                bool counterclockwise = area(ContourList[i]) > 0;
                if (counterclockwise != (i == 0))
                    ContourList[i].Reverse();
            }
            Regen(0);
        }

        /// <summary>The region with its outline moved outwards by the distance (inwards when negative) and its holes shrunk by it.</summary>
        public Region Offset(double distance, double tolerance)
        {
            return new Region(QuickOffset(distance, cornerType.Sharp, tolerance), Plane);
        }

        #endregion

        #region Stand-ins for solid modelling

        /// <summary>
        /// The regions into which the curves divide this one: NetTopologySuite's polygonizer over the contours and
        /// the curves in the region's plane, keeping the pieces inside the region.
        /// </summary>
        public Region[] PlanarRegions(IEnumerable<ICurve> dividers)
        {
            var lines = ContourList.Select(c => Coordinates(c, Plane, true)).Concat(dividers.Select(c => Coordinates(c, Plane, false)))
                .Select(points => (NTS.Geometry)Factory.CreateLineString(points));
            var polygonizer = new Polygonizer();
            polygonizer.Add(Factory.BuildGeometry(lines.ToList()).Union());
            NTS.Polygon area = ToPolygon(this, Plane);
            return polygonizer.GetPolygons().Cast<NTS.Polygon>().Where(p => area.Contains(p.InteriorPoint)).Select(p => FromPolygon(p, Plane)).ToArray();
        }

        /// <summary>Surface modelling is not part of this stand-in: no surface comes back.</summary>
        public Surface ConvertToSurface() => null;


        /// <summary>Solid modelling is not part of this stand-in: no solid comes back.</summary>
        public Solid ExtrudeAsSolid(Vector3D amount, double tolerance) => null;

        /// <summary>Solid modelling is not part of this stand-in: no solid comes back.</summary>
        public Solid ConvertToSolid() => null;

        /// <summary>Sweeping is not part of this stand-in: no solid comes back.</summary>
        public Solid SweepAsSolid(ICurve rail, double tolerance, sweepMethodType method = sweepMethodType.Stationary) => null;

        /// <summary>Sweeping is not part of this stand-in: no boundary representation comes back.</summary>
        public Brep SweepAsBrep(ICurve rail, double tolerance, sweepMethodType method = sweepMethodType.Stationary) => null;

        /// <summary>Sweeping is not part of this stand-in: no mesh comes back.</summary>
        public Mesh SweepAsMesh(ICurve rail, double tolerance, sweepMethodType method, Mesh.natureType nature) => null;

        /// <summary>The union of the regions, in the first one's plane (NetTopologySuite's overlay).</summary>
        public static Region[] Union(Region first, Region second) => Overlay(first, second, (a, b) => a.Union(b));

        /// <summary>The first region less the second, in the first one's plane (NetTopologySuite's overlay).</summary>
        public static Region[] Difference(Region first, Region second) => Overlay(first, second, (a, b) => a.Difference(b));

        /// <summary>The common part of the regions, in the first one's plane (NetTopologySuite's overlay).</summary>
        public static Region[] Intersection(Region first, Region second) => Overlay(first, second, (a, b) => a.Intersection(b));

        private static readonly NTS.GeometryFactory Factory = new NTS.GeometryFactory();

        /// <summary>One region for each polygon of the overlay of the regions mapped into the first one's plane.</summary>
        private static Region[] Overlay(Region first, Region second, Func<NTS.Geometry, NTS.Geometry, NTS.Geometry> operation)
        {
            NTS.Geometry result = operation(ToPolygon(first, first.Plane), ToPolygon(second, first.Plane));
            return Enumerable.Range(0, result.NumGeometries).Select(result.GetGeometryN).OfType<NTS.Polygon>()
                .Where(p => !p.IsEmpty).Select(p => FromPolygon(p, first.Plane)).ToArray();
        }

        /// <summary>The region in the plane's coordinates: the first contour the shell, the others holes.</summary>
        private static NTS.Polygon ToPolygon(Region region, Plane plane)
        {
            var rings = region.ContourList.Where(c => Ring(c).Count >= 3).Select(c => Factory.CreateLinearRing(Coordinates(c, plane, true))).ToArray();
            return rings.Length == 0 ? Factory.CreatePolygon() : Factory.CreatePolygon(rings[0], rings.Skip(1).ToArray());
        }

        /// <summary>The curve's points in the plane's coordinates, closed when asked.</summary>
        private static NTS.Coordinate[] Coordinates(ICurve curve, Plane plane, bool closed)
        {
            var points = (closed ? Ring(curve) : Curve.Polyline(curve).ToList()).Select(p => plane.Project(p)).Select(p => new NTS.Coordinate(p.X, p.Y)).ToList();
            if (closed)
                points.Add(points[0].Copy());
            return points.ToArray();
        }

        /// <summary>The polygon back in the plane, its outline counter-clockwise and its holes clockwise.</summary>
        private static Region FromPolygon(NTS.Polygon polygon, Plane plane)
        {
            var rings = new[] { polygon.ExteriorRing }.Concat(polygon.InteriorRings);
            var region = new Region(rings.Select(r => (ICurve)new LinearPath(plane, r.Coordinates.Select(c => new Point2D(c.X, c.Y)).ToList())).ToList(), plane);
            region.SortAndOrient();
            return region;
        }

        /// <summary>Trimming regions by curves is not part of this stand-in: it always fails.</summary>
        public static bool Trim(Region region, IList<ICurve> cutters, out Region[] pieces)
        {
            pieces = new Region[0];
            return false;
        }

        #endregion

        #region Simple shapes

        /// <summary>A width by height rectangle in the XY plane, from the origin or (centered) around it.</summary>
        public static Region CreateRectangle(double width, double height, bool centered = false) => CreateRectangle(Plane.XY, width, height, centered);

        public static Region CreateRectangle(Plane plane, double width, double height, bool centered = false)
        {
            double x0 = centered ? -width / 2 : 0, y0 = centered ? -height / 2 : 0;
            return Rectangle(plane, x0, y0, width, height, 0);
        }

        /// <summary>A width by height rectangle in the XY plane from (x, y), turned by the angle (radians) about that corner.</summary>
        public static Region CreateRectangle(double x, double y, double width, double height, double rotation, bool centered = false)
        {
            double x0 = centered ? x - width / 2 : x, y0 = centered ? y - height / 2 : y;
            return Rectangle(Plane.XY, x0, y0, width, height, rotation);
        }

        private static Region Rectangle(Plane plane, double x0, double y0, double width, double height, double rotation)
        {
            var corners = new[] { new Point2D(x0, y0), new Point2D(x0 + width, y0), new Point2D(x0 + width, y0 + height), new Point2D(x0, y0 + height), new Point2D(x0, y0) };
            double c = Math.Cos(rotation), s = Math.Sin(rotation);
            var points = corners.Select(p => new Point2D(x0 + (p.X - x0) * c - (p.Y - y0) * s, y0 + (p.X - x0) * s + (p.Y - y0) * c)).ToArray();
            return new Region(new LinearPath(plane, points), plane);
        }

        /// <summary>The region inside the closed polygon through the points.</summary>
        public static Region CreatePolygon(IList<Point3D> points)
        {
            var ring = points.ToList();
            if (ring[0] != ring[ring.Count - 1])
                ring.Add((Point3D)ring[0].Clone());
            return new Region(new LinearPath(ring.ToArray()));
        }

        public static Region CreatePolygon(Plane plane, IList<Point2D> points)
        {
            var ring = points.ToList();
            if (ring[0] != ring[ring.Count - 1])
                ring.Add((Point2D)ring[0].Clone());
            return new Region(new LinearPath(plane, ring), plane);
        }

        /// <summary>A disc of the radius around the origin of the XY plane.</summary>
        public static Region CreateCircle(double radius) => CreateCircle(Plane.XY, radius);

        public static Region CreateCircle(Plane plane, double radius) => new Region(new Circle(plane, plane.Origin, radius), plane);

        public static Region CreateEllipse(Plane plane, double radiusX, double radiusY) => new Region(new Ellipse(plane, plane.Origin, radiusX, radiusY), plane);

        #endregion

        public override object Clone() => new Region(this);
    }
}
