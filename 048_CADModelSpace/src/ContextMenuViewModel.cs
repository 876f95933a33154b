/*
 * Holds the ordered entries for the CAD context menu. ContextMenuItem objects and private
 * Separator markers are mixed in one ObservableCollection, so a bound view updates as entries are
 * added, inserted, removed or cleared.
 */
using LORRAVIA;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CADModelSpace
{
    public class ContextMenuViewModel : PropertyChangedRaiser
    {
        #region inner classes

        class Separator
        {
            public Separator() { }
        }

        #endregion

        #region Constructors

        public ContextMenuViewModel()
        {
            Name = "";
            Commands = new ObservableCollection<object>();
        }
        #endregion


        #region functions

        public void AddItem( ContextMenuItem c )
        {
            Commands.Add( c );
        }
        public void AddSeparator()
        {
            Commands.Add( new Separator() );
        }

        /// <summary>
        /// Inserts at index i, which must lie between 0 and the current count; otherwise
        /// ObservableCollection throws ArgumentOutOfRangeException.
        /// </summary>
        public void InsertItem( ContextMenuItem c, int i )
        {
            Commands.Insert( i, c );
        }
        /// <summary>
        /// Removing an item that is not in the list leaves the collection unchanged.
        /// </summary>
        public void RemoveItem( ContextMenuItem c )
        {
            Commands.Remove( c );
        }
        public void Clear()
        {
            Commands.Clear();
        }
        #endregion

        // Items can be ContextMenuItem or separators
        public virtual string Name { get; }
        public virtual ObservableCollection<object> Commands { get; }
    }

}
