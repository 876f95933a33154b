// Stand-in for devDept.Eyeshot.BlockKeyedCollection (outside library not served by any registry): the blocks of a viewport control, keyed by name.
using System.Collections.ObjectModel;

namespace devDept.Eyeshot
{

    public class BlockKeyedCollection : KeyedCollection<string, Block>
    {
        protected override string GetKeyForItem(Block item)
        {
            return item.Name;
        }

        /// <summary>Puts the block in place of the block of the same name.</summary>
    public void ReplaceItem(Block item)
    {
        int index = IndexOf(this[item.Name]);
        SetItem(index, item);
    }

    /// <summary>Removes the block; tells whether it was held.</summary>
    public bool TryRemove(Block item)
    {
        return Remove(item);
    }

    /// <summary>Adds the block, replacing any block of the same name.</summary>
        public void AddOrReplace(Block item)
        {
            Remove(item.Name);
            Add(item);
        }
    }
}
