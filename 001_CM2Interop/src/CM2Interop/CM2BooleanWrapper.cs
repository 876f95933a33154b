namespace CM2Interop {
	/// <summary>
	/// Wrapper of the native CM2 boolean operations. The suite imports it (SegmentNode) but calls
	/// none of its members; the booleans it runs go through CM2Util.Boolean.
	/// </summary>
	public static class CM2BooleanWrapper {
	}
}
