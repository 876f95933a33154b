namespace LORRAVIA
{
	/// <summary>
	/// Deriving from this interface will have the graphic <br />
	/// entity showed in the Add-Ins and/or a wide variety <br />
	/// of Export functions.
	/// </summary>
	public interface ISpecificExportableExtity
	{
		/// <summary>
		/// Entity offered to the Add-Ins and export functions for this object.
		/// </summary>
		ExportableViewedGeometry ExportableEntity {get;}
	}
}
