using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;

namespace LORRAVIA.Bolts
{
    public class PreviewImportedBoltsAction : CustomPreviewTemporaryGeometryAction
    {
        private readonly PreviewImportedBoltEntry[] _previewedBoltEntries;
        private const string NAME = "Imported Bolt Preview";
        public PreviewImportedBoltsAction(TemporaryGeometry tempGeometry, PreviewImportedBoltEntry[] previewedBoltEntries, bool previewSelectable) : base("PreviewImportedBolts", tempGeometry, previewSelectable)
        {
            _previewedBoltEntries = previewedBoltEntries;
        }

        public override bool Do()
        {
            var graph = _tempGeom.PreviewManager.Graph;

            var node = new PreviewImportedBoltsGeometryNode(System.Guid.NewGuid().ToString(), NAME, _previewedBoltEntries,
                null, graph, false, false);
            // This check is never true, because a constructor call cannot return null.
            if (node == null)
            {
                return false;
            }

            node.Role = _previewSelectable ? CAD3DGraph.PREVIEW_ROLE_SELECTABLE : CAD3DGraph.PREVIEW_ROLE;

            _tempGeom.CurrentPreviewList.Add(node);
            NodesPool.Add(node);
            _tempGeom.CurrentPreviewList.FinalizeCollection();
            return true;
        }
    }
}
