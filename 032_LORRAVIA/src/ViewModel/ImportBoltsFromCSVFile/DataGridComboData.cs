/*
 * Backs a data grid combo box cell that keeps a displayed value separate from the selected value,
 * along with a validity flag and reason text, and raises PropertyChanged for each change. Both
 * values start equal to the initial data, and the cell starts valid with an empty reason.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using LORRAVIA.Bolts;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile
{
    public sealed class DataGridComboData<T> : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private T _displayData;

        public DataGridComboData(T initialData)
        {
            _displayData = initialData;
            _selectedData = initialData;

            _isValid = true;
            _invalidReason = string.Empty;
        }

        /// <summary>
        /// Setting DisplayData alone leaves SelectedData unchanged, so the shown value can differ
        /// from the committed selection.
        /// </summary>
        public T DisplayData
        {
            get => _displayData;
            set => SetField(ref _displayData, value);
        }

        private T _selectedData;

        public T SelectedData
        {
            get => _selectedData;
            set
            {
                // Update DisplayData only when the SelectedData is changed.
                if (SetField(ref _selectedData, value))
                {
                    // The property name is passed explicitly because CallerMemberName would
                    // otherwise supply SelectedData for this notification.
                    SetField(ref _displayData, value, nameof(DisplayData));
                }
            }
        }

        private bool _isValid;

        // Tells if contained information IsValid so the bolt entry will be included in the import.
        public bool IsValid
        {
            get => _isValid;
            set
            {
                if (_isValid == value) return;
                _isValid = value;
                OnPropertyChanged();
            }
        }

        private string _invalidReason;

        public string InvalidReason
        {
            get => _invalidReason;
            set
            {
                if (_invalidReason == value) return;
                _invalidReason = value;
                OnPropertyChanged();
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Uses EqualityComparer&lt;T&gt;.Default, so a reference type without overridden equality
        /// only counts as unchanged when the same reference is assigned. Returns false and raises
        /// nothing in that case.
        /// </summary>
        private bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
