/*
 * Imprints points or a polyline onto a copy of a triangle mesh. The Input setter clones the mesh,
 * moves its used vertices and triangles into _pts and _mts, orients the triangles, and builds a
 * spatial tree over them unless one was passed in. All three retriangulation methods read that
 * shared state. RetriangulateMeshWithPoints inserts the given points as mesh vertices. The edge
 * and geodesic methods run it first, then hand the result to an ImprintPolyline, which cuts the
 * polyline into the triangles or splits the mesh into the regions it bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using EntityOperators;
using devDept.Geometry;

using Dallatix.RTree;

namespace LORRAVIA
{
    public class GeodesicPatch
    {
        Mesh _input;

        /// <summary>
        /// Distance within which a point counts as lying on a triangle. It is used both to find
        /// coincident triangles and as the snap tolerance when vertices are inserted.
        /// </summary>
        public const double ImprintTolerance = 0.1;

        /// <summary>
        /// Spatial index over _mts. A tree given to the constructor is used as it is, and no new
        /// one is built.
        /// </summary>
        private RTree<int> _ftree;
        private List<IndexTriangle> _mts;
        private List<Point3D> _pts;

        public GeodesicPatch(devDept.Eyeshot.Entities.Mesh input, RTree<int> ftree = null)
        {
            _ftree = ftree;
            Input = input;
        }

        public devDept.Eyeshot.Entities.Mesh Input
        {
            get
            {
                return _input;
            }
            private set
            {
                // A null mesh leaves earlier state untouched. On first use that means _mts and
                // _pts stay null, so every retriangulation returns null.
                if (value != null)
                {
                    _input = value.Clone() as Mesh;

                    EntityOperators.Filter.FilterOutUnusedVertices(_input.Triangles.ToList(), _input.Vertices.ToList(), out _mts, out _pts, out int[] _);
                }
                if (_mts != null && _pts != null)
                {
                    EntityOperators.MeshUtility.OrientTriangles(_mts, 0);

                    if (_ftree == null)  _ftree = RTreeUtility.BuildTree(_mts, _pts);

                } 
            }
        }

        public bool RemoveDegenerateTriangles { get; set; }
        public bool RemoveUnusedVertices { get; set; }
        public devDept.Eyeshot.Entities.Mesh RetriangulateMeshWithPoints(IList<Point3D> pts,
            bool require_all_points_on_mesh = false)
        {
            if (pts == null || pts.Count == 0) return null;

            if (_ftree == null || _mts == null || _pts == null)
                return null;

            // Duplicate input points are merged first, so each location is inserted only once.
            RTreeUtility.BuildTree(pts, out var filtered_pts, unique: true);

            var v2mtids = RTreeUtility.CoincidentMTsAtPoint(filtered_pts, _ftree, _pts, _mts, false, ImprintTolerance);
            // A point with no triangle within ImprintTolerance is counted as invalid.
            var ninvalid = v2mtids.Where(v2mtid => v2mtid.Index == null || v2mtid.Index.Count == 0).Count();

            // Strict mode rejects any off-mesh point; otherwise at least one point must hit the
            // mesh. With 5 points and 2 off the mesh, strict mode fails, while lenient mode passes
            // because 2 < 5.
            var approve = require_all_points_on_mesh ? ninvalid == 0 : ninvalid < v2mtids.Count;
            if (!approve)
            {
                Console.Out.WriteLine("There are " + ninvalid.ToString() + " number of points not coincident to the specified geometry");
            }
            if (!approve) return null;
            return MeshUtility.InsertVertices(v2mtids, _pts, _mts, 
                epsilon: 1e-6, snap_tol: ImprintTolerance,
                RemoveDegenerateTriangles, RemoveUnusedVertices);
        }
        public devDept.Eyeshot.Entities.Mesh RetriangulateMeshWithEdges(LinearPath input, bool require_all_points_on_mesh = false)
        {
            Mesh mesh = null;
            if (input != null)
            {
                // The vertices are cloned, so insertion and imprinting do not share Point3D
                // objects with the caller's path.
                Point3D[] pts = input.Vertices.Select(pt => pt.Clone() as Point3D).ToArray();
                mesh = RetriangulateMeshWithPoints(pts, require_all_points_on_mesh);
                if (mesh == null) return null;
                // The imprinter works on the retriangulated mesh, whose vertices now include the
                // path points, so RecordVertices can match them within its default tolerance.
                var imprint = new ImprintPolyline(mesh.Triangles, mesh.Vertices);
                // A closed input makes RecordVertices append the first vertex index again, so the
                // imprinted loop ends where it started.
                imprint.RecordVertices(pts, input.IsClosedICurve());
                mesh = imprint.EdgeImprinted();
            }

            return mesh;
        }
        public void GeodesicPath(LinearPath input, out Mesh imprinted, out EntityOperators.Map.KeyedHashset<int, int> components,
            out LinearPath geodesic, double tol = 1e-6)
        {
            geodesic = null;
            imprinted = null;
            components = null;
            if (input == null) return;
            var pts = input.Vertices.Select(pt => pt.Clone() as Point3D).ToArray();
            // Strict mode is off here, so some points may miss the mesh. RecordVertices later
            // drops the points that match no vertex.
            imprinted = RetriangulateMeshWithPoints(pts);
            if (imprinted == null) return;
            var imprint = new ImprintPolyline(imprinted.Triangles, imprinted.Vertices);
            imprint.RecordVertices(pts);
            // Splits the imprinted mesh into triangle groups separated by the path. If this fails,
            // geodesic stays null.
            if (!imprint.MeshComponents(out imprinted, out components)) return;
            geodesic = imprint.GeodesicPath;
        }
    }
}
