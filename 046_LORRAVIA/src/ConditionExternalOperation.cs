/*
 * Runs an ExternalConditioner over the external nodes with no splitters. getSpls always hands back
 * an empty set, and run builds the conditioner and passes the nodes, the inactive ones and the
 * collapse parameters to it.
 */
using System.Linq;
using System.Collections.Generic;

namespace LORRAVIA
{
    public class ConditionExternalOperation : DivideAllOperationNode
    {
        public ConditionExternalOperation(string uid, string name, CAD3DGraph g, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null) : base(uid, name, null, null, g, gpa, bw) { }
        protected override bool getSpls(out IEnumerable<IGraphGeometryNode> igns)
        {
            igns = Enumerable.Empty<IGraphGeometryNode>();
            return true;
        }

        protected override bool run(IEnumerable<IGraphGeometryNode> exps, IEnumerable<IGraphGeometryNode> spls, out GeometryDivider exd)
        {
            // One input node gets a loose volume tolerance of 0.5; null, zero or several inputs
            // get 0.001.
            exd = new ExternalConditioner(_gpa, _bw) { VolumeDeltaTolerance = exps != null && exps.Count() == 1 ? 0.5 : 0.001 };
            return exd.Run(exps, spls, null, _inactiveExps, collapseVolumeParams());
        }
    }
}
