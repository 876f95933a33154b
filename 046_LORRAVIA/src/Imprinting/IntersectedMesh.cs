/*
 * Builds a mesh from intersected triangles grouped by original merged-triangle index. In exclusive
 * mode, groups whose key is not a valid target triangle index are left out. For every kept
 * sub-triangle the original key is recorded, vertices no triangle uses are removed, and a
 * ConnectivityMap is built over the resulting mesh.
 */
using System.Collections.Generic;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using EntityOperators;
using CM2Util;
using EntityOperators.Map;
using System.Linq;
using System;

namespace LORRAVIA.Imprinting
{
    public class IntersectedMesh
    {
        /// <summary>
        /// Entries are appended in the same order that sub-triangles are collected, one entry per
        /// sub-triangle.
        /// </summary>
        public List<int> NewToOldTriangleMap { get; }
        public Mesh Mesh { get; }
        public ConnectivityMap Connectivity { get; }

        private IntersectedMesh(Mesh mesh, List<int> newToOldTriangleMap, EntityOperators.Map.KeyedHashset<int, int> colorToIndexMap,
            EntityOperators.Map.KeyedHashset<int, int> convertedColorToIndexMap)
        {
            Mesh = mesh;
            NewToOldTriangleMap = newToOldTriangleMap;
            Connectivity = new ConnectivityMap(mesh);
        }

        public static IntersectedMesh CreateIntersectedMesh(List<IndexTriangle> triangles, List<Point3D> vertices, EntityOperators.Map.KeyedHashset<int, int> colorToIndexMap,
            ICollection<IndexTriangle> targetTriangles, bool etcherExclusive)
        {
            List<IndexTriangle> subTriangles = new List<IndexTriangle>();
            List<int> newToOldTriangleMap = new List<int>();
            KeyedHashset<int, int> convertedColorToIndexMap = new KeyedHashset<int, int>();
            foreach (KeyValuePair<int, HashSet<int>> pair in colorToIndexMap)
            {
                // Because the target triangles were merged first, a valid target index marks a
                // target triangle. For example, with 10 target triangles, key 12 comes from an
                // etcher and is excluded.
                if (etcherExclusive && !targetTriangles.ValidIndex(pair.Key))
                {
                    // An excluded key still gets an entry, but its set is empty.
                    convertedColorToIndexMap.Add(pair.Key, new HashSet<int>());
                }
                else
                {
                    subTriangles.AddRange(IndexExtension.SubSet(triangles, pair.Value));
                    // A key split into 4 sub-triangles adds that key 4 times.
                    newToOldTriangleMap.AddRange(Enumerable.Repeat(pair.Key, pair.Value.Count));
                    convertedColorToIndexMap.Add(pair.Key, pair.Value);
                }
            }
            Filter.FilterOutUnusedVertices(subTriangles, vertices, out var filteredTriangles, out var filteredVertices, out _);
            return new IntersectedMesh(new Mesh(filteredVertices, filteredTriangles), newToOldTriangleMap, colorToIndexMap, convertedColorToIndexMap);
        }
    }
}
