/*
 * Builds a snapping target from the project's external volume leaves, skipping those with the
 * construction role. The leaves are concatenated into one R-tree-queryable mesh, and the method
 * returns null when that mesh cannot be built.
 */
using System.Linq;

namespace LORRAVIA.Bolts
{
    public static class ExternalVolumesForSnappingBuilder
    {
        public const string NO_VALID_EXTERNAL_RTREEE_MESH_ERROR_MESSAGE = "No valid external geometry was found to snap imported bolts";

        public static RTreeQueryableMesh GetConcatenatedExternalVolumesForSnapping(CAD3DProject proj)
        {
            var allExtVols = proj.GeomGraph.getExternalVolumeLeaves().Where(n => n.Role != CAD3DGraph.CONSTRUCTION_ROLE);

            if (!ConcatenatedMesh.TryBuildCleanConcatenatedMeshFromGeometryNodes(allExtVols, out var concatMesh))
            {
                return null;
            }

            return new RTreeQueryableConcatenatedMesh(concatMesh);
        }
    }
}
