/*
 * Wraps a MaterialData as a checkable item under a StageWrapper, pairing it with a selected
 * PhreaticCondition and a collection of water options. Changes to IsChecked or selected_water
 * raise PropertyChanged and notify the parent StageWrapper, which can then check its own state or
 * react to the water change. The copy constructor fills a new water collection with the same items
 * and shares the material.
 */
using LORRAVIA;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace RS3
{
    //Exchange wrapper.
    public class MaterialWrapper : INotifyPropertyChanged
    {
        public StageWrapper _parent;
        //Select state.
        private bool? _isChecked = false;
        /// <summary>
        /// Collapses the three-state value, so both null and false read as false.
        /// </summary>
        public bool IsChecked_ { get { return IsChecked == true; } }

        public bool? IsChecked
        {
            get { return _isChecked; }
            set { SetIsChecked(value, true, true); }
        }

        /// <summary>
        /// The setter ignores its value, so writing to this property never changes the check state.
        /// </summary>
        public bool IsCheckedFinal
        {
            get { return IsChecked == true; }
            set { }
        }

        /// <summary>
        /// Returns early when the value is unchanged, so no events fire and the parent is not
        /// notified again.
        /// </summary>
        public void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
        {
            if (value == _isChecked)
                return;

            _isChecked = value;

            // The parent is asked to verify its state before this item's own change events are
            // raised.
            if (updateParent && _parent != null)
                _parent.VerifyCheckState();

            OnPropertyChanged("IsChecked");
            OnPropertyChanged("IsCheckedFinal");
        }

        void VerifyCheckState()
        {
            // Sets the state to null without touching children, and notifies the parent.
            SetIsChecked(null, false, true);
        }

        PhreaticCondition selected_water_;

        public PhreaticCondition selected_water
        {
            get { return selected_water_; }
            set
            {
                selected_water_ = value;

                OnPropertyChanged("selected_water");
                // After raising its own event, the setter passes this wrapper to the parent.
                if (_parent != null) _parent.CallWaterOnPropertyChanged(this);
            }
        }

        public ObservableCollection<PhreaticCondition> Water { get; set; }

        public MaterialWrapper(MaterialWrapper m)
        {
            Water = new ObservableCollection<PhreaticCondition>();
            // The items go into a new collection, so adding to one wrapper's list does not change
            // the other's. selected_water and the check state are not carried over and start at
            // null and false.
            foreach (PhreaticCondition p in m.Water)
            {
                this.Water.Add(p);
            }
            material = m.material;
        }

        //Passed material to exchange wrapper.
        public MaterialWrapper(MaterialData m)
        {
            //Add empty water to the exchange wrapper.
            material = m;
            this.Water = new ObservableCollection<PhreaticCondition>();

        }
        public MaterialData material { get; set; }

        #region INotifyPropertyChanged Members
        //Refresh UI automatically.
        private void OnPropertyChanged(string prop)
        {
            // The null check skips raising the event when nothing has subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
