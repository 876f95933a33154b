using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
	/// <summary>
	/// How a set of matching items is merged into the current selection.
	/// </summary>
	public enum SelectionBehaviour
	{
		SET, //the selection will consist of only the matching items
		COMPONENT, //the select matching items as in component mode
		TOGGLE,//the selection will switch the state of the given entities
		UNSET // the selcetion will remove the matching items
	}

	/// <summary>
	/// Raised when the selection state changes.
	/// </summary>
	public delegate void SelectionStateChangedEventHandler(object sender, SelectionStateChangedEventArgs args);
}
