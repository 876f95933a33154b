/*
 * Prepares clean-up style operations on the external geometry. preProc fetches the external
 * leaves, on the GUI thread where possible, and checks them. It builds a face-coloured boundary
 * map into Map and widens RegionOfInterest with the pieces face-adjacent to it. A false return
 * tells the caller to stop, and the worker's exit state then says whether the reason is Completed
 * (nothing to do), InvalidInput or Error.
 */
using System.Collections.Generic;
using System.Linq;
using CM2Util;
using static CM2Util.Boundary;
using EntityOperators.Map;

namespace LORRAVIA
{
    // For things like cleaning up, merging and workflows directly involving external
    public abstract class ExternalCleanUpOperationNode : ExternalProcessingOperationNode
    {
        public FaceColouredBoundaryMap Map { get; protected set; }
        public IEnumerable<GeometryNode> RegionOfInterest { get; protected set; }
        protected ExternalCleanUpOperationNode(string uid, string name, IEnumerable<GeometryNode> roi,
                CAD3DGraph graph, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null) :
        base(uid, name, graph, gpa, bw) => RegionOfInterest = roi;

        protected virtual bool preProc()
        {
            // An empty or null region is not an error: it ends as Completed with nothing to
            // process.
            if (RegionOfInterest == null || !RegionOfInterest.Any()) { setState(ExitState.Completed); return false; }
            IEnumerable<GeometryNode> lgns = null;
            RFCBackgroundWorker.RunOnGUIIfPossible(() => { lgns = GeomGraph.getExternalGeometryLeaves(); }, _bw);
            if (!isModelValidForProcessing(lgns)) { setState(ExitState.InvalidInput); return false; }

            Map = FaceColouredBoundaryMap.Create(lgns);

            if (Map == null) { setMsgAndState("Error mapping the external pieces", ExitState.Error); return false; }
            KeyedHashset<IGraphGeometryNode, IGraphGeometryNode> ign2igns = null;
            // Adjacency is only computed when there is more than one leaf; with a single piece the
            // region stays as given.
            if (lgns.Count() > 1)
            {
                if (!Map.Connected(Adjacency.ByFace, out ign2igns)) { setMsgAndState("Error finding connected external pieces", ExitState.Error); return false; }
                // If A's entry lists B and C, a region {A} becomes B, C and A; region entries
                // missing from the adjacency map are kept by the Concat, and Distinct drops
                // repeats.
                RegionOfInterest = RegionOfInterest.Where(gn => ign2igns.ContainsKey(gn)).SelectMany(gn => ign2igns[gn]).Concat(RegionOfInterest).Distinct().OfType<GeometryNode>();
            }
            bool ok = RegionOfInterest.Any();
            if (!ok) setState(ExitState.Completed);
            return ok;
        }
    }
}
