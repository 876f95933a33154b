/*
 * Base for preview actions that draw into a TemporaryGeometry. The constructor stores the
 * geometry, exposes its GeometryPool as the node pool and records the selectable flag. Undo always
 * throws, so subclasses supply only Do.
 */
using EntityOperators;
using System.Collections.Generic;
using System.Windows;

namespace LORRAVIA
{
    public abstract class CustomPreviewTemporaryGeometryAction : UndoableAction, INodesPoolForTemporaryGeometry
    {
        protected TemporaryGeometry _tempGeom;
        protected bool _previewSelectable = true;

        protected CustomPreviewTemporaryGeometryAction(string name, TemporaryGeometry tempGeometry, bool previewSelectable) : base(name)
        {
            _tempGeom = tempGeometry;
            // This is the same list object as tempGeometry.GeometryPool, so nodes added through
            // NodesPool land in that pool too.
            NodesPool = tempGeometry.GeometryPool;
            _previewSelectable = previewSelectable;
            Affects.Add("Mesh", false);
            Affects.Add("Results", false);
        }

        public List<PrimitiveGeomNode> NodesPool { get; private set; }

        /// <summary>
        /// A preview has no independent Undo semantics: it is never placed on an undo stack.
        /// </summary>
        public override bool Undo()
        {
            throw new System.NotSupportedException();
        }
    }
}
