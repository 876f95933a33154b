/*
 * Selects the candidate-triangle patches reached by imprinters, using an injected patch builder
 * and FirstIntersectionPatchQuery. Each query point is walked along the imprinting direction on
 * the inclusive mesh. The vertices reached are mapped to exclusive indices, with -1 entries
 * removed, and passed to the patch query. Patches enclosed by imprinter bounding boxes are then
 * added, and the union of all chosen patches' triangles is returned.
 */
namespace LORRAVIA.Imprinting
{
    using EntityOperators;
    using devDept.Geometry;
    using EntityOperators.Map;
    using System.Collections.Generic;
    public class TopSurfaceFilter : IImprintingSurfaceFilterable, IIntersectionsQueryable
    {
        private readonly TrianglesPatchesBuilder _patchBuilder;
        private readonly IIntersectionsQueryable _patchQuery;

        public TopSurfaceFilter(TrianglesPatchesBuilder patchBuilder)
        {
            _patchBuilder = patchBuilder;
            _patchQuery = new FirstIntersectionPatchQuery();
        }

        public FilterResult Filter(SurfaceProcessParameters parameters, HashSet<int> candidates)
        {
            _patchBuilder.BuildTrianglePatches(parameters, candidates, out List<ConnectedTrianglesPatch> allPatches, out Dictionary<int, ConnectedTrianglesPatch> trianglePatchMap);
            Dictionary<int, ConnectedTrianglesPatch> queriedPatches = new Dictionary<int, ConnectedTrianglesPatch>();

            foreach (ImprinterParams imprinter in parameters.Imprinters)
            {
                // Despite its name, each value here is a query coordinate, not an index.
                foreach (Point3D queryIdx in imprinter.QueryPoints)
                {
                    // A successful walk that reaches no vertex still calls the patch query, with
                    // an empty list.
                    if (parameters.Intersection.EtchersInclusive.Connectivity.TryQueryIntersectionsAlongQueryPath(queryIdx, imprinter.ImprintingDirection, out List<int> intersectionsInclusive))
                    {
                        List<int> intersectionsExclusive = new List<int>();
                        foreach (int i in intersectionsInclusive)
                        {
                            int exclusiveIdx = parameters.Intersection.InclusiveToExclusiveMapping[i];
                            if (exclusiveIdx != -1) intersectionsExclusive.Add(exclusiveIdx);
                        }
                        this.QueryPatchesFromIntersections(parameters.Intersection.EtchersExclusive.Connectivity, intersectionsExclusive, trianglePatchMap, queriedPatches);
                    }
                }
            }
            // Enclosed patches are added last, and IDs already chosen by the walks are kept as
            // they are.
            ImprinterEnclosedPatchQuery.QueryImprintedEnclosedPatches(allPatches, parameters.Imprinters, ref queriedPatches);

            HashSet<int> queriedTrianglesIdxExclusive = new HashSet<int>();
            foreach (KeyValuePair<int, ConnectedTrianglesPatch> kvPair in queriedPatches)
            {
                queriedTrianglesIdxExclusive.AddRange(kvPair.Value.TrianglesInPatch);
            }

            return FilterResult.MakeSucceedResult(queriedTrianglesIdxExclusive);
        }

        public void QueryPatchesFromIntersections(ConnectivityMap connectivity,
            IEnumerable<int> intersections, Dictionary<int, ConnectedTrianglesPatch> trianglePatchMap,
            Dictionary<int, ConnectedTrianglesPatch> queriedPatches)
        {
            // The patch selection is delegated to the query object created in the constructor.
            _patchQuery.QueryPatchesFromIntersections(connectivity, intersections, trianglePatchMap, queriedPatches);
        }
    }
}
