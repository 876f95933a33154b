namespace LORRAVIA
{
	/// <summary>
	/// Position of a viewport in the four-viewport layout.
	/// </summary>
	public enum eViewportPosition
	{
		/// <summary>
		/// The first member is 0, so the default position is top left.
		/// </summary>
		TOP_LEFT_VIEWPORT,
		TOP_RIGHT_VIEWPORT,
		BOTTOM_LEFT_VIEWPORT,
		BOTTOM_RIGHT_VIEWPORT
	}
}
