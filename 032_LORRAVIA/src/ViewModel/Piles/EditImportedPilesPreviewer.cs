using devDept.Eyeshot.Entities;
using LORRAVIA.ImportStructuralElementsFromCSV;
using LORRAVIA.Piles;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA.ViewModel.Piles
{
    /// <summary>
    /// Previewer for editing imported piles. Builds preview via PreviewEditImportedPileAction
    /// so the preview geometry matches the committed node (same entity type, sags, caps, colours).
    /// </summary>
    public class EditImportedPilesPreviewer : EditImportedLineSegmentStructuralElementPreviewer
    {
        private readonly IEnumerable<LineSegmentStructuralElementGeometry> _segmentEntries;
        private readonly ImportedPileProperty _previewPileProperty;
        private readonly ImportedPileGeometryNode _boundNode;

        /// <summary>
        /// Initializes a new instance: preview is built in CreatePreviewAndReturnNode via PreviewEditImportedPileAction.
        /// </summary>
        /// <param name="tempGeom">Temporary geometry for preview.</param>
        /// <param name="segmentEntries">Line segment entries (geometry data) for the node being edited.</param>
        /// <param name="previewPileProperty">Property to use for preview (clone; will be mutated as the user changes selection).</param>
        /// <param name="boundNode">The node being edited (for soil stratigraphy and pile strain limit when building preview).</param>
        public EditImportedPilesPreviewer(TemporaryGeometry tempGeom, IEnumerable<LineSegmentStructuralElementGeometry> segmentEntries, ImportedPileProperty previewPileProperty, ImportedPileGeometryNode boundNode)
            : base(tempGeom)
        {
            // All arguments are required because each preview rebuild uses them.
            _segmentEntries = segmentEntries ?? throw new ArgumentNullException(nameof(segmentEntries));
            _previewPileProperty = previewPileProperty ?? throw new ArgumentNullException(nameof(previewPileProperty));
            _boundNode = boundNode ?? throw new ArgumentNullException(nameof(boundNode));
        }

        /// <summary>
        /// Creates preview geometry produced by a PreviewEditImportedPileAction and returns the preview node.
        /// </summary>
        protected override PreviewEditLineSegmentStructuralElementGeometryNode CreatePreviewAndReturnNode()
        {
            // The preview is built by the same action type as the committed node, so the shape,
            // caps and colours match.
            var action = new PreviewEditImportedPileAction(_tempGeom, _segmentEntries, _previewPileProperty, _boundNode, false);
            _tempGeom.SetPreview(action, clear_stack: false, update_stack: false, out List<PrimitiveGeomNode> previewedNodes);
            // Null is returned if the action produced no pile preview node.
            return previewedNodes.OfType<PreviewEditImportedPileGeometryNode>().FirstOrDefault();
        }

        /// <summary>
        /// Applies the selected property to the preview geometry (updates preview node in place).
        /// </summary>
        /// <param name="value">Property to apply (typically PFPData from the library).</param>
        protected override void ApplyProperty(PropertyData value)
        {
            // Values other than PFP are ignored and the preview keeps its current property.
            if (value is not PFPData pfpData)
            {
                return;
            }

            // Before the first preview is created there is no node to update, so the change is
            // dropped.
            if (_previewNode is not PreviewEditImportedPileGeometryNode pileNode)
            {
                return;
            }

            // The preview's cloned property is changed in place; the bound node's property is not
            // touched.
            pileNode.PreviewPileProperty.ImportedPileData = pfpData;
        }

        /// <summary>
        /// Creates instance of EditImportedPilesPreviewer
        /// </summary>
        /// <param name="proj">Project (provides temporary geometry).</param>
        /// <param name="node">The node to preview edits for.</param>
        /// <returns>A new EditImportedPilesPreviewer.</returns>
        public static LORRAVIA.ImportStructuralElementsFromCSV.EditImportedLineSegmentStructuralElementPreviewer CreatePreviewer(ICAD3DProject proj, ImportedPileGeometryNode node)
        {
            var tempGeom = proj.GeomGraph.TemporaryGeom;
            // Cloning keeps preview changes off the node's real property.
            var previewProperty = (ImportedPileProperty)node.Property.Clone();
            return new EditImportedPilesPreviewer(tempGeom, node.GeometryDataList, previewProperty, node);
        }
    }
}
