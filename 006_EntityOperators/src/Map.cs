/*
 * Provides two-way and one-to-many map containers built on Dictionary, HashSet, List and LINQ
 * lookups. Oneto1 keeps two dictionaries holding mirrored entries so either side can be looked up
 * from the other, and its nested Indexer wraps one of them with lookups that yield default values
 * instead of throwing. MtoN appends every pair to two lists and exposes grouped lookups that only
 * UpdateTable rebuilds, so callers must run it after changes. The keyed set and list classes
 * extend Dictionary with add-or-merge helpers, inversion, key subsets and shallow clones. The two
 * observable classes hide the base mutators so they can raise CollectionChanged events.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace EntityOperators
{
    namespace Map
    {
        /// <summary>
        /// Two-way one-to-one map backed by a forward and a reverse dictionary with mirrored
        /// entries. Add keeps them mirrored by refusing any pair whose either side is already
        /// present, and Count checks that their sizes still match.
        /// </summary>
        public class Oneto1<T1, T2>
        {
            /// <summary>
            /// A negative n is clamped to zero because Dictionary rejects a negative capacity. The
            /// Indexers wrap these same dictionary instances, so they see every later Add and
            /// ClearMap.
            /// </summary>
            public Oneto1(int n = 0)
            {
                int capacity = n < 0 ? 0 : n;
                _forward = new Dictionary<T1, T2>(capacity);
                _reverse = new Dictionary<T2, T1>(capacity);
                Forward = new Indexer<T1, T2>(_forward);
                Reverse = new Indexer<T2, T1>(_reverse);
            }
            /// <summary>
            /// Returns false and changes nothing when t1 is already a forward key or t2 is already
            /// a reverse key; after Add(1, 10), both Add(1, 20) and Add(2, 10) return false. Both
            /// checks run before either insert, so a rejected pair never leaves one dictionary
            /// updated alone.
            /// </summary>
            public bool Add(T1 t1, T2 t2)
            {
                if (_forward.ContainsKey(t1) ||
                    _reverse.ContainsKey(t2))
                {
                    return false;
                }
                _forward.Add(t1, t2);
                _reverse.Add(t2, t1);
                return true;
            }
            /// <summary>
            /// Returns the pair count, or -1 as a marker when the forward and reverse dictionaries
            /// hold different numbers of entries.
            /// </summary>
            public int Count()
            {
                if (_forward.Count != _reverse.Count)
                {
                    return -1;
                }
                return _forward.Count;
            }
            /// <summary>
            /// Exposes the live forward dictionary as a sequence of pairs, so it reflects later
            /// Adds and ClearMap rather than being a snapshot.
            /// </summary>
            public IEnumerable<KeyValuePair<T1, T2>> ForwardDictionary
            {
                get { return _forward; }
            }
            public IEnumerable<KeyValuePair<T2, T1>> ReverseDictionary
            {
                get { return _reverse; }
            }
            public Indexer<T1, T2> Forward { get; private set; }
            public Indexer<T2, T1> Reverse { get; private set; }
            /// <summary>
            /// Clears both dictionaries together so the mirrored state stays consistent; Indexers
            /// obtained earlier then see empty maps.
            /// </summary>
            public void ClearMap()
            {
                _forward.Clear();
                _reverse.Clear();
            }

            #region METHODS_AND_DATA
            private Dictionary<T1, T2> _forward;
            private Dictionary<T2, T1> _reverse;
            #endregion

            /// <summary>
            /// Lookup wrapper over one of the two dictionaries; it holds a reference rather than a
            /// copy, so reads and writes go straight to that dictionary.
            /// </summary>
            public class Indexer<T3, T4>
            {
                public Indexer(Dictionary<T3, T4> dictionary)
                {
                    _dictionary = dictionary;
                }
                public T4 this[T3 index]
                {
                    get
                    {
                        T4 res;
                        // TryGetValue leaves res at default(T4) on a miss, so a missing key reads
                        // as null or zero instead of throwing KeyNotFoundException.
                        _dictionary.TryGetValue(index, out res);
                        return res;
                    }
                    // The setter inserts or overwrites in the wrapped dictionary only; the
                    // opposite dictionary is not touched.
                    set { _dictionary[index] = value; }
                }
                public bool TryGetValue(T3 k, out T4 v)
                {
                    return _dictionary.TryGetValue(k, out v);
                }
                public bool ContainsKey(T3 k)
                {
                    // A null key short-circuits to false instead of reaching
                    // Dictionary.ContainsKey, which throws ArgumentNullException on null.
                    return k != null && _dictionary.ContainsKey(k);
                }
                public bool ContainsValue(T4 v)
                {
                    // A null value also returns false here; ContainsValue scans every entry, so
                    // this check is linear in the map size.
                    return v != null && _dictionary.ContainsValue(v);
                }

                #region METHODS_AND_DATA
                private Dictionary<T3, T4> _dictionary;

                #endregion
            }
        }
        /// <summary>
        /// Many-to-many map that appends each pair to a forward list and to a mirrored reverse
        /// list, keeping duplicates. Forward and Reverse are snapshots built by UpdateTable, so the
        /// effects of Add, RemoveT1, RemoveT2 and ClearMap are not visible through them until it
        /// runs again, and both are null before its first call.
        /// </summary>
        public class MtoN<T1, T2>
        {
            /// <summary>
            /// Appends to both lists without a duplicate check; adding (1, 2) twice stores it twice
            /// in each list, and after UpdateTable key 1 lists 2 twice.
            /// </summary>
            public void Add(T1 t1, T2 t2)
            {
                _fkvs.Add(new KeyValuePair<T1, T2>(t1, t2));
                _rkvs.Add(new KeyValuePair<T2, T1>(t2, t1));
            }
            /// <summary>
            /// Removes every pair whose T1 equals t1 from both lists. Matches are gathered first
            /// and removed in a second loop because removing from a List while a foreach enumerates
            /// it throws InvalidOperationException.
            /// </summary>
            public void RemoveT1(T1 t1)
            {
                var removeList = new List<KeyValuePair<T1, T2>>();
                foreach (var f in _fkvs)
                {
                    T1 k = f.Key;
                    if (k.Equals(t1))
                    {
                        removeList.Add(f);
                    }
                }
                foreach (var r in removeList)
                {
                    // List.Remove drops the first equal pair, and removeList holds one entry per
                    // stored copy, so every duplicate copy is removed.
                    _fkvs.Remove(r);
                }
                var removeList2 = new List<KeyValuePair<T2, T1>>();
                foreach (var f in _rkvs)
                {
                    // In the reverse list t1 sits in Value, so the match here is on Value rather
                    // than Key.
                    T1 k = f.Value;
                    if (k.Equals(t1))
                    {
                        removeList2.Add(f);
                    }
                }
                foreach (var r in removeList2)
                {
                    _rkvs.Remove(r);
                }
            }
            /// <summary>
            /// Mirror of RemoveT1: it matches t2 on Value in the forward list and on Key in the
            /// reverse list, using the same collect-then-remove pattern.
            /// </summary>
            public void RemoveT2(T2 t2)
            {
                var removeList = new List<KeyValuePair<T1, T2>>();
                foreach (var f in _fkvs)
                {
                    T2 k = f.Value;
                    if (k.Equals(t2))
                    {
                        removeList.Add(f);
                    }
                }
                foreach (var r in removeList)
                {
                    _fkvs.Remove(r);
                }
                var removeList2 = new List<KeyValuePair<T2, T1>>();
                foreach (var f in _rkvs)
                {
                    T2 k = f.Key;
                    if (k.Equals(t2))
                    {
                        removeList2.Add(f);
                    }
                }
                foreach (var r in removeList2)
                {
                    _rkvs.Remove(r);
                }
            }
            /// <summary>
            /// Appends this map's pairs to m2n, read from the reverse list and swapped back to (T1,
            /// T2) order, then refreshes m2n's lookups. The existing pairs in m2n are kept, and a
            /// null m2n does nothing.
            /// </summary>
            public void CopyTo(MtoN<T1, T2> m2n)
            {
                if (m2n != null)
                {
                    for (int i = 0; i < _rkvs.Count; ++i)
                    {
                        var kv = _rkvs[i];
                        m2n.Add(kv.Value, kv.Key);
                    }
                    m2n.UpdateTable();
                }
            }
            /// <summary>
            /// Sums both lists, and each Add appends to both, so this is twice the number of stored
            /// pairs: three Adds give 6.
            /// </summary>
            public int Count()
            {
                return _fkvs.Count + _rkvs.Count;
            }
            /// <summary>
            /// Returns the snapshot built by the last UpdateTable call, or null before the first
            /// call.
            /// </summary>
            public Lookup<T1, T2> Forward
            {
                get { return _ftbl; }
            }
            public IEnumerable<T1> ForwardKeys
            {
                // Each grouping appears once, so this yields distinct T1 keys in the order they
                // first occur in the forward list.
                get { return _ftbl.Select(f => f.Key); }
            }
            /// <summary>
            /// Writes the first value found for key into value and leaves value unchanged on a
            /// miss; the return value tells which case happened. With (1, 5) and then (1, 7) added,
            /// GetForward(1, ref v) sets v to 5.
            /// </summary>
            public bool GetForward(T1 key, ref T2 value)
            {
                IEnumerable<T2> v;
                bool result = GetForward(key, out v);
                value = v.Any() ? v.First() : value;
                return result;
            }
            public bool GetForward(T1 key, out IEnumerable<T2> values)
            {
                // A Lookup indexer returns an empty sequence rather than throwing for an absent
                // key, so a miss gives false together with an empty values.
                values = _ftbl[key];
                return values.Any();
            }
            public Lookup<T2, T1> Reverse
            {
                get { return _rtbl; }
            }
            public IEnumerable<T2> ReverseKeys
            {
                get { return _rtbl.Select(r => r.Key); }
            }
            /// <summary>
            /// Reverse-side twin of the ref GetForward: it writes the first T1 stored for key and
            /// leaves value untouched on a miss.
            /// </summary>
            public bool GetReverse(T2 key, ref T1 value)
            {
                IEnumerable<T1> v;
                bool result = GetReverse(key, out v);
                value = v.Any() ? v.First() : value;
                return result;
            }
            public bool GetReverse(T2 key, out IEnumerable<T1> values)
            {
                values = _rtbl[key];
                return values.Any();
            }
            /// <summary>
            /// Rebuilds both lookups from the current lists; ToLookup groups by Key and keeps
            /// values in list order. Because it is virtual, a subclass can change how the tables
            /// are built, and CopyTo calls it on its target.
            /// </summary>
            public virtual void UpdateTable()
            {
                _ftbl = (Lookup<T1, T2>)_fkvs.ToLookup(v => v.Key, v => v.Value);
                _rtbl = (Lookup<T2, T1>)_rkvs.ToLookup(v => v.Key, v => v.Value);
            }
            /// <summary>
            /// Empties both lists, but _ftbl and _rtbl keep the old groupings until UpdateTable
            /// runs again.
            /// </summary>
            public void ClearMap()
            {
                if (_fkvs != null)
                {
                    _fkvs.Clear();
                }
                if (_rkvs != null)
                {
                    _rkvs.Clear();
                }
            }

            #region METHODS_AND_DATA
            /// <summary>
            /// Grouped views of the two pair lists, assigned only in UpdateTable.
            /// </summary>
            protected Lookup<T1, T2> _ftbl;
            protected Lookup<T2, T1> _rtbl;

            /// <summary>
            /// Forward and reverse pair lists kept in step by Add and the two Remove methods; they
            /// are the source that UpdateTable and CopyTo read.
            /// </summary>
            private List<KeyValuePair<T1, T2>> _fkvs =
                new List<KeyValuePair<T1, T2>>();
            private List<KeyValuePair<T2, T1>> _rkvs =
                new List<KeyValuePair<T2, T1>>();
            #endregion
        }
        /// <summary>
        /// Dictionary whose keys are whole sets of KEY, each mapped to a set of VALUE. The default
        /// constructor uses HashSet's set comparer, so keys match by content: {1, 2} and {2, 1}
        /// reach the same entry.
        /// </summary>
        public class MKHashSet<KEY, VALUE> :
            Dictionary<HashSet<KEY>, HashSet<VALUE>>
        {
            public MKHashSet(int n = 0)
                : base(n < 0 ? 0 : n, HashSet<KEY>.CreateSetComparer()) { }
            public MKHashSet(IEqualityComparer<HashSet<KEY>> comparer,
                int n = 0)
                : base(n < 0 ? 0 : n, comparer) { }
            /// <summary>
            /// Returns false for a null key or value; otherwise it adds value to the set for key,
            /// creating an empty set first, and returns true even if value was already there. A new
            /// entry stores the caller's key set itself, so changing that set later changes the
            /// key's hash.
            /// </summary>
            public bool Add(HashSet<KEY> key, VALUE value)
            {
                if (key == null || value == null)
                {
                    return false;
                }
                HashSet<VALUE> values;
                if (!TryGetValue(key, out values))
                {
                    values = new HashSet<VALUE>();
                    // This call resolves to the base Dictionary.Add because values is a
                    // HashSet<VALUE>, not a VALUE.
                    Add(key, values);
                }
                values.Add(value);
                return true;
            }
        }
        /// <summary>
        /// One-to-many map from a key to a set of distinct values, with merge-on-add helpers.
        /// Several helpers store existing HashSet instances rather than copies, so one set can end
        /// up shared between maps.
        /// </summary>
        public class KeyedHashset<KEY, VALUE> :
            Dictionary<KEY, HashSet<VALUE>>
        {
            public KeyedHashset(int n = 0) : base(n < 0 ? 0 : n) { }
            /// <summary>
            /// Adds value to the set for key, creating the set on first use; adding a value already
            /// present changes nothing.
            /// </summary>
            public void Add(KEY key, VALUE value)
            {
                HashSet<VALUE> values;
                if (!TryGetValue(key, out values))
                {
                    values = new HashSet<VALUE>();
                    base.Add(key, values);
                }
                values.Add(value);
            }
            /// <summary>
            /// Ignores a null set. For an existing key, the items are merged into the stored set;
            /// for a new key, the caller's set object itself becomes the stored value, so later
            /// changes to it show up here.
            /// </summary>
            public void Add(KEY key, HashSet<VALUE> set)
            {
                if (set == null)
                {
                    return;
                }
                HashSet<VALUE> values;
                if (TryGetValue(key, out values))
                {
                    foreach (var v in set)
                    {
                        values.Add(v);
                    }
                }
                else
                {
                    base.Add(key, set);
                }
            }
            /// <summary>
            /// Like the set overload, but it always copies the items into a set owned by this map,
            /// so the caller's sequence is never stored; the sequence is enumerated once.
            /// </summary>
            public void AddRange(KEY key, IEnumerable<VALUE> set)
            {
                if (set == null)
                {
                    return;
                }
                HashSet<VALUE> values;
                if (!TryGetValue(key, out values))
                {
                    base.Add(key, values = new HashSet<VALUE>());
                }
                foreach (var v in set)
                {
                    values.Add(v);
                }
            }
            public KeyedHashset<VALUE, KEY> InverseMap(int cap = 0)
            {
                return KeyedHashset<KEY, VALUE>.InverseMap(this, cap);
            }
            /// <summary>
            /// Builds a new map from each value to the set of keys that held it: {a: {x, y}, b:
            /// {x}} becomes {x: {a, b}, y: {a}}. A null input returns null, null or empty value
            /// sets contribute nothing, and cap is the starting capacity, with negatives clamped to
            /// zero.
            /// </summary>
            public static KeyedHashset<VALUE, KEY> InverseMap(
                KeyedHashset<KEY, VALUE> a2bs, int cap = 0)
            {
                if (a2bs == null)
                {
                    return null;
                }
                KeyedHashset<VALUE, KEY> b2as =
                    new KeyedHashset<VALUE, KEY>(cap);
                foreach (KeyValuePair<KEY, HashSet<VALUE>> attrPair in a2bs)
                {
                    KEY sourceEntity = attrPair.Key;
                    HashSet<VALUE> targetEntities = attrPair.Value;
                    if (targetEntities != null)
                    {
                        foreach (VALUE targetEntity in targetEntities)
                        {
                            b2as.Add(targetEntity, sourceEntity);
                        }
                    }
                }
                return b2as;
            }
            public KeyedHashset<KEY, VALUE> SubSet(IEnumerable<KEY> keys)
            {
                return KeyedHashset<KEY, VALUE>.SubSet(this, keys);
            }
            /// <summary>
            /// Returns a map holding only the requested keys that exist in k2vs; missing keys are
            /// skipped, and a null argument gives null. The result stores the same HashSet objects
            /// as k2vs, so editing a set in one map edits it in the other.
            /// </summary>
            public static KeyedHashset<KEY, VALUE> SubSet(
                KeyedHashset<KEY, VALUE> k2vs, IEnumerable<KEY> keys)
            {
                if (k2vs == null || keys == null)
                {
                    return null;
                }
                KeyedHashset<KEY, VALUE> tmp =
                    new KeyedHashset<KEY, VALUE>();
                foreach (var key in keys)
                {
                    HashSet<VALUE> val;
                    if (k2vs.TryGetValue(key, out val))
                    {
                        tmp.Add(key, val);
                    }
                }
                return tmp;
            }
            public KeyedHashset<KEY, VALUE> KeyValuePairClone()
            {
                return KeyedHashset<KEY, VALUE>.KeyValuePairClone(this);
            }
            /// <summary>
            /// Shallow clone: a new dictionary with the same keys, but each value is the original
            /// HashSet instance, because the set overload of Add stores a set directly when its key
            /// is new.
            /// </summary>
            public static KeyedHashset<KEY, VALUE> KeyValuePairClone(
                KeyedHashset<KEY, VALUE> k2vs)
            {
                if (k2vs == null)
                {
                    return null;
                }
                KeyedHashset<KEY, VALUE> clone =
                    new KeyedHashset<KEY, VALUE>();
                foreach (var kvp in k2vs)
                {
                    clone.Add(kvp.Key, kvp.Value);
                }
                return clone;
            }
            public bool Concat(KeyedHashset<KEY, VALUE> kv)
            {
                return KeyedHashset<KEY, VALUE>.Concat(this, kv);
            }
            /// <summary>
            /// Merges every entry of kv2 into kv1 in place through the set overload of Add. Shared
            /// keys get kv2's items unioned into kv1's set, and new keys take kv2's set object
            /// itself. Returns false only when either map is null.
            /// </summary>
            public static bool Concat(
                KeyedHashset<KEY, VALUE> kv1, KeyedHashset<KEY, VALUE> kv2)
            {
                if (kv1 == null || kv2 == null)
                {
                    return false;
                }
                foreach (var sets in kv2)
                {
                    kv1.Add(sets.Key, sets.Value);
                }
                return true;
            }
        }
        /// <summary>
        /// One-to-many map like KeyedHashset, but backed by lists, so values keep their insertion
        /// order and duplicates.
        /// </summary>
        public class KeyedList<KEY, VALUE> : Dictionary<KEY, List<VALUE>>
        {
            public KeyedList(int n = 0) : base(n < 0 ? 0 : n) { }
            /// <summary>
            /// Appends value to the list for key, creating the list on first use; a repeated value
            /// is stored again.
            /// </summary>
            public void Add(KEY key, VALUE value)
            {
                List<VALUE> values;
                if (!TryGetValue(key, out values))
                {
                    values = new List<VALUE>();
                    base.Add(key, values);
                }
                values.Add(value);
            }
            /// <summary>
            /// Ignores a null key or list. For an existing key the items are appended; for a new
            /// key the caller's list object itself is stored, not a copy.
            /// </summary>
            public void Add(KEY key, List<VALUE> set)
            {
                if ((key == null) || (set == null))
                {
                    return;
                }
                List<VALUE> values;
                if (TryGetValue(key, out values))
                {
                    values.AddRange(set);
                }
                else
                {
                    base.Add(key, set);
                }
            }
            /// <summary>
            /// Same as the list overload, except that a new key receives a copy made with ToList,
            /// so the stored list is owned by this map.
            /// </summary>
            public void AddRange(KEY key, IEnumerable<VALUE> set)
            {
                if ((key == null) || (set == null))
                {
                    return;
                }
                List<VALUE> values;
                if (TryGetValue(key, out values))
                {
                    values.AddRange(set);
                }
                else
                {
                    base.Add(key, set.ToList());
                }
            }
            public KeyedList<VALUE, KEY> ReverseMap()
            {
                return KeyedList<KEY, VALUE>.ReverseMap(this);
            }
            /// <summary>
            /// Builds a value-to-keys map and keeps duplicates: {a: [x, x], b: [x]} becomes {x: [a,
            /// a, b]}. A null input returns null, and null lists are skipped.
            /// </summary>
            public static KeyedList<VALUE, KEY> ReverseMap(
                KeyedList<KEY, VALUE> a2bs)
            {
                if (a2bs == null)
                {
                    return null;
                }
                KeyedList<VALUE, KEY> b2as =
                    new KeyedList<VALUE, KEY>(0);
                foreach (KeyValuePair<KEY, List<VALUE>> attrPair in a2bs)
                {
                    KEY sourceEntity = attrPair.Key;
                    List<VALUE> targetEntities = attrPair.Value;
                    if (targetEntities != null)
                    {
                        foreach (VALUE targetEntity in targetEntities)
                        {
                            b2as.Add(targetEntity, sourceEntity);
                        }
                    }
                }
                return b2as;
            }
            public KeyedList<KEY, VALUE> SubSet(IEnumerable<KEY> keys)
            {
                return KeyedList<KEY, VALUE>.SubSet(this, keys);
            }
            /// <summary>
            /// Keeps only the requested keys found in k2vs and shares their List objects with k2vs;
            /// a null argument returns null.
            /// </summary>
            public static KeyedList<KEY, VALUE> SubSet(
                KeyedList<KEY, VALUE> k2vs, IEnumerable<KEY> keys)
            {
                if (k2vs == null || keys == null)
                {
                    return null;
                }
                KeyedList<KEY, VALUE> tmp =
                    new KeyedList<KEY, VALUE>(0);
                foreach (var key in keys)
                {
                    List<VALUE> val;
                    if (k2vs.TryGetValue(key, out val))
                    {
                        tmp.Add(key, val);
                    }
                }
                return tmp;
            }
            public KeyedList<KEY, VALUE> KeyValuePairClone()
            {
                return KeyedList<KEY, VALUE>.KeyValuePairClone(this);
            }
            /// <summary>
            /// Shallow clone: a new dictionary holding the same List instances, because the list
            /// overload of Add stores a list directly for a new key.
            /// </summary>
            public static KeyedList<KEY, VALUE> KeyValuePairClone(
                KeyedList<KEY, VALUE> k2vs)
            {
                if (k2vs == null)
                {
                    return null;
                }
                KeyedList<KEY, VALUE> clone =
                    new KeyedList<KEY, VALUE>(0);
                foreach (var kvp in k2vs)
                {
                    clone.Add(kvp.Key, kvp.Value);
                }
                return clone;
            }
        }
        /// <summary>
        /// Groups items into lists keyed by an integer id.
        /// </summary>
        public class IndexedCollection<T> :
            Dictionary<int, List<T>>
        {
            public IndexedCollection(int n = 0)
                : base(n < 0 ? 0 : n) { }
            /// <summary>
            /// Null items are dropped; any other input is appended to the list for id, which is
            /// created on first use.
            /// </summary>
            public void AddItem(int id, T input)
            {
                if (input != null)
                {
                    List<T> ts = null;
                    if (!TryGetValue(id, out ts))
                    {
                        ts = new List<T>();
                        this.Add(id, ts);
                    }
                    ts.Add(input);
                }
            }
            /// <summary>
            /// Returns the live list for id, or null when id has no entry, because TryGetValue
            /// leaves ts at its default.
            /// </summary>
            public List<T> Get(int id)
            {
                List<T> ts = null;
                TryGetValue(id, out ts);
                return ts;
            }
        }
        /// <summary>
        /// Dictionary that raises CollectionChanged from its own Add, AddRange, Remove, RemoveRange
        /// and Clear. These members hide the base ones rather than override them, so calls made
        /// through a Dictionary or IDictionary reference reach the base methods and raise nothing.
        /// </summary>
        public class LazyObservableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, INotifyCollectionChanged
        {
            /// <summary>
            /// A key that is already present is silently ignored, unlike Dictionary.Add, which
            /// throws; only a real insert raises an Add event for that single pair.
            /// </summary>
            public new void Add(TKey k, TValue v)
            {
                if (ContainsKey(k))
                {
                    return;
                }
                base.Add(k, v);
                KeyValuePair<TKey, TValue> item =
                    new KeyValuePair<TKey, TValue>(k, v);
                if (CollectionChanged != null)
                {
                    this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
                }
                return;
            }
            /// <summary>
            /// Adds each pair whose key is absent and raises one Add event listing only those
            /// pairs. Keys already present are skipped, including a key repeated within kvs, and no
            /// event fires when nothing was added.
            /// </summary>
            public void AddRange(IEnumerable<KeyValuePair<TKey, TValue>> kvs)
            {
                if (kvs == null)
                {
                    return;
                }
                var items = new List<KeyValuePair<TKey, TValue>>();
                foreach (var kvp in kvs)
                {
                    if (!ContainsKey(kvp.Key))
                    {
                        base.Add(kvp.Key, kvp.Value);
                        items.Add(kvp);
                    }
                }
                if (items.Count > 0 && CollectionChanged != null)
                {
                    this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, items));
                }
                return;
            }
            /// <summary>
            /// A missing key does nothing; the value is read before removal so that the Remove
            /// event can report the full pair.
            /// </summary>
            public new void Remove(TKey k)
            {
                TValue v;
                if (!TryGetValue(k, out v))
                {
                    return;
                }
                base.Remove(k);
                KeyValuePair<TKey, TValue> item =
                    new KeyValuePair<TKey, TValue>(k, v);
                if (CollectionChanged != null)
                {
                    this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
                }
                return;
            }
            /// <summary>
            /// Removes the keys that exist and reports them in one Remove event; absent keys are
            /// skipped, and nothing fires if none were found.
            /// </summary>
            public void RemoveRange(IEnumerable<TKey> ks)
            {
                if (ks == null)
                {
                    return;
                }
                var items = new List<KeyValuePair<TKey, TValue>>();
                foreach (var k in ks)
                {
                    TValue v;
                    if (TryGetValue(k, out v))
                    {
                        base.Remove(k);
                        items.Add(new KeyValuePair<TKey, TValue>(k, v));
                    }
                }
                if (items.Count > 0 && CollectionChanged != null)
                {
                    this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, items));
                }
                return;
            }
            /// <summary>
            /// The entries are copied first because base.Clear discards them. When there are
            /// subscribers, they get a Remove event listing those entries if there were any, then a
            /// Reset event, which fires even for an already empty dictionary.
            /// </summary>
            public new void Clear()
            {
                var items = this.ToArray();
                base.Clear();
                if (CollectionChanged != null)
                {
                    if (items.Length > 0)
                    {
                        this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, items));
                    }
                    this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
            }
            public event NotifyCollectionChangedEventHandler CollectionChanged;
        }
        /// <summary>
        /// HashSet counterpart of LazyObservableDictionary: Add and Remove events report only items
        /// actually added or removed, and calls made through a HashSet or ISet reference bypass
        /// these hiding members.
        /// </summary>
        public class LazyObservableHashSet<T> : HashSet<T>, INotifyCollectionChanged
        {
            /// <summary>
            /// Occurs when the collection changes.
            /// </summary>
            public event NotifyCollectionChangedEventHandler CollectionChanged;

            /// <summary>
            /// Adds an item to the set and raises the collection changed event.
            /// </summary>
            /// <param name="item">The object to add to the set.</param>
            public new bool Add(T item)
            {
                // HashSet.Add returns false for an item already present, so a duplicate raises no
                // event.
                var result = base.Add(item);
                if (result)
                {
                    this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
                }
                return result;
            }

            /// <summary>
            /// Adds a range of items and raises the collection changed event.
            /// </summary>
            /// <param name="items">The items.</param>
            public void AddRange(IEnumerable<T> items)
            {
                if (items == null)
                {
                    return;
                }

                var newitems = new List<T>();
                foreach (var item in items)
                {
                    // Calling base.Add rather than the hiding Add gives one batched event instead
                    // of one per item; duplicates within items are added and reported once.
                    if (base.Add(item))
                    {
                        newitems.Add(item);
                    }
                }
                if (newitems.Count > 0)
                {
                    this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newitems));
                }
            }

            /// <summary>
            /// Removes a specific object from the set and raises the collection changed event.
            /// </summary>
            /// <param name="item">The object to remove from the set.</param>
            /// <returns>
            /// True if <paramref name="item" /> was successfully removed; otherwise, false. This method also returns false if <paramref name="item" /> is not found in the set.
            /// </returns>
            public new bool Remove(T item)
            {
                var result = base.Remove(item);
                if (result)
                {
                    this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item));
                }
                return result;
            }

            /// <summary>
            /// Removes a range of items and raises the collection changed event.
            /// </summary>
            /// <param name="items">The items.</param>
            public void RemoveRange(IEnumerable<T> items)
            {
                if (items == null)
                {
                    return;
                }

                var oldItems = new List<T>();
                foreach (var item in items)
                {
                    // base.Remove avoids a per-item event, and only items that were actually
                    // present go into the batched Remove event.
                    if (base.Remove(item))
                    {
                        oldItems.Add(item);
                    }
                }
                if (oldItems.Count > 0)
                {
                    this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldItems));
                }
            }

            /// <summary>
            /// Clears the items and raises the collection changed event.
            /// </summary>
            public new void Clear()
            {
                // The snapshot is taken before clearing so the removed items can be reported;
                // Reset follows even when the set was already empty.
                var oldItems = this.ToArray();
                base.Clear();
                if (oldItems.Length > 0)
                {
                    this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, oldItems));
                }
                this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
    }
}
