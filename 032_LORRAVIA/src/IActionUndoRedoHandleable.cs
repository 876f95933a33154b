/*
 * Lets a component claim an executed undoable action and handle it for a project.
 */
namespace LORRAVIA  
{
    public interface IActionUndoRedoHandleable
    {
        bool Handleable(CAD3DProject proj, UndoableAction action, string actionType);
        void HandleActionExecuted(CAD3DProject proj, UndoableAction action, string actionType);
    }
}
