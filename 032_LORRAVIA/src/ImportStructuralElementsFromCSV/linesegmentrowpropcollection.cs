using System;
using System.Collections.ObjectModel;

namespace LORRAVIA.ImportStructuralElementsFromCSV
{
    /// <summary>
    /// A collection of row properties that will be deserialized and converted as Line Segments
    /// The type of row should be consistent for the whole collection.
    /// </summary>
    public class LineSegmentRowPropCollection : ObservableCollection<LineSegmentRowProp>
    {
        /// <summary>
        /// Fixed by the first item added and never reset, even after the collection is emptied.
        /// </summary>
        private Type _rowType;

        /// <inheritdoc/>
        public new void Add(LineSegmentRowProp item)
        {
            // Null items are skipped silently.
            Type itemType = item?.GetType();
            if (itemType == null)
                return;

            if (_rowType == null || _rowType == itemType)
            {
                if (_rowType == null)
                    _rowType = itemType;
                base.Add(item);
            }
            else
            {
                // Once a row type is set, an item of any other exact runtime type is refused,
                // subclasses included.
                throw new ArgumentException("Mixing row types is not allowed.");
            }
        }
    }
}
