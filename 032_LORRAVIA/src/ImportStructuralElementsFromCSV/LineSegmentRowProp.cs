/*
 * Holds one data grid row for line segment import. It carries the start cells, a geometry validity
 * flag fixed at construction, and three combo cells: property, install stage and removal stage.
 * The property cell is checked against the property library, and both stage cells are checked
 * together by the staging validator whenever either display value changes. IsRowValid is true only
 * when geometry, property and stages all pass. Subclasses add the cells for each geometry form:
 * end point, length with trend and plunge, or length with a direction vector.
 */
using LORRAVIA.ViewModel.ImportBoltsFromCSVFile;

using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace LORRAVIA.ImportStructuralElementsFromCSV
{
    public abstract class LineSegmentRowProp : INotifyPropertyChanged
    {
        private readonly ICollectionView _propertyLibrary;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Order matters here. Each combo must exist before it is validated, and the initial values
        /// are validated directly, because the change handlers are attached only afterwards.
        /// </summary>
        protected LineSegmentRowProp(
            int rowIdx,
            bool isGeometryDataValid,
            GeometryDataCellProp startX,
            GeometryDataCellProp startY,
            GeometryDataCellProp startZ,
            object propertyValue,
            Stage installStage,
            Stage removalStage,
            ICollectionView propertyLibrary,
            IReadOnlyObservableCollection<Stage> stages
        )
        {
            RowIdx = rowIdx;

            _propertyLibrary = propertyLibrary;
            IsGeometryDataValid = isGeometryDataValid;

            StartXCellProp = startX;
            StartYCellProp = startY;
            StartZCellProp = startZ;

            PropertyComboData = new DataGridComboData<object>(propertyValue);
            // The value passed in is validated once here. The handler attached on the next line
            // covers later user selections.
            ValidateProperty(_propertyLibrary);
            PropertyComboData.PropertyChanged += PropertyComboDataPropertyChanged;

            InstallStageComboData = new DataGridComboData<object>(installStage);
            RemovalStageComboData = new DataGridComboData<object>(removalStage);
            // Both stage combos must exist before this call, because it reads both display values.
            ValidateStages(stages);
            // Each stage combo revalidates the pair, since a change to one stage can make the
            // other valid or invalid. The captured stages collection is reused on every call.
            InstallStageComboData.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(InstallStageComboData.DisplayData))
                    ValidateStages(stages);
            };
            RemovalStageComboData.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(RemovalStageComboData.DisplayData))
                    ValidateStages(stages);
            };
        }

        /// <summary>
        /// This flag is get-only and set once from the constructor. Editing the cell props
        /// afterwards does not change it.
        /// </summary>
        public bool IsGeometryDataValid { get; }

        public int RowIdx { get; set; }

        public DataGridComboData<object> PropertyComboData { get; }

        public DataGridComboData<object> InstallStageComboData { get; }

        public DataGridComboData<object> RemovalStageComboData { get; }

        /// <summary>
        /// These start cells are shared by every geometry form. The subclasses add the remaining
        /// cells.
        /// </summary>
        public GeometryDataCellProp StartXCellProp { get; }

        public GeometryDataCellProp StartYCellProp { get; }

        public GeometryDataCellProp StartZCellProp { get; }

        /// <summary>
        /// Cell-level property validation:
        /// - <see cref="DataGridComboData{T}.IsValid"/> == false when property library is unavailable, property is undefined or not found in property library
        /// </summary>
        public bool IsPropertyValid => PropertyComboData.IsValid;

        /// <summary>
        /// Cell-level stage validation:
        /// - <see cref="DataGridComboData{T}.IsValid"/> == false when the staging settings validator reports an issue
        /// </summary>
        public bool IsStageSettingsValid =>
            (InstallStageComboData == null && RemovalStageComboData == null) ||
            (InstallStageComboData != null && InstallStageComboData.IsValid && RemovalStageComboData != null && RemovalStageComboData.IsValid);

        /// <summary>
        /// All three checks must pass. For example, a row with valid geometry and a property found
        /// in the library still fails if its install stage is invalid.
        /// </summary>
        public bool IsRowValid => IsGeometryDataValid && IsPropertyValid && IsStageSettingsValid;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void PropertyComboDataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to the displayed value triggers revalidation. Other combo property
            // notifications are ignored.
            if (e.PropertyName == nameof(PropertyComboData.DisplayData))
            {
                ValidateProperty(_propertyLibrary);
                // We only need to validate when user selects a property from the library
                // Once a valid property is set, we don't need to validate anymore
                if (PropertyComboData.IsValid)
                    PropertyComboData.PropertyChanged -= PropertyComboDataPropertyChanged;
            }
        }

        private void ValidateProperty(ICollectionView propertyLibrary)
        {
            // A valid result leaves the reason null, and the next lines store it as an empty
            // string.
            var isValid = ValidatePropertyAgainstLibrary(propertyLibrary, PropertyComboData.DisplayData, out var invalidReason);
            PropertyComboData.IsValid = isValid;
            PropertyComboData.InvalidReason = invalidReason ?? string.Empty;
        }

        private static bool ValidatePropertyAgainstLibrary(ICollectionView library, object displayData, out string invalidReason)
        {
            invalidReason = null;

            // The checks run in order and the first failure sets the reason: no library or source
            // collection, then no selected value, then a value not found in the library.
            if (library?.SourceCollection == null)
            {
                invalidReason = "Property library is not available.";
                return false;
            }

            if (displayData == null)
            {
                invalidReason = "Property is undefined.";
                return false;
            }

            // Membership uses object.Equals against each item of the unfiltered source collection.
            // A value hidden by the view's filter still counts as present.
            var exists = library.SourceCollection.Cast<object>().Any(item => Equals(item, displayData));
            if (!exists)
                invalidReason = "Property is not in the library.";
            return exists;
        }

        private void ValidateStages(IReadOnlyObservableCollection<Stage> stages)
        {
            // Install and removal stages are validated together against the full stage list. Each
            // combo gets its own reason from the one result.
            var result = StagingSettingsValidator.Validate(
                stages,
                InstallStageComboData.DisplayData as Stage,
                RemovalStageComboData.DisplayData as Stage);

            // A cell is valid exactly when its reason is null or empty. A null reason is stored as
            // an empty string.
            InstallStageComboData.IsValid = string.IsNullOrEmpty(result.InstallStageInvalidReason);
            InstallStageComboData.InvalidReason = result.InstallStageInvalidReason ?? string.Empty;
            RemovalStageComboData.IsValid = string.IsNullOrEmpty(result.RemovalStageInvalidReason);
            RemovalStageComboData.InvalidReason = result.RemovalStageInvalidReason ?? string.Empty;
        }
    }
    /// <summary>
    /// This row form defines the segment by start and end points. It adds the three end coordinate
    /// cells to the shared start cells.
    /// </summary>
    public class LineSegmentStartEndRowProp : LineSegmentRowProp
    {
        public LineSegmentStartEndRowProp(
            int rowIdx,
            bool isGeometryDataValid,
            GeometryDataCellProp startX,
            GeometryDataCellProp startY,
            GeometryDataCellProp startZ,
            GeometryDataCellProp endX,
            GeometryDataCellProp endY,
            GeometryDataCellProp endZ,
            object propertyValue,
            Stage installStage,
            Stage removalStage,
            ICollectionView propertyLibrary,
            IReadOnlyObservableCollection<Stage> stages
        ) : base(rowIdx, isGeometryDataValid, startX, startY, startZ, propertyValue, installStage, removalStage, propertyLibrary, stages)
        {
            EndXCellProp = endX;
            EndYCellProp = endY;
            EndZCellProp = endZ;
        }

        public GeometryDataCellProp EndXCellProp { get; }

        public GeometryDataCellProp EndYCellProp { get; }

        public GeometryDataCellProp EndZCellProp { get; }
    }

    /// <summary>
    /// This is the shared base for row forms that define the segment by start point and length.
    /// Subclasses supply the direction.
    /// </summary>
    public abstract class LineSegmentStartLengthRowProp : LineSegmentRowProp
    {
        protected LineSegmentStartLengthRowProp(
            int rowIdx,
            bool isGeometryDataValid,
            GeometryDataCellProp startX,
            GeometryDataCellProp startY,
            GeometryDataCellProp startZ,
            GeometryDataCellProp length,
            object propertyValue,
            Stage installStage,
            Stage removalStage,
            ICollectionView propertyLibrary,
            IReadOnlyObservableCollection<Stage> stages
        ) : base(rowIdx, isGeometryDataValid, startX, startY, startZ, propertyValue, installStage, removalStage, propertyLibrary, stages)
        {
            LengthCellProp = length;
        }

        public GeometryDataCellProp LengthCellProp { get; }
    }
    /// <summary>
    /// This row form sets the direction by trend and plunge angles, alongside the inherited start
    /// and length cells.
    /// </summary>
    public class LineSegmentStartTrendPlungeLengthRowProp : LineSegmentStartLengthRowProp
    {
        public LineSegmentStartTrendPlungeLengthRowProp(
            int rowIdx,
            bool isGeometryDataValid,
            GeometryDataCellProp startX,
            GeometryDataCellProp startY,
            GeometryDataCellProp startZ,
            GeometryDataCellProp trend,
            GeometryDataCellProp plunge,
            GeometryDataCellProp length,
            object propertyValue,
            Stage installStage,
            Stage removalStage,
            ICollectionView propertyLibrary,
            IReadOnlyObservableCollection<Stage> stages
        ) : base(rowIdx, isGeometryDataValid, startX, startY, startZ, length, propertyValue, installStage, removalStage, propertyLibrary, stages)
        {
            TrendCellProp = trend;
            PlungeCellProp = plunge;
        }

        public GeometryDataCellProp TrendCellProp { get; }

        public GeometryDataCellProp PlungeCellProp { get; }
    }


    /// <summary>
    /// This row form sets the direction by a vector of three direction cells, alongside the
    /// inherited start and length cells.
    /// </summary>
    public class LineSegmentStartVectorLengthRowProp : LineSegmentStartLengthRowProp
    {
        public LineSegmentStartVectorLengthRowProp(
            int rowIdx,
            bool isGeometryDataValid,
            GeometryDataCellProp startX,
            GeometryDataCellProp startY,
            GeometryDataCellProp startZ,
            GeometryDataCellProp dirX,
            GeometryDataCellProp dirY,
            GeometryDataCellProp dirZ,
            GeometryDataCellProp length,
            object propertyValue,
            Stage installStage,
            Stage removalStage,
            ICollectionView propertyLibrary,
            IReadOnlyObservableCollection<Stage> stages
        ) : base(rowIdx, isGeometryDataValid, startX, startY, startZ, length, propertyValue, installStage, removalStage, propertyLibrary, stages)
        {
            DirXCellProp = dirX;
            DirYCellProp = dirY;
            DirZCellProp = dirZ;
        }

        public GeometryDataCellProp DirXCellProp { get; }

        public GeometryDataCellProp DirYCellProp { get; }

        public GeometryDataCellProp DirZCellProp { get; }
    }
}
