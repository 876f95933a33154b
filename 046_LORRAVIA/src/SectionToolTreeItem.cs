/*
 * The base tree item for section data. It exposes selected, active and invalid flags that notify
 * only on an actual change, and forwards every property change of the wrapped SectionData under
 * the same name. Subclasses override Detach to release extra subscriptions and IsSelectable to opt
 * out of selection.
 */
using System.ComponentModel;


namespace LORRAVIA
{
    public class SectionToolTreeItem : PropertyChangedRaiser
    {
        /// <summary>
        /// Subscribes to the data at once, so sectionData must not be null.
        /// </summary>
        public SectionToolTreeItem(SectionData sectionData)
        {
            _data = sectionData;
            _data.PropertyChanged += Data_PropertyChanged;
        }
        /// <summary>
        /// Must be called before an item is discarded, or the data keeps a reference to it through
        /// the handler.
        /// </summary>
        public virtual void Detach()
        {
            if (_data != null)
                _data.PropertyChanged -= Data_PropertyChanged;
        }

        /// <summary>
        /// Items start selected, and children created by the multi item copy their parent's value.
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
        /// SectionToolMultiTreeItem overrides this to false.
        /// </summary>
        public virtual bool IsSelectable => true;

        protected SectionData _data;
        public virtual SectionData Data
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
        /// Re-raises with the data's own property name, so a data field named "Selected" would also
        /// appear as a change to this item's Selected.
        /// </summary>
        private void Data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName);
        }
    }

    
}
