/*
 * Extends ObservableCollection so that a property change on a contained item can surface as a
 * Replace collection notification. One shared handler is attached to each item as it enters the
 * collection, whether by constructor, insert or set, and detached when the item leaves by remove,
 * set or clear. The base class's own CollectionChanged events are forwarded through an overriding
 * event. Subscribers therefore get structural changes and item-driven Replace events from one
 * source.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;


namespace LORRAVIA
{
    public class ObservableItemModifiableCollection<T> : ObservableCollection<T> where T : IObservableModifiableItem
    {
        /// <summary>
        /// A single delegate instance is used for both += and -=, so detaching removes exactly the
        /// handler that was attached.
        /// </summary>
        protected PropertyChangedEventHandler _itemPropertyChangedEventHandler;

        public ObservableItemModifiableCollection()
        {
            InitializeHandlers();
        }
        private void InitializeHandlers()
        {
            _itemPropertyChangedEventHandler = new PropertyChangedEventHandler(ItemPropertyChanged);
            // Base notifications are re-raised through the overriding event below; without this
            // subscription, structural changes would not reach subscribers of this class.
            base.CollectionChanged += BaseCollectionChanged;
        }

        public ObservableItemModifiableCollection(List<T> list) : base(list)
        {
            InitializeHandlers();
            foreach (var item in list)
            {
                item.PropertyChanged += _itemPropertyChangedEventHandler;
            }
        }

        public ObservableItemModifiableCollection(IEnumerable<T> collection) : base(collection)
        {
            InitializeHandlers();
            // Walks the items the base constructor already copied in, so the source sequence is
            // not enumerated a second time.
            foreach (var item in this.Items)
            {
                item.PropertyChanged += _itemPropertyChangedEventHandler;
            }
        }
         
        public override event NotifyCollectionChangedEventHandler CollectionChanged;

        private void BaseCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }

        private void ItemPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            var s = sender as IObservableModifiableItem;
            // Only items whose ShouldFireReplaceChange returns true produce an event. That event
            // is a Replace carrying the item as both new and old value, at its current index.
            if (s.ShouldFireReplaceChange())
            {
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, sender, sender, IndexOf((T)sender)));
            }
        }

        protected override void InsertItem(int index, T item)
        {
            item.PropertyChanged += _itemPropertyChangedEventHandler;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this.Items[index].PropertyChanged -= _itemPropertyChangedEventHandler;
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, T item)
        {
            // Runs before base.SetItem, so Items[index] still holds the outgoing item when it is
            // detached.
            this.Items[index].PropertyChanged -= _itemPropertyChangedEventHandler;
            item.PropertyChanged += _itemPropertyChangedEventHandler;
            base.SetItem(index, item);
        }

        protected override void ClearItems()
        {
            foreach (var item in this.Items)
            {
                item.PropertyChanged -= _itemPropertyChangedEventHandler;
            }
            base.ClearItems();
        }
    }
}
