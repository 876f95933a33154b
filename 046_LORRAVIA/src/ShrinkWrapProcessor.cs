/*
 * Turns Eyeshot entities into point, segment and mesh sets, copies them into CGALInterop types and
 * runs CGALInterop.Interop.ShrinkWrap, converting each wrap back to an Eyeshot Mesh. Callers run
 * PrepareGeometry first, may then ask GetDefaultAlphaAndOffset for starting values, and then call
 * ExecuteShrinkWrap. ExecuteShrinkWrap reuses its last results until alpha, offset or the prepared
 * geometry change. In single-wrap mode all inputs are merged once and wrapped together; otherwise
 * each set is wrapped on its own. The patch finder classes chain a start triangle, a triangle
 * graph and GraphAlgo.FindConnected to collect a connected set of triangles.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Keeps the prepared geometry and the last results between calls, so one instance serves one
    /// prepared input at a time.
    /// </summary>
    public class ShrinkWrapProcessor
    {
        /// <summary>
        /// One inner list per entity that produced points; empty lists are never added.
        /// </summary>
        private List<List<Point3D>> _pointCloudSets;
        /// <summary>
        /// One inner list per curve entity, holding the consecutive segments of its linear path.
        /// </summary>
        private List<List<Segment3D>> _segmentSets;
        /// <summary>
        /// Meshes built from face entities; GetDefaultAlphaAndOffset and CheckForValidGeometry read
        /// these Eyeshot lists, not the CGAL ones.
        /// </summary>
        private List<Mesh> _meshes;

        /// <summary>
        /// Coordinate copies of the Eyeshot lists, rebuilt by ConvertToCGALFormat; meshes that fail
        /// conversion are left out, so _cgalMeshes can be shorter than _meshes.
        /// </summary>
        private List<List<CGALInterop.Point3D>> _cgalPointCloudSets;
        private List<List<CGALInterop.Segment3D>> _cgalSegmentSets;
        private List<CGALInterop.Mesh> _cgalMeshes;

        /// <summary>
        /// True merges every input into one wrap; false gives one wrap per point set, segment set
        /// and mesh.
        /// </summary>
        private bool _singleWrap;

        // Dirty check and caching
        private double _lastAlpha = -1;
        /// <summary>
        /// The -1 values only mark that nothing has run yet; the cache is also guarded by _dirty,
        /// which starts true.
        /// </summary>
        private double _lastOffset = -1;
        private List<Mesh> _lastResults = new List<Mesh>();
        /// <summary>
        /// Set by PrepareGeometry and cleared after a full execution, so new geometry is wrapped
        /// again even when alpha and offset repeat.
        /// </summary>
        private bool _dirty = true;

        /// <summary>
        /// Filled only in single-wrap mode; each may be null when that kind of input is absent, and
        /// that null goes straight to ShrinkWrap.
        /// </summary>
        private List<CGALInterop.Point3D> _combinedPointCloud;
        private List<CGALInterop.Segment3D> _combinedSegments;
        private CGALInterop.Mesh _combinedMesh;

        public ShrinkWrapProcessor()
        {
            _pointCloudSets = new List<List<Point3D>>();
            _segmentSets = new List<List<Segment3D>>();
            _meshes = new List<Mesh>();

            _cgalPointCloudSets = new List<List<CGALInterop.Point3D>>();
            _cgalSegmentSets = new List<List<CGALInterop.Segment3D>>();
            _cgalMeshes = new List<CGALInterop.Mesh>();

            _singleWrap = false;

            _combinedPointCloud = null;
            _combinedSegments = null;
            _combinedMesh = null;
        }

        /// <summary>
        /// Returns false for a null sequence or when no entity yields geometry; either way the old
        /// cache is invalidated, and after the second case the Eyeshot lists are empty, so
        /// ExecuteShrinkWrap throws.
        /// </summary>
        public bool PrepareGeometry(IEnumerable<Entity> entities, bool singleWrap)
        {
            if (entities == null)
                return false;

            _singleWrap = singleWrap;

            _pointCloudSets = new List<List<Point3D>>();
            _segmentSets = new List<List<Segment3D>>();
            _meshes = new List<Mesh>();

            // Marked dirty before conversion so even a failed prepare stops stale results being
            // returned.
            _dirty = true;

            // Convert the entities into geometry
            foreach (Entity ent in entities)
            {
                List<Point3D> pointCloud = new List<Point3D>();
                List<Segment3D> segments = new List<Segment3D>();
                Mesh mesh = null;
                // The branches in GetGeometryFromEntity are exclusive, so each entity feeds at
                // most one of the three lists.
                GetGeometryFromEntity(ent, pointCloud, segments, ref mesh);

                if (pointCloud.Count > 0)
                    _pointCloudSets.Add(pointCloud);
                if (segments.Count > 0)
                    _segmentSets.Add(segments);
                if (mesh != null)
                    _meshes.Add(mesh);
            }

            if (!_pointCloudSets.Any() && !_segmentSets.Any() && !_meshes.Any())
                return false;

            // Must follow the loop because it copies from the Eyeshot lists just filled.
            ConvertToCGALFormat();

            // Combining here means repeated ExecuteShrinkWrap calls with new parameters reuse the
            // merged inputs instead of merging again.
            if (_singleWrap)
            {
                _combinedPointCloud = CombinePointClouds(_cgalPointCloudSets);
                _combinedSegments = CombineSegments(_cgalSegmentSets);
                _combinedMesh = CombineMeshes(_cgalMeshes);
            }

            return true;
        }

        /// <summary>
        /// Each local is true when its kind of geometry is absent, so the method returns true when
        /// at least one Eyeshot collection holds data.
        /// </summary>
        private bool CheckForValidGeometry()
        {
            bool hasPointCloud = (_pointCloudSets == null || !_pointCloudSets.Any() || _pointCloudSets.All(pc => pc == null || !pc.Any()));
            bool hasSegments = (_segmentSets == null || !_segmentSets.Any() || _segmentSets.All(ss => ss == null || !ss.Any()));
            bool hasMesh = (_meshes == null || !_meshes.Any());

            return !(hasPointCloud
                && hasSegments
                && hasMesh);
        }

        /// <summary>
        /// Get a default alpha and offset value based on the extents of the prepared geometry.
        /// returns a tuple where the Item1 is default alpha and Item 2 is default offset.
        /// To signify failure, returns (-1,-1).
        /// </summary>
        public (double, double) GetDefaultAlphaAndOffset()
        {
            // -----------------------------
            // 1. Validate Input
            // -----------------------------
            if (!CheckForValidGeometry())
                return (-1, -1);

            // Stay null if no branch below assigns them, which the check after the branches turns
            // into (-1, -1).
            Point3D ptMin = null;
            Point3D ptMax = null;

            // In single-wrap mode the box covers every input; otherwise only the first set of the
            // first non-empty kind, in the order points, segments, meshes, which is also the first
            // set ExecuteShrinkWrap wraps.
            if (_singleWrap)
            {
                // Merge all geometry into a single point list
                List<Point3D> allPoints = new List<Point3D>();

                foreach (var pc in _pointCloudSets)
                    allPoints.AddRange(pc);

                foreach (var segSet in _segmentSets)
                    foreach (var seg in segSet)
                    {
                        // Segment endpoints are enough because straight segments never leave the
                        // box of their ends.
                        allPoints.Add(seg.P0);
                        allPoints.Add(seg.P1);
                    }

                foreach (var mesh in _meshes)
                    allPoints.AddRange(mesh.Vertices);

                Utility.BoundingBox(allPoints, out ptMin, out ptMax);
            }
            else
            {
                // Use the first available geometry set
                if(_pointCloudSets.Any())
                {
                    Utility.BoundingBox(_pointCloudSets[0], out ptMin, out ptMax);
                }
                else if(_segmentSets.Any())
                {
                    List<Segment3D> firstSegmentSet = _segmentSets[0];
                    List<Point3D> pointsInSegments = new List<Point3D>();
                    foreach (Segment3D seg in firstSegmentSet)
                    {
                        pointsInSegments.Add(seg.P0);
                        pointsInSegments.Add(seg.P1);
                    }

                    Utility.BoundingBox(pointsInSegments, out ptMin, out ptMax);
                }
                else if(_meshes.Any())
                {
                    Utility.BoundingBox(_meshes[0].Vertices, out ptMin, out ptMax);
                }
            }

            // Guards the case where neither branch assigned both corners.
            if (ptMin == null || ptMax == null)
                return (-1, -1);

            // -----------------------------
            // 2. Diagonal length -> alpha
            // -----------------------------
            double diag =
                Math.Sqrt(
                    Math.Pow(ptMax.X - ptMin.X, 2) +
                    Math.Pow(ptMax.Y - ptMin.Y, 2) +
                    Math.Pow(ptMax.Z - ptMin.Z, 2)
                );

            // For a box of 3 by 4 by 12 the diagonal is 13, so alpha is 1.3 and offset 13/300,
            // about 0.04333, before both go through RoundToSignificantDigits with 3.
            double alpha = diag / RELATIVE_ALPHA_DIVISOR;
            // -----------------------------
            // 3. Diagonal length -> offset
            // -----------------------------
            double offset = diag / RELATIVE_OFFSET_DIVISOR;

            // -----------------------------
            // 4. Round results
            // -----------------------------
            alpha = RoundDouble.RoundToSignificantDigits(alpha, 3);
            offset = RoundDouble.RoundToSignificantDigits(offset, 3);

            return (alpha, offset);
        }
        
        /// <summary>
        /// A cache hit returns the same list instance as the previous call, so changes a caller
        /// makes to that list show up in later cached returns.
        /// </summary>
        public List<Mesh> ExecuteShrinkWrap(double alpha, double offset)
        {
            // Exact double comparison: any difference in alpha or offset forces a new run.
            if (alpha == this._lastAlpha && offset == this._lastOffset && _dirty == false)
                return this._lastResults;

            // Only reached on a cache miss; it throws when the Eyeshot lists are empty, for
            // example after PrepareGeometry returned false.
            if (!CheckForValidGeometry())
                throw new InvalidOperationException("Geometry not prepared. Call PrepareGeometry first.");

            // Proceed with execution
            List<Mesh> results = new List<Mesh>();

            if (_singleWrap)
            {
                // An empty mesh passed to the interop call to receive the wrapped surface.
                CGALInterop.Mesh result = new CGALInterop.Mesh();

                CGALInterop.Interop.ShrinkWrap(
                    _combinedPointCloud,
                    _combinedMesh,
                    _combinedSegments,
                    alpha,
                    offset,
                    result);

                Mesh eyeshotResult = GetEyeshotMeshFromShrinkWrapMesh(result);
                // A wrap whose result lacks vertices or triangles converts to null and is dropped,
                // so the list may hold fewer meshes than inputs.
                if (eyeshotResult != null)
                    results.Add(eyeshotResult);
            }
            else
            {
                // Each set is wrapped alone with nulls for the other two inputs; results come in
                // the order point sets, then segment sets, then meshes.
                foreach (List<CGALInterop.Point3D> pointSet in _cgalPointCloudSets)
                {
                    CGALInterop.Mesh result = new CGALInterop.Mesh();

                    CGALInterop.Interop.ShrinkWrap(
                        pointSet,
                        null,
                        null,
                        alpha,
                        offset,
                        result);

                    Mesh eyeshotResult = GetEyeshotMeshFromShrinkWrapMesh(result);
                    if (eyeshotResult != null)
                        results.Add(eyeshotResult);
                }

                foreach (List<CGALInterop.Segment3D> segmentSet in _cgalSegmentSets)
                {
                    CGALInterop.Mesh result = new CGALInterop.Mesh();

                    CGALInterop.Interop.ShrinkWrap(
                        null,
                        null,
                        segmentSet,
                        alpha,
                        offset,
                        result);

                    Mesh eyeshotResult = GetEyeshotMeshFromShrinkWrapMesh(result);
                    if (eyeshotResult != null)
                        results.Add(eyeshotResult);
                }

                foreach (CGALInterop.Mesh mesh in _cgalMeshes)
                {
                    CGALInterop.Mesh result = new CGALInterop.Mesh();

                    CGALInterop.Interop.ShrinkWrap(
                        null,
                        mesh,
                        null,
                        alpha,
                        offset,
                        result);

                    Mesh eyeshotResult = GetEyeshotMeshFromShrinkWrapMesh(result);
                    if (eyeshotResult != null)
                        results.Add(eyeshotResult);
                }
            }

            // Cache fields change only after every wrap has finished, so an exception from the
            // interop leaves the previous cache and dirty flag untouched.
            this._lastAlpha = alpha;
            this._lastOffset = offset;
            this._lastResults = results;
            this._dirty = false;

            return results;
        }

        /// <summary>
        /// Type tests run in the order IFace, Point, ICurve, PointCloud, FastPointCloud and the
        /// first match wins; any other entity adds nothing. Lists are appended to, while the mesh
        /// is replaced through ref.
        /// </summary>
        private static void GetGeometryFromEntity(
            Entity ent, 
            List<Point3D> pointCloud, 
            List<Segment3D> segments, 
            ref Mesh mesh)
        {
            if (ent is IFace)
            {
                Mesh entMesh = Geometer.ConvertToMesh(ent, null, false, true);
                // A missing mesh or vertex array leaves the ref mesh as it was, null when called
                // from PrepareGeometry.
                if (entMesh?.Vertices == null)
                    return;

                mesh = entMesh; 
            }
            else if (ent is Point)
            {
                pointCloud.Add((ent as Point).Position);
            }
            else if(ent is ICurve)
            {
                LinearPath linPath = (ent as ICurve).ToLinearPath(false, 0.001);
                if (linPath?.Vertices == null)
                    return;

                // Joins consecutive vertices, so a path with 4 vertices gives 3 segments and one
                // with a single vertex gives none.
                for (int i = 0; i < linPath.Vertices.Length - 1; i++)
                {
                    segments.Add(new Segment3D(linPath.Vertices[i], linPath.Vertices[i + 1]));
                }
            }
            else if(ent is PointCloud pc)
            {
                if (pc?.Vertices == null)
                    return;

                pointCloud.AddRange(pc.Vertices);
            }
            else if(ent is FastPointCloud fpc)
            {
                // A flat array whose length is not a multiple of 3 is rejected entirely: length 9
                // gives 3 points, length 10 gives none.
                if(fpc?.PointArray == null || fpc.PointArray.Length % 3 != 0)
                    return;

                // This fastpointcloud is 1D array used to represent a 3D array
                for (int i = 0; i < fpc.PointArray.Length; i += 3)
                {
                    pointCloud.Add(new Point3D(
                        fpc.PointArray[i],
                        fpc.PointArray[i + 1],
                        fpc.PointArray[i + 2]));
                }
            }
            return;
        }

        /// <summary>
        /// Replaces all three CGAL lists with fresh copies so sets from an earlier PrepareGeometry
        /// never mix with the current ones.
        /// </summary>
        private void ConvertToCGALFormat()
        {
            _cgalPointCloudSets = new List<List<CGALInterop.Point3D>>();
            _cgalSegmentSets = new List<List<CGALInterop.Segment3D>>();
            _cgalMeshes = new List<CGALInterop.Mesh>();

            // Point clouds
            foreach (List<Point3D> pointCloud in _pointCloudSets)
            {
                List<CGALInterop.Point3D> shrinkWrapFriendlyPoints = new List<CGALInterop.Point3D>();
                foreach (Point3D point in pointCloud)
                {
                    shrinkWrapFriendlyPoints.Add(GetShrinkWrapFriendlyPointFromEyeshotPoint(point));
                }
                _cgalPointCloudSets.Add(shrinkWrapFriendlyPoints);
            }

            // Segments
            foreach (List<Segment3D> segmentSet in _segmentSets)
            {
                List<CGALInterop.Segment3D> shrinkWrapFriendlySegments = new List<CGALInterop.Segment3D>();
                foreach (Segment3D segment in segmentSet)
                {
                    shrinkWrapFriendlySegments.Add(GetShrinkWrapFriendlySegmentFromEyeshotSegment(segment));
                }
                _cgalSegmentSets.Add(shrinkWrapFriendlySegments);
            }

            // Meshes
            foreach (Mesh mesh in _meshes)
            {
                CGALInterop.Mesh shrinkWrapFriendlyMesh = GetShrinkWrapFriendlyMeshFromEyeshotMesh(mesh);
                // Meshes lacking triangles or vertices convert to null and are skipped here.
                if (shrinkWrapFriendlyMesh != null)
                    _cgalMeshes.Add(shrinkWrapFriendlyMesh);
            }
        }

        private static CGALInterop.Point3D GetShrinkWrapFriendlyPointFromEyeshotPoint(Point3D p)
        {
            return new CGALInterop.Point3D(p.X, p.Y, p.Z);
        }

        private static CGALInterop.Segment3D GetShrinkWrapFriendlySegmentFromEyeshotSegment(Segment3D segment)
        {
            CGALInterop.Point3D p0 = GetShrinkWrapFriendlyPointFromEyeshotPoint(segment.P0);
            CGALInterop.Point3D p1 = GetShrinkWrapFriendlyPointFromEyeshotPoint(segment.P1);

            return new CGALInterop.Segment3D(p0, p1);
        }

        /// <summary>
        /// Vertices are copied index for index, so triangle indices stay valid without remapping.
        /// </summary>
        private static CGALInterop.Mesh GetShrinkWrapFriendlyMeshFromEyeshotMesh(Mesh em)
        {
            // NOTE -- faces of the mesh are ignored. This was decision was made as a performance optimization and because we really just
            // need the triangles. And the faces come from other settings on the mesh. 

            CGALInterop.Mesh sm = new CGALInterop.Mesh();
            if (em == null || em.Triangles == null || em.Vertices == null)
                return null;

            sm.Vertices = new CGALInterop.Point3D[em.Vertices.Length];
            for (int i = 0; i < em.Vertices.Length; i++)
            {
                sm.Vertices[i] = new CGALInterop.Point3D(em.Vertices[i].X, em.Vertices[i].Y, em.Vertices[i].Z);
            }

            sm.Triangles = new CGALInterop.IndexTriangle[em.Triangles.Length];
            for (int i = 0; i < em.Triangles.Length; i++)
                sm.Triangles[i] = new CGALInterop.IndexTriangle(em.Triangles[i].V1, em.Triangles[i].V2, em.Triangles[i].V3);

            return sm;
        }

        /// <summary>
        /// The reverse copy, again keeping vertex order so the triangle indices still match.
        /// </summary>
        private static Mesh GetEyeshotMeshFromShrinkWrapMesh(CGALInterop.Mesh sm)
        {
            Mesh em = new Mesh();
            if (sm == null || sm.Triangles == null || sm.Vertices == null)
                return null;

            em.Vertices = new Point3D[sm.Vertices.Length];
            for (int i = 0; i < sm.Vertices.Length; i++)
            {
                em.Vertices[i] = new Point3D(sm.Vertices[i].X, sm.Vertices[i].Y, sm.Vertices[i].Z);
            }

            em.Triangles = new IndexTriangle[sm.Triangles.Length];
            for (int i = 0; i < sm.Triangles.Length; i++)
            {
                em.Triangles[i] = new IndexTriangle(sm.Triangles[i].V1, sm.Triangles[i].V2, sm.Triangles[i].V3);
            }

            return em;
        }

        /// <summary>
        /// Returns null both for no sets and for sets that are all empty, so ShrinkWrap gets null
        /// instead of an empty list.
        /// </summary>
        private static List<CGALInterop.Point3D> CombinePointClouds(List<List<CGALInterop.Point3D>> pointCloudSets)
        {
            // Early exit if the pointCloudSets is null or has no point clouds in it. Because we're returning a
            // combined list parameter, there isn't any reason to do allocations unnecessarily.
            if (pointCloudSets == null || !pointCloudSets.Any())
                return null;

            List<CGALInterop.Point3D> combinedPointCloud = new List<CGALInterop.Point3D>();

            foreach(List<CGALInterop.Point3D> points in pointCloudSets)
            {
                if(points != null && points.Any())
                    combinedPointCloud.AddRange(points);
            }

            // To avoid issues where there are only empty point clouds in the list, return null in that instance
            if (!combinedPointCloud.Any())
                return null;

            return combinedPointCloud;
        }

        /// <summary>
        /// Same rules as CombinePointClouds: null for no sets or only empty ones.
        /// </summary>
        private static List<CGALInterop.Segment3D> CombineSegments(List<List<CGALInterop.Segment3D>> segmentSets)
        {
            if (segmentSets == null || !segmentSets.Any())
                return null;

            List<CGALInterop.Segment3D> combinedSegments = new List<CGALInterop.Segment3D>();

            foreach(List<CGALInterop.Segment3D> segmentSet in segmentSets)
            {
                if(segmentSet != null && segmentSet.Any())
                    combinedSegments.AddRange(segmentSet);
            }

            if (!combinedSegments.Any())
                return null;

            return combinedSegments;
        }

        /// <summary>
        /// Appends vertex arrays and shifts each triangle's indices by the vertex count of earlier
        /// meshes; with mesh A of 4 vertices and mesh B of 3, B's triangle (0,1,2) becomes (4,5,6).
        /// </summary>
        private static CGALInterop.Mesh CombineMeshes(List<CGALInterop.Mesh> meshes)
        {
            if (meshes == null || !meshes.Any())
                return null;

            List<CGALInterop.Mesh> validMeshes = meshes
                .Where(m => m != null && m.Vertices != null && m.Triangles != null)
                .ToList();

            if (!validMeshes.Any())
                return null;

            // Optimization: don't bother merging if only one exists
            if (validMeshes.Count == 1)
                return validMeshes[0];

            List<CGALInterop.Point3D> combinedVertices = new List<CGALInterop.Point3D>();
            List<CGALInterop.IndexTriangle> combinedTriangles = new List<CGALInterop.IndexTriangle>();

            int vertexOffset = 0;

            foreach (CGALInterop.Mesh mesh in validMeshes)
            {
                combinedVertices.AddRange(mesh.Vertices);

                foreach (CGALInterop.IndexTriangle tri in mesh.Triangles)
                {
                    combinedTriangles.Add(new CGALInterop.IndexTriangle(
                        tri.V1 + vertexOffset,
                        tri.V2 + vertexOffset,
                        tri.V3 + vertexOffset
                    ));
                }

                // Advanced after the triangles so each mesh's triangles use the count of vertices
                // before it.
                vertexOffset += mesh.Vertices.Length;
            }

            return new CGALInterop.Mesh
            {
                Vertices = combinedVertices.ToArray(),
                Triangles = combinedTriangles.ToArray()
            };
        }

        /// <summary>
        /// Alpha is a tenth of the bounding-box diagonal and offset a three-hundredth.
        /// </summary>
        private const double RELATIVE_ALPHA_DIVISOR = 10;
        private const double RELATIVE_OFFSET_DIVISOR = 300;
    }

    /// <summary>
    /// Subclasses supply the start triangle and the graph; GetTriangleIndices runs them in order
    /// and hands both to FindConnected.
    /// </summary>
    public abstract class TriangulatedSurfacePatchFinder
    {
        /// <summary>
        /// Constructor for detecting the patch surface to extract.
        /// </summary>
        /// <param name="triangles">Array of triangles.</param>
        /// <param name="points">Coordinates of the triangle vertex.</param>
        protected TriangulatedSurfacePatchFinder(IList<IndexTriangle> triangles, IList<Point3D> points)
        {
            // Null inputs become empty arrays, so subclasses can call Any or Count without null
            // checks.
            Triangles = triangles ?? new IndexTriangle[0];
            Points = points ?? new Point3D[0];
        }

        /// <summary>
        /// Holds the last failure message and is never cleared by a later success.
        /// </summary>
        public string Log { get; protected set; }

        /// <summary>
        /// Try to find the triangle surface patch
        /// </summary>
        /// <param name="triangle_indices">List of triangle indices of the surface patch.</param>
        /// <returns>Indicates whether successfully returned the list.</returns>
        public bool GetTriangleIndices(out System.Collections.Generic.List<int> triangle_indices)
        {
            triangle_indices = null;

            try
            {
                // The && chain runs each step only if the previous one returned true, so the out
                // values are always assigned before FindConnected reads them.
                return
                    findStartingTriangleIndex(out int start_triangle) &&

                    defineConnectivity(out var nodes, out var edges) &&

                    EntityOperators.GraphAlgo.FindConnected
                    (
                        start_triangle, nodes, edges,
                        out triangle_indices
                    );
            }
            catch (System.Exception ex)
            {
                // Exceptions from any step end up here as a false result with the message in Log.
                Log = ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Returning false stops GetTriangleIndices before the graph is built.
        /// </summary>
        protected abstract bool findStartingTriangleIndex(out int triangle_index);

        /// <summary>
        /// Returning false stops GetTriangleIndices before FindConnected runs.
        /// </summary>
        protected abstract bool defineConnectivity(out IList<int> nodes, out IList<(int, int)> edges);

        public readonly IList<IndexTriangle> Triangles;

        public readonly IList<Point3D> Points;
    }

    public class NonTerrainFinder : TriangulatedSurfacePatchFinder
    {
        /// <summary>
        /// The angle tolerance is stored for defineConnectivity to use when picking nodes.
        /// </summary>
        public NonTerrainFinder(IList<IndexTriangle> triangles, IList<Point3D> points, double angle_tol) :
            base(triangles, points) { AngleTolerance = angle_tol; }

        protected override bool findStartingTriangleIndex(out int triangle_index)
        {
            triangle_index = -1;
            if (!Triangles.Any() || !Points.Any())
            {
                Log = "Make sure the data are valid for Triangles Points";
                return false;
            }

            // The index IndexOfMin gives for the Z values of all points.
            var point_index = Points.Select(point => point.Z).IndexOfMin();

            // Triangles that do not use that point, or whose vertex indices are missing or out of
            // range, score double.MaxValue; others score the sum of their vertex Z values, so of
            // two such triangles summing 3.0 and 5.5 the first scores lower.
            var min_elevations = Triangles.Select
            (
                triangle =>
                {
                    var point_indices = EntityOperators.MeshUtility.Vert.ToVerts(triangle, false);
                    if (point_indices == null || !Points.IsValidIndex(point_indices) ||
                        !point_indices.Any(index => index == point_index))
                        return double.MaxValue;
                    return point_indices.Sum(index => Points[index].Z);
                }
            );

            // Fails when no triangle references the chosen point. The query is lazy, so the scores
            // are computed again for each enumeration.
            if (!min_elevations.Any(elevation => elevation < double.MaxValue))
            {
                Log = "No valid triangle to start with";
                return false;
            }

            triangle_index = min_elevations.IndexOfMin();
            // The result is valid only if the index is within the triangle list.
            return Triangles.IsValidIndex(triangle_index);
        }

        protected override bool defineConnectivity(out IList<int> nodes, out IList<(int, int)> edges)
        {
            // A mesh is built from the stored arrays because Geometer.NotSurface tests triangles
            // by index within a mesh.
            var mesh = new Mesh(Points, Triangles);
            edges = null;
            // Nodes are the triangle indices that NotSurface accepts under AngleTolerance;
            // TriangleConnections then builds edges using that node list, and vert_tris is not
            // used further.
            nodes =
                Enumerable.Range(0, Triangles.Count)
                    .Where(triangle_index => Geometer.NotSurface(mesh, triangle_index, AngleTolerance)).ToList();
            EntityOperators.Map.KeyedList<(int, int), int> vert_tris = null;

            return EntityOperators.MeshUtility.Tri.TriangleConnections(Triangles, out vert_tris, out edges, nodes);
        }

        /// <summary>
        /// Read on every defineConnectivity call, so changing it between calls changes the nodes
        /// found.
        /// </summary>
        public double AngleTolerance { get; set; }
    }
}
