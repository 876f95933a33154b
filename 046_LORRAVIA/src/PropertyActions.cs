/*
 * This file contains all actions that concerns the operations on the data of all properties
 * such as add, edit and delete data
 */
namespace LORRAVIA
{
	/// <summary>
	/// Delete a property data from the graph
	/// </summary>
	public class DeletePropertyData : UndoableAction
	{
		private ICAD3DProject project;
		private PropertyData prop;
		public DeletePropertyData(ICAD3DProject project_, PropertyData prop_) : base("Delete Property")
		{
            // Removing a property asks for no mesh rebuild but marks results as needing one.
            Affects.Add("Mesh", false);
			Affects.Add("Results", true);
			project = project_;
			prop = prop_;
		}

		public override bool Do()
		{
			bool state = true;

			Log = "";

			// A null project or property fails and is logged.
			if (prop == null || project == null)
			{
				state = false;
			}
			else
			{
				// Fails when the project reports it could not remove the property.
				state = state & project.RemovePropertyData(prop);
			}

			if (!state)
			{
				Log = "Failed to remove property";
			}

			return state;
		}

		public override bool Undo()
		{
			bool state = true;

			Log = "";

			if (prop == null || project == null)
			{
				state = false;
			}
			else
			{
				// Re-adds the same PropertyData instance that was removed.
				state = state & project.AddPropertyData(prop);
			}

			if (!state)
			{
				Log = "Failed to add back property";
			}

			return state;
		}
	}

	/// <summary>
	/// Add a property data from the graph
	/// </summary>
	public class AddPropertyData : UndoableAction
	{
		private ICAD3DProject project;
		private PropertyData prop;
		public AddPropertyData(ICAD3DProject project_, PropertyData prop_) : base("Add Property")
		{
            // Adding a property asks for no mesh rebuild but marks results as needing one.
            Affects.Add("Mesh", false);
			Affects.Add("Results", true);
			project = project_;
			prop = prop_;
		}

		public override bool Do()
		{
			bool state = true;

			Log = "";

			if (prop == null || project == null)
			{
				state = false;
			}
			else
			{
				state = state & project.AddPropertyData(prop);
			}

			if (!state)
			{
				Log = "Failed to add property";
			}

			return state;
		}

		public override bool Undo()
		{
			bool state = true;

			Log = "";

			if (prop == null || project == null)
			{
				state = false;
			}
			else
			{
				// Undo removes the same instance that Do added.
				state = state & project.RemovePropertyData(prop);
			}

			if (!state)
			{
				Log = "Failed to remove property";
			}

			return state;
		}
	}
}
