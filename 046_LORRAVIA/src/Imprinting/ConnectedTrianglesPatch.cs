/*
 * Finds groups of triangles that touch through shared vertices and wraps each group in a patch
 * with an axis-aligned bounding box. BuildPatches repeatedly picks an unvisited triangle, grows
 * its group breadth-first with FindPatchBFS over the vertex-to-triangle map, and removes the group
 * from the unvisited set until nothing is left. Each ConnectedTrianglesPatch computes its box once
 * in its constructor, from the vertices of the intersected mesh, so its triangle indices must be
 * valid for that mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace LORRAVIA.Imprinting
{
    /// <summary>
    /// A set of connected triangle indices with an ID and a bounding box. The box is computed only
    /// at construction and does not track later changes to the mesh.
    /// </summary>
    public class ConnectedTrianglesPatch
    {
        public int ID { get; }
        public IEnumerable<int> TrianglesInPatch { get; }

        public ConnectedTrianglesPatch(int id,
            IEnumerable<int> trianglesInPatch,
            IntersectedMesh intersected)
        {
            ID = id;
            TrianglesInPatch = trianglesInPatch;
            CalculateBoundingBox(intersected.Mesh);
        }

        private Point3D _bboxMin;
        public Point3D BBoxMin => _bboxMin;

        private Point3D _bboxMax;
        public Point3D BBoxMax => _bboxMax;

        private void CalculateBoundingBox(devDept.Eyeshot.Entities.Mesh intersected)
        {
            // Starting from opposite extreme values lets the first vertex set both corners. With
            // no triangles, min stays above max.
            _bboxMin = Point3D.MaxValue;
            _bboxMax = Point3D.MinValue;
            foreach (var triangleIdx in TrianglesInPatch)
            {
                // Each index triangle holds three vertex indices, which are looked up in
                // intersected.Vertices.
                var indexTriangle = intersected.Triangles[triangleIdx].ToArray();
                foreach (var idx in indexTriangle)
                {
                    UpdateBoundingBox(intersected.Vertices[idx],
                        ref _bboxMin,
                        ref _bboxMax);
                }
            }
        }

        /// <summary>
        /// Widens the box on each axis to include pt, and ref lets it write straight into the
        /// caller's fields. Example: box (0,0,0)-(1,1,1) and pt (2,-1,0.5) give (0,-1,0)-(2,1,1).
        /// </summary>
        private static void UpdateBoundingBox(Point3D pt,
            ref Point3D bboxMin,ref Point3D bboxMax)
        {
            bboxMin.X = Math.Min(bboxMin.X, pt.X);
            bboxMin.Y = Math.Min(bboxMin.Y, pt.Y);
            bboxMin.Z = Math.Min(bboxMin.Z, pt.Z);
                
            bboxMax.X = Math.Max(bboxMax.X, pt.X);
            bboxMax.Y = Math.Max(bboxMax.Y, pt.Y);
            bboxMax.Z = Math.Max(bboxMax.Z, pt.Z);
        }
    }

    public class ConnectedTrianglesPatchCreator
    {
        /// <summary>
        /// Counts up across every BuildPatches call on this instance, so IDs stay distinct between
        /// calls.
        /// </summary>
        private int ID;
        public IntersectedMesh ImprintIntersectedMesh { get; }
        public ConnectivityMap ConnectivityMap { get; }

        public ConnectedTrianglesPatchCreator(IntersectedMesh imprintIntersectedMesh,
            ConnectivityMap connectivityMap)
        {
            ImprintIntersectedMesh = imprintIntersectedMesh;
            ConnectivityMap = connectivityMap;
            ID = 0;
        }

        /// <summary>
        /// Splits allTriangles into connected components. Example: if triangles 1 and 2 share a
        /// vertex and 5 touches neither, a fresh creator returns two patches, {1,2} and {5},
        /// numbered 0 and 1 in the order they are reached. Empty input returns an empty list.
        /// </summary>
        public List<ConnectedTrianglesPatch> BuildPatches(HashSet<int> allTriangles)
        {
            var patches = new List<ConnectedTrianglesPatch>();
            var unvisited = new HashSet<int>(allTriangles);
            while (unvisited.Any())
            {
                var queryTriangle = unvisited.First();
                var patch = new ConnectedTrianglesPatch(ID++, 
                    FindPatchBFS(queryTriangle,allTriangles), 
                    ImprintIntersectedMesh);
                
                patches.Add(patch);
                // The search only follows triangles inside allTriangles, and earlier patches are
                // whole components, so every member here is still unvisited and the set shrinks by
                // at least the start triangle on each pass.
                unvisited.RemoveRange(patch.TrianglesInPatch);
            }
            return patches;
        }

        private HashSet<int> FindPatchBFS(int queryTriangleIdx,
            HashSet<int> allTriangles)
        {
            var patch = new HashSet<int>();
            // Holds triangles that are waiting in the queue. Together with patch, it keeps a
            // triangle from being enqueued twice.
            var uniqueIndicesInQueue = new HashSet<int>();
            var queue = new Queue<int>();
            queue.Enqueue(queryTriangleIdx);
            uniqueIndicesInQueue.Add(queryTriangleIdx);
            while (queue.Any())
            {
                var query = queue.Dequeue();
                // The query leaves the waiting set here but joins patch only after its neighbours
                // are checked, which is why the filter also tests t != query.
                if (uniqueIndicesInQueue.Contains(query))
                {
                    uniqueIndicesInQueue.Remove(query);
                }

                var connectedTriangles = GetAllConnectedTriangles(query);

                foreach (var triangleIdx in connectedTriangles.Where(t => allTriangles.Contains(t)
                                                                          && t != query
                                                                          && !uniqueIndicesInQueue.Contains(t)
                                                                          && !patch.Contains(t)))
                {
                    queue.Enqueue(triangleIdx);
                    uniqueIndicesInQueue.Add(triangleIdx);
                }
                
                patch.Add(query);
            }

            return patch;
        }

        private HashSet<int> GetAllConnectedTriangles(int queryTriangleIdx)
        {
            var connectedTriangles = new HashSet<int>();
            // Triangles listed under any of the three corners count as connected, so sharing a
            // single vertex is enough and a whole edge is not required.
            var triangle = ImprintIntersectedMesh.Mesh.Triangles[queryTriangleIdx];
            connectedTriangles.AddRange(ConnectivityMap
                .VertexTriangleConnectivityMap[triangle.V1]);
            connectedTriangles.AddRange(ConnectivityMap
                .VertexTriangleConnectivityMap[triangle.V2]);
            connectedTriangles.AddRange(ConnectivityMap
                .VertexTriangleConnectivityMap[triangle.V3]);
            return connectedTriangles;
        }
    }
}
