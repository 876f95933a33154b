/*
 * Snaps bolts by casting a ray along each bolt's direction and keeping the closest accepted
 * triangle hit. Each bolt's start is pushed backward by ScaleBolt. The box around that extended
 * start and the original end picks candidate triangles from the R-tree, and each candidate is
 * ray-tested from the extended start. Hits are ranked by distance to the original start and can be
 * filtered by a normal test. The result holds one point per bolt in input order, with null where
 * nothing survives.
 */
using System;
using System.Collections.Generic;
using devDept.Geometry;
using Dallatix.RTree;
using System.Linq;
using LORRAVIA.Bolts;

namespace LORRAVIA.Bolts
{
    public class BoltDirectionSnapper : ISnappingLocationsFindable
    {
        private readonly double _scaleFactor;
        /// <summary>
        /// Null when the normal test is switched off, so every hit then competes on distance alone.
        /// </summary>
        private readonly VectorsOppositeDirectionValidator _oppositeDirValidator;
        private const double DISTANCE_EPSILON = 1e-5;

        public BoltDirectionSnapper(double scaleFactor, bool validateBoltOrientationTriangleNormalOpposite)
        {
            _scaleFactor = scaleFactor;
            _oppositeDirValidator = validateBoltOrientationTriangleNormalOpposite ? new VectorsOppositeDirectionValidator() : null;
        }

        /// <summary>
        /// Reports whether a triangle of a concatenated mesh belongs to more than one source
        /// surface.
        /// </summary>
        private class TriangleOnSharedBoundaryChecker
        {
            private readonly ConcatenatedMesh _concatMesh;

            public TriangleOnSharedBoundaryChecker(ConcatenatedMesh concatMesh)
            {
                _concatMesh = concatMesh;
            }

            public bool IsTriangleOnSharedBoundary(int triangleIdx)
            {
                // An index missing from the map throws instead of counting as unshared.
                if (!_concatMesh.IndexToColorMap.TryGetValue(triangleIdx, out var setOfContainingSurfaces))
                {
                    throw new KeyNotFoundException();
                }

                var count = setOfContainingSurfaces.Count;
                return count > 1;
            }
        }


        /// <summary>
        /// BBox of the bolt vector is used to get the faces the bolt might transect.
        /// The closest hit that ray triangle intersection finds, is returned.
        /// </summary>
        /// <param name="bolts"></param>
        /// <param name="rTreeMesh"></param>
        public List<Point3D> FindSnappingLoactions(IEnumerable<ImportedBoltGeometryData> bolts, RTreeQueryableMesh rTreeMesh)
        {
            // Stays null for other mesh types, and then no triangle counts as shared.
            TriangleOnSharedBoundaryChecker sharedBoundaryChecker = null;
            if (rTreeMesh is RTreeQueryableConcatenatedMesh rTreeConcatMesh)
            {
                sharedBoundaryChecker = new TriangleOnSharedBoundaryChecker(rTreeConcatMesh.ConcatMesh);
            }


            List<Point3D> foundIntersections = new List<Point3D>();
            foreach (var bolt in bolts)
            {
                var start = new Point3D(bolt.StartX, bolt.StartY, bolt.StartZ);
                var end = new Point3D(bolt.EndX, bolt.EndY, bolt.EndZ);
                var diff = Vector3D.Subtract(end, start);
                diff.Normalize();
                var (boltScaledStart, boltScaledEnd) = ScaleBolt(start, end);
                Rectangle bbox = new Rectangle(Math.Min(boltScaledStart.X, boltScaledEnd.X), Math.Min(boltScaledStart.Y, boltScaledEnd.Y),
                        Math.Max(boltScaledStart.X, boltScaledEnd.X), Math.Max(boltScaledStart.Y, boltScaledEnd.Y), Math.Min(boltScaledStart.Z, boltScaledEnd.Z),
                        Math.Max(boltScaledStart.Z, boltScaledEnd.Z));
                // Null entries are added too, which keeps one entry per bolt so results pair with
                // bolts by index.
                foundIntersections.Add(FindBBoxRTreeMeshIntersection(bbox, rTreeMesh, boltScaledStart, start, diff, sharedBoundaryChecker));

            }

            return foundIntersections;
        }

        /// <summary>
        /// Moves the start backward by scaleFactor/100 of the bolt's length, and moves the end
        /// forward by the same amount only when scaleEnd is set. Example: start (0,0,0), end
        /// (10,0,0) and factor 20 give start (-2,0,0), and end (12,0,0) with scaleEnd.
        /// </summary>
        public (Point3D, Point3D) ScaleBolt(Point3D start, Point3D end, bool scaleEnd = false)
        {
            var scale = _scaleFactor / 100.0;
            var x_diff = end.X - start.X;
            var y_diff = end.Y - start.Y;
            var z_diff = end.Z - start.Z;

            Point3D newStart = new Point3D(start.X - scale * x_diff, start.Y - scale * y_diff, start.Z - scale * z_diff);
            Point3D newEnd = scaleEnd ? new Point3D(end.X + scale * x_diff, end.Y + scale * y_diff, end.Z + scale * z_diff) : end;
            return (newStart, newEnd);
        }
        private Point3D FindBBoxRTreeMeshIntersection(Dallatix.RTree.Rectangle bbox, RTreeQueryableMesh mesh, Point3D newStartPt, Point3D oldStartPt, Vector3D boltVec,
            TriangleOnSharedBoundaryChecker sharedBoundaryChecker)
        {
            Point3D minIntersection = null;
            double min_distance = double.MaxValue;

                // Only triangles returned for the box are ray-tested.
                List<int> possibleSurfaces = mesh.GetRTreeHitsBox(bbox);
            var boltVec_vector3 = boltVec.to_vector3();
            foreach (var tidx in possibleSurfaces)
            {
                var (v1, v2, v3) = mesh.GetTriangleVertices(tidx);
                Vector3 poi;
                var intersType = ray_triangle_and_collinear_intersection_type(newStartPt.to_vector3(), boltVec_vector3, v1.to_vector3(), v2.to_vector3(), v3.to_vector3(),
                    out poi, 1e-9);

                if (intersType != LORRAVIAIntersection.RayTriangleIntersectionType.None)
                {
                    var faceNormal = ComputeTriangleNormal(v1, v2, v3);

                    var intersection = poi.to_point3d();

                    // Measured from the original start, not the ray origin, so hits behind the
                    // start rank by how far the bolt would move.
                    double newDistance = Point3D.Distance(oldStartPt, intersection);
                    // True when the triangle is not shared by several surfaces, and true for every
                    // triangle when no checker exists.
                    var onSharedBoundary = !TriangleOnSharedBoundary(tidx, sharedBoundaryChecker);
                    var npntSame = newDistance > DISTANCE_EPSILON;

                    // A hit is kept when its triangle is shared, when it lies within
                    // DISTANCE_EPSILON of the original start, when the normal test is off, or when
                    // the face normal does not point the bolt's way (dot product zero or
                    // negative).
                    if (!(onSharedBoundary && npntSame) || _oppositeDirValidator is null || !_oppositeDirValidator.DirectionsSame(faceNormal, boltVec))
                    {
                        // Because of <=, a later hit at an equal distance replaces an earlier one.
                        if (newDistance <= min_distance)
                        {
                            min_distance = newDistance;
                            minIntersection = intersection;
                        }
                    }


                }
            }


            return minIntersection;
        }

        /// <summary>
        /// The normal follows vertex winding, (v2-v1)×(v3-v1), so the same-direction test depends
        /// on the mesh's vertex order.
        /// </summary>
        private static Vector3D ComputeTriangleNormal(Point3D v1, Point3D v2, Point3D v3)
        {
            var edge1 = Vector3D.Subtract(v2, v1);
            var edge3 = Vector3D.Subtract(v3, v1);
            var normal = Vector3D.Cross(edge1, edge3);
            normal.Normalize();
            return normal;
        }

        static bool TriangleOnSharedBoundary(int triangleIdx, TriangleOnSharedBoundaryChecker sharedBoundaryChecker) => sharedBoundaryChecker != null && sharedBoundaryChecker.IsTriangleOnSharedBoundary(triangleIdx);

        /// <summary>
        /// Tries the ordinary ray test first and checks coplanar cases only if it misses. An origin
        /// off the triangle's plane gives None, and an origin inside the triangle is itself the
        /// hit. Otherwise the ray is tested within the plane, which covers a ray running along the
        /// surface.
        /// </summary>
        public static LORRAVIAIntersection.RayTriangleIntersectionType ray_triangle_and_collinear_intersection_type(Vector3 origin, Vector3 direction_normalized, Vector3 v0, Vector3 v1, Vector3 v2,
            out Vector3 point_of_intersection, double epsilon = 1e-9)
        {
            point_of_intersection = default(Vector3);
            if (LORRAVIAIntersection.ray_triangle(origin, direction_normalized, v0, v1, v2, out point_of_intersection, epsilon))
            {
                return LORRAVIAIntersection.RayTriangleIntersectionType.NonCollinear;
            }

            var edge1 = v1 - v0;
            var edge2 = v2 - v0;
            if (!LORRAVIAIntersection.point_plane(origin, edge1.cross(edge2), v0, epsilon))
            {
                return LORRAVIAIntersection.RayTriangleIntersectionType.None;
            }

            if (LORRAVIAIntersection.point_triangle_assume_coplanar(origin, v0, v1, v2, epsilon))
            {
                point_of_intersection = origin;
                return LORRAVIAIntersection.RayTriangleIntersectionType.RayOriginOnTriangle;
            }

            if (!LORRAVIAIntersection.ray_triangle_assume_collinear(origin, direction_normalized, v0, v1, v2, out point_of_intersection, epsilon))
            {
                return LORRAVIAIntersection.RayTriangleIntersectionType.None;
            }

            return LORRAVIAIntersection.RayTriangleIntersectionType.RayOnTrianglePlaneAndCollinear;
        }

    }
}
