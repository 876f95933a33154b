/*
 * Tree items that set selection on themselves recursively and expose their selectable children.
 */
using System.Collections.Generic;

namespace LORRAVIA
{
    public interface ITreeMultiSelectableItem
    {
        void SetIsSelectedRecursively(bool val);
        IEnumerable<ITreeMultiSelectableItem> selectable_children{ get; }
    }
}
