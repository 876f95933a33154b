using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using LORRAVIA.GenericViewModel;
using LORRAVIA.UserInterface;

namespace LORRAVIA.CSVControls
{
    /// <summary>
    /// The column assignment step of a CSV import: reads a delimited text file from a start row
    /// on, previews its rows, and lets the user assign each asked-for column name to a file column.
    /// Column numbers shown to the user count from 1; GetColumnIndex gives the zero-based index the
    /// CSV readers and CSVRow.row_data use.
    /// </summary>
    public class CSVImporterConstructor : DialogViewModelBase
    {
        #region Static members

        /// <summary>
        /// A validation rule that accepts a cell only when it reads as a number.
        /// </summary>
        public static readonly Predicate<string> DoubleOnlyRule = cell => double.TryParse(cell, out _);

        /// <summary>
        /// The column names of a point import: "X", "Y", "Z" with the length unit in brackets
        /// (e.g. "X (m)"; no brackets for an empty unit), and "Data" after them when a data value
        /// is imported too.
        /// </summary>
        public static string[] GetStandardColumnNames(bool include_data, string unit)
        {
            string suffix = string.IsNullOrEmpty(unit) ? string.Empty : " (" + unit + ")";
            var names = new List<string> { "X" + suffix, "Y" + suffix, "Z" + suffix };
            if (include_data)
            {
                names.Add("Data");
            }
            return names.ToArray();
        }

        #endregion

        #region Fields

        /// <summary>
        /// The file read.
        /// </summary>
        protected readonly string f_name;

        /// <summary>
        /// The names the user assigns to file columns, in the order asked for.
        /// </summary>
        protected readonly string[] columnNames;

        /// <summary>
        /// The one-based file column assigned to each name.
        /// </summary>
        private readonly Dictionary<string, int> _columnSelection = new Dictionary<string, int>();

        /// <summary>
        /// The spin edit of each name while the controls exist.
        /// </summary>
        private readonly Dictionary<string, LORRAVIASpinEdit> _spinEdits = new Dictionary<string, LORRAVIASpinEdit>();

        private int _previewLimit = 100;
        private CSVParserControl _parserControl;
        private DataGridControl _gridControl;

        #endregion

        #region Constructor

        /// <summary>
        /// Reads the file from startRow (one-based) with commas as delimiters and assigns the
        /// names to the first file columns in order.
        /// </summary>
        public CSVImporterConstructor(string filename, int startRow, params string[] column_names)
        {
            f_name = filename;
            columnNames = column_names ?? new string[0];
            csvParserControlVM = new CSVParserControlVM { StartRowValue = startRow };
            dataGridControlVM = new DataGridControlVM(columnNames);

            ReadPreviewRows();
            // Listening first lets a derived importer move the start row while it assigns the
            // columns (e.g. below the header row it finds).
            csvParserControlVM.PropertyChanged += OnParserSettingsChanged;
            set_csv_parser_spin_controls(dataGridControlVM.NumOfColumns);
        }

        #endregion

        #region Properties

        public override string DefaultTitle => "Assign CSV Columns";

        /// <summary>
        /// The delimiter and start row.
        /// </summary>
        public CSVParserControlVM csvParserControlVM { get; }

        /// <summary>
        /// The previewed rows and the names to assign.
        /// </summary>
        public DataGridControlVM dataGridControlVM { get; }

        /// <summary>
        /// Rules every previewed cell of an assigned column must pass before the dialog can be
        /// confirmed.
        /// </summary>
        public List<Predicate<string>> ValidationRules { get; } = new List<Predicate<string>>();

        /// <summary>
        /// The most rows read for the preview (int.MaxValue: all of them).
        /// </summary>
        public int PreviewLimit
        {
            get => _previewLimit;
            set
            {
                if (_previewLimit != value)
                {
                    _previewLimit = value;
                    ReadPreviewRows();
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The characters the file is split on.
        /// </summary>
        public char[] Delimiters => csvParserControlVM.Delimiters;

        /// <summary>
        /// The number of file lines above the start row.
        /// </summary>
        public int RowsToSkip => csvParserControlVM.StartRowValue - 1;

        /// <summary>
        /// The delimiter and start row editor, built by RecreateWindow.
        /// </summary>
        public CSVParserControl ParserControl
        {
            get => _parserControl;
            private set => _set_field_and_notify_if_changed(ref _parserControl, value);
        }

        /// <summary>
        /// The preview grid, built by RecreateWindow.
        /// </summary>
        public DataGridControl GridControl
        {
            get => _gridControl;
            private set => _set_field_and_notify_if_changed(ref _gridControl, value);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// The zero-based file column assigned to the name, or -1 when the name is not one of the
        /// importer's column names.
        /// </summary>
        public int GetColumnIndex(string name)
        {
            if (name == null || !_columnSelection.TryGetValue(name, out int column))
            {
                return -1;
            }
            return column - 1;
        }

        public void setStartRow(int startRow)
        {
            csvParserControlVM.StartRowValue = startRow;
        }

        public void setDelimiter(CSVParserControlVM.DelimiterTypes delimiter)
        {
            csvParserControlVM.DelimiterType = delimiter;
        }

        /// <summary>
        /// Builds new controls for the current settings and assignments (a control shows in one
        /// window only, so a page shown again needs new ones).
        /// </summary>
        public void RecreateWindow()
        {
            ParserControl?.Unsubscriber(OnColumnEditValueChanged, OnDelimiterSelectionChanged, OnStartRowEditValueChanged);
            _spinEdits.Clear();

            var parserControl = new CSVParserControl(csvParserControlVM, OnDelimiterSelectionChanged, OnStartRowEditValueChanged);
            parserControl.DataDelimiterBox.ItemsSource = csvParserControlVM.DelimiterTypeList;
            parserControl.DataDelimiterBox.SelectedItem = csvParserControlVM.DelimiterType;
            parserControl.StartIntBox.MinValue = 1;
            parserControl.StartIntBox.IsFloatValue = false;
            parserControl.StartIntBox.Value = csvParserControlVM.StartRowValue;
            ParserControl = parserControl;
            AddSpinEdits();

            var gridControl = new DataGridControl(dataGridControlVM, dataGridControlVM.NumOfColumns);
            gridControl.DataGridElement.IsReadOnly = true;
            gridControl.DataGridElement.ItemsSource = dataGridControlVM.DataGridSource;
            GridControl = gridControl;
        }

        /// <summary>
        /// False while two names share a file column, a name has no column of the file, or a
        /// previewed cell of an assigned column fails a validation rule.
        /// </summary>
        public override bool CanOkay(object parameter)
        {
            int numOfColumns = dataGridControlVM.NumOfColumns;
            List<int> columns = columnNames.Select(GetColumnIndex).ToList();
            if (columns.Any(c => c < 0 || c >= numOfColumns) || columns.Distinct().Count() != columns.Count)
            {
                return false;
            }
            return dataGridControlVM.DataGridSource.All(row => columns.All(c =>
            {
                string cell = c < row.row_data.Count ? row.row_data[c] : null;
                return ValidationRules.All(rule => rule(cell));
            }));
        }

        #endregion

        #region Protected methods

        /// <summary>
        /// Assigns the names to the file columns 1, 2, 3, ... in order (the last column for names
        /// beyond the file's columns).
        /// </summary>
        protected virtual void set_csv_parser_spin_controls(int col_num)
        {
            for (int i = 0; i < columnNames.Length; i++)
            {
                setCSVGridColumnSelection(columnNames[i], Math.Min(i + 1, Math.Max(col_num, 1)), col_num);
            }
        }

        /// <summary>
        /// Assigns the one-based file column to the name, within 1 to col_num, and shows it in the
        /// name's spin edit.
        /// </summary>
        protected void setCSVGridColumnSelection(string columnName, int column, int col_num)
        {
            int maxColumn = Math.Max(col_num, 1);
            column = Math.Min(Math.Max(column, 1), maxColumn);
            _columnSelection[columnName] = column;

            if (ParserControl == null)
            {
                return;
            }
            if (_spinEdits.TryGetValue(columnName, out LORRAVIASpinEdit spinEdit))
            {
                spinEdit.MaxValue = maxColumn;
                spinEdit.Value = column;
            }
            else
            {
                _spinEdits[columnName] = ParserControl.AddSpinEditControl(columnName, maxColumn, column, OnColumnEditValueChanged);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Reads the rows from the start row on, up to the preview limit, into the preview.
        /// </summary>
        private void ReadPreviewRows()
        {
            var rows = new List<string[]>();
            if (!string.IsNullOrEmpty(f_name))
            {
                var reader = new ReadCSVDataAsText(f_name, 100, PreviewLimit) { NumberOfLinesToSkip = RowsToSkip };
                reader.SetDelimiters(Delimiters);
                reader.GetDataFromFile(rows);
            }

            dataGridControlVM.DataGridSource.Clear();
            for (int i = 0; i < rows.Count; i++)
            {
                dataGridControlVM.DataGridSource.Add(new CSVRow(i + 1, rows[i]));
            }
            dataGridControlVM.NumOfColumns = rows.Any() ? rows.Max(r => r.Length) : 0;

            if (GridControl != null)
            {
                GridControl.UpdateColumnInfo(dataGridControlVM.NumOfColumns, null);
                GridControl.DataGridElement.ItemsSource = null;
                GridControl.DataGridElement.ItemsSource = dataGridControlVM.DataGridSource;
            }
        }

        private void AddSpinEdits()
        {
            int maxColumn = Math.Max(dataGridControlVM.NumOfColumns, 1);
            foreach (string name in columnNames)
            {
                _columnSelection.TryGetValue(name, out int column);
                _spinEdits[name] = ParserControl.AddSpinEditControl(name, maxColumn, Math.Max(column, 1), OnColumnEditValueChanged);
            }
        }

        /// <summary>
        /// A new delimiter splits the file into other columns, so the rows are read again and the
        /// names assigned afresh; a new start row only reads the rows again.
        /// </summary>
        private void OnParserSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CSVParserControlVM.DelimiterType))
            {
                ReadPreviewRows();
                ParserControl?.SafeSpinEditClear(OnColumnEditValueChanged);
                _spinEdits.Clear();
                set_csv_parser_spin_controls(dataGridControlVM.NumOfColumns);
            }
            else if (e.PropertyName == nameof(CSVParserControlVM.StartRowValue))
            {
                ReadPreviewRows();
                if (ParserControl != null && (int)ParserControl.StartIntBox.Value != csvParserControlVM.StartRowValue)
                {
                    ParserControl.StartIntBox.Value = csvParserControlVM.StartRowValue;
                }
            }
        }

        private void OnDelimiterSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ComboBox)?.SelectedItem is CSVParserControlVM.DelimiterTypes delimiter)
            {
                setDelimiter(delimiter);
            }
        }

        private void OnStartRowEditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            if (sender is SpinEdit spinEdit)
            {
                setStartRow((int)spinEdit.Value);
            }
        }

        private void OnColumnEditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            foreach (KeyValuePair<string, LORRAVIASpinEdit> nameAndEdit in _spinEdits)
            {
                if (ReferenceEquals(nameAndEdit.Value, sender))
                {
                    _columnSelection[nameAndEdit.Key] = (int)nameAndEdit.Value.Value;
                    return;
                }
            }
        }

        #endregion
    }
}
