/*
 * Collects the connected triangle patches that touch the first vertex in an intersection list.
 * QueryPatchesFromIntersections uses only the first element. QueryPatchOnIntersection looks up the
 * triangles attached to that vertex in the connectivity map and adds each triangle's patch to
 * queriedPatches, keyed by patch ID. queriedPatches belongs to the caller: its existing entries
 * are kept, and no patch is added twice.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA.Imprinting
{
    public class FirstIntersectionPatchQuery : IIntersectionsQueryable
    {
        public void QueryPatchesFromIntersections(ConnectivityMap connectivity, IEnumerable<int> intersections,
            Dictionary<int, ConnectedTrianglesPatch> trianglePatchMap,
            Dictionary<int, ConnectedTrianglesPatch> queriedPatches)
        {
            // Null or empty input leaves queriedPatches unchanged.
            if (intersections == null || !intersections.Any())
            {
                return;
            }

            // Any elements after the first are ignored.
            QueryPatchOnIntersection(intersections.First(), connectivity, trianglePatchMap,
                queriedPatches);
        }

        private void QueryPatchOnIntersection(int intersection, ConnectivityMap connectivity, Dictionary<int, ConnectedTrianglesPatch> trianglePatchMap, Dictionary<int, ConnectedTrianglesPatch> queriedPatches)
        {
            // A vertex missing from the map adds nothing.
            if (!connectivity.VertexTriangleConnectivityMap.TryGetValue(intersection, out HashSet<int> triangles))
            {
                return;
            }

            // Triangles without an entry in trianglePatchMap are skipped. Several triangles
            // sharing one patch add it only once, because of the ID check.
            foreach (int tri in triangles)
            {
                // Get patch
                if (trianglePatchMap.TryGetValue(tri, out ConnectedTrianglesPatch patch))
                {
                    // If the patch isn't in the queried patches add it. Local patches will always contain all their trianges, local & remote. 
                    if (!queriedPatches.ContainsKey(patch.ID))
                    {
                        queriedPatches.Add(patch.ID, patch);
                    }
                }
            }
        }
    }
}
