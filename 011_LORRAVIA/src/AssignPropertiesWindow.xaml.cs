/*
 * Shows the assignable properties of one property type at a time and lets the user pick one. The
 * constructor takes the properties grouped by type, one inner list per type, and names each group
 * after its first item's PropertyType. Changing the type combo copies that group into
 * _propertyList and re-binds the list box. The list box reads PropertyListDisplayed, which is
 * rebuilt from _propertyList on every read and honours the filter toggle. Callers read the pick
 * through GetSelectedItem.
 */
using DevExpress.Xpf.Docking;
using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for AssignPropertiesWindow.xaml
    /// </summary>
    public partial class AssignPropertiesWindow : ModelessWindow
    {

        #region data context
        private ICAD2DStagedProject _proj;
        public List<string> propertyTypes {get; set;}
        /// <summary>
        /// One inner list per property type, indexed the same way as propertyTypes and the combo's
        /// items.
        /// </summary>
        private List<List<PropertyData>> _assignableProperties;
        private List<string> _inUsePropertyIDs = new List<string>();
        private ObservableCollection<PropertyData> _propertyList = new ObservableCollection<PropertyData>();
        private ObservableCollection<PropertyData> _propertyListDisplayed = new ObservableCollection<PropertyData>();
        public ObservableCollection<PropertyData> PropertyListDisplayed
        {
            // Clears and refills the same collection on every read, so the list only changes when
            // the binding re-reads this property, as UpdateListBox does.
            get
            {
                _propertyListDisplayed.Clear();
                if (_propertyList == null) { return _propertyListDisplayed; }
                foreach(var item in _propertyList)
                {
                   // filterButton is null until InitializeComponent has run, so any read before
                   // then lists every item.
                   if (this.filterButton != null)
                    {
                        if ((bool)filterButton.IsChecked && _inUsePropertyIDs.Contains(item.ID))
                        {
                            _propertyListDisplayed.Add(item);
                            continue;
                        }                            
                    }

                    // With the filter on, items not in _inUsePropertyIDs are skipped. With it off,
                    // every item is added.
                    if (this.filterButton != null)
                    {
                        if ((bool)filterButton.IsChecked)
                        {
                            continue;
                        }
                    }

                    _propertyListDisplayed.Add(item);
                }
                return _propertyListDisplayed;
            }
        }
        /// <summary>
        /// Exposes whether any in-use IDs are recorded, so the view can decide whether to offer the
        /// filter.
        /// </summary>
        public bool CanFilterUsedProperties => _inUsePropertyIDs.Count > 0;

        public bool thisStageOnly {get; set;}
        #endregion

        public AssignPropertiesWindow(Window parent, ICAD2DStagedProject proj,List<List<PropertyData>> assignableProperties, string selectedPropertyType) : base(parent,false)
        {
            _proj = proj;
            thisStageOnly = false;
            this.DataContext = this;
            _assignableProperties = assignableProperties;

            // Falls back to the first type when selectedPropertyType is null or matches no group.
            // The match ignores case, and if several groups match, the last one wins.
            int index = 0;
            propertyTypes = new List<string>();
            for(int i = 0; i < _assignableProperties.Count; i++)
            {
                // First() needs each group to hold at least one property.
                propertyTypes.Add(_assignableProperties[i].First()?.PropertyType);
                if(selectedPropertyType != null)
                {
                    if (selectedPropertyType.ToLower() == propertyTypes[i]?.ToLower())
                        index = i;
                }
            }
            InitializeComponent();
            // Set only after InitializeComponent, because the combo does not exist before it.
            propTypeCombo.SelectedIndex = index;
        }

        public PropertyData GetSelectedItem()
        {
            // Null when nothing is selected.
            return propertyListBox.SelectedItem as PropertyData;
            
        }

        private void SetSelectedItem(PropertyData p)
        {
            if (p == null) { return; }

            propertyListBox.SelectedItem = p;
        }

        private void UpdateListBox()
        {
            // Makes the list box re-read PropertyListDisplayed, so it picks up the rebuilt
            // contents.
            propertyListBox.GetBindingExpression(ItemsControl.ItemsSourceProperty).UpdateTarget();
        }

        private void PropTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedProjectPropertyTypeIndex = propTypeCombo.SelectedIndex;
            
            if(selectedProjectPropertyTypeIndex < _assignableProperties.Count)
            {
                // Copies the chosen group, so the list shown is a separate collection from the
                // caller's inner list.
                _propertyList = new ObservableCollection<PropertyData>(_assignableProperties[selectedProjectPropertyTypeIndex]);
                UpdateListBox();
            }

        }

        protected virtual void filterButtonHandler(object sender, RoutedEventArgs args)
        {
            UpdateListBox();
        }

        private void CloseButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
