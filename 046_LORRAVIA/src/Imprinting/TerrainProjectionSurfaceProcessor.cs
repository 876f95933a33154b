/*
 * Narrows the triangles of the intersected mesh down to the imprinted surface for a terrain
 * projection, then reports which faces of which geometry nodes they land on. The constructor
 * prepares parameters for a single imprinter and fixes the filter chain. FindImprintedSurfaces
 * starts from every triangle and passes the set through each filter in order. It hands the
 * survivors to GetImprintsOnGeometry, which traces them back through the triangle and color maps
 * to node faces.
 */
using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace LORRAVIA.Imprinting
{
    public class TerrainProjectionSurfaceProcessor : IImprintSurfaceProcessable,
        IImprintOnGeometryProcessable
    {
        public SurfaceProcessParameters Parameters => _parameters;
        private readonly SurfaceProcessParameters _parameters;
        private readonly List<IImprintingSurfaceFilterable> _filters;

        public TerrainProjectionSurfaceProcessor(CAD3DGraph graph,
            IEnumerable<IGraphGeometryNode> nodes,
            GeometryNode imprinterNode,
            BCApplicationWizardParameters imprinterParam)
        {
            // If parameter preparation fails, construction throws with the returned error message,
            // so no instance exists without prepared parameters.
            if (!SurfaceProcessParameters.TryPrepareImprintSurfaceFilterParameters(
                nodes,
                graph,
                new[] {ImprinterParams.CreateImrpinterParameters(imprinterNode, imprinterParam)},
                out _parameters,
                out var error))
                throw new InvalidOperationException(error);

            // Order matters, because each filter sees only what the previous one kept. The
            // top-surface filter gets the plain builder, which forms patches over all candidates
            // regardless of node.
            _filters = new List<IImprintingSurfaceFilterable>
            {
                new ImprinterEncapsulatedTrianglesFilter(),
                new SharedFacesFilter(),
                new TopSurfaceFilter(new TrianglesPatchesBuilder()),
            };
        }
        
        public SurfaceProcessResult FindImprintedSurfaces()
        {
            var result = new HashSet<int>();
            // The starting set holds every index from 0 up to the intersected mesh's triangle
            // count minus one.
            for (var i = 0; i < _parameters.Intersection.EtchersExclusive.Mesh.Triangles.Length; i++)
            {
                result.Add(i);
            }
            foreach (var filter in _filters)
            {
                var filterResult = filter.Filter(_parameters, result);
                // Any failing filter makes the whole search return null instead of a partial
                // result.
                if (!filterResult.Succeed)
                    return null;
                
                result = filterResult.FilteredResults;
            }
            return new SurfaceProcessResult(result,
                GetImprintsOnGeometry(result));
        }

        public IEnumerable<ImprintsOnGeometry> GetImprintsOnGeometry(IEnumerable<int> imprintedTriangleIndices)
        {
            var imprintsOnGeometry = new Dictionary<string, ImprintsOnGeometry>();
            foreach (var triangleIdx in imprintedTriangleIndices)
            {
                // Indices arrive in intersected-mesh numbering, and this map converts them to the
                // numbering that keys IndexToColorMap.
                var oldTriangleIdx = _parameters.Intersection.EtchersExclusive.NewToOldTriangleMap[
                    triangleIdx];
                foreach (var colr in _parameters.ConcatenatedMesh.IndexToColorMap[oldTriangleIdx])
                {
                    var fid = _parameters.ConcatenatedMesh.Map.Colr2FID[colr];
                    if (!(_parameters.Graph.getNodeFromID(fid.Item1) is GeometryNode geometryNode))
                        continue;
                    // Faces are gathered per node UID, so hits on several faces of one node share
                    // one entry.
                    if (!imprintsOnGeometry.TryGetValue(geometryNode.UID,
                        out var imOnGeometry))
                    {
                        imOnGeometry = new ImprintsOnGeometry(geometryNode);
                        imprintsOnGeometry.Add(geometryNode.UID, imOnGeometry);
                    }
                    imOnGeometry.FacesToHaveImprints.Add(fid.Item2);
                }
            }
            // Triangles are resolved once per node, only after every face has been collected.
            foreach (var imOnGeometry in imprintsOnGeometry.Values)
            {
                imOnGeometry.FindTrianglesFromFaces();
            }

            return imprintsOnGeometry.Values;
        }
    }
}
