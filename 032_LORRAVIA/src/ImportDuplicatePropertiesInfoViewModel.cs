/*
 * Builds a two-level list for a dialog about duplicate properties found during an import. The
 * constructor groups the incoming properties by their type display name. It then wraps each group
 * as a DuplicateItemPropertyType that holds one OverrideDuplicateItem per property, made from that
 * property's ID and name. Both the select-all and deselect-all commands go through SelectDeselect,
 * which walks the same collection and sets every item's Override flag.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace LORRAVIA
{
    public class ImportDuplicatePropertiesInfoViewModel : GenericViewModel.DialogViewModelBase
    {
        #region Members

        #region Private
        private ObservableCollection<DuplicateItemPropertyType> _override_props;
        private RelayCommand _selectAll = null;
        #endregion

        #endregion

        #region Obsevables

        public ObservableCollection<DuplicateItemPropertyType> OverrideTreeItems 
        { 
            get => _override_props;
            set
            {
                if (_override_props != value)
                {
                    _override_props = value;
                    // Raised only when a different collection is assigned; adds and removes inside
                    // the collection are left to the collection's own notifications.
                    NotifyPropertyChanged("OverrideTreeItems");
                }
            }
        }

        #endregion

        #region Constructors

        public ImportDuplicatePropertiesInfoViewModel(List<IPropertyForImport> override_props)
        {
            _override_props = new ObservableCollection<DuplicateItemPropertyType>();
            EntityOperators.Map.KeyedList<string, IPropertyForImport> lists_of_props = new EntityOperators.Map.KeyedList<string, IPropertyForImport>();

            foreach (var prop in override_props)
            {
                string typeName = prop.GetPropertyDisplayNameOfType();
                // A null type name becomes the empty string, so every property without a type name
                // lands in one group keyed by the empty string.
                if(typeName == null) 
                    typeName = string.Empty;

                lists_of_props.Add(typeName, prop);
            }

            // Each key yields one group node; for example, properties whose types display as A, A
            // and B give two nodes, A with two items and B with one.
            foreach (var prop_type in lists_of_props)
            {
                List<OverrideDuplicateItem> duplicate_items = new List<OverrideDuplicateItem>();
                foreach (var prop in prop_type.Value)
                {
                    duplicate_items.Add(new OverrideDuplicateItem(prop.GetPropertyID(), prop.GetPropertyName()));
                }

                _override_props.Add(new DuplicateItemPropertyType(duplicate_items, prop_type.Key));
            }
        }

        #endregion

        #region Command Methods
        private ICommand _deselectAllCommand = null;
        public ICommand SelectAllCommand
        {
            get
            {
                if (null == _selectAll)
                {
                    // Created on first access and reused after that; the can-execute delegate
                    // always returns true, so the command is never disabled.
                    _selectAll = new RelayCommand( p => SelectDeselect(true), p => true);
                }
                return _selectAll;
            }
        }

        public ICommand DeselectAllCommand
        {
            get
            {
                if (null == _deselectAllCommand)
                {
                    _deselectAllCommand = new RelayCommand(p => SelectDeselect(false), p => true);
                }
                return _deselectAllCommand;
            }
        }

        public override string DefaultTitle => "Import Duplicate Properties Info";
        public void SelectDeselect(bool select)
        {
            foreach (var items in OverrideTreeItems)
            {
                foreach (var item in items.OverrideItems)
                {
                    // Every item in every group gets the same value, whatever it held before.
                    item.Override = select;
                }
            }
        }
        #endregion
    }
}
