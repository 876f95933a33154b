namespace CM2Interop {
	/// <summary>
	/// A CM2 mesher: one run on what was set on it, with its outcome read back afterwards
	/// (GetError, GetWarning and the mesher's Get methods).
	/// </summary>
	public interface ICM2Mesher {
		void Run();
	}
}
