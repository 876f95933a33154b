using Dallatix.RTree;
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using System.Diagnostics;
using static LORRAVIA.LORRAVIAIntersection;
using Numerical = System.Numerics;
using IGLUtil;
using LORRAVIA.Piles;

namespace LORRAVIA
{
    /// <summary>
    /// Segments and SnappingLocationFound are parallel lists, with one entry per input segment in
    /// input order. A Segments entry is null only when removeUnsnapped was true.
    /// </summary>
    public class LineSegmentsSnapResult
    {
        public List<LineSegmentStructuralElementGeometry> Segments { get; } = new List<LineSegmentStructuralElementGeometry>();

        public List<bool> SnappingLocationFound { get; } = new List<bool>(); // indicates whether the snapping location was found

        /// <summary>
        /// Number of segments with no valid snapping locations found
        /// </summary>
        public int UnsnappedCount { get; set; }

        public LineSegmentsSnapResult()
        {
        }
    }

    /// <summary>
    /// Exposes methods to snap line segment geometry to application geometry
    /// </summary>
    public static class LineSegmentSnapping
    {
        /// <summary>
        /// Creates an RTreeQueryableMesh from the concatenation of all external volume leaves in the provided CAD3DProject.
        /// Function will not yield an RTree for meshes other than TriangleMesh.
        /// </summary>
        /// <param name="proj">CAD3DProject that contains the geometry to be snapped</param>
        /// <returns>RTreeMesh instance containing all external volume meshes in proj. This method returns null if the input project does not have any external volume geometry.</returns>
        public static RTreeQueryableMesh GetConcatenatedExternalVolumesForSnapping(CAD3DProject proj)
        {
            if (proj?.GeomGraph == null)
                return null;

            var externalGeomNodes = proj.GeomGraph.getExternalVolumeLeaves().Where(n => n.Role != CAD3DGraph.CONSTRUCTION_ROLE);
            if (!ConcatenatedMesh.TryBuildCleanConcatenatedMeshFromGeometryNodes(externalGeomNodes, out var concatMesh))
                return null;

            // The concatenated wrapper is returned so that direction snapping can detect triangles
            // shared between materials.
            return new RTreeQueryableConcatenatedMesh(concatMesh);
        }

        /// <param name="segments">The adjusted segment data to be used for snapping</param>
        /// <param name="scaleFactor">Factor by which to increase/decrease the length of line segments (from 0 to 100%)</param>
        /// <param name="rTreeMesh">Mesh to find snapping locations on</param>
        /// <param name="validateLineSegmentDirectionTriangleNormalOpposite">
        /// Applies in DirectionSnap mode only
        /// When true, will only snap a line segment to a triangle if the line segment direction and triangle normal are not aligned.</param>
        /// <param name="removeUnsnapped">
        /// If true, a null entry is added to Segments for each segment which does not have a valid snapping location.
        /// Otherwise, if false, the original segment is kept. In both cases UnsnappedCount is incremented by one for the segment.
        /// </param>
        /// <param name="method">DirectionSnap: snaps to the intersection of the line segment vector and rectangular prism representing the rTreeMesh.
        /// ClosestPoint: snaps to the mesh point closest to the line segment start point</param>
        public static LineSegmentsSnapResult SnapLineSegments(IEnumerable<LineSegmentStructuralElementGeometry> segments, RTreeQueryableMesh rTreeMesh,
            double scaleFactor, LineSegmentSnapMethod method, 
            bool validateLineSegmentDirectionTriangleNormalOpposite = true, bool removeUnsnapped = false)
        {
            if (segments == null) throw new ArgumentNullException(nameof(segments));
            if (rTreeMesh == null) throw new ArgumentNullException(nameof(rTreeMesh));
            if (rTreeMesh.Mesh == null) throw new ArgumentNullException(nameof(rTreeMesh), "RTree mesh instance has null Mesh.");
            // scaleFactor is a percentage of each segment's length. It is the search reach in both
            // snap methods.
            if (scaleFactor < 0 || scaleFactor > 100) throw new ArgumentOutOfRangeException(nameof(scaleFactor), "Scale factor must be between 0 and 100.");

            // The segments are materialised once so that the snapper and the loop below see the
            // same order and count.
            var segs = segments.ToList();

            // Perform snapping
            List<Point3D> snappingLocations;
            // Extract start points from line segments for snapping ClosestPoints snapper
            ISnappingLocationsFindable snapper;
             if (method != LineSegmentSnapMethod.ClosestPoint)
            {
                snapper = new LineSegmentDirectionSnapper(scaleFactor, validateLineSegmentDirectionTriangleNormalOpposite);
                snappingLocations = snapper.FindSnappingLocations(segs, rTreeMesh);
            }
             else
             {
                 snapper = new ClosestPointSnapper();
                 snappingLocations = snapper.FindSnappingLocations(segs, rTreeMesh);
             } 

            // The result pairs location i with segment i, so a count mismatch is a hard failure.
            // ClosestPointSnapper returns an empty list when there are no closest points, and that
            // also fails here.
            if (snappingLocations.Count != segs.Count)
                throw new InvalidOperationException("The number of snapping locations does not match the number of segments.");

            // Construct new end points for snapped segments
            var result = new LineSegmentsSnapResult();
            for (int i = 0; i < segs.Count; ++i)
            {
                var s = segs[i];
                // Example: scaleFactor 20 on a segment 10 long gives scaleAmount 2. A location
                // more than 2 from the start is rejected.
                double scaleAmount = scaleFactor / 100 * s.Length; // Convert scale percentage to a multiplier for the length

                var dir = s.Direction;
                Point3D location = snappingLocations[i];
                if (LocationSnappable(s.Start, location, scaleAmount))
                {
                    Debug.Assert(location != null);
                    var snappedStart = location;
                    // The segment is translated, not re-aimed. The start moves to the location and
                    // the end stays one original length away along the same direction.
                    var snappedEnd = new Point3D(location.X + dir.X * s.Length, location.Y + dir.Y * s.Length, location.Z + dir.Z * s.Length);
                    result.Segments.Add(new LineSegmentStructuralElementGeometry(snappedStart, snappedEnd));
                    result.SnappingLocationFound.Add(true);
                }
                else // Leave original line segment as is
                {
                    result.SnappingLocationFound.Add(false);
                    result.UnsnappedCount++;

                    // Even when the segment is kept, a new copy is added, so the result never
                    // shares instances with the input.
                    result.Segments.Add(removeUnsnapped ? null : new LineSegmentStructuralElementGeometry(s.Start, s.End));
                }
            }
            return result;
        }

        /// <summary>
        /// Returns true if location StartPt is within scaled distance of location.
        /// </summary>
        /// <param name="epsilon">Maximum distance between startPt and location for the location to be snappable</param>
        private static bool LocationSnappable(Point3D startPt, Point3D location, double epsilon)
        {
            // A null location means no hit was found, and it counts as not snappable.
            return (location != null
                && Point3D.Distance(startPt, location) <= epsilon);
        }

        interface ISnappingLocationsFindable
        {
            List<Point3D> FindSnappingLocations(List<LineSegmentStructuralElementGeometry> segments, RTreeQueryableMesh rTreeMesh);
        }

        class ClosestPointSnapper : ISnappingLocationsFindable
        {
            /// <summary>
            /// Projects each segment's start point onto the nearest mesh point, ignoring direction.
            /// Only the distance filter in SnapLineSegments limits the result.
            /// </summary>
            public List<Point3D> FindSnappingLocations(List<LineSegmentStructuralElementGeometry> segments, RTreeQueryableMesh rTreeMesh)
            {
                var startPts = segments.Select(s => new Point3D(s.StartX, s.StartY, s.StartZ)).ToArray();
                ClosestPointsUtility.FindClosestPoints(rTreeMesh.Mesh, startPts, out var closestPts);

                return closestPts?.ToList() ?? new List<Point3D>();
            }
        }

        class LineSegmentDirectionSnapper : ISnappingLocationsFindable
        {
            readonly double _scaleFactor;
            readonly VectorsOppositeDirectionValidator _oppositeDirValidator;
            /// <summary>
            /// Hits closer than this to the original start are treated as the start lying on the
            /// surface. The same-direction rejection is skipped for them.
            /// </summary>
            private const double DISTANCE_EPSILON = 1e-5;

            public LineSegmentDirectionSnapper(double scaleFactor, bool validateLineSegmentOrientationTriangleNormalOpposite)
            {
                _scaleFactor = scaleFactor;
                _oppositeDirValidator = validateLineSegmentOrientationTriangleNormalOpposite ?
                    new VectorsOppositeDirectionValidator() :
                    null;
            }

            /// <summary>
            /// Snaps the start point of newly constructed line segments based on _scaleFactor and rTreeMesh,
            /// and returns them in the form of a new LineSegmentsSnapResult.
            /// 
            /// For each line segment, a rectangular bounding box (AABB) is constructed, offset in the direction of the segment orientation.
            /// The offset distance is determined by _scaleFactor and the length of the segment. A query of a triangle mesh is performed using these bounds.
            /// </summary>
            public List<Point3D> FindSnappingLocations(List<LineSegmentStructuralElementGeometry> segments, RTreeQueryableMesh rTreeMesh)
            {
                TriangleOnSharedBoundaryChecker sharedBoundaryChecker = null;
                // Shared-boundary detection needs the per-triangle colour map, so it is only
                // available for concatenated meshes.
                if (rTreeMesh is RTreeQueryableConcatenatedMesh concatenatedRTreeMesh) // Mesh was a ConcatenatedMesh instance
                    sharedBoundaryChecker = new TriangleOnSharedBoundaryChecker(concatenatedRTreeMesh.ConcatMesh);

                List<Point3D> snappedLocations = new List<Point3D>(segments.Count);
                foreach (var segment in segments)
                {
                    // Create new line segment from new start and old end points, and find intersection
                    var oldEndPt = new Point3D(segment.EndX, segment.EndY, segment.EndZ);
                    var oldStartPt = new Point3D(segment.StartX, segment.StartY, segment.StartZ);

                    var segmentVec = Vector3D.Subtract(oldEndPt, oldStartPt);
                    // The normalised direction is used for the ray cast and for the normal
                    // comparison.
                    segmentVec.Normalize();

                    // Initially offset start and end of the bounding box by the scale factor. Scaling the end does not affect result of ray triangle hit.
                    var (bboxMin, bboxMax) = ScaleLineSegment(oldStartPt, oldEndPt, scaleEnd: false);

                    var bbox = new Rectangle(
                        Math.Min(bboxMin.X, bboxMax.X), // xLo
                        Math.Min(bboxMin.Y, bboxMax.Y), // yLo
                        Math.Max(bboxMin.X, bboxMax.X), // xHi
                        Math.Max(bboxMin.Y, bboxMax.Y), // yHi (for 2D bboxes should just be the same as yLo)
                        Math.Min(bboxMin.Z, bboxMax.Z), // zLo
                        Math.Max(bboxMin.Z, bboxMax.Z));// zHi
                    // The ray starts from the pushed-back point, bboxMin, so it can hit surfaces
                    // lying behind the original start. Distances are measured from the original
                    // start.
                    snappedLocations.Add(FindBBoxRTreeMeshIntersection(bbox, rTreeMesh, bboxMin, oldStartPt, segmentVec, sharedBoundaryChecker));
                }
                return snappedLocations;
            }

            /// <summary>
            /// Offset the line segment by the scale factor. Call scaleEnd=true to offset start and end points.
            /// </summary>
            /// <returns>'Scaled' Start and End points of the segment</returns>
            private (Point3D, Point3D) ScaleLineSegment(Point3D start, Point3D end, bool scaleEnd = false )
            {
                // Example: _scaleFactor 20 becomes 0.2. The start is moved back by 20% of the
                // segment vector.
                var scaleFactor = _scaleFactor / 100; // Convert scale percentage to a multiplier for the length

                var x_diff = end.X - start.X;
                var y_diff = end.Y - start.Y;
                var z_diff = end.Z - start.Z;
                var newStart = new Point3D(
                    start.X - scaleFactor * x_diff,
                    start.Y - scaleFactor * y_diff,
                    start.Z - scaleFactor * z_diff);
                var newEnd = scaleEnd ? new Point3D(
                    end.X + scaleFactor * x_diff,
                    end.Y + scaleFactor * y_diff,
                    end.Z + scaleFactor * z_diff) : end;
                return (newStart, newEnd);
            }

            private Point3D FindBBoxRTreeMeshIntersection(Rectangle bbox, RTreeQueryableMesh mesh,
                Point3D newStartPt, Point3D oldStartPt, Vector3D segmentVec, TriangleOnSharedBoundaryChecker sharedBoundaryChecker)
            {
                Point3D closestIntersectPt = null;
                double minDist = Double.MaxValue;

                // The RTree returns only the triangles whose bounds overlap the box. Surfaces
                // outside the box are never tested.
                var triangleCandidates = mesh.GetRTreeHitsBox(bbox);
                Vector3 segVec = segmentVec.to_vector3();
                foreach (int triIdx in triangleCandidates)
                {
                    (var v0, var v1, var v2) = mesh.GetTriangleVertices(triIdx);

                    var rayTriAndCollinearIntersectionType = RayTriangleAndCollinearIntersectionType(newStartPt.to_vector3(), segVec, v0.to_vector3(), v1.to_vector3(), v2.to_vector3(), out Vector3 intersectPt);
                    if (rayTriAndCollinearIntersectionType == LORRAVIAIntersection.RayTriangleIntersectionType.None)
                        continue;

                    var triNormal = ComputeTriangleNormal(v0, v1, v2);
                    var p = intersectPt.to_point3d();
                    var dist = Point3D.Distance(oldStartPt, p);
                    bool notOnSharedBoundary = !TriangleOnSharedBoundary(triIdx, sharedBoundaryChecker);
                    bool distConstrained = dist > DISTANCE_EPSILON;

                    // Reject a triangle that is not on a shared boundary when the intersection is away from the start point
                    // and the segment and triangle normal point the same way (only when _oppositeDirValidator is set).
                    if (notOnSharedBoundary && distConstrained
                        && _oppositeDirValidator != null
                        && _oppositeDirValidator.DirectionsSame(triNormal, segmentVec))
                        continue;

                    // The closest valid hit wins, and null is returned when none remains. Using <=
                    // means a later triangle at an equal distance replaces an earlier one.
                    if (dist <= minDist)
                    {
                        minDist = dist;
                        closestIntersectPt = p;
                    }
                }

                return closestIntersectPt;
            }

            /// <summary>
            /// The normal follows the vertex winding. A reversed winding flips the sign and changes
            /// what DirectionsSame reports.
            /// </summary>
            private static Vector3D ComputeTriangleNormal(Point3D v1, Point3D v2, Point3D v3)
            {
                var side1 = Vector3D.Subtract(v2, v1);
                var side2 = Vector3D.Subtract(v3, v1);
                var normal = Vector3D.Cross(side1, side2);
                normal.Normalize();
                return normal;
            }

            private static bool TriangleOnSharedBoundary(int triangleIdx, TriangleOnSharedBoundaryChecker sharedBoundaryChecker)
            {
                return sharedBoundaryChecker != null && sharedBoundaryChecker.IsTriangleOnSharedBoundary(triangleIdx);
            }

            /// <summary>
            /// 
            /// Determines if/where a ray intersects with a triangle based on intersection of the ray with the plane defined by the triangle.
            /// If the ray intersects the triangle's plane within the triangle's boundaries, then it intersects with the triangle.
            /// 
            /// Implementation based on algorithm presented in Real Time Collision Detection: Chapter 5.3.6 - Intersecting Segment/Ray Against Triangle
            /// Here the intersection test is slightly modified to account for rays that are collinear with a triangle's plane.
            /// </summary>
            /// <param name="epsilon">Precision required to detect parallel or collinear vectors.</param>
            public static RayTriangleIntersectionType RayTriangleAndCollinearIntersectionType(Vector3 origin, Vector3 direction_normalized,
                Vector3 v0, Vector3 v1, Vector3 v2, out Vector3 point_of_intersection, double epsilon = 1e-9)
            {
                point_of_intersection = default(Vector3);

                // test for ray and triangle intersection
                bool ray_intersects_triangle = ray_triangle(origin, direction_normalized, v0, v1, v2, out point_of_intersection, epsilon);
                if (ray_intersects_triangle)
                    return RayTriangleIntersectionType.NonCollinear;

                // return if the ray's origin point does not intersect the plane of the triangle
                var normal = (v1 - v0).cross((v2 - v0));
                // The normal is not normalised here. Parallel rays that miss fall through to the
                // coplanar checks.
                if (!point_plane(origin, normal, v0, epsilon))
                    return RayTriangleIntersectionType.None;

                // detect if the ray's origin is within the triangle shape by checking if its on one or more of the vertices,
                // or on the interior of one of the triangle sides
                if (point_triangle_assume_coplanar(origin, v0, v1, v2, epsilon))
                {
                    // The origin lies inside a coplanar triangle, so the origin itself is the hit.
                    point_of_intersection = origin;
                    return RayTriangleIntersectionType.RayOriginOnTriangle;
                }

                bool ray_intersects_with_triangle_sides = ray_triangle_assume_collinear(origin, direction_normalized, v0, v1, v2, out point_of_intersection, epsilon);
                if (ray_intersects_with_triangle_sides)
                    return RayTriangleIntersectionType.RayOnTrianglePlaneAndCollinear;

                return RayTriangleIntersectionType.None;
            }
        }

        /// <summary>
        /// Both tests are strict, so perpendicular vectors are neither the same nor opposite.
        /// </summary>
        class VectorsOppositeDirectionValidator
        {
            public bool DirectionsOpposite(Vector3D v1, Vector3D v2)
            {
                return Vector3D.Dot(v1, v2) < 0d;
            }

            public bool DirectionsSame(Vector3D v1, Vector3D v2)
            {
                return Vector3D.Dot(v1, v2) > 0;
            }
        }

        /// <summary>
        /// Used to determine whether a mesh triangle defines a segment of the materials' shared boundary.
        /// </summary>
        class TriangleOnSharedBoundaryChecker
        {
            readonly ConcatenatedMesh _concatMesh;

            public TriangleOnSharedBoundaryChecker(ConcatenatedMesh concatMesh)
            {
                _concatMesh = concatMesh;
            }

            /// <summary>
            /// Returns true if triangle is associated with more than 1 color in the ConcatenatedMesh.
            /// </summary>
            public bool IsTriangleOnSharedBoundary(int triangleIdx)
            {
                // Every triangle index in the mesh is expected to be in the colour map. A missing
                // index throws.
                if (!_concatMesh.IndexToColorMap.TryGetValue(triangleIdx, out var triColors))
                    throw new KeyNotFoundException();

                // More than one colour means the triangle belongs to more than one volume.
                return triColors.Count > 1;
            }
        }
    }
}
