namespace LORRAVIA
{
	/// <summary>
	/// These values are not independent bit flags. Refresh = 5 equals Add | Reset, so never test
	/// members with bitwise masks.
	/// </summary>
	public enum NodeStageSelectionChangedAction
	{
		Add = 1,
		Remove = 2,
		Clear = 3,
		Reset = 4, //Remove and Re-Add
		Refresh = 5
	}
}
