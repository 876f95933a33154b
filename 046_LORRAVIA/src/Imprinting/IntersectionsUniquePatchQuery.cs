/*
 * Collects the connected-triangle patches that touch given intersection vertices. For each vertex
 * it takes the triangles attached to that vertex from the connectivity map. It looks each one up
 * in trianglePatchMap and records the owning patch in queriedPatches by its ID, so a patch reached
 * from several vertices is stored once.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA.Imprinting
{
    public class IntersectionsUniquePatchQuery : IIntersectionsQueryable
    {
        /// <summary>
        /// queriedPatches is filled in place and belongs to the caller; existing entries are kept.
        /// </summary>
        public void QueryPatchesFromIntersections(ConnectivityMap connectivity, 
                                                  IEnumerable<int> intersections,
                                                  Dictionary<int, ConnectedTrianglesPatch> trianglePatchMap,
                                                  Dictionary<int, ConnectedTrianglesPatch> queriedPatches)
        {
            // A null or empty sequence leaves queriedPatches untouched.
            if (intersections == null || !intersections.Any())
                return;

            foreach (int intersection in intersections)
            {
                QueryPatchOnIntersection(intersection, connectivity, trianglePatchMap, queriedPatches);
            }
        }

        private void QueryPatchOnIntersection(int intersection, 
                                              ConnectivityMap connectivity, 
                                              Dictionary<int, ConnectedTrianglesPatch> trianglePatchMap, 
                                              Dictionary<int, ConnectedTrianglesPatch> queriedPatches)
        {
            // get the set of triangles connected to intersection
            if (!connectivity.VertexTriangleConnectivityMap.TryGetValue(intersection, out HashSet<int> triangles))
                return;
            // A copy is taken so the removals below do not alter the connectivity map's own set.
            triangles = new HashSet<int>(triangles);

            while (triangles.Any())
            {
                int triangle = triangles.First();
                // Once a patch is found, its other triangles are removed, so each patch is looked
                // up once per vertex.
                if (trianglePatchMap.TryGetValue(triangle, out ConnectedTrianglesPatch patch))
                {
                    // Store the newly queried patch
                    if (!queriedPatches.ContainsKey(patch.ID))
                        queriedPatches.Add(patch.ID, patch);

                    // then remove all the triangles contained in the patch from the set `triangles`
                    triangles.RemoveRange(patch.TrianglesInPatch);
                }
                else 
                {
                    // the triangle cannot be found in trianglePatchMap, simply remove it from the set
                    triangles.Remove(triangle);
                }
            }
        }
    }
}
