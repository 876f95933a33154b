/*
 * Action that, when run, builds a single preview node holding all the given line segment entries
 * for one structural element type. It then registers that node in the temporary geometry's preview
 * list and in the nodes pool.
 */
using System;
using System.Runtime.CompilerServices;

namespace LORRAVIA
{
    public class PreviewLineSegmentStructuralElementAction : CustomPreviewTemporaryGeometryAction
    {
        private readonly PreviewLineSegmentEntry[] _entries;
        private readonly LineSegmentStructuralElementForImport _structuralElementType;

        public PreviewLineSegmentStructuralElementAction(TemporaryGeometry tempGeom, PreviewLineSegmentEntry[] entries, bool previewSelectable, LineSegmentStructuralElementForImport structuralElementType) 
            : base("PreviewLineSegmentStructuralElement", tempGeom, previewSelectable)
        {
            // The array is stored as given, with no null check; the node constructor later skips
            // null slots and treats a null array as empty.
            _entries = entries;
            _structuralElementType = structuralElementType;
        }

        public override bool Do()
        {
            var graph = _tempGeom.PreviewManager.Graph;
            // The name is built from the enum member's name, giving Imported <type> Preview.
            string lineSgmtName = "Imported " + _structuralElementType.ToString() + " Preview";

            var newNode = new PreviewLineSegmentStructuralElementGeometryNode(
                uid: Guid.NewGuid().ToString(),
                name: lineSgmtName,
                structuralElementType: _structuralElementType,
                entries: _entries,
                label: null,
                graph: graph,
                requiresSubEntities: false,
                initializeLater: false
            );

            // The selectable role is used only if previewSelectable was set.
            newNode.Role = _previewSelectable ? CAD3DGraph.PREVIEW_ROLE_SELECTABLE : CAD3DGraph.PREVIEW_ROLE;

            _tempGeom.CurrentPreviewList.Add(newNode);
            NodesPool.Add(newNode);
            _tempGeom.CurrentPreviewList.FinalizeCollection();

            return true;
        }
    }
}
