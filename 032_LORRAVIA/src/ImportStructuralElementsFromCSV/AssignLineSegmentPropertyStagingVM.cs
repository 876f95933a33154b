using LORRAVIA.CSVControls;
using LORRAVIA.GenericViewModel;
using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace LORRAVIA.ImportStructuralElementsFromCSV
{
    /// <summary>
    /// The main ViewModel that creates LineSegmentRowProp and holds property metadata for generating and assigning properties to specific items in the LineSegmentDataGridControl.
    /// </summary>
    public class AssignLineSegmentPropertyStagingVM : DialogViewModelBase
    {
        #region Column Headers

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
        public const string InstallStageHeader = "Installation Stage";
        public const string RemovalStageHeader = "Removal Stage";


        #endregion

        private const int PropertyColumnDisplayIndexStartEnd = 6;
        private const int PropertyColumnDisplayIndexStartEndOrTrendPlunge = 6;
        private const int PropertyColumnDisplayIndexStartVectorLength = 7;

        private readonly CAD3DProject _proj;

        private readonly IReadOnlyObservableCollection<Stage> _stages;

        private readonly ICollectionView _propertyLibrary;
        private readonly CSVImporterConstructor _importerConstructor;
        private readonly string _propertyColumnHeader;
        private readonly IPropertyFromRowResolver _propertyFromRowResolver;

        private Dictionary<string, int> _geometryDataTypeToIdxDictionary;
        private int _invalidRows;

        private IList<DataGridCellInfo> _selectedDataGridCells;

        private bool _showAssignPropertyToSelectedMenu;
        private bool _showAssignInstallStageToSelectedMenu;
        private bool _showAssignRemovalStageToSelectedMenu;
        private bool _isAssignToInProgress;
        private readonly LineSegmentStructuralElementForImport _structuralElementType;

        private readonly RelayCommand _assignToAllCommand;
        private readonly RelayCommand _assignToSelectedCommand;

        /// <summary>
        /// String constants that describe error messages for invalid data entry within the LineSegmentDataGridControl.
        /// </summary>
        public static string NumericValueInvalidMsg => "Entry is not a numeric value";


        /// <summary>
        /// Creates a new instance of the ViewModel for Assigning Line Segment Properties.
        /// </summary>
        /// <param name="project">The CAD3DProject opened by the user.</param>
        /// <param name="propertiesLibraryList">The collection of PropertyData with properties available.</param>
        /// <param name="importerConstructor">The CSVImporterConstructor containing the data to import.</param>
        /// <param name="geometryType">The LineSegmentGeometryDefinitionType defining the geometry being imported.</param>
        /// <param name="propertyColumnHeader">The name of the property column header.</param>
        /// <param name="propertyName">The name of the property being assigned.</param>
        /// <param name="isMultiStage">Whether this support type has multiple stages, in which case the Stages will be shown.</param>
        public AssignLineSegmentPropertyStagingVM(CAD3DProject project,
            List<PropertyData> propertiesLibraryList,
                CSVImporterConstructor importerConstructor,
                LineSegmentGeometryDefinitionType geometryType,
                string propertyColumnHeader,
                string propertyName,
                bool isMultiStage,
                IPropertyFromRowResolver propertyFromRowResolver = null,
            LineSegmentStructuralElementForImport structuralElementType = LineSegmentStructuralElementForImport.Bolts)
        {
            _proj = project;
            _stages = project.Stages;
            propertiesLibraryList = propertiesLibraryList ?? throw new ArgumentNullException(nameof(propertiesLibraryList));

            // The property combos share this view over the library list. The list itself backs the
            // menus and name lookup.
            _propertyLibrary = new ListCollectionView(propertiesLibraryList);
            _importerConstructor = importerConstructor ?? throw new ArgumentNullException(nameof(importerConstructor));
            _propertyColumnHeader = propertyColumnHeader ?? throw new ArgumentNullException(nameof(propertyColumnHeader));
            _propertyFromRowResolver = propertyFromRowResolver;
            _structuralElementType = structuralElementType;
            GeometryType = geometryType;
            IsMultiStage = isMultiStage;
            PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));

            _selectedDataGridCells = new List<DataGridCellInfo>();
            _invalidRows = 0;

            _assignToAllCommand = new RelayCommand(OnAssignToAll, _ => true);
            _assignToSelectedCommand = new RelayCommand(OnAssignToSelected, _ => true);

            InstallStageList = new ObservableCollection<Stage>(project.Stages);
            // AFTER_LAST is added only to the removal list, so only removal can be set to "never
            // removed". The stage lists are copies taken at construction.
            RemovalStageList = new ObservableCollection<Stage>(project.Stages) { Stage.AFTER_LAST };

            PropertiesLibraryList = propertiesLibraryList;
            ErrorMsgList = new List<string>();

            InitializeMenuItems();
            // This builds the rows and starts the preview. It throws if the grid is empty or the
            // geometry type is unknown, so a failed construction leaves no dialog.
            GenerateDataFromDataGridSource();
        }
        public LineSegmentStructuralElementForImport StructuralElementType => _structuralElementType;

        #region Public Properties (exposed to the GUI)

        public LineSegmentGeometryDefinitionType GeometryType { get; }
        public bool IsMultiStage { get; }
        public string PropertyColumnHeader => _propertyColumnHeader;

        public string PropertyName { get; set; }

        /// <summary>
        /// DataRows generated from the GenerateDataFromDataGridSource() method from the Data from the CSV
        /// </summary>
        public LineSegmentRowPropCollection DataRows { get; private set; }

        /// <summary>
        /// Collection of error messages containing information about what is invalid. This is done to show a dialogue box of errors when the Importer tries to import the CSV.
        /// </summary>
        public List<string> ErrorMsgList { get; }


        /// <summary>
        /// Collection of install stages available. 
        /// </summary>
        public ObservableCollection<Stage> InstallStageList { get; }

        /// <summary>
        /// Collection of removal stages available. 
        /// </summary>
        public ObservableCollection<Stage> RemovalStageList { get; }
#pragma warning disable CA1002 // Do not expose generic lists
        /// <summary>
        /// List of Title and Initialized shortcut versions of properties available for importing from items in the PropertiesLibrary (of property metadata objects).
        /// </summary>
        public List<PropertyData> PropertiesLibraryList { get; }
#pragma warning restore CA1002 // Do not expose generic lists


        public override string DefaultTitle => "Import Line Segment from CSV";

        public LineSegmentPropertyAssignmentPreviewer Previewer { get; private set; }


        /// <summary>
        /// Flag that indicates if there are any entries in the LineSegmentDataGridControl that are invalid.
        /// </summary>
        public bool HasInvalidData => _invalidRows > 0;


        /// <summary>
        /// Holds reference to any cells that are currently highlighted in the LineSegmentDataGridControl.
        /// </summary>
        public IList<DataGridCellInfo> SelectedDataGridCells
        {
            get => _selectedDataGridCells;
            set
            {
                _selectedDataGridCells = value;
                NotifyPropertyChanged(nameof(SelectedDataGridCells));
                SetSelectedMenus();
            }
        }


        /// <summary>
        /// Flag that indicates if the user can use the selected menu for assigning properties to only the items that are highlighted in the LineSegmentDataGridControl.
        /// </summary>
        public bool ShowAssignPropertyToSelectedMenu
        {
            get => _showAssignPropertyToSelectedMenu;
            set
            {
                if (_showAssignPropertyToSelectedMenu != value)
                {
                    _showAssignPropertyToSelectedMenu = value;
                    NotifyPropertyChanged(nameof(ShowAssignPropertyToSelectedMenu));
                }
            }
        }

        /// <summary>
        /// Flag that indicates if the user can use the selected menu for assigning the install stage to only the items that are highlighted in the LineSegmentDataGridControl.
        /// </summary>
        public bool ShowAssignInstallStageToSelectedMenu
        {
            get => _showAssignInstallStageToSelectedMenu;
            set
            {
                if (_showAssignInstallStageToSelectedMenu != value)
                {
                    _showAssignInstallStageToSelectedMenu = value;
                    NotifyPropertyChanged(nameof(ShowAssignInstallStageToSelectedMenu));
                }
            }
        }

        /// <summary>
        /// Flag that indicates if the user can use the selected menu for assigning the removal stage to only the items that are highlighted in the LineSegmentDataGridControl.
        /// </summary>
        public bool ShowAssignRemovalStageToSelectedMenu
        {
            get => _showAssignRemovalStageToSelectedMenu;
            set
            {
                if (_showAssignRemovalStageToSelectedMenu != value)
                {
                    _showAssignRemovalStageToSelectedMenu = value;
                    NotifyPropertyChanged(nameof(ShowAssignRemovalStageToSelectedMenu));
                }
            }
        }

        /// <summary>
        /// A collection of MenuItems for Assigning one property to all entries in the LineSegmentDataGridControl.
        /// </summary>
        public IList<MenuItem> AssignPropertyToAllMenuItems { get; private set; }
        /// <summary>
        /// A collection of MenuItems for Assigning one property to only entries in the LineSegmentDataGridControl that are currently selected.
        /// </summary>
        public IList<MenuItem> AssignPropertyToSelectedMenuItems { get; private set; }

        /// <summary>
        /// A collection of MenuItems for Assigning one install stage to all entries in the LineSegmentDataGridControl.
        /// </summary>
        public IList<MenuItem> AssignInstallStageToAllMenuItems { get; private set; }
        /// <summary>
        /// A collection of MenuItems for Assigning one install stage to only entries in the LineSegmentDataGridControl that are currently selected.
        /// </summary>
        public IList<MenuItem> AssignInstallStageToSelectedMenuItems { get; private set; }

        /// <summary>
        /// A collection of MenuItems for Assigning one removal stage to all entries in the LineSegmentDataGridControl.
        /// </summary>
        public IList<MenuItem> AssignRemovalStageToAllMenuItems { get; private set; }
        /// <summary>
        /// A collection of MenuItems for Assigning one removal stage to only entries in the LineSegmentDataGridControl that are currently selected.
        /// </summary>
        public IList<MenuItem> AssignRemovalStageToSelectedMenuItems { get; private set; }

        #endregion


        //----------Main Operational methods (not displayed to the user)-----------

        /// <summary>
        /// Extracts the LineSegmentStructuralElement data for saving after importing.
        /// </summary>
        public IReadOnlyList<LineSegmentStructuralElementGeometry> GetGeometryList()
        {
            if (DataRows == null)
                return Array.Empty<LineSegmentStructuralElementGeometry>();

            var ret = new List<LineSegmentStructuralElementGeometry>(DataRows.Count);
            foreach (var row in DataRows)
            {
                // Every row is parsed, including rows marked invalid. Callers should check
                // HasInvalidData first.
                ret.Add(LineSegmentFromRowParser.Parse(row, GeometryType));
            }

            return ret;
        }

        /// <summary>
        /// Extracts the Line Segment data with properties for importing.
        /// </summary>
        public IReadOnlyList<(LineSegmentStructuralElementGeometry Geometry, object Property, object InstallStage, object RemovalStage)> GetRowsWithGeometryAndPropertyStaging()
        {
            if (DataRows == null)
                return Array.Empty<(LineSegmentStructuralElementGeometry Geometry, object Property, object InstallStage, object RemovalStage)>();

            var ret = new List<(LineSegmentStructuralElementGeometry Geometry, object Property, object InstallStage, object RemovalStage)>(DataRows.Count);
            foreach (var row in DataRows)
            {
                var geom = LineSegmentFromRowParser.Parse(row, GeometryType);
                // SelectedData is used, not DisplayData. A missing combo, as for stages on a
                // single-stage import, gives null.
                object property = row.PropertyComboData?.SelectedData;
                object installStage = row.InstallStageComboData?.SelectedData;
                object removalStage = row.RemovalStageComboData?.SelectedData;
                ret.Add((geom, property, installStage, removalStage));
            }

            return ret;
        }

    

        /// <summary>
        /// Validates all of the editable data (right now only property, install stage, and removal stage are editable in this import wizard).
        /// </summary>
        public void ValidateEditableData()
        {
            if (DataRows == null)
                return;

            for (int i = 0; i < DataRows.Count; i ++)
            {
                var row = DataRows[i];

                // Messages are appended to ErrorMsgList and never cleared here, so calling this
                // twice logs each error twice.
                if (row.PropertyComboData?.IsValid == false)
                    WriteToErrorMsgList(_propertyColumnHeader, i, row.PropertyComboData.InvalidReason);

                if (IsMultiStage)
                {
                    if (row.InstallStageComboData?.IsValid == false)
                        WriteToErrorMsgList(InstallStageHeader, i, row.InstallStageComboData.InvalidReason);

                    if (row.RemovalStageComboData?.IsValid == false)
                        WriteToErrorMsgList(RemovalStageHeader, i, row.RemovalStageComboData.InvalidReason);
                }
            }
        }

        #region Operational Methods that are not displayed to the user but are important to the menu functionality

        /// <summary>
        /// Initializes the MenuItems based on the PropertiesLibraryList and the stage lists.
        /// </summary>
        private void InitializeMenuItems()
        {
            // Assign property to all entries in datagrid
            AssignPropertyToAllMenuItems = PropertiesLibraryList.Select(p => new MenuItem()
            {
                Header = p.Name,
                Command = _assignToAllCommand,
                CommandParameter = p
            }).ToList();

            // Assign property to all highlighted entries in datagrid
            AssignPropertyToSelectedMenuItems = PropertiesLibraryList.Select(p => new MenuItem()
            {
                Header = p.Name,
                Command = _assignToSelectedCommand,
                CommandParameter = p
            }).ToList();

            AssignInstallStageToAllMenuItems = CreateStageMenuItems(_assignToAllCommand, InstallStageList, InstallStageHeader);
            AssignInstallStageToSelectedMenuItems = CreateStageMenuItems(_assignToSelectedCommand, InstallStageList, InstallStageHeader);

            AssignRemovalStageToAllMenuItems = CreateStageMenuItems(_assignToAllCommand, RemovalStageList, RemovalStageHeader);
            AssignRemovalStageToSelectedMenuItems = CreateStageMenuItems(_assignToSelectedCommand, RemovalStageList, RemovalStageHeader);
        }

        /// <summary>
        /// Creates MenuItems given a collection of stages.
        /// </summary>
        /// <param name="command">The Command that will be executed on Click (depending on what the developer chooses).</param>
        /// <param name="stageList">The list of Stages to be turned into MenuItems.</param>
        /// <param name="stageHeader">The stage header (right now, only should be Install or Removal)</param>
        /// <returns>The MenuItems created.</returns>
        private static IList<MenuItem> CreateStageMenuItems(ICommand command, IEnumerable<Stage> stageList, string stageHeader)
        {
            // The header travels with the stage in the parameter tuple, so one command can serve
            // both the install and removal menus.
            return stageList.Select(stage => new MenuItem()
            {
                Header = stage.Name,
                Command = command,
                CommandParameter = (stageHeader, stage)
            }).ToList();
        }


        /// <summary>
        /// Flags the particular column that handles assigning properties on Click(s) within the wizard.
        /// </summary>
        private int PropertyColumnDisplayIndex => GeometryType switch
        {
            LineSegmentGeometryDefinitionType.StartEnd =>
                PropertyColumnDisplayIndexStartEnd,

            LineSegmentGeometryDefinitionType.StartTrendPlungeLength =>
               PropertyColumnDisplayIndexStartEndOrTrendPlunge,

            LineSegmentGeometryDefinitionType.StartVectorLength =>
                PropertyColumnDisplayIndexStartVectorLength,

            _ => PropertyColumnDisplayIndexStartEnd
        };
        /// <summary>
        /// Simple method that checks that the DataGridColumn that is selected is the property column. Only the property column's cells should be affected by the menu methods.
        /// </summary>
        private bool IsPropertyColumn(DataGridColumn column)
            => (column != null) && column.DisplayIndex == PropertyColumnDisplayIndex;

        /// <summary>
        /// Method that checks the type of DataGridColumn that is selected (used for enabling and disabling specific menus).
        /// </summary>
        private void SetSelectedMenus()
        {
            // The property menu is found by display index, but the stage menus below are found by
            // header text.
            ShowAssignPropertyToSelectedMenu = _selectedDataGridCells?.Any(c => IsPropertyColumn(c.Column)) == true;
            // For single-stage imports the stage flags keep their last value, which stays false
            // because nothing else sets them.
            if (IsMultiStage)
            {
                ShowAssignInstallStageToSelectedMenu = _selectedDataGridCells?.Any(c => c.Column?.Header?.ToString() == InstallStageHeader) == true;
                ShowAssignRemovalStageToSelectedMenu = _selectedDataGridCells?.Any(c => c.Column?.Header?.ToString() == RemovalStageHeader) == true;
            }
        }

        /// <summary>
        /// The method that handles when the user clicks to assign to all cells in the DataGridColumn.
        /// </summary>
        /// <param name="param">Second part of the command, the parameter passed to the command (i.e. what should be assigned on Click).</param>
        private void OnAssignToAll(object param)
        {
            // The flag mutes OnRowValidityMaybeChanged while the loop below sets many combos, so
            // the previewer is synced once by SyncPreviewAfterBatchAssign and not once per
            // PropertyChanged event. It is cleared only at the end of this method.
            _isAssignToInProgress = true;
            // Stage menu items pass a (header, Stage) tuple as their parameter (see
            // CreateStageMenuItems). Any other non-null parameter is taken as a property value, so
            // the property and stage menus can share one command.
            if (param != null && !(param is ValueTuple<string, Stage>))
            {
                foreach (var row in DataRows)
                    row.PropertyComboData.SelectedData = param;

                // Every row is passed as affected. If the parameter is not a PropertyData, the
                // "as" cast gives null, and rows already in the preview keep their previewed
                // property.
                SyncPreviewAfterBatchAssign(
                    DataRows.Select(r => r.RowIdx),
                    param as PropertyData);
            }
            else if (param is (string col, Stage stage))
            {
                // The header in the tuple picks which combo is set. Rows without stage combos,
                // which are rows from an import that is not multi-stage, are skipped.
                foreach (var row in DataRows)
                {
                    if (col == InstallStageHeader && row.InstallStageComboData != null)
                        row.InstallStageComboData.SelectedData = stage;
                    else if (col == RemovalStageHeader && row.RemovalStageComboData != null)
                        row.RemovalStageComboData.SelectedData = stage;
                }

                // Null means stages only changed. The previewer adds rows that just became valid,
                // removes rows that became invalid, and leaves the properties of existing entries
                // alone.
                SyncPreviewAfterBatchAssign(DataRows.Select(r => r.RowIdx), null);
            }

            // The invalid count is recomputed from all rows, because the per-row handlers were
            // muted during the batch.
            RefreshInvalidCountAndNotify();
            _isAssignToInProgress = false;

        }

        /// <summary>
        /// The method that handles when the user clicks to assign to only highlighting cells in the DataGridControl.
        /// </summary>
        /// <param name="param">Second part of the command, the parameter passed to the command (i.e. what should be assigned on Click).</param>
        private void OnAssignToSelected(object param)
        {
            // An empty or null selection returns before the in-progress flag is set, so the flag
            // never stays on.
            if (_selectedDataGridCells == null || !_selectedDataGridCells.Any())
                return;

            _isAssignToInProgress = true;
            // Holds only the row indices that really changed. Cells from other columns and cells
            // whose item is not a row are left out of the preview sync.
            var affected = new List<int>(_selectedDataGridCells.Count);

            if (param != null && !(param is ValueTuple<string, Stage>))
            {
                foreach (var dgCell in _selectedDataGridCells)
                {
                    // Only cells in the property column count. A mixed selection that also covers
                    // geometry or stage cells changes just its property cells.
                    if (!IsPropertyColumn(dgCell.Column))
                        continue;

                    if (dgCell.Item is LineSegmentRowProp row)
                    {
                        row.PropertyComboData.SelectedData = param;
                        affected.Add(row.RowIdx);
                    }
                }

                SyncPreviewAfterBatchAssign(affected, param as PropertyData);
            }
            else if (param is (string col, Stage stage))
            {
                foreach (var dgCell in _selectedDataGridCells)
                {
                    // The column header text must match the stage header in the tuple. Stage
                    // columns are found by header, not by display index.
                    if (dgCell.Column?.Header?.ToString() != col)
                        continue;

                    if (dgCell.Item is LineSegmentRowProp row)
                    {
                        // A selection can hold both install and removal cells, but only the column
                        // named by the tuple is written.
                        if (col == InstallStageHeader && row.InstallStageComboData != null)
                        {
                            row.InstallStageComboData.SelectedData = stage;
                            affected.Add(row.RowIdx);
                        }
                        else if (col == RemovalStageHeader && row.RemovalStageComboData != null)
                        {
                            row.RemovalStageComboData.SelectedData = stage;
                            affected.Add(row.RowIdx);
                        }

                    }
                }

                SyncPreviewAfterBatchAssign(affected, null);
            }

            RefreshInvalidCountAndNotify();
            _isAssignToInProgress = false;
        }

        /// <summary>
        /// Syncs the preview after batch assignments have happened. 
        /// <para>
        /// <br>For single property assignments, we let a brand-new entry with a Property inherit the property they were batched with.</br>
        /// <br>Otherwise, just add and update all the entries with the batched property.</br>
        /// </para>
        /// </summary>
        /// <param name="affectedRowIndices">The indices of the rows that should have their properties synced.</param>
        /// <param name="singleAssignedProperty">If it's a single Property assignment for affected rows, this is it.</param>
        private void SyncPreviewAfterBatchAssign(
    IEnumerable<int> affectedRowIndices,
    PropertyData singleAssignedProperty)
        {
            // Called during construction before Previewer exists, and before DataRows is built. In
            // both cases there is nothing to sync.
            if (Previewer == null || DataRows == null)
                return;

            // A set is used so that each row is checked with a constant-time lookup. Duplicate
            // indices from several cells in one row collapse into one entry.
            var affected = new HashSet<int>(affectedRowIndices);

            var toAdd = new List<(int rowIdx, PropertyData property)>();
            var toChange = new List<int>();
            var toNullify = new List<int>();

            foreach (var row in DataRows)
            {
                if (!affected.Contains(row.RowIdx))
                    continue;

                // Outcomes for each affected row: valid and not yet previewed is added; valid and
                // previewed is re-propertied only for a single-property batch; invalid and
                // previewed is nullified. An invalid row that is not previewed is left alone.
                if (row.IsRowValid)
                {
                    if (!Previewer.Contains(row.RowIdx))
                    {
                        // For a stage-only batch, a row that just became valid is added with the
                        // property already chosen in its combo. Without a property it stays out of
                        // the preview.
                        var prop = singleAssignedProperty
                            ?? (row.PropertyComboData?.SelectedData as PropertyData);
                        if (prop != null)
                            toAdd.Add((row.RowIdx, prop));
                    }
                    else if (singleAssignedProperty != null)
                    {
                        toChange.Add(row.RowIdx);
                    }
                }
                else
                {
                    if (Previewer.Contains(row.RowIdx))
                        toNullify.Add(row.RowIdx);
                }
            }

            // Adds, changes and nullifications are each sent as one batch call, and only when they
            // are non-empty.
            if (toAdd.Count > 0)
                Previewer.AddNewEntries(toAdd);

            if (toChange.Count > 0 && singleAssignedProperty != null)
                Previewer.ChangePropertyOnEntries(singleAssignedProperty, toChange);

            if (toNullify.Count > 0)
                Previewer.NullifyEntries(toNullify);
        }

        #endregion

        #region Methods that work with the Raw Data from the CSV to create the LineSegmentDataGridControl rows

        /// <summary>
        /// Initializes the dictionary that maps the Specified Data (Geometry) Property Name to its index in the CSVImporter
        /// </summary>
        private void GenerateGeometryDataTypeToIdxDictionary()
        {
            // Maps every imported column except the property and stage columns to its importer
            // index. Only these geometry columns go through the numeric checks below.
            _geometryDataTypeToIdxDictionary = [];

            foreach (var colName in _importerConstructor.dataGridControlVM.ColumnNames)
            {
                bool isCategoricalHeader =
                    colName == _propertyColumnHeader ||
                    colName == InstallStageHeader ||
                    colName == RemovalStageHeader;

                if (isCategoricalHeader)
                    continue;

                // A repeated column name would make Add throw, so column names are expected to be
                // unique.
                _geometryDataTypeToIdxDictionary.Add(colName, _importerConstructor.GetColumnIndex(colName));
            }
        }

        /// <summary>
        /// Takes the Raw Data (strings) and puts it into the DataGrid by generating LineSegmentRowProp rows with the appropriate columns.
        /// </summary>
        private void GenerateDataFromDataGridSource()
        {
            GenerateGeometryDataTypeToIdxDictionary();

            var dataGridSrc = _importerConstructor.dataGridControlVM.DataGridSource;

            // An empty grid throws instead of opening the dialog with no rows.
            if (dataGridSrc == null || !dataGridSrc.Any())
                throw new InvalidOperationException("Cannot generate data from empty grid.");

            DataRows = [];

            // With startRow 0, rowIdx equals the grid index. Error messages add 1, so grid row 0
            // is reported as row 1.
            int startRow = 0;

            switch (GeometryType)
            {
                case LineSegmentGeometryDefinitionType.StartEnd:
                    ValidateAndGenerateStartEnd(dataGridSrc, startRow);
                    break;

                case LineSegmentGeometryDefinitionType.StartTrendPlungeLength:
                    ValidateAndGenerateStartTrendPlungeLength(dataGridSrc, startRow);
                    break;

                case LineSegmentGeometryDefinitionType.StartVectorLength:
                    ValidateAndGenerateStartVectorLength(dataGridSrc, startRow);
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(GeometryType));
            }

            // This is reached only if the generators added nothing. The grid was non-empty, so
            // every grid row normally yields a row.
            if (DataRows == null || !DataRows.Any())
                throw new InvalidOperationException("Cannot create data rows from grid.");


            // Handlers are attached only after all rows exist, so building the rows raises no
            // validity callbacks. Each lambda captures its own row through the foreach variable.
            foreach (var row in DataRows)
            {
                row.PropertyComboData.PropertyChanged += (_, __) => OnRowValidityMaybeChanged(row);
                // The stage combos are wired only when the install combo exists, which follows
                // from IsMultiStage.
                if (row.InstallStageComboData != null)
                {
                    row.InstallStageComboData.PropertyChanged += (_, __) => OnRowValidityMaybeChanged(row);
                    row.RemovalStageComboData.PropertyChanged += (_, __) => OnRowValidityMaybeChanged(row);
                }
            }

            // The count is recomputed from IsRowValid. This replaces the running total the
            // generators kept and raises HasInvalidData once.
            RefreshInvalidCountAndNotify();

            // The previewer is created last, over the complete row set. OnRowValidityMaybeChanged
            // checks it for null, because combo events could fire before this point.
            Previewer = new LineSegmentPropertyAssignmentPreviewer(_proj.GeomGraph.TemporaryGeom);
            Previewer.StartPreview(DataRows, GeometryType, _structuralElementType);
        }

        private void OnRowValidityMaybeChanged(LineSegmentRowProp row)
        {
            // Batch assigns sync the preview themselves. Doing it here as well would send one
            // previewer call per row.
            if (_isAssignToInProgress)
                return;
            if (Previewer != null)
            {
                if (row.IsRowValid)
                {
                    // A row enters the preview only when it is valid and has a PropertyData
                    // chosen. A valid row with no property stays out until one is picked.
                    if (!Previewer.Contains(row.RowIdx))
                    {
                        // Previously invalid row just became valid - need to add it.
                        var prop = row.PropertyComboData?.SelectedData as PropertyData;
                        if (prop != null)
                            Previewer.AddNewEntries(new[] { (row.RowIdx, prop) });
                    }
                    else
                    {
                        // Property may have changed too - sync it.
                        var prop = row.PropertyComboData?.SelectedData as PropertyData;
                        // This also runs on stage-only changes and re-applies the current
                        // property. That is harmless, because the value is the same.
                        if (prop != null)
                            Previewer.ChangePropertyOnEntries(prop, new[] { row.RowIdx });
                    }
                }
                else if (Previewer.Contains(row.RowIdx))
                {
                    Previewer.NullifyEntries(new[] { row.RowIdx });
                }
            }

            RefreshInvalidCountAndNotify();
        }

        private void RefreshInvalidCountAndNotify()
        {
            if (DataRows == null)
                return;
            // The count comes from IsRowValid over all rows, so it stays correct however many
            // times it is called.
            _invalidRows = DataRows.Count(r => !r.IsRowValid);
            NotifyPropertyChanged(nameof(HasInvalidData));
        }

        /// <summary>
        /// Helper method to descriptively get the install and removal stages.
        /// </summary>
        private (Stage Install, Stage Removal) GetStagingSettings(CSVImporterConstructor importer, CSVRow csvRow, int rowIdx)
        {
            // A negative index means the column was not imported. The defaults below then apply.
            int installCol = importer.GetColumnIndex(InstallStageHeader);
            int removalCol = importer.GetColumnIndex(RemovalStageHeader);
            // The install stage defaults to the first project stage, or null if the project has
            // none. The removal stage defaults to AFTER_LAST.
            Stage install = _stages.FirstOrDefault();
            Stage removal = Stage.AFTER_LAST;

            // The removal column is read only for multi-stage imports. The callers already call
            // this only when IsMultiStage is set.
            if (IsMultiStage && removalCol >= 0)
            removal = GetImportedStageData(removalCol, csvRow, Stage.AFTER_LAST, rowIdx, RemovalStageHeader);

            if (installCol >= 0)
                install = GetImportedStageData(installCol, csvRow, install, rowIdx, InstallStageHeader);

            return (install, removal);
        }

        /// <summary>
        /// Given the importer, row, and property, gets the property from the row.
        /// </summary>
        /// <param name="importer">The importer that contains the properties in the row.</param>
        /// <param name="csvRow">The CSVRow to get the property from.</param>
        private PropertyData GetPropertyFromRow(CSVImporterConstructor importer, CSVRow csvRow)
        {
            // If there is no property column, every row gets the first library entry, or null if
            // the library is empty.
            int propertyColumnIdx = importer.GetColumnIndex(_propertyColumnHeader);
            if (propertyColumnIdx < 0)
                return PropertiesLibraryList.FirstOrDefault();

            string propertyTitle = csvRow.row_data[propertyColumnIdx];
            // A blank cell gives null instead of a default, so the row's property combo starts
            // with no selection.
            if (string.IsNullOrWhiteSpace(propertyTitle))
                return null;

            foreach (var p in PropertiesLibraryList)
            {
                // Names are matched exactly and are case-sensitive. The first match in library
                // order wins when names repeat.
                if (p.Name == propertyTitle)
                    return p;
            }

            // An unmatched name goes to the resolver, which may create a property. Without a
            // resolver the result is null.
            return _propertyFromRowResolver?.GetOrCreateProperty(propertyTitle);
        }

        /// <summary>
        /// Handles Stage Data getting when it must be acquired related to its type.
        /// </summary>
        /// <param name="colIdx">The column index of the stage data.</param>
        /// <param name="csvRow">The Csv row for extracting the specific stage data.</param>
        /// <param name="defaultStage">The default stage (used if length 0).</param>
        /// <param name="rowIdx">The row index.</param>
        /// <param name="columnHeader">The header of the column.</param>
        /// <returns>A stage.</returns>
        private Stage GetImportedStageData(int colIdx, CSVRow csvRow, Stage defaultStage, int rowIdx, string columnHeader)
        {
            string cell = csvRow.row_data[colIdx];
            // An empty cell keeps the default stage. A whitespace-only cell is not treated as
            // empty here and is looked up by name.
            if (string.IsNullOrEmpty(cell)) 
                return defaultStage;
            // The literal text "Never" means the support is never removed. AFTER_LAST stands for
            // that.
            if (cell == "Never")
                return Stage.AFTER_LAST;


            // Stage names are matched exactly against the project stages. AFTER_LAST can be
            // reached only through "Never".
            var s = _stages.FirstOrDefault(x => x.Name == cell);

            if (s == null)
            {
                // An unknown stage name gives null. The row's stage combo then starts with no
                // selection instead of a guessed stage.
                return null;
            }

            return s;
        }

        /// <summary>
        /// Checks that a string value (likely from the raw data) can be converted to a double
        /// </summary>
        /// <param name="columnName">The name of the column the string is from.</param>
        /// <param name="s">The string value.</param>
        /// <param name="rowIdx">The row to check.</param>
        /// <param name="val">The double that is filled in order to validate the data.</param>
        /// <returns>A boolean representing whether the data could be converted.</returns>
        private bool CheckNumeric(string columnName, string s, int rowIdx, out double val)
        {
            val = 0;
            // double.TryParse without arguments uses the current culture, so the decimal separator
            // depends on the machine. On failure val is 0 and one error message is logged.
            if (!string.IsNullOrWhiteSpace(s) && double.TryParse(s, out val))
            {
                return true;
            }
            else
            {
                WriteToErrorMsgList(columnName, rowIdx, NumericValueInvalidMsg);
                return false;
            }
        }

        /// <summary>
        /// Takes raw string data from the Importer to generate initial Start-End geometry. Checks that all of the items are numeric.
        /// </summary>
        /// <param name="dataGridSrc">The raw data grid.</param>
        /// <param name="startRow">The start row of the raw data grid.</param>
        private void ValidateAndGenerateStartEnd(IReadOnlyList<CSVRow> dataGridSrc, int startRow)
        {
            // One dictionary is reused across rows. Each row stores new cell objects, so rows
            // already built keep their own cells.
            var propertyChecks = new Dictionary<string, GeometryDataCellProp>();

            for (int i = startRow; i < dataGridSrc.Count; i++)
            {
                var csvRow = dataGridSrc[i];
                int rowIdx = i - startRow;
                var property = GetPropertyFromRow(_importerConstructor, csvRow);

                Stage installStage = null;
                Stage removalStage = null;

                if (IsMultiStage)
                    (installStage, removalStage) = GetStagingSettings(_importerConstructor, csvRow, rowIdx);


                propertyChecks.Clear();
                bool validRow = true;

                foreach (var kvp in _geometryDataTypeToIdxDictionary)
                {
                    string cell = csvRow.row_data[kvp.Value];
                    // The parsed value is discarded here and parsed again below. A non-numeric
                    // cell is stored with a value of 0 and marked invalid.
                    bool cellOk = CheckNumeric(kvp.Key, cell, rowIdx, out _);
                    validRow &= cellOk;
                    propertyChecks[kvp.Key] = new GeometryDataCellProp(kvp.Key, cell, numericValue: double.TryParse(cell, out var d) ? d : 0d, cellOk);
                }

                // Rows with any non-numeric cell skip the geometric check and are added invalid.
                // Every header index below must be present in the geometry columns, or the lookup
                // throws.
                if (!validRow)
                {
                    DataRows.Add(new LineSegmentStartEndRowProp(rowIdx, false,
                        propertyChecks[StartXHeader], propertyChecks[StartYHeader], propertyChecks[StartZHeader],
                        propertyChecks[EndXHeader], propertyChecks[EndYHeader], propertyChecks[EndZHeader],
                        property, installStage, removalStage, _propertyLibrary, _stages));
                    _invalidRows++;
                    continue;
                }

                // Geometric validation
                double x1 = propertyChecks[StartXHeader].NumericValue, y1 = propertyChecks[StartYHeader].NumericValue, z1 = propertyChecks[StartZHeader].NumericValue;
                double x2 = propertyChecks[EndXHeader].NumericValue, y2 = propertyChecks[EndYHeader].NumericValue, z2 = propertyChecks[EndZHeader].NumericValue;

                if (!LineSegmentGeometryDataValidator.ValidateStartEnd(x1, y1, z1, x2, y2, z2, out string geomReason))
                {
                    // Start-end validity depends on all six values together, so every geometry
                    // cell is flagged. The reason is logged once, under Start X.
                    foreach (var v in propertyChecks.Values)
                        v.IsValid = false;
                    WriteToErrorMsgList(StartXHeader, rowIdx, geomReason);
                    // The row is still added so that it shows in the grid, marked invalid.
                    validRow = false;
                }

                var row = new LineSegmentStartEndRowProp(rowIdx, validRow,
                    propertyChecks[StartXHeader], propertyChecks[StartYHeader], propertyChecks[StartZHeader],
                    propertyChecks[EndXHeader], propertyChecks[EndYHeader], propertyChecks[EndZHeader],
                    property, installStage, removalStage, _propertyLibrary, _stages);
                DataRows.Add(row);
                if (!row.IsRowValid) _invalidRows++;
            }
        }

        /// <summary>
        /// Takes raw string from the Importer and generates Start-Trend-Plunge-Length geometry. Checks that all of the items are numeric.
        /// </summary>
        /// <param name="dataGridSrc">The raw data grid.</param>
        /// <param name="startRow">The start row of the raw data grid.</param>
        private void ValidateAndGenerateStartTrendPlungeLength(IReadOnlyList<CSVRow> dataGridSrc, int startRow)
        {
            var propertyChecks = new Dictionary<string, GeometryDataCellProp>();

            for (int i = startRow; i < dataGridSrc.Count; i++)
            {
                var csvRow = dataGridSrc[i];
                int rowIdx = i - startRow;
                var property = GetPropertyFromRow(_importerConstructor, csvRow);

                Stage installStage = null;
                Stage removalStage = null;
                if (IsMultiStage)
                    (installStage, removalStage) = GetStagingSettings(_importerConstructor, csvRow, rowIdx);

                propertyChecks.Clear();
                bool validRow = true;

                foreach (var kvp in _geometryDataTypeToIdxDictionary)
                {
                    string cell = csvRow.row_data[kvp.Value];

                    // A non-numeric cell is stored invalid with value 0. Range checks are skipped
                    // for it, but the remaining columns are still checked, so one row can log
                    // several errors.
                    if (!CheckNumeric(kvp.Key, cell, rowIdx, out double val))
                    {
                        propertyChecks[kvp.Key] = new GeometryDataCellProp(kvp.Key, cell, numericValue: val, false);
                        validRow = false;
                        continue;
                    }

                    bool geomOk = true;
                    string roleError = null;
                    // Only trend, plunge and length have range checks. The start coordinates just
                    // need to be numeric.
                    if (kvp.Key == TrendHeader)
                        geomOk = LineSegmentGeometryDataValidator.ValidateTrend(val, out roleError);
                    else if (kvp.Key == PlungeHeader)
                        geomOk = LineSegmentGeometryDataValidator.ValidatePlunge(val, out roleError);
                    else if (kvp.Key == LengthHeader)
                        geomOk = LineSegmentGeometryDataValidator.ValidateLength(val, out roleError);

                    if (!geomOk)
                    {
                        // The fallback text covers a validator that reports failure without a
                        // reason.
                        WriteToErrorMsgList(kvp.Key, rowIdx, roleError ?? "Out of range.");
                        validRow = false;
                    }

                    propertyChecks[kvp.Key] = new GeometryDataCellProp(kvp.Key, cell, val, geomOk);
                }

                var row = new LineSegmentStartTrendPlungeLengthRowProp(rowIdx, validRow,
                    propertyChecks[StartXHeader], propertyChecks[StartYHeader], propertyChecks[StartZHeader],
                    propertyChecks[TrendHeader], propertyChecks[PlungeHeader], propertyChecks[LengthHeader],
                    property, installStage, removalStage, _propertyLibrary, _stages);
                DataRows.Add(row);
                if (!row.IsRowValid) _invalidRows++;
            }
        }

        /// <summary>
        /// Helper method that takes raw string from the Importer to generate Start-Vector-Length geometry. Checks that all of the items are numeric.
        /// </summary>
        /// <param name="dataGridSrc">The raw data grid.</param>
        /// <param name="startRow">The start row of the raw data grid.</param>
        private void ValidateAndGenerateStartVectorLength(IReadOnlyList<CSVRow> dataGridSrc, int startRow)
        {
            var propertyChecks = new Dictionary<string, GeometryDataCellProp>();

            for (int i = startRow; i < dataGridSrc.Count; i++)
            {
                var csvRow = dataGridSrc[i];
                int rowIdx = i - startRow;
                var property = GetPropertyFromRow(_importerConstructor, csvRow);

                Stage installStage = null;
                Stage removalStage = null;
                if (IsMultiStage)
                    (installStage, removalStage) = GetStagingSettings(_importerConstructor, csvRow, rowIdx);

                propertyChecks.Clear();
                bool validRow = true;

                // The direction parts are kept across loop passes because the direction is checked
                // as a whole only when Direction Z is reached.
                double dirX = 0, dirY = 0, dirZ = 0;

                foreach (var kvp in _geometryDataTypeToIdxDictionary)
                {
                    string cell = csvRow.row_data[kvp.Value];

                    bool numericOk = CheckNumeric(kvp.Key, cell, rowIdx, out double val);
                    bool geomOk = true;

                    if (!numericOk)
                    {
                        propertyChecks[kvp.Key] = new GeometryDataCellProp(kvp.Key, cell, val, false);
                        validRow = false;
                        continue;
                    }

                    // The direction check needs Direction X and Y to have been visited before
                    // Direction Z in the column order. If they were not, or if they were
                    // non-numeric, they are still 0 when checked.
                    if (kvp.Key == DirXHeader) { dirX = val; }
                    else if (kvp.Key == DirYHeader) { dirY = val; }
                    else if (kvp.Key == DirZHeader)
                    {
                        dirZ = val;
                        geomOk = LineSegmentGeometryDataValidator.ValidateDirection(dirX, dirY, dirZ, out string dirReason);
                        if (!geomOk)
                        {
                            validRow = false;
                            // A direction error is logged once, under Direction X, even though it
                            // concerns all three parts.
                            WriteToErrorMsgList(DirXHeader, rowIdx, dirReason);
                            // The X and Y cells are already stored, so they are flagged here. The
                            // Z cell is flagged when it is stored below, with geomOk false.
                            if (propertyChecks.ContainsKey(DirXHeader)) propertyChecks[DirXHeader].IsValid = false;
                            if (propertyChecks.ContainsKey(DirYHeader)) propertyChecks[DirYHeader].IsValid = false;
                        }
                    }
                    else if (kvp.Key == LengthHeader)
                    {
                        geomOk = LineSegmentGeometryDataValidator.ValidateLength(val, out string lenReason);
                        if (!geomOk)
                        {
                            validRow = false;
                            WriteToErrorMsgList(LengthHeader, rowIdx, lenReason);
                        }
                    }

                    propertyChecks[kvp.Key] = new GeometryDataCellProp(kvp.Key, cell, val, geomOk);
                }

                // Every start, direction and length header must be among the imported geometry
                // columns, or the lookup throws.
                var row = new LineSegmentStartVectorLengthRowProp(rowIdx, validRow,
                    propertyChecks[StartXHeader], propertyChecks[StartYHeader], propertyChecks[StartZHeader],
                    propertyChecks[DirXHeader], propertyChecks[DirYHeader], propertyChecks[DirZHeader], propertyChecks[LengthHeader],
                    property, installStage, removalStage, _propertyLibrary, _stages);
                DataRows.Add(row);
                if (!row.IsRowValid) _invalidRows++;
            }
        }

        /// <summary>
        /// Helper method to write to the error message list that occurs if the data is invalid.
        /// </summary>
        /// <param name="columnName">Data/Geometry Column Name.</param>
        /// <param name="rowIdx">Offset row.</param>
        /// <param name="reason">The reason why the row is invalid.</param>
        private void WriteToErrorMsgList(string columnName, int rowIdx, string reason)
            => ErrorMsgList.Add(
                $"Invalid data in column {columnName} and row {rowIdx + 1}: {reason}");

        #endregion
    }
}
