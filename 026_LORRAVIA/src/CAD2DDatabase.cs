/*
 * Stores CAD nodes in three structures kept in step: an observable collection that batches change
 * notifications, a lookup by UID, and a list per exact runtime type. Readers go through
 * StartSearch and EndSearch. These briefly take the semaphore to raise a reader count, so several
 * searches can run at once. Writers hold the semaphore for the whole change and poll until that
 * count reaches zero, which shuts out new readers and waits for readers already running. Each
 * public mutator wraps work between BeginModification and EndModification. The underscore helpers
 * assume that lock is already held. Passing forceNotification, or calling FinalizeChanges, calls
 * ForceNotification on the collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using RFCCollections;

namespace LORRAVIA
{
    public class CAD2DDatabase
    {
        /// <summary>
        /// Read by the field initializers, so a change affects only databases and temporary
        /// geometry created afterwards.
        /// </summary>
        public static double DatabaseCollectionDelay = 0.100;

        /// <summary>
        /// The three events forward subscription straight to the underlying collection, so handlers
        /// attach to it and not to this object.
        /// </summary>
        public event NotifyCollectionChangedEventHandler NodesCollectionChanged { add { _nodes.CollectionChanged += value; } remove { _nodes.CollectionChanged-=value; } }
        public event NotifyCondensedCollectionChangedEventHandler NodeCollectionChangedCondensed { add { _nodes.CollectionChangedCondensed += value; } remove { _nodes.CollectionChangedCondensed -= value; } }
        public event NotifyCollectionFinalized NodeCollectionFinalized { add { _nodes.CollectionFinalized += value; } remove { _nodes.CollectionFinalized -= value; } }

        /// <summary>
        /// Holds every stored node and is the only structure that raises events; it must always
        /// hold the same nodes as the two dictionaries.
        /// </summary>
        private LORRAVIAObservableCollection<CADNode> _nodes = new LORRAVIAObservableCollection<CADNode>(DatabaseCollectionDelay);
        private Dictionary<string, CADNode> _uidToNode = new Dictionary<string, CADNode>();
        /// <summary>
        /// Keyed by GetType() of each node, never by a base type, so any subtype query has to scan
        /// every key.
        /// </summary>
        private Dictionary<Type, List<CADNode>> _typeToNodes = new Dictionary<Type, List<CADNode>>();
        /// <summary>
        /// A count of one makes it act both as the writer lock and as the gate a reader passes
        /// through before registering.
        /// </summary>
        private SemaphoreSlim _access = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Changed only through Interlocked; BeginModification polls it to know when running
        /// searches have finished.
        /// </summary>
        private int _searchingThreads = 0;

        /// <summary>
        /// Waiting on the semaphore makes a reader queue behind an active writer; it is released at
        /// once, so readers do not block one another.
        /// </summary>
        private void StartSearch()
        {
            _access.Wait();
            Interlocked.Increment(ref _searchingThreads);
            _access.Release();
        }
        /// <summary>
        /// Takes no lock, so finishing a search never waits.
        /// </summary>
        private void EndSearch()
        {
            Interlocked.Decrement(ref _searchingThreads);
        }

        /// <summary>
        /// Returns null when the UID is not stored.
        /// </summary>
        public CADNode GetNode(string UID)
        {
            StartSearch();
            _uidToNode.TryGetValue(UID, out CADNode node);
            EndSearch();
            return node;
        }

        /// <summary>
        /// The exact-type list is checked first, and other keys are scanned only when that list is
        /// missing or empty. This method and GetNumberOfNodes test keys with
        /// IsSubclassOfOrImplementsInterface, while GetNodes, GetFirstNode and RemoveNodesOfType
        /// use Type.IsSubclassOf.
        /// </summary>
        public bool ContainsAnyNodes(Type nodeType, bool includeSubTypes = true)
        {
            StartSearch();
            bool found = false;
            if (_typeToNodes.TryGetValue(nodeType, out List<CADNode> nodes) && nodes.Any())
            {
                found = true;
            }
            else if (includeSubTypes)
            {
                foreach (var nodepair in _typeToNodes)
                {
                    if (nodepair.Key.IsSubclassOfOrImplementsInterface(nodeType))
                    {
                        if (nodepair.Value.Any())
                        {
                            found = true;
                            break;
                        }
                    }
                }
            }
            EndSearch();
            return found;
        }

        /// <summary>
        /// Adds the exact-type count to the count of every key that passes the subtype test.
        /// </summary>
        public int GetNumberOfNodes(Type nodeType, bool includeSubTypes = true)
        {
            StartSearch();
            int count = 0;
            if (_typeToNodes.TryGetValue(nodeType, out List<CADNode> nodes))
            {
                count += nodes.Count;
            }

            if (includeSubTypes)
            {
                foreach (var nodepair in _typeToNodes)
                {
                    if (nodepair.Key.IsSubclassOfOrImplementsInterface(nodeType))
                    {
                        count += nodepair.Value.Count;
                    }
                }
            }
            EndSearch();
            return count;
        }

        /// <summary>
        /// Copies the collection under the search counter, so it is coordinated with
        /// modifications.
        /// </summary>
        public List<CADNode> GetAllNodes()
        {
            StartSearch();
            List<CADNode> nodes = new List<CADNode>();
            nodes.AddRange(_nodes);
            EndSearch();
            return nodes;
        }

        /// <summary>
        /// UIDs that are not stored are skipped, so the result can be shorter than the input. A UID
        /// that repeats gives a repeated entry.
        /// </summary>
        public List<CADNode> GetNodes(IList<string> uids)
        {
            StartSearch();
            List<CADNode> nodes = new List<CADNode>();
            foreach (var uid in uids)
            {
                _uidToNode.TryGetValue(uid, out CADNode node);
                if (node != null)
                {
                    nodes.Add(node);
                }
            }
            EndSearch();
            return nodes;
        }

        /// <summary>
        /// Nodes of the exact type come first, then those of each strict subclass key in dictionary
        /// order. IsSubclassOf is false for the type itself, so the exact list is not added twice.
        /// </summary>
        public List<CADNode> GetNodes(Type nodeType, bool includeSubTypes = true)
        {
            StartSearch();
            List<CADNode> nodes = new List<CADNode>();
            if (_typeToNodes.TryGetValue(nodeType, out List<CADNode> typeNodes))
            {
                nodes.AddRange(typeNodes);
            }
            if (includeSubTypes)
            {
                foreach (var nodePair in _typeToNodes)
                {
                    if (nodePair.Key.IsSubclassOf(nodeType))
                    {
                        nodes.AddRange(nodePair.Value);
                    }
                }
            }
            EndSearch();
            return nodes;
        }

        /// <summary>
        /// Each requested type is handled on its own. Overlapping types repeat nodes. For example,
        /// with [A, B] where B derives from A, B's nodes are added once in A's subclass scan and
        /// again for B itself.
        /// </summary>
        public List<CADNode> GetNodes(IList<Type> nodeTypes, bool includeSubTypes = true)
        {
            StartSearch();
            List<CADNode> nodes = new List<CADNode>();
            foreach (var nodeType in nodeTypes)
            {
                if (_typeToNodes.TryGetValue(nodeType, out List<CADNode> typeNodes))
                {
                    nodes.AddRange(typeNodes);
                }

                if (includeSubTypes)
                {
                    foreach (var nodePair in _typeToNodes)
                    {
                        if (nodePair.Key.IsSubclassOf(nodeType))
                        {
                            nodes.AddRange(nodePair.Value);
                        }
                    }
                }
            }
            EndSearch();
            return nodes;
        }

        /// <summary>
        /// Prefers the earliest stored node of the exact type. Subclass lists are searched only
        /// when none is found, and the search stops at the first non-empty one.
        /// </summary>
        public CADNode GetFirstNode(Type nodeType, bool includeSubTypes = true)
        {
            StartSearch();
            CADNode node = null;
            if (_typeToNodes.TryGetValue(nodeType, out List<CADNode> typeNodes))
            {
                if (typeNodes.Any())
                {
                    node = typeNodes.First();
                }
            }
            if (includeSubTypes && node == null)
            {
                foreach (var nodePair in _typeToNodes)
                {
                    if (nodePair.Key.IsSubclassOf(nodeType))
                    {
                        if (nodePair.Value.Any())
                        {
                            node = nodePair.Value.First();
                            break;
                        }
                    }
                }
            }
            EndSearch();
            return node;
        }

        /// <summary>
        /// The predicate runs while the search is active, and the matches are returned as a
        /// list.
        /// </summary>
        public IEnumerable<CADNode> GetNodes(Func<CADNode, bool> predicate)
        {
            // The predicate must not call a modifying method of this database. BeginModification
            // would then wait for this search's own count to drop and never return.
            StartSearch();
            var valid_nodes = _nodes.Where(predicate).ToList();
            EndSearch();
            return valid_nodes;
        }

        public CADNode[] GetNodes()
        {
            StartSearch();
            CADNode[] _nodes_copy = _nodes.ToArray();
            EndSearch();
            return _nodes_copy;
        }

        /// <summary>
        /// Returns null when nothing matches. The same limit on calling modifiers from the
        /// predicate applies.
        /// </summary>
        public CADNode GetFirstNode(Func<CADNode, bool> predicate)
        {
            StartSearch();
            CADNode node = _nodes.FirstOrDefault(predicate);
            EndSearch();
            return node;
        }

        /// <summary>
        /// The semaphore is taken before the count is checked so no new reader can register while
        /// the writer waits. The count is then polled every 10 ms until running searches have
        /// ended.
        /// </summary>
        private void BeginModification()
        {
            _access.Wait();
            while (_searchingThreads > 0)
            {
                Thread.Sleep(10);
            }
        }

        private void EndModification()
        {
            _access.Release();
        }

        /// <summary>
        /// Returns false and changes nothing when a node with the same UID is already stored.
        /// </summary>
        public bool AddNode(CADNode newNode, bool forceNotification = false)
        {
            BeginModification();
            bool addedNode = _addNode(newNode, forceNotification);
            EndModification();
            return addedNode;
        }
        /// <summary>
        /// The caller must hold the lock. The UID map is updated first, then the type list (created
        /// for the first node of a type), then the observable collection.
        /// </summary>
        private bool _addNode(CADNode newNode, bool forceNotification = false)
        {
            bool addedNode = false;
            if (!_uidToNode.ContainsKey(newNode.UID))
            {
                _uidToNode.Add(newNode.UID, newNode);
                Type nodeType = newNode.GetType();
                if (!_typeToNodes.ContainsKey(nodeType))
                {
                    _typeToNodes[nodeType] = new List<CADNode>() { newNode };
                }
                else
                {
                    _typeToNodes[nodeType].Add(newNode);
                }
                _nodes.Add(newNode);
                if (forceNotification) { _nodes.ForceNotification(); }
                addedNode = true;
            }
            return addedNode;
        }

        /// <summary>
        /// All or nothing against stored nodes: if any incoming UID already exists, nothing is
        /// added and false is returned. newNodes is enumerated twice, so a lazy sequence is
        /// evaluated twice. Repeats inside the batch are not caught by the pre-check. With [a, a]
        /// and a new, the first a is added, the second is rejected, and false is returned although
        /// a is stored.
        /// </summary>
        public bool AddNodes(IEnumerable<CADNode> newNodes, bool forceNotification = false)
        {
            BeginModification();
            bool containedNode = false;
            foreach (var newNode in newNodes)
            {
                if (_uidToNode.ContainsKey(newNode.UID))
                {
                    containedNode = true;
                    break;
                }
            }
            bool addedAllNodes = true;
            if (!containedNode)
            {
                foreach (var newNode in newNodes)
                {
                    addedAllNodes &= _addNode(newNode, false);
                }
                // One notification flush for the whole batch, since each _addNode was told not to
                // flush.
                if (forceNotification) { _nodes.ForceNotification(); }
            }
            EndModification();
            return (!containedNode && addedAllNodes);
        }

        /// <summary>
        /// Presence is checked by UID, but the type list and the collection are searched for the
        /// passed object itself.
        /// </summary>
        private bool _removeNode(CADNode nodeToRemove, bool forceNotification = false)
        {
            bool removedNode = false;
            if (_uidToNode.ContainsKey(nodeToRemove.UID))
            {
                _uidToNode.Remove(nodeToRemove.UID);
                _typeToNodes[nodeToRemove.GetType()].Remove(nodeToRemove); // we know the key and value exist
                _nodes.Remove(nodeToRemove);
                // Listeners are detached only after the node has left all three structures.
                nodeToRemove.DisconnectListeners();
                if (forceNotification) { _nodes.ForceNotification(); }
                removedNode = true;
            }
            return removedNode;
        }

        public bool RemoveNode(CADNode nodeToRemove, bool forceNotification = false)
        {
            BeginModification();
            bool removedNode = _removeNode(nodeToRemove, forceNotification);
            EndModification();
            return removedNode;
        }

        /// <summary>
        /// containedNode is set when a UID is missing; in that case nothing is removed and false is
        /// returned.
        /// </summary>
        private bool _removeNodes(IEnumerable<CADNode> nodesToRemove, bool forceNotification = false)
        {
            bool containedNode = false;
            foreach (var node in nodesToRemove)
            {
                if (!_uidToNode.ContainsKey(node.UID))
                {
                    containedNode = true;
                    break;
                }
            }

            if (!containedNode)
            {
                foreach (var node in nodesToRemove)
                {
                    _removeNode(node, false);
                }
                if (forceNotification) { _nodes.ForceNotification(); }
            }
            return (!containedNode);
        }

        public bool RemoveNodes(IEnumerable<CADNode> nodesToRemove, bool forceNotification = false)
        {
            BeginModification();
            bool removedAllNodes = _removeNodes(nodesToRemove, forceNotification);
            EndModification();
            return removedAllNodes;
        }

        /// <summary>
        /// Resolves the stored node from the UID, so callers need only the UID.
        /// </summary>
        private bool _removeNode(String UID, bool forceNotification = false)
        {
            bool removedNode = false;
            if (_uidToNode.ContainsKey(UID))
            {
                CADNode nodeToRemove = _uidToNode[UID];
                _uidToNode.Remove(UID);
                _typeToNodes[nodeToRemove.GetType()].Remove(nodeToRemove); // we know the key and value exist
                _nodes.Remove(nodeToRemove);
                nodeToRemove.DisconnectListeners();
                if (forceNotification) { _nodes.ForceNotification(); }
                removedNode = true;
            }
            return removedNode;
        }

        /// <summary>
        /// Same all-or-nothing rule as the node overload: one unknown UID cancels the whole
        /// removal.
        /// </summary>
        private bool _removeNodes(IEnumerable<String> UIDs, bool forceNotification = false)
        {
            bool containedNode = false;
            foreach (var uid in UIDs)
            {
                if (!_uidToNode.ContainsKey(uid))
                {
                    containedNode = true;
                    break;
                }
            }

            if (!containedNode)
            {
                foreach (var uid in UIDs)
                {
                    _removeNode(uid, false);
                }
                if (forceNotification) { _nodes.ForceNotification(); }
            }
            return (!containedNode);
        }

        public bool RemoveNode(String UID, bool forceNotification = false)
        {
            BeginModification();
            bool removedNode = _removeNode(UID, forceNotification);
            EndModification();
            return removedNode;
        }

        public bool RemoveNodes(IEnumerable<String> UIDs, bool forceNotification = false)
        {
            BeginModification();
            bool removedAllNodes = _removeNodes(UIDs, forceNotification);
            EndModification();
            return removedAllNodes;
        }
        
        /// <summary>
        /// Removes every stored UID not in uidsToKeep; kept UIDs that are not stored are ignored.
        /// For example, stored {a,b,c} and keep {b,x} removes a and c. The pre-check always passes
        /// because the set comes from stored UIDs. No flush is forced.
        /// </summary>
        public void RemoveAllNodesExcept(IEnumerable<String> uidsToKeep)
        {
            BeginModification();
            HashSet<String> uidsToRemove = new HashSet<String>(_nodes.Select<CADNode, String>(n => n.UID));
            uidsToRemove.ExceptWith(uidsToKeep);
            if (uidsToRemove.Count > 0)
            {
                _removeNodes(uidsToRemove, false);
            }
            EndModification();
        }

        /// <summary>
        /// Does the three-way cleanup itself instead of calling _removeNode, and drops each emptied
        /// type key.
        /// </summary>
        public void RemoveNodesOfType(Type nodeType, bool includeSubTypes = true, bool forceNotification = false)
        {
            BeginModification();
            // The types are gathered before anything is removed, so _typeToNodes is not modified
            // while it is being enumerated.
            List<Type> removedTypes = new List<Type>() { nodeType };
            if (includeSubTypes)
            {
                foreach (var nodeTypePair in _typeToNodes)
                {
                    if (nodeTypePair.Key.IsSubclassOf(nodeType))
                    {
                        removedTypes.Add(nodeTypePair.Key);
                    }
                }
            }
            foreach (var nodeKey in removedTypes)
            {
                // Skips types with no stored list, for example nodeType itself when only
                // subclasses of it are stored.
                if (!_typeToNodes.TryGetValue(nodeKey, out List<CADNode> typeNodes))
                {
                    continue;
                }
                foreach (var node in typeNodes)
                {
                    _uidToNode.Remove(node.UID);
                    _nodes.Remove(node);
                    node.DisconnectListeners();
                }
                // The key is dropped only after its list has been iterated, so the list is not
                // modified mid-loop.
                _typeToNodes.Remove(nodeKey);
            }
            if (forceNotification) { _nodes.ForceNotification(); }
            EndModification();
        }

        public void RemoveNodes(Func<CADNode, bool> predicate, bool forceNotification = false)
        {
            BeginModification();
            // Matches are copied with ToList before removal so _nodes is not changed while it is
            // enumerated. The predicate runs while the lock is held, so it must not call any
            // method of this database.
            IEnumerable<CADNode> validNodes = _nodes.Where(predicate).ToList();
            _removeNodes(validNodes, forceNotification);
            EndModification();
        }

        /// <summary>
        /// Takes no lock; it only flushes pending notifications.
        /// </summary>
        public void FinalizeChanges()
        {
            _nodes.ForceNotification();
        }
    }
}
