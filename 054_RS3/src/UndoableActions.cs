/*
 * Two undoable actions that add a ToolData to an RS3Project or remove it, where each action's Undo
 * performs the other's Do step. Every Do and Undo returns the project call's outcome. On success
 * Log is cleared; on failure it gets a message naming the ToolData's type.
 */
using LORRAVIA;
using devDept.Serialization;

using Tooler;

namespace RS3
{
	public class AddToolDataAction : UndoableAction
	{
		private RS3Project _proj;
		private ToolData _tooldata;

		public AddToolDataAction(RS3Project proj, ToolData tdata) : base("Add ToolData")
		{

			// Both actions register the same Affects entries: "Mesh" false and "Results" true.
			Affects.Add("Mesh", false);
			Affects.Add("Results", true);

			this._proj = proj;
			this._tooldata = tdata;
		}

		public override bool Do()
		{
			// With a null project, ?. yields null, which is not true, so the call counts as a
			// failure.
			if (_proj?.AddToolData(_tooldata) == true)
			{
				Log = "";
				return true;
			}

			Log = "Failed to add property on geometry: " + _tooldata.GetType().ToString();
			return false;
		}

		public override bool Undo()
		{
			if (_proj?.RemoveToolData(_tooldata) == true)
			{
				Log = "";
				return true;
			}

			Log = "Failed to add property on geometry: " + _tooldata.GetType().ToString();
			return false;
		}
	}



	public class RemoveToolDataAction : UndoableAction
	{
		private RS3Project _proj;
		private ToolData _tooldata;

		public RemoveToolDataAction(RS3Project proj, ToolData tdata)
		: base("Remove ToolData")
		{
			Affects.Add("Mesh", false);
			Affects.Add("Results", true);

			this._proj = proj;
			this._tooldata = tdata;
		}

		public override bool Do()
		{
			if (_proj?.RemoveToolData(_tooldata) == true)
			{
				Log = "";
				return true;
			}

			Log = "Failed to remove property on geometry: " + _tooldata.GetType().ToString();
			return false;
		}

		public override bool Undo()
		{
			if (_proj?.AddToolData(_tooldata) == true)
			{
				Log = "";
				return true;
			}

			Log = "Failed to add property on geometry: " + _tooldata.GetType().ToString();
			return false;
		}
	}
}
