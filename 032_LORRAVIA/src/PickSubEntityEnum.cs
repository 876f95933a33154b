namespace LORRAVIA
{
	/// <summary>
	/// Sub-entities that user can pick with mouse click (left-button).
	/// </summary>
	public enum PickSubEntityEnum
	{
		/// <summary>
		/// NONE is 0, so a default value means nothing is picked.
		/// </summary>
		NONE,
		PICK_ORIGIN,
		PICK_V1,
		PICK_V2,
		PICK_V3,
		PICK_FACE,
	}
}
