/*
 * Repair node whose fix step runs GeometryRepair.remeshAndIterativeRepair with the inherited
 * settings, entity list and worker. The base class's perform handles clearing, adding and
 * unlinking graph nodes around that call.
 */
using System.Collections.Generic;

namespace LORRAVIA {
  public class GeometryRemeshAndRepairAllOperationNode : GeometryRepairOperationNodeBase {
    public GeometryRemeshAndRepairAllOperationNode(string uid, string name,
        GeometrySettings geomSettings, IList<EntityToFix> toFix, bool addParents,
        CAD3DGraph graph, RFCBackgroundWorker bw) : base(uid, name, geomSettings, toFix,
          addParents, graph, bw) {
      NodeType = "GeometryRemeshAndRepairAllOperation";
      FileLabel = "GeometryRemeshAndRepairAllOperationNode";
    }

    protected override bool doFix() {
      return GeometryRepair.remeshAndIterativeRepair(GeomSettings, ToFix, _bw);
    }
  }
}
