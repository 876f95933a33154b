/*
 * Lets the user either save a given colour list as a new custom colour table or choose one of the
 * existing custom tables, and leaves the result in ColourTable and isNewTable. The dropdown lists
 * copies of the custom tables from the supplied list. The entry whose name matches the incoming
 * table, ignoring case, is shown with a " [Current]" suffix, which is removed again on OK. OK
 * validates first, then builds or selects the table, then calls the base handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Collections.ObjectModel;
using LORRAVIA.UserInterface;
using LORRAVIA;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for EditColoursWindow.xaml
    /// </summary>
    public partial class EditColoursWindow : ModelessWindow
    {
        private string currentTableName;
        private int currentTableIndex;
        private ObservableCollection<ColourTable> _formatList;
        private List<Color> _colourList;
        private ObservableCollection<ColourTable> _customFormatList;
        public bool isNewTable;
        private ColourTable _colourTable;

        
        public EditColoursWindow(Window parent, List<Color> colourList, ObservableCollection<ColourTable> autoFormatList, ColourTable colourTable)
            : base(parent, true)
        {
            // Copies the supplied collection, so entries added here do not change the caller's
            // collection.
            _formatList = new ObservableCollection<ColourTable>(autoFormatList);
            _colourList = colourList;
            _colourTable = new ColourTable(colourTable);
            DataContext = this;
            InitializeComponent();
            // Runs after InitializeComponent, because it refreshes tableComboBox's binding.
            populateList();
            getCurrentTable();
            this.newColourTableNameButton.IsChecked = true;
        }

        public ObservableCollection<ColourTable> CustomFormatList
        {
            get { return _customFormatList; }
            private set { _customFormatList = value; }
        }

        public ColourTable ColourTable
        {
            get { return _colourTable; }
            set
            {
                _colourTable = value;
            }
        }

        private void populateList()
        {   
            _customFormatList = new ObservableCollection<ColourTable>();
            foreach(ColourTable ct in _formatList)
            {
                if (ct.IsCustomColourTable)
                {
                    _customFormatList.Add(new ColourTable(ct));
                }
            }
            // _customFormatList was replaced through the field without change notification, so the
            // ItemsSource binding is pushed to the combo box by hand.
            tableComboBox.GetBindingExpression(ComboBox.ItemsSourceProperty).UpdateTarget();
        }

        private void getCurrentTable()
        {
            // With no custom tables, a placeholder named "None Available" with index -1 is shown;
            // ValidateParameters rejects picking it through that negative index.
            if(_customFormatList.Count == 0)
            {
                ColourTable d = new ColourTable(ColourTable.BuiltInTable.SudburyPGM);
                d.CustomColourTableIndex = -1;
                d.Name = "None Available";
                _customFormatList.Add(d);
                this.tableComboBox.SelectedIndex = 0;
                return;
            }

            // currentTableName keeps the unsuffixed name of the matched table for createNewTable.
            // For example, an incoming table "Rock" matches "rock", which is then shown as "rock
            // [Current]". With no match, currentTableName holds the last table's name.
            for (int i = 0; i < _customFormatList.Count; i++)
            {
                currentTableName = _customFormatList[i].Name;
                if (currentTableName.Equals(_colourTable.Name, StringComparison.OrdinalIgnoreCase))
                {
                    _customFormatList[i].Name = _customFormatList[i].Name + " [Current]";
                    tableComboBox.SelectedIndex = i;
                    currentTableIndex = i;
                    break;
                }
            }

            // When no name matched, the selection falls back to the first entry.
            if (tableComboBox.SelectedIndex < 0)
            {
                tableComboBox.SelectedIndex = 0;
            }
        }

        public void OnSelectedTableChanged(object sender, SelectionChangedEventArgs args)
        {
            updateCurrentColourTable();
        }

        private void updateCurrentColourTable()
        {
            // A null selection keeps the previous _colourTable.
            if (this.tableComboBox.SelectedItem != null)
            {
                ColourTable temp = (ColourTable)this.tableComboBox.SelectedItem;
                _colourTable = temp;
            }
        }

        protected override bool ValidateParameters()
        {
            if (newColourTableNameButton.IsChecked == true)
            {
                foreach (ColourTable ct in _formatList)
                {
                    // Names are compared trimmed and case-insensitively against every table in
                    // _formatList, built-in ones included, so " Ocean " clashes with "ocean".
                    if (ct.Name.Trim().Equals(newColourTable.Text.Trim(), StringComparison.OrdinalIgnoreCase))
                    {
                        MessageBox.Show("Please pick a name different from one of the tables");
                        return false;
                    }
                }
            }
            else if(existingColourTableButton.IsChecked == true)
            {
                // Catches the "None Available" placeholder.
                if (_colourTable.CustomColourTableIndex < 0)
                {
                    MessageBox.Show("Invalid table, please create a new table");
                    return false;
                }
            }

            return base.ValidateParameters();
        }

        private void createNewTable()
        {
            // The new table reuses the _colourTable object. It is renamed, given the next free
            // custom index, and refilled in order from _colourList. The same colours go into both
            // Table and SelectedCustomColours.
            if (newColourTableNameButton.IsChecked == true)
            {
                isNewTable = true;                
                _colourTable.Name = this.newColourTable.Text;
                _colourTable.ColourSource = ColourTable.ColourTableSource.Custom;
                _colourTable.IsCustomColourTable = true;
                _colourTable.CustomColourTableIndex = getNewCustomIndex();
                _colourTable.Table.Clear();
                _colourTable.SelectedCustomColours = new ObservableCollection<Color>();

                foreach(Color c in _colourList)
                {
                    _colourTable.Table.Add(c);
                    _colourTable.SelectedCustomColours.Add(c);
                }
            }
            else if(existingColourTableButton.IsChecked == true)
            {
                updateCurrentColourTable();

                // Restores the name saved by getCurrentTable, for example "rock [Current]" back to
                // "rock".
                if (_colourTable.Name.Contains("[Current]"))
                {
                    _colourTable.Name = currentTableName;
                }

                _colourTable.ColourSource = ColourTable.ColourTableSource.Custom;
                isNewTable = false;
            }
        }

        /// <summary>
        /// Returns one more than the largest CustomColourTableIndex among custom entries. With
        /// indices 2 and 5 it returns 6; with no index above 0 it returns 1.
        /// </summary>
        private int getNewCustomIndex()
        {
            //find the largest index and then return a number 1 higher
            int ii = 0;
            foreach (ColourTable ct in _customFormatList)
            {
                if (ct.IsCustomColourTable)
                {
                    if (ct.CustomColourTableIndex > ii)
                    {
                        ii = ct.CustomColourTableIndex;
                    }
                }
            }
            ii++;
            return ii;
        }

        public override void okayButtonHandler(object sender, RoutedEventArgs args)
        {
            // Failed validation returns before createNewTable, so nothing is changed and the
            // window stays open.
            if (ValidateParameters())
            {
                createNewTable();
                base.okayButtonHandler(sender, args);
            }
        }

        public override void cancelButtonHandler(object sender, RoutedEventArgs args)
        {
            base.cancelButtonHandler(sender, args);
        }
    }
}
