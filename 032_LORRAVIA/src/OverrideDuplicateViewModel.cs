/*
 * Supports a checklist for resolving duplicates. Each OverrideDuplicateItem is one checkable entry
 * with an ID, a fixed name and an Override flag. Entries are grouped under a
 * DuplicateItemPropertyType that carries a description. Setting CheckAll on a group pushes its
 * value to every item in it, and each item raises its own Override change.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace LORRAVIA
{
    public class OverrideDuplicateItem : INotifyPropertyChanged
    {
        /// <summary>
        /// A public field rather than a property, so WPF bindings cannot reach it; it is read only
        /// from code.
        /// </summary>
        public string ID;
        private string _name;
        private bool _override;
        public OverrideDuplicateItem(string id, string name)
        {
            ID = id;
            _name = name;
            // Goes through the property, but no handler can be attached during construction, so
            // nothing is raised yet.
            Override = false;
        }

        public bool Override
        {
            get
            {
                return _override;
            }
            set
            {
                // Raises the change on every set, even when the value is unchanged.
                _override = value;
                this.NotifyPropertyChanged("Override");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public string Name
        {
            get
            {
                return _name;
            }
        }
    }
    public class DuplicateItemPropertyType
    {
        private string _type_description;
        private bool _checkAll;
        public ObservableCollection<OverrideDuplicateItem> OverrideItems { get; set; }

        public bool CheckAll
        {
            get
            {
                return _checkAll;
            }
            set
            {
                // Only a real change of CheckAll rewrites the items; ticking single items does not
                // feed back into CheckAll.
                if (_checkAll != value)
                {
                    _checkAll = value;
                    foreach (OverrideDuplicateItem o in OverrideItems)
                    {
                        o.Override = _checkAll;
                    }
                    NotifyPropertyChanged("CheckAll");
                }
            }
        }

        public DuplicateItemPropertyType(List<OverrideDuplicateItem> props, string type_description)
        {
            // The list is copied into a new collection, so later additions to props don't appear
            // here, while the item objects themselves are shared.
            this.OverrideItems = new ObservableCollection<OverrideDuplicateItem>(props);
            _type_description = type_description;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public string PropertyName
        {
            get
            {
                return _type_description;
            }
        }
    }
}
