/*
 * Base for operation nodes that act on the external geometry, holding processing arguments and an
 * optional background worker. Status is reported by writing an exit state and a message into the
 * worker's result object, so a node run without a worker, or with a result of another type,
 * reports nothing. The virtual hooks default to a conformity check of the non-persistent-surface
 * inputs, the parents as given, no user-defined edges, a fallback node name, and material
 * properties copied from External.
 */
using System.Collections.Generic;
using System.Linq;
using CM2Util;
using static CM2Util.Boundary;

namespace LORRAVIA
{
    // For things like cleaning up, merging and workflows directly involving external
    public abstract class ExternalProcessingOperationNode : FidMappedOperationNode, IExternalModifier, ITaggable
    {
        protected GeomProcArgs _gpa;
        protected RFCBackgroundWorker _bw;
        public Dictionary<string, SourceGeomInfo> UIDToSourceGeometry { get; protected set; }

        protected ExternalProcessingOperationNode(string uid, string name, CAD3DGraph graph, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null) :
            base(uid, name, graph)
        { _gpa = gpa; _bw = bw; }

        protected virtual bool isModelValidForProcessing(IEnumerable<IGraphGeometryNode> igns)
            => Geometer.CheckConformity(igns?.Where(ign => !(ign is IPersistentSurface)), out _);

        protected void setState(ExitState s)
        {
            // Silently ignored when there is no worker or its Result is not an AsyncActionArg.
            if (!(_bw?.Result is AsyncActionArg res))
                return;
            res.ExitState = s;
        }
        protected void setMsg(string s)
        {
            if (!(_bw?.Result is AsyncActionArg res))
                return;
            res.Msg = s;
        }
        protected void setMsgAndState(string msg, ExitState s)
        {
            setMsg(msg);
            setState(s);
        }

        protected virtual IEnumerable<IGraphGeometryNode> getParentNodes(IEnumerable<IGraphGeometryNode> igns) => igns;

        protected virtual UserDefinedEdges createUserDefinedEdges(ColouredMesh m) => null;

        protected virtual string getNameForNewNode(IGraphGeometryNode ign)
        {
            // A null node or an empty name gives "External Piece".
            return string.IsNullOrEmpty(ign?.Name) ? "External Piece" : ign.Name;
        }
        protected virtual void applyDefaultMaterialProperties(GeometryNode gn) => gn?.ApplyProperties(GeomGraph?.External);
    }
}
