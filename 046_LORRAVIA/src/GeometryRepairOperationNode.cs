/*
 * Repair node whose fix step runs GeometryRepair.repair with the inherited settings, entity list
 * and background worker. Clearing, adding and unlinking graph nodes is left to the base class's
 * perform around that call.
 */
using System.Collections.Generic;

namespace LORRAVIA
{
    public class GeometryRepairOperationNode : GeometryRepairOperationNodeBase
    {
        public GeometryRepairOperationNode(string uid, string name, GeometrySettings geomSettings,
            IList<EntityToFix> toFix, bool addParents, CAD3DGraph graph, RFCBackgroundWorker bw) :
            base(uid, name, geomSettings, toFix, addParents, graph, bw)
        {
            NodeType = "GeometryRepairOperation";
            FileLabel = "GeometryRepairOperationNode";
        }

        protected override bool doFix()
        {
            return GeometryRepair.repair(GeomSettings, ToFix, _bw);
        }
    }
}
