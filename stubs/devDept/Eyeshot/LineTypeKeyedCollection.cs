// Stand-in for devDept.Eyeshot.LineTypeKeyedCollection (outside library not served by any registry): the line types (dash patterns) of a viewport control, keyed by name.
using System.Collections.ObjectModel;

namespace devDept.Eyeshot
{

    public class LineTypeKeyedCollection : KeyedCollection<string, LinePattern>
    {
        protected override string GetKeyForItem(LinePattern item)
        {
            return item.Name;
        }

        /// <summary>Adds a line type of the given name and dash pattern.</summary>
        public void Add(string name, float[] pattern)
        {
            Add(new LinePattern(name, pattern));
        }

        /// <summary>Adds the line type unless one of that name is already held; tells whether it was added.</summary>
        public bool TryAdd(LinePattern item)
        {
            if (Contains(item.Name))
                return false;
            Add(item);
            return true;
        }
    }
}
