using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// Finds intersections between a line segment and the triangles of a
    /// <see cref="RTreeQueryableConcatenatedMesh"/> computed on the fly. Each
    /// intersection is reported with its (possibly multiple) face-id lineage
    /// recovered from the source meshes via the concatenated mesh's color map.
    /// </summary>
    public static class LineSegmentConcatenatedMeshIntersectionFinder
    {
        /// <summary>
        /// Tolerance on the segment parameter, the plane tests and the minimum
        /// length of the segment direction.
        /// </summary>
        private const double SegmentParamEpsilon = 1e-09;

        /// <summary>
        /// Tolerance used when deciding whether an intersection point lands on
        /// the segment's starting end (for <c>includeHead = false</c>).
        /// </summary>
        private const double HeadFilterTolerance = 1e-06;

        /// <summary>
        /// Padding added to the segment AABB. Pure-axis-plane segments collapse
        /// the AABB on one axis, and the RTree's <c>LineIntersects</c> filter
        /// would then drop legitimately hit triangles. A tiny padding keeps the
        /// AABB strictly volumetric.
        /// </summary>
        private const double AabbPadding = 1e-08;

        /// <summary>
        /// A single triangle hit along the segment. <c>FaceIds</c> aggregates
        /// every <c>(cid, fid)</c> pair that contributed the hit triangle; an
        /// empty enumerable means the mesh has no per-face metadata attached.
        /// </summary>
        public readonly struct IntersectionResult
        {
            /// <summary>World-space coordinate of the hit point.</summary>
            public devDept.Geometry.Point3D Point { get; }

            /// <summary>All (cid, fid) pairs whose source triangles were concatenated into the hit triangle.</summary>
            public IReadOnlyList<(string cid, int fid)> FaceIds { get; }

            public IntersectionResult(devDept.Geometry.Point3D point, IReadOnlyList<(string cid, int fid)> faceIds)
            {
                Point   = point;
                // A null face-id list is stored as an empty array, so FaceIds is never null and
                // callers can enumerate it without a check.
                FaceIds = faceIds ?? System.Array.Empty<(string, int)>();
            }
        }

        /// <summary>
        /// Finds triangles of <paramref name="concatenatedMesh"/> hit by
        /// <paramref name="segment"/> and returns the per-triangle results.
        /// </summary>
        /// <param name="segment">The segment to test.</param>
        /// <param name="concatenatedMesh">The mesh; must be fully populated (triangles, RTree, color map).</param>
        /// <param name="includeHead">
        /// When <c>true</c>, intersections at the segment's start are reported.
        /// When <c>false</c>, intersections lying on the segment's start are
        /// filtered out — useful when the segment starts on the target surface.
        /// </param>
        /// <param name="sortByDistanceFromStart">
        /// When <c>true</c>, results are ordered by ascending distance from the
        /// segment's start. When <c>false</c> (default), results are returned in
        /// RTree hit order.
        /// </param>
        /// <returns>
        /// An empty list when the segment misses the mesh, when the mesh is
        /// invalid, or when <c>includeHead = false</c> and every hit lands on
        /// the segment's start. Never <c>null</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException"><paramref name="segment"/> or <paramref name="concatenatedMesh"/> is <c>null</c>.</exception>
        public static IReadOnlyList<IntersectionResult> FindIntersections(
            LineSegmentStructuralElementGeometry segment,
            RTreeQueryableConcatenatedMesh       concatenatedMesh,
            bool                                 includeHead,
            bool                                 sortByDistanceFromStart = false)
        {
            if (segment == null)
            {
                throw new ArgumentNullException(nameof(segment));
            }
            if (concatenatedMesh == null)
            {
                throw new ArgumentNullException(nameof(concatenatedMesh));
            }

            var results = new List<IntersectionResult>();

            // A null box means an endpoint is null; returning before the RTree query keeps such a
            // segment from reaching the tests below.
            Dallatix.RTree.Rectangle queryBox = BuildSegmentAabb(segment);
            if (queryBox == null)
            {
                return results;
            }

            // The box query only narrows the candidates; each triangle is still tested exactly
            // against the segment below.
            List<int> candidateTriangleIds = concatenatedMesh.GetRTreeHitsBox(queryBox);
            if (candidateTriangleIds == null || candidateTriangleIds.Count == 0)
            {
                return results;
            }

            devDept.Geometry.Point3D segStart     = segment.Start;
            // The direction keeps its full length here; each triangle test copies and normalises
            // it, so segLength is what bounds the hit parameter.
            devDept.Geometry.Vector3D segDirVec   = devDept.Geometry.Vector3D.Subtract(segment.End, segStart);
            double                    segLength   = segment.Length;

            foreach (int triIdx in candidateTriangleIds)
            {
                if (!TrySegmentTriangleIntersection(segStart, segDirVec, segLength, concatenatedMesh, triIdx, out devDept.Geometry.Point3D isect))
                {
                    continue;
                }
                // The head filter uses HeadFilterTolerance, not SegmentParamEpsilon, so a hit up
                // to 1e-6 from the start is dropped, e.g. a pile whose head sits on the surface.
                if (!includeHead && IsNearSegmentStart(isect, segStart))
                {
                    continue;
                }

                // Face ids are resolved only for accepted hits, after the head filter has run.
                var faceIds = ResolveFaceIds(concatenatedMesh, triIdx);
                results.Add(new IntersectionResult(isect, faceIds));
            }

            // Sorting is skipped for zero or one result, where order cannot change.
            if (sortByDistanceFromStart && results.Count > 1)
            {
                // Distances are recomputed on every comparison; the sort is not stable, so hits at
                // equal distance may come out in any order.
                results.Sort((a, b) => segStart.DistanceTo(a.Point).CompareTo(segStart.DistanceTo(b.Point)));
            }

            return results;
        }

        /// <summary>
        /// Axis-aligned bounding box covering both segment endpoints, padded
        /// by <see cref="AabbPadding"/> so degenerate-axis segments still register
        /// as a volumetric query box inside the RTree.
        /// </summary>
        private static Dallatix.RTree.Rectangle BuildSegmentAabb(LineSegmentStructuralElementGeometry segment)
        {
            devDept.Geometry.Point3D a = segment.Start;
            devDept.Geometry.Point3D b = segment.End;
            // Without this check the Math.Min and Math.Max calls below would dereference a null
            // endpoint.
            if (a == null || b == null)
            {
                return null;
            }

            double minX = Math.Min(a.X, b.X);
            double minY = Math.Min(a.Y, b.Y);
            double minZ = Math.Min(a.Z, b.Z);
            double maxX = Math.Max(a.X, b.X);
            double maxY = Math.Max(a.Y, b.Y);
            double maxZ = Math.Max(a.Z, b.Z);

            // The Rectangle arguments run min X, min Y, max X, max Y, then min Z, max Z, not min
            // XYZ followed by max XYZ.
            return new Dallatix.RTree.Rectangle(
                minX - AabbPadding, minY - AabbPadding, maxX + AabbPadding, maxY + AabbPadding, minZ - AabbPadding, maxZ + AabbPadding);
        }

        /// <summary>
        /// Tests a single segment against a single triangle. Three cases are
        /// handled:
        ///
        /// 1. <b>Regular interior hit</b> — <c>ray_triangle</c> reports a hit
        ///    point; we then verify the hit lands within the segment's
        ///    parameter range.
        /// 2. <b>Collinear-with-plane</b> — <c>ray_triangle</c> rejects rays
        ///    whose direction lies parallel to the triangle's plane (epsilon <c>1e-9</c>),
        ///    but we still want to report segments that lie in the target's plane.
        /// 3. <b>Degenerate</b> — when the segment lies in the plane and the
        ///    plane test passes, we fall back to <c>ray_triangle_assume_collinear</c>.
        ///    If the assume-collinear call still returns <c>false</c> (e.g., the
        ///    segment lies in-plane but outside the triangle), the hit is dropped.
        /// </summary>
        private static bool TrySegmentTriangleIntersection(
            devDept.Geometry.Point3D   start,
            devDept.Geometry.Vector3D  segmentVec,
            double                     segmentLength,
            RTreeQueryableConcatenatedMesh mesh,
            int                        triangleIdx,
            out devDept.Geometry.Point3D intersection)
        {
            intersection = null;

            (devDept.Geometry.Point3D v0, devDept.Geometry.Point3D v1, devDept.Geometry.Point3D v2) tri;
            try
            {
                // An out-of-range index counts as a miss, so a stale RTree entry skips one
                // triangle instead of aborting the whole query.
                tri = mesh.GetTriangleVertices(triangleIdx);
            }
            catch (ArgumentOutOfRangeException)
            {
                return false;
            }

            // The driver routines expect a unit-length direction (the ray's
            // parameter `n` equals the geometric distance from the origin
            // when the direction is normalized). We clone the vector so the
            // caller's segment direction is not mutated.
            var direction = new devDept.Geometry.Vector3D(segmentVec.X, segmentVec.Y, segmentVec.Z);
            // A segment shorter than 1e-9 has no usable direction and cannot hit anything;
            // normalising it would divide by almost zero.
            if (direction.Length < SegmentParamEpsilon)
            {
                return false;
            }
            direction.Normalize();

            // Translate to the Vector3 types consumed by RFCIntersection.
            Vector3 origin = start.to_vector3();
            Vector3 dir    = direction.to_vector3();
            Vector3 v0     = tri.v0.to_vector3();
            Vector3 v1     = tri.v1.to_vector3();
            Vector3 v2     = tri.v2.to_vector3();

            Vector3 pt = default;

            // (1) Regular interior test.
            if (LORRAVIAIntersection.ray_triangle(origin, dir, v0, v1, v2, out pt, SegmentParamEpsilon))
            {
                // The ray runs forward without bound, so a hit beyond the end must be rejected
                // here. For example, length 5 with a hit at n = 7 is dropped.
                if (SegmentParameterInRange(origin, dir, segmentLength, pt))
                {
                    intersection = pt.to_point3d();
                    return true;
                }
                return false;
            }

            // (2) Did the ray test fail because the segment lies in the plane?
            //     RFCIntersection.ray_triangle returns false in that case, so
            //     we test the segment-in-plane condition directly.
            Vector3 edge01 = v1 - v0;
            Vector3 edge02 = v2 - v0;
            Vector3 normal = edge01.cross(edge02);

            // This tests only the start point against the plane. Because ray_triangle has already
            // failed, the segment is taken as parallel, so start on the plane means the whole line
            // lies in it.
            if (!LORRAVIAIntersection.point_plane(origin, normal, v0, SegmentParamEpsilon))
            {
                // Segment is not coplanar with the target.
                return false;
            }

            // (3a) Segment starts inside the triangle.
            if (LORRAVIAIntersection.point_triangle_assume_coplanar(origin, v0, v1, v2, SegmentParamEpsilon))
            {
                // The reported hit is the segment's own start point.
                intersection = start;
                // The start point itself is returned, so with includeHead false this hit is always
                // filtered out.
                return true;
            }

            // (3b) Fallback: assume-collinear.
            if (LORRAVIAIntersection.ray_triangle_assume_collinear(origin, dir, v0, v1, v2, out pt, SegmentParamEpsilon)
                && SegmentParameterInRange(origin, dir, segmentLength, pt))
            {
                intersection = pt.to_point3d();
                return true;
            }

            // (4) Coplanar but outside the triangle.
            return false;
        }

        /// <summary>
        /// Returns <c>true</c> when the hit lies on the forward segment, i.e. its
        /// signed distance from the origin along the (unit) direction is within
        /// <c>[-SegmentParamEpsilon, segmentLength + SegmentParamEpsilon]</c>.
        /// </summary>
        private static bool SegmentParameterInRange(
            Vector3 origin,
            Vector3 direction_normalized,
            double  segmentLength,
            Vector3 point)
        {
            Vector3 diff = point - origin;
            double n = diff.dot(direction_normalized);
            // The epsilon admits hits a hair before the start or past the end. With length 5, n =
            // 5.0000000005 is kept and n = -1e-8 is dropped.
            return n >= -SegmentParamEpsilon && n <= segmentLength + SegmentParamEpsilon;
        }

        /// <summary>
        /// Returns <c>true</c> when the hit point coincides with the segment's
        /// start (used to implement the <c>includeHead</c> filter). The check is
        /// point-vs-point with the head tolerance applied to the squared
        /// Euclidean distance.
        /// </summary>
        private static bool IsNearSegmentStart(
            devDept.Geometry.Point3D point,
            devDept.Geometry.Point3D segmentStart)
        {
            if (point == null || segmentStart == null)
            {
                return false;
            }

            double dx = point.X - segmentStart.X;
            double dy = point.Y - segmentStart.Y;
            double dz = point.Z - segmentStart.Z;
            // Squared distances are compared so no square root is needed; the threshold is 1e-12,
            // which equals a 1e-6 distance.
            return (dx * dx + dy * dy + dz * dz) <= HeadFilterTolerance * HeadFilterTolerance;
        }

        /// <summary>
        /// Resolves the (cid, fid) lineage of a triangle being hit by walking
        /// <c>ConcatenatedMesh.IndexToColorMap[triIdx]</c> and looking each
        /// color up against <c>ConcatenatedMesh.Map.Colr2FID</c>.
        /// </summary>
        private static IReadOnlyList<(string cid, int fid)> ResolveFaceIds(
            RTreeQueryableConcatenatedMesh mesh,
            int                            triangleIdx)
        {
            var ids = new List<(string cid, int fid)>();
            ConcatenatedMesh concat = mesh.ConcatMesh;
            // A mesh without a colour map or face map yields no ids, and the caller still reports
            // the hit.
            if (concat?.Map?.Colr2FID == null || concat.IndexToColorMap == null)
            {
                return ids;
            }

            if (!concat.IndexToColorMap.TryGetValue(triangleIdx, out System.Collections.Generic.HashSet<int> colorIndices) || colorIndices == null)
            {
                return ids;
            }

            foreach (int color in colorIndices)
            {
                // Colours with no entry, or whose entry is flagged invalid, are skipped, so the
                // list can be shorter than the colour set.
                if (concat.Map.Colr2FID.TryGetValue(color, out var fid) && !EntityOperators.MeshUtility.IsInvalid(fid))
                {
                    ids.Add((fid.Item1, fid.Item2));
                }
            }

            return ids;
        }
    }
}
