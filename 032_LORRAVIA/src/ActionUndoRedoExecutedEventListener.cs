using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// Keeps a set of undo/redo handlers. Null is ignored, and registering the same handler twice
    /// keeps one copy.
    /// </summary>
    public class ActionUndoRedoExecutedEventListener
    {
        CAD3DProject _proj;

        public ActionUndoRedoExecutedEventListener(CAD3DProject proj)
        {
            _proj = proj;
        }

        public void RegisterHandler(IActionUndoRedoHandleable handler)
        {
            if (handler == null)
                return;
            _handlers.Add(handler);
        }

        public void UnRegisterHandler(IActionUndoRedoHandleable handler)
        {
            if (_handlers.Contains(handler))
                _handlers.Remove(handler);
        }

        private HashSet<IActionUndoRedoHandleable> _handlers = new HashSet<IActionUndoRedoHandleable>();
    }
}
