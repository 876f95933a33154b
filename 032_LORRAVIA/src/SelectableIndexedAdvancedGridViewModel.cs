/*
 * Adds live counts to a selectable grid: total non-null items, selected items, and the number of
 * items in an externally supplied filtered view. Counts are built by a full scan at construction
 * and on resets. After that they are adjusted incrementally from collection-change arguments and
 * from each item's IsSelectedChangedEvent. The preview event removes per-item handlers before a
 * reset, while the old items can still be enumerated, so the full rescan that follows can
 * subscribe afresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml.Serialization;

namespace LORRAVIA
{
    public abstract class SelectableIndexedAdvancedGridViewModel<ItemVMType, SelectableIndexedComponentVMType> : SelectableIndexedBaseGridViewModel<ItemVMType, SelectableIndexedComponentVMType>
        where ItemVMType : SelectableIndexedGridItemViewModel<SelectableIndexedComponentVMType>
        where SelectableIndexedComponentVMType : IndexedComponentViewModel

    {
        #region Constructor
        public SelectableIndexedAdvancedGridViewModel()
            :base()
        {
            // Both collection handlers are attached before the initial scan, so changes made after
            // construction adjust counts that already exist.
            CollectionModel.CollectionChanged += OnCollectionModelCollectionChanged;
            // The preview is needed because Reset arguments carry no OldItems, so this is the only
            // point where the outgoing items can be reached.
            CollectionModel.PreviewCollectionChanged += PreviewCollectionModelCollectionChanged;
            initializeCounts();
            initializeSelectionListeners();
        }
        #endregion
        #region Association Variables
        private bool _showSelectedOnly = false;
        private INotifyCollectionChanged _filteredItems = null;
        #endregion

        #region Properties
        public bool ShowSelectedOnly
        {
            get => _showSelectedOnly;
            set
            {
                if (_showSelectedOnly != value)
                {
                    _showSelectedOnly = value;
                    NotifyPropertyChanged("ShowSelectedOnly");
                }
            }
        }
        public string FilterShowSelectedOnlyName
        {
            get => "Show selected only";
        }

        /// <summary>
        /// The setter moves the change handler from the previous collection to the new one and
        /// raises NumFiltered, because the count now comes from a different source.
        /// </summary>
        public INotifyCollectionChanged FilteredItems
        {
            get => _filteredItems;
            set
            {
                if (_filteredItems != null)
                {
                    _filteredItems.CollectionChanged -= OnFilteredItemsCollectionChanged;
                }
                _filteredItems = value;
                if (_filteredItems != null)
                {
                    _filteredItems.CollectionChanged += OnFilteredItemsCollectionChanged;
                }
                NotifyPropertyChanged("NumFiltered");

            }
        }

        private void OnFilteredItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            NotifyPropertyChanged("NumFiltered");

        }

        private int _numTotal = 0;
        public int NumTotal
        {
            get => _numTotal;
            set
            {
                if (_numTotal != value)
                {
                    _numTotal = value;
                    NotifyPropertyChanged("NumTotal");
                }
            }
        }

        public int NumFiltered
        {
            // Requires FilteredItems to be non-null and also an IList. Otherwise the as-cast
            // yields null and reading Count throws.
            get => (FilteredItems as System.Collections.IList).Count;
        }


        private int _numSelected = 0;
        public int NumSelected
        {
            get => _numSelected;
            set
            {
                if (_numSelected != value)
                {
                    _numSelected = value;
                    NotifyPropertyChanged("NumSelected");
                }
            }
        }


        /// <summary>
        /// Null entries are skipped. Example: items [selected, unselected, null] give NumTotal 2
        /// and NumSelected 1. Each increment goes through the property setter and raises a
        /// notification.
        /// </summary>
        private void initializeCounts()
        {
            NumSelected = 0;
            NumTotal = 0;
            foreach(var vm in CollectionModel)
            {
                if (vm != null)
                {
                    NumTotal++;
                    if (vm.IsSelected)
                    {
                        NumSelected++;
                    }
                }
            }
        }
        private void initializeSelectionListeners()
        {
            foreach (var vm in CollectionModel)
            {
                if (vm != null)
                {
                    vm.IsSelectedChangedEvent += OnModelItemSelectionChanged;
                }
            }
        }

        /// <summary>
        /// Each event moves NumSelected by exactly one, so the count stays accurate only if the
        /// event fires once per actual change of IsSelected.
        /// </summary>
        private void OnModelItemSelectionChanged(object sender, ValueChangedEventArgs<bool> args)
        {
            if (args.NewValue)
            {
                NumSelected++;
            }
            else
            {
                NumSelected--;
            }
        }


        private void PreviewCollectionModelCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Only Reset is handled here. Incremental changes detach their items in
            // OnCollectionModelCollectionChanged through OldItems instead.
            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                foreach (var vm in CollectionModel)
                {
                    if (vm != null)
                    {
                        vm.IsSelectedChangedEvent -= OnModelItemSelectionChanged;
                    }
                }
            }

        }

        private void OnCollectionModelCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // A Reset, or a change that reports neither old nor new items, gives nothing to apply
            // incrementally, so counts and listeners are rebuilt from the whole collection.
            if (args.Action == NotifyCollectionChangedAction.Reset || (args.OldItems == null && args.NewItems == null))
            {
                initializeCounts();
                initializeSelectionListeners();
            }
            else
            {

                // Removed items are handled before added ones, which covers Replace as well.
                // Example: replacing a selected item with an unselected one changes NumTotal by -1
                // then +1 and NumSelected by -1.
                if (args.OldItems != null)
                    foreach (SelectableIndexedComponentVMType vm in args.OldItems)
                    {
                        if (vm != null)
                        {
                            vm.IsSelectedChangedEvent -= OnModelItemSelectionChanged;
                            NumTotal--;
                            if (vm.IsSelected)
                            {
                                NumSelected--;
                            }
                        }
                    }

                if (args.NewItems != null)
                    foreach (SelectableIndexedComponentVMType vm in args.NewItems)
                    {
                        if (vm != null)
                        {
                            vm.IsSelectedChangedEvent += OnModelItemSelectionChanged;
                            NumTotal++;
                            if (vm.IsSelected)
                            {
                                NumSelected++;
                            }
                        }
                    }
            }
        }

        #endregion // Properties
    }
}
