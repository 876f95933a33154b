// Stand-in for devDept.Eyeshot.LayerKeyedCollection (outside library not served by any registry): the layers of a viewport control, keyed by name.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace devDept.Eyeshot
{

    public class LayerKeyedCollection : KeyedCollection<string, Layer>
    {
        protected override string GetKeyForItem(Layer item)
        {
            return item.GetKey();
        }

        /// <summary>Adds a layer of the given name and colour.</summary>
    public void Add(string name, Color color)
    {
        Add(new Layer(name, color));
    }

    /// <summary>Adds a layer of the given name and colour, shown or hidden.</summary>
    public void Add(string name, Color color, bool visible)
    {
        Add(new Layer(name, color) { Visible = visible });
    }

    public void AddRange(IEnumerable<Layer> layers)
    {
        foreach (Layer layer in layers)
            Add(layer);
    }

    /// <summary>Makes the named layer visible.</summary>
    public void TurnOn(string name)
    {
        this[name].Visible = true;
    }

    /// <summary>Hides the named layer.</summary>
    public void TurnOff(string name)
    {
        this[name].Visible = false;
    }

    /// <summary>Adds the layer unless one of that name is already held; tells whether it was added.</summary>
        public bool TryAdd(Layer item)
        {
            if (Contains(GetKeyForItem(item)))
                return false;
            Add(item);
            return true;
        }
    }
}
