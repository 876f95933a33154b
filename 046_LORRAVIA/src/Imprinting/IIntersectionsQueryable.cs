/*
 * Contract querying ConnectedTrianglesPatch objects from a ConnectivityMap and intersection
 * indices. Because it returns void, callers see its results only through the objects they pass in.
 */
using System.Collections.Generic;
using EntityOperators;

namespace LORRAVIA.Imprinting
{
    public interface IIntersectionsQueryable
    {
        void QueryPatchesFromIntersections(ConnectivityMap connectivity, IEnumerable<int> intersections,
                                           Dictionary<int, ConnectedTrianglesPatch> trianglePatchMap,
                                           Dictionary<int, ConnectedTrianglesPatch> queriedPatches);
    }
}
