using System.Collections.ObjectModel;
using LORRAVIA.GenericViewModel;

namespace LORRAVIA.CSVControls
{
    /// <summary>
    /// The rows the CSV importer previews and the names of the columns the user assigns to file
    /// columns.
    /// </summary>
    public class DataGridControlVM : ViewModelBase
    {
        private int _numOfColumns;

        public DataGridControlVM(string[] columnNames)
        {
            ColumnNames = columnNames ?? new string[0];
            DataGridSource = new ObservableCollection<CSVRow>();
        }

        /// <summary>
        /// The names the importer maps to file columns, in the order asked for.
        /// </summary>
        public string[] ColumnNames { get; }

        /// <summary>
        /// The rows read from the start row on, up to the importer's preview limit.
        /// </summary>
        public ObservableCollection<CSVRow> DataGridSource { get; }

        /// <summary>
        /// The number of columns of the widest row read.
        /// </summary>
        public int NumOfColumns
        {
            get => _numOfColumns;
            set => _set_field_and_notify_if_changed(ref _numOfColumns, value);
        }
    }
}
