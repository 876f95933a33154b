/*
 * Divide-all variant for an external that has no geometry of its own. It runs a
 * VirtualExternalDivider instead of the base divider, skips the conformity check and tolerates
 * missing external inputs. While the external is geometry-less and not yet divided, the External
 * node is added to the parent nodes. Pieces whose source is the virtual external get the
 * external's default material rather than a stage-based one.
 */
using System.Collections.Generic;
using System.Linq;
using EntityOperators;

namespace LORRAVIA
{
    public class ExternalLessDivideAllOperationNode : DivideAllOperationNode
    {
        public ExternalLessDivideAllOperationNode(string uid, string name,
            IEnumerable<IGraphGeometryNode> inactv_exps, IEnumerable<IGraphGeometryNode> inactv_spls,
            CAD3DGraph g, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null) :
                    base(uid, name, inactv_exps, inactv_spls, g, gpa, bw)
        {
            NodeType = typeof(ExternalLessDivideAllOperationNode).Name;
            FileLabel = typeof(ExternalLessDivideAllOperationNode).Name;
        }
        
        protected override bool getGeoms(out IEnumerable<IGraphGeometryNode> exps, out IEnumerable<IGraphGeometryNode> spls)
        {
            exps = null;
            // Splitters are required; externals fall back to an empty set so the division can run
            // with splitters alone.
            if (!getSpls(out spls)) return false;
            if (!getExps(out exps)) exps = Enumerable.Empty<IGraphGeometryNode>();
            return true;
        }
        protected override IEnumerable<IGraphGeometryNode> getParentNodes(IEnumerable<IGraphGeometryNode> igns)
        {
            // External is added as a parent only in the geometry-less, not-yet-divided state; in
            // every other case the input list is returned unchanged.
            if (GeomGraph == null || !GeomGraph.IsExternalGeometryLess || GeomGraph.IsExternalDivided)
                return igns;
            return igns.Concat(GeomGraph.External.GetEnumerable());
        }
        protected override bool isModelValidForProcessing(IEnumerable<IGraphGeometryNode> igns) => true;

        protected override bool run(IEnumerable<IGraphGeometryNode> exps, 
            IEnumerable<IGraphGeometryNode> spls, out GeometryDivider exd)
        {
            exd = new VirtualExternalDivider(GeomGraph, _gpa, _bw);
            // The third argument is passed as null, and the inactive externals come from
            // _inactiveExps.
            return exd.Run(exps, spls, null, _inactiveExps, collapseVolumeParams());
        }

        protected override void determineMaterialFromSource(GeometryNode gn, SourceGeomInfo src, Dictionary<Stage, int> s2id)
        {            
            // A null source passes null to the check; only virtual-external sources skip the base
            // material logic.
            if(VirtualExternalDivider.IsGeomVirtualExternal(src?.IGN))
            {
                applyDefaultMaterialProperties(gn);
                return;
            }
            base.determineMaterialFromSource(gn, src, s2id);
        }
    }
}
