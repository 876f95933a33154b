/*
 * Bundles the inputs of the surface filters: the graph, the concatenated mesh of the nodes, its
 * intersection with the imprinter meshes, and the imprinters. The factory concatenates first,
 * because the intersection uses the concatenated mesh as its target. If either step fails, it
 * returns false with a message and leaves the parameters null.
 */
using System.Collections.Generic;
using EntityOperators;
using devDept.Eyeshot.Entities;
using System.Linq;

namespace LORRAVIA.Imprinting
{
    public class SurfaceProcessParameters
    {
        public CAD3DGraph Graph{ get; }
        public ConcatenatedMesh ConcatenatedMesh { get; }
        public ImprintIntersection Intersection { get; }
        public IEnumerable<ImprinterParams> Imprinters { get; }

        private SurfaceProcessParameters(CAD3DGraph graph, ConcatenatedMesh concatMesh, ImprintIntersection intersection,
            IEnumerable<ImprinterParams> imprinters)
        {
            Graph = graph;
            ConcatenatedMesh = concatMesh;
            Intersection = intersection;
            Imprinters = imprinters;
        }

        public static bool TryPrepareImprintSurfaceFilterParameters(IEnumerable<IGraphGeometryNode> nodes,
            CAD3DGraph graph, IEnumerable<ImprinterParams> imprinters, out SurfaceProcessParameters parameters, out string errorMsg)
        {
            parameters = null;

            errorMsg = string.Empty;

            if (!ConcatenatedMesh.TryBuildCleanConcatenatedMeshFromGeometryNodes(nodes, out ConcatenatedMesh mesh))
            {
                errorMsg = "Cannot concatenate meshes from external volumes.";
                return false;
            }

            // Etchers follow the order of the imprinters. The lazy projection is enumerated inside
            // the intersection build.
            IEnumerable<Mesh> etchers = imprinters.Select(i => i.Mesh);
            // The intersection tolerance is left at its default of 1e-6.
            if (!ImprintIntersection.TryBuildImprintIntersection(mesh.Mesh, etchers, out var intersection))
            {
                errorMsg = "Cannot build intersected meshes from concatenated mesh and imprinter.";
                return false;
            }

            parameters = new SurfaceProcessParameters(graph, mesh, intersection, imprinters);

            return true;
        }
    }
}
