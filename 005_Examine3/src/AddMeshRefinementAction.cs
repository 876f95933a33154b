using FC = LORRAVIA;

namespace Examine3
{
	/// <summary>
	/// Add mesh refinement region to the model
	/// </summary>
	public partial class AddMeshRefinementAction : FC.UndoableAction
	{
		#region Fields

		private Examine3Project _project;
		private Examine3ModelGraph _graph;
		private FC.MeshRefinementSettings _settings;
		private string _name;
		private devDept.Eyeshot.Entities.Entity _entity;
		private FC.MeshRefinementNode _newNode;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Construct an action to add a mesh refinement region.
		/// </summary>
		/// <param name="proj">The Examine3 project.</param>
		/// <param name="settings">The mesh refinement settings.</param>
		/// <param name="name">Name of primitive to add.</param>
		/// <param name="cleanEntity">Clean entity of primitive to add.</param>
		/// <param name="meshAfterRefinementChange">If the mesh should be updated.</param>
		public AddMeshRefinementAction(Examine3Project proj, FC.MeshRefinementSettings settings, string name, devDept.Eyeshot.Entities.Entity cleanEntity, bool meshAfterRefinementChange) : base("Add Mesh Refinement " + name)
		{
			// Name is pushed into the settings so the stored property data carries the
			// refinement's name.
			_project = proj;
			_graph = proj.Examine3ModelGraph;
			_settings = settings;
			_name = name;
			_entity = cleanEntity;
			_newNode = null;
			_settings.Name = name;

			// Adding a region can trigger remeshing depending on the flag, but never invalidates
			// results directly.
			Affects.Add("Mesh", meshAfterRefinementChange);
            Affects.Add("Results", false);
        }

		#endregion Constructors

		#region Functions

		/// <summary>
		/// Performs or redoes the add operation.
		/// </summary>
		/// <returns>Whether the action succeeded.</returns>
		public override bool Do()
		{
			bool success = false;
			Log = "";

			// The first Do creates the node; later calls are redo and reinsert the same node so
			// its identity is kept across undo and redo.
			if (_newNode == null)
			{
				if (_entity == null)
				{
					Log = "Could not create primitive.";
				}
				else
				{
					_project.AddPropertyData(_settings);
					_newNode = _graph.addMeshRefinementGeometryNode(_entity, _name, _settings);
					if (_newNode == null)
					{
						Log = "Failed to add " + _name;
					}
					else
					{
						success = true;
					}
				}
			}
			else
			{
				// Update settings in case this value has been changed after time of creation
				_project.UpdatePropertyData(_settings);
				
				success = _graph.addExistingNode(_newNode);
				if (!success)
				{
					Log = "Failed to add " + _name;
				}
			}
			return success;
		}

		/// <summary>
		/// Performs the undo operation.
		/// </summary>
		/// <returns>Whether the action succeeded.</returns>
		public override bool Undo()
		{
			// Undo assumes Do succeeded and created the node; the property data is removed before
			// the node is detached, reversing the order used in Do.
			Log = "";

			// Remove the name property
			_project.RemovePropertyData(_settings);

			// Remove the node from the graph
			bool success = _graph.removeSubTreeFromGraph(_newNode);
			if (!success)
			{
				Log = "Failed to remove " + _name;
			}
			return success;
		}
		#endregion Functions
	}
}
