using System.Collections.Generic;
using System.Linq;
using LORRAVIA;

namespace Tooler.Utils
{
    /// <summary>
    /// The working copy of a property library that a tool edits: the tool looks its properties up
    /// by ID and takes the library back as a whole after the property dialog has edited it.
    /// </summary>
    public class PropertyLibraryModel
    {
        private List<PropertyData> _Items;

        public PropertyLibraryModel(IEnumerable<PropertyData> items)
        {
            _Items = items == null ? new List<PropertyData>() : items.ToList();
        }

        public IReadOnlyList<PropertyData> Items { get { return _Items.AsReadOnly(); } }

        /// <summary>
        /// The property with the given ID, when there is one of type T; otherwise false and null.
        /// </summary>
        public bool GetProperty<T>(string id, out T prop) where T : PropertyData
        {
            prop = _Items.FirstOrDefault(p => p.ID == id) as T;
            return prop != null;
        }

        public void AddPropertyData(PropertyData p)
        {
            _Items.Add(p);
        }

        public void Replace(IEnumerable<PropertyData> items)
        {
            _Items = items.ToList();
        }

        /// <summary>
        /// Compares the library with the given items by ID: <paramref name="addto"/> gets the
        /// library's properties the items no longer hold, <paramref name="rmfrom"/> the items the
        /// library does not hold yet. A list kept equal to the library is brought up to date by
        /// removing the first and adding the second.
        /// </summary>
        public void GetAddRmItems(IEnumerable<PropertyData> items, out IList<PropertyData> addto, out IList<PropertyData> rmfrom)
        {
            var newIDs = new HashSet<string>(items.Select(p => p.ID));
            var oldIDs = new HashSet<string>(_Items.Select(p => p.ID));

            addto = _Items.Where(p => !newIDs.Contains(p.ID)).ToList();
            rmfrom = items.Where(p => !oldIDs.Contains(p.ID)).ToList();
        }
    }
}
