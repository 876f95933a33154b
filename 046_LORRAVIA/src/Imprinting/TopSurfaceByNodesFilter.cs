/*
 * Selects the candidate-triangle patches reached by imprinters, with patches built per selected
 * node by ColoredFacePatchesBuilder. From each query point it walks along the imprinting direction
 * on the inclusive intersected mesh and translates the vertices reached into exclusive-mesh
 * indices. IntersectionsUniquePatchQuery then picks patches from those vertices. Patches enclosed
 * by an imprinter's bounding box are added afterwards, and the triangles of all chosen patches are
 * returned as one set.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA.Imprinting
{
    public class TopSurfaceByNodesFilter : IImprintingSurfaceFilterable, IIntersectionsQueryable
    {
        private readonly ColoredFacePatchesBuilder _patchBuilder;
        private readonly IIntersectionsQueryable _intersectionsQuery;

        public TopSurfaceByNodesFilter(HashSet<GeometryNode> selectedNodes)
        {
            _patchBuilder = new ColoredFacePatchesBuilder(selectedNodes);
            _intersectionsQuery = new IntersectionsUniquePatchQuery();
        }

        public FilterResult Filter(SurfaceProcessParameters parameters, HashSet<int> candidates)
        {
            _patchBuilder.BuildTrianglePatches(parameters, candidates, out var allPatches, out Dictionary<int, ConnectedTrianglesPatch> trianglePatchMap);

            Dictionary<int, ConnectedTrianglesPatch> queriedPatches = new Dictionary<int, ConnectedTrianglesPatch>();

            foreach (ImprinterParams imprinter in parameters.Imprinters)
            {
                foreach (devDept.Geometry.Point3D queryPt in imprinter.QueryPoints) 
                {
                    // Query points that are not on the inclusive mesh, and walks that reach no
                    // vertex, are skipped without querying.
                    if (parameters.Intersection.EtchersInclusive.Connectivity.TryQueryIntersectionsAlongQueryPath(queryPt, imprinter.ImprintingDirection,
                        out List<int> intersectionsInclusive) && intersectionsInclusive.Any()) /// has intersections with other surfaces
                    {
                        List<int> intersectionsExclusive = new List<int>();
                        foreach (int i in intersectionsInclusive)
                        {
                            int exclusiveIdx = parameters.Intersection.InclusiveToExclusiveMapping[i];
                            // An index of -1 marks a vertex that has no counterpart in the
                            // exclusive mesh, so it is dropped.
                            if (exclusiveIdx != -1) intersectionsExclusive.Add(exclusiveIdx);
                        }

                        this.QueryPatchesFromIntersections(parameters.Intersection.EtchersExclusive.Connectivity, intersectionsExclusive, trianglePatchMap, queriedPatches);
                    }
                }
            }
            // Runs after the walks, so patches already chosen there are not added again.
            ImprinterEnclosedPatchQuery.QueryImprintedEnclosedPatches(allPatches, parameters.Imprinters, ref queriedPatches);

            HashSet<int> queriedTrianglesIdxExclusive = new HashSet<int>();
            foreach (KeyValuePair<int, ConnectedTrianglesPatch> kvPair in queriedPatches)
            {
                // Collecting into a HashSet means a triangle index appears only once in the
                // result.
                queriedTrianglesIdxExclusive.AddRange(kvPair.Value.TrianglesInPatch);
            }

            return FilterResult.MakeSucceedResult(queriedTrianglesIdxExclusive);
        }

        public void QueryPatchesFromIntersections(ConnectivityMap connectivity, IEnumerable<int> intersections,
            Dictionary<int, ConnectedTrianglesPatch> trianglePatchMap,
            Dictionary<int, ConnectedTrianglesPatch> queriedPatches)
        {
            _intersectionsQuery.QueryPatchesFromIntersections(connectivity, intersections, trianglePatchMap, queriedPatches);
        }
    }

}
