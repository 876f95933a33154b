/*
 * Undoable action that replaces the project's mesh settings and restores them on undo. Do saves
 * the current settings the first time it runs, then copies the new values into the project's
 * existing settings object.
 */
using LORRAVIA;

namespace Examine3
{
	public class DefineMeshSettingsAction : UndoableAction
	{
		private Examine3Project _proj;
		private Examine3MeshSettings _newSettings;
        private Examine3MeshSettings _oldSettings;

        public DefineMeshSettingsAction(Examine3Project proj, Examine3MeshSettings newSettings)
			: base("Define mesh settings")
		{
			_proj = proj;
			_newSettings = newSettings;
            _oldSettings = null;
            // Marks both the mesh and the results as affected by this change.
            Affects.Add("Mesh", true);
            Affects.Add("Results", true);
		}

		public override bool Do()
		{
            Log = "";

            // The saved copy is taken only on the first Do, so a redo after an undo keeps the
            // settings from before the first change.
            if (_oldSettings == null)
            { _oldSettings = new Examine3MeshSettings(_proj.MeshSetting); }

            _proj.MeshSetting.CopyFrom(_newSettings);

            return true;
		}

		public override bool Undo()
		{
            Log = "";

            // Relies on Do having run first, since that is where _oldSettings is filled.
            _proj.MeshSetting.CopyFrom(_oldSettings);
            return true;
		}
	}
}
