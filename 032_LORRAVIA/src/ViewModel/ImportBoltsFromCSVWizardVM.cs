/*
 * Runs a three-step dialog wizard for importing bolts from a CSV file: choose a file and how bolt
 * geometry is defined, assign CSV columns, then set properties and stages and import. Next and
 * Back move _currentStep and call UpdateWizardPageViewModel, which creates or reuses the view
 * model for the current page. The choice on the first page sets _importOptionType, which selects
 * the required column names from the dictionary. Optional property and staging columns are then
 * added, and the names are given to a CSVImporterConstructor. That importer and the option type go
 * to AssignPropertyStagingVM, which performs the import.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LORRAVIA.CSVControls;
using LORRAVIA.GenericViewModel;
using LORRAVIA.ViewModel.ImportBoltsFromCSVFile;

namespace LORRAVIA.ViewModel
{
    public class ImportBoltsFromCSVWizardVM : DialogViewModelBase
    {
        #region Consts        
        /// <summary>
        /// Navigation relies on this declaration order, because Next uses step + 1 and Back uses
        /// step - 1.
        /// </summary>
        public enum ImportBoltsFromCSVWizardSteps
        {
            IMPORT_BOLTS_CSV_WIZARD_FILE_IMPORT_OPTION_SELECT,
            IMPORT_BOLTS_CSV_WIZARD_CSV_ASSIGNMENTS,
            IMPORT_BOLTS_CSV_WIZARD_ASSIGN_PROPERTY_STAGING,
        }

        /// <summary>
        /// Each value has an entry in ImportOptionTypeToColumnNamesDictionary listing the CSV
        /// columns it requires.
        /// </summary>
        public enum CSVImportOptionType
        {
            START_END_POINT,
            START_TREND_PLUNGE_LENGTH,
            START_VECTOR_LENGTH
        }

        /// <summary>
        /// These strings are the column names passed to the column-assignment step.
        /// </summary>
        public const string StartXHeader = "Start X";
        public const string StartYHeader = "Start Y";
        public const string StartZHeader = "Start Z";
        public const string EndXHeader = "End X";
        public const string EndYHeader = "End Y";
        public const string EndZHeader = "End Z";
        public const string TrendHeader = "Trend";
        public const string PlungeHeader = "Plunge";
        public const string LengthHeader = "Length";
        public const string DirXHeader = "Direction X";
        public const string DirYHeader = "Direction Y";
        public const string DirZHeader = "Direction Z";
        public const string BoltPropertyHeader = "Bolt Property";
        public const string InstallStageHeader = "Installation Stage";
        public const string RemovalStageHeader = "Removal Stage";
        #endregion Consts

        #region Fields
        /// <summary>
        /// Decides whether stage columns can be offered, and is passed on to the first and last
        /// page view models.
        /// </summary>
        private readonly bool _isMultiStage;
        private ImportBoltsFromCSVWizardSteps _currentStep;
        /// <summary>
        /// Starts as START_TREND_PLUNGE_LENGTH and is overwritten only when leaving the first page
        /// with a definition choice set.
        /// </summary>
        private CSVImportOptionType _importOptionType;
        private CSVImporterConstructor _importerConstructorViewModel;
        private AssignPropertyStagingVM _assignPropertyStagingViewModel;
        private readonly CAD3DProject _proj;
        private readonly ICollectionView _boltPropertiesLibrary;
        #endregion Fields

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="project"></param>
        /// <param name="boltPropertiesLibrary"></param>
        /// <param name="isMultiStage"></param>
        public ImportBoltsFromCSVWizardVM(CAD3DProject project, ICollectionView boltPropertiesLibrary, bool isMultiStage = false)
        {
            _proj = project;
            _boltPropertiesLibrary = boltPropertiesLibrary;
            _isMultiStage = isMultiStage;

            // The wizard opens on the first page with its view model already built, so Next can
            // read it at once.
            _currentStep = ImportBoltsFromCSVWizardSteps.IMPORT_BOLTS_CSV_WIZARD_FILE_IMPORT_OPTION_SELECT;
            InitializeFileImportAndOptionSelectionViewModel();
        }

        #endregion Constructors
        
        #region Properties
        public override string DefaultTitle => "Import Bolts From CSV";
        public CSVFileImportAndOptionSelectionVM FileImportAndOptionSelectionViewModel { get; private set; }

        /// <summary>
        /// Change notification fires only when the reference changes, so the view rebinds its page
        /// when a step creates or discards it.
        /// </summary>
        public CSVImporterConstructor ImporterConstructorViewModel
        {
            get { return _importerConstructorViewModel; }
            private set
            {
                if (_importerConstructorViewModel != value)
                {
                    _importerConstructorViewModel = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public AssignPropertyStagingVM AssignPropertyStagingViewModel
        {
            get { return _assignPropertyStagingViewModel; }
            private set
            {
                if (_assignPropertyStagingViewModel != value)
                {
                    _assignPropertyStagingViewModel = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// A new bitmap is created from the system warning icon on every read.
        /// </summary>
        public ImageSource WarningIconSource => Imaging.CreateBitmapSourceFromHIcon(
            SystemIcons.Warning.Handle,
            Int32Rect.Empty,
            BitmapSizeOptions.FromEmptyOptions()
            );

        /// <summary>
        /// The start point columns are shared by all three options. The lists hold 6, 6 and 7
        /// names, and Length is used by both the trend/plunge and vector forms.
        /// </summary>
        public readonly Dictionary<CSVImportOptionType, List<string>> ImportOptionTypeToColumnNamesDictionary =
            new Dictionary<CSVImportOptionType, List<string>>()
            {
                {
                    CSVImportOptionType.START_END_POINT, new List<string>()
                    {
                        StartXHeader,
                        StartYHeader,
                        StartZHeader,
                        EndXHeader,
                        EndYHeader,
                        EndZHeader
                    }
                },
                {
                    CSVImportOptionType.START_TREND_PLUNGE_LENGTH, new List<string>()
                    {
                        StartXHeader,
                        StartYHeader,
                        StartZHeader,
                        TrendHeader,
                        PlungeHeader,
                        LengthHeader
                    }
                },
                {
                    CSVImportOptionType.START_VECTOR_LENGTH, new List<string>()
                    {
                        StartXHeader,
                        StartYHeader,
                        StartZHeader,
                        DirXHeader,
                        DirYHeader,
                        DirZHeader,
                        LengthHeader
                    }
                }
            };
        #endregion

        #region Methods
        /// <summary>
        /// The import option is read from the first page only when leaving it. Any failure while
        /// building the next page is shown, the step is restored and false is returned.
        /// </summary>
        public bool Next(ImportBoltsFromCSVWizardSteps step)
        {
            // Only the first page is checked here; later steps advance without checks.
            if (_currentStep == ImportBoltsFromCSVWizardSteps.IMPORT_BOLTS_CSV_WIZARD_FILE_IMPORT_OPTION_SELECT)
            {
                // Without a first-page view model the wizard stays put and no message is shown.
                if (FileImportAndOptionSelectionViewModel == null)
                {
                    return false;
                }
                
                if (FileImportAndOptionSelectionViewModel?.FileSelected == false)
                {
                    MessageBox.Show("No file is chosen.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                // If neither definition flag is set, the previous option type is kept, which is
                // trend/plunge at first.
                if (FileImportAndOptionSelectionViewModel.IsDefineByStartEnd)
                {
                    _importOptionType = CSVImportOptionType.START_END_POINT;
                }
                else if (FileImportAndOptionSelectionViewModel.IsDefineByStartOrientation)
                {
                    _importOptionType = FileImportAndOptionSelectionViewModel.OrientationType == Orientation.TREND_PLUNGE
                        ? CSVImportOptionType.START_TREND_PLUNGE_LENGTH
                        : CSVImportOptionType.START_VECTOR_LENGTH;
                }
            }

            // The step is advanced before the page is built, so UpdateWizardPageViewModel works on
            // the destination step.
            _currentStep = step + 1;
            try
            {
                UpdateWizardPageViewModel();
            }
            catch (Exception ex)
            {
                _currentStep = step;
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Going back from the first page is refused. Leaving the assignment page discards the
        /// importer, so the next visit rebuilds it from the current file and options. Leaving the
        /// staging page ends any preview before dropping its view model.
        /// </summary>
        public bool Back(ImportBoltsFromCSVWizardSteps step)
        {
            switch (step)
            {
                case ImportBoltsFromCSVWizardSteps.IMPORT_BOLTS_CSV_WIZARD_FILE_IMPORT_OPTION_SELECT:
                    return false;
                case ImportBoltsFromCSVWizardSteps.IMPORT_BOLTS_CSV_WIZARD_CSV_ASSIGNMENTS:
                    ImporterConstructorViewModel = null;
                    break;
                case ImportBoltsFromCSVWizardSteps.IMPORT_BOLTS_CSV_WIZARD_ASSIGN_PROPERTY_STAGING:
                    AssignPropertyStagingViewModel.Previewer?.EndPreview();
                    AssignPropertyStagingViewModel = null;
                    break;
                default:
                    return false;
            }
            // The first-page view model is never discarded here, so returning to it keeps the
            // user's file and choices.
            _currentStep = step - 1;
            UpdateWizardPageViewModel();
            return true;
        }

        /// <summary>
        /// Does nothing unless the staging page has been built.
        /// </summary>
        public void Import()
        {
            AssignPropertyStagingViewModel?.Import();
        }

        private void UpdateWizardPageViewModel()
        {
            switch (_currentStep)
            {
                case ImportBoltsFromCSVWizardSteps.IMPORT_BOLTS_CSV_WIZARD_FILE_IMPORT_OPTION_SELECT:
                    if (FileImportAndOptionSelectionViewModel == null)
                    {
                        InitializeFileImportAndOptionSelectionViewModel();
                    }
                    break;
                case ImportBoltsFromCSVWizardSteps.IMPORT_BOLTS_CSV_WIZARD_CSV_ASSIGNMENTS:
                    // A new importer is built only when Back discarded it or on the first visit.
                    // Returning forward from the staging page keeps the existing importer and only
                    // recreates its window.
                    if (ImporterConstructorViewModel == null)
                    {
                        var option = new List<string>();
                        option.AddRange(GetColumOptions().GetSelectedOptionNames());
                        ImporterConstructorViewModel = new CSVImporterConstructor(
                            FileImportAndOptionSelectionViewModel.FileName, 1, option.ToArray())
                        {
                            PreviewLimit = int.MaxValue
                        };
                    }
                    else ImporterConstructorViewModel.RecreateWindow();

                    break;
                case ImportBoltsFromCSVWizardSteps.IMPORT_BOLTS_CSV_WIZARD_ASSIGN_PROPERTY_STAGING:
                    // The staging page is rebuilt on every arrival, always from the current
                    // importer and option type.
                    AssignPropertyStagingViewModel = new AssignPropertyStagingVM(_proj, _boltPropertiesLibrary, ImporterConstructorViewModel, _isMultiStage, _importOptionType);
                    break;
            }
        }

        /// <summary>
        /// Also resets the option type to its default, so a new first page starts from
        /// trend/plunge.
        /// </summary>
        private void InitializeFileImportAndOptionSelectionViewModel()
        {
            _importOptionType = CSVImportOptionType.START_TREND_PLUNGE_LENGTH;
            FileImportAndOptionSelectionViewModel = new CSVFileImportAndOptionSelectionVM(_isMultiStage);
        }

        /// <summary>
        /// Returns null only when the current option type has no dictionary entry. Otherwise it
        /// lists the required geometry columns followed by the optional ones. For example,
        /// trend/plunge in a multi-stage project with both boxes checked gives 6 + 1 + 2 = 9
        /// columns.
        /// </summary>
        private CSVImportOption GetColumOptions()
        {
            List<CSVImportOptionColumn> selectedOptions = new List<CSVImportOptionColumn>();
            CSVImportOption csvImportOption = null;

            // Gets the option list to be assigned based on the option that user chose
            if (!ImportOptionTypeToColumnNamesDictionary.ContainsKey(_importOptionType))
            {
                return csvImportOption;
            }

            selectedOptions.AddRange(ImportOptionTypeToColumnNamesDictionary[_importOptionType].Select(colName =>
                new CSVImportOptionColumn(colName, false)));

            selectedOptions.AddRange(GetBoltStagingOptions());

            // nameof yields the literal text "_importOptionType", not the selected option's name.
            csvImportOption = new CSVImportOption(selectedOptions, nameof(_importOptionType));
            return csvImportOption;
        }

        /// <summary>
        /// Adds the property column when bolt properties are to be imported. Both stage columns are
        /// added only for multi-stage projects with staging import chosen, and the list is empty
        /// when there is no first-page view model.
        /// </summary>
        private IEnumerable<CSVImportOptionColumn> GetBoltStagingOptions()
        {
            var boltOptionColumns = new List<CSVImportOptionColumn>();
            if (FileImportAndOptionSelectionViewModel != null)
            {
                if (FileImportAndOptionSelectionViewModel.ImportBoltProperties)
                {
                    boltOptionColumns.Add(new CSVImportOptionColumn(BoltPropertyHeader, false));
                }

                if (_isMultiStage && FileImportAndOptionSelectionViewModel.ImportStagingSettings)
                {
                    boltOptionColumns.Add(new CSVImportOptionColumn(InstallStageHeader, false));
                    boltOptionColumns.Add(new CSVImportOptionColumn(RemovalStageHeader, false));
                }
            }

            return boltOptionColumns;
        }
        #endregion
    }
}
