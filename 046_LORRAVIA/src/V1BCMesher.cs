// Stand-in for the native 2D boundary-constrained mesher behind IV1BCMesher (its module is not in
// this source): the triangulation hands on to the served NetTopologySuite's conforming Delaunay
// triangulation.
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries.Utilities;
using NetTopologySuite.Triangulate;
using NetTopologySuite.Triangulate.QuadEdge;
using System;
using System.Collections.Generic;
using System.Linq;
using NTS = NetTopologySuite.Geometries;

namespace LORRAVIA
{
    /// <summary>
    /// Meshes in the XY plane: the first path is the outer boundary, every later path is a
    /// constraint whose segments become triangle edges (split where the triangulation needs it),
    /// and the points are further vertices. Only triangles inside the boundary are kept.
    /// </summary>
    public class V1BCMesher : IV1BCMesher
    {
        private static readonly NTS.GeometryFactory Factory = new NTS.GeometryFactory();

        private double[] _verts = new double[0];
        private int[] _triangles = new int[0];

        public void set(List<LinearPath> _l, List<Point3D> _p)
        {
            set(_l, _p, null);
        }

        /// <summary>
        /// Refuses a missing boundary or one of fewer than three vertices. The worker is not
        /// consulted: the triangulation is one call.
        /// </summary>
        public void set(List<LinearPath> _l, List<Point3D> _p, RFCBackgroundWorker bw)
        {
            if (_l == null || _l.Count == 0 || _l[0].Vertices.Length < 3)
                throw new ArgumentException("The mesher needs a boundary of at least three vertices.");

            NTS.Coordinate[] ring = _l[0].Vertices.Select(v => new NTS.Coordinate(v.X, v.Y)).ToArray();
            if (!ring[0].Equals2D(ring[ring.Length - 1]))
                ring = ring.Concat(new[] { ring[0] }).ToArray();
            NTS.Polygon area = Factory.CreatePolygon(ring);
            NTS.Coordinate[] sites = _p.Select(p => new NTS.Coordinate(p.X, p.Y)).ToArray();
            NTS.MultiLineString paths = Factory.CreateMultiLineString(_l.Skip(1)
                .Select(path => Factory.CreateLineString(path.Vertices.Select(v => new NTS.Coordinate(v.X, v.Y)).ToArray())).ToArray());

            // The paths are clipped to the boundary and noded: the constraints may meet only at
            // their ends.
            NTS.Geometry inside = Factory.CreateMultiLineString(LinearComponentExtracter.GetLines(area.Intersection(paths))
                .Cast<NTS.LineString>().ToArray()).Union();
            // Vertices closer than a billionth of the boundary's extent are one.
            double tolerance = 1e-9 * Math.Max(area.EnvelopeInternal.Width, area.EnvelopeInternal.Height);
            QuadEdgeSubdivision subdivision;
            try
            {
                subdivision = Triangulate(sites, area.Boundary.Union(inside), tolerance);
            }
            catch (ConstraintEnforcementException)
            {
                // A path meeting the boundary at a very acute angle (a contour touching its convex
                // hull) defeats the conforming of the boundary: its vertices are then sites, and
                // the triangles outside it are dropped below.
                subdivision = Triangulate(sites.Concat(ring).ToArray(), inside, tolerance);
            }

            // The output starts with the four corners of the input's bounding rectangle, as the
            // native mesher's did: its callers skip four vertices and shift the indices by four.
            NTS.Envelope box = area.EnvelopeInternal.Copy();
            box.ExpandToInclude(paths.EnvelopeInternal);
            foreach (NTS.Coordinate site in sites)
                box.ExpandToInclude(site);
            var verts = new List<double> { box.MinX, box.MinY, box.MaxX, box.MinY, box.MaxX, box.MaxY, box.MinX, box.MaxY };
            var indices = new Dictionary<NTS.Coordinate, int>();
            var triangles = new List<int>();
            foreach (NTS.Coordinate[] tri in subdivision.GetTriangleCoordinates(false))
            {
                var centroid = new NTS.Coordinate((tri[0].X + tri[1].X + tri[2].X) / 3, (tri[0].Y + tri[1].Y + tri[2].Y) / 3);
                if (!PointLocation.IsInRing(centroid, ring))
                    continue;

                // Counterclockwise seen from +Z.
                bool clockwise = Orientation.Index(tri[0], tri[1], tri[2]) == OrientationIndex.Clockwise;
                foreach (NTS.Coordinate c in clockwise ? new[] { tri[0], tri[2], tri[1] } : new[] { tri[0], tri[1], tri[2] })
                {
                    if (!indices.TryGetValue(c, out int index))
                    {
                        index = indices.Count + 4;
                        indices.Add(c, index);
                        verts.Add(c.X);
                        verts.Add(c.Y);
                    }
                    triangles.Add(index);
                }
            }
            _verts = verts.ToArray();
            _triangles = triangles.ToArray();
        }

        /// <summary>
        /// The conforming Delaunay triangulation of the sites and the constraint lines' vertices,
        /// with every constraint segment a union of triangle edges.
        /// </summary>
        private static QuadEdgeSubdivision Triangulate(NTS.Coordinate[] sites, NTS.Geometry constraints, double tolerance)
        {
            var builder = new ConformingDelaunayTriangulationBuilder { Tolerance = tolerance };
            builder.SetSites(Factory.CreateMultiPointFromCoords(sites));
            builder.Constraints = constraints;
            return builder.GetSubdivision();
        }

        /// <summary>
        /// X and Y of each vertex in turn, the four bounding corners first.
        /// </summary>
        public double[] GetVerts()
        {
            return _verts;
        }

        /// <summary>
        /// Three vertex indices a triangle, counting the four bounding corners.
        /// </summary>
        public int[] GetTriangles()
        {
            return _triangles;
        }
    }
}
