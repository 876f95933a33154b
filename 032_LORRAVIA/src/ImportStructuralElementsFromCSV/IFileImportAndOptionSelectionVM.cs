/*
 * Declares what the CSV import dialog's view model exposes: the chosen file and a browse command,
 * whether segment geometry is given by start and end or by start and orientation (with the
 * orientation kind), snapping settings, and flags for importing properties and staging data.
 * DoSnapping and IsMultiStage are read-only.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using LORRAVIA.ViewModel.ImportStructuralElementsFromCSV;
using System.Runtime.CompilerServices;
using LORRAVIA.ImportStructuralElementsFromCSV;
using static LORRAVIA.ImportStructuralElementsFromCSV.PreviewedLineSegmentsCollectionEntity;

namespace LORRAVIA.ImportStructuralElementsFromCSV {
	public interface IFileImportAndOptionSelectionVM {
		#region FileProperties

		string FileName { get; set; }
		bool FileSelected { get; set; }
		ICommand BrowseFileCommand { get; }

		#endregion

		#region GeometryDataOptions

		bool IsDefineByStartEnd { get; set; }
		bool IsDefineByStartOrientation { get; set; }
		LineSegmentOrientationType OrientationType { get; set; }

		#endregion

		#region SnappingSettings

		bool DoSnapping { get; }

		SnapSettingsVM SnappingSettingVM { get; }

		#endregion

		#region FeatureAttributeData
		bool ImportProperties { get; set; }
		#endregion

		#region StageSequenceData
		bool ImportStagingSettings { get; set; }
		bool AutoRemoveInExcavated { get; set; }
		bool IsMultiStage { get; }

		#endregion
	}
}
