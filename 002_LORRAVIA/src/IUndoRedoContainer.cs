
namespace LORRAVIA
{
    public interface IUndoRedoContainer
    {
        UndoRedoManager UndoRedoManager { get; }

        /// <summary>
        /// IsModified is write-only; the container can be marked but not read through it.
        /// </summary>
        bool IsModified { set; }
        bool IsNewNoLocation { get; }

        //Save State Unique ID that is set when a save completes.
        string CleanActionID { get; set; }

        void AddPreActions(UndoableAction action);

        void DoPreActions(UndoableAction action);

        void AddPostActions(UndoableAction action);

        void DoPostActions(UndoableAction action);
    }
}
