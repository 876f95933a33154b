/*
 * Lets an item find its own position by asking the collection it was last assigned to, and lets a
 * collection assign itself and pass on changes. ObservableIndexedItemCollection sets itself as
 * container of each added item and subscribes to the item's property changes. It turns those
 * changes into Replace notifications on ListItemChanged, alongside its own structural changes. An
 * item that calls ConfigListener also listens to its container and announces shifts of
 * IndexOneBased after inserts and removals before it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// 可在所属集合中确定自身位置的元素
    /// </summary>
    public abstract class ObservableIndexedItem : PropertyChangedRaiser, System.ICloneable
    {
        /// <summary>
        /// Null until the item is given a container; IndexOfItem is -1 meanwhile.
        /// </summary>
        internal IObservableIndexedItemCollection _container;
        /// <summary>
        /// The latest container wins, so IndexOfItem always looks in the collection the item was
        /// last added to.
        /// </summary>
        internal void setContainer(IObservableIndexedItemCollection cont)
        {
            _container = cont;
        }

        /// <summary>
        /// 订阅所属集合的变化事件
        /// </summary>
        /// <returns></returns>
        public void ConfigListener()
        {
            // Needs a container first, otherwise _container is null and this throws. Each call
            // adds another subscription, and it stays on this container even after the item moves
            // to another one.
            _container.CollectionChanged += OnContainerCollectionChanged;
        }

        public void OnContainerCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Runs after the change. After an insert at or before the item, its index is already
            // one higher, so the one-based value went from index to index + 1: an item now at 4
            // went from 4 to 5. Replace, Move and Reset are ignored.
            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        int index = this.IndexOfItem;
                        if (args.NewStartingIndex <= index)
                        {
                            // check to see that the new starting index is less than the items current position in the matrix
                            RaisePropertyChanged("IndexOneBased", index, index + 1);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    {
                        int index = this.IndexOfItem;
                        if (args.OldStartingIndex <= index)
                        {
                            // After a removal at or before it, the item sits one lower: an item
                            // now at 3 reports one-based 5 becoming 4. The removed item itself
                            // gets -1, below any real starting index.
                            RaisePropertyChanged("IndexOneBased", index + 2, index + 1);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// 从1开始
        /// </summary>
        public int IndexOneBased
        {
            get
            {
                // 0 when the item is in no container.
                return IndexOfItem + 1;
            }
        }

        /// <summary>
        /// 从0开始
        /// </summary>
        public int IndexOfItem
        {
            get
            {
                int ix = -1;
                // Two linear scans of the container per read; -1 when there is no container or the
                // item is not in it.
                if (_container != null && _container.Contains(this))
                {
                    ix = _container.IndexOf(this);
                }
                return ix;
            }
        }

        // ICloneable as it is a ValueClass
        public Object Clone()
        {
            // Shallow copy: the clone keeps the same _container until a collection sets its own.
            return this.MemberwiseClone();
        }
    }

    public class ObservableIndexedItemCollection<T> : ObservableCollection<T>, IObservableIndexedItemCollection where T : ObservableIndexedItem, new()
    {
        public ObservableIndexedItemCollection()
        {
            // The collection listens to itself, so every structural change, including Add, Insert
            // and indexer writes, sets containers and hooks item events.
            this.CollectionChanged += AfterCollectionChanged;
        }

        protected override void ClearItems()
        {
            // A Reset lists no old items, so handlers are detached here while the items are still
            // present.
            foreach (var item in this)
            {
                item.PropertyChangedExtended -= OnItemChanged;
            }
            base.ClearItems();
        }

        private void AfterCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // 如果不是replace, 则采用OldItems
            List<ObservableIndexedItem> oldItems = null;

            if (args.Action != NotifyCollectionChangedAction.Reset && args.OldItems != null)
            {
                oldItems = args.OldItems.Cast<ObservableIndexedItem>().ToList();
            }

            List<ObservableIndexedItem> newItems = null;

            // reset情况下，
            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                // After a Reset the collection is already empty when this runs, so this list is
                // empty too.
                newItems = ((sender as IEnumerable<T>).Cast<ObservableIndexedItem>()).ToList();
            }
            else if (args.NewItems != null)
            {
                newItems = args.NewItems.Cast<ObservableIndexedItem>().ToList();
            }

            if (oldItems != null)
            {
                // Old items are detached before new ones attach, so a Move, which lists the same
                // item in both, ends with one subscription.
                foreach (var item in oldItems)
                {
                    item.PropertyChangedExtended -= OnItemChanged;
                }
            }

            if (newItems != null)
            {
                foreach (var item in newItems)
                {
                    item.setContainer(this);

                    item.PropertyChangedExtended += OnItemChanged;
                }
            }

            //触发外部事件
            if (ListItemChanged != null)
            {
                ListItemChanged(this, args);
            }
        }

        // When the cell data value is changed, call the handler to raise the "table changed" event
        private void OnItemChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // 触发修改事件
            if (ListItemChanged != null)
            {
                // A property change on an item is reported as a Replace of that item by itself at
                // its current index.
                NotifyCollectionChangedEventArgs args2 = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, sender, sender, (sender as ObservableIndexedItem).IndexOfItem);
                ListItemChanged(this, args2);
            }
        }

        public ListIndexedItemChangedEvent ListItemChanged;
        protected bool _protected = false;
        public bool IsProtected
        {
            get
            {
                return _protected;
            }
            set
            {
                _protected = value;
            }
        }
    }

}
