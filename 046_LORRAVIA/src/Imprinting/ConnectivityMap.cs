/*
 * Indexes a mesh by vertex, mapping each vertex index to the indices of the triangles that use it,
 * and walks that index from a query point along a direction. The query point is first matched to a
 * mesh vertex within 1e-5 on each axis. The walk then repeatedly follows an edge from the current
 * vertex whose direction matches the given direction, and it records each vertex reached until no
 * such edge exists. The mesh and the vertex-to-triangle index are set once in the constructor and
 * shared by every query.
 */
using System;
using System.Collections.Generic;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using EntityOperators;
using EntityOperators.Map;
using System.Linq;

namespace LORRAVIA.Imprinting
{
    public class ConnectivityMap
    {
        public KeyedHashset<int, int> VertexTriangleConnectivityMap { get;  } = new KeyedHashset<int, int>();

        private Mesh _mesh;

        /// <summary>
        /// This tolerance is used both for per-axis point equality and for how close the
        /// edge/direction dot product must be to 1.
        /// </summary>
        private const double EPSILON = 1e-5;

        public ConnectivityMap(Mesh mesh)
        {
            _mesh = mesh;

            VertexTriangleConnectivityMap = new KeyedHashset<int, int>();
            // Every triangle is registered under each of its three corner vertices, so a vertex's
            // set holds every triangle that touches it.
            for (int i = 0; i < mesh.Triangles.Length; i++)
            {
                IndexTriangle triangle = mesh.Triangles[i];
                VertexTriangleConnectivityMap.Add(triangle.V1, i);
                VertexTriangleConnectivityMap.Add(triangle.V2, i);
                VertexTriangleConnectivityMap.Add(triangle.V3, i);
            }
        }

        /// <summary>
        /// Given query point, imprinting direction, return all the point intersections along the imprinting direction
        /// </summary>
        /// <returns> True if the query point is found on the mesh, false otherwise</returns>
        public bool TryQueryIntersectionsAlongQueryPath(Point3D queryPt, Vector3D queryDir, out List<int> intersections)
        {
            intersections = null;

            if (!this.TryGetQueryPointIndex(queryPt, _mesh, out int  queryPtIdx)) return false;
            intersections = new List<int>();
            this.QueryIntersectionsFromQueryPointIdx(queryPtIdx, _mesh, queryDir, intersections);

            return true;
        }

        private void QueryIntersectionsFromQueryPointIdx(int queryPtIdx, Mesh mesh, Vector3D queryDir, List<int> intersections)
        {
            // The walk stops when the current vertex has no triangles or when none of its
            // triangles offers an aligned edge. Each accepted edge points along the direction, so
            // every step moves further along it.
            while (true)
            {
                if (!this.VertexTriangleConnectivityMap.TryGetValue(queryPtIdx, out HashSet<int> triangles)) return;
                (int, int) nextE = (-1, -1);
                foreach (int tIdx in triangles)
                {
                    IndexTriangle t = mesh.Triangles[tIdx];
                    if (this.TryGetEdgeAlignedWithQueryDirection(queryPtIdx, mesh, t, queryDir, out nextE))
                    {
                        // Only the first aligned edge found in the set's iteration order is
                        // followed, and its far vertex becomes the next step.
                        intersections.Add(nextE.Item2);
                        break;
                    }
                }
                if (nextE.Item1 == -1 || nextE.Item2 == -1) return;
                queryPtIdx = nextE.Item2;
            }
        }

        private bool TryGetEdgeAlignedWithQueryDirection(int queryPtIdx, Mesh mesh, IndexTriangle triangle, Vector3D imprintingDir,
            out (int, int) edge)
        {
            edge = (-1, -1);
            // Pairs the query vertex with each of the triangle's other two vertices and keeps only
            // the pairs whose direction matches.
            var t = triangle.ToArray().Where(v => v != queryPtIdx).Select(v => (queryPtIdx, v)).Where(a => EdgeAlignedWithQueryDirection(a, mesh, imprintingDir));

            if (t == null || !t.Any()) return false;

            edge = t.First();
            return true;

        }

        private bool EdgeAlignedWithQueryDirection((int, int) edge, Mesh mesh, Vector3D imprintingDir)
        {
            // The edge vector runs from the query vertex to the other vertex, so direction
            // matters.
            Vector3D edgeDirection = new Vector3D(mesh.Vertices[edge.Item1], mesh.Vertices[edge.Item2]);
            edgeDirection.Normalize();

            var dot = Vector3D.Dot(edgeDirection, imprintingDir);
            // This check assumes a unit-length direction. For example, the edge (0,0,0)->(0,0,2)
            // normalises to (0,0,1), and with direction (0,0,1) the dot product is 1, so it is
            // accepted. The reversed edge gives -1 and is rejected.
            return Math.Abs(1 - dot) < EPSILON;
        }

        public bool TryGetQueryPointIndex(Point3D queryPt, Mesh mesh, out int result)
        {
            // This is a linear scan that returns the first vertex within tolerance, or -1 when
            // none matches.
            result = Array.FindIndex(mesh.Vertices, v => PointIdentical(queryPt, v));
            return result != -1;
        }

        public bool QueryPointExist(Point3D queryPt)
        {
            return this.TryGetQueryPointIndex(queryPt, _mesh, out _);
        }

        public static bool PointIdentical(Point3D ptA, Point3D ptB)
        {
            // Points are compared axis by axis, not by Euclidean distance, so an offset of 0.9e-5
            // on all three axes still counts as identical.
            return Math.Abs(ptA.X - ptB.X) < EPSILON &&
                Math.Abs(ptA.Y - ptB.Y) < EPSILON &&
                Math.Abs(ptA.Z - ptB.Z) < EPSILON;
        }
    }
}
