/*
 * Preview node for editing imported piles: it passes the preview property's pile data and staging
 * settings to the shared line-segment edit preview base, and keeps the whole property for later
 * access.
 */
namespace LORRAVIA.Piles
{
    public class PreviewEditImportedPileGeometryNode : PreviewEditLineSegmentStructuralElementGeometryNode, INonMeshableGeometryNode, ITaggable
    {
        public ImportedPileProperty PreviewPileProperty { get; }

        /// <summary>
        /// The property is read with null-conditional access in the base call, so a null property
        /// passes nulls to the base instead of throwing here.
        /// </summary>
        public PreviewEditImportedPileGeometryNode(
            string uid,
            string name,
            System.Collections.Generic.IEnumerable<LineSegmentStructuralElementGeometry> segmentEntries,
            ImportedPileProperty previewPileProperty,
            ImportedPileGeometryNode boundNode,
            LabelModel label,
            CAD3DGraph graph,
            bool requiresSubEntities,
            bool initializeLater)
            : base(
                uid,
                name,
                segmentEntries,
                previewPileProperty?.ImportedPileData,
                boundNode,
                label,
                graph,
                requiresSubEntities,
                initializeLater,
                previewPileProperty?.StagingSettings)
        {
            PreviewPileProperty = previewPileProperty;
        }
    }
}
