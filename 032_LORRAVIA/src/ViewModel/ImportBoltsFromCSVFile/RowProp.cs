/*
 * Base model for one row of the CSV import grid. It holds the row number, the start point cells, a
 * bolt property choice and an optional pair of install and removal stage choices. Each choice is a
 * DataGridComboData whose IsValid and InvalidReason are set here, once on construction and again
 * whenever its DisplayData changes. IsRowValid combines these results with the geometry validity
 * fixed at construction. The snapper and the import post-processing read it to decide which rows
 * become bolts.
 */
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using LORRAVIA.Bolts;

namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile
{
    public abstract class RowProp : INotifyPropertyChanged
    {
        private readonly ICollectionView _boltCollectionView;
        protected RowProp(
            int rowIdx,
            bool isGeometryDataValid,
            GeometryDataCellProp startX,
            GeometryDataCellProp startY,
            GeometryDataCellProp startZ,
            BoltData boltData, Stage installStage, Stage removalStage, ICollectionView boltCollectionView,
            IReadOnlyObservableCollection<Stage> stages)
        {
            RowIdx = rowIdx;
            _boltCollectionView = boltCollectionView;
            IsGeometryDataValid = isGeometryDataValid;
            StartXCellProp = startX;
            StartYCellProp = startY;
            StartZCellProp = startZ;
            BoltDataComboData = new(boltData);
            // The bolt property is validated before the handler is attached, so the first check
            // does not wait for a change event.
            ValidateBoltData(boltCollectionView);
            BoltDataComboData.PropertyChanged += BoltDataComboData_PropertyChanged;

            // Stage choices are created only when both stages are given. If either is missing,
            // both stay null and the stage settings count as valid.
            if (installStage != null && removalStage != null)
            {
                InstallStageComboData = new(installStage);
                RemovalStageComboData = new(removalStage);
                ValidateStages(stages);
                // Install and removal stages are validated as a pair, so a change to either one
                // checks both again.
                InstallStageComboData.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(DataGridComboData<Stage>.DisplayData))
                        ValidateStages(stages);
                };
                RemovalStageComboData.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(DataGridComboData<Stage>.DisplayData))
                        ValidateStages(stages);
                };
            }
        }

        public bool IsGeometryDataValid { get; }

        public int RowIdx { get; set; }
        public DataGridComboData<BoltData> BoltDataComboData { get; }

        public DataGridComboData<Stage> RemovalStageComboData { get; }
        public DataGridComboData<Stage> InstallStageComboData { get; }
        public GeometryDataCellProp StartXCellProp { get; }
        public GeometryDataCellProp StartYCellProp { get; }
        public GeometryDataCellProp StartZCellProp { get; }

        public bool IsBoltPropertyValid => BoltDataComboData.IsValid;

        public bool IsStageSettingsValid
        {
            get
            {
                // Both null means no staging was supplied. Otherwise both choices must be present
                // and valid.
                if (InstallStageComboData == null && RemovalStageComboData == null)
                {
                    return true;
                }
                return InstallStageComboData?.IsValid == true && RemovalStageComboData?.IsValid == true;
            }
        }

        /// <summary>
        /// A row is valid if:
        /// <list type="number">
        /// <item> <see cref="ImportedBoltGeometryData"/> built from the two points in the row is valid </item>
        /// <item> A <see cref="BoltProperty"/> is associated with this row and is valid </item>
        /// <item> If stage settings are provided, they must be valid
        /// </item>
        /// </list>
        /// </summary>
        public bool IsRowValid => IsGeometryDataValid && IsBoltPropertyValid && IsStageSettingsValid;

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private void BoltDataComboData_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change of the shown value triggers a new check.
            if (e.PropertyName == nameof(DataGridComboData<Stage>.DisplayData))
            {
                ValidateBoltData(_boltCollectionView);

                // Optimization: stop notifying on bolt changes if all bolt changes are valid, since any other new bolt would be project-valid.
                // May need to remove optimization in case undesired behavior results
                if (BoltDataComboData.IsValid) BoltDataComboData.PropertyChanged -= BoltDataComboData_PropertyChanged;
            }
        }

        /// <summary>
        /// The validator's reason is stored even when the value is valid.
        /// </summary>
        private void ValidateBoltData(ICollectionView boltCollectionView)
        {
            BoltDataComboData.IsValid = ImportedBoltPropertyValidator.Validate(boltCollectionView,
                BoltDataComboData.DisplayData, out string reason);
            BoltDataComboData.InvalidReason = reason;
        }

        private void ValidateStages(IReadOnlyObservableCollection<Stage> stages)
        {
            // Each stage choice gets its own reason, and an empty reason means that stage is
            // valid.
            StagingSettingsValidationResult result = StagingSettingsValidator.Validate(
                stages, InstallStageComboData.DisplayData, RemovalStageComboData.DisplayData);

            InstallStageComboData.IsValid = !result.InstallStageInvalidReason.Any();
            InstallStageComboData.InvalidReason = result.InstallStageInvalidReason;

            RemovalStageComboData.IsValid = !result.RemovalStageInvalidReason.Any();
            RemovalStageComboData.InvalidReason = result.RemovalStageInvalidReason;
        }
    }
}
