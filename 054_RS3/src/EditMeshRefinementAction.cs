/*
 * Undoable edit of a mesh refinement. Do and Undo both push the same settings object through
 * UpdatePropertyData. When a node is given, each call swaps the node's Name with the stored name,
 * so the name toggles between new and old. The constructor sets the settings' Name from
 * getCustomName.
 */
using LORRAVIA;
using Tooler;

namespace RS3
{
	public class EditMeshRefinementAction : UndoableAction
	{
		private MeshRefinementNode _node;
		private RS3Project _project;

		private string _name;

		private MeshRefinementSettings _settings;

		// Restore the tree on Undo
		public EditMeshRefinementAction( RS3Project proj, MeshRefinementSettings settings, string name, MeshRefinementNode node )
			: base( "Add Mesh Refinement " + name )
		{
			_node = node;
			_project = proj;
			_settings = settings;
			_name = name;
			settings.Name = settings.getCustomName();
			Affects.Add( "Mesh", false );
			Affects.Add( "Results", true );
		}
		public override bool Do()
		{
			Log = "";

			if( _node != null )
			{
				string tmpname = _node.Name; _node.Name = _name; _name = tmpname;
			}

			bool isOk = _project.UpdatePropertyData( _settings );

			if( !isOk ) { Log = "Failed to update " + _name; }

			return isOk;
		}
		public override bool Undo()
		{
			Log = "";

			bool isOk = _project.UpdatePropertyData( _settings );

			if( _node != null )
			{
				string tmpname = _node.Name; _node.Name = _name; _name = tmpname;
			}

			if( !isOk ) { Log = "Failed to update " + _name; }

			return isOk;
		}

	}
}
