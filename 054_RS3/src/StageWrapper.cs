using LORRAVIA;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace RS3
{
    /// <summary>
    /// One stage of the stage water assignment: the stage and a row per material, each with the
    /// water condition chosen for it. The stage row is checked when all its material rows are,
    /// unchecked when none is and undetermined (null) otherwise.
    /// </summary>
    public class StageWrapper : INotifyPropertyChanged
    {
        private bool? _isChecked = false;

        public StageWrapper(Stage s)
        {
            stage = s;
            materials = new ObservableCollection<MaterialWrapper>();
        }

        public Stage stage { get; private set; }

        public ObservableCollection<MaterialWrapper> materials { get; private set; }

        public bool? IsChecked
        {
            get { return _isChecked; }
            private set
            {
                if (_isChecked != value)
                {
                    _isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
        }

        /// <summary>
        /// Called by a material row whose check state changed: the stage row follows its rows.
        /// </summary>
        public void VerifyCheckState()
        {
            if (materials.Count == 0 || materials.All(m => m.IsChecked == false))
                IsChecked = false;
            else if (materials.All(m => m.IsChecked == true))
                IsChecked = true;
            else
                IsChecked = null;
        }

        /// <summary>
        /// Called by a material row whose water condition changed, so that views of the stage
        /// refresh the row.
        /// </summary>
        public void CallWaterOnPropertyChanged(MaterialWrapper material)
        {
            OnPropertyChanged("materials");
        }

        #region INotifyPropertyChanged Members
        private void OnPropertyChanged(string prop)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
