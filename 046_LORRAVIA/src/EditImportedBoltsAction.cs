using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// A controller action that handles the procedure of editing against the imported bolt grids
    /// Sub actions are added as its PreActions 
    /// </summary>
    public class EditImportedBoltsAction : UndoableAction
    {
        public EditImportedBoltsAction(IEnumerable<EditSingleImportedBoltsAction> editActions, 
                                       IEnumerable<AddImportedBoltsAction> addBoltsActions,
                                       IEnumerable<DeleteImportBoltsAction> deleteBoltsActions) 
            : base("Edit Imported Bolts")
        {
            // Sub-actions run as PreActions in this order: edits, then adds, then deletes. Null or
            // empty groups are skipped.
            if (editActions != null && editActions.Any()) PreActions.AddRange(editActions);
            if (addBoltsActions != null && addBoltsActions.Any()) PreActions.AddRange(addBoltsActions);
            if (deleteBoltsActions != null && deleteBoltsActions.Any()) PreActions.AddRange(deleteBoltsActions);

            Affects.Add("Mesh", false);
            Affects.Add("Results", false);
        }

        /// <summary>
        /// All of the work is done by the PreActions, so this step always succeeds.
        /// </summary>
        public override bool Do()
        {
            return true;
        }

        public override bool Undo()
        {
            return true;
        }
    }
}
