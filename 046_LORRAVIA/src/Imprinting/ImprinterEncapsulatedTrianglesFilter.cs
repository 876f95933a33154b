using System;
using System.Linq;
using System.Collections.Generic;
using IGLUtil;
using devDept.Geometry;
using static IGLUtil.WindingNumberBase;
using devDept.Eyeshot.Entities;
using EntityOperators;

namespace LORRAVIA.Imprinting
{
    /// <summary>
    /// When concatenation is not used in post processing, the fastest way
    /// to find the intersection polygons is to check the winding number.
    /// </summary>
    public class ImprinterEncapsulatedTrianglesFilter : IImprintingSurfaceFilterable
    {
        /// <summary>
        /// Keeps candidate triangles whose centroid lies inside any imprinter and that come from a
        /// concatenated-mesh triangle; invalid indices are dropped first.
        /// </summary>
        public FilterResult Filter(SurfaceProcessParameters parameters, HashSet<int> candidates)
        {
            Mesh intersectedMesh = parameters.Intersection.EtchersExclusive.Mesh;

            // step 1: find all the triangles that are valid.
            // using LINQToArray to avoid multiple enumerations
            int[] validIndices = candidates.Where(idx => intersectedMesh.Triangles.IsValidIndex(idx))
                                           .ToArray();

            // step 2: compute the centroid of each intersected mesh's triangle
            // encapsulation should be tested on the centroid
            // using LINQToArray to avoid multiple enumerations
            Point3D[] trianglesCentroid = GetIntersectedMeshTrianglesCentroid(intersectedMesh, validIndices);

            // loop through each imprinter and cache the filtered values
            HashSet<int> filtered = new HashSet<int>();
            try
            {
                // Sidedness entries align with trianglesCentroid, which aligns with validIndices,
                // so these arrays must be built from the same sequence.
                foreach (SingleImprinterSidenessFinder encapsulator in parameters.Imprinters.Select(i => new SingleImprinterSidenessFinder(i.Mesh, trianglesCentroid)))
                {
                    filtered.AddRange(encapsulator.GetTriangleIndicesInsideImprinter(parameters, validIndices));
                }
            }
            catch (Exception)
            {
                return FilterResult.MakeFailureResult("Cannot find the triangles encapsulated in imprinters.");
            }


            return FilterResult.MakeSucceedResult(filtered);
        }

        private static Point3D[] GetIntersectedMeshTrianglesCentroid(Mesh intersectedMesh, IEnumerable<int> triangleIndices)
        {
            return triangleIndices.Select(idx => GetTriangleCentroid(intersectedMesh.Triangles[idx],
                                                                     intersectedMesh))
                                  .ToArray();
        }

        private static Point3D GetTriangleCentroid(IndexTriangle triangle, Mesh mesh)
        {
            Point3D pt1 = mesh.Vertices[triangle.V1];
            Point3D pt2 = mesh.Vertices[triangle.V2];
            Point3D pt3 = mesh.Vertices[triangle.V3];

            return (pt1 + pt2 + pt3) / 3.0;
        }

        /// <summary>
        /// Index out of range in the new-to-old map counts as not originating from the concatenated
        /// mesh.
        /// </summary>
        protected static bool TriangleOriginatedFromConcatenatedMesh(SurfaceProcessParameters parameters, int triangleIdx)
        {
            // For example, a triangle idx = 10 and is sharing an edge between color 2 and 3
            // then the newToOldMap will map the 10 into 5 (2 + 3 = 5).
            if (parameters.Intersection
                          .EtchersExclusive
                          .NewToOldTriangleMap
                          .ValidIndex(triangleIdx))
            {
                int oldIndex = parameters.Intersection
                                         .EtchersExclusive
                                         .NewToOldTriangleMap[triangleIdx];

                // the color lookup uses the index 5 to, the color lookup basically creates
                // an index to color map, by passing mesh color to its constructor, i.e., the
                // lookup table has the index to color map -> (5, 2, 3)
                return parameters.ConcatenatedMesh.IndexToColorMap.ContainsKey(oldIndex);
            }

            return false;
        }

        private class SingleImprinterSidenessFinder
        {
            private List<Side> _sideness;

            public SingleImprinterSidenessFinder(Mesh imprinterMesh, Point3D[] queryPts)
            {
                FindSideness(imprinterMesh, queryPts);
            }

            private void FindSideness(Mesh imprinterMesh, Point3D[] queryPts)
            {
                FastWindingNumber fwn = new FastWindingNumber();
                // Topology.Open is passed because imprinters may be open surfaces; any of the
                // three steps failing throws.
                if (!fwn.Initialize(imprinterMesh.Triangles, imprinterMesh.Vertices, Topology.Open) ||
                    !fwn.Run(queryPts) ||
                    !fwn.Sidedness(out _sideness))
                {
                    throw new InvalidOperationException("Cannot find sidness in an imprinter");
                }

            }
            public HashSet<int> GetTriangleIndicesInsideImprinter(SurfaceProcessParameters parameters, int[] triangleIndices)
            {
                HashSet<int> encapsulatedTriangles = new HashSet<int>();

                // Position i in _sideness matches triangleIndices[i], both derived from the same
                // validIndices order.
                for (int i = 0; i < _sideness.Count; i++)
                {
                    if (_sideness[i] == Side.Inside &&
                        TriangleOriginatedFromConcatenatedMesh(parameters, triangleIndices[i]))
                    {
                        encapsulatedTriangles.Add(triangleIndices[i]);
                    }
                }

                return encapsulatedTriangles;
            }

        }
    }
}
