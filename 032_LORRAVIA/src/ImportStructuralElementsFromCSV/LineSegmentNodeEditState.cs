using System.Linq;

namespace LORRAVIA.ImportStructuralElementsFromCSV
{
	/// <summary>
	/// bag of data that the line segment node takes over from the edit viewmodel.
	/// </summary>
	public class LineSegmentNodeEditState
	{
		/// <summary>
		/// Holds the final edit result for the node; the stages and property may be null, since
		/// nothing here checks them.
		/// </summary>
		public LineSegmentNodeEditState(Stage installStage, Stage removalStage, PropertyData selectedPropertyData, bool autoRemoveInExcavated)
		{
			InstallStage = installStage;
			RemovalStage = removalStage;

			SelectedPropertyData = selectedPropertyData;
			AutoRemoveInExcavated = autoRemoveInExcavated;
		}

		public Stage InstallStage { get; }
		public Stage RemovalStage { get; }
		public PropertyData SelectedPropertyData { get; }
		public bool AutoRemoveInExcavated { get; }

	}
}
