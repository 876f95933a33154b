namespace CM2Interop {
	/// <summary>
	/// Progress of a mesher run, as a fraction from 0 to 1.
	/// </summary>
	public delegate void NativeProgressUpdateDelegate(double progress);
}
