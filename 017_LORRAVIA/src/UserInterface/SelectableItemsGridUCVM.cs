using System;
using System.Windows.Input;

namespace LORRAVIA.UserInterface
{
    /// <summary>
    /// This is a class built for a specific UserControl that creates a GridControl view with selected entries, and a search bar
    /// which both filters against the user control data, and controls how many items are displayed within the grid control.
    /// This UserControl is built for any combination of multi-selection "Select All" and "Select Nothing" functionalities as well as its corresponding View Model.
    /// </summary>
    public abstract class SelectableItemsGridUCVM : GenericViewModel.DialogViewModelBase
    {
        /// <summary>
        /// These define the types of modifications that can be done when changing the selection.
        /// </summary>
        [Flags]
        public enum SelectionModifier
        {
            /// <summary>
            /// Each value is a distinct bit so that modifiers can be combined. For example,
            /// TOGGLE_ITEM | ALL_ITEMS_BETWEEN is 3. Test a flag with a bitwise AND rather than ==.
            /// NONE is the zero, no-modifier state.
            /// </summary>
            NONE = 0,
            TOGGLE_ITEM = 0x1,
            ALL_ITEMS_BETWEEN = 0x2,
            SELECT_ALL = 0x4,
            DESELECT_ALL = 0x8
        }

        #region Constructor(s)
        /// <summary>
        /// Default Constructor.  This is set up initially so that it is not tied to any particular selectable item type, as long as it conforms to the interfaces specified.
        /// This should be initialized later, though, to the set of objects tied by the model being viewed.
        /// </summary>
        protected SelectableItemsGridUCVM () : base ()
        {
        }
        #endregion //Constructor(s)

        #region Public Commands
        /// <summary>
        /// This command selects all indices in the table (under the view, which may be filtered).
        /// </summary>
        public ICommand SelectAllCommand { get; protected set; }

        private bool _isSelectingAll;

        /// <summary>
        /// Indicates whether we are currently having all items selected at the moment.
        /// </summary>
        public bool IsSelectingAll
        {
            get
            {
                return ( _isSelectingAll );
            }
            protected set
            {
                // Notifies only on a real change, so setting the same value again raises no
                // PropertyChanged.
                if ( _isSelectingAll != value )
                {
                    _isSelectingAll = value;
                    // The string must match the property name, or bindings to it will not refresh.
                    NotifyPropertyChanged ( "IsSelectingAll" );
                }
            }
        }

        /// <summary>
        /// This command deselects all indices in the table (under the view, which may be filtered).
        /// </summary>
        public ICommand SelectNoneCommand { get; protected set; }

        private bool _isDeselectingAll;

        /// <summary>
        /// Indicates whether we are currently deselecting all at the moment.
        /// </summary>
        public bool IsDeselectingAll
        {
            get
            {
                return ( _isDeselectingAll );
            }
            protected set
            {
                if ( _isDeselectingAll != value )
                {
                    _isDeselectingAll = value;
                    NotifyPropertyChanged ( "IsDeselectingAll" );
                }
            }
        }

        private SelectionModifier _currentSelectionModifier;

        /// <summary>
        /// Indicates the current selection modifier state.
        /// </summary>
        public SelectionModifier CurrentSelectionModifier
        {
            get
            {
                return ( _currentSelectionModifier );
            }
            // Unlike the two flags above, this setter is public, so callers outside the class can
            // change the modifier directly.
            set
            {
                if ( _currentSelectionModifier != value )
                {
                    _currentSelectionModifier = value;
                    // As above, the name passed must match the property for bound views to update.
                    NotifyPropertyChanged ( "CurrentSelectionModifier" );
                }
            }
        }
        #endregion //Public Commands
    }
}
