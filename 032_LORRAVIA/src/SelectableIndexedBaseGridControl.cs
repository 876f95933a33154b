namespace LORRAVIA {

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using DevExpress.Data.Filtering;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Core.FilteringUI;
using DevExpress.Xpf.Grid;

using LORRAVIA.UserInterface;

    /// <summary>
    /// A custom grid control intended to display a list of selectable and index-able objects as rows. This 
    /// control follows basic MVVM guidelines (ie it relies on a binded view model while all gui handling is 
    /// delegated to this control).
    /// 
    /// This class is meant to be inherited from to get extended functionality, such as custom item and 
    /// component view models.
    /// 
    /// The base functionality is represented in the selectable item  and component of the grid. The 
    /// selectable item should be the item represented on the row of the grid table. The component should be the 
    /// "sub-object" that selectable item cell-field "points to". Designing like this allows users to click and 
    /// drag the component to add it as input/output to the selected item (for example). This is only an 
    /// example, note the code given in this base class should be kept independent of "use-case" 
    /// functionality.
    /// </summary>
    public class SelectableIndexedBaseGridControl<ItemVMType, ComponentVMType> : GridControl 
        where ItemVMType : SelectableIndexedGridItemViewModel<ComponentVMType>
        where ComponentVMType : IndexedComponentViewModel {

        /// <summary>
        /// Created once per control and exposed through IsVisibleCheckedCommand for binding.
        /// </summary>
        private RelayCommand _isVisibleCheckedCommand;

        public SelectableIndexedBaseGridControl() {
            this._isVisibleCheckedCommand = new RelayCommand(p => OnIsVisibleChecked(p));

            this.SelectionChanged += OnSelectionChanged;
            this.GotKeyboardFocus += OnGotKeyboardFocusForSelection;
            this.LostKeyboardFocus += OnLostKeyboardFocusForSelection;
            this.KeyDown += this.OnKeyDownForSelection;
            this.KeyUp += this.OnKeyUpForSelection;
            this.DataContextChanged += this.OnDataContextChanged;

            // Have to do this, since data context will already be initialized: 
            if(this.ViewModel != null) {
                // DataContext may be inherited before DataContextChanged is hooked, so the current
                // view model is subscribed here too.
                this.ViewModel.PropertyChanged += OnIsSelectingAllChanged;
            }
            // Seeds the view model with the modifier state at creation time.
            storeSelectionModifier();
        }

        /// <summary>
        /// Returns the DataContext of this grid as a view model. The data context should be set in the 
        /// XAML or wherever this control is being used.
        /// </summary>
        public SelectableItemsGridUCVM<ItemVMType> ViewModel {
            get {
                if(DataContext is SelectableItemsGridUCVM<ItemVMType> vm) {
                    return vm;
                } else {
                    return null;
                }
            }
        }


        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs args) {
            if(args.OldValue is SelectableItemsGridUCVM<ItemVMType> oldVM) {
                // Unsubscribing the old view model keeps it from updating this grid after a swap.
                oldVM.PropertyChanged -= OnIsSelectingAllChanged;
            }
            if(args.NewValue is SelectableItemsGridUCVM<ItemVMType> newVM) {
                newVM.PropertyChanged += OnIsSelectingAllChanged;
            }

            // Have to do this, in order to store whether or not certain keys were pressed when 
            // the table lost/gained focus. It also could change the bound command params 
            // for the selection of all items in the grid:
            storeSelectionModifier();
        }

        /// <summary>
        /// Called when the group selector is selected or deselected. Must update the selection 
        /// modifier in the view model.
        /// </summary>
        private void OnIsSelectingAllChanged(object sender, PropertyChangedEventArgs args) {
            if(args.PropertyName == nameof(this.ViewModel.IsSelectingAll)
                || args.PropertyName == nameof(this.ViewModel.IsDeselectingAll)) {

                storeSelectionModifier();
            }
        }

        public ICommand IsVisibleCheckedCommand {
            get { return this._isVisibleCheckedCommand; }
        }

        /// <summary>
        /// Called when the check box of visibility was clicked (and possibly checked/unchecked).
        /// </summary>
        private void OnIsVisibleChecked(object parameter) {
            var clickedItem = parameter as ItemVMType;
            if(clickedItem == null) return;

            // The clicked row's new visibility is copied to every selected row, so one click
            // toggles the whole selection.
            bool isVisible = clickedItem.IsVisible;

            // Wrapping the loop in a data update lets the grid refresh once instead of per row.
            BeginDataUpdate();
            foreach(var item in this.ViewModel.Items) {
                if(item != null && item.IsSelected) {
                    item.IsVisible = isVisible;
                }
            }
            EndDataUpdate();
        }

        /// <summary>
        /// Called when the grid is focused using the keyboard. Needed in order to store 
        /// current selection modifier.
        /// </summary>
        private void OnGotKeyboardFocusForSelection(object sender,
                KeyboardFocusChangedEventArgs args) {

            storeSelectionModifier();
        }

        /// <summary>
        /// Called when the grid loses keyboard focus. Needed in order to store 
        /// current selection modifier.
        /// </summary>
        private void OnLostKeyboardFocusForSelection(object sender,
                KeyboardFocusChangedEventArgs args) {

            storeSelectionModifier();
        }

        /// <summary>
        /// Stores the current selection modifier in the bound view model.
        /// </summary>
        private void storeSelectionModifier() {
            if(this.ViewModel != null) {

                // Note, its possible none are pressed here when SelectAll/DeselectAll is true. 
                // The reason is because one must focus the grid using focusing the head, so no keyboard 
                // modifiers are pressed
                var selectionModifier = SelectableItemsGridUCVM<ItemVMType>.SelectionModifier.NONE;

                // Select-all and deselect-all take precedence and ignore Ctrl and Shift.
                if(this.ViewModel.IsSelectingAll) {
                    selectionModifier = SelectableItemsGridUCVM<ItemVMType>.SelectionModifier.SELECT_ALL;

                } else if(this.ViewModel.IsDeselectingAll) {
                    selectionModifier = SelectableItemsGridUCVM<ItemVMType>.SelectionModifier.DESELECT_ALL;

                } else {
                    if(Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) {
                        // Ctrl and Shift are flags and can both be set at once.
                        selectionModifier = selectionModifier | SelectableItemsGridUCVM<ItemVMType>.SelectionModifier.TOGGLE_ITEM; 
                    }
                    if(Keyboard.Modifiers.HasFlag(ModifierKeys.Shift)) {
                        selectionModifier = selectionModifier | SelectableItemsGridUCVM<ItemVMType>.SelectionModifier.ALL_ITEMS_BETWEEN; 
                    }
                }

                this.ViewModel.CurrentSelectionModifier = selectionModifier;
            }
        }

        /// <summary>
        /// Called when a key was pressed down, need to check if modifier pressed.
        /// </summary>
        private void OnKeyDownForSelection(object sender, KeyEventArgs args) {
            if(this.ViewModel != null && args.IsDown) {
                // Only Ctrl and Shift change the stored modifier, so other keys skip the update.
                if(args.Key == Key.LeftCtrl || args.Key == Key.RightCtrl || 
                        args.Key == Key.LeftShift || args.Key == Key.RightShift) {

                    storeSelectionModifier();
                }
            }
        }

        /// <summary>
        /// Called when a key was released, need to check for key down to be released.
        /// </summary>
        private void OnKeyUpForSelection(object sender, KeyEventArgs args) {
            if(this.ViewModel != null && args.IsUp) {
                if(args.Key == Key.LeftCtrl || args.Key == Key.RightCtrl || 
                        args.Key == Key.LeftShift || args.Key == Key.RightShift) {

                    storeSelectionModifier();
                }
            }
        }

        /// <summary>
        /// Selection from the previous change, used to tell whether rows were added rather than
        /// only removed.
        /// </summary>
        HashSet<ItemVMType> _lastSelectedItems;

        /// <summary>
        /// Called when the selected rows changes, e.g. user selects row (while grid is in focus).
        /// </summary>
        private void OnSelectionChanged(object sender, GridSelectionChangedEventArgs e) {
            object newItem = this.CurrentItem;
            
            HashSet<ItemVMType> selectedItems = null;
            if(this.ViewModel?.SelectedItems != null) {
                if(this.ViewModel.SelectedItems.Any()) {
                    selectedItems = new HashSet<ItemVMType>(this.ViewModel.SelectedItems);
                }
            }

            if(selectedItems != null) {
                // Determine if any items were selected:
                if(_lastSelectedItems == null || selectedItems.Except(_lastSelectedItems).Any()) {
                    newItem = this.ViewModel.SelectedItems.Last();
                }
            }

            if(newItem != null) {
                // The current row must be selected, otherwise it is cleared.
                if(selectedItems == null || !selectedItems.Contains<object>(newItem)) {
                    newItem = null;
                }
            }
            
            if(this.CurrentItem != newItem) {
                // Deferred because changing CurrentItem inside the grid's own selection event can
                // be overridden by the grid.
                Dispatcher.BeginInvoke(() => {
                    this.CurrentItem = newItem;
                });
            }

            _lastSelectedItems = selectedItems;
        }

        /// <summary>
        /// Called before the table processes the mouse click event. Stop the mouse click event if 
        /// it is clicking a button, since default behaviour is to remove selection. This is important for 
        /// selection mechanism.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e) {
            // Clicks on a button or inside one skip the grid's handling, so the row selection
            // survives pressing row buttons.
            if(LayoutTreeHelper.GetVisualParents((DependencyObject)e.OriginalSource, null).
                    OfType<System.Windows.Controls.Primitives.ButtonBase>().
                    FirstOrDefault() == null) {

                base.OnPreviewMouseLeftButtonDown(e);
            }
        }
    }
}
