/*
 * Holds the options chosen when starting a bolt import from a CSV or text file: the file, whether
 * geometry is defined by start and end points or by a start point and orientation, the orientation
 * type, whether bolt properties and staging settings are imported, automatic removal in excavated
 * regions, and bolt snapping. Each setter raises a property-changed notification so bound controls
 * stay in step. The browse command is the only code here that sets the file name and the selected
 * flag.
 */
using System.Windows.Input;
using LORRAVIA.Bolts;
using LORRAVIA.GenericViewModel;
using LORRAVIA.UserInterface;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile
{
    public class CSVFileImportAndOptionSelectionVM : DialogViewModelBase
    {
        /// <summary>
        /// Defaults are geometry by start point and orientation using trend and plunge, with
        /// property, staging and auto-removal imports switched on. FileSelected stays false until a
        /// file is picked through the browse dialog.
        /// </summary>
        public CSVFileImportAndOptionSelectionVM(bool isMultiStage)
        {
            m_defineGeometryBy = BoltDataDefineBy.DEFINE_BY_START_ORIENTATION;
            m_orientationType = Orientation.TREND_PLUNGE;
            m_importBoltProperties = true;
            m_importStagingSettings = true;
            m_autoRemoveInExcavated = true;
            m_fileName = "No file chosen.";
            m_fileSelected = false;

            IsMultiStage = isMultiStage;
        }

        public override string DefaultTitle => "Import Bolts From CSV";
        /// <summary>
        /// Fixed at construction; the view model only stores it.
        /// </summary>
        public bool IsMultiStage { get; }

        public ICommand BrowseFileCommand
        {
            get
            {
                // Created lazily on first read so every later read returns the same command
                // instance; its can-execute predicate always allows execution.
                if (m_browseFileCommand == null)
                {
                    m_browseFileCommand = new RelayCommand(OnBrowse, obj => true);
                }
                return m_browseFileCommand;
            }
        }

        public string FileName
        {
            get => m_fileName;
            set
            {
                if (m_fileName != value)
                {
                    m_fileName = value;
                    NotifyPropertyChanged("FileName");
                }
            }
        }

        public bool FileSelected
        {
            get => m_fileSelected;
            set
            {
                if (m_fileSelected != value)
                {
                    m_fileSelected = value;
                    NotifyPropertyChanged("FileSelected");
                }
            }
        }

        /// <summary>
        /// IsDefineByStartEnd and IsDefineByStartOrientation both read and write the single
        /// m_defineGeometryBy field, so setting either to true makes the other read false, and
        /// setting either to false selects the other mode. Neither setter checks for an unchanged
        /// value, so each assignment raises a notification for its own name.
        /// </summary>
        public bool IsDefineByStartEnd
        {
            get => m_defineGeometryBy == BoltDataDefineBy.DEFINE_BY_START_END;
            set
            {
                m_defineGeometryBy = value ? BoltDataDefineBy.DEFINE_BY_START_END : BoltDataDefineBy.DEFINE_BY_START_ORIENTATION;
                NotifyPropertyChanged("IsDefineByStartEnd");
            }
        }

        public bool IsDefineByStartOrientation
        {
            get => m_defineGeometryBy == BoltDataDefineBy.DEFINE_BY_START_ORIENTATION;
            set
            {
                m_defineGeometryBy = value ? BoltDataDefineBy.DEFINE_BY_START_ORIENTATION : BoltDataDefineBy.DEFINE_BY_START_END;
                NotifyPropertyChanged("IsDefineByStartOrientation");
            }
        }

        public bool ImportBoltProperties
        {
            get => m_importBoltProperties;
            set
            {
                if (m_importBoltProperties == value)
                {
                    return;
                }

                m_importBoltProperties = value;
                NotifyPropertyChanged(nameof(ImportBoltProperties));
            }
        }

        public bool ImportStagingSettings
        {
            get => m_importStagingSettings;
            set
            {
                if (m_importStagingSettings == value)
                {
                    return;
                }

                m_importStagingSettings = value;
                NotifyPropertyChanged(nameof(ImportStagingSettings));
            }
        }

        public bool AutoRemoveInExcavated
        {
            get => m_autoRemoveInExcavated;
            set
            {
                if (m_autoRemoveInExcavated == value)
                {
                    return;
                }

                m_autoRemoveInExcavated = value;
                NotifyPropertyChanged(nameof(AutoRemoveInExcavated));
            }
        }

        public Orientation OrientationType
        {
            get => m_orientationType;
            set
            {
                if (m_orientationType == value)
                {
                    return;
                }

                m_orientationType = value;
                NotifyPropertyChanged(nameof(OrientationType));
            }
        }

        /// <summary>
        /// Unlike the other options, snapping defaults to on through its field initializer rather
        /// than through the constructor.
        /// </summary>
        public bool DoBoltSnapping
        {
            get => m_doBoltSnapping;
            set
            {
                if (m_doBoltSnapping != value)
                {
                    m_doBoltSnapping = value;
                    NotifyPropertyChanged("DoBoltSnapping");
                }
            }
        }

        public SnapBoltsSettingVM SnappingSettingVM => m_snapSettingVM;

        private void OnBrowse(object obj)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = "Text files (*.txt; *.csv)|*.txt; *.csv";
            dlg.Multiselect = false;

            // ShowDialog returns a nullable bool; GetValueOrDefault treats null and false alike,
            // so cancelling leaves FileName and FileSelected untouched.
            if (dlg.ShowDialog().GetValueOrDefault())
            {
                FileName = dlg.FileName;
                FileSelected = true;
            }
        }

        /// <summary>
        /// DEFINE_BY_START_END is explicitly 0 and DEFINE_BY_START_ORIENTATION follows as 1.
        /// </summary>
        private enum BoltDataDefineBy
        {
            DEFINE_BY_START_END = 0,
            DEFINE_BY_START_ORIENTATION,
        }

        private BoltDataDefineBy m_defineGeometryBy;
        private Orientation m_orientationType;
        private bool m_doBoltSnapping = true;
        private bool m_importBoltProperties;
        private bool m_importStagingSettings;
        private bool m_autoRemoveInExcavated;
        private RelayCommand m_browseFileCommand;
        private string m_fileName;
        private bool m_fileSelected;
        /// <summary>
        /// One settings instance is created per view model and exposed read-only through
        /// SnappingSettingVM.
        /// </summary>
        private readonly SnapBoltsSettingVM m_snapSettingVM = new SnapBoltsSettingVM(10) ;
    }
}
