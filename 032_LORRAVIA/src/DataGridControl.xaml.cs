using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
    public partial class DataGridControl : UserControl
    {
        #region Members
        int NumOfColumns;
        string[] ColumnNames;
        #endregion Members

        // This UserControl is used as a wrapper around RFCDataGrid.
        // Its main use is in containing the auto generation logic.
        public DataGridControl(System.Object dataContext, int numOfColumns, string[] column_names = null)
        {
            InitializeComponent();
            DataContext = dataContext;
            NumOfColumns = numOfColumns;
            ColumnNames = column_names;
        }

        public void UpdateColumnInfo(int numOfColumns, string[] column_names)
        {
            NumOfColumns = numOfColumns;
            ColumnNames = column_names;
        }

        private void DataGridElement_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // This function is called for each property of the items in the data grid.
            //
            // This function changes the column name and order so that:
            //   - Only the required amount of columns out of the dataGrid spawns in the grid
            //   - The order of the columns corresponds to the index in the property name ("dat<index>").
            //   - Uses the index as the column name in case the headers are not provided
            //   - Otherwise inserts the column name provided from the user String[] column_names
            string s = e.Column.Header.ToString().TrimStart(new char[] { 'd', 'a', 't' });

            int index;

            if (int.TryParse(s, out index))
            {
                // Columns whose index is beyond NumOfColumns are not generated, which limits the
                // grid to the requested number of columns.
                if (NumOfColumns >= index)
                {
                    // Indices parsed from property names are one-based. Index 2 takes
                    // ColumnNames[1] as its header and display position 1. ColumnNames must hold
                    // at least NumOfColumns entries.
                    e.Column.Header = (ColumnNames == null ? index.ToString() : ColumnNames[index - 1]);
                    e.Column.DisplayIndex = index - 1;
                    e.Cancel = false;
                }
                else
                {
                    e.Cancel = true;
                }
            }
            else
            {
                // Properties whose name does not end in a number are never shown.
                e.Cancel = true;
            }
        }  
    }
}
