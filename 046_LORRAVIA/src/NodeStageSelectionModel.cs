using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class NodeStageSelectionChangedEventArgs
    {
        public NodeStageSelectionChangedAction Action { get; }
        public virtual IEnumerable<CAD3DNode> ChangedNodes { get; }
        public virtual IEnumerable<Tuple<CAD3DNode, Stage>> ChangedNodeStages { get; }

        public NodeStageSelectionChangedEventArgs(
            NodeStageSelectionChangedAction action, 
            IEnumerable<CAD3DNode> changedEntities, 
            IEnumerable<Tuple<CAD3DNode, Stage>> changedEntityStages)
        {
            Action = action;
            ChangedNodes = changedEntities;
            ChangedNodeStages = changedEntityStages;
        }
    }
    /// <summary>
    /// Tracks the selection per node and per stage; a node counts as fully selected only when its
    /// stage set size equals StagedProject.NumStages.
    /// </summary>
    public class NodeStageSelectionModel
    {
        /// <summary>
        /// A node can stay as a key with an empty set after all its stages are removed; readers
        /// filter on set size, so an empty entry never shows as selected.
        /// </summary>
        Dictionary<CAD3DNode, HashSet<Stage>> _nodeStageSelection;

        /// <summary>
        /// The staged project that will be selected by this model
        /// </summary>
        protected IStagedProject StagedProject { get; }

        #region Selection Changed
        public event EventHandler<NodeStageSelectionChangedEventArgs> SelectionChanged;
        void RaiseSelectionChanged(NodeStageSelectionChangedEventArgs args)
        {
            // Events suppressed while the level is above zero are dropped, not queued; call
            // Refresh after EndSuppressSelectionChanged if listeners must catch up.
            if (!IsSuppressUpdates)
                SelectionChanged?.Invoke(this, args);
        }
        #endregion

        #region Update
        public void Clear()
        {
            if (IsSuppressModification)
                return;

            // Snapshots are taken before clearing so the Clear event can report what was selected;
            // ToList is needed because the accessors read the dictionary that is about to be
            // emptied.
            var allNodes = GetFullySelectedNodes().ToList();
            var allNodeStages = GetAllSelectedNodeStages().ToList();
            _nodeStageSelection.Clear();
            // Clear fires even when nothing was selected, with empty lists.
            RaiseSelectionChanged(new NodeStageSelectionChangedEventArgs(NodeStageSelectionChangedAction.Clear, allNodes, allNodeStages));
        }
        public void Refresh()
        {
            // Refresh fires even if nothing changed, so listeners can resync after suppressed
            // events.
            RaiseSelectionChanged(new NodeStageSelectionChangedEventArgs(
                NodeStageSelectionChangedAction.Refresh, GetFullySelectedNodes(), GetAllSelectedNodeStages()));
        }
        #endregion

        #region Convinence Methods for updating selection not at the node-stage level
        /// <summary>
        /// Add a node to the selection. This will add all stages for that node to the selection!
        /// </summary>
        public void AddNode(CAD3DNode node)
        {
            if (IsSuppressModification)
                return;

            if (node == null)
                return;

            if (AddEntireNodeImpl(node))
                RaiseSelectionChanged(new NodeStageSelectionChangedEventArgs(NodeStageSelectionChangedAction.Add, new List<CAD3DNode>() { node }, null));
        }

        /// <summary>
        /// Add multiple nodes to the selection. This will add all stages for the nodes to the selection.
        /// </summary>
        public void AddNodes(IEnumerable<CAD3DNode> nodes)
        {
            if (IsSuppressModification)
                return;

            var addedEntities = new List<CAD3DNode>();
            // Null entries are skipped by AddEntireNodeImpl; a null collection throws. Only nodes
            // that gained at least one stage are reported.
            foreach (var edge in nodes)
                if (AddEntireNodeImpl(edge))
                    addedEntities.Add(edge);

            // No event when every node was already fully selected, so repeated adds stay silent.
            if (addedEntities.Count > 0)
                RaiseSelectionChanged(new NodeStageSelectionChangedEventArgs(NodeStageSelectionChangedAction.Add, addedEntities, null));
        }

        /// <summary>
        /// For each stage, add a selection for the given node.
        /// Return true if selection was modified (i.e. node wasn't already in selection)
        /// </summary>
        protected bool AddEntireNodeImpl(CAD3DNode node)
        {
            if (node == null)
                return false;

            var addedEntity = false;
            // The |= keeps looping after the first hit so every stage is added, not just up to the
            // first new one.
            foreach (var stage in StagedProject.Stages)
                addedEntity |= AddNodeStageImpl(node, stage);
            return addedEntity;
        }

        /// <summary>
        /// Remove selection for all stages for the given node
        /// </summary>
        public void RemoveNode(CAD3DNode node)
        {
            if (IsSuppressModification)
                return;

            if (node == null)
                return;

            if (RemoveEntireNodeImpl(node))
                RaiseSelectionChanged(new NodeStageSelectionChangedEventArgs(NodeStageSelectionChangedAction.Remove, new List<CAD3DNode>() { node }, null));
        }

        /// <summary>
        /// Remove selection for all stages for the given nodes
        /// </summary>
        public void RemoveNodes(IEnumerable<CAD3DNode> nodes)
        {
            if (IsSuppressModification)
                return;

            var removedEntities = new List<CAD3DNode>();
            foreach (var node in nodes)
                if (RemoveEntireNodeImpl(node))
                    removedEntities.Add(node);

            if(removedEntities.Count > 0)
                RaiseSelectionChanged(new NodeStageSelectionChangedEventArgs(NodeStageSelectionChangedAction.Remove, removedEntities, null));
        }
        /// <summary>
        /// For each stage, remove a selection for the given node.
        /// Return true if selection was modified (i.e. the node was selected for at least one stage)
        /// </summary>
        protected bool RemoveEntireNodeImpl(CAD3DNode node)
        {
            if (node == null)
                return false;

            var removedEntity = false;
            // The |= keeps looping so every stage is removed even after one removal succeeds.
            foreach (var stage in StagedProject.Stages)
                removedEntity |= RemoveNodeStageImpl(node, stage);
            return removedEntity;
        }

        /// <summary>
        /// Returns true if the given node is selected for all stages
        /// </summary>
        public bool ContainsNode(CAD3DNode node)
        {
            if (node == null)
                return false;

            // Partially selected nodes return false, so InvertNode adds the missing stages to them
            // rather than removing.
            return _nodeStageSelection.ContainsKey(node) && _nodeStageSelection[node].Count == StagedProject.NumStages;
        }

        /// <summary>
        /// If the given node is selected for all stages, unselect it.
        /// Otherwise, select it for all stages.
        /// </summary>
        /// <param name="node"></param>
        public void InvertNode(CAD3DNode node)
        {
            if (IsSuppressModification)
                return;

            if (node == null)
                return;

            // Delegates to the public methods, which raise the event; suppression was already
            // checked above, so the nested checks pass.
            if (ContainsNode(node))
                RemoveNode(node);
            else
                AddNode(node);
        }
        #endregion
        #region Convinence Methods for updating selection at the node-stage level

        /// <summary>
        /// Add a single node-stage pair to the selection
        /// </summary>
        public void AddNodeStage(Tuple<CAD3DNode, Stage> nodeStage)
        {
            if (IsSuppressModification)
                return;

            if (nodeStage == null)
                return;

            if (AddNodeStageImpl(nodeStage.Item1, nodeStage.Item2))
                RaiseSelectionChanged(new NodeStageSelectionChangedEventArgs(NodeStageSelectionChangedAction.Add, null, new List<Tuple<CAD3DNode, Stage>>() { nodeStage }));
        }

        /// <summary>
        /// Add multiple node-stage pairs to the selection
        /// </summary>
        public void AddNodeStages(IEnumerable<Tuple<CAD3DNode, Stage>> nodeStages)
        {
            if (IsSuppressModification)
                return;

            var addedEntityStages = new List<Tuple<CAD3DNode, Stage>>();
            // Unlike the single-pair method, a null tuple in the sequence throws; null items
            // inside a tuple are skipped by AddNodeStageImpl.
            foreach (var nodeStage in nodeStages)
                if (AddNodeStageImpl(nodeStage.Item1, nodeStage.Item2))
                    addedEntityStages.Add(nodeStage);

            // The event carries only the pairs that were actually added, leaving ChangedNodes
            // null.
            if (addedEntityStages.Count > 0)
                RaiseSelectionChanged(new NodeStageSelectionChangedEventArgs(NodeStageSelectionChangedAction.Add, null, addedEntityStages));
        }

        /// <summary>
        /// Add the node-stage pair to the selection
        /// Return true if selection was modified (i.e. the node-stage did not already exists in the selection)
        /// </summary>
        protected virtual bool AddNodeStageImpl(CAD3DNode node, Stage stage)
        {
            if (node == null || stage == null)
                return false;

            if (!_nodeStageSelection.ContainsKey(node))
                _nodeStageSelection.Add(node, new HashSet<Stage>());
            // HashSet.Add returns false for a duplicate stage, which is what makes the return
            // value mean modified.
            return _nodeStageSelection[node].Add(stage);
        }

        /// <summary>
        /// Remove a single node-stage pair from the selection
        /// </summary>
        public void RemoveNodeStage(Tuple<CAD3DNode, Stage> nodeStage)
        {
            if (IsSuppressModification)
                return;

            if (nodeStage == null)
                return;

            if (RemoveNodeStageImpl(nodeStage.Item1, nodeStage.Item2))
                RaiseSelectionChanged(new NodeStageSelectionChangedEventArgs(NodeStageSelectionChangedAction.Remove, null, new List<Tuple<CAD3DNode, Stage>>() { nodeStage }));
        }

        /// <summary>
        /// Remove multiple node-stage pairs from the selection
        /// </summary>
        /// <param name="nodeStages"></param>
        public void RemoveNodeStages(IEnumerable<Tuple<CAD3DNode, Stage>> nodeStages)
        {
            if (IsSuppressModification)
                return;

            var removedEntityStages = new List<Tuple<CAD3DNode, Stage>>();
            foreach (var nodeStage in nodeStages)
                if (RemoveNodeStageImpl(nodeStage.Item1, nodeStage.Item2))
                    removedEntityStages.Add(nodeStage);

            if (removedEntityStages.Count > 0)
                RaiseSelectionChanged(new NodeStageSelectionChangedEventArgs(NodeStageSelectionChangedAction.Remove, null, removedEntityStages));
        }

        /// <summary>
        /// Remove the node-stage pair from the selection
        /// Return true if selection was modified (i.e. the node-stage existed in the selection)
        /// </summary>
        protected virtual bool RemoveNodeStageImpl(CAD3DNode node, Stage stage)
        {
            if (node == null || stage == null)
                return false;

            if (!_nodeStageSelection.ContainsKey(node))
                return false;

            // The node key is kept even when its set becomes empty.
            return _nodeStageSelection[node].Remove(stage);
        }

        /// <summary>
        /// Returns true if the node-stage pair exists in the selection
        /// </summary>
        public bool ContainsNodeStage(Tuple<CAD3DNode, Stage> nodeStage)
        {
            if (nodeStage == null)
                return false;

            // Item2 is not null-checked here; a null stage simply yields false from
            // HashSet.Contains.
            return _nodeStageSelection.ContainsKey(nodeStage.Item1) && _nodeStageSelection[nodeStage.Item1].Contains(nodeStage.Item2);
        }

        /// <summary>
        /// If the node-stage pair exists in the selection, remove it, otherwise add it
        /// </summary>
        /// <param name="nodeStage"></param>
        public void InvertNodeStage(Tuple<CAD3DNode, Stage> nodeStage)
        {
            if (IsSuppressModification)
                return;

            if (nodeStage == null)
                return;

            if (ContainsNodeStage(nodeStage))
                RemoveNodeStage(nodeStage);
            else
                AddNodeStage(nodeStage);
        }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public NodeStageSelectionModel(IStagedProject stagedProj)
        {
            StagedProject = stagedProj;
            _nodeStageSelection = new Dictionary<CAD3DNode, HashSet<Stage>>();
        }

        #region Accessors
        /// <summary>
        /// Returns the nodes that are selected for all stages
        /// </summary>
        public IEnumerable<CAD3DNode> GetFullySelectedNodes()
        {
            // ToList returns a snapshot so callers can modify the selection while enumerating the
            // result.
            return _nodeStageSelection.Where(kvp => kvp.Value.Count == StagedProject.NumStages).Select(kvp => kvp.Key).Where(x => x != null).ToList();
        }

        /// <summary>
        /// Gets all node-stage pairs in the selection
        /// </summary>
        public IEnumerable<Tuple<CAD3DNode, Stage>> GetAllSelectedNodeStages()
        {
            // One tuple per selected stage; a fully selected node with 3 stages yields 3 tuples.
            return _nodeStageSelection.SelectMany(kvp => kvp.Value.Select(stage => Tuple.Create(kvp.Key, stage))).ToList();
        }

        /// <summary>
        /// Gets all nodes with at least 1 stage selected
        /// </summary>
        public IEnumerable<CAD3DNode> GetFullyAndPartiallySelectedNodes()
        {
            // The Count > 0 filter hides nodes whose stages were all removed but whose key
            // remains.
            return _nodeStageSelection.Where(kvp => kvp.Value.Count > 0).Select(kvp => kvp.Key).Where(x => x != null).ToList();
        }

        /// <summary>
        /// Returns true if any node-stage pairs are in selection
        /// </summary>
        public bool Any()
        {
            return _nodeStageSelection.Any(kvp => kvp.Value.Any());
        }
        #endregion

        #region Methods For Suppressing Updates
        int _suppressUpdatesLevel;
        /// <summary>
        /// Counter rather than flag so nested Begin/End pairs only re-enable events at the
        /// outermost End.
        /// </summary>
        public bool IsSuppressUpdates => _suppressUpdatesLevel > 0;
        /// <summary>
        /// Suppress firing the selection changed event until EndSuppressSelectionChanged() is called.
        /// Call BeginSuppressSelectionChanged() again to nest.
        /// </summary>
        public void BeginSuppressSelectionChanged()
        {
            _suppressUpdatesLevel++;
        }
        /// <summary>
        /// Enable firing the selection changed event.
        /// Call BeginSuppressSelectionChanged() again to nest.
        /// </summary>
        public void EndSuppressSelectionChanged()
        {
            // Extra End calls are ignored instead of letting the level go negative, which would
            // break later Begin calls.
            if (_suppressUpdatesLevel > 0)
                _suppressUpdatesLevel--;
        }

        int _suppressModificationLevel = 0;
        /// <summary>
        /// Blocks every public mutator including Clear; the Impl methods are not guarded, so
        /// subclasses can still modify.
        /// </summary>
        public bool IsSuppressModification => _suppressModificationLevel > 0;
        /// <summary>
        /// Suppress modifications (clear, add, remove) until EndSuppressModification() is called.
        /// Call BeginSuppressModification() again to nest.
        /// </summary>
        public void BeginSuppressModification()
        {
            _suppressModificationLevel++;
        }
        /// <summary>
        /// Enable modifications.
        /// Call BeginSuppressModification() again to nest.
        /// </summary>
        public void EndSuppressModification()
        {
            if(_suppressModificationLevel > 0)
                _suppressModificationLevel--;
        }
        #endregion
    }
}
