namespace LORRAVIA {

using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using DevExpress.Data.Filtering;
using DevExpress.Xpf.Core.FilteringUI;
using DevExpress.Xpf.Grid;

using LORRAVIA.UserInterface;

    /// <summary>
    /// An extension of the base selectable grid control that has added functionality 
    /// for its advanced filtering and using "special" advanced view models. See the base class for full 
    /// documentation.
    /// </summary>
    public class SelectableIndexedAdvancedGridControl<GridVMType, ItemVMType, ComponentVMType> : SelectableIndexedBaseGridControl<ItemVMType, ComponentVMType>
        where GridVMType : SelectableIndexedAdvancedGridViewModel<ItemVMType, ComponentVMType>
        where ItemVMType : SelectableIndexedGridItemViewModel<ComponentVMType>
        where ComponentVMType : IndexedComponentViewModel {

        /// <summary>
        /// Created once per control and exposed through ShowOnlySelectedCheckedCommand for binding.
        /// </summary>
        private RelayCommand _showOnlySelectedCheckedCommand;

        public SelectableIndexedAdvancedGridControl() : base() {
            this._showOnlySelectedCheckedCommand = new RelayCommand(p => OnShowOnlySelectedChecked(p));
        }

        /// <summary>
        /// Returns the DataContext of this grid as an "advanced" view model. The data context should be set in the 
        /// XAML or wherever this control is being used.
        /// </summary>
        public GridVMType AdvancedViewModel {
            get { return this.ViewModel as GridVMType; }
        }

        public ICommand ShowOnlySelectedCheckedCommand {
            get { return this._showOnlySelectedCheckedCommand; }
        }

        /// <summary>
        /// Prepends a dollar sign, for the name of a predefined function retrieved from the 
        /// args of a query field event.
        /// </summary>
        private string getPredefinedFunction(string name) {
            // For example, a name of "SelectedOnly" becomes "$SelectedOnly".
            return "$" + name;
        }

        /// <summary>
        /// Returns the filter criteria for showing all selected items in the table.
        /// </summary>
        private CriteriaOperator getShowSelectedOnlyCriteria() {
            // Without an advanced view model this is null, and the Equals call on it in
            // getIsShowSelectedOnlyOperator would throw.
            CriteriaOperator retOp = null;

            var vm = this.AdvancedViewModel;
            if(vm != null) {
                var funcName = getPredefinedFunction(vm.FilterShowSelectedOnlyName);
                // The filter function takes each row's IsSelected value as its single argument.
                var param = new OperandProperty("IsSelected");
                retOp = new FunctionOperator(funcName, new CriteriaOperator[] { param });
            }
            return retOp;
        }

        /// <summary>
        /// Returns true if the given criteria is the one defined for "showing only selected 
        /// items".
        /// </summary>
        private bool getIsShowSelectedOnlyOperator(CriteriaOperator op) {
            // Compares by value with a freshly built criterion, so an equal operator from another
            // source also matches.
            return getShowSelectedOnlyCriteria().Equals(op);
        }

        /// <summary>
        /// Adds the given criteria to the grid filter (if not already added). Returns true if 
        /// added.
        /// </summary>
        private bool addShowSelectedOnlyCriteriaInGridList(CriteriaOperator toAdd) {
            bool added = false; // Return value
            
            // With no filter yet, the criterion becomes the whole filter.
            if(this.FilterCriteria == null) {
                // Current grid criteria don't exist
                this.FilterCriteria = toAdd;
                added = true;

            } else if(!getIsShowSelectedOnlyOperator(this.FilterCriteria)) {
                // An existing And group is extended rather than nested, so repeated toggles do not
                // keep wrapping groups.
                if(this.FilterCriteria is GroupOperator gop && gop.OperatorType == 
                        GroupOperatorType.And && gop.Operands != null) {

                    // Current criteria are already a group operator "and", but 
                    // check if showselectonly criteria don't already exist

                    bool found = false;
                    foreach(var curOp in gop.Operands) {
                        if(getIsShowSelectedOnlyOperator(curOp)) {
                            found = true;
                            break;
                        }
                    }

                    if(!found) {
                        // Showselectonly criteria don't already exist, so just add:
                        var newOps = new List<CriteriaOperator>(gop.Operands);
                        newOps.Add(toAdd);

                        this.FilterCriteria = new GroupOperator(GroupOperatorType.And, newOps);
                        added = true;
                    }
                } else {
                    // Current criteria are not "and" operator group, so make it one:
                    var newOp = new GroupOperator(GroupOperatorType.And, this.FilterCriteria, toAdd);
                    this.FilterCriteria = newOp;
                    added = true;
                }
            }
            
            return added;
        }

        /// <summary>
        /// Removes the given criteria from the grid filter (if already added). Returns true if 
        /// removed.
        /// </summary>
        private bool removeShowSelectedOnlyCriteriaInGridList() {
            bool removed = false; // Return value
 
            // The criterion stands alone as the whole filter, so clearing it drops nothing else.
            if(getIsShowSelectedOnlyOperator(this.FilterCriteria)) {
                // Assume only showselectonly criteria in the whole grid filter:
                this.FilterCriteria = null;
                removed = true;

            } else if(this.FilterCriteria is GroupOperator gop && gop.OperatorType == 
                    GroupOperatorType.And && gop.Operands != null) {

                // Remove only the showselectonly criteria from the grid criteria, if exists:

                int ind = -1;
                for(int i = 0; i < gop.Operands.Count; i++) {
                    var curOp = gop.Operands[i];
                    if(getIsShowSelectedOnlyOperator(curOp)) {
                        ind = i; 
                        break;
                    }
                }

                // Removing the last operand but one still leaves an And group with that single
                // operand.
                if(ind != -1) {
                    var newOps = new List<CriteriaOperator>(gop.Operands);
                    newOps.RemoveAt(ind);

                    this.FilterCriteria = new GroupOperator(GroupOperatorType.And, newOps);
                    removed = true;
                }
            }

            return removed;
        }

        /// <summary>
        /// Returns if the only show selected only criteria found in the list's filter criteria.
        /// </summary>
        private bool findShowSelectedOnlyCriteriaInGridList() {
            bool found = false;

            // Looks only at the top level or the direct operands of an And group; nested groups
            // are not searched.
            if(getIsShowSelectedOnlyOperator(this.FilterCriteria)) {
                found = true;
            }
            else if(this.FilterCriteria is GroupOperator gop && gop.OperatorType == 
                    GroupOperatorType.And && gop.Operands != null) {

                int ind = -1;
                for(int i = 0; i < gop.Operands.Count; i++) {
                    var curOp = gop.Operands[i];
                    if(getIsShowSelectedOnlyOperator(curOp)) {
                        ind = i; 
                        break;
                    }
                }

                if(ind != -1) {
                    found = true;
                }
            }

            return found;
        }

        /// <summary>
        /// Called when the checkbox for select showing only project items selected.
        /// </summary>
        private void OnShowOnlySelectedChecked(object parameter) {
            var vmodel = this.AdvancedViewModel;
            if(vmodel != null) {
                // ShowSelectedOnly already holds the new checkbox state when this command runs.
                if(vmodel.ShowSelectedOnly) {

                    var showSelectedOperator = getShowSelectedOnlyCriteria();
                    this.addShowSelectedOnlyCriteriaInGridList(showSelectedOperator);

                } else {
                    this.removeShowSelectedOnlyCriteriaInGridList();
                    // Selection is restored later, after the grid has re-filtered and the hidden
                    // rows are back.
                    Dispatcher.BeginInvoke(() => {
                        updateSelectedItemsView();
                    });
                }
            }
        }

        /// <summary>
        /// Updates the gui (only) to check the items that are marked in the view model as selected.
        /// </summary>
        private void updateSelectedItemsView() {
            if(this.ViewModel?.Items != null) {
                if(this.ViewModel?.SelectedItems != null) {
                    // Copied to an array so that selection events raised while selecting cannot
                    // change the list being iterated.
                    var selectedItems = this.ViewModel.SelectedItems.ToArray();

                    BeginSelection();
                    foreach(var selectedItem in selectedItems) {
                        if(selectedItem != null) {
                            int index = this.ViewModel.Items.IndexOf(selectedItem);
                            if(index != -1) {
                                int rowHandle = GetRowHandleByListIndex(index);
                                // Rows with no grid handle, such as ones still filtered out, are
                                // skipped.
                                if(rowHandle != int.MinValue) {
                                    SelectItem(rowHandle);
                                }
                            }
                        }
                    }
                    EndSelection();
                }
            }
        }

        /// <summary>
        /// Called when the "advanced grid" view model (via its filter criteria) has changed. Used for twoway binding to 
        /// gui checkboxes such as, "show only selected".
        /// </summary>
        public void OnAdvancedGridFilterChanged(object sender, RoutedEventArgs args) {
            // Just find out if we need to show selected, and update view model:
            if(this.AdvancedViewModel == null) {
                return;
            }
            bool shouldShowSelectedOnly = findShowSelectedOnlyCriteriaInGridList();
            // Keeps the checkbox in step when the user edits the filter so that it adds or drops
            // the criterion.
            this.AdvancedViewModel.ShowSelectedOnly = shouldShowSelectedOnly;
        }

        /// <summary>
        /// Called when the advanced grid filter field is quiered, to be shown (or not).
        /// </summary>
        public void OnFilterEditorQueryFields(object sender, QueryFieldsEventArgs args) {
            // Move the fields we don't want to appear in grid filter editor, to the end of the list:

            var curField = args.Fields[nameof(SelectableIndexedGridItemViewModel<ComponentVMType>.IsSelected)];
            // Removing the IsSelected field and adding it back moves it to the end of the filter
            // editor's field list.
            args.Fields.Remove(curField); 
            args.Fields.Add(curField);
        }
    }
}
