/*
 * Estimates a mesh's thickness by casting rays from every triangle's centroid along both sides of
 * its normal and taking the median of the nearest hit distances. An instance copies the mesh at
 * construction, records whether the inputs passed the index check, and computes the value either
 * at once or on the first call to getApproximateDiameter. After that the stored result, even NaN,
 * is returned without recomputing. The static approximateDiameter does the actual work and can be
 * called on its own, with NaN marking every failed result.
 */
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using EntityOperators;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public class ApproximateExcavationDiameter
    {
        public bool getIsValidDiameter()
        {
            return getIsValidDiameter(_diameter);
        }

        /// <summary>
        /// NaN is the only value treated as invalid, so infinite or negative values pass this
        /// check.
        /// </summary>
        public static bool getIsValidDiameter(double diameter)
        {
            return !double.IsNaN(diameter);
        }

        private static readonly double INVALID_DIAMETER_VALUE = double.NaN;
        /// <summary>
        /// The number of triangles with a hit must strictly exceed this fraction, so 100 triangles
        /// need at least 76 hits.
        /// </summary>
        public static readonly double MIN_REQUIRED_INTERSECTIONS_RATIO = 0.75;

        private double _diameter;

        public IReadOnlyList<Point3D> Vertices { get; private set; }

        public IReadOnlyList<IndexTriangle> Triangles { get; private set; }

        public bool IsMeshValid { get; private set; }

        public bool IsComputed { get; private set; }

        /// <summary>
        /// Points and triangles are copied into new lists, so later changes to the caller's lists
        /// do not affect the result. When the check fails, Vertices and Triangles stay null and the
        /// diameter stays NaN.
        /// </summary>
        public ApproximateExcavationDiameter(IReadOnlyList<Point3D> vertices, IReadOnlyList<IndexTriangle> triangles, bool computeNow)
        {
            IsComputed = false;
            _diameter = INVALID_DIAMETER_VALUE;

            if (Geometer.areObjectsNonNullAndIndicesValid(vertices, triangles))
            {
                Vertices = vertices.Select(v => new Point3D(v.X, v.Y, v.Z)).ToList();
                Triangles = triangles.Select(t => new IndexTriangle(t.V1, t.V2, t.V3)).ToList();
                IsMeshValid = true;
            }
            else
            {
                IsMeshValid = false;
            }

            if (computeNow)
            {
                computeDiameter();
            }
        }

        /// <summary>
        /// The value is marked computed even when it comes out NaN, so getApproximateDiameter will
        /// not retry. The method returns false for an invalid mesh or for too few hits.
        /// </summary>
        public bool computeDiameter()
        {
            bool isSuccess = false;

            if (IsMeshValid)
            {
                _diameter = approximateDiameter(Vertices, Triangles);
                IsComputed = true;
                isSuccess = getIsValidDiameter();
            }

            return isSuccess;
        }

        public double getApproximateDiameter()
        {
            if (IsMeshValid && !IsComputed)
            {
                computeDiameter();
            }

            return _diameter;
        }

        public static double approximateDiameter(
          IReadOnlyList<Point3D> vertices, IReadOnlyList<IndexTriangle> triangles
        )
        {
            double diameter = INVALID_DIAMETER_VALUE;

            // filtering unused vertices.

            List<Point3D> Vertices_;
            List<IndexTriangle> Triangles_;
            {
                IList<Point3D> vertices_ = vertices.ToList();
                IList<IndexTriangle> triangles_ = triangles.ToList();
                int[] usedVerticesMapping;

                // The filtered triangles index into Vertices_, which the loop below relies on when
                // it looks up each corner.
                Filter.FilterOutUnusedVertices(
                  triangles_, vertices_, out Triangles_, out Vertices_, out usedVerticesMapping
                );
            }

            // creating filtered mesh
            Mesh mesh_ = new Mesh(Vertices_.Count, Triangles_.Count, Mesh.natureType.Smooth);
            mesh_.Vertices = Vertices_.ToArray();
            mesh_.Triangles = Triangles_.ToArray();
            // Regen and the octree prepare mesh_ for the ray queries in the loop.
            mesh_.Regen(0);
            mesh_.BuildOctree(1000);

            double[] diametersOrDefaultArr = new double[Triangles_.Count];
            // Rays start this far off the surface so they do not hit the triangle they leave from.
            // The same amount is added back to the final result.
            double diameterMinSearchDistance = 0.001;
            double diameterMaxSearchDistance = mesh_.BoxSize.Diagonal;
            for (int iTri = 0; iTri < Triangles_.Count; ++iTri)
            {
                diametersOrDefaultArr[iTri] = INVALID_DIAMETER_VALUE;

                Point3D triangleP0 = Vertices_[Triangles_[iTri].V1];
                Point3D triangleP1 = Vertices_[Triangles_[iTri].V2];
                Point3D triangleP2 = Vertices_[Triangles_[iTri].V3];
                Point3D triangle = (triangleP0 + triangleP1 + triangleP2)/3;

                // Built from three points, this vector is the triangle normal. If Normalize fails,
                // as for a zero-area triangle, the entry stays NaN and counts as a miss.
                Vector3D normalTriangle = new Vector3D(triangleP0, triangleP1, triangleP2);
                bool success = normalTriangle.Normalize();

                if (success) {
                    Segment3D lineTriangleStep1Pos = new Segment3D();
                    lineTriangleStep1Pos.P0 = triangle + diameterMinSearchDistance * normalTriangle;
                    lineTriangleStep1Pos.P1 = triangle + diameterMaxSearchDistance * normalTriangle;

                    double distanceLineTriangleStep1Pos;
                    Point3D hitPointLineTriangleStep1Pos;
                    int indexHitLineTriangleStep1Pos;
                    Vector3D normalHitTriangleStep1Pos;
                    Geometer.DoesRayFromPointIntersectMesh(
                        mesh_, lineTriangleStep1Pos.P0, normalTriangle, 
                        out distanceLineTriangleStep1Pos, 
                        out hitPointLineTriangleStep1Pos, out indexHitLineTriangleStep1Pos, 
                        out normalHitTriangleStep1Pos, 
                        false
                        );
                    // Only a positive distance counts as a hit.
                    if (0 < distanceLineTriangleStep1Pos)
                        diametersOrDefaultArr[iTri] = distanceLineTriangleStep1Pos;

                    Segment3D lineTriangleStep1Neg = new Segment3D();
                    lineTriangleStep1Neg.P0 = triangle - diameterMinSearchDistance * normalTriangle;
                    lineTriangleStep1Neg.P1 = triangle - diameterMaxSearchDistance * normalTriangle;

                    double distanceLineTriangleStep1Neg;
                    Point3D hitPointLineTriangleStep1Neg;
                    int indexHitLineTriangleStep1Neg;
                    Vector3D normalHitTriangleStep1Neg;
                    Geometer.DoesRayFromPointIntersectMesh(
                        mesh_, lineTriangleStep1Neg.P0, -1 * normalTriangle, 
                        out distanceLineTriangleStep1Neg,
                        out hitPointLineTriangleStep1Neg,
                        out indexHitLineTriangleStep1Neg,
                        out normalHitTriangleStep1Neg, 
                        false
                        );
                    // The shorter hit of the two sides is kept, so 2.4 forward and 1.9 backward
                    // store 1.9, which is the distance to the nearest opposite surface.
                    if (0 < distanceLineTriangleStep1Neg)
                        if (!getIsValidDiameter(diametersOrDefaultArr[iTri]) || (distanceLineTriangleStep1Neg < diametersOrDefaultArr[iTri]))
                            diametersOrDefaultArr[iTri] = distanceLineTriangleStep1Neg;
                }
            }
            // Triangles without any hit drop out here, but they still count in the ratio test
            // through diametersOrDefaultArr.Length.
            double[] diametersVirtual = diametersOrDefaultArr.Where(d => getIsValidDiameter(d)).ToArray();
            if (MIN_REQUIRED_INTERSECTIONS_RATIO * diametersOrDefaultArr.Length < diametersVirtual.Length)
            {
                Array.Sort(diametersVirtual);
                // For an even count this picks the upper median. Sorted hits 2.0, 2.1, 2.3, 5.0
                // give index 2, so the result is 2.3 + 0.001 = 2.301, and the outlier 5.0 has no
                // effect.
                int index = diametersVirtual.Length / 2;
                diameter = diametersVirtual[index] + diameterMinSearchDistance;
            }

            return diameter;
        }

    }
}
