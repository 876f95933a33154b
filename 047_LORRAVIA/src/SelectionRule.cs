/*
 * Abstract contract: given changed selections, return the further selections they imply.
 */
namespace LORRAVIA
{
    public abstract class SelectionRule
    {
        public abstract SelectedPieces GetLinkedSelections(SelectedPieces changedSelections);
    }
}
