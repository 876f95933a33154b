/*
 * Keeps several indexed-item collections in step. A change made through one of the *BySender
 * methods is announced to every registered listener except the sender, and each listener applies
 * the same change to its own list in OnVerticesChanged without announcing it again. Announcements
 * carry the changed items themselves, and receivers find rows by the item's index in the
 * collection it was last assigned to; that is why removals are reported before the list changes,
 * in descending index order. _sender holds the originator for one call, and _protected blocks
 * broadcasting while one is under way or while a mirrored change is applied. VertexTable adds
 * empty text rows, places incoming rows before trailing empty ones and also raises
 * ListItemChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Version 2: 不带PropertyItemChanged事件
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ObservableCollectionWithIndexedEvents<T> : ObservableCollection<T>, IObservableIndexedItemCollection, IOnVertexChangedEvent where T : ObservableIndexedItem, new()
    {
        /// <summary>
        /// Originator of the change in progress; set at the start of each *BySender call and
        /// cleared at its end and after every broadcast.
        /// </summary>
        private Object _sender = null;
        /// <summary>
        /// While true, broadcast sends nothing. It is raised around a broadcast and around
        /// OnVerticesChanged, so a change being mirrored is not sent on again.
        /// </summary>
        protected bool _protected = false;

        // 内部顶点改变时触发的事件
        internal List<ListIndexedItemChangedEvent> indexed_item_changed_events = new List<ListIndexedItemChangedEvent>();
        /// <summary>
        /// CollectionChanged is not hooked here; the *BySender methods call on_collection_changed
        /// themselves, before changing the list except for Replace, which reports after it.
        /// </summary>
        public ObservableCollectionWithIndexedEvents()
        {
        }

        // 设置item的_container，需要在创建后被调用才完整
        internal void on_collection_changed(Object sender, NotifyCollectionChangedEventArgs args)
        {
            // reset情况下，
            List<ObservableIndexedItem> items = null;
            // A Reset carries no item list, so every element of the sender, which must then
            // enumerate as T, is reassigned. Other actions use NewItems, and Remove has none, so
            // removed items keep their container.
            if (args.Action == NotifyCollectionChangedAction.Reset)
            {
                items = ((sender as IEnumerable<T>).Cast<ObservableIndexedItem>()).ToList();
            }
            else if (args.NewItems != null)
            {
                items = args.NewItems.Cast<ObservableIndexedItem>().ToList();
            }

            if (items != null)
            {
                foreach (var item in items)
                {
                    // Items report their index from the collection they were last assigned to, so
                    // this makes the new rows look themselves up here.
                    item.setContainer(this);
                }
            }

            // With no explicit sender, the originator is taken from an item's container, or from
            // the sender itself when it is a listener; if it stays null, every listener is called.
            if (_sender == null)
            {
                if (sender is ObservableIndexedItem)
                {
                    _sender = (sender as ObservableIndexedItem)._container;
                }
                else if (sender is IOnVertexChangedEvent)
                {
                    _sender = sender;
                }
            }
            //被动型函数会在配置阶段被触发，如OnAxisVerticesChanged，此种情况下_sender不会为null
            //主动函数AddVerticesBySender等，那么直接使用_sender
            broadcast(_sender, args);
            _sender = null;
        }

        public void AddListener(IOnVertexChangedEvent listener)
        {
            if (listener != null)
            {
                // Each call adds one delegate, so registering the same listener twice makes it
                // receive every change twice.
                indexed_item_changed_events.Add(new ListIndexedItemChangedEvent(listener.OnVerticesChanged));
            }
        }

        public void RemoveListener(IOnVertexChangedEvent listener)
        {
            // Delegates with the same target and method compare equal, so a fresh delegate finds
            // the one AddListener stored; List.Remove takes out only the first match.
            if (listener != null && indexed_item_changed_events.Contains(new ListIndexedItemChangedEvent(listener.OnVerticesChanged)))
            {
                indexed_item_changed_events.Remove(new ListIndexedItemChangedEvent(listener.OnVerticesChanged));
            }
        }


        /// <summary>
        /// 内部调用，NewItems和NewStartingIndex必须设置
        /// </summary>
        public void AddItemBySender(List<T> input, Object sender)
        {
            _sender = sender;

            if (input != null)
            {
                // Built without an index, so NewStartingIndex is -1.
                NotifyCollectionChangedEventArgs args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, input);

                // Listeners hear of the items, and the items take this collection as container,
                // before the items are appended here.
                on_collection_changed(_sender, args);

                foreach (var item in input)
                {
                    base.Add(item);
                }
            }

            _sender = null;
        }


        /// <summary>
        /// 内部调用，OldItems和OldStartingIndex必须设置
        /// </summary>
        public void RemoveItemBySender(List<T> input, Object sender)
        {
            _sender = sender;

            if (input != null)
            {
                // Only items actually present are reported and removed, last index first, so
                // receivers removing by pre-change index hit the right rows.
                List<T> existing = input.Where(v => base.Contains(v)).OrderByDescending(v => base.IndexOf(v)).ToList();

                NotifyCollectionChangedEventArgs args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, existing);

                // Reported before removal because receivers look up each item's position in the
                // collection it was last assigned to, usually this one, and that position is lost
                // once it is removed.
                on_collection_changed(_sender, args);

                foreach (var item in existing)
                {
                    base.Remove(item);
                }
            }

            _sender = null;

        }

        /// <summary>
        /// 内部调用，OldItems和OldStartingIndex必须设置
        /// </summary>
        public void ReplaceItemBySender(List<T> input, Object sender)
        {
            _sender = sender;

            if (input != null)
            {
                // 需要反查找oldItems
                List<T> oldItems = new List<T>();
                // Each input item names its target row by its own IndexOfItem, read from the
                // collection it was last assigned to; only in-range indexes contribute an old
                // item.
                foreach (var item in input)
                {
                    int ix = item.IndexOfItem;
                    if (ix >= 0 && ix < this.Count)
                    {
                        oldItems.Add(base[ix]);
                    }
                }

                NotifyCollectionChangedEventArgs args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, input, oldItems);

                foreach (var item in input)
                {
                    int ix = item.IndexOfItem;
                    if (ix >= 0 && ix < this.Count)
                    {
                        // An in-range index overwrites that row; a negative or too-large one
                        // appends the item instead.
                        base[ix] = item;
                    }
                    else
                    {
                        base.Add(item);
                    }
                }

                // Reported after the change; on_collection_changed then makes this collection the
                // container of the new items.
                on_collection_changed(_sender, args);
            }

            _sender = null;
        }


        /// <summary>
        /// 内部调用，OldItems和OldStartingIndex必须设置
        /// </summary>
        public void ClearListBySender(Object sender)
        {
            // An empty list raises nothing.
            if (this.Count > 0)
            {
                List<T> items = new List<T>();
                // Collected last to first; RemoveItemBySender sorts them by descending index again
                // anyway.
                for (int i = this.Count - 1; i >= 0; i--)
                {
                    items.Add(base[i]);
                }

                //sender在这儿传入
                RemoveItemBySender(items, sender);
            }
        }

        // 这个函数被sender直接调用，执行具体操作，然后broadcast
        internal virtual void broadcast(Object sender, NotifyCollectionChangedEventArgs args)
        {
            // Not re-entrant: a broadcast started while another one or OnVerticesChanged runs here
            // is dropped, not queued.
            if (!_protected)
            {
                _protected = true;
                foreach (var action in indexed_item_changed_events)
                {
                    IOnVertexChangedEvent action_obj = action.Target as IOnVertexChangedEvent;
                    IOnVertexChangedEvent sender_obj = sender as IOnVertexChangedEvent;

                    //根据response的对象，避免发回
                    //_sender是其他ObservableCollectionWithIndexedEvents
                    if (action != null && action_obj != sender_obj)
                    {
                        // The listener that is the sender, compared by reference, is skipped, so a
                        // change is not sent back to where it came from; the others get this
                        // collection as the sender.
                        action.Invoke(this, args);
                    }
                }

                _protected = false;
            }
        }


        // 响应其它ObservableCollectionWithIndexedEvents，在sender内部执行具体操作，不会发生循环
        public virtual void OnVerticesChanged(Object sender, NotifyCollectionChangedEventArgs args)
        {
            _protected = true;//保持args正确性

            if (args != null)
            {
                if (args.Action == NotifyCollectionChangedAction.Add && args.NewItems != null)
                {
                    //这里Insert不行，因为会导致顶点连接的异常
                    foreach (T item in args.NewItems)
                    {
                        base.Add(item);
                    }
                }
                else if (args.Action == NotifyCollectionChangedAction.Remove && args.OldItems != null)
                {
                    foreach (var item in args.OldItems)
                    {
                        // Position comes from the collection the item was last assigned to,
                        // usually the sender, which reports before removing. Because the sender
                        // lists items by descending index, one removal does not shift the rows
                        // still to come; -1 means the item was not found there.
                        int ix = (item as T).IndexOneBased - 1;
                        if (ix != -1)// may be removed already
                        {
                            RemoveAt(ix);
                        }
                    }
                }
                else if (args.Action == NotifyCollectionChangedAction.Replace && args.NewItems != null)
                {
                    for (int k = 0; k < args.NewItems.Count; k++)
                    {
                        T newItem = args.NewItems[k] as T;
                        int ix = newItem.IndexOfItem;
                        // The row is the new item's index in the collection it was last assigned
                        // to, and it must lie within this list.
                        this[ix] = newItem;
                    }
                }
                else if (args.Action == NotifyCollectionChangedAction.Reset)
                {
                    Clear();
                }
            }

            _protected = false;
        }

        // 保护调用
        public bool IsProtected
        {
            get
            {
                // Lets outside code mute or restore broadcasting; it is the same flag that
                // broadcast and OnVerticesChanged set and clear.
                return _protected;
            }
            set
            {
                _protected = value;
            }
        }
    }


    // 存储3D文本的类
    public class VertexTable : ObservableCollectionWithIndexedEvents<ObservableVertex3DText>
    {
        // 外部顶点改变时触发的事件
        public ListIndexedItemChangedEvent ListItemChanged;

        public VertexTable()
        {
            // A new table starts with ten empty rows, each with this table as container.
            AddEntries(0, 10);
        }

        // 外部回调函数
        internal override void broadcast(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Same as the base broadcast, plus ListItemChanged raised last with the same
            // arguments, also only when not protected.
            if (!_protected)
            {
                _protected = true;
                foreach (var action in indexed_item_changed_events)
                {
                    IOnVertexChangedEvent action_obj = action.Target as IOnVertexChangedEvent;
                    IOnVertexChangedEvent sender_obj = sender as IOnVertexChangedEvent;

                    //根据response的对象，避免发回
                    //_sender是其他ObservableCollectionWithIndexedEvents
                    if (action != null && action_obj != sender_obj)
                    {
                        action.Invoke(this, args);
                    }
                }

                if (ListItemChanged != null)
                {
                    ListItemChanged(this, args);
                }

                _protected = false;
            }
        }

        /// <summary>
        /// 在指定位置插入n个空表项
        /// </summary>
        public void AddEntries(int start_index, int n)
        {
            // start_index is clamped to 0..Count, and n of 0 or less adds nothing. Every row is
            // inserted at the same index, which does not matter since they are all empty.
            if (start_index < 0)
            {
                start_index = 0;
            }
            if (start_index >= Count)
            {
                start_index = Count;
            }

            for (int i = 0; i < n; i++)
            {
                ObservableVertex3DText xyz = new ObservableVertex3DText();
                // Insert does not set the container, so it is set here; a collection that later
                // reports the row as added or replaced takes it over.
                xyz.setContainer(this);

                Insert(start_index, xyz);
            }
        }

        // 响应其它ObservableCollectionWithIndexedEvents，在sender内部执行具体操作，不会发生循环
        // 需要特化处理
        public override void OnVerticesChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            _protected = true;//保持args正确性

            if (args != null)
            {
                if (args.Action == NotifyCollectionChangedAction.Add && args.NewItems != null)
                {
                    foreach (ObservableVertex3DText item in args.NewItems)
                    { // 维持X{}Y{}Z{}相对顺序
                        // The target is Count plus the item's place in NewItems, and
                        // FindLastNonEmptyData walks back over trailing empty rows. With 10 rows
                        // of which 0 to 2 are numeric, the first item gets 10 and is inserted at
                        // 3; with 3 rows all numeric both values are 3 and it is appended. Later
                        // items in a batch land after earlier numeric ones.
                        int index = this.Count + args.NewItems.IndexOf(item);

                        int index_2 = FindLastNonEmptyData(index);
                        if (index == index_2)
                        {
                            Add(item);
                        }
                        else
                        {   // 从表后向表前搜索，搜到有数据的行，将item插入到此位置
                            Insert(index_2, item);
                        }
                    }
                }
                else if (args.Action == NotifyCollectionChangedAction.Remove && args.OldItems != null)
                {
                    foreach (var item in args.OldItems)
                    {
                        // Uses the item's index in the collection it was last assigned to; rows
                        // are removed in the order received.
                        int ix = (item as ObservableVertex3DText).IndexOfItem;
                        if (ix != -1)// may be removed already
                        {
                            RemoveAt(ix);
                        }
                    }
                }
                else if (args.Action == NotifyCollectionChangedAction.Replace && args.NewItems != null)
                {
                    for (int k = 0; k < args.NewItems.Count; k++)
                    {
                        ObservableVertex3DText newItem = args.NewItems[k] as ObservableVertex3DText;
                        int ix = newItem.IndexOfItem;
                        this[ix] = newItem;
                    }
                }
                else if (args.Action == NotifyCollectionChangedAction.Reset)
                {
                    // Clear also drops the empty rows the table was created with.
                    Clear();
                }
            }

            _protected = false;
        }

        // 查找最后一个有数据的行之后的位置
        public int FindLastNonEmptyData(int input)
        {
            // Returns the lowest index such that every row from it up to input - 1 is empty or
            // beyond Count, or input itself when row input - 1 holds data; an all-empty table
            // gives 0. A row counts as data only when X, Y and Z all parse.
            int index_out = input;
            for (int i = input - 1; i >= 0; i--)
            {
                bool exists = false;
                if (i < Count)
                {
                    double[] values;
                    exists = this[i].IsNumerical(out values);
                }

                if (i >= 0)
                {
                    if (exists)
                    {
                        break;
                    }
                    else
                    {
                        index_out = i;
                    }
                }
            }
            return index_out;
        }
    }

    // 顶点测试
    public class TestPoly : IOnVertexChangedEvent
    {
        // 顶点集合
        private ObservableCollectionWithIndexedEvents<ObservableVertex3D> test_collection = new ObservableCollectionWithIndexedEvents<ObservableVertex3D>();

        // 构造函数
        public TestPoly()
        {

        }

        /// <summary>
        /// The handler ignores every notification.
        /// </summary>
        public void OnVerticesChanged(object sender, NotifyCollectionChangedEventArgs args)
        {

        }
    }

}
