/*
 * Builds one dormant preview node that groups every input entity. Unlike its base, Do ignores the
 * node pool. Each call creates a new node with a fresh GUID, adds it to CurrentPreviewList and
 * finalizes the list. Undo is inherited and calls Do, so it adds yet another node.
 */
using EntityOperators;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LORRAVIA
{
    public class PreviewLoadForSelectedAction : PreviewTemporaryGeometryAction
    {
        public PreviewLoadForSelectedAction(
            TemporaryGeometry tempGeometry,
            List<Tuple<devDept.Eyeshot.Entities.Entity, string, PropertyData, LabelModel>> entityPool,
            List<PrimitiveGeomNode> nodePool)
            : base(tempGeometry, entityPool, nodePool, null, false)
        {
        }

        public override bool Do()
        {
            var graph = _temporaryGeometry.PreviewManager.Graph;

            if (_inputEntities != null)
            {
                string previewRole = CAD3DGraph.PREVIEW_ROLE;

                // Entities are made visible before they are handed to the node.
                _inputEntities.ForEach(e => { e.Item1.Visible = true; });

                var uid = System.Guid.NewGuid().ToString();
                var name = graph.NodeNames.AddOrMakeUniqueName(uid, "Load Preview");
                PreviewLoadForSelectedNode node = new PreviewLoadForSelectedNode(uid, name, _inputEntities.Select(e => e.Item1).ToList(), null, graph);
                // The node was built with no label of its own and gets one label per entity, in
                // entity order.
                node.Labels.AddRange(_inputEntities.Select(e => e.Item4).ToList());

                node.Role = previewRole;

                // First() needs at least one entity; an empty list throws
                // InvalidOperationException.
                node.ApplyPropertyForAllStages(_inputEntities.First().Item3);//First entity will have the same prop as the others
                node.IsDormant = true;

                _temporaryGeometry.CurrentPreviewList.Add(node);                
                _temporaryGeometry.CurrentPreviewList.FinalizeCollection();
            }

            return true;
        }
    }
}
