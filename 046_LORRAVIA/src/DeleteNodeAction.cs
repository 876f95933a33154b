using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
	public class DeleteNodeAction : UndoableAction
	{
		protected CAD3DGraph _graph;
		protected CAD3DNode _node;

		public CAD3DNode NodeToDelete => _node;

		public HashSet<string> _roles;

		public DeleteNodeAction(CAD3DGraph graph, CAD3DNode node) : base("Delete " + node.Name)
		{
			_graph = graph;

			// Set roles
			_roles = new HashSet<string>();
			// Roles from the node and its direct children decide which flags the deletion affects.
			_roles.Add(node.Role);
			if (node is OperationNode && node.Children != null)
			{
				// The cast assumes every child of an operation node is a GeometryNode; any other
				// child throws.
				foreach (GeometryNode subnode in node.Children)
				{
					if (subnode?.Role != null)
						_roles.Add(subnode.Role);
				}
			}

			_node = getNodeToDelete(node);

			node.GeomGraph.SetAffectsFlagsForCommonActions(this);
		}

		/// <summary>
		/// A geometry node made by an operation is deleted through that operation, so its history
		/// goes with it.
		/// </summary>
		public static CAD3DNode getNodeToDelete(CAD3DNode node)
		{
			CAD3DNode nodeToDelete = null;

			// Determine node for deletion:
			// 1) if we have a preparation operation, delete the operation
			if (node is OperationNode)
			{
				nodeToDelete = node;
				// 2) if we have a geometry node, check for parent operation
			}
			else
			{
				var parentOperation = ((GeometryNode)node).ParentOperation;
				// 2a) no parent operation: delete it
				// note that this will occur with the "with_history" mesh import
				if (parentOperation == null)
				{
					nodeToDelete = node;
					// 2b) otherwise delete the parent operation
				}
				else
				{
					nodeToDelete = parentOperation;
				}
			}
			return nodeToDelete;
		}

		public override bool Do()
		{
			bool state = true;

			Log = "";

			// delete
			if (_node is GeometryNode)
			{
				state = _graph.removeSubTreeFromGraph((GeometryNode)_node);
			}
			else
			{
				state = _graph.removeSubTreeFromGraph((OperationNode)_node);

				// reset parent stuff
				if (state)
				{
					if (!(_node is PropertyApplicatorNode))
					{
						// A parent is shown once it has no children left. Property applicator
						// parents are left as they are.
						foreach (CAD3DNode parent in _node.Parents)
						{
							// if no remaining children: show the parent
							if (!parent.Children.Any())
							{
								((GeometryNode)parent).IsVisibleOverride = true;
							}
						}
					}
				}
			}
			// handle failed removal
			if (!state)
			{
				Log = "Failed to remove " + _node.Name;
			}
			else
			{
				if (_node is GeometryNode geometry)
					_graph.PostProcessNodeDeleted(geometry);
				else if(_node is LoadOperationNode loadOp)
					_graph.PostProcessLoadOperationNodeDeleted(loadOp);
			}

			return state;
		}

		public override bool Undo()
		{
			bool state = true;

			Log = "";

			if (_node is GeometryNode)
			{
				state = _graph.addExistingNode((GeometryNode)_node);
			}
			else
			{
				state = _graph.addExistingNode((OperationNode)_node);

				// when undeleting,
				// need to hide parents
				if (state)
				{
					// Re-adding the operation hides its parents again, since its outputs take
					// their place in the view.
					if (!(_node is PropertyApplicatorNode))
					{
						foreach (CAD3DNode parent in _node.Parents)
						{
							((GeometryNode)parent).IsVisibleOverride = false;
						}
					}
				}
			}

			if (!state)
			{
				Log = "Failed to add " + _node.Name;
			}

			return state;
		}
	}
}
