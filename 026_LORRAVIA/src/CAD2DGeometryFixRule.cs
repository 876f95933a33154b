namespace LORRAVIA
{
	/// <summary>
	/// Fix rules change the geometry of the project, while check rules only report on it.
	/// </summary>
	public abstract class CAD2DGeometryFixRule : CAD2DGeometryRule
	{

		/// <summary>
		/// We check rules in DFS so they are done for all node types. Projects have references to FixRules they use.
		/// This runs a fix
		/// </summary>
		/// <param name="cadProject"></param>
		public abstract void Execute(CAD2DProject cadProject);
	}
}
