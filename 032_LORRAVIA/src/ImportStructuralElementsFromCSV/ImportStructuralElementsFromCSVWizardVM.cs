/*
 * Drives a three-step wizard for importing line segment structural elements from CSV. Step 0 is
 * the file and options page held in Step1ViewModel, step 1 builds a CSVImporterConstructor for
 * column assignment, and step 2 builds an AssignLineSegmentPropertyStagingVM. Next and Back move
 * _currentStep and then build or discard the page view models. The geometry type chosen on step 0
 * decides which CSV columns step 1 asks for. ShowInvalidDataWarning follows the step-2 view
 * model's HasInvalidData through a PropertyChanged subscription that moves whenever that view
 * model is replaced.
 */
using LORRAVIA.GenericViewModel;
using LORRAVIA.CSVControls;
using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using LORRAVIA.UserInterface.ViewModel;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LORRAVIA.ImportStructuralElementsFromCSV
{
	public class ImportStructuralElementsFromCSVWizardVM : DialogViewModelBase
	{
		#region Private Members

		private readonly CAD3DProject _proj;

		private readonly List<PropertyData> _propertyLibrary;

		private readonly string _propertyColumnHeader;

		private readonly string _propertyName;
		
		private readonly bool _isMultiStage;
		
		private readonly IPropertyFromRowResolver _propertyFromRowResolver;

		private readonly LineSegmentStructuralElementForImport _structuralElementType;
		
		/// <summary>
		/// Index of the page now shown, one of the Step constants at the end of the class;
		/// ShowInvalidDataWarning and UpdateWizardPageViewModel both depend on it.
		/// </summary>
		private int _currentStep;

		/// <summary>
		/// Set only by UpdateGeometryTypeFromStep1 when leaving step 0; before that it holds
		/// default(LineSegmentGeometryDefinitionType).
		/// </summary>
		private LineSegmentGeometryDefinitionType _geometryType;

		private CSVImporterConstructor _importerConstructorViewModel;
		private AssignLineSegmentPropertyStagingVM _assignPropertyStagingViewModel;
		#endregion
		#region Constructors

		/// <summary>
		/// Wizard constructor for importing line segment structural elements from CSV.
		/// </summary>
		// Preconditions:
		//    - step1ViewModel has already been read and its state is valid.
		//    - structuralElementType is used to define the scope of the wizard between rockbolt and pile;
		//      default rockbolt.
		public ImportStructuralElementsFromCSVWizardVM(
			CAD3DProject project,
			IFileImportAndOptionSelectionVM step1ViewModel,
			string propertyColumnHeader,
			string propertyName,
			List<PropertyData> propertyLibrary,
			bool isMultiStage, IPropertyFromRowResolver propertyFromRowResolver = null,
			LineSegmentStructuralElementForImport structuralElementType = LineSegmentStructuralElementForImport.Bolts)
		{
			// Every reference argument except propertyFromRowResolver must be non-null; each
			// failing check throws ArgumentNullException naming that argument.
			_proj = project ?? throw new ArgumentNullException(nameof(project));
			_propertyColumnHeader = propertyColumnHeader ?? throw new ArgumentNullException(nameof(propertyColumnHeader));
			_propertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
			_propertyLibrary = propertyLibrary ?? throw new ArgumentNullException(nameof(propertyLibrary));
			_isMultiStage = isMultiStage;
			_propertyFromRowResolver = propertyFromRowResolver;
			_structuralElementType = structuralElementType;

			Step1ViewModel = step1ViewModel ?? throw new ArgumentNullException(nameof(step1ViewModel));

			// The wizard will typically run all 3 stages; stage 0 is collect input
			_currentStep = StepFileImport;
		}
		#endregion
		#region Properties

		/// <summary>
		/// Gets the default title.
		/// </summary>
		public override string DefaultTitle
		{
			get
			{
				// Uses the step-0 page's title when that page is a DialogViewModelBase with a
				// non-empty title, otherwise a fixed fallback.
				var dialog = Step1ViewModel as DialogViewModelBase;
				if (dialog == null || string.IsNullOrEmpty(dialog.DefaultTitle))
				{
					return "Import Line Segment from CSV";
				}
				return dialog.DefaultTitle;
			}
		}
		public IFileImportAndOptionSelectionVM Step1ViewModel { get; } // remains open between steps
		public CSVImporterConstructor ImporterConstructorViewModel
		{
			get { return _importerConstructorViewModel; }

			private set
			{
				// Compared by reference, so a different but equal object still replaces the field
				// and raises the notification.
				if (!object.ReferenceEquals(_importerConstructorViewModel, value))
				{
					_importerConstructorViewModel = value;
					NotifyPropertyChanged(nameof(ImporterConstructorViewModel));
				}
			}
		}
		public AssignLineSegmentPropertyStagingVM AssignPropertyStagingViewModel
		{
			get { return _assignPropertyStagingViewModel; }

			private set
			{
				// The handler is moved from the old view model to the new one, so a discarded
				// step-2 view model can no longer change the warning. ShowInvalidDataWarning is
				// notified as well because it reads this field.
				if (!ReferenceEquals(_assignPropertyStagingViewModel, value))
				{
					// Unsubscribe old
					if (_assignPropertyStagingViewModel is INotifyPropertyChanged oldN)
					{
						oldN.PropertyChanged -= AssignVM_PropertyChanged;
					}

					_assignPropertyStagingViewModel = value;

					// Subscribe new
					if (_assignPropertyStagingViewModel is INotifyPropertyChanged newN)
					{
						newN.PropertyChanged += AssignVM_PropertyChanged;
					}

					NotifyPropertyChanged(nameof(AssignPropertyStagingViewModel));
					NotifyPropertyChanged(nameof(ShowInvalidDataWarning));
				}
			}
		}
		/// <summary>
		/// Only HasInvalidData changes of the step-2 view model are forwarded, as a change of
		/// ShowInvalidDataWarning.
		/// </summary>
		private void AssignVM_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(AssignLineSegmentPropertyStagingVM.HasInvalidData))
			{
				NotifyPropertyChanged(nameof(ShowInvalidDataWarning));
			}
		}
		public bool ShowInvalidDataWarning
		{
			get
			{
				// True only on step 2 with a step-2 view model whose HasInvalidData is true; on
				// any other step the warning is hidden.
				return _currentStep == StepAssignPropertyStaging &&
				       _assignPropertyStagingViewModel != null &&
				       _assignPropertyStagingViewModel.HasInvalidData;
			}
		}
		/// <summary>
		/// Builds a new WPF image from the system warning icon on every read.
		/// </summary>
		public ImageSource WarningIconSource =>
			Imaging.CreateBitmapSourceFromHIcon(
				System.Drawing.SystemIcons.Warning.Handle,
				System.Windows.Int32Rect.Empty,
				BitmapSizeOptions.FromEmptyOptions());
		#endregion

		#region Public Methods
		/// <summary>
		/// Advances the wizard from the given step and prepares the next page.
		/// </summary>
		/// <param name="step">The current step.</param>
		/// <returns>True to continue, False to abort</returns>
		public bool Next(int step)
		{
			// Leaving step 0 requires a chosen file. The geometry type is captured here so that
			// step 1 can build its column list from it. Returning false keeps the wizard on its
			// current page.
			if (step == 0)
			{
				if (Step1ViewModel == null)
				{
					return false;
				}

				if (!Step1ViewModel.FileSelected)
				{
					MessageBox.Show(
						"No file is chosen.",
						"Error",
						MessageBoxButton.OK,
						MessageBoxImage.Warning);
					return false;
				}
				UpdateGeometryTypeFromStep1();
			}

			// The step moves forward before the page is built; if building throws, the step is
			// restored, the error is shown and false is returned.
			_currentStep = step + 1;
			try
			{
				UpdateWizardPageViewModel();
			}
			catch (Exception ex)
			{
				_currentStep = step;
				MessageBox.Show(
					ex.Message,
					"Error",
					MessageBoxButton.OK,
					MessageBoxImage.Error);
				return false;
			}

			// Raised after the step change because the warning reads _currentStep; moving from
			// step 1 to step 2 can show it at once if the new view model already has invalid data.
			NotifyPropertyChanged(nameof(ShowInvalidDataWarning));

			return true;
		}

		/// <summary>
		/// Returns the wizard from the given step to the previous page.
		/// </summary>
		/// <param name="step">The current step.</param>
		public bool Back(int step)
		{
			// Step 0 has no previous page, and unknown steps are rejected. Going back from step 1
			// drops the importer, so a later Next rebuilds it from possibly changed step-0
			// options. Going back from step 2 ends that page's preview before dropping its view
			// model.
			switch (step)
			{
				case StepFileImport:
					return false;
				case StepCSVAssignments:
					ImporterConstructorViewModel = null;
					break;
				case StepAssignPropertyStaging:
					AssignPropertyStagingViewModel?.Previewer?.EndPreview();
					AssignPropertyStagingViewModel = null;
					break;
				default:
					return false;
			}

			_currentStep = step - 1;
			// Back on step 1 the existing importer only recreates its window; back on step 0 there
			// is no case, so nothing is built.
			UpdateWizardPageViewModel();
			NotifyPropertyChanged(nameof(ShowInvalidDataWarning));

			return true;
		}

		public void Import()
		{
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// For example, start-orientation with OrientationType TrendPlunge gives
		/// StartTrendPlungeLength, and any other orientation type gives StartVectorLength. If
		/// neither flag is set, trend-plunge-length is used.
		/// </summary>
		private void UpdateGeometryTypeFromStep1()
		{
			// Reads the orientation preference from Step 1 and maps from UI options
			// to import geometry mode.
			if (Step1ViewModel.IsDefineByStartEnd)
			{
				_geometryType = LineSegmentGeometryDefinitionType.StartEnd;
				return;
			}

			if (Step1ViewModel.IsDefineByStartOrientation)
			{
				_geometryType = Step1ViewModel.OrientationType == LineSegmentOrientationType.TrendPlunge
					? LineSegmentGeometryDefinitionType.StartTrendPlungeLength
					: LineSegmentGeometryDefinitionType.StartVectorLength;
				return;
			}

			_geometryType = LineSegmentGeometryDefinitionType.StartTrendPlungeLength;
		}

		private void UpdateWizardPageViewModel()
		{
			switch (_currentStep)
			{
				case StepCSVAssignments:
					// Created only on the first visit to step 1; returning from step 2 keeps the
					// same importer instance.
					if (ImporterConstructorViewModel == null)
					{
						string[] columns = GetColumnOptions().GetSelectedOptionNames().ToArray();
						// Reading starts at row 1, and PreviewLimit at int.MaxValue lets every
						// row be previewed rather than a sample.
						ImporterConstructorViewModel = new CSVImporterConstructor(
							Step1ViewModel.FileName,
							startRow: 1,
							columns)
						{
							PreviewLimit = int.MaxValue
						};
					}
					else
					{
						ImporterConstructorViewModel.RecreateWindow();
					}
					break;

				case StepAssignPropertyStaging:
					// A fresh step-2 view model is built on every entry to step 2 from the current
					// importer and geometry type, and the setter hands over the warning
					// subscription.
					AssignPropertyStagingViewModel = new AssignLineSegmentPropertyStagingVM(
						_proj,
						_propertyLibrary,
						ImporterConstructorViewModel,
						_geometryType, _propertyColumnHeader, _propertyName, 
						_isMultiStage, _propertyFromRowResolver, _structuralElementType);
					break;
			}
		}

		///<summary>
		/// Derives the required CSV columns based on geometry type and import mode.
		/// </summary>
		private CSVImportOption GetColumnOptions()
		{
			// The geometry columns come first, then the property column if properties are
			// imported, then the two stage columns only for a multi-stage wizard with staging
			// import on. For example, StartTrendPlungeLength with properties and staging gives 6 +
			// 1 + 2 = 9 columns.
			var options = new List<CSVImportOptionColumn>();

			// A geometry type missing from the map yields an option with no columns rather than an
			// error.
			if (!GeometryTypeToColumnNames.ContainsKey(_geometryType))
			{
				return new CSVImportOption(options, nameof(_geometryType), false, true);
			}

			options.AddRange(GeometryTypeToColumnNames[_geometryType]
				.Select(colName => new CSVImportOptionColumn(colName, false, true, true)));

			if (Step1ViewModel != null && Step1ViewModel.ImportProperties)
			{
				options.Add(new CSVImportOptionColumn(_propertyColumnHeader, false, true, true));
			}

			if (_isMultiStage)
			{
				if (Step1ViewModel?.ImportStagingSettings == true)
				{
					options.Add(new CSVImportOptionColumn(
						"Installation Stage", false, true, true));
					options.Add(new CSVImportOptionColumn(
						"Removal Stage", false, true, true));
				}
			}

			return new CSVImportOption(options, nameof(_geometryType), false, true);
		}

		// mapping between import options and CSV column names.
		public static readonly Dictionary<LineSegmentGeometryDefinitionType, List<string>> GeometryTypeToColumnNames =
			new Dictionary<LineSegmentGeometryDefinitionType, List<string>>
			{
				{ LineSegmentGeometryDefinitionType.StartEnd, new List<string>
				{
					"Start X",
					"Start Y",
					"Start Z",
					"End X",
					"End Y",
					"End Z"
				} },
				{ LineSegmentGeometryDefinitionType.StartTrendPlungeLength, new List<string>
				{
					"Start X",
					"Start Y",
					"Start Z",
					"Trend",
					"Plunge",
					"Length"
				} },
				{ LineSegmentGeometryDefinitionType.StartVectorLength, new List<string>
				{
					"Start X",
					"Start Y",
					"Start Z",
					"Direction X",
					"Direction Y",
					"Direction Z",
					"Length"
				} }
			};
		#endregion

		/// <summary>
		/// Next tests step 0 as a literal, so StepFileImport has to stay 0 for the file check to
		/// run on the first page.
		/// </summary>
		public const int StepFileImport = 0;
		public const int StepCSVAssignments = 1;
		public const int StepAssignPropertyStaging = 2;
	}
}
