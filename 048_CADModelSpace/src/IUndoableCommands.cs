/*
 * Contract for publishing undoable commands through an event and reporting undo/redo availability.
 */
using System;

namespace CADModelSpace
{
    public interface IUndoableCommands
    {
        event EventHandler<UndoRedoCommandItem> AddUndoableCommand;
        bool CanActiveOperationUndo { get; }
        bool CanActiveOperationRedo { get; }
    }
}
