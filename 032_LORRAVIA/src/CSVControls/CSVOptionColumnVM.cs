using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using LORRAVIA.GenericViewModel;

namespace LORRAVIA.CSVControls
{
    /// <summary>
    /// The option step of a CSV import: the file to read and the optional groups of columns the
    /// user ticks to import besides the fixed ones.
    /// </summary>
    public class CSVOptionColumnVM : DialogViewModelBase
    {
        private readonly string _title;
        private string _selectedFilename;

        public CSVOptionColumnVM(List<CSVImportOption> options, string prompt, string file_name, string title)
        {
            Options = options ?? new List<CSVImportOption>();
            Prompt = prompt;
            _selectedFilename = file_name;
            _title = title;
            Title = DefaultTitle;
            BrowseCommand = new RelayCommand(_ => OnBrowse());
        }

        public override string DefaultTitle => string.IsNullOrEmpty(_title) ? "CSV Import Options" : _title;

        public List<CSVImportOption> Options { get; }

        /// <summary>
        /// The text shown above the options.
        /// </summary>
        public string Prompt { get; }

        /// <summary>
        /// The file to import.
        /// </summary>
        public string SelectedFilename
        {
            get => _selectedFilename;
            set => _set_field_and_notify_if_changed(ref _selectedFilename, value);
        }

        public ICommand BrowseCommand { get; }

        /// <summary>
        /// The imported columns of the ticked options.
        /// </summary>
        public IEnumerable<CSVImportOptionColumn> GetSelectedColumns()
        {
            return Options.Where(o => o.IsSelected).SelectMany(o => o.GetSelectedColumns());
        }

        /// <summary>
        /// The names of the imported columns of the ticked options, in order.
        /// </summary>
        public IEnumerable<string> GetSelectedColumnNames()
        {
            return Options.Where(o => o.IsSelected).SelectMany(o => o.GetSelectedOptionNames());
        }

        private void OnBrowse()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "CSV files (*.csv;*.txt)|*.csv;*.txt|All files (*.*)|*.*",
                FileName = SelectedFilename ?? string.Empty
            };
            if (dialog.ShowDialog() == true)
            {
                SelectedFilename = dialog.FileName;
            }
        }
    }
}
