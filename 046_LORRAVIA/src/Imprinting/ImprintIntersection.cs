/*
 * Merges a target mesh and the etcher meshes into one triangle list, intersects them, and builds
 * two views of the result. The exclusive view drops triangles that came from etchers; the
 * inclusive view keeps all triangles. The constructor then maps each inclusive vertex index to the
 * exclusive vertex at the same coordinates. The surface filters use this mapping to translate
 * walks made on the inclusive mesh into indices on the exclusive mesh.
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
    public class ImprintIntersection
    {
        public IntersectedMesh EtchersExclusive { get; }
        public IntersectedMesh EtchersInclusive { get; }
        /// <summary>
        /// There is one entry per inclusive vertex. The value is -1 when no exclusive vertex
        /// matches within ConnectivityMap's tolerance.
        /// </summary>
        public Dictionary<int, int> InclusiveToExclusiveMapping { get; }

        public ImprintIntersection(IntersectedMesh etchersExclusive, IntersectedMesh etchersInclusive)
        {
            this.EtchersExclusive = etchersExclusive;
            this.EtchersInclusive = etchersInclusive;

            this.InclusiveToExclusiveMapping = new Dictionary<int, int>();

            for (int i = 0; i < EtchersInclusive.Mesh.Vertices.Length; i++)
            {
                // Each lookup scans every exclusive vertex and takes the first coincident one.
                this.InclusiveToExclusiveMapping.Add(i, Array.FindIndex(EtchersExclusive.Mesh.Vertices, v => ConnectivityMap.PointIdentical(EtchersInclusive.Mesh.Vertices[i], v)));
            }
        }

        /// <summary>
        /// Null or empty meshes throw ArgumentException. A failed intersection, or a view that
        /// cannot be built, returns false instead.
        /// </summary>
        public static bool TryBuildImprintIntersection(Mesh target, IEnumerable<Mesh> etchers, out ImprintIntersection intersection, double tol = 1e-6)
        {
            intersection = null;

            List<IndexTriangle> mergedTriangles = new List<IndexTriangle>();
            List<Point3D> mergedVertices = new List<Point3D>();

            //merge target and etcher triangles
            foreach (Mesh mesh in target.GetEnumerable().Concat(etchers))
            {
                if (mesh == null) throw new ArgumentException("None of the meshes for imprinting can be null");
                if (!mesh.Triangles.Any() || !mesh.Vertices.Any()) throw new ArgumentException("Mesh has undefined triangles or vertices");
                // The target comes first, so its triangles keep indices 0..n-1. For example, if
                // the target has 4 vertices, an etcher triangle (0,1,2) becomes (4,5,6).
                int offset = mergedVertices.Count;
                mergedTriangles.AddRange(mesh.Triangles.Select(t => new IndexTriangle(t.V1 + offset, t.V2 + offset, t.V3 + offset)));
                mergedVertices.AddRange(mesh.Vertices);
            }

            //intersect matching colors
            KeyedHashset<int, int> colorToIndexMap = new KeyedHashset<int, int>();
            // Each merged triangle is keyed by its own index. CreateIntersectedMesh then treats
            // the output map's keys as original merged-triangle indices.
            for (int i = 0; i < mergedTriangles.Count; i++)
            {
                colorToIndexMap.Add(i, i);
            }

            IntersectSettings settings = new IntersectSettings(IntersectSettings.Mode.Once)
            {
                ToleranceOption = IntersectSettings.ToleranceOptions.Custom,
                Tol = tol
            };

            KeyedHashset<int, int> trianglesAfterMergeToBeIntersected = null;
            IList<int> triTriInt = null;
            int runValue1 = 0, runValue2 = 0;
            if (!Intersect.Run(mergedTriangles, out mergedTriangles, mergedVertices, out mergedVertices, colorToIndexMap, out trianglesAfterMergeToBeIntersected, settings,
                out triTriInt, out runValue1, out runValue2, null, false))
                return false;

            // The true flag drops groups whose key is not a target triangle index; the second call
            // below keeps them.
            IntersectedMesh etchersOnly = IntersectedMesh.CreateIntersectedMesh(mergedTriangles, mergedVertices, trianglesAfterMergeToBeIntersected, target.Triangles, true);
            IntersectedMesh etchersIncluded = IntersectedMesh.CreateIntersectedMesh(mergedTriangles, mergedVertices, trianglesAfterMergeToBeIntersected, target.Triangles, false);
            if (etchersOnly == null || etchersIncluded == null) return false;

            intersection = new ImprintIntersection(etchersOnly, etchersIncluded);

            return true;
        }
    }
}
