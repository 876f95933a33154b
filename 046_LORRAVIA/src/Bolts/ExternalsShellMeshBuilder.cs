/*
 * Merges the external geometry leaves into a single shell mesh. The input meshes are concatenated
 * and checked for conformity, then unioned conformally. The union must yield exactly one piece,
 * whose normals are then fixed. Each failure sets log and returns false; after a failed normal
 * fix, shellMesh still holds the unioned piece.
 */
using System.Collections.Generic;
using System.Linq;
using CM2Util;
using static CM2Util.Boolean;
using devDept.Eyeshot.Entities;
using EntityOperators;

namespace LORRAVIA.Bolts
{
    public static class ExternalsShellMeshBuilder
    {
        public static bool BuildExternalShellMeshFromProject(CAD3DProject project, out Mesh shellMesh, out string log)
        {
            var allExtGeomNode = project.GeomGraph.getExternalGeometryLeaves();
            return BuildExternalShellMesh(allExtGeomNode, out shellMesh, out log);
        }

        public static bool BuildExternalShellMesh(IEnumerable<GeometryNode> externalVolumes, out Mesh shellMesh, out string log)
        {
            log = null;
            shellMesh = null;
            if (externalVolumes == null || !externalVolumes.Any())
            {
                log = "Null input volumes";
                return false;
            }

            // Conformity is checked on the concatenated soup of all inputs, before any union.
            Misc.Concat(externalVolumes.Select(ign => ign?.Sub?.Mesh?.Input), out var combinedTriangles, out var combinedVertices);
            if (!Geometer.CheckConformity(combinedTriangles, combinedVertices, out _))
            {
                log = "Non-conformal input volumes";
                return false;
            }

            // Nodes whose mesh lacks Ts or Vs are dropped here, although they were included in the
            // concatenation above.
            var conformalUnioned = Conformal.Union(externalVolumes.Select(ign => ign?.Sub?.Mesh)
                .Where(cm => cm?.Ts != null && cm?.Vs != null).Select(cm => cm.Input), false, null);
            if (conformalUnioned == null)
            {
                log = "Null conformal unioned pieces";
                return false;
            }

            // The union must be a single piece; two disjoint volumes would give a count of 2 and
            // fail.
            if (conformalUnioned.Count != 1)
            {
                log = "More than 1 conformal unioned pieces";
                return false;
            }

            shellMesh = conformalUnioned.First();
            if (!MeshUtility.FixNormal(shellMesh, 0.001))
            {
                log = "Could not fix normals of skin";
                return false;
            }
            return shellMesh != null;
        }
    }
}
