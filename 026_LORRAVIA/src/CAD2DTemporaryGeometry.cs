/*
 * Holds transient nodes outside the database in its own observable collection, using the same
 * delay. There is no UID or type index and no locking. Every removal detaches node listeners, and
 * finalize calls ForceNotification.
 */
using System.Collections.Generic;
using RFCCollections;

namespace LORRAVIA
{
    public class CAD2DTemporaryGeometry
    {
        private LORRAVIAObservableCollection<CADNode> _nodes = new LORRAVIAObservableCollection<CADNode>(CAD2DDatabase.DatabaseCollectionDelay);

        public CAD2DTemporaryGeometry()
        {
        }

        public event NotifyCondensedCollectionChangedEventHandler NodeCollectionChangedCondensed { add { _nodes.CollectionChangedCondensed += value; } remove { _nodes.CollectionChangedCondensed -= value; } }
        public event NotifyCollectionFinalized NodeCollectionFinalized { add { _nodes.CollectionFinalized += value; } remove { _nodes.CollectionFinalized -= value; } }

        public void AddTemporaryNode(CADNode tempNode, bool finalize = false)
        {
            _nodes.Add(tempNode);
            if (finalize)
            {
                _nodes.ForceNotification();
            }
        }

        public void AddTemporaryNodes(IEnumerable<CADNode> tempNodes, bool finalize = false)
        {
            _nodes.AddRange(tempNodes);
            if (finalize)
            {
                _nodes.ForceNotification();
            }
        }

        public void RemoveNode(CADNode nodeToRemove, bool finalize = false)
        {
            nodeToRemove.DisconnectListeners();
            _nodes.Remove(nodeToRemove);
            if (finalize)
            {
                _nodes.ForceNotification();
            }
        }

        /// <summary>
        /// Listeners are detached on every node before the range removal.
        /// </summary>
        public void RemoveNodes(IEnumerable<CADNode> nodesToRemove, bool finalize = false)
        {
            foreach (var node in nodesToRemove)
            {
                node.DisconnectListeners();
            }
            _nodes.RemoveRange(nodesToRemove);
            if (finalize)
            {
                _nodes.ForceNotification();
            }
        }

        /// <summary>
        /// Listeners are detached first, because after Clear the nodes are no longer reachable
        /// through the collection.
        /// </summary>
        public void ClearTemporaryGeometry(bool finalize = false)
        {
            foreach (var node in _nodes)
            {
                node.DisconnectListeners();
            }
            _nodes.Clear();
            if (finalize)
            {
                _nodes.ForceNotification();
            }
        }
    }
}
