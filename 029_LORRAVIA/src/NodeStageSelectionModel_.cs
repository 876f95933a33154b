using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
	[Obsolete("Use CADModel.NodeStageSelectionModel instead.", error: true)]
	public class NodeStageSelectionModel_
	{
		protected CADProjectViewContext ActiveProjectViewContext { get; }

		public event EventHandler<NodeStageSelectionChangedEventArgs> SelectionChanged;

		/// <summary>
		/// Holds nodes selected for every stage. A node here counts only while its value is true;
		/// removal sets false and keeps the key.
		/// </summary>
		Dictionary<CAD3DNode, bool> _nodeSelectionDict;
		/// <summary>
		/// Holds stages selected one by one. A false value marks a pair that has been deselected;
		/// entries are set to false rather than removed, so lookups must test both the key and its
		/// value.
		/// </summary>
		Dictionary<Tuple<CAD3DNode, Stage>, bool> _nodeStageSelectionDict;

		/// <summary>
		/// While set, changes are still applied to the maps but no SelectionChanged event is
		/// raised; Begin and End do not nest.
		/// </summary>
		bool _suppressUpdates = false;
		/// <summary>
		/// While set, every public mutator returns at once without changing the selection or
		/// raising events.
		/// </summary>
		bool _suppressModification = false;

		void RaiseSelectionChanged(NodeStageSelectionChangedEventArgs args)
		{
			if(!_suppressUpdates)
				SelectionChanged?.Invoke(this, args);
		}
		/// <summary> Removes any selected nodes or properties. </summary>
		internal void Clear()
		{
			if(_suppressModification)
				return;

			// Snapshot before clearing, since both getters read the maps lazily and would be empty
			// after Clear.
			var removedNodes = GetFullySelectedNodes().ToList();
			// The event arguments name the removed items, so they are materialised before the maps
			// are emptied.
			var removedNodeStages = GetAllSelectedNodeStages().ToList();

			// Clear known selections.
			_nodeSelectionDict.Clear();
			_nodeStageSelectionDict.Clear();

			RaiseSelectionChanged(new NodeStageSelectionChangedEventArgs(NodeStageSelectionChangedAction.Clear,
				removedNodes, removedNodeStages));
		}

		/// <summary>
		/// Raises the <see cref="SelectionChanged"/> event with every 
		/// <see cref="NodeStageSelectionChangedEventArgs.ChangedNode"/> and every
		/// <see cref="NodeStageSelectionChangedEventArgs.ChangedNodeStage"/>. Clients should use this event
		/// sparingly, as it requires invalidating its entire view structure.
		/// </summary>
		internal void Refresh()
		{
			RaiseSelectionChanged(new NodeStageSelectionChangedEventArgs(NodeStageSelectionChangedAction.Refresh,
				GetFullySelectedNodes(), GetAllSelectedNodeStages()));
		}

		/// <summary> Selects all properties for a node. </summary>
		internal void AddNode(CAD3DNode node)
		{
			if(_suppressModification)
				return;

			if(node == null)
				return;

			if(AddNodeImpl(node))
			{
				RaiseSelectionChanged(new NodeStageSelectionChangedEventArgs(NodeStageSelectionChangedAction.Add,
				new List<CAD3DNode>() { node }, null));
			}
		}
		internal void AddNodes(IEnumerable<CAD3DNode> nodes)
		{
			if(_suppressModification)
				return;

			// Only nodes that actually changed state are reported, and no event is raised when
			// none did, so repeated adds are quiet.
			var actualNodesChanged = new List<CAD3DNode>();

			foreach(var node in nodes)
			{
				if(AddNodeImpl(node))
				{
					actualNodesChanged.Add(node);
				}
			}

			if(actualNodesChanged.Count > 0)
			{
				RaiseSelectionChanged(new NodeStageSelectionChangedEventArgs(NodeStageSelectionChangedAction.Add,
				actualNodesChanged, null));
			}
		}

		/// <returns> True if a change was made to the selection, false otherwise. </returns>
		bool AddNodeImpl(CAD3DNode node)
		{
			if(node == null)
			{
				return false;
			}
			if(!ContainsNode(node))
			{
				_nodeSelectionDict[node] = true;
				return true;
			}
			return false;
		}

		/// <summary> Removes all properties for a node. </summary>
		internal void RemoveNode(CAD3DNode node)
		{
			if(_suppressModification)
				return;

			if(node == null)
				return;

			if(RemoveNodeImpl(node))
			{
				RaiseSelectionChanged(new NodeStageSelectionChangedEventArgs(NodeStageSelectionChangedAction.Remove,
				new List<CAD3DNode>() { node }, null));
			}
		}
		internal void RemoveNodes(IEnumerable<CAD3DNode> nodes)
		{
			if(_suppressModification)
				return;

			var actualNodesChanged = new List<CAD3DNode>();

			foreach(var node in nodes)
			{
				if(RemoveNodeImpl(node))
				{
					actualNodesChanged.Add(node);
				}
			}

			if(actualNodesChanged.Count > 0)
			{
				RaiseSelectionChanged(new NodeStageSelectionChangedEventArgs(NodeStageSelectionChangedAction.Remove,
				actualNodesChanged, null));
			}
		}

		/// <returns> True if a change was made to the selection, false otherwise. </returns>
		bool RemoveNodeImpl(CAD3DNode node)
		{
			if(node == null)
			{
				return false;
			}
			// A fully selected node takes this branch and only clears its full selection; its
			// per-stage entries are left untouched.
			if(ContainsNode(node))
			{
				_nodeSelectionDict[node] = false;
				return true;
			}
			else
			{
				// Otherwise, each stage of the project is removed separately, and the
				// result is true if any stage entry was still selected.
				bool changed = false;
				// By contract, we have to explicitly remove every NodeStage from this node.
				foreach(var stage in ActiveProjectViewContext.StagedProject.Stages)
				{
					changed |= RemoveNodeStageImpl(Tuple.Create(node, stage));
				}
				return changed;
			}
		}

		internal bool ContainsNode(CAD3DNode node)
		{
			if(node == null)
			{
				return false;
			}
			return (_nodeSelectionDict.ContainsKey(node) && _nodeSelectionDict[node]);
		}

		/// <summary> Adds the node if it is not currently in the selection, otherwise, removes it. </summary>
		internal void InvertNode(CAD3DNode node)
		{
			if(_suppressModification)
				return;

			if(node == null)
				return;

			// Toggling goes through the public methods, so the usual change event is raised.
			if(ContainsNode(node))
			{
				RemoveNode(node);
			}
			else
			{
				AddNode(node);
			}
		}

		internal void AddNodeStage(Tuple<CAD3DNode, Stage> nodeStage)
		{
			if(_suppressModification)
				return;

			if(nodeStage == null)
			{
				return;
			}
			if(AddNodeStageImpl(nodeStage))
			{
				RaiseSelectionChanged(new NodeStageSelectionChangedEventArgs(NodeStageSelectionChangedAction.Add,
				null, new List<Tuple<CAD3DNode, Stage>>() { nodeStage }));
			}
		}
		internal void AddNodeStages(IEnumerable<Tuple<CAD3DNode, Stage>> nodeStages)
		{
			if(_suppressModification)
				return;

			var actualNodeStagesChanged = new List<Tuple<CAD3DNode, Stage>>();

			foreach(var nodeStage in nodeStages)
			{
				if(AddNodeStageImpl(nodeStage))
				{
					actualNodeStagesChanged.Add(nodeStage);
				}
			}

			if(actualNodeStagesChanged.Count > 0)
			{
				RaiseSelectionChanged(new NodeStageSelectionChangedEventArgs(NodeStageSelectionChangedAction.Add,
				null, actualNodeStagesChanged));
			}

		}

		bool AddNodeStageImpl(Tuple<CAD3DNode, Stage> nodeStage)
		{
			if(nodeStage == null)
			{
				return false;
			}
			if(!ContainsNodeStage(nodeStage))
			{
				_nodeStageSelectionDict[nodeStage] = true;
				return true;
			}
			return false;
		}

		internal void RemoveNodeStage(Tuple<CAD3DNode, Stage> nodeStage)
		{
			if(_suppressModification)
				return;

			if(nodeStage == null)
			{
				return;
			}
			if(RemoveNodeStageImpl(nodeStage))
			{
				RaiseSelectionChanged(new NodeStageSelectionChangedEventArgs(NodeStageSelectionChangedAction.Remove,
				null, new List<Tuple<CAD3DNode, Stage>>() { nodeStage }));
			}
		}

		internal void RemoveNodeStages(IEnumerable<Tuple<CAD3DNode, Stage>> nodeStages)
		{
			if(_suppressModification)
				return;

			var actualNodeStagesChanged = new List<Tuple<CAD3DNode, Stage>>();

			foreach(var nodeStage in nodeStages)
			{
				if(RemoveNodeStageImpl(nodeStage))
				{
					actualNodeStagesChanged.Add(nodeStage);
				}
			}

			if(actualNodeStagesChanged.Count > 0)
			{
				RaiseSelectionChanged(new NodeStageSelectionChangedEventArgs(NodeStageSelectionChangedAction.Remove,
				null, actualNodeStagesChanged));
			}

		}

		bool RemoveNodeStageImpl(Tuple<CAD3DNode, Stage> nodeStage)
		{
			if(nodeStage == null)
			{
				return false;
			}

			// If the node was fully selected, it is first demoted to per-stage entries covering
			// every stage, so the removal below leaves all other stages of the node selected.
			if(ContainsNode(nodeStage.Item1))
			{
				// _nodeSelectionDict has this node, so it must transition from containing:
				// node is fully selected
				// to not containing:
				// node is fully selected, nodeStage is deselected -> every nodeStage is selected except this one.

				_nodeSelectionDict[nodeStage.Item1] = false;
				foreach(var stage in ActiveProjectViewContext.StagedProject.Stages)
				{
					AddNodeStageImpl(Tuple.Create(nodeStage.Item1, stage));
				}
			}

			// A stage that was never recorded reports no change, unless the demotion above just
			// added it, in which case removing it counts as a change.
			if(_nodeStageSelectionDict.ContainsKey(nodeStage))
			{
				_nodeStageSelectionDict[nodeStage] = false;
				return true;
			}
			return false;
		}

		internal bool ContainsNodeStage(Tuple<CAD3DNode, Stage> nodeStage)
		{
			if(nodeStage == null)
			{
				return false;
			}

			// A fully selected node implies every one of its stages, whether or not the stage has
			// its own entry.
			if(ContainsNode(nodeStage.Item1))
			{
				return true;
			}

			return (_nodeStageSelectionDict.ContainsKey(nodeStage) && _nodeStageSelectionDict[nodeStage]);
		}

		internal void InvertNodeStage(Tuple<CAD3DNode, Stage> nodeStage)
		{
			if(_suppressModification)
				return;

			if(nodeStage == null)
				return;

			if(ContainsNodeStage(nodeStage))
			{
				RemoveNodeStage(nodeStage);
			}
			else
			{
				AddNodeStage(nodeStage);
			}
		}

		public NodeStageSelectionModel_(CADProjectViewContext activeProjectViewContext)
		{
			this.ActiveProjectViewContext = activeProjectViewContext;
			this._nodeSelectionDict = new Dictionary<CAD3DNode, bool>();
			this._nodeStageSelectionDict = new Dictionary<Tuple<CAD3DNode, Stage>, bool>();
		}

		/// <returns> The distinct CAD3DNode's that are selected for every Stage. </returns>
		public IEnumerable<CAD3DNode> GetFullySelectedNodes()
		{
			// Distinct guards against duplicates; null keys are filtered although AddNodeImpl
			// never stores one.
			return
				(from kvp in _nodeSelectionDict
				where kvp.Value
				select kvp.Key into x
				where x != null
				select x).Distinct();
		}

		/// <returns> The Tuple's of CAD3DNode and Stage that are selected individually. </returns>
		IEnumerable<Tuple<CAD3DNode, Stage>> GetStandaloneSelectedNodeStages()
		{
			return
				from kvp in _nodeStageSelectionDict
				where kvp.Value
				select kvp.Key into x
				where x != null
				select x;
		}

		/// <returns> The distinct selected NodeStage's, both individually selected and implied by fully selected nodes. </returns>
		public IEnumerable<Tuple<CAD3DNode, Stage>> GetAllSelectedNodeStages()
		{
			// Pairs selected on their own and pairs implied by a full node can overlap, so
			// Distinct removes the duplicates. Tuple compares by its items, so equal node and
			// stage pairs collapse.
			return GetStandaloneSelectedNodeStages().Concat(
				from n in GetFullySelectedNodes()
				from s in ActiveProjectViewContext.StagedProject.Stages
				select Tuple.Create(n, s)).Distinct();
		}

		/// <returns> All distinct nodes, that are either fully selected, or implicitly selected by some individually selected NodeStage. </returns>
		public IEnumerable<CAD3DNode> GetFullyAndPartiallySelectedEntities()
		{
			// A node with only some stages selected counts here once, even if several of its
			// stages are selected.
			return (GetFullySelectedNodes()).Concat(from x in GetStandaloneSelectedNodeStages() select x.Item1).Distinct();
		}

		/// <returns>
		/// True if the node stage selection model has any (CAD3DNode, Stage) pairs, false if it's empty.
		/// </returns>
		public bool Any()
		{
			// Only true values count, because deselected entries remain in the maps with false
			// values.
			return _nodeStageSelectionDict.Any(kvp => kvp.Value) || _nodeSelectionDict.Any(kvp => kvp.Value);
		}

		internal void BeginSuppressSelectionChanged()
		{
			_suppressUpdates = true;
		}

		internal void EndSuppressSelectionChanged()
		{
			_suppressUpdates = false;
		}

		internal void BeginSuppressModification()
		{
			_suppressModification = true;
		}

		internal void EndSuppressModification()
		{
			_suppressModification = false;
		}
	}
}
