using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for ContourOptionColourTable.xaml. This allows the user to access the 
    /// all of the available colour tables stored in the CADProjectViewContext.
    /// </summary>
    public partial class ContourOptionColourTable : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Binding property for getting and setting the current contour range.
        /// </summary>
        public static readonly DependencyProperty CurrentContourRangeProperty =
            DependencyProperty.Register(nameof(CurrentContourRange), typeof(ContourRangeBase), typeof(ContourOptionColourTable));

        /// <summary>
        /// Binding property for getting and setting the colour table list.
        /// </summary>
        public static readonly DependencyProperty AutoFormatListProperty =
            DependencyProperty.Register(nameof(AutoFormatList), typeof(ObservableCollection<ColourTable>), typeof(ContourOptionColourTable));

        /// <summary>
        /// Notify changing of properties in the XAML binding list.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify any observers to changes on property values.
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ContourOptionColourTable()
        {
            InitializeComponent();
            // The control binds to its own properties, so any DataContext set by a parent is
            // replaced.
            DataContext = this;
        }

        /// <summary>
        /// Get, set and listen to changes on the current selected contour range.
        /// </summary>
        public ContourRangeBase CurrentContourRange
        {
            get
            {
                return (ContourRangeBase)GetValue(CurrentContourRangeProperty);
            }
            set
            {
                SetValue(CurrentContourRangeProperty, value);
            }
        }

        /// <summary>
        /// Get, set and listen to changes on the ColourTable versions of all ColourTables that we have.
        /// </summary>
        public ObservableCollection<ColourTable> AutoFormatList
        {
            get
            {
                return (ObservableCollection<ColourTable>)GetValue(AutoFormatListProperty);
            }
            set
            {
                SetValue(AutoFormatListProperty, value);
            }
        }

        /// <summary>
        /// A handler for the event when the user wants to create a new colour table in the <see cref="AutoFormatWindow"/>.
        /// </summary>
        public void newButtonHandler(object sender, RoutedEventArgs e)
        {
            ColourTable referenceFormat;
            // If nothing is selected, the new table is created from a null reference table.
            if (autoFormatComboBox.SelectedItem is ColourTable)
                referenceFormat = (ColourTable)autoFormatComboBox.SelectedItem;
            else
                referenceFormat = null;
            ColourTable format = new ColourTable(referenceFormat);

            AutoFormatWindow dialog = new AutoFormatWindow(ParentWindow, format, AutoFormatList, true);

            // The result is read while the window is closing, through ModelessResult, rather than
            // from the ShowDialog return value.
            dialog.Closing += (object target, CancelEventArgs a) =>
            {
                if ((target as AutoFormatWindow).ModelessResult)
                {
                    autoFormatComboBox.SelectedItem = dialog.ColourTable;
                    CurrentContourRange.ColourTable = dialog.ColourTable;
                }
            };

            dialog.ShowDialog();
        }

        /// <summary>
        /// A handler for the event when the user wants to edit a current colour table in the <see cref="AutoFormatWindow"/>.
        /// </summary>
        public void editButtonHandler(object sender, RoutedEventArgs args)
        {

            ColourTable sel = autoFormatComboBox.SelectedItem as ColourTable;
            // Editing works on a copy, so the selected table changes only when the dialog is
            // accepted. That requires an item to be selected.
            ColourTable format = new ColourTable(sel);
            AutoFormatWindow dialog = new AutoFormatWindow(ParentWindow, format, AutoFormatList, false);

            dialog.Closing += (object target, CancelEventArgs a) =>
            {
                if ((target as AutoFormatWindow).ModelessResult)
                {
                    sel.copyFrom(dialog.ColourTable);
                    // The accepted values are copied into the range's own ColourTable instance
                    // rather than replacing the reference to it.
                    CurrentContourRange.ColourTable.copyFrom(sel);
                }
            };

            dialog.ShowDialog();
        }

        /// <summary>
        /// A handler for the event when the user wants to delete a current colour table. Removes it from the list, and sets
        /// the selected index to the default one.
        /// </summary>
        public void deleteButtonHandler(object sender, RoutedEventArgs args)
        {
            // The selection moves to index 0 before removal, so the combo never points at the
            // removed item. If index 0 itself is deleted, the selection moves to the item that
            // shifts into that position.
            int selected = autoFormatComboBox.SelectedIndex;
            autoFormatComboBox.SelectedIndex = 0;
            // With no selection, SelectedIndex is -1 and RemoveAt throws.
            AutoFormatList.RemoveAt(selected);
        }

        /// <summary>
        /// The method that gets executed when the "Apply" button gets pressed. To use this, set this method to an instance of this class that you
        /// use. You define what this button click will do in the the right click held by whatever interaction this method is being used by.
        /// </summary>
        public EventHandler ApplyAllAction { get; set; }

        /// <summary>
        /// What to do when the "Apply" button gets clicked.
        /// </summary>
        public void applyAllHandler(object sender, RoutedEventArgs args)
        {
            ApplyAllAction?.Invoke(sender, args);
        }

        /// <summary>
        /// Is the checkbox ticked or not, which controls whether the colour order is reversed
        /// </summary>
        public bool ReverseColours
        {
            get
            {
                // This reads and writes the current range's table directly, so CurrentContourRange
                // must be set before the checkbox binds.
                return CurrentContourRange.ColourTable.ReverseColours;
            }
            set
            {
                if (CurrentContourRange.ColourTable.ReverseColours != value)
                {
                    CurrentContourRange.ColourTable.ReverseColours = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Are we showing the checkbox for ReverseColours (which is false when the table drop down is a "Table" type or "System Colours" type).
        /// </summary>
        private bool _showReverseColours;
        public bool ShowReverseColours
        {
            get
            {
                return _showReverseColours;
            }
            set
            {
                if (_showReverseColours != value)
                {
                    _showReverseColours = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Get the parent window. This is interesting, in that since this class is technically independent of whatever
        /// class you might wish to use it in, its really just a view thats encapsulating two "models": The <see cref="AutoFormatList"/>
        /// and <see cref="CurrentContourRange"/>, and a controller (<see cref="newButtonHandler"/>, <see cref="editButtonHandler"/> and 
        /// <see cref="deleteButtonHandler"/> controller methods. Thus we find the parent window of the thing we used this class in to give us access to operations
        /// on the model it'll be needing in various situations.
        /// </summary>
        public Window ParentWindow
        {
            get
            {
                DependencyObject p = Parent;
                // The walk up the logical tree stops only at a Window. If the control has no
                // Window ancestor, p becomes null and GetParent throws.
                while (!(p is Window))
                {
                    p = LogicalTreeHelper.GetParent(p);
                }
                return p as Window;
            }
        }

        /// <summary>
        /// Event for changing the colour combo box. We set the ColourTable values once selection changes.
        /// </summary>
        private void OnColourTableSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ColourTable selectedComboTable = autoFormatComboBox?.SelectedItem as ColourTable;
            // The reverse checkbox is hidden for the SystemColour and Inpressed built-in tables,
            // and for tables that are not custom. If nothing is selected, the checkbox stays
            // visible.
            ShowReverseColours = (autoFormatComboBox?.SelectedItem as ColourTable)?.BuiltinTable != ColourTable.BuiltInTable.SystemColour && (autoFormatComboBox?.SelectedItem as ColourTable)?.BuiltinTable != ColourTable.BuiltInTable.Inpressed && ((autoFormatComboBox?.SelectedItem as ColourTable)?.IsCustomColourTable ?? true);
            // The selected table's values are copied into the range's existing table instance
            // rather than replacing it. Afterwards the checkbox is refreshed, because
            // ReverseColours may have changed through the copy.
            CurrentContourRange.ColourTable.copyFrom(selectedComboTable);
            NotifyPropertyChanged(nameof(ReverseColours));
        }
    }
}
