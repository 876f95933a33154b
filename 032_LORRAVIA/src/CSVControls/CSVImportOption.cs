using System.Collections.Generic;
using System.Linq;
using LORRAVIA.GenericViewModel;

namespace LORRAVIA.CSVControls
{
    /// <summary>
    /// A named group of import columns (e.g. "Mohr Coulomb": cohesion and phi). Ticking a
    /// selectable option ticks its selectable columns. An option without columns stands for one
    /// column of its own name, imported when the user ticks it.
    /// </summary>
    public class CSVImportOption : ViewModelBase
    {
        private bool _isSelected;

        public CSVImportOption(List<CSVImportOptionColumn> columns, string name, bool selected = true, bool selectable = false)
        {
            Columns = columns ?? new List<CSVImportOptionColumn>();
            Name = name;
            IsSelectable = selectable;
            _isSelected = selected;
        }

        public List<CSVImportOptionColumn> Columns { get; }

        public string Name { get; }

        public bool IsSelectable { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                {
                    return;
                }
                _isSelected = value;
                foreach (CSVImportOptionColumn column in Columns.Where(c => c.IsSelectable))
                {
                    column.IsSelected = value;
                }
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// The columns of this option that are imported.
        /// </summary>
        public IEnumerable<CSVImportOptionColumn> GetSelectedColumns()
        {
            return Columns.Where(c => c.IsImported);
        }

        /// <summary>
        /// The names of the imported columns, in order; for an option without columns its own name
        /// when ticked.
        /// </summary>
        public IEnumerable<string> GetSelectedOptionNames()
        {
            if (!Columns.Any())
            {
                return IsSelectable && IsSelected ? new[] { Name } : Enumerable.Empty<string>();
            }
            return GetSelectedColumns().Select(c => c.OptionName);
        }
    }
}
