/*
 * Undoable action that attaches a mesh-quality operation node under the project's FE mesh geometry
 * node. The first Do creates that node only when the mesh node has no such child yet, and keeps
 * it. Later Do calls re-add the kept node, and Undo removes its subtree from the graph.
 */
using System.Linq;
using LORRAVIA;
using Tooler;

namespace RS3
{
	// Q: Is it okay to NOT NECESSARILY render the mesh to drive the meshQuality Operation
	public class AddMeshQualityAction : UndoableAction
	{
		private RS3Project _proj;
		private RS3ModelGraph _graph;
		private MeshQualityOperationNode _node;

		public AddMeshQualityAction( RS3Project proj )
			: base( "Add Mesh Quality" )
		{
			_proj = proj;
			_graph = proj.RS3ModelGraph;
			Affects.Add( "Mesh", false );
			Affects.Add( "Results", false );
		}
		public override bool Do()
		{
			bool isOk = false;
			Log = "";

			if ( _node == null )
			{
				// Already added?
				MeshGeometryNode mgn = _proj.RS3ModelGraph.FEMeshNode;

				// If a quality child already exists, _node stays null and Do fails with the log
				// message below.
				if( ! mgn.Children.Any( n => n is MeshQualityOperationNode ) )
				{
					_node = _proj.RS3ModelGraph.addMeshQuality( mgn ); 
				}

				if ( _node == null )
				{ 
					Log = "Failed to add Mesh Quality Node. Is it already defined?";
				} else {
					isOk = true;
				}
			}
			else
			{
				isOk = _graph.addExistingNode( _node );
				if ( ! isOk ) { Log = "Failed to add Mesh Quality Node"; }
			}
			return isOk;
		}
		public override bool Undo()
		{
			Log = "";
			bool isOk = _graph.removeSubTreeFromGraph( _node );
			if ( !isOk ) { Log = "Failed to remove Mesh Quality Node"; }
			return isOk;
		}

	}
}
