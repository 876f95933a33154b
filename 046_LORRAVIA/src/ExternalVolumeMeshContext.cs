using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    /// <summary>
    /// Keeps track of external volume related actions and allows for easy re-caching of mesh data.
    /// </summary>
    public class ExternalVolumeMeshContext
    {
        /// <summary>
        /// Cached results; once built they are reused until a new context is made.
        /// </summary>
        private Mesh _shellMesh;
        private ConcatenatedMesh _concatMesh;

        private List<GeometryNode> _externals;

        private List<AssociatedExternalFinder> _associatedExternalFinders;

        private CAD3DGraph _geomGraph;

        public ExternalVolumeMeshContext(CAD3DGraph graph)
        {
            _geomGraph = graph;
        }

        /// <summary>
        /// Builds the associated external data.
        /// </summary>
        /// <param name="shell">The external shell from all the externals.</param>
        /// <param name="concatMesh">The context of the clean concat mesh from all the externals.</param>
        /// <param name="externals">The externals used to build the results</param>
        /// <param name="errorMsg">Any error messages that occurred in the building process.</param>
        /// <returns>Whether or not all caches could be built.</returns>
        public bool TryGetEssentials(out Mesh shell, out ConcatenatedMesh concatMesh, out List<GeometryNode> externals, out string errorMsg)
        {
            shell = null;
            concatMesh = null;
            externals = null;
            errorMsg = string.Empty;
            // All three caches must exist for a hit; otherwise everything is rebuilt.
            if (_shellMesh != null && _concatMesh != null && _externals != null)
            {
                shell = _shellMesh;
                concatMesh = _concatMesh;
                externals = _externals;
                return true;
            }

            // We do not care about construction volumes
            _externals = _geomGraph.getExternalVolumeLeaves()?.Where(n => n.Role != CAD3DGraph.CONSTRUCTION_ROLE).ToList();
            if (!LineSegmentExternalShellMeshBuilder.BuildExternalShellMesh(_externals, out _shellMesh, out errorMsg))
            {
                return false;
            }

            // The concatenated mesh is built only after the shell succeeds, from the same
            // externals list.
            if (!ConcatenatedMesh.TryBuildCleanConcatenatedMeshFromGeometryNodes(_externals, out _concatMesh))
            {
                errorMsg = "Cannot build clean concatenated mesh from externals";
                return false;
            }

            shell = _shellMesh;
            concatMesh = _concatMesh;
            externals = _externals;

            return true;
        }

        /// <summary>
        /// Builds only the associated external finders.
        /// </summary>
        /// <param name="finders"></param>
        /// <param name="errorMsg"></param>
        /// <returns></returns>
        public bool TryGetAssociatedExternalFinders(out IReadOnlyList<AssociatedExternalFinder> finders, out string errorMsg)
        {
            finders = null;
            errorMsg = string.Empty;
            // Reused once built; the externals list is assumed not to change for the life of this
            // context.
            if (_associatedExternalFinders != null)
            {
                finders = _associatedExternalFinders;
                return true;
            }

            if (!TryGetEssentials(out var shell, out var concatMesh, out var externals, out errorMsg))
            {
                return false;
            }

            // Create throws for an external that is neither a Mesh nor a Solid, or whose winding
            // number setup fails.
            _associatedExternalFinders = externals.Select(AssociatedExternalFinder.Create).ToList();
            finders = _associatedExternalFinders;
            return true;
        }
    }

    /// <summary>
    /// Should not really be used outside the context above.
    /// </summary>
    internal static class LineSegmentExternalShellMeshBuilder
    {

        /// <summary>
        /// Given a CAD3d project, builds a shell mesh representing all the non-construction externals in the project.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="shellMesh"></param>
        /// <param name="log"></param>
        /// <returns></returns>
        public static bool BuildExternalShellMeshFromProject(CAD3DProject project, out Mesh shellMesh, out string log)
        {
            // We do not care about construction volumes
            return BuildExternalShellMesh(project.GeomGraph.getExternalVolumeLeaves()
                .Where(n => n.Role != CAD3DGraph.CONSTRUCTION_ROLE), out shellMesh, out log);
        }

        /// <summary>
        /// Given a list of CAD 3D Geometry nodes, builds a shell mesh representing all inputs.
        /// </summary>
        /// <param name="externalVolumes"></param>
        /// <param name="shellMesh"></param>
        /// <param name="log"></param>
        public static bool BuildExternalShellMesh(IEnumerable<GeometryNode> externalVolumes, out Mesh shellMesh, out string log)
        {
            log = null;
            shellMesh = null;
            if (externalVolumes == null || !externalVolumes.Any())
            {
                log = "Null input volumes";
                return false;
            }

            CM2Util.Misc.Concat(externalVolumes.Select(ign => ign?.Sub?.Mesh?.Input), out var ts, out var vs);
            // Conformity is checked over all volumes together before the union, since the
            // conformal union depends on it.
            if (!Geometer.CheckConformity(ts, vs, out _))
            {
                log = "Non-conformal input volumes";
                return false;
            }

            // Volumes missing triangle or vertex data are dropped here, though they were included
            // in the conformity check above.
            var unioned = CM2Util.Boolean.Conformal.Union(externalVolumes.Select(ign => ign?.Sub?.Mesh).Where(cm => cm?.Ts != null && cm?.Vs != null).Select(cm => cm.Input), false);
            if (unioned == null)
            {
                log = "Null conformal unioned pieces";
                return false;
            }

            // Volumes that do not join into a single connected piece fail rather than giving a
            // multi-part shell.
            if (unioned.Count != 1)
            {
                log = "More than 1 conformal unioned pieces";
                return false;
            }

            shellMesh = unioned.First();

            // Normals are fixed in place with tolerance 0.001; failure rejects the shell.
            if (!EntityOperators.MeshUtility.FixNormal(shellMesh, 0.001))
            {
                log = "Could not fix normals of skin";
                return false;
            }

            return shellMesh != null;
        }
    }
}
