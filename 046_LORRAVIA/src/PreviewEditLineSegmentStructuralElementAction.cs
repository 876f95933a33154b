using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// Custom preview action that creates a
    /// <see cref="PreviewEditLineSegmentStructuralElementGeometryNode"/> and registers it on the
    /// supplied <see cref="TemporaryGeometry.CurrentPreviewList"/>.
    /// </summary>
    public class PreviewEditLineSegmentStructuralElementAction : CustomPreviewTemporaryGeometryAction
    {
        private const string ActionName = "PreviewEditLineSegmentStructuralElement";
        private const string NodeName = "Edit Imported Piles Preview";

        private readonly IEnumerable<LineSegmentStructuralElementGeometry> _segmentEntries;
        private readonly PropertyData _previewProperty;
        private readonly LineSegmentStructuralElementGeometryNode _boundNode;

        /// <summary>
        /// Constructs the action. Applies any number of
        /// <see cref="LineSegmentStructuralElementGeometry"/> to a single preview node.
        /// </summary>
        /// <param name="tempGeom">Temporary geometry pool the action registers against.</param>
        /// <param name="segmentEntries">Segment data the preview node will carry.</param>
        /// <param name="previewProperty">Property applied to the preview node.</param>
        /// <param name="boundNode">The node the preview targets; mandatory.</param>
        /// <param name="previewSelectable">Role flag; <c>true</c> uses <see cref="CAD3DGraph.PREVIEW_ROLE_SELECTABLE"/> so the preview node stays pickable, <c>false</c> uses <see cref="CAD3DGraph.PREVIEW_ROLE"/>.</param>
        public PreviewEditLineSegmentStructuralElementAction(
            TemporaryGeometry tempGeom,
            IEnumerable<LineSegmentStructuralElementGeometry> segmentEntries,
            PropertyData previewProperty,
            LineSegmentStructuralElementGeometryNode boundNode,
            bool previewSelectable)
            : base(ActionName, tempGeom, previewSelectable)
        {
            // All three arguments are checked here, so Do can rely on them without further null
            // checks.
            _segmentEntries = segmentEntries ?? throw new ArgumentNullException(nameof(segmentEntries));
            _previewProperty = previewProperty ?? throw new ArgumentNullException(nameof(previewProperty));
            _boundNode = boundNode ?? throw new ArgumentNullException(nameof(boundNode));
        }

        /// <summary>
        /// Creates the preview node, sets its role, adds it to
        /// <see cref="TemporaryGeometry.CurrentPreviewList"/>, registers it
        /// on <see cref="CustomPreviewTemporaryGeometryAction.NodesPool"/>, and finalizes the
        /// collection.
        /// </summary>
        public override bool Do()
        {
            CAD3DGraph graph = this._tempGeom.PreviewManager.Graph;
            // A fresh GUID is used on every call, so each Do creates a separate preview node, and
            // the staging settings stay null.
            var previewNode = new PreviewEditLineSegmentStructuralElementGeometryNode(
                Guid.NewGuid().ToString(),
                NodeName,
                _segmentEntries,
                _previewProperty,
                _boundNode,
                null,
                graph,
                false,
                false);
            // The role is set after construction because the node's constructor forces
            // PREVIEW_ROLE.
            previewNode.Role = _previewSelectable ? CAD3DGraph.PREVIEW_ROLE_SELECTABLE : CAD3DGraph.PREVIEW_ROLE;

            this._tempGeom.CurrentPreviewList.Add(previewNode);
            // The node is added to the preview list, then registered in the pool, and only then is
            // the list finalized. Finalizing last means the collection is complete when it is
            // finalized.
            this.NodesPool.Add(previewNode);
            this._tempGeom.CurrentPreviewList.FinalizeCollection();
            return true;
        }

        /// <summary>
        /// This action has no independent Undo semantics.
        /// </summary>
        public override bool Undo()
        {
            // Undo always throws, so callers must never place this action on an undo stack.
            throw new NotSupportedException();
        }
    }
}
