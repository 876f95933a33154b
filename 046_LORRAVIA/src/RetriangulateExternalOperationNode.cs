/*
 * Remeshes the external geometry in the region of interest. perform runs preProc and hands the map
 * to an ExternalRemesher. On success, on the GUI thread, each remeshed solid piece becomes a
 * DerivedGeometryNode that keeps its source's role and properties. Re-created persistent surfaces
 * are added, and all of them are connected in place of the region's distinct parent nodes.
 */
using CM2Util;
using EntityOperators;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class RetriangulateExternalOperationNode : ExternalCleanUpOperationNode
    {
        public const string LABEL = nameof(RetriangulateExternalOperationNode);
        public RetriangulateExternalOperationNode(string uid, string name, IEnumerable<GeometryNode> roi, CAD3DGraph graph, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null)
        : base(uid, name, roi, graph, gpa, bw)
        {
            NodeType += LABEL;
            FileLabel = LABEL;
        }

        public override bool perform()
        {
            if (!preProc()) { return false; }
            var r = new ExternalRemesher(Map, _gpa, _bw);
            if (!r.Run(RegionOfInterest))
            {
                // A cancelled worker sets the Cancelled state; any other failure records the
                // remesher log as the error message.
                if (_bw.IsCancelled()) { setState(ExitState.Cancelled); }
                else { setMsgAndState("Error:\n\n" + r.Log, ExitState.Error); }
                return false;
            }

            return RFCBackgroundWorker.RunOnGUIIfPossible(new Func<bool>(() =>
            {
                UIDToSourceGeometry = new Dictionary<string, SourceGeomInfo>();

                var dgns = new List<GeometryNode>();
                // Persistent surfaces are skipped here and return through r.PersistentSurfaces;
                // every other node needs a non-null remeshed piece or the whole operation fails.
                foreach (var gn in RegionOfInterest.Where(gn => !(gn is IPersistentSurface)))
                {
                    if (!r.SolidPieces.TryGetValue(gn, out var m) || m == null) { setState(ExitState.Error); return false; }
                    var name = getNameForNewNode(gn);

                    var newGeomNode = new DerivedGeometryNode(Guid.NewGuid().ToString(), NameUtility.GetNumberedName(name), null, m, null, GeomGraph, true, false, null, createUserDefinedEdges(m)) { Role = gn.Role };
                    newGeomNode.UpdateVolume(m.Volume);
                    UIDToSourceGeometry[newGeomNode.UID] = new SourceGeomInfo(gn);
                    newGeomNode.ApplyProperties(gn);
                    dgns.Add(newGeomNode);
                }
                // lc counts only the solid pieces, taken before the surfaces are appended.
                var lc = dgns.Count;

                var psns = r.PersistentSurfaces?.Select(kv => kv.Key.CreateUpdate(kv.Value, kv.Key) as GeometryNode)?.OfType<GeometryNode>();
                if (psns != null) { dgns.AddRange(psns); }

                var newns = dgns.Select(newn => newn as CAD3DNode).Concat(this.GetEnumerable());
                // With no solid pieces the face-ID map is not generated; otherwise a failure to
                // build it counts as a failed connection.
                if (!(this.ConnectNodesToOperation(getParentNodes(RegionOfInterest).OfType<GeometryNode>().Distinct(), dgns, newns, GeomGraph.addNodesWritable, GeomGraph, true) && (lc == 0 || GenerateFid2Uidx(Map?.Colr2FID))))
                {
                    setState(ExitState.Error);
                    return false;
                }

                return true;
            }), _bw);
        }

        /// <summary>
        /// Carries over the mesh's patch edges; a null mesh gives null PatchEdges.
        /// </summary>
        protected override UserDefinedEdges createUserDefinedEdges(ColouredMesh m) => new UserDefinedEdges { PatchEdges = m?.PatchEdges };
    }
}
