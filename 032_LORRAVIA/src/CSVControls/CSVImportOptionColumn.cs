using LORRAVIA.GenericViewModel;

namespace LORRAVIA.CSVControls
{
    /// <summary>
    /// A column an import can ask for. A column that is not selectable is always imported; a
    /// selectable one only when the user ticks it.
    /// </summary>
    public class CSVImportOptionColumn : ViewModelBase
    {
        private bool _isSelected;
        private bool _isEnabled;

        public CSVImportOptionColumn(string name, bool selectable = true, bool selected = false, bool enabled = true)
        {
            Name = name;
            IsSelectable = selectable;
            _isSelected = selected;
            _isEnabled = enabled;
        }

        public string Name { get; }

        /// <summary>
        /// The name the column is assigned under in the importer.
        /// </summary>
        public virtual string OptionName => Name;

        public bool IsSelectable { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set => _set_field_and_notify_if_changed(ref _isSelected, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => _set_field_and_notify_if_changed(ref _isEnabled, value);
        }

        /// <summary>
        /// True when the column takes part in the import: fixed columns always, selectable ones
        /// when ticked.
        /// </summary>
        public bool IsImported => !IsSelectable || IsSelected;
    }
}
