namespace LORRAVIA.Piles
{
    public class PreviewEditImportedPileGeometryNode : PreviewEditLineSegmentStructuralElementGeometryNode, INonMeshableGeometryNode, ITaggable
    {
        /// <summary>
        /// Preview-side property, kept apart from the bound node's own Property.
        /// </summary>
        public ImportedPileProperty PreviewPileProperty { get; }
    }
}
