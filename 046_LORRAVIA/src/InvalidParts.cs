/*
 * Finds defects in a triangle mesh and groups them by position: self-intersecting triangle sets,
 * near-folding triangle pairs, groups of close pieces, hole loops, and non-manifold edges and
 * vertices. findInvalidParts runs the checks the profile enables and can drop any defect that lies
 * outside a region-of-interest mesh. createClusters then gives each defect one point and records,
 * in clusterIDToDirtynessCategory, which category and list index that point came from, then builds
 * an OpticsClustering over the points. getClusterEntities and getBadFeature read the defect lists
 * back through that map, so the lists must not change between these calls. findItemsToFixInEntity
 * runs the whole sequence for one entity and turns the clustered defects into merged sets of
 * ItemToFix.
 */
using CM2Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Holds the results of one validation pass. The defect lists are public fields that stay null
    /// until the matching check has run, and the num* properties read them as zero while null.
    /// </summary>
    public class InvalidParts
    {
        /// <summary>
        /// Floor for the absolute tolerance. Any computed or supplied tolerance below this is
        /// raised to it, and the entity is then marked small.
        /// </summary>
        public const double MIN_ABSOLUTE_TOLERANCE = 1e-3;
        /// <summary>
        /// Used when the caller passes a negative relative tolerance. For example, a domain size of
        /// 50 gives a tolerance of 50 × 1e-4 = 0.005.
        /// </summary>
        public const double DEFAULT_RELATIVE_TOLERANCE = 1e-4;

        /// <summary>
        /// -1 means not yet computed. calculateDomainSizeAndTolerance only recomputes while the
        /// value is at most zero, so after the first findInvalidParts call this instance keeps the
        /// first mesh's size for every later call.
        /// </summary>
        private double _domainSize = -1;
        /// <summary>
        /// Cached in the same way as _domainSize. Once it is positive, later findInvalidParts calls
        /// on this instance keep it as it is.
        /// </summary>
        private double _tolerance = -1;
        /// <summary>
        /// Set to true only when the tolerance had to be raised to MIN_ABSOLUTE_TOLERANCE. Nothing
        /// in this class sets it back to false.
        /// </summary>
        private bool _isEntitySmall;

        /// <summary>
        /// The settings' RepairSettings supply the relative remesh and self-intersection tolerances
        /// and the upper bound on hole size that the checks below use.
        /// </summary>
        public InvalidParts(GeometrySettings geomSettings)
        {
            GeomSettings = geomSettings;
        }
        public GeometrySettings GeomSettings { get; private set; }

        /// <summary>
        /// Returns the length of the diagonal of the axis-aligned box around every vertex. For
        /// example, (0,0,0) and (3,4,0) give a box from (0,0,0) to (3,4,0), so the result is 5.
        /// With no vertices, min and max keep their extreme start values, so the result is not a
        /// real size.
        /// </summary>
        public static double calculateDomainSize(IReadOnlyList<devDept.Geometry.Point3D> vertices)
        {
            devDept.Geometry.Point3D domainMin = new devDept.Geometry.Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
            devDept.Geometry.Point3D domainMax = new devDept.Geometry.Point3D(double.MinValue, double.MinValue, double.MinValue);
            // Each axis is tracked on its own, so the two corners need not be actual vertices.
            for (int i = 0; i < vertices.Count; i++)
            {
                domainMin.X = Math.Min(domainMin.X, vertices[i].X);
                domainMin.Y = Math.Min(domainMin.Y, vertices[i].Y);
                domainMin.Z = Math.Min(domainMin.Z, vertices[i].Z);

                domainMax.X = Math.Max(domainMax.X, vertices[i].X);
                domainMax.Y = Math.Max(domainMax.Y, vertices[i].Y);
                domainMax.Z = Math.Max(domainMax.Z, vertices[i].Z);
            }
            return domainMin.DistanceTo(domainMax);
        }

        /// <summary>
        /// Fills the three ref outputs, but only those not already set, so a caller can keep them
        /// across calls. Unlike calculateDomainSize, the box covers only vertices that some
        /// triangle uses. The tolerance is relativeTolerance × domainSize, held at or above
        /// MIN_ABSOLUTE_TOLERANCE. For example, a domain of 20 with 1e-4 gives 0.002. A domain of 5
        /// gives 0.0005, which is raised to 0.001 and sets isEntitySmall.
        /// </summary>
        public static void calculateDomainSizeAndTolerance(IReadOnlyList<devDept.Geometry.Point3D> vertices, IReadOnlyList<int[]> triangles, double relativeTolerance, ref double domainSize, ref double tolerance, ref bool isEntitySmall)
        {
            // A positive incoming domainSize is trusted and not recomputed. A size of 0, from a
            // mesh whose points all coincide, is computed again on every call.
            if (domainSize <= 0)
            {
                devDept.Geometry.Point3D domainMin = new devDept.Geometry.Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
                devDept.Geometry.Point3D domainMax = new devDept.Geometry.Point3D(double.MinValue, double.MinValue, double.MinValue);
                // Only the vertices that triangles refer to are scanned, so stray unused vertices
                // do not widen the box. Every triangle index must be a valid vertex index.
                for (int i = 0; i < triangles.Count; i++)
                {
                    for (int j = 0; j < 3; j++) domainMin.X = Math.Min(domainMin.X, vertices[triangles[i][j]].X);
                    for (int j = 0; j < 3; j++) domainMin.Y = Math.Min(domainMin.Y, vertices[triangles[i][j]].Y);
                    for (int j = 0; j < 3; j++) domainMin.Z = Math.Min(domainMin.Z, vertices[triangles[i][j]].Z);
                    for (int j = 0; j < 3; j++) domainMax.X = Math.Max(domainMax.X, vertices[triangles[i][j]].X);
                    for (int j = 0; j < 3; j++) domainMax.Y = Math.Max(domainMax.Y, vertices[triangles[i][j]].Y);
                    for (int j = 0; j < 3; j++) domainMax.Z = Math.Max(domainMax.Z, vertices[triangles[i][j]].Z);
                }
                domainSize = domainMin.DistanceTo(domainMax);
            }

            // Only a negative value falls back to the default. A relative tolerance of exactly 0
            // gives a tolerance of 0, which the clamp below then raises to the minimum.
            if (relativeTolerance < 0)
            {
                relativeTolerance = DEFAULT_RELATIVE_TOLERANCE;
            }
            // A tolerance the caller already set is kept, but it still goes through the minimum
            // check that follows.
            if (tolerance <= 0)
            {
                tolerance = relativeTolerance * domainSize;
            }
            // This runs whether the tolerance was computed or supplied, so no result can be below
            // 1e-3.
            if (tolerance < MIN_ABSOLUTE_TOLERANCE)
            {
                tolerance = MIN_ABSOLUTE_TOLERANCE;
                isEntitySmall = true;
            }
        }

        /// <summary>
        /// Counts entries of ConnectedHoleVertexIndices, which is the list the region-of-interest
        /// filter in findInvalidParts removes from. Returns 0 when there is no finder or no list.
        /// </summary>
        public int numHoles
        {
            get
            {
                if (holeFinder?.ConnectedHoleVertexIndices == null) return 0;
                return holeFinder.ConnectedHoleVertexIndices.Count;
            }
        }

        /// <summary>
        /// Each entry of ClosePieces is one group of found pieces, and the group counts once
        /// however many pieces it holds.
        /// </summary>
        public int numNearDegenerate
        {
            get
            {
                if (smallFeatureFinder?.ClosePieces == null) return 0;
                return smallFeatureFinder.ClosePieces.Count;
            }
        }
        /// <summary>
        /// Each entry is one pair of triangle indices.
        /// </summary>
        public int numNearFoldings
        {
            get
            {
                if (NearFoldings == null) return 0;
                return NearFoldings.Count;
            }
        }
        /// <summary>
        /// Each entry is one set of triangle indices, so one intersecting set counts once.
        /// </summary>
        public int numSelfIntersections
        {
            get
            {
                if (selfIntersection == null) return 0;
                else return selfIntersection.Count;
            }
        }
        /// <summary>
        /// Counts all stored edges, including those with out-of-range indices that createClusters
        /// gives no point.
        /// </summary>
        public int numNonManifoldEdges
        {
            get
            {
                if (nonManifoldEdges == null) return 0;
                else return nonManifoldEdges.Count;
            }
        }
        /// <summary>
        /// After findInvalidParts, this excludes any vertex that is an endpoint of a stored
        /// non-manifold edge.
        /// </summary>
        public int numNonManifoldVerts
        {
            get
            {
                if (nonManifoldVerts == null) return 0;
                else return nonManifoldVerts.Count;
            }
        }
        /// <summary>
        /// Adds the raw counts, so it can be larger than the number of NON_MANIFOLD points that
        /// createClusters makes when some entries fail the range checks.
        /// </summary>
        public int numNonManifold
        {
            get
            {
                return numNonManifoldEdges + numNonManifoldVerts;
            }
        }

        /// <summary>
        /// Created by createConnectedHoles whenever holes are checked. Its index list and vertex
        /// list are read at the same position for the same hole.
        /// </summary>
        public HoleFinder holeFinder;
        /// <summary>
        /// Created only when degeneracies are checked. ClosePieces holds groups of
        /// EntityFinder.FoundPiece, each a mesh triangle, edge or vertex.
        /// </summary>
        public SmallFeatureFinder smallFeatureFinder;
        /// <summary>
        /// Each tuple is a pair of triangle indices into the mesh's Triangles.
        /// </summary>
        public List<Tuple<int, int>> NearFoldings;
        /// <summary>
        /// Each inner list holds triangle indices that form one intersecting set. findInvalidParts
        /// sets it to a new empty list on every run, even when the check is off.
        /// </summary>
        public List<List<int>> selfIntersection;
        /// <summary>
        /// Pairs of vertex indices, copied from the value tuples that MeshUtility returns.
        /// </summary>
        public List<Tuple<int, int>> nonManifoldEdges;
        /// <summary>
        /// Vertex indices that findInvalidParts found non-manifold, minus any vertex that is an
        /// endpoint of a stored non-manifold edge.
        /// </summary>
        public List<int> nonManifoldVerts;
        /// <summary>
        /// Rebuilt by every createClusters call: midpoints of valid edges first, then valid
        /// vertices. The NON_MANIFOLD indices in clusterIDToDirtynessCategory point into this list,
        /// not into nonManifoldEdges or nonManifoldVerts.
        /// </summary>
        public List<devDept.Geometry.Point3D> NonManifoldPointsForClustering { get; set; }

        /// <summary>
        /// Maps a cluster point id to its category and its index in that category's list. Each id
        /// is the map's count when the point is added, so ids run 0, 1, 2… in the order points
        /// enter clusterPoints. createClusters only appends to the map, and clearValidation empties
        /// it.
        /// </summary>
        public Dictionary<int, Tuple<DirtynessCategory, int>> clusterIDToDirtynessCategory = new Dictionary<int, Tuple<DirtynessCategory, int>>();

        /// <summary>
        /// Fraction of the mesh box diagonal used as the half-width floor for cluster boxes. For
        /// example, a diagonal of 100 gives testRange 2.5, so every box side is at least 5.
        /// </summary>
        public const double MIN_OUTLINE_FACTOR = 0.025;

        /// <summary>
        /// Builds one representative point per defect, adding categories in a fixed order:
        /// self-intersections, near-foldings, near-degeneracies, holes, non-manifold. A null report
        /// includes every category; otherwise each report flag decides. The lists must already come
        /// from findInvalidParts on this same mesh. If no points result, Clustering is left as it
        /// was.
        /// </summary>
        public void createClusters(ValidationReporter report, devDept.Eyeshot.Entities.Mesh mesh)
        {
            List<Tuple<devDept.Geometry.Point3D, int>> clusterPoints = new List<Tuple<devDept.Geometry.Point3D, int>>();

            if (report == null || report.SelfIntersections)
            {
                if (selfIntersection != null)
                {
                    // Each set's point is the mean of its triangles' corners, with shared vertices
                    // counted once per triangle. For example, two triangles add six points, and
                    // the sum is divided by 6.
                    for (int i = 0; i < selfIntersection.Count; i++)
                    {
                        List<int> triangleIndices = selfIntersection[i];
                        devDept.Geometry.Vector3D sum = new devDept.Geometry.Vector3D(0.0, 0.0, 0.0);
                        int testPointCount = 0;
                        foreach (int triIdx in triangleIndices)
                        {
                            testPointCount += 3;
                            sum.X += mesh.Vertices[mesh.Triangles[triIdx].V1].X;
                            sum.Y += mesh.Vertices[mesh.Triangles[triIdx].V1].Y;
                            sum.Z += mesh.Vertices[mesh.Triangles[triIdx].V1].Z;

                            sum.X += mesh.Vertices[mesh.Triangles[triIdx].V2].X;
                            sum.Y += mesh.Vertices[mesh.Triangles[triIdx].V2].Y;
                            sum.Z += mesh.Vertices[mesh.Triangles[triIdx].V2].Z;

                            sum.X += mesh.Vertices[mesh.Triangles[triIdx].V3].X;
                            sum.Y += mesh.Vertices[mesh.Triangles[triIdx].V3].Y;
                            sum.Z += mesh.Vertices[mesh.Triangles[triIdx].V3].Z;
                        }
                        // The tuple's int is the new id, and the map records the index i back into
                        // selfIntersection.
                        Tuple<devDept.Geometry.Point3D, int> newClusterPoint = Tuple.Create(new devDept.Geometry.Point3D(sum.X / testPointCount, sum.Y / testPointCount, sum.Z / testPointCount), clusterIDToDirtynessCategory.Count);
                        clusterPoints.Add(newClusterPoint);
                        clusterIDToDirtynessCategory.Add(newClusterPoint.Item2, Tuple.Create(DirtynessCategory.SELF_INTERSECTION, i));
                    }
                }
            }
            if (report == null || report.NearFolding)
            {
                if (NearFoldings != null)
                {
                    for (int f = 0; f < NearFoldings.Count; f++)
                    {
                        Tuple<int, int> folding = NearFoldings[f];
                        // The point is the mean of the six corner points of the two triangles in
                        // the pair.
                        Tuple<devDept.Geometry.Point3D, int> newClusterPoint = Tuple.Create((mesh.Vertices[mesh.Triangles[folding.Item1].V1] + mesh.Vertices[mesh.Triangles[folding.Item1].V2] + mesh.Vertices[mesh.Triangles[folding.Item1].V3] +
                                                                                             mesh.Vertices[mesh.Triangles[folding.Item2].V1] + mesh.Vertices[mesh.Triangles[folding.Item2].V2] + mesh.Vertices[mesh.Triangles[folding.Item2].V3]) / 6.0, clusterIDToDirtynessCategory.Count);
                        clusterPoints.Add(newClusterPoint);
                        clusterIDToDirtynessCategory.Add(newClusterPoint.Item2, Tuple.Create(DirtynessCategory.NEAR_FOLDING, f));
                    }
                }
            }
            if (report == null || report.Degeneracies)
            {
                if (smallFeatureFinder?.ClosePieces != null)
                {
                    for (int c = 0; c < smallFeatureFinder.ClosePieces.Count; c++)
                    {
                        devDept.Geometry.Vector3D sum = new devDept.Geometry.Vector3D(0.0, 0.0, 0.0);
                        int testPointCount = 0;
                        // A triangle adds 3 points, an edge 2 and a vertex 1, so the mean weights
                        // pieces by their corner count. Piece types not listed here add nothing.
                        foreach (EntityFinder.FoundPiece p in smallFeatureFinder.ClosePieces[c])
                        {
                            switch (p.PieceType)
                            {
                                case EntityFinder.FoundPieceType.MESH_TRIANGLE:
                                    testPointCount += 3;
                                    sum.X += mesh.Vertices[mesh.Triangles[p.TriangleIndex].V1].X;
                                    sum.Y += mesh.Vertices[mesh.Triangles[p.TriangleIndex].V1].Y;
                                    sum.Z += mesh.Vertices[mesh.Triangles[p.TriangleIndex].V1].Z;
                                    sum.X += mesh.Vertices[mesh.Triangles[p.TriangleIndex].V2].X;
                                    sum.Y += mesh.Vertices[mesh.Triangles[p.TriangleIndex].V2].Y;
                                    sum.Z += mesh.Vertices[mesh.Triangles[p.TriangleIndex].V2].Z;
                                    sum.X += mesh.Vertices[mesh.Triangles[p.TriangleIndex].V3].X;
                                    sum.Y += mesh.Vertices[mesh.Triangles[p.TriangleIndex].V3].Y;
                                    sum.Z += mesh.Vertices[mesh.Triangles[p.TriangleIndex].V3].Z;
                                    break;
                                case EntityFinder.FoundPieceType.MESH_EDGE:
                                    testPointCount += 2;
                                    sum.X += mesh.Vertices[p.MeshEdgeVertex0Index].X;
                                    sum.Y += mesh.Vertices[p.MeshEdgeVertex0Index].Y;
                                    sum.Z += mesh.Vertices[p.MeshEdgeVertex0Index].Z;
                                    sum.X += mesh.Vertices[p.MeshEdgeVertex1Index].X;
                                    sum.Y += mesh.Vertices[p.MeshEdgeVertex1Index].Y;
                                    sum.Z += mesh.Vertices[p.MeshEdgeVertex1Index].Z;
                                    break;
                                case EntityFinder.FoundPieceType.MESH_VERTEX:
                                    testPointCount += 1;
                                    sum.X += mesh.Vertices[p.VertexIndex].X;
                                    sum.Y += mesh.Vertices[p.VertexIndex].Y;
                                    sum.Z += mesh.Vertices[p.VertexIndex].Z;
                                    break;
                            }
                        }
                        // If no piece in the group matched a listed type, testPointCount stays 0
                        // and the division gives NaN coordinates.
                        Tuple<devDept.Geometry.Point3D, int> newClusterPoint = Tuple.Create(new devDept.Geometry.Point3D(sum.X / testPointCount, sum.Y / testPointCount, sum.Z / testPointCount), clusterIDToDirtynessCategory.Count);
                        clusterPoints.Add(newClusterPoint);
                        clusterIDToDirtynessCategory.Add(newClusterPoint.Item2, Tuple.Create(DirtynessCategory.NEAR_DEGENERACY, c));
                    }
                }
            }
            if (report == null || report.Holes)
            {
                // Reads the point lists, not the index lists, so the hole number h must mean the
                // same hole in both of the finder's lists.
                List<List<devDept.Geometry.Point3D>> cHoles = holeFinder?.ConnectedHoleVertices;
                if (cHoles != null)
                    for (int h = 0; h < cHoles.Count; h++)
                    {
                        // The hole's point is the average of its loop points, as
                        // Geometer.pointSetAverage computes it.
                        Tuple<devDept.Geometry.Point3D, int> newClusterPoint = Tuple.Create(Geometer.pointSetAverage(cHoles[h]), clusterIDToDirtynessCategory.Count);
                        clusterPoints.Add(newClusterPoint);
                        clusterIDToDirtynessCategory.Add(newClusterPoint.Item2, Tuple.Create(DirtynessCategory.HOLE, h));
                    }
            }
            // Recreated on every call, even when non-manifold defects are not reported, so it is
            // empty in that case.
            NonManifoldPointsForClustering = new List<devDept.Geometry.Point3D>();
            if (report == null || report.NonManifold)
            {
                if (nonManifoldEdges != null)
                {
                    foreach (Tuple<int, int> edge in nonManifoldEdges)
                    {
                        // Edges with a null entry or an out-of-range index get no point, so
                        // positions in this list differ from positions in nonManifoldEdges.
                        // getBadFeature maps them back with nthValidIndex.
                        if (isValidNonManifoldEdge(edge, mesh))
                        {
                            // An edge is represented by the midpoint of its two vertices.
                            NonManifoldPointsForClustering.Add((mesh.Vertices[edge.Item1] + mesh.Vertices[edge.Item2]) / 2);
                        }
                    }
                }
                if (nonManifoldVerts != null)
                {
                    foreach (int vi in nonManifoldVerts)
                    {
                        if (isValidNonManifoldVert(vi, mesh))
                        {
                            NonManifoldPointsForClustering.Add(mesh.Vertices[vi]);
                        }
                    }
                }
                // Edge points come before vertex points. getBadFeature depends on this order to
                // decide whether an index is an edge or a vertex.
                for (int nm = 0; nm < NonManifoldPointsForClustering.Count; nm++)
                {
                    Tuple<devDept.Geometry.Point3D, int> newClusterPoint = Tuple.Create(NonManifoldPointsForClustering[nm], clusterIDToDirtynessCategory.Count);
                    clusterPoints.Add(newClusterPoint);
                    clusterIDToDirtynessCategory.Add(newClusterPoint.Item2, Tuple.Create(DirtynessCategory.NON_MANIFOLD, nm));
                }
            }

            if (clusterPoints.Any())
            {
                // Each point carries its id as Item2. The ids that getClusterIndices returns are
                // looked up in clusterIDToDirtynessCategory by getClusterEntities and
                // findItemsToFixInEntity.
                Clustering = new OpticsClustering(clusterPoints, mesh, null, 1, -1.0);
            }
        }

        /// <summary>
        /// Returns one translucent box mesh per cluster, around the geometry of all the cluster's
        /// defects and widened to a minimum size. Clustering must already have been built by
        /// createClusters, because it is read without a null check.
        /// </summary>
        public List<devDept.Eyeshot.Entities.Entity> getClusterEntities(devDept.Eyeshot.Entities.Mesh mesh)
        {
            List<devDept.Eyeshot.Entities.Entity> toReturn = new List<devDept.Eyeshot.Entities.Entity>();

            devDept.Geometry.Size3D box = mesh.BoxSize;
            // The minimum half-width on every axis, taken from the whole mesh and not from the
            // cluster.
            double testRange = MIN_OUTLINE_FACTOR * box.Diagonal;

            List<List<int>> clust = this.Clustering.getClusterIndices();
            for (int c = 0; c < clust.Count; c++)
            {
                List<int> cl = clust[c];
                devDept.Geometry.Point3D min = new devDept.Geometry.Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
                devDept.Geometry.Point3D max = new devDept.Geometry.Point3D(double.MinValue, double.MinValue, double.MinValue);
                foreach (int pi in cl)
                {
                    Tuple<DirtynessCategory, int> categoryIndex;
                    // Ids missing from the map add nothing to the box.
                    if (clusterIDToDirtynessCategory.TryGetValue(pi, out categoryIndex))
                    {
                        switch (categoryIndex.Item1)
                        {
                            // The box grows over every corner of every triangle in the
                            // intersecting set.
                            case DirtynessCategory.SELF_INTERSECTION:
                                int ind = categoryIndex.Item2;
                                List<int> gg = selfIntersection[ind];
                                List<devDept.Geometry.Point3D> triangleVertices = new List<devDept.Geometry.Point3D>(3 * gg.Count);
                                foreach (int triIndex in gg)
                                {
                                    triangleVertices.Add(mesh.Vertices[mesh.Triangles[triIndex].V1]);
                                    triangleVertices.Add(mesh.Vertices[mesh.Triangles[triIndex].V2]);
                                    triangleVertices.Add(mesh.Vertices[mesh.Triangles[triIndex].V3]);
                                }
                                foreach (var v in triangleVertices)
                                {
                                    min.X = Math.Min(min.X, v.X);
                                    min.Y = Math.Min(min.Y, v.Y);
                                    min.Z = Math.Min(min.Z, v.Z);
                                    max.X = Math.Max(max.X, v.X);
                                    max.Y = Math.Max(max.Y, v.Y);
                                    max.Z = Math.Max(max.Z, v.Z);
                                }
                                break;
                            // The box grows over the six corners of the two triangles in the pair.
                            case DirtynessCategory.NEAR_FOLDING:
                                int fIndex = categoryIndex.Item2;
                                Tuple<int, int> fold = NearFoldings[fIndex];
                                foreach (devDept.Geometry.Point3D v in new devDept.Geometry.Point3D[]{mesh.Vertices[mesh.Triangles[fold.Item1].V1], mesh.Vertices[mesh.Triangles[fold.Item1].V2], mesh.Vertices[mesh.Triangles[fold.Item1].V3],
                                                                                             mesh.Vertices[mesh.Triangles[fold.Item2].V1], mesh.Vertices[mesh.Triangles[fold.Item2].V2], mesh.Vertices[mesh.Triangles[fold.Item2].V3]})
                                {
                                    min.X = Math.Min(min.X, v.X);
                                    min.Y = Math.Min(min.Y, v.Y);
                                    min.Z = Math.Min(min.Z, v.Z);
                                    max.X = Math.Max(max.X, v.X);
                                    max.Y = Math.Max(max.Y, v.Y);
                                    max.Z = Math.Max(max.Z, v.Z);
                                }
                                break;
                            case DirtynessCategory.NEAR_DEGENERACY:
                                IEnumerable<devDept.Geometry.Point3D> testPoints = null;
                                int cl_sfIndex = categoryIndex.Item2;
                                // A negative index encodes a single triangle as -(k + 1). For
                                // example, -1 means triangle 0 and -4 means triangle 3.
                                if (cl_sfIndex < 0)
                                {
                                    int cl_TriangleIndex = -(cl_sfIndex + 1);
                                    testPoints = new devDept.Geometry.Point3D[] { mesh.Vertices[mesh.Triangles[cl_TriangleIndex].V1], mesh.Vertices[mesh.Triangles[cl_TriangleIndex].V2], mesh.Vertices[mesh.Triangles[cl_TriangleIndex].V3] };
                                }
                                else
                                {
                                    // The set removes vertex indices that several pieces in the
                                    // group share.
                                    HashSet<int> testPointIndices = new HashSet<int>();
                                    foreach (EntityFinder.FoundPiece p in smallFeatureFinder.ClosePieces[cl_sfIndex])
                                    {
                                        switch (p.PieceType)
                                        {
                                            case EntityFinder.FoundPieceType.MESH_TRIANGLE:
                                                testPointIndices.Add(mesh.Triangles[p.TriangleIndex].V1);
                                                testPointIndices.Add(mesh.Triangles[p.TriangleIndex].V2);
                                                testPointIndices.Add(mesh.Triangles[p.TriangleIndex].V3);
                                                break;
                                            case EntityFinder.FoundPieceType.MESH_EDGE:
                                                testPointIndices.Add(p.MeshEdgeVertex0Index);
                                                testPointIndices.Add(p.MeshEdgeVertex1Index);
                                                break;
                                            case EntityFinder.FoundPieceType.MESH_VERTEX:
                                                testPointIndices.Add(p.VertexIndex);
                                                break;
                                        }
                                    }
                                    if (testPointIndices.Any())
                                    {
                                        // Select is deferred, so vertex positions are read only
                                        // when the loop below enumerates it.
                                        testPoints = testPointIndices.Select(vi => mesh.Vertices[vi]);
                                    }
                                }
                                // Inside the switch, continue moves on to the cluster's next
                                // member and skips the box update for this one.
                                if (testPoints == null) continue;
                                foreach (var v in testPoints)
                                {
                                    min.X = Math.Min(min.X, v.X);
                                    min.Y = Math.Min(min.Y, v.Y);
                                    min.Z = Math.Min(min.Z, v.Z);
                                    max.X = Math.Max(max.X, v.X);
                                    max.Y = Math.Max(max.Y, v.Y);
                                    max.Z = Math.Max(max.Z, v.Z);
                                }
                                break;
                            case DirtynessCategory.HOLE:
                                int cl_hIndex = categoryIndex.Item2;
                                List<List<devDept.Geometry.Point3D>> cHoles = holeFinder?.ConnectedHoleVertices;
                                // Skips this member when there is no hole data, in the same way as
                                // the check above.
                                if (cHoles == null) continue;
                                foreach (var v in cHoles[cl_hIndex])
                                {
                                    min.X = Math.Min(min.X, v.X);
                                    min.Y = Math.Min(min.Y, v.Y);
                                    min.Z = Math.Min(min.Z, v.Z);
                                    max.X = Math.Max(max.X, v.X);
                                    max.Y = Math.Max(max.Y, v.Y);
                                    max.Z = Math.Max(max.Z, v.Z);
                                }
                                break;
                            case DirtynessCategory.NON_MANIFOLD:
                                int ind_nm = categoryIndex.Item2;
                                // The stored index is range-checked against the current point list
                                // before it is used.
                                if (ind_nm >= 0 && ind_nm < NonManifoldPointsForClustering.Count)
                                {
                                    devDept.Geometry.Point3D v = NonManifoldPointsForClustering[ind_nm];
                                    min.X = Math.Min(min.X, v.X);
                                    min.Y = Math.Min(min.Y, v.Y);
                                    min.Z = Math.Min(min.Z, v.Z);
                                    max.X = Math.Max(max.X, v.X);
                                    max.Y = Math.Max(max.Y, v.Y);
                                    max.Z = Math.Max(max.Z, v.Z);
                                }
                                break;
                        }
                    }
                }

                // Any axis narrower than 2 × testRange is re-centred and set to exactly that
                // width. For example, x from 10 to 11 with testRange 2.5 has centre 10.5 and
                // becomes 8 to 13. If no member added a point, min and max keep their start
                // values, the width is negative and the centre is 0, so the box sits at the
                // origin.
                if ((max.X - min.X) < 2 * testRange)
                {
                    double xCenter = 0.5 * (min.X + max.X);
                    min.X = xCenter - testRange;
                    max.X = xCenter + testRange;
                }
                if ((max.Y - min.Y) < 2 * testRange)
                {
                    double yCenter = 0.5 * (min.Y + max.Y);
                    min.Y = yCenter - testRange;
                    max.Y = yCenter + testRange;
                }
                if ((max.Z - min.Z) < 2 * testRange)
                {
                    double zCenter = 0.5 * (min.Z + max.Z);
                    min.Z = zCenter - testRange;
                    max.Z = zCenter + testRange;
                }

                devDept.Eyeshot.Entities.Mesh drawBox = Geometer.getMeshBox(min, max);
                drawBox.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
                // An alpha of 32 out of 255 makes the box mostly transparent, so the defects
                // inside stay visible.
                drawBox.Color = System.Drawing.Color.FromArgb(32, 200, 0, 200);
                // Lets code that holds the box get back to this object, its clustering and the
                // cluster number c.
                drawBox.EntityData = Tuple.Create(this, this.Clustering, c);
                toReturn.Add(drawBox);
            }
            return toReturn;
        }

        /// <summary>
        /// Null until a createClusters call finds at least one point. clearValidation sets it back
        /// to null.
        /// </summary>
        public OpticsClustering Clustering { get; set; }

        /// <summary>
        /// Empties the lists in place rather than setting them to null, so the num* properties read
        /// 0 afterwards. The cached domain size, tolerance and NonManifoldPointsForClustering are
        /// left as they are.
        /// </summary>
        public void clearValidation()
        {
            holeFinder?.clear();
            smallFeatureFinder?.clear();
            NearFoldings?.Clear();
            selfIntersection?.Clear();
            nonManifoldEdges?.Clear();
            nonManifoldVerts?.Clear();
            Clustering = null;
            clusterIDToDirtynessCategory?.Clear();
        }

        /// <summary>
        /// Runs each check that the profile enables and stores the results in the public fields.
        /// When roi has a bounding box, each defect is kept only if its box overlaps roi's box and
        /// EntityFinder.volumeContains accepts it as crossing or contained within the overlap. A
        /// null roi, or one without a box, keeps everything. Apart from selfIntersection, the lists
        /// of checks that are off keep their earlier values.
        /// </summary>
        public void findInvalidParts(devDept.Eyeshot.Entities.Mesh m, ValidationProfile profile, devDept.Eyeshot.Entities.Mesh roi)
        {
            // The finders take index lists, so each triangle is copied into an int[3] of vertex
            // indices.
            List<devDept.Geometry.Point3D> vertices = m.Vertices.ToList();
            List<int[]> triangles = m.Triangles.Select(it => new int[] { it.V1, it.V2, it.V3 }).ToList();
            // Must run first, because every check below uses _domainSize or _tolerance.
            calculateDomainSizeAndTolerance(vertices, triangles, GeomSettings.RepairSettings.RelativeRemeshTolerance,
                                            ref _domainSize, ref _tolerance, ref _isEntitySmall);

            selfIntersection = new List<List<int>>();

            if (profile.Degeneracies)
            {
                // The close-feature search gets half the tolerance.
                smallFeatureFinder = new SmallFeatureFinder(m, vertices, triangles, GeomSettings,
                                        _domainSize, 0.5 * _tolerance);
                smallFeatureFinder.findCloseFeatures();

                // A group is dropped as soon as any one of its pieces falls outside roi. A piece
                // whose indices are out of range, or whose box cannot be updated, is not tested
                // and so cannot cause the drop.
                if (roi != null && roi.BoxMin != null && roi.BoxMax != null && smallFeatureFinder.ClosePieces != null)
                {
                    List<int> toRemove = new List<int>();
                    for (int i = 0; i < smallFeatureFinder.ClosePieces.Count; i++)
                    {
                        foreach (EntityFinder.FoundPiece p in smallFeatureFinder.ClosePieces[i])
                        {
                            devDept.Eyeshot.Entities.Entity pieceEntity = null;
                            switch (p.PieceType)
                            {
                                case EntityFinder.FoundPieceType.MESH_TRIANGLE:
                                    devDept.Geometry.IndexTriangle it = m.Triangles[p.TriangleIndex];
                                    pieceEntity = new devDept.Eyeshot.Entities.Mesh(new devDept.Geometry.Point3D[] { m.Vertices[it.V1], m.Vertices[it.V2], m.Vertices[it.V3] }, new devDept.Geometry.IndexTriangle[] { new devDept.Geometry.IndexTriangle(0, 1, 2) });
                                    break;
                                case EntityFinder.FoundPieceType.MESH_EDGE:
                                    // Here continue skips only this piece. The rest of the group
                                    // is still tested.
                                    if (p.MeshEdgeVertex0Index < 0 || p.MeshEdgeVertex0Index >= m.Vertices.Length || p.MeshEdgeVertex1Index < 0 || p.MeshEdgeVertex1Index >= m.Vertices.Length) continue;
                                    pieceEntity = new devDept.Eyeshot.Entities.LinearPath(new devDept.Geometry.Point3D[] { m.Vertices[p.MeshEdgeVertex0Index], m.Vertices[p.MeshEdgeVertex1Index] });
                                    break;
                                case EntityFinder.FoundPieceType.MESH_VERTEX:
                                    if (p.VertexIndex < 0 || p.VertexIndex >= m.Vertices.Length) continue;
                                    pieceEntity = new devDept.Eyeshot.Entities.Point(m.Vertices[p.VertexIndex]);
                                    break;
                            }
                            if (Geometer.UpdateBoundingBox(pieceEntity))
                            {
                                devDept.Geometry.Point3D toCheckMin = null;
                                devDept.Geometry.Point3D toCheckMax = null;
                                // When the boxes do not overlap, toCheckMin and toCheckMax stay
                                // null, and the test below then treats the piece as outside.
                                if (devDept.Geometry.Utility.DoOverlap(pieceEntity.BoxMin, pieceEntity.BoxMax, roi.BoxMin, roi.BoxMax))
                                {
                                    devDept.Geometry.Utility.IntersectionBox(pieceEntity.BoxMin, pieceEntity.BoxMax, roi.BoxMin, roi.BoxMax, out toCheckMin, out toCheckMax);
                                }
                                if (!((toCheckMin != null) && (toCheckMax != null) && EntityFinder.volumeContains(roi, pieceEntity, toCheckMin, toCheckMax, EntityFinder.IntersectionFilter.CROSSING_OR_CONTAINED)))
                                {
                                    // The break stops testing this group once it is marked, so
                                    // each index is added at most once.
                                    toRemove.Add(i);
                                    break;
                                }
                            }
                        }
                    }
                    // Removing the highest index first keeps the lower indices valid. For example,
                    // with [1, 3], index 3 goes first and then 1.
                    foreach (int i in toRemove.OrderByDescending(v => v))
                    {
                        smallFeatureFinder.ClosePieces.RemoveAt(i);
                    }
                }
            }

            if (profile.NearFolding)
            {
                // The result is a set of triangle-index pairs. It is filtered with ExceptWith
                // below and then copied into NearFoldings.
                var folds = CM2Util.NearFoldingTriangleFinder.Get(m.Triangles, m.Vertices, .95);
                HashSet<Tuple<int, int>> toRemove = new HashSet<Tuple<int, int>>();
                if (folds != null && roi != null && roi.BoxMin != null && roi.BoxMax != null)
                {
                    foreach (var fold in folds)
                    {
                        var tA = m.Triangles[fold.Item1];
                        var tB = m.Triangles[fold.Item2];
                        // A pair with a null triangle is not tested and so stays in the set.
                        if (tA == null || tB == null) continue;
                        // A two-triangle mesh with its own six vertices, built only to get a box
                        // and run the containment test.
                        var subMesh = new devDept.Eyeshot.Entities.Mesh(new devDept.Geometry.Point3D[] { m.Vertices[tA.V1], m.Vertices[tA.V2], m.Vertices[tA.V3],
                                                                                                         m.Vertices[tB.V1], m.Vertices[tB.V2], m.Vertices[tB.V3] },
                            new devDept.Geometry.IndexTriangle[] { new devDept.Geometry.IndexTriangle(0, 1, 2), new devDept.Geometry.IndexTriangle(3, 4, 5) });
                        if (Geometer.UpdateBoundingBox(subMesh))
                        {
                            devDept.Geometry.Point3D toCheckMin = null;
                            devDept.Geometry.Point3D toCheckMax = null;
                            if (devDept.Geometry.Utility.DoOverlap(subMesh.BoxMin, subMesh.BoxMax, roi.BoxMin, roi.BoxMax))
                            {
                                devDept.Geometry.Utility.IntersectionBox(subMesh.BoxMin, subMesh.BoxMax, roi.BoxMin, roi.BoxMax, out toCheckMin, out toCheckMax);
                            }
                            if (!((toCheckMin != null) && (toCheckMax != null) && EntityFinder.volumeContains(roi, (devDept.Eyeshot.Entities.IFace)subMesh, toCheckMin, toCheckMax, EntityFinder.IntersectionFilter.CROSSING_OR_CONTAINED)))
                            {
                                toRemove.Add(fold);
                            }
                        }
                    }
                    folds.ExceptWith(toRemove);
                }
                // When the finder returns null, NearFoldings keeps whatever value it had before.
                if (folds != null)
                {
                    NearFoldings = folds.ToList();
                }
            }

            if (profile.InnerHoles || profile.Holes)
            {
                // Builds a new holeFinder and drops holes that are too large before the roi filter
                // below runs.
                createConnectedHoles(m, profile);
                if (roi != null && roi.BoxMin != null && roi.BoxMax != null)
                {
                    // Each loop's points are tested as a LinearPath, and a failing hole is removed
                    // from ConnectedHoleVertexIndices by its position.
                    List<List<devDept.Geometry.Point3D>> chv = this.holeFinder?.ConnectedHoleVertices?.ToList();
                    if (chv != null)
                    {
                        List<int> toRemove = new List<int>();
                        for (int i = 0; i < chv.Count; i++)
                        {
                            var cl = new devDept.Eyeshot.Entities.LinearPath(chv[i]);
                            if (Geometer.UpdateBoundingBox(cl))
                            {
                                devDept.Geometry.Point3D toCheckMin = null;
                                devDept.Geometry.Point3D toCheckMax = null;
                                if (devDept.Geometry.Utility.DoOverlap(cl.BoxMin, cl.BoxMax, roi.BoxMin, roi.BoxMax))
                                {
                                    devDept.Geometry.Utility.IntersectionBox(cl.BoxMin, cl.BoxMax, roi.BoxMin, roi.BoxMax, out toCheckMin, out toCheckMax);
                                }
                                if (!((toCheckMin != null) && (toCheckMax != null) && EntityFinder.volumeContains(roi, cl, toCheckMin, toCheckMax, EntityFinder.IntersectionFilter.CROSSING_OR_CONTAINED)))
                                {
                                    toRemove.Add(i);
                                }
                            }
                        }
                        // Highest index first, for the same reason as the close-piece removal
                        // above.
                        foreach (int i in toRemove.OrderByDescending(v => v))
                        {
                            holeFinder.ConnectedHoleVertexIndices.RemoveAt(i);
                        }
                    }
                }
            }

            if (profile.SelfIntersections)
            {
                // Uses the cached domain size and the settings' relative self-intersection
                // tolerance.
                SelfIntersections si = new SelfIntersections(vertices, triangles, _domainSize, GeomSettings.RepairSettings.RelativeSelfIntersectionTolerance);
                var newVertices = new List<List<devDept.Geometry.Point3D>>();
                var sets = si.getIntersectingTriangleIndices(newVertices);
                if (sets != null && roi != null && roi.BoxMin != null && roi.BoxMax != null)
                {
                    HashSet<HashSet<int>> toRemove = new HashSet<HashSet<int>>();
                    foreach (var s in sets)
                    {
                        // Copies every vertex but keeps only the set's triangles, so the original
                        // triangle indices stay valid in the sub-mesh.
                        var subMesh = new devDept.Eyeshot.Entities.Mesh(m.Vertices.Length, s.Count, devDept.Eyeshot.Entities.Mesh.natureType.Plain)
                        {
                            Vertices = m.Vertices.Select(v => new devDept.Geometry.Point3D(v.X, v.Y, v.Z)).ToArray(),
                            Triangles = s.Select(ti => new devDept.Geometry.IndexTriangle(m.Triangles[ti].V1, m.Triangles[ti].V2, m.Triangles[ti].V3)).ToArray()
                        };
                        // The sub-mesh is regenerated before its box is updated and tested.
                        subMesh.Regen(0);
                        if (Geometer.UpdateBoundingBox(subMesh))
                        {
                            devDept.Geometry.Point3D toCheckMin = null;
                            devDept.Geometry.Point3D toCheckMax = null;
                            if (devDept.Geometry.Utility.DoOverlap(subMesh.BoxMin, subMesh.BoxMax, roi.BoxMin, roi.BoxMax))
                            {
                                devDept.Geometry.Utility.IntersectionBox(subMesh.BoxMin, subMesh.BoxMax, roi.BoxMin, roi.BoxMax, out toCheckMin, out toCheckMax);
                            }
                            if (!((toCheckMin != null) && (toCheckMax != null) && EntityFinder.volumeContains(roi, (devDept.Eyeshot.Entities.IFace)subMesh, toCheckMin, toCheckMax, EntityFinder.IntersectionFilter.CROSSING_OR_CONTAINED)))
                            {
                                toRemove.Add(s);
                            }
                        }
                    }
                    sets.ExceptWith(toRemove);
                }
                // Each intersecting set becomes a list of triangle indices, in the order the hash
                // sets enumerate.
                selfIntersection = sets.Select(s => s.ToList()).ToList();
            }

            if (profile.NonManifold)
            {
                HashSet<int> nonManifoldVertsHS = null;
                // Edges come back as value tuples of vertex indices, and vertices are filled
                // through the ref set.
                EntityOperators.MeshUtility.Edge.FindNonManifoldEdges(m.Triangles, out HashSet<(int, int)> nonManifoldEdgesHS, false);
                EntityOperators.MeshUtility.Vert.FindNonManifoldVertices(m.Triangles, ref nonManifoldVertsHS, false);
                if (roi != null && roi.BoxMin != null && roi.BoxMax != null)
                {
                    if (nonManifoldEdgesHS != null)
                    {
                        HashSet<(int, int)> toRemove = new HashSet<(int, int)>();
                        foreach ((int, int) vi in nonManifoldEdgesHS)
                        {
                            // Edges that MeshUtility.IsInvalid flags, or whose indices fall
                            // outside the vertex array, are not tested and so stay in the set.
                            if (EntityOperators.MeshUtility.IsInvalid(vi)) continue;
                            if (vi.Item1 < 0 || vi.Item1 >= m.Vertices.Length || vi.Item2 < 0 || vi.Item2 >= m.Vertices.Length) continue;
                            var subPath = new devDept.Eyeshot.Entities.LinearPath(new devDept.Geometry.Point3D[] { m.Vertices[vi.Item1], m.Vertices[vi.Item2] });
                            if (Geometer.UpdateBoundingBox(subPath))
                            {
                                devDept.Geometry.Point3D toCheckMin = null;
                                devDept.Geometry.Point3D toCheckMax = null;
                                if (devDept.Geometry.Utility.DoOverlap(subPath.BoxMin, subPath.BoxMax, roi.BoxMin, roi.BoxMax))
                                {
                                    devDept.Geometry.Utility.IntersectionBox(subPath.BoxMin, subPath.BoxMax, roi.BoxMin, roi.BoxMax, out toCheckMin, out toCheckMax);
                                }
                                if (!((toCheckMin != null) && (toCheckMax != null) && EntityFinder.volumeContains(roi, subPath, toCheckMin, toCheckMax, EntityFinder.IntersectionFilter.CROSSING_OR_CONTAINED)))
                                {
                                    toRemove.Add(vi);
                                }
                            }
                        }
                        nonManifoldEdgesHS.ExceptWith(toRemove);
                    }
                    if (nonManifoldVertsHS != null)
                    {
                        HashSet<int> toRemove = new HashSet<int>();
                        foreach (int vi in nonManifoldVertsHS)
                        {
                            // Out-of-range vertex indices are not tested and so stay in the set.
                            if (vi < 0 || vi >= m.Vertices.Length) continue;
                            var subPoint = new devDept.Eyeshot.Entities.Point(m.Vertices[vi]);
                            if (Geometer.UpdateBoundingBox(subPoint))
                            {
                                devDept.Geometry.Point3D toCheckMin = null;
                                devDept.Geometry.Point3D toCheckMax = null;
                                if (devDept.Geometry.Utility.DoOverlap(subPoint.BoxMin, subPoint.BoxMax, roi.BoxMin, roi.BoxMax))
                                {
                                    devDept.Geometry.Utility.IntersectionBox(subPoint.BoxMin, subPoint.BoxMax, roi.BoxMin, roi.BoxMax, out toCheckMin, out toCheckMax);
                                }
                                if (!((toCheckMin != null) && (toCheckMax != null) && EntityFinder.volumeContains(roi, subPoint, toCheckMin, toCheckMax, EntityFinder.IntersectionFilter.CROSSING_OR_CONTAINED)))
                                {
                                    toRemove.Add(vi);
                                }
                            }
                        }
                        nonManifoldVertsHS.ExceptWith(toRemove);
                    }
                }

                // Converted to reference tuples, which the rest of this class uses.
                if (nonManifoldEdgesHS != null) nonManifoldEdges = nonManifoldEdgesHS.Select(edge => new Tuple<int, int>(edge.Item1, edge.Item2)).ToList();
                // A vertex that is an endpoint of a surviving edge is removed, so it is reported
                // only through that edge. For example, edges {(4,9)} and vertices {4,7} leave
                // vertices {7}. This runs after the roi filter, so edges that filter dropped no
                // longer remove their endpoints.
                if (nonManifoldVertsHS != null)
                {
                    if (nonManifoldEdgesHS != null)
                    {
                        foreach (var edge in nonManifoldEdgesHS)
                        {
                            if (nonManifoldVertsHS.Contains(edge.Item1)) nonManifoldVertsHS.Remove(edge.Item1);
                            if (nonManifoldVertsHS.Contains(edge.Item2)) nonManifoldVertsHS.Remove(edge.Item2);
                        }
                    }
                    nonManifoldVerts = nonManifoldVertsHS.ToList();
                }
            }
        }

        /// <summary>
        /// Builds the label, the mesh pieces and the display geometry for one defect. The meaning
        /// of indexIntoInvalidPartsObject depends on the category; for NON_MANIFOLD it is a
        /// position in the edge-then-vertex order that createClusters uses. For NUM_CATEGORIES, or
        /// any unmatched category, g stays null, and Label, EntityPieces and Geometry are left
        /// unset.
        /// </summary>
        public BadFeature getBadFeature(string parentNodeID, devDept.Eyeshot.Entities.Mesh mesh, int ID, DirtynessCategory category, int indexIntoInvalidPartsObject)
        {
            BadFeature toReturn = new BadFeature();
            toReturn.Category = category;
            toReturn.ID = ID;
            toReturn.ParentNodeID = parentNodeID;
            string desc = null;
            HashSet<EntityFinder.FoundPiece> entityPieces = null;
            devDept.Eyeshot.Entities.Entity g = null;
            switch (category)
            {
                case DirtynessCategory.HOLE:
                    desc = "Hole (" + ID.ToString() + ")";
                    // The vertex indices and the loop points are read at the same position from
                    // the finder's two lists, so both lists must describe the holes in the same
                    // order.
                    List<int> theHole = holeFinder.ConnectedHoleVertexIndices[indexIntoInvalidPartsObject];
                    entityPieces = new HashSet<EntityFinder.FoundPiece>();
                    foreach (int vi in theHole)
                    {
                        EntityFinder.FoundPiece f = EntityFinder.FoundPiece.createMeshVertex(vi);
                        entityPieces.Add(f);
                    }
                    // The hole is drawn as an open path through its loop points, with the
                    // BadFeature attached as EntityData.
                    g = new devDept.Eyeshot.Entities.LinearPath(holeFinder.ConnectedHoleVertices[indexIntoInvalidPartsObject]);
                    g.EntityData = toReturn;
                    g.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
                    g.Color = BadFeature.HOLE_COLOR;
                    g.LineTypeMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
                    g.LineWeightMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
                    g.LineWeight = 4;
                    break;
                case DirtynessCategory.NEAR_DEGENERACY:
                    desc = "Near-Degenerate (" + ID.ToString() + ")";
                    // Same negative encoding as in getClusterEntities: -(k + 1) stands for
                    // triangle k.
                    if (indexIntoInvalidPartsObject < 0)
                    {
                        int ti = -(indexIntoInvalidPartsObject + 1);
                        EntityFinder.FoundPiece f = EntityFinder.FoundPiece.createMeshTriangle(ti);
                        entityPieces = new HashSet<EntityFinder.FoundPiece> { f };
                        // A one-triangle mesh with its own three vertices, regenerated before use.
                        var subMesh = new devDept.Eyeshot.Entities.Mesh(3, 1, devDept.Eyeshot.Entities.Mesh.natureType.Plain) { Vertices = new devDept.Geometry.Point3D[] { mesh.Vertices[mesh.Triangles[ti].V1], mesh.Vertices[mesh.Triangles[ti].V2], mesh.Vertices[mesh.Triangles[ti].V3] }, Triangles = new devDept.Geometry.IndexTriangle[] { new devDept.Geometry.IndexTriangle(0, 1, 2) } };
                        subMesh.Regen(0);
                        g = subMesh;
                    }
                    else
                    {
                        // Every piece of the group is kept. The corner points drawn below can
                        // repeat when pieces share vertices.
                        entityPieces = new HashSet<EntityFinder.FoundPiece>(smallFeatureFinder.ClosePieces[indexIntoInvalidPartsObject]);
                        List<devDept.Geometry.Point3D> testPoints = new List<devDept.Geometry.Point3D>();
                        foreach (EntityFinder.FoundPiece f in smallFeatureFinder.ClosePieces[indexIntoInvalidPartsObject])
                        {
                            switch (f.PieceType)
                            {
                                case EntityFinder.FoundPieceType.MESH_TRIANGLE:
                                    testPoints.Add(mesh.Vertices[mesh.Triangles[f.TriangleIndex].V1]);
                                    testPoints.Add(mesh.Vertices[mesh.Triangles[f.TriangleIndex].V2]);
                                    testPoints.Add(mesh.Vertices[mesh.Triangles[f.TriangleIndex].V3]);
                                    break;
                                case EntityFinder.FoundPieceType.MESH_EDGE:
                                    testPoints.Add(mesh.Vertices[f.MeshEdgeVertex0Index]);
                                    testPoints.Add(mesh.Vertices[f.MeshEdgeVertex1Index]);
                                    break;
                                case EntityFinder.FoundPieceType.MESH_VERTEX:
                                    testPoints.Add(mesh.Vertices[f.VertexIndex]);
                                    break;
                            }
                        }
                        g = new devDept.Eyeshot.Entities.PointCloud(testPoints);
                    }
                    g.EntityData = toReturn;
                    g.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
                    g.Color = BadFeature.DEGENERACY_COLOR;
                    g.LineTypeMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
                    g.LineWeightMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
                    g.LineWeight = 4;
                    break;
                case DirtynessCategory.NEAR_FOLDING:
                    {
                        desc = "Near-Folding (" + ID.ToString() + ")";
                        // Both triangles of the pair become pieces and are drawn as a two-triangle
                        // mesh.
                        Tuple<int, int> folding = NearFoldings[indexIntoInvalidPartsObject];
                        entityPieces = new HashSet<EntityFinder.FoundPiece>();
                        entityPieces.Add(EntityFinder.FoundPiece.createMeshTriangle(folding.Item1));
                        entityPieces.Add(EntityFinder.FoundPiece.createMeshTriangle(folding.Item2));
                        var subMesh = new devDept.Eyeshot.Entities.Mesh(6, 2, devDept.Eyeshot.Entities.Mesh.natureType.Plain)
                        {
                            Vertices = new devDept.Geometry.Point3D[] { mesh.Vertices[mesh.Triangles[folding.Item1].V1], mesh.Vertices[mesh.Triangles[folding.Item1].V2], mesh.Vertices[mesh.Triangles[folding.Item1].V3],
                                                                         mesh.Vertices[mesh.Triangles[folding.Item2].V1], mesh.Vertices[mesh.Triangles[folding.Item2].V2], mesh.Vertices[mesh.Triangles[folding.Item2].V3] },
                            Triangles = new devDept.Geometry.IndexTriangle[] { new devDept.Geometry.IndexTriangle(0, 1, 2), new devDept.Geometry.IndexTriangle(3, 4, 5) }
                        };
                        subMesh.Regen(0);
                        g = subMesh;
                        g.EntityData = toReturn;
                        g.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
                        g.Color = BadFeature.NEAR_FOLDING_COLOUR;
                        g.LineTypeMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
                        g.LineWeightMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
                        g.LineWeight = 4;
                    }
                    break;
                case DirtynessCategory.NON_MANIFOLD:
                    {
                        desc = "Non-Manifold (" + ID.ToString() + ")";
                        entityPieces = new HashSet<EntityFinder.FoundPiece>();
                        // Counts only the edges that createClusters gave a point, so the split
                        // between edges and vertices matches its numbering.
                        int countEdges = 0;
                        Func<Tuple<int, int>, bool> validEdge = e => isValidNonManifoldEdge(e, mesh);
                        Func<int, bool> validVert = nv => isValidNonManifoldVert(nv, mesh);
                        if (nonManifoldEdges != null)
                        {
                            countEdges = nonManifoldEdges.Count(validEdge);
                        }
                        var testPoints = new List<devDept.Geometry.Point3D>();
                        // Indices below the edge count are edges. The rest are vertices at index
                        // minus edge count. Only entries that createClusters gave a point are
                        // counted. For example, with 3 such edges, index 4 is the second such vertex.
                        if (indexIntoInvalidPartsObject < countEdges)
                        {
                            // nthValidIndex turns the position among valid edges into the list
                            // index. For example, with edges [(0,1), (-1,5), (2,3)], position 1
                            // gives list index 2, which is edge (2,3).
                            Tuple<int, int> test = nonManifoldEdges[nthValidIndex(nonManifoldEdges, indexIntoInvalidPartsObject, validEdge)];
                            entityPieces.Add(EntityFinder.FoundPiece.createMeshEdgeFromVertices(test.Item1, test.Item2));
                            testPoints.Add(mesh.Vertices[test.Item1]);
                            testPoints.Add(mesh.Vertices[test.Item2]);
                        }
                        else
                        {
                            // For example, with 3 valid edges, index 4 gives testV 1, the second
                            // valid vertex.
                            int testV = indexIntoInvalidPartsObject - countEdges;
                            int nmv = nonManifoldVerts[nthValidIndex(nonManifoldVerts, testV, validVert)];
                            entityPieces.Add(EntityFinder.FoundPiece.createMeshVertex(nmv));
                            testPoints.Add(mesh.Vertices[nmv]);
                        }
                        // The edge or vertex is shown as a point cloud of its 2 or 1 points.
                        g = new devDept.Eyeshot.Entities.PointCloud(testPoints);
                        g.EntityData = toReturn;
                        g.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
                        g.Color = BadFeature.NON_MANIFOLD_COLOR;
                        g.LineTypeMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
                        g.LineWeightMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
                        g.LineWeight = 4;
                        break;
                    }
                case DirtynessCategory.SELF_INTERSECTION:
                    {
                        desc = "Self-Intersection (" + ID.ToString() + ")";
                        List<int> si = selfIntersection[indexIntoInvalidPartsObject];
                        entityPieces = new HashSet<EntityFinder.FoundPiece>();
                        foreach (int tri in si)
                        {
                            EntityFinder.FoundPiece f = EntityFinder.FoundPiece.createMeshTriangle(tri);
                            entityPieces.Add(f);
                        }
                        // Copies all vertices so the set's original triangle indices can be used
                        // unchanged.
                        var subMesh = new devDept.Eyeshot.Entities.Mesh(mesh.Vertices.Length, si.Count, devDept.Eyeshot.Entities.Mesh.natureType.Plain)
                        {
                            Vertices = mesh.Vertices.Select(v => new devDept.Geometry.Point3D(v.X, v.Y, v.Z)).ToArray(),
                            Triangles = si.Select(ti => new devDept.Geometry.IndexTriangle(mesh.Triangles[ti].V1, mesh.Triangles[ti].V2, mesh.Triangles[ti].V3)).ToArray()
                        };
                        subMesh.Regen(0);
                        g = subMesh;
                        g.EntityData = toReturn;
                        g.ColorMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
                        g.Color = BadFeature.SELF_INTERSECTION_COLOR;
                        g.LineTypeMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
                        g.LineWeightMethod = devDept.Eyeshot.Entities.colorMethodType.byLayer;
                        g.LineWeight = 4;
                    }
                    break;
                case DirtynessCategory.NUM_CATEGORIES:
                    break;
            }
            // Only a matched category fills the label, the pieces and the geometry.
            if (g != null)
            {
                toReturn.Label = desc;
                toReturn.EntityPieces = entityPieces;
                toReturn.Geometry = g;
            }
            return toReturn;
        }

        /// <summary>
        /// A single counter is shared by every entity, so BadFeature IDs do not repeat across the
        /// whole list.
        /// </summary>
        public static void findItemsToFixInEntities(GeometrySettings geomSettings, IList<EntityToFix> entsToFix)
        {
            int numBadFeatures = 0;
            foreach (EntityToFix entToFix in entsToFix)
            {
                findItemsToFixInEntity(geomSettings, entToFix, ref numBadFeatures);
            }
        }

        /// <summary>
        /// Validates one mesh entity without a region of interest, using the GEOLOGY_VOLUME
        /// profile, and sets its ItemsToFix. Entities that are not meshes are left untouched.
        /// </summary>
        public static void findItemsToFixInEntity(GeometrySettings geomSettings, EntityToFix entToFix, ref int numBadFeatures)
        {
            devDept.Eyeshot.Entities.Entity modelEnt = entToFix.getCurrentGeometry();
            if (modelEnt is devDept.Eyeshot.Entities.Mesh modelMesh)
            {
                InvalidParts ip = new InvalidParts(geomSettings);
                var profile = GeometryUsage.Get(UsageEnum.GEOLOGY_VOLUME).Profile;
                // Must run before createClusters, which reads the lists this fills.
                ip.findInvalidParts(modelMesh, profile, null);
                ip.createClusters(null, modelMesh);
                var dictIntUINT = ip.clusterIDToDirtynessCategory;
                // No defect points means no clustering, so the entity gets an empty list.
                if (ip.Clustering == null)
                {
                    entToFix.ItemsToFix = new List<HashSet<ItemToFix>>();
                    return;
                }
                List<BadFeature> badFeatures = new List<BadFeature>();

                var cluster = ip.Clustering.getClusterIndices();
                // BadFeatures are made in cluster order, one for each member found in the map.
                for (int i = 0; i < cluster.Count; i++)
                {
                    foreach (int pointIndex in cluster[i])
                    {
                        if (dictIntUINT.TryGetValue(pointIndex, out Tuple<DirtynessCategory, int> categoryIndexTuple))
                        {
                            BadFeature bf = ip.getBadFeature(entToFix.ID, modelMesh, numBadFeatures, categoryIndexTuple.Item1, categoryIndexTuple.Item2);
                            badFeatures.Add(bf);
                        }
                        // The counter goes up for every cluster member, including ids missing from
                        // the map, so IDs can have gaps.
                        numBadFeatures++;
                    }
                }

                var temp = new HashSet<HashSet<ItemToFix>>(); //foreach BadFeature, one ItemToFix
                // Each BadFeature starts in a set of its own.
                foreach (var bf in badFeatures)
                {
                    var itf = new ItemToFix(bf);
                    temp.Add(new HashSet<ItemToFix> { itf });
                }

                // Maps a vertex index to the indices of the triangles that use it. This is used
                // below to add the one-ring around each defect.
                var lookup = entToFix.getCurrentVerticesToTrianglesMap();
                // Returns the vertex indices that an item's pieces touch. For every category
                // except HOLE, it also adds every vertex of every triangle that uses one of those
                // vertices.
                Func<ItemToFix, HashSet<int>> VertexIndicesFromSet = (item) =>
                {
                    //get vertex indices
                    HashSet<int> touchedPts = new HashSet<int>();
                    foreach (var element in item.GeometryIn.EntityPieces)
                    {
                        var vertsFromElement = element.getMeshVertexIndices(modelMesh);
                        touchedPts.UnionWith(vertsFromElement);
                    }

                    //also add surrounding vertices to render cluster issues around the fixable geometry, make it more visible
                    if (item.GeometryIn.Category != DirtynessCategory.HOLE)
                    {
                        HashSet<int> surroundingVertices = new HashSet<int>();
                        foreach (var item_ in touchedPts)
                        {
                            // Vertices not in the lookup add no neighbours.
                            if (lookup.TryGetValue(item_, out HashSet<int> found))
                            {
                                foreach (var f in found)
                                {
                                    surroundingVertices.Add(modelMesh.Triangles[f].V1);
                                    surroundingVertices.Add(modelMesh.Triangles[f].V2);
                                    surroundingVertices.Add(modelMesh.Triangles[f].V3);
                                }
                            }
                        }
                        touchedPts.UnionWith(surroundingVertices);
                    }
                    return touchedPts;
                };
                //collapse sets to each other in entity (because mesh might be prepared for repair in place or have SIs)
                EntityToFix.collapseAdjacentSets(ref temp, VertexIndicesFromSet);

                // The list holds the sets as they are after merging, in hash-set enumeration
                // order.
                entToFix.ItemsToFix = temp.ToList();
            }
        }

        /// <summary>
        /// Whether the non-manifold edge is non-null and both its vertex indices are in range for
        /// mesh. createClusters gives a point only to such edges.
        /// </summary>
        private static bool isValidNonManifoldEdge(Tuple<int, int> edge, devDept.Eyeshot.Entities.Mesh mesh)
        {
            return edge != null && edge.Item1 >= 0 && edge.Item1 < mesh.Vertices.Length && edge.Item2 >= 0 && edge.Item2 < mesh.Vertices.Length;
        }

        /// <summary>
        /// Whether the non-manifold vertex index is in range for mesh. createClusters gives a point
        /// only to such vertices.
        /// </summary>
        private static bool isValidNonManifoldVert(int vi, devDept.Eyeshot.Entities.Mesh mesh)
        {
            return vi >= 0 && vi < mesh.Vertices.Length;
        }

        /// <summary>
        /// The list index of the n-th item (from zero) that isValid accepts; -1 when there is none.
        /// </summary>
        private static int nthValidIndex<T>(List<T> items, int n, Func<T, bool> isValid)
        {
            // A null list has no n-th valid item.
            if (items == null) return -1;
            for (int i = 0; i < items.Count; i++)
            {
                // Because of the short-circuit, n goes down only on valid items. For example, with
                // valid items at 0 and 2 and n = 1, index 0 lowers n to 0 and index 2 returns 2.
                if (isValid(items[i]) && n-- == 0) return i;
            }
            return -1;
        }

        /// <summary>
        /// Builds holeFinder with the cached domain size, so it must run after
        /// calculateDomainSizeAndTolerance. When only inner holes are requested, the outer hole is
        /// filtered out first. Then any hole whose own box diagonal is larger than
        /// RelativeHoleDomainSizeUpperBound × domain size is dropped. For example, a bound of 0.5
        /// and a domain of 100 drop holes wider than 50.
        /// </summary>
        private void createConnectedHoles(devDept.Eyeshot.Entities.Mesh m, ValidationProfile profile)
        {
            if (m != null)
            {
                holeFinder = new HoleFinder(m, _domainSize);
                holeFinder.findHoles();
                if (profile.InnerHoles && !profile.Holes)
                {
                    holeFinder.filterOuterHole();
                }

                //ignore holes (not outer holes) that are big (dangling triangle fans, say, used to test against self-intersections)
                List<int> badIndices = new List<int>();
                // Indices are gathered in ascending order and passed to the finder in one call.
                for (int i = 0; i < holeFinder.ConnectedHoleVertexIndices.Count; i++)
                {
                    // The hole's size is the box diagonal of its loop points, from
                    // calculateDomainSize.
                    double holeDomainSize = calculateDomainSize(holeFinder.ConnectedHoleVertices[i]);
                    if (GeomSettings.RepairSettings.RelativeHoleDomainSizeUpperBound * _domainSize < holeDomainSize)
                        badIndices.Add(i);
                }
                holeFinder.filterHolesAtIndices(badIndices);
            }
        }
    }
}
