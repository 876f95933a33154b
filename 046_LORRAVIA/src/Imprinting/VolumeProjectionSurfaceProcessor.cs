/*
 * Narrows the intersected mesh's triangles to the imprinted surface for a volume projection and
 * reports the faces of each geometry node they fall on. It follows the same steps as the terrain
 * processor, but with a shorter filter chain whose top-surface step is limited to the volumes the
 * caller selected. FindImprintedSurfaces seeds the set with every triangle, runs the filters in
 * order and passes the survivors to GetImprintsOnGeometry, which maps them back through the
 * triangle and color maps to node faces.
 */
#region using
using System;
using System.Collections.Generic;
using LORRAVIA.Imprinting;
#endregion

namespace LORRAVIA.Imprinting
{
    public class VolumeProjectionSurfaceProcessor : IImprintSurfaceProcessable,
        IImprintOnGeometryProcessable
    {
        public SurfaceProcessParameters Parameters => _parameters;
        private readonly SurfaceProcessParameters _parameters;
        private readonly List<IImprintingSurfaceFilterable> _filters;

        public VolumeProjectionSurfaceProcessor(CAD3DGraph graph,
            IEnumerable<IGraphGeometryNode> nodes,
            HashSet<GeometryNode> selectedVolumes,
            GeometryNode imprinterNode,
            BCApplicationWizardParameters imprinterParam)
        {
            // If parameter preparation fails, construction throws with the returned message, so no
            // instance exists without parameters.
            if (!SurfaceProcessParameters.TryPrepareImprintSurfaceFilterParameters(
                nodes,
                graph,
                new[] {ImprinterParams.CreateImrpinterParameters(imprinterNode, imprinterParam)},
                out _parameters,
                out var error))
                throw new InvalidOperationException(error);

            // The encapsulated-triangle filter runs first, and the node-restricted top-surface
            // filter sees only the triangles it kept. There is no shared-faces step in this chain.
            _filters = new List<IImprintingSurfaceFilterable>
            {
                new ImprinterEncapsulatedTrianglesFilter(),
                new TopSurfaceByNodesFilter(selectedVolumes),
            };
        }

        public SurfaceProcessResult FindImprintedSurfaces()
        {
            var result = new HashSet<int>();
            // Seeds the set with every index from 0 up to the intersected mesh's triangle count
            // minus one.
            for (var i = 0; i < _parameters.Intersection.EtchersExclusive.Mesh.Triangles.Length; i++)
            {
                result.Add(i);
            }
            foreach (var filter in _filters)
            {
                var filterResult = filter.Filter(_parameters, result);
                // A failing filter makes the whole search return null instead of a partial set.
                if (!filterResult.Succeed)
                    return null;
                
                result = filterResult.FilteredResults;
            }
            return new SurfaceProcessResult(result,
                GetImprintsOnGeometry(result));
        }

        public IEnumerable<ImprintsOnGeometry> GetImprintsOnGeometry(
            IEnumerable<int> imprintedTriangleIndices)
        {
            var imprintsOnGeometry = new Dictionary<string, ImprintsOnGeometry>();
            foreach (var newTriangleIdx in imprintedTriangleIndices)
            {
                // Converts the intersected-mesh index into the numbering that keys
                // IndexToColorMap.
                var oldTriangleIdx = _parameters.Intersection.EtchersExclusive.NewToOldTriangleMap[
                    newTriangleIdx];
                // A triangle can carry several colors, each naming a node id and a face. Colors
                // whose node is not a GeometryNode are skipped.
                foreach (var colorMapIndex in _parameters.ConcatenatedMesh.IndexToColorMap[oldTriangleIdx])
                {
                    var fid = _parameters.ConcatenatedMesh.Map.Colr2FID[colorMapIndex];
                    if (!(_parameters.Graph.getNodeFromID(fid.Item1) is GeometryNode geometryNode))
                        continue;
                    if (!imprintsOnGeometry.TryGetValue(geometryNode.UID,
                        out var imprintOnGeometry))
                    {
                        imprintOnGeometry = new ImprintsOnGeometry(geometryNode);
                        imprintsOnGeometry.Add(geometryNode.UID, imprintOnGeometry);
                    }
                    imprintOnGeometry.FacesToHaveImprints.Add(fid.Item2);
                }
            }

            // Triangles are resolved per node only after all of its faces have been gathered.
            foreach (var imprintOnGeometry in imprintsOnGeometry.Values)
            {
                imprintOnGeometry.FindTrianglesFromFaces();
            }

            return imprintsOnGeometry.Values;
        }
    }
}
