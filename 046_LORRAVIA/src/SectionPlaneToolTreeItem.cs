/*
 * A tree item that wraps a SectionPlaneNodeData for the section plane tool. It holds selected,
 * active and invalid flags that notify only on an actual change. Every property change of the
 * wrapped data is forwarded under the same property name, so bindings on the item refresh for data
 * fields too. Detach releases the subscription to the data.
 */
using System.ComponentModel;

namespace LORRAVIA
{
    public class SectionPlaneToolTreeItem : PropertyChangedRaiser
    {

        /// <summary>
        /// Subscribes to the data immediately, so sectionData must not be null.
        /// </summary>
        public SectionPlaneToolTreeItem(SectionPlaneNodeData sectionData)
        {
            _data = sectionData;
            _data.PropertyChanged += Data_PropertyChanged;
        }
        public virtual void Detach()
        {
            if (_data != null)
                _data.PropertyChanged -= Data_PropertyChanged;
        }

        /// <summary>
        /// Items start selected.
        /// </summary>
        bool _selected = true;
        public bool Selected
        {
            get => _selected;
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    RaisePropertyChanged(nameof(Selected));
                }
            }
        }

        bool _isActive;
        public bool IsActive
        {
            get => _isActive;
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    RaisePropertyChanged(nameof(IsActive));
                }
            }
        }

        bool _isInvalid;
        public bool IsInvalid
        {
            get => _isInvalid;
            set
            {
                if (_isInvalid != value)
                {
                    _isInvalid = value;
                    RaisePropertyChanged(nameof(IsInvalid));
                }
            }
        }

        /// <summary>
        /// Overridable; true by default.
        /// </summary>
        public virtual bool IsSelectable => true;

        protected SectionPlaneNodeData _data;
        public virtual SectionPlaneNodeData Data
        {
            get => _data;
            set
            {
                if (_data != value)
                {
                    _data = value;
                    RaisePropertyChanged(nameof(Data));
                }
            }
        }

        /// <summary>
        /// Forwards the data's property name unchanged, so a binding to, for example, "x" on this
        /// item is refreshed.
        /// </summary>
        private void Data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName);
        }
    }

    
}
