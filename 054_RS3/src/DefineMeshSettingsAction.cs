using LORRAVIA;
using Tooler;

namespace RS3
{
	/// <summary>
	/// Do snapshots the current settings only on its first run, so a redo keeps the original state
	/// for Undo.
	/// </summary>
	public class DefineMeshSettingsAction : UndoableAction
	{
		// Y'know, this could have simply overwritten the data in the MeshOption, rather than
		// copying to a new MeshSetting

		private RS3Project _proj;
		private RS3MeshSettings _newSettings;
		private RS3MeshSettings _oldSettings;

		public DefineMeshSettingsAction( RS3Project proj, RS3MeshSettings newSettings )
			: base( "Define mesh settings" )
		{
			_proj = proj;
			_newSettings = newSettings;
			_oldSettings = null;
			Affects.Add( "Mesh", true );
			Affects.Add( "Results", true );
		}
		public override bool Do()
		{
			Log = "";
			if( _oldSettings == null )
			{
				// Taken as a copy because copyFrom on the next line overwrites the live settings
				// object.
				_oldSettings = new RS3MeshSettings(_proj.MeshSetting);
			}
			_proj.MeshSetting.copyFrom( _newSettings );   // this could have simply set a copy of the data!
			return true;
		}

		public override bool Undo()
		{
			Log = "";
			_proj.MeshSetting.copyFrom( _oldSettings );
			return true;
		}
	}
}
