using System.Collections.Generic;

namespace LORRAVIA.Bolts
{
    public class PreviewEditImportedBoltsAction : CustomPreviewTemporaryGeometryAction
    {
        private readonly IEnumerable<ImportedBoltGeometryData> _boltEntries;
        private readonly ImportedBoltProperty _boltProp;
        private readonly ImportedBoltGeometryNode _boltNodeToEdit;

        private const string NAME = "Edit Imported Bolt Preview";
        public PreviewEditImportedBoltsAction(TemporaryGeometry tempGeometry, IEnumerable<ImportedBoltGeometryData> boltEntries, ImportedBoltProperty boltProp, ImportedBoltGeometryNode boltNodeToEdit, bool previewSelectable) : base("PreviewEditImportedBolts", tempGeometry, previewSelectable)
        {
            // All three inputs are required because the preview node is built from them when Do
            // runs.
            _boltEntries = boltEntries ?? throw new System.ArgumentNullException(nameof(boltEntries));
            _boltProp = boltProp ?? throw new System.ArgumentNullException(nameof(boltProp));
            _boltNodeToEdit = boltNodeToEdit ?? throw new System.ArgumentNullException(nameof(boltNodeToEdit));
        }

        public override bool Do()
        {
            var graph = _tempGeom.PreviewManager.Graph;

            // Each Do creates a new node with a fresh GUID, so repeated previews never share a
            // UID.
            var node = new PreviewEditImportedBoltsGeometryNode(System.Guid.NewGuid().ToString(), NAME, _boltEntries, _boltProp, _boltNodeToEdit,
                null, graph, false, false);
            node.Role = _previewSelectable ? CAD3DGraph.PREVIEW_ROLE_SELECTABLE : CAD3DGraph.PREVIEW_ROLE;

            _tempGeom.CurrentPreviewList.Add(node);
            NodesPool.Add(node);
            // The collection is finalized only after the node is also registered in NodesPool.
            _tempGeom.CurrentPreviewList.FinalizeCollection();
            return true;
        }
    }
}
