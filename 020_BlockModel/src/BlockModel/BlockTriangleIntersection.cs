using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using LORRAVIA;

namespace BlockModel
{
    /// <summary>
    /// Static helpers that find where a triangle meets a block, either as a grid index in a
    /// coordinate system or as a rotated material block.
    /// </summary>
    public static class BlockTriangleIntersection
    {
        private const int TRIANGLE_VERTICES_COUNT = 3;

        /// <summary>
        /// This method will remove any of the vertices that are within the given eps tolerance.
        /// Assume the first item of the list will be retained and any vertices after that first
        /// one that are coincident will be removed.
        /// </summary>
        /// <param name="inVertices">List of vertices that need to be checked for coincidence.</param>
        /// <param name="epsTol">Given tolerance to be check for coincidence.</param>
        /// <returns>List of vertices without any coincident pairs.</returns>
        private static List<Vector3> RemoveCoincidentVertices(List<Vector3> inVertices, double epsTol)
        {
            // Squared distances are compared so no square root is needed; a tolerance of 1e-9
            // gives 1e-18.
            double tolSq = epsTol * epsTol;
            var outVertices = new List<Vector3>();

            foreach (var currVtx in inVertices)
            {
                bool currVtxIsCoincident = false;
                // Each vertex is checked only against vertices already kept, so the earliest of a
                // coincident group wins and the order of first occurrence is preserved. This is
                // quadratic in the number of points.
                foreach (var otherVtx in outVertices)
                {
                    if ((currVtx - otherVtx).length_squared() <= tolSq)
                    {
                        currVtxIsCoincident = true;
                        break;
                    }
                }

                if (!currVtxIsCoincident)
                {
                    outVertices.Add(currVtx);
                }
            }

            return outVertices;
        }

        /// <summary>
        /// Method that gets all possible intersection points between a block index and given triangle vertices.
        /// </summary>
        public static List<Point3D> GetIntersectedPoints(BlockModelCoordinateSystemWithOffset coords,
            (int x, int y, int z) block, (Point3D v0, Point3D v1, Point3D v2) triangleVertices)
        {
            // Compute block corners
            var blockCorners = NamedBlockPositions.Edges.Select(x => 
                (
                    coords.IndexToWorldPosition(block, x.Item1),
                    coords.IndexToWorldPosition(block, x.Item2)
                )).Select(x => new
            {
                _p1 = new Vector3(x.Item1.X, x.Item1.Y, x.Item1.Z),
                _p2 = new Vector3(x.Item2.X, x.Item2.Y, x.Item2.Z),
            }).ToArray();

            // A degenerate triangle has no usable normal, so null is returned instead of an empty
            // list; callers must handle both results.
            var triangle = Triangle.MakeTriangle(triangleVertices);
            if (IsTriangleDegenerate(triangle))
            {
                return null;
            }

            var intersections = new List<Vector3>();
            // First pass: each of the twelve block edges is tested against the triangle.
            foreach (var edge in blockCorners)
            {
                FindLineSegmentTriangleIntersections(edge._p1, edge._p2, triangle, ref intersections);
            }

            // Find intersection points of block and triangle in order to add found intersection points to `intersections`
            var bmFaces = new List<Triangle>();
            foreach (var face in NamedBlockFaces.Faces)
            {
                // Each block face has four corners and is split into two triangles, (0,1,2) and
                // (1,2,3), so every face can be tested with the segment-triangle routine.
                var transformed = face.GetFaceCorners(block).Select(x => coords.BlockModelSpaceToWorldSpace(ref x)).ToArray();
                bmFaces.Add(new Triangle(ConvertTupleToVector3(transformed[0]), ConvertTupleToVector3(transformed[1]),
                    ConvertTupleToVector3(transformed[2])));
                bmFaces.Add(new Triangle(ConvertTupleToVector3(transformed[1]), ConvertTupleToVector3(transformed[2]),
                    ConvertTupleToVector3(transformed[3])));
            }

            // Second pass: each triangle edge is tested against every face triangle, which catches
            // crossings that the block edges miss.
            foreach (var bmFace in bmFaces)
            {
                for (int i = 0; i < TRIANGLE_VERTICES_COUNT; i++)
                {
                    int next = (i + 1) % TRIANGLE_VERTICES_COUNT;
                    FindLineSegmentTriangleIntersections(triangle.Vertices[i], triangle.Vertices[next], bmFace, ref intersections);
                }
            }

            // Collect points of triangle inside to block
            var verticesInsideBlock = triangle.Vertices.Where(v =>
            {
                // A vertex counts as inside only if it maps to exactly this block's index, so a
                // vertex lying on a shared face belongs to whichever index WorldToIndex returns.
                var res = coords.WorldToIndex((v.x, v.y, v.z));
                return res.i == block.x && res.j == block.y && res.k == block.z;
            });
            if (verticesInsideBlock != null && verticesInsideBlock.Any())
            {
                intersections.AddRange(verticesInsideBlock);
            }

            // Remove duplicated intersection points and return remaining intersection points
            double eps = 1e-09;
            // Both edge passes can produce the same point, for example at a corner or on the
            // diagonal shared by two face triangles, so near-equal points are merged within 1e-9.
            return RemoveCoincidentVertices(intersections, eps).Select(s => new Point3D(s.x, s.y, s.z)).ToList();
        }

        /// <summary>
        /// Method that gets all possible intersection points between a block index and given triangle vertices.
        /// </summary>
        public static List<Point3D> GetIntersectedPoints(MaterialBlock block,
            (Point3D xRot, Point3D yRot, Point3D zRot) blockRotationVectors, IReadOnlyList<(int V1, int V2)> blockEdges,
            (Point3D v0, Point3D v1, Point3D v2) triangleVertices)
        {
            var triangle = Triangle.MakeTriangle(triangleVertices);
            if (IsTriangleDegenerate(triangle))
            {
                return null;
            }

            var intersections = new List<Vector3>();

            block.GetCorners(blockRotationVectors.xRot, blockRotationVectors.yRot,
                blockRotationVectors.zRot);

            // Corners are indexed by blockEdges and by the Normal block triangles, so both index
            // sets must refer to this corner order.
            var blockVertices = block.GetCorners(blockRotationVectors.xRot, blockRotationVectors.yRot, blockRotationVectors.zRot)
                .Select(v => new Vector3(v.X, v.Y, v.Z)).ToArray();

            foreach (var (V1, V2) in blockEdges)
            {
                FindLineSegmentTriangleIntersections(blockVertices[V1], blockVertices[V2], triangle, ref intersections);
            }

            // Find intersection points of block and triangle in order to add found intersection points to `intersections`
            var bmFaces = new List<Triangle>();
            foreach (var blockTriangle in BaseBlock.GetTriangles())
            {
                bmFaces.Add(new Triangle(blockVertices[blockTriangle.V1], blockVertices[blockTriangle.V2],
                    blockVertices[blockTriangle.V3]));
            }

            foreach (var bmFace in bmFaces)
            {
                for (var i = 0; i < TRIANGLE_VERTICES_COUNT; i++)
                {
                    var next = (i + 1) % TRIANGLE_VERTICES_COUNT;
                    FindLineSegmentTriangleIntersections(triangle.Vertices[i], triangle.Vertices[next], bmFace, ref intersections);
                }
            }

            // Collect points of triangle inside to block
            var verticesInsideBlock = triangle.Vertices.Where(v => IsPointInsideBlock(v, block, blockRotationVectors));

            if (verticesInsideBlock != null && verticesInsideBlock.Any())
            {
                intersections.AddRange(verticesInsideBlock);
            }

            // Remove duplicated intersection points and return remaining intersection points
            return intersections.Distinct().Select(s => new Point3D(s.x, s.y, s.z)).ToList();
        }

        /// <summary>
        /// Intersects a segment with a triangle and appends the hit. Segments lying in the
        /// triangle's plane add nothing.
        /// </summary>
        private static void FindLineSegmentTriangleIntersections(in Vector3 lPt1, in Vector3 lPt2, in Triangle triangle,
            ref List<Vector3> intersections)
        {
            // Get normal of current triangle
            var nVec = (triangle.Vertices[1] - triangle.Vertices[0]).cross(triangle.Vertices[2] - triangle.Vertices[0]);
            nVec.normalized();

            // See if line segment is intersecting with the (infinite) plane containing the triangle
            var o1 = (lPt1 - triangle.Vertices[0]).dot(nVec);
            var o2 = (lPt2 - triangle.Vertices[0]).dot(nVec);
            // A positive product means both ends lie strictly on the same side of the plane. A
            // zero product means one end touches the plane and is still tested.
            if (o1 * o2 > 0.0)
                return; // Line segment is not intersecting
            // Equal signed distances can only both be zero here, so the segment lies in the plane
            // and the division below would divide by zero.
            if (o1 == o2)
                return; // Line segment is exactly in the plane of the triangle

            // Compute the intersection point
            var intersectionPt = lPt1 + (lPt2 - lPt1) * (-o1 / (o2 - o1));

            // See if the intersection is inside the triangle, or outside it
            var cross = nVec.cross(triangle.Vertices[1] - triangle.Vertices[0]);
            // Each edge test uses normal × edge, which points toward the interior for
            // counter-clockwise winding about the normal. Points exactly on an edge are kept.
            if (cross.dot(intersectionPt - triangle.Vertices[0]) < 0.0)
                return; // Closest point is outside of triangle

            cross = nVec.cross(triangle.Vertices[2] - triangle.Vertices[1]);
            if (cross.dot(intersectionPt - triangle.Vertices[1]) < 0.0)
                return; // Closest point is outside of triangle

            cross = nVec.cross(triangle.Vertices[0] - triangle.Vertices[2]);
            if (cross.dot(intersectionPt - triangle.Vertices[0]) < 0.0)
                return; // Closest point is outside of triangle

            intersections.Add(intersectionPt);
        }

        /// <summary>
        /// Intersects a line with each edge of a triangle in the same plane and appends every hit.
        /// </summary>
        private static void FindCoplanarIntersections(Vector3 lineStart, Vector3 lineDirection, Triangle triangle, ref List<Vector3> intersections)
        {
            lineDirection.normalized();

            for (int i = 0; i < 3; i++)
            {
                int next = (i + 1) % 3;
                Vector3 triangleEdgeStart = triangle.Vertices[i];
                Vector3 triangleEdgeEnd = triangle.Vertices[next];
                // Find intersection point with the edge
                FindLineSegmentsIntersection(lineStart, lineDirection, triangleEdgeStart, triangleEdgeEnd - triangleEdgeStart, ref intersections);
            }

            // A line through a triangle vertex hits two edges at that point, so exact duplicates
            // are removed.
            if (intersections.Count > 1)
            {
                intersections = intersections.Distinct().ToList();
            }
        }

        /// <summary>
        /// Only line 1 is limited to its range: t runs from 0 to 1 along line1Direction, while line
        /// 2 is treated as infinite.
        /// </summary>
        private static void FindLineSegmentsIntersection(Vector3 line1Start, Vector3 line1Direction, Vector3 line2Start, Vector3 line2Direction, ref List<Vector3> intersections)
        {
            var cross = line1Direction.cross(line2Direction);
            var dotCross = cross.dot(cross);

            // If cross product is zero, lines are parallel or coincident, no unique intersection
            if (dotCross == 0.0)
            {
                return;
            }

            // Solve the line equations for t and s using cross product
            var a = (line2Start - line1Start).cross(line2Direction);
            // This uses the standard 3D line-line formula t = ((p2 - p1) × d2) · (d1 × d2) / |d1 ×
            // d2|²; it assumes the lines are coplanar.
            var t = a.dot(cross) / dotCross;

            // Check if the intersection point lies within the segment range
            if (t >= 0 && t <= 1)
            {
                // Calculate the intersection point
                var intersectionPoint = line1Start + t * line1Direction;

                intersections.Add(intersectionPoint);
            }
        }

        /// <summary>
        /// Oriented-box containment test. It assumes the rotation vectors are unit length and that
        /// Location is the block centre. Points on a face count as inside.
        /// </summary>
        public static bool IsPointInsideBlock(Vector3 pt, 
            MaterialBlock block,
            (Point3D xRot, Point3D yRot, Point3D zRot) blockRotations)
        {
            // Compute the position of the point relative to the box's center
            Vector3 localPt = pt - ConvertTupleToVector3(block.Location);

            // Size holds full extents, so a block 10 units wide accepts projections from -5 to 5.
            var halfSize = (block.Size.Item1 * 0.5, block.Size.Item2 * 0.5, block.Size.Item3 * 0.5);

            // Project the local point onto each box's axis (using dot product)
            var projX = localPt.dot(ConvertPoint3DToVector3(blockRotations.xRot));
            var projY = localPt.dot(ConvertPoint3DToVector3(blockRotations.yRot));
            var projZ = localPt.dot(ConvertPoint3DToVector3(blockRotations.zRot));

            // Check if the point's projection on each axis falls within the range [-halfSize[i], halfSize[i]]
            // If any axis fails this check, then the point lies outside the box

            // Check bounds for each axis (separating axis test)
            return Math.Abs(projX) <= halfSize.Item1
                   && Math.Abs(projY) <= halfSize.Item2
                   && Math.Abs(projZ) <= halfSize.Item3;
        }

        private static Vector3 ConvertTupleToVector3((double x, double y, double z) values)
        {
            return new Vector3(values.x, values.y, values.z);
        }

        private static Vector3 ConvertPoint3DToVector3(Point3D pt)
        {
            return new Vector3(pt.X, pt.Y, pt.Z);
        }

        private static bool IsTriangleDegenerate(in Triangle triangle)
        {
            // Make sure none of the edges are zero
            bool zeroEdge1 = (triangle.Vertices[0] - triangle.Vertices[1]).length() == 0;
            bool zeroEdge2 = (triangle.Vertices[1] - triangle.Vertices[2]).length() == 0;
            bool zeroEdge3 = (triangle.Vertices[2] - triangle.Vertices[0]).length() == 0;
            if (zeroEdge1 || zeroEdge2 || zeroEdge3)
                return true;

            Vector3 cross =
                (triangle.Vertices[1] - triangle.Vertices[0]).cross(triangle.Vertices[2] - triangle.Vertices[0]);
            return cross.length() == 0;
        }

        /// <summary>
        /// Mutable struct holding a reference array. Copies share the same Vertices array.
        /// </summary>
        private struct Triangle
        {
            /// <summary>
            /// The three vertices of the triangle.
            /// </summary>
            public Vector3[] Vertices;

            public Triangle(Vector3 p1, Vector3 p2, Vector3 p3)
            {
                Vertices = new Vector3[3];
                Vertices[0] = p1;
                Vertices[1] = p2;
                Vertices[2] = p3;
            }

            public static Triangle MakeTriangle((Point3D v0, Point3D v1, Point3D v2) vertices)
            {
                return new Triangle(ConvertPoint3DToVector3(vertices.v0), ConvertPoint3DToVector3(vertices.v1),
                    ConvertPoint3DToVector3(vertices.v2));
            }
        }
    }
}
