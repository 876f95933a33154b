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

        /// <summary>
        /// Hooked to the project's undo manager: tells each handler that can handle it about an
        /// action done, undone or redone ("DoAction", "UndoAction" or "RedoAction").
        /// </summary>
        public void OnActionExecuted(object sender, PropertyChangedExtendedEventArgs args)
        {
            string actionType = args.PropertyName;
            if (actionType != "DoAction" && actionType != "UndoAction" && actionType != "RedoAction")
                return;
            if (!(args.NewValue is UndoableAction action))
                return;
            // A copy, so a handler may register or unregister handlers while it runs.
            foreach (var handler in new List<IActionUndoRedoHandleable>(_handlers))
            {
                if (handler.Handleable(_proj, action, actionType))
                    handler.HandleActionExecuted(_proj, action, actionType);
            }
        }

        private HashSet<IActionUndoRedoHandleable> _handlers = new HashSet<IActionUndoRedoHandleable>();
    }
}
