/*
 * Keeps three views of a grid's selection in step: each item's IsSelected flag, the SelectedItems
 * collection, and a tri-state AllSelected value. Assigning Items hooks the list's change events
 * and each item's IsSelectedChangedEvent. Item changes flow into SelectedItems and recompute
 * AllSelected, while edits to SelectedItems or AllSelected push IsSelected back onto the items,
 * filtered through canSetSelection. Three reentrancy flags stop these handlers from re-triggering
 * one another in loops.
 */
namespace LORRAVIA.UserInterface
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;

    public abstract class SelectableItemsGridUCVM<ItemType> : SelectableItemsGridUCVM where ItemType : ISelectableItemViewModel
    {
        /// <summary>
        /// Assigning this field directly skips the event hookup and AllSelected recomputation that
        /// the Items setter performs.
        /// </summary>
        protected ObservableCollection<ItemType> _items;

        /// <summary>
        /// Set while an item's IsSelected change is handled, so nested item events and the
        /// AllSelected bulk loop are suppressed.
        /// </summary>
        bool _isHandlingIsSelectedChange = false;
        /// <summary>
        /// Set for the whole AllSelected setter; initializeAllSelected does nothing meanwhile, so
        /// the per-item loop cannot overwrite the value being applied.
        /// </summary>
        bool _isHandlingAllSelectedChange = false;
        /// <summary>
        /// Set while SelectedItems is being changed from the items side, or items are pushed from
        /// SelectedItems, so the two handlers do not feed each other.
        /// </summary>
        bool _isHandlingSelectedItemsChange = false;
        /// <summary>
        /// Null means the items are mixed, with some selected and some not.
        /// </summary>
        bool? _allSelected = null;

        public SelectableItemsGridUCVM() : base()
        {
            this.SelectedItems = new DelayedObservableCollection<ItemType>();
            this.SelectedItems.CollectionChanged += this.OnSelectedItemsCollectionChanged;
            // _items is still null here, so AllSelected starts as false.
            if (!this._isHandlingSelectedItemsChange)
            {
                this._isHandlingSelectedItemsChange = true;
                this.initializeAllSelected();
                this._isHandlingSelectedItemsChange = false;
            }

            this.SelectAllCommand = new RelayCommand(p =>
            {
                this.AllSelected = true;
            });
            this.SelectNoneCommand = new RelayCommand(p =>
            {
                this.AllSelected = false;
            });
        }

        public ObservableCollection<ItemType> Items 
        {
            get 
            {
                return this._items;
            }
            set 
            {
                // An assignment made while a selected-items change is in progress is ignored.
                if (!this._isHandlingSelectedItemsChange)
                {
                    this._isHandlingSelectedItemsChange = true;
                    if (this._items != value)
                    {
                        var oldList = this._items;
                        this._items = value;
                        // Runs while the flag is set, so the SelectedItems additions made by
                        // registering items are not pushed back onto the items.
                        this.initializeAllSelected();
                        this.updateIsSelectedChangeListeners(oldList, this._items);
                        NotifyPropertyChanged(nameof(this.Items));
                    }
                    this._isHandlingSelectedItemsChange = false;
                }
            }       
        }

        public ObservableCollection<ItemType> SelectedItems { get; }

        /// <summary>
        /// Override to veto programmatic selection changes for particular items; direct writes to
        /// IsSelected are not filtered.
        /// </summary>
        public virtual bool canSetSelection(ItemType item)
        {
            return true;
        }

        void setSelectionIfAllowed(ItemType item, bool selection)
        {
            if (this.canSetSelection(item))
            {
                item.IsSelected = selection;
            }
        }

        public bool? AllSelected 
        { 
            get
            {
                return this._allSelected;
            }
            set
            {
                // IsSelectingAll and IsDeselectingAll are raised only for the duration of a true
                // or false assignment and are cleared before the setter returns.
                if (!this._isHandlingAllSelectedChange)
                {
                    this._isHandlingAllSelectedChange = true;
                    
                    if (value.HasValue && value.Value)
                        this.IsSelectingAll = true;

                        if (value.HasValue && !value.Value)
                            this.IsDeselectingAll = true;

                        if (this._allSelected != value)
                    {
                        this._allSelected = value;
                        // While an item's own IsSelected change is being handled, the new value is
                        // only stored and is not pushed onto every item.
                        if (
                            !this._isHandlingIsSelectedChange &&
                            this._allSelected.HasValue &&
                            this._items != null
                           )
                        {
                            foreach (var item in this._items)
                            {
                                if (item != null)
                                {
                                    this.setSelectionIfAllowed(item, this._allSelected.Value);
                                }
                            }
                        }
                        NotifyPropertyChanged(nameof(this.AllSelected));
                    }

                    if (this.IsSelectingAll)
                        this.IsSelectingAll = false;

                    if (this.IsDeselectingAll)
                        this.IsDeselectingAll = false;

                    this._isHandlingAllSelectedChange = false;
                }
            } 
        }
        
        /// <summary>
        /// Example: IsSelected values [true, true, false] start the result at true, the third
        /// differs, so AllSelected becomes null; [true, true] stays true; a null or empty list
        /// gives false.
        /// </summary>
        void initializeAllSelected()
        {
            if (!this._isHandlingAllSelectedChange)
            {
                if (this._items == null || this._items.Any() == false)
                {
                    this._allSelected = false;
                }
                else
                {
                    this._allSelected = this._items.First().IsSelected;
                    foreach (var item in this._items)
                    {
                        if (this._allSelected != item.IsSelected)
                        {
                            this._allSelected = null;
                            break;
                        }
                    }
                }
                NotifyPropertyChanged(nameof(this.AllSelected));
            }
        }
        
        /// <summary>
        /// Only lists that raise preview events reach here; on Reset the old items are still
        /// present, so they can be unhooked before they are cleared.
        /// </summary>
        void PreviewCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (args.Action == NotifyCollectionChangedAction.Reset && this._items != null)
            {
                foreach (var item in this._items)
                {
                    unregisterItem(item);
                }
            }
        }

        /// <summary>
        /// A Reset, or an event carrying no item lists, re-registers every current item; otherwise
        /// removed items are unhooked and added ones hooked. AllSelected is recomputed in either
        /// case.
        /// </summary>
        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (!this._isHandlingSelectedItemsChange)
            {
                this._isHandlingSelectedItemsChange = true;
                if ((args.OldItems == null && args.NewItems == null) ||
                    (args.Action == NotifyCollectionChangedAction.Reset))
                {
                    if (this._items != null)
                    {
                        foreach (var item in this._items)
                        {
                            registerItem(item);
                        }
                    }
                }
                else
                {
                    if (args.OldItems != null)
                    {
                        foreach (ItemType item in args.OldItems)
                        {
                            unregisterItem(item);
                        }
                    }
                    if (args.NewItems != null)
                    {
                        foreach (ItemType item in args.NewItems)
                        {
                            registerItem(item);
                        }
                    }
                }
                this.initializeAllSelected();
                this._isHandlingSelectedItemsChange = false;
            }
        }

        /// <summary>
        /// When SelectedItems is not the source of the change, a deselected item is removed from it
        /// before AllSelected is recomputed, and a selected item is added after.
        /// </summary>
        void OnIsSelectedChanged(object sender, ValueChangedEventArgs<bool> args)
        {
            if (!this._isHandlingIsSelectedChange &&
                sender is ItemType)
            {
                var item = (ItemType)sender;
                this._isHandlingIsSelectedChange = true;
                // During a selected-items change, SelectedItems already holds the desired state,
                // so it is left alone here.
                if (
                    !this._isHandlingSelectedItemsChange &&
                    !args.NewValue
                    )
                {
                    this.SelectedItems.Remove(item);
                }
                this.initializeAllSelected();
                if (
                    !this._isHandlingSelectedItemsChange &&
                    args.NewValue
                    )
                {
                    this.SelectedItems.Add(item);
                }
                this._isHandlingIsSelectedChange = false;
            }
        }

        /// <summary>
        /// Old list and items are unhooked before the new ones are hooked, so no handler remains
        /// attached to a list that has been replaced.
        /// </summary>
        private void updateIsSelectedChangeListeners(ObservableCollection<ItemType> oldList, ObservableCollection<ItemType> newList)
        {
            if (oldList != null)
            {
                oldList.CollectionChanged -= this.OnCollectionChanged;
                if (oldList is SuppressablePreviewableObservableCollection<ItemType>)
                {
                    ((SuppressablePreviewableObservableCollection<ItemType>)oldList).PreviewCollectionChanged -= this.PreviewCollectionChanged;
                }
                foreach (var item in oldList)
                {
                    this.unregisterItem(item);
                }
            }
            if (newList != null)
            {
                // Items are registered before subscribing, so this initial pass raises no
                // CollectionChanged callbacks into this class.
                foreach (var item in newList)
                {
                    this.registerItem(item);
                }
                newList.CollectionChanged += this.OnCollectionChanged;
                if (newList is SuppressablePreviewableObservableCollection<ItemType>)
                {
                    ((SuppressablePreviewableObservableCollection<ItemType>)newList).PreviewCollectionChanged += this.PreviewCollectionChanged;
                }
            }
        }
        
        /// <summary>
        /// Subscribes to the item's selection event and seeds SelectedItems with it if already
        /// selected; null entries are skipped.
        /// </summary>
        private void registerItem(ItemType item)
        {
            if (item != null)
            {
                item.IsSelectedChangedEvent += this.OnIsSelectedChanged;
                if (item.IsSelected)
                {
                    this.SelectedItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Removing an item that is not in SelectedItems has no effect, so this can run for
        /// unselected items.
        /// </summary>
        private void unregisterItem(ItemType item)
        {
            if (item != null)
            {
                item.IsSelectedChangedEvent -= this.OnIsSelectedChanged;
                this.SelectedItems.Remove(item);
            }
        }

        /// <summary>
        /// Pushes SelectedItems edits onto the items. On Reset each item becomes selected exactly
        /// when SelectedItems contains it; otherwise removed entries are deselected and added ones
        /// selected. Nothing happens while Items is null.
        /// </summary>
        void OnSelectedItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (!this._isHandlingSelectedItemsChange && this.Items != null)
            {
                // The flag makes OnIsSelectedChanged leave SelectedItems untouched while still
                // recomputing AllSelected for each item changed here.
                this._isHandlingSelectedItemsChange = true;
                if ((args.NewItems == null && args.OldItems == null) ||
                    (args.Action == NotifyCollectionChangedAction.Reset))
                {
                    foreach (var item in this.Items)
                    {
                        if (item != null)
                        {
                            this.setSelectionIfAllowed(item, this.SelectedItems.Contains(item));
                        }
                    }
                }
                else
                {
                    if (args.OldItems != null)
                    {
                        foreach (ItemType item in args.OldItems)
                        {
                            if (item != null)
                            {
                                this.setSelectionIfAllowed(item, false);
                            }
                        }
                    }
                    if (args.NewItems != null)
                    {
                        foreach (ItemType item in args.NewItems)
                        {
                            if (item != null)
                            {
                                this.setSelectionIfAllowed(item, true);
                            }
                        }
                    }
                }
                this._isHandlingSelectedItemsChange = false;
            }
        }
    }
}
