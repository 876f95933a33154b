// Stand-in for devDept.Eyeshot.MaterialKeyedCollection (outside library not served by any registry): the materials of a viewport control, keyed by name.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using devDept.Graphics;

namespace devDept.Eyeshot
{

    public class MaterialKeyedCollection : KeyedCollection<string, Material>
    {
        public MaterialKeyedCollection()
    {
    }

    public MaterialKeyedCollection(IEnumerable<Material> items)
    {
        AddRange(items);
    }

    protected override string GetKeyForItem(Material item)
        {
            return item.Name;
        }

        public bool TryGetValue(string name, out Material material)
        {
            if (name != null && Contains(name))
            {
                material = this[name];
                return true;
            }
            material = null;
            return false;
        }

        /// <summary>Adds the material, replacing any material of the same name.</summary>
        public void AddOrReplace(Material item)
        {
            Remove(item.Name);
            Add(item);
        }

        /// <summary>Adds the material unless one of that name is already held; tells whether it was added.</summary>
        public bool TryAdd(Material item)
        {
            if (Contains(item.Name))
                return false;
            Add(item);
            return true;
        }

        /// <summary>Removes the material; tells whether it was held.</summary>
    public bool TryRemove(Material item)
    {
        return Remove(item);
    }

    public void AddRange(IEnumerable<Material> items)
        {
            foreach (Material item in items)
                Add(item);
        }
    }
}
