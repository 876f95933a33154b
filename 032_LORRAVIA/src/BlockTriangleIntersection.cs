/*
 * Computes where one mesh triangle meets one block: block edges that pierce the triangle, triangle
 * edges that pierce the block's surface triangles, and triangle vertices that lie inside the
 * block. One public overload places the block by grid index through a coordinate system. The other
 * takes a material block with its own rotation axes and edge list. Both return null for a
 * degenerate triangle. Both collect points into one list through
 * FindLineSegmentTriangleIntersections, which appends to the caller's list, and both remove
 * duplicates before converting to Point3D.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;

using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace LORRAVIA
{
    public static class BlockTriangleIntersection
    {
        /// <summary>
        /// Expected triangle segments for Eyeshot's full definition of Triangles.
        /// </summary>
        private const int TRIANGLE_VERTICES_COUNT = 3;
        /// <summary>
        /// Keeps each point unless it lies within epsTol of a point already kept, comparing squared
        /// lengths so no square root is needed. With epsTol 1e-9, two points 1e-10 apart collapse
        /// to the earlier one. The filter is pairwise against the kept list, so its cost grows
        /// quadratically with the input.
        /// </summary>
        static List<Vector3> RemoveCoincidentVertices(List<Vector3> inVertices, double epsTol)
        {
            double sqrEpsTol = epsTol * epsTol;
            List<Vector3> filteredVertices = new List<Vector3>();

            foreach (Vector3 v in inVertices)
            {
                bool isDuplicate = false;
                foreach (Vector3 existingVertex in filteredVertices)
                {
                    if ((v - existingVertex).length_squared() <= sqrEpsTol)
                    {
                        isDuplicate = true;
                        break;
                    }
                }

                if (!isDuplicate)
                {
                    filteredVertices.Add(v);
                }
            }

            return filteredVertices;
        }
        
        /// <summary>
        /// Returns null for a degenerate triangle. Otherwise it returns the merged intersection
        /// points, which may be an empty list when the triangle misses the block.
        /// </summary>
        public static List<Point3D> GetIntersectedPoints(
            BlockModel.BlockModelCoordinateSystemWithOffset coords, 
            (int, int, int) block, 
            (Point3D, Point3D, Point3D) triangleVertices)
        {
            Triangle triangle = Triangle.MakeTriangle(triangleVertices);

            if (IsTriangleDegenerate(triangle))
            {
                return null;
            } 
            
            List<Vector3> intersections = new List<Vector3>();

            // Each named edge is a pair of corner positions. Both ends are mapped to world space
            // and then to Vector3, so every block edge can be tested as a segment against the
            // triangle.
            var blockEdges = BlockModel.NamedBlockPositions.Edges
                .Select(x => 
                (
                    coords.IndexToWorldPosition(block, x.Item1), 
                    coords.IndexToWorldPosition(block, x.Item2)
                ))
                .Select(x =>
                (
                    new Vector3(x.Item1.Item1, x.Item1.Item2, x.Item1.Item3),
                    new Vector3(x.Item2.Item1, x.Item2.Item2, x.Item2.Item3)
                ));
            foreach ((Vector3 v1, Vector3 v2) in blockEdges)
            {
                FindLineSegmentTriangleIntersections(
                    v1, 
                    v2,
                    triangle,
                    ref intersections);
            }

            var blockTriangles = new List<Triangle>();

            // Each face's four corners become triangles (0,1,2) and (1,2,3). The shared edge 1–2
            // acts as the diagonal, so the two triangles cover the face only with the corner order
            // GetFaceCorners produces.
            foreach (var face in BlockModel.NamedBlockFaces.Faces)
            {
                var corners = face.GetFaceCorners(block)
                    .Select(x => coords.BlockModelSpaceToWorldSpace(in x))
                    .ToArray();

                blockTriangles.Add(new Triangle(ConvertTupleToVector3(corners[0]), ConvertTupleToVector3(corners[1]), ConvertTupleToVector3(corners[2])));
                blockTriangles.Add(new Triangle(ConvertTupleToVector3(corners[1]), ConvertTupleToVector3(corners[2]), ConvertTupleToVector3(corners[3])));
            }

            foreach (var t in blockTriangles)
            {
                // Edges run i to (i+1)%3, that is 0→1, 1→2 and 2→0, so all three sides of the mesh
                // triangle are tested against each face triangle.
                for (int i = 0; i < TRIANGLE_VERTICES_COUNT; ++i)
                {
                    int j = (i + 1) % TRIANGLE_VERTICES_COUNT;
                    FindLineSegmentTriangleIntersections(
                        triangle.Vertices[i], 
                        triangle.Vertices[j],
                        t,
                        ref intersections);
                }
            }

            // Check if any of the mesh vertices are inside this block
            var pointsInside = triangle.Vertices.Where(v => coords.WorldToIndex((v.x, v.y, v.z)) == block);

            // A vertex counts as inside when WorldToIndex maps it to this same block index. A
            // vertex on a face shared by two blocks therefore belongs to whichever block
            // WorldToIndex picks.
            if (pointsInside != null && pointsInside.Any())
            {
                intersections.AddRange(pointsInside);
            }

            // Points closer than 1e-9 are merged, because a segment that hits the shared diagonal
            // of two face triangles, or a shared corner, is reported once per triangle.
            double tolEps = 1e-09;
            return RemoveCoincidentVertices(intersections, tolEps).Select(s => new Point3D(s.x, s.y, s.z)).ToList();
        }

        /// <summary>
        /// Perform ray-triangle intersection tests with Block triangle faces intersection
        /// </summary>
        public static List<Point3D> GetIntersectedPoints(
            global::BlockModel.MaterialBlock block, 
            (Point3D, Point3D, Point3D) blockRotationVectors, 
            IReadOnlyList<(int, int)> blockEdges, 
            (Point3D, Point3D, Point3D) triangleVertices)
        {
            // Degenerate triangles are rejected before any plane is built from them, because their
            // normal would be zero.
            var triangle = Triangle.MakeTriangle(triangleVertices);

            if (IsTriangleDegenerate(triangle))
            {
                return null;
            }

            List<Vector3> intersections = new List<Vector3>();

            // The corner array built from the rotation axes is indexed both by blockEdges and by
            // GetTriangles, so every index in those must fall inside it.
            var blockFrame = block.GetCorners(
                blockRotationVectors.Item1, 
                blockRotationVectors.Item2,
                blockRotationVectors.Item3);

            Vector3[] blockFrameVertices = blockFrame.Select(v => new Vector3(v.X, v.Y, v.Z)).ToArray();

            foreach ((int b1, int b2) in blockEdges)
            {
                FindLineSegmentTriangleIntersections(
                    blockFrameVertices[b1],
                    blockFrameVertices[b2],
                    triangle,
                    ref intersections);
            }

            // Each index triangle refers to corners in blockFrameVertices, which turns the block's
            // surface triangles into world-space triangles.
            foreach (var indexTriangle in block.GetTriangles(0))
            {
                var blockTriangle = new Triangle(
                    blockFrameVertices[indexTriangle.V1],
                    blockFrameVertices[indexTriangle.V2],
                    blockFrameVertices[indexTriangle.V3]);

                for (int i = 0; i < TRIANGLE_VERTICES_COUNT; ++i)
                {
                    int j = (i + 1) % TRIANGLE_VERTICES_COUNT;
                    FindLineSegmentTriangleIntersections(
                        triangle.Vertices[i], 
                        triangle.Vertices[j],
                        blockTriangle,
                        ref intersections);
                }
            }

            // Check if any of the mesh vertices are inside this block
            var pointsInside = triangle.Vertices.Where(v => IsPointInsideBlock(v, block, blockRotationVectors));

            if (pointsInside != null && pointsInside.Any())
            {
                intersections.AddRange(pointsInside);
            }

            // Duplicates are removed with Distinct rather than with the tolerance merge used by
            // the other overload.
            return intersections.Distinct().Select(s => new Point3D(s.x, s.y, s.z)).ToList();
        }

        /// <summary>
        /// Ref: https://www.geeksforgeeks.org/introduction-to-ray-tracing/
        /// </summary>
        private static void FindLineSegmentTriangleIntersections(in Vector3 lPt1, in Vector3 lPt2, in Triangle triangle, ref List<Vector3> intersections)
        {
            // Compute normal vector, n
            Vector3 n = (triangle.Vertices[1] - triangle.Vertices[0]).cross(triangle.Vertices[2] - triangle.Vertices[0]);
            n.normalized();
            
            // distances from line to triangle vertices
            // Situation where line segment is coplanar to triangle has distances0 = distances1= 0
            double l0 = (lPt1 - triangle.Vertices[0]).dot(n);
            double l1 = (lPt2 - triangle.Vertices[0]).dot(n);

            // If l0,l1 are not opposite signs then it does not intersect the triangle at all : Return.
            if (l0 * l1 > 0)
            {
                // The segment is skipped only when both ends lie strictly on the same side of the
                // plane. A product of zero means an end touches the plane, so that segment is
                // still tested.
                return;
            }

            // After the sign test, equal distances can only both be zero, which means the segment
            // lies in the plane. Returning here also keeps the division below from dividing by
            // zero.
            if (l0 == l1)
            {
                // The line could either be:
                // (1) On the plane and intersect with a triangle segment; or
                // (2) The line does not intersect the plane (thus not the triangle)
                // Either way we will not handle it at this function.
                return;
            }

            // Find intersection point :
            // solve eqn (18) in above link for lPt1 = l0 and lPt2 = l1 : Ray to plane intersection.
            Vector3 intPt = lPt1 + (lPt2 - lPt1) * (-l0 / (l1 - l0));

            // Use barycentric coordinates to test if the intersection P is inside the Triangle or not.
            Vector3 product = n.cross(triangle.Vertices[1] - triangle.Vertices[0]);
            // Example: with l0 = 2 and l1 = -1, the point lies at -2/(-1-2) = 2/3 of the way from
            // lPt1. Each edge test then keeps the point only on the inner side of that edge.
            // Points exactly on an edge give a zero dot product and are kept.
            if (product.dot(intPt - triangle.Vertices[0]) < 0)
            {
                return;
            }
            product = n.cross(triangle.Vertices[2] - triangle.Vertices[1]);
            if (product.dot(intPt - triangle.Vertices[1]) < 0)
            {
                return;
            }
            product = n.cross(triangle.Vertices[0] - triangle.Vertices[2]);
            // Vertex 0 lies on the edge from 2 to 0, so it works as that edge's reference point
            // just as vertex 2 would.
            if (product.dot(intPt - triangle.Vertices[0]) < 0)
            {
                return;
            }

            // P is in the interior of the triangle, it is the intersection point with the plane
            intersections.Add(intPt);
        }

        static void FindCoplanarIntersections(
            Vector3 lineStart, 
            Vector3 lineDirection, 
            Triangle triangle, 
            ref List<Vector3> intersections)
        {
            lineDirection.normalized();

            for (int i = 0; i < TRIANGLE_VERTICES_COUNT; ++i)
            {
                int j = (i + 1) % TRIANGLE_VERTICES_COUNT;

                Vector3 edgeStart = triangle.Vertices[i];
                Vector3 edgeDirection = triangle.Vertices[j] - edgeStart;

                FindLineSegmentsIntersection(
                    lineStart, 
                    lineDirection, 
                    edgeStart, 
                    edgeDirection, 
                    ref intersections);
            }

            if (intersections.Count > 1)
            {
                intersections = intersections.Distinct().ToList();
            }

        }
        /// <summary>
        /// Solves line1Start + t·line1Direction = line2Start + s·line2Direction for t using cross
        /// products. Parallel directions give a zero cross product and add nothing. A t in [0,1]
        /// places the point within one direction-vector length of line1Start.
        /// </summary>
        private static void FindLineSegmentsIntersection(
                Vector3 line1Start, 
                Vector3 line1Direction, 
                Vector3 line2Start, 
                Vector3 line2Direction, 
                ref List<Vector3> intersections)
        {
            Vector3 cross = line1Direction.cross(line2Direction);
            double cross_dot = cross.dot(cross);
            if (cross_dot == 0.0)
            {
                return;
            }

            Vector3 normLenLs1Tols2 = (line2Start - line1Start).cross(line2Direction);
            double t = normLenLs1Tols2.dot(cross) / cross_dot;

            if (t >= 0.0 && t <= 1.0) 
            {
                Vector3 intersectionPoint = line1Start + t * line1Direction;
                intersections.Add(intersectionPoint);
            }

        }

        /// <summary>
        /// Treats Location as the block centre. It projects the offset from the centre onto the
        /// three rotation axes and compares each projection with half the block size, counting
        /// boundary points as inside. With size 10 along X, localX = 5 is inside and 5.01 is not.
        /// The axes must be unit length for these projections to be distances.
        /// </summary>
        public static bool IsPointInsideBlock(Vector3 pt, global::BlockModel.MaterialBlock block, (Point3D, Point3D, Point3D) blockRotations)
        {
            var relativePt = pt - ConvertTupleToVector3(block.Location);

            var size = (block.Size.Item1 * 0.5, block.Size.Item2 * 0.5, block.Size.Item3 * 0.5);

            double localX = relativePt.dot(ConvertPoint3DToVector3(blockRotations.Item1));
            double localY = relativePt.dot(ConvertPoint3DToVector3(blockRotations.Item2));
            double localZ = relativePt.dot(ConvertPoint3DToVector3(blockRotations.Item3));

            return (Math.Abs(localX) <= size.Item1) && (Math.Abs(localY) <= size.Item2) && (Math.Abs(localZ) <= size.Item3);
        }

        static Vector3 ConvertTupleToVector3((double, double, double) values)
        {
            return new Vector3(values.Item1, values.Item2, values.Item3);
        }

        static Vector3 ConvertPoint3DToVector3(Point3D pt)
        {
            return new Vector3(pt.X, pt.Y, pt.Z);
        }

        /// <summary>
        /// Uses exact zero tests: a triangle is degenerate only when two vertices coincide or all
        /// three are exactly collinear, so nearly flat triangles pass.
        /// </summary>
        private static bool IsTriangleDegenerate(in Triangle triangle)
        {
            var d0 = (triangle.Vertices[0] - triangle.Vertices[1]).length();
            var d1 = (triangle.Vertices[1] - triangle.Vertices[2]).length();
            var d2 = (triangle.Vertices[2] - triangle.Vertices[0]).length();
            
            if (d0 == 0.0 || d1 == 0.0 || d2 == 0.0)
            {
                return true;
            }

            Vector3 n = (triangle.Vertices[1] - triangle.Vertices[0]).cross(triangle.Vertices[2] - triangle.Vertices[0]);
            return n.length() == 0.0;
        }

        /// <summary>
        /// Vertices is an array, so copies of this struct share the same vertex storage.
        /// </summary>
        private struct Triangle
        {            
            public Vector3[] Vertices;

            public Triangle(Vector3 p1, Vector3 p2, Vector3 p3)
            {
                Vertices = new Vector3[TRIANGLE_VERTICES_COUNT];
                Vertices[0] = p1;
                Vertices[1] = p2;
                Vertices[2] = p3;
            }

            public static Triangle MakeTriangle((Point3D, Point3D, Point3D) vertices)
            {
                return new Triangle(
                       BlockTriangleIntersection.ConvertPoint3DToVector3(vertices.Item1),
                       BlockTriangleIntersection.ConvertPoint3DToVector3(vertices.Item2),
                       BlockTriangleIntersection.ConvertPoint3DToVector3(vertices.Item3));
            }
        }
    }

}
