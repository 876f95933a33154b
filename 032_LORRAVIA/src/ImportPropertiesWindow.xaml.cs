/*
 * Lets the user choose which imported properties to keep, shown as a two-level checkbox tree of
 * groups and their properties. Each input tuple holds a list of PropertyData, a set of indices of
 * the used entries in that list, and an icon key; ReconstructPropertyTree turns these into
 * PropertyType groups of PropertyItem leaves and can filter to used entries only. Checking a group
 * cascades to its items, and selecting a leaf renders a summary in the import's unit system. OK
 * gathers the checked items per group into outputLst and closes with DialogResult true.
 */
using LORRAVIA;
using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using devDept.Eyeshot.Entities;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for ImportPropertiesWindow.xaml
    /// </summary>
    public partial class ImportPropertiesWindow : ModelessWindow
    {
        /// <summary>
        /// Used only to render summaries; its unit system is switched for a moment while one is
        /// built.
        /// </summary>
        StagedProject proj;
        /// <summary>
        /// Group node of the tree; its name comes from the first property in its source list.
        /// </summary>
        public class PropertyType : INotifyPropertyChanged
        {
            public PropertyType()
            {
                Name = "";
                ImageSrc = "";
                IsChecked = false;
                Properties = new ObservableCollection<PropertyItem>();
            }

            public string Name { get; set; }
            public string ImageSrc { get; set; }
            bool _isChecked;
            public bool IsChecked
            {
                get { return _isChecked; }
                set
                {
                    // Setting the group pushes the same value to every item before notifying;
                    // unchecking an item never changes its group.
                    if (_isChecked != value)
                    {
                        if(Properties != null)
                        {
                            foreach (var prop in Properties)
                            {
                                prop.IsChecked = value;
                            }
                        }
                        _isChecked = value;
                        if(PropertyChanged != null)
                            PropertyChanged(this, new PropertyChangedEventArgs("IsChecked"));
                    }
                }
            }

            public ObservableCollection<PropertyItem> Properties { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;
        }
        public class PropertyItem :INotifyPropertyChanged
        {
            public PropertyItem()
            {
                Name = "";
                IsChecked = false;
                Color = Color.FromRgb(0,0,0);
            }

            public string Name { get; set; }
            bool _isChecked;
            public bool IsChecked {
                get { return _isChecked; }
                set
                {
                    if(_isChecked != value)
                    {
                        _isChecked = value;
                        if (PropertyChanged != null)
                            PropertyChanged(this, new PropertyChangedEventArgs("IsChecked"));
                    }
                }
            }

            public Color Color { get; set; }

            /// <summary>
            /// Source object handed back in outputLst when the item is checked.
            /// </summary>
            public PropertyData Pd { get; set; }

            public event PropertyChangedEventHandler PropertyChanged;
        }
        public ObservableCollection<PropertyType> PropertyTree { get; set; }
        private bool _showOnlyUsed = false;
        public bool ShowOnlyUsed
        {
            get
            {
                return _showOnlyUsed;
            }
            set
            {
                if(_showOnlyUsed != value)
                {
                    _showOnlyUsed = value;
                    // The tree is rebuilt from scratch, so every check state goes back to true and
                    // earlier unchecks are lost.
                    ReconstructPropertyTree(value);
                }
            }
        }
        /// <summary>
        /// Item1 is the property list, Item2 the indices into Item1 of the used entries (may be
        /// null), and Item3 the icon key.
        /// </summary>
        List<Tuple<List<PropertyData>, HashSet<int>, string>> _lstProps;
        private Units _unit ;
        public bool ConvertToProjectUnits { get; set; } = true;
        /// <summary>
        /// Appended to on OK with one list per shown group, in tree order; a list can be empty when
        /// nothing in that group is checked.
        /// </summary>
        public List<List<PropertyData>> outputLst { get; set; }

        Thickness placeholder_margin = new Thickness(75,0,0,0);
        public ImportPropertiesWindow(Window parent, List<Tuple<List<PropertyData>, HashSet<int>, string>> lstProps, Units unit, StagedProject project) : base(parent, true)
        {
            _lstProps = lstProps;
            _showOnlyUsed = false;
            ConvertToProjectUnits = true;
            _unit = unit;
            proj = project;
            // The tree and DataContext are set up before InitializeComponent, so bindings created
            // there see a populated collection.
            ReconstructPropertyTree(_showOnlyUsed);
            DataContext = this;
            InitializeComponent();
            SelectAllCb.IsChecked = true;
            PropertySummary.Margin = placeholder_margin;
            PropertySummary.Content = "Select a property from the left to view summary";
        }

        private void ReconstructPropertyTree(bool isUsed = true)
        {
            if (PropertyTree == null)
            {
                PropertyTree = new ObservableCollection<PropertyType>();
            }

            // The same collection instance is cleared and refilled, so the bound view keeps
            // observing it.
            PropertyTree.Clear();

            foreach (var propTuple in _lstProps)
            {
                // Empty lists are skipped because the group name is read from the first element.
                if (propTuple.Item1.Any())
                {
                    PropertyType pt = new PropertyType();
                    pt.Name = propTuple.Item1.FirstOrDefault().PropertyType;
                    pt.IsChecked = true;
                    pt.ImageSrc = LORRAVIA.Workspace.iconControl.GetIconFromDictionary(propTuple.Item3);

                    int propCounter = 0;
                    foreach (var prop in propTuple.Item1)
                    {
                        // Example: Item2 = {0, 2} over three properties with filtering on adds
                        // items 0 and 2; a null Item2 adds none, so the group is dropped. With
                        // filtering off all three are added.
                        if ((isUsed && (propTuple.Item2?.Contains(propCounter) ?? false)) || !isUsed)
                        {
                            PropertyItem pi = new PropertyItem() { Name = prop.Name, IsChecked = true, Color = prop.Colour, Pd = prop };
                            pt.Properties.Add(pi);
                        }
                        ++propCounter;
                    }

                    // Groups left empty by the filter are not shown.
                    if (pt.Properties.Count > 0)
                        PropertyTree.Add(pt);
                }
            }
        }

        private void SelectAll(object sender, RoutedEventArgs e)
        {
            // Acts as a toggle: if any group or item is unchecked, everything is checked; only
            // when all are already checked is everything unchecked.
            bool selectAll = false;
            foreach (var type in PropertyTree)
            {
                if (!type.IsChecked)
                {
                    selectAll = true;
                    break;
                }
                foreach (PropertyItem pd in type.Properties)
                {
                    if (!pd.IsChecked)
                    {
                        selectAll = true;
                        // Leaves only the item loop; the group loop keeps going, which does not
                        // change the result.
                        break;
                    }
                }
            }

            foreach (var type in PropertyTree)
            {
                // The group setter already cascades; items are set again below as well.
                type.IsChecked = selectAll;
                foreach (PropertyItem pd in type.Properties)
                {
                    pd.IsChecked = selectAll;
                }
            }

        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (outputLst == null)
                outputLst = new List<List<PropertyData>>();

            // Output follows PropertyTree, not _lstProps, so skipped or filtered-out groups leave
            // no entry and indices may differ from the input.
            foreach (var type in PropertyTree)
            {
                List<PropertyData> props = new List<PropertyData>();
                foreach (PropertyItem pd in type.Properties)
                {
                    if (pd.IsChecked)
                    {
                        props.Add(pd.Pd);
                    }
                }
                outputLst.Add(props);
            }

            this.DialogResult = true;
            this.Close();
        }

        private void CheckBoxSelectDeselect(object sender, RoutedEventArgs e)
        {
            CheckBox cb = e.OriginalSource as CheckBox;
            if(cb != null)
            {
                // Unchecking any box clears the select-all box; checking one never sets it again.
                if (cb.IsChecked != true)
                {
                    SelectAllCb.IsChecked = false;
                }
            }
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if(e.NewValue is PropertyItem)
            {
                PropertyData pd = (e.NewValue as PropertyItem).Pd;
                PropertySummary.Margin = new Thickness(0);
                // Only IRFCProperty instances get a summary; for other kinds the previous content
                // stays.
                if(pd is IRFCProperty)
                {
                    // The project is switched to the import's unit system while the tip is built,
                    // then restored.
                    var prevUnits = proj.Units.Unit_System;
                    proj.Units.Unit_System = _unit.Unit_System;
                    FrameworkElement element = LORRAVIAPropertyGenerator.GetDataTipFromProperty(pd as IRFCProperty, proj, pd.Name, new LORRAVIA3DPropertyGeneratorContext(), false);
                    proj.Units.Unit_System = prevUnits;
                    PropertySummary.Content = element;

                }

            }
            else
            {
                // Selecting a group, or clearing the selection, restores the placeholder.
                PropertySummary.Margin = placeholder_margin;
                PropertySummary.Content = "Select a property from the left to view summary";
            }
        }
    }

}
