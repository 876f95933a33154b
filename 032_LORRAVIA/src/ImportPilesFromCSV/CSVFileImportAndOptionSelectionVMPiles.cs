/*
 * Pile-specific import option model: on top of the shared CSV import options it adds an
 * application-properties object with excavation auto-removal switched on, plus a pile-context snap
 * settings model, and it always reports snapping as enabled.
 */
using LORRAVIA.ImportStructuralElementsFromCSV;

namespace LORRAVIA.ImportPilesFromCSV
{
    public class CSVFileImportAndOptionSelectionVMPiles : CSVFileImportCommonOptionSelectionVM, IFileImportAndOptionSelectionVM
    {
        private readonly PFPApplicationProperties _appProps;
        private readonly SnapSettingsVM _snappingSettingVM;

        public CSVFileImportAndOptionSelectionVMPiles(bool isMultiStage) : base(isMultiStage)
        {
            _appProps = new PFPApplicationProperties();
            _appProps.AutoRemoveInExcavated = true;
            // Snap settings start from the shared default tolerance and list the pile-worded snap
            // method options.
            _snappingSettingVM = new SnapSettingsVM(SnapSettingsVM.DefaultSnapTolerance, LineSegmentSnapFeatureContext.Pile);
        }

        public override string DefaultTitle => "Import Piles from CSV";

        public bool DoSnapping => true;

        public SnapSettingsVM SnappingSettingVM => _snappingSettingVM;

        public PFPApplicationProperties AppProps => _appProps;

        public override bool AutoRemoveInExcavated
        {
            // Reads and writes go straight through to the application properties, so AppProps and
            // this property always agree; notification fires only on a real change.
            get => _appProps.AutoRemoveInExcavated;
            set
            {
                if (_appProps.AutoRemoveInExcavated != value)
                {
                    _appProps.AutoRemoveInExcavated = value;
                    NotifyPropertyChanged();
                }
            }
        }
    }
}
