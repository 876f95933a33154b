/*
 * Action that, when run, builds a preview node for editing imported piles from the given segments,
 * preview property and bound pile node. It then registers that node in the temporary geometry's
 * current preview list and in the nodes pool. The constructor only stores and null-checks its
 * inputs; all graph work happens in Do.
 */
using devDept.Eyeshot;
using devDept.Graphics;
using devDept.Geometry;
using System.Collections.Generic;
using System;

namespace LORRAVIA.Piles
{
    /// <summary>
    /// Action that holds the preview imported pileGeom node for preview editing, displays a translucent and white/grey indicator on screen
    /// </summary>
    public class PreviewEditImportedPileAction : CustomPreviewTemporaryGeometryAction
    {
        private const string ActionName = "PreviewEditImportedPile";
        private const string NodeName = "Edit Imported Piles Preview";

        private readonly IEnumerable<LineSegmentStructuralElementGeometry> _segmentEntries;
        private readonly ImportedPileProperty _previewPileProperty;
        private readonly ImportedPileGeometryNode _boundNode;

        public PreviewEditImportedPileAction(
            TemporaryGeometry tempGeom,
            IEnumerable<LineSegmentStructuralElementGeometry> segmentEntries,
            ImportedPileProperty previewPileProperty,
            ImportedPileGeometryNode boundNode,
            bool previewSelectable)
            : base(ActionName, tempGeom, previewSelectable)
        {
            _segmentEntries = segmentEntries ?? throw new ArgumentNullException(nameof(segmentEntries));
            _previewPileProperty = previewPileProperty ?? throw new ArgumentNullException(nameof(previewPileProperty));
            _boundNode = boundNode ?? throw new ArgumentNullException(nameof(boundNode));
        }

        public override bool Do()
        {
            // The preview node is created in the preview manager's graph.
            var graph = _tempGeom.PreviewManager.Graph;

            // A new GUID on each Do call gives every preview node created here its own uid, so
            // repeated runs do not reuse one.
            var newNode = new PreviewEditImportedPileGeometryNode(
                uid: Guid.NewGuid().ToString(),
                name: NodeName,
                _segmentEntries,
                _previewPileProperty,
                _boundNode,
                label: null,
                graph: graph,
                requiresSubEntities: false,
                initializeLater: false
            );

            // The selectable role is used only when the action was built with previewSelectable
            // set.
            newNode.Role = _previewSelectable ? CAD3DGraph.PREVIEW_ROLE_SELECTABLE : CAD3DGraph.PREVIEW_ROLE;

            _tempGeom.CurrentPreviewList.Add(newNode);
            NodesPool.Add(newNode);
            // FinalizeCollection is called only after the node has been added to both the preview
            // list and the pool.
            _tempGeom.CurrentPreviewList.FinalizeCollection();

            return true;
        }
    }
}
