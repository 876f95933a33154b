using System.Collections.Generic;

namespace CADModelSpace
{
    /// <summary>
    /// The undo and redo history of a model space. Adding a step forgets the undone steps.
    /// </summary>
    public class UndoRedoStack
    {
        private readonly Stack<UndoRedoCommandItem> _undo;
        private readonly Stack<UndoRedoCommandItem> _redo;

        /// <summary>
        /// Starts from the given stacks (kept, not copied); a null stack starts empty.
        /// </summary>
        public UndoRedoStack(Stack<UndoRedoCommandItem> undo, Stack<UndoRedoCommandItem> redo)
        {
            _undo = undo ?? new Stack<UndoRedoCommandItem>();
            _redo = redo ?? new Stack<UndoRedoCommandItem>();
        }

        public void Add(UndoRedoCommandItem item)
        {
            if (item == null)
            {
                return;
            }
            _undo.Push(item);
            _redo.Clear();
        }

        public bool CanUndo()
        {
            return _undo.Count > 0;
        }

        public bool CanRedo()
        {
            return _redo.Count > 0;
        }

        public void Undo()
        {
            if (!CanUndo())
            {
                return;
            }
            var item = _undo.Pop();
            item.Command?.Undo(item.Parameter);
            _redo.Push(item);
        }

        public void Redo()
        {
            if (!CanRedo())
            {
                return;
            }
            var item = _redo.Pop();
            item.Command?.Redo(item.Parameter);
            _undo.Push(item);
        }

        public void Clear()
        {
            _undo.Clear();
            _redo.Clear();
        }
    }
}
