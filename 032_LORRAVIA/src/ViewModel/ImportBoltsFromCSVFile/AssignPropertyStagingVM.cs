/*
 * Builds the staging step of a CSV bolt import: each grid row becomes a typed row object with
 * geometry cells, a bolt property and install/removal stages, and each row and cell carries its
 * own validity and error messages. The constructor parses the grid once, using the chosen geometry
 * layout. It then starts a live preview through the nested previewer, which draws the rows that
 * are valid at load. Later edits come either from per-row PropertyChanged handlers or from the
 * bulk "assign to all/selected" menu commands. Both paths keep the preview and the invalid-row
 * count in step, and the bulk path raises a flag that silences the per-row handlers while it
 * batches its own updates.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using LORRAVIA.Bolts;
using LORRAVIA.CSVControls;
using LORRAVIA.GenericViewModel;
using LORRAVIA.ViewModel.BoltUtilities;
using LORRAVIA.UserInterface;


namespace LORRAVIA.ViewModel.ImportBoltsFromCSVFile
{
	/// <summary>
	/// Dialog view model for the property-assignment page. DataRows is the row list the grid shows,
	/// and _invalidRows counts rows that are not valid; HasInvalidData is announced only when that
	/// count crosses zero.
	/// </summary>
	public class AssignPropertyStagingVM : DialogViewModelBase
	{
		/// <summary>
		/// Lets the view model address preview bolts by 0-based row index. StartPreview must run
		/// first, because every other member reads _previewNode or _previewGeometryDataList and
		/// only StartPreview sets them.
		/// </summary>
		public class PropertyAssignmentPreviewer
		{
			private readonly TemporaryGeometry _tempGeom;

			/// <summary>
			/// Parsed geometry for every row, valid or not, in row order, so index i here is row i.
			/// AddNewBoltEntries relies on this to rebuild an entry for a row that becomes valid
			/// later.
			/// </summary>
			private List<ImportedBoltGeometryData> _previewGeometryDataList;
			/// <summary>
			/// Node that SetPreview creates. The keys of its BoltEntries are the row indices that
			/// are currently drawn.
			/// </summary>
			private PreviewImportedBoltsGeometryNode _previewNode;

			public PropertyAssignmentPreviewer(TemporaryGeometry tempGeom)
			{
				_tempGeom = tempGeom;
			}

			// 0-based index
			public bool Contains(int idx)
			{
				// Throws NullReferenceException if it is called before StartPreview has assigned
				// the node.
				return _previewNode.BoltEntries.ContainsKey(idx);
			}

			/// <returns>Whether preview was successfully started or not.</returns>
			public bool StartPreview(ObservableCollection<RowProp> dataRows, ImportBoltsFromCSVWizardVM.CSVImportOptionType geomDefinition)
			{
				// The parser matches the geometry layout, so the same RowProp columns are read as
				// start/end points, trend/plunge/length or vector/length.
				IBoltGeometryDataParsable parser = ImportedBoltGeometryDataParserSelector.GetBoltGeometryDataParserByGeometryDefinition(geomDefinition);

				// The array has one slot per row. Rows that aren't valid keep a null slot, so each
				// position still equals its row index.
				var previewBoltEntries = new PreviewImportedBoltEntry[dataRows.Count];

				_previewGeometryDataList = new List<ImportedBoltGeometryData>();
				
				for (int i = 0; i < dataRows.Count; i++)
				{
					RowProp rowProp = dataRows[i];
					ImportedBoltGeometryData geometryData = parser.ParseFromDataRow(rowProp);
					_previewGeometryDataList.Add(geometryData);
					// Only rows whose IsRowValid is true get a drawn entry, and they use whatever
					// bolt their combo holds at this moment.
					PreviewImportedBoltEntry previewBoltEntry = rowProp.IsRowValid ?
						new PreviewImportedBoltEntry(geometryData, rowProp.BoltDataComboData.SelectedData)
						: null;
					previewBoltEntries[i] = previewBoltEntry;
				}

				var previewAction = new PreviewImportedBoltsAction(_tempGeom, previewBoltEntries, false);
				_tempGeom.SetPreview(previewAction, clear_stack: false, update_stack: false,
					out List<PrimitiveGeomNode> previewNodes);
				// Picks the preview node of this type out of the nodes that SetPreview reported.
				_previewNode = previewNodes.OfType<PreviewImportedBoltsGeometryNode>().First();

				return _previewNode != null;
			}

			// index in the indexBoltList assigned as 'itemX' is definitely valid and will not cause exceptions.
			public void AddNewBoltEntries(IReadOnlyList<(int itemX, BoltData boltData)> indexBoltList)
			{
				// An empty batch returns before touching the node. This lets the bulk commands
				// pass their lists without checking them first.
				if (!indexBoltList.Any())
				{
					return;
				}

				var newBoltEntries = new List<(int itemX, PreviewImportedBoltEntry bolt)>();

				foreach ((int rowIdx, BoltData assignedBoltData) in indexBoltList)
				{
					// rowIdx indexes _previewGeometryDataList, which holds every row from
					// StartPreview's collection, so any row index from that collection is in
					// range.
					var newEntry = new PreviewImportedBoltEntry(_previewGeometryDataList[rowIdx], assignedBoltData);
					newBoltEntries.Add((rowIdx, newEntry));
				}

				_previewNode.OnSetValidateBoltEntries(newBoltEntries);
			}

			public void NullifyExistingBoltEntries(IReadOnlyList<int> indices)
			{
				// Removes the given rows from the drawing only. _previewGeometryDataList isn't
				// changed, so AddNewBoltEntries can draw these rows again later.
				if (!indices.Any())
				{
					return;
				}

				_previewNode.OnInvalidateBoltEntries(indices);
			}

			public void ChangeExistingBoltEntries(BoltData boltProperty, IReadOnlyList<int> indices)
			{
				// Meant for rows that are already drawn: only their bolt property changes, and
				// their geometry stays as it is.
				if (!indices.Any())
				{
					return;
				}

				_previewNode.OnChangeBoltPropertyOnEntries(boltProperty, indices);
			}

			public void EndPreview()
			{
				_tempGeom.EndPreview();
			}
		}

	#region Static constants
		/// <summary>
		/// These messages go into ErrorMsgList through WriteToErrorMsgList. DefaultPropertyName is
		/// the starting value of PropertyName.
		/// </summary>
		public static string NumericValueInvalidMsg { get => "Entry is not a numeric value"; }
		public static string DirectionInvalidMsg { get => "Direction X, Direction Y, Direction Z vector length is equal to 0"; }
		public static string DefaultPropertyName { get => "Imported bolts"; }
		public override string DefaultTitle => "Import Bolts From CSV";
	#endregion

		private string _propertyName;
		private readonly CAD3DProject _proj;
		/// <summary>
		/// The project's stage collection. It is used to resolve stage names from CSV cells, to
		/// supply the default install stage, and it is passed to every row.
		/// </summary>
		private readonly IReadOnlyObservableCollection<Stage> _stages;
		/// <summary>
		/// Passed to every row for its bolt combo. Its source collection also fills
		/// BoltPropertiesLibrary.
		/// </summary>
		private readonly System.ComponentModel.ICollectionView _boltCollectionView;

		/// <summary>
		/// Each command is shared by every menu item of its kind. The item's CommandParameter tells
		/// the handler whether a bolt or a stage is being assigned.
		/// </summary>
		private readonly RelayCommand _assignToAllCommand;
		private readonly RelayCommand _assignToSelectedCommand;


		private IList<DataGridCellInfo> _selectedDataGridCells;
		private bool _showAssignBoltToSelectedMenu;
		private bool _showAssignInstallStageToSelectedMenu;
		private bool _showAssignRemovalStageToSelectedMenu;
		/// <summary>
		/// True while a bulk assignment runs. The per-row PropertyChanged handlers return early
		/// while it is set, so the batched preview update from the bulk code is the only one.
		/// </summary>
		private bool _isAssignToInProgress;
		private readonly CSVImporterConstructor _importerConstructor;

		/// <summary>
		/// Maps each geometry column header (for example "Start X") to its CSV column index. The
		/// three property columns are left out.
		/// </summary>
		private Dictionary<string, int> _geometryDataTypeToIdxDictionary;
		/// <summary>
		/// After construction, this count changes only through the Increment/Decrement helpers, so
		/// the HasInvalidData notification fires when it crosses zero.
		/// </summary>
		private int _invalidRows;

		public AssignPropertyStagingVM(CAD3DProject project,
									   ICollectionView boltCollectionView,
									   CSVImporterConstructor importerConstructor,
									   bool isMultiStage,
									   ImportBoltsFromCSVWizardVM.CSVImportOptionType csvImportOptionType)
		{
			_propertyName = DefaultPropertyName;
			_proj = project;
			_stages = project.Stages;
			_boltCollectionView = boltCollectionView;
			_selectedDataGridCells = new List<DataGridCellInfo>();
			_showAssignBoltToSelectedMenu = false;
			_showAssignInstallStageToSelectedMenu = false;
			_showAssignRemovalStageToSelectedMenu = false;
			_importerConstructor = importerConstructor;
			_isAssignToInProgress = false;
			_invalidRows = 0;

			// Order matters here. The stage lists and BoltPropertiesLibrary must exist before
			// InitializeMenuItemsProperty builds menus from them, and IsMultiStage and
			// ImportOptionType must be set before GenerateDataFromDataGridSource, which reads
			// both.
			InstallStageList = new ObservableCollection<Stage>(project.Stages);
			// Removal choices are the project stages with Stage.AFTER_LAST added at the end;
			// install choices don't include it.
			RemovalStageList = new ObservableCollection<Stage>(project.Stages) { Stage.AFTER_LAST };
			// Only the BoltData items of the view's source collection are kept. This list backs
			// the bolt menus and the name lookups for CSV cells.
			BoltPropertiesLibrary = boltCollectionView.SourceCollection.OfType<BoltData>().ToList();

			// CanExecute always returns true. An empty selection is handled inside
			// OnAssignToSelected.
			_assignToAllCommand = new RelayCommand(OnAssignToAll, _ => true);
			_assignToSelectedCommand = new RelayCommand(OnAssignToSelected, _ => true);
			InitializeMenuItemsProperty();

			IsMultiStage = isMultiStage;
			ImportOptionType = csvImportOptionType;

			ErrorMsgList = new List<string>();

			// Throws if the grid has no rows or produces no data rows, so a constructed instance
			// always has a non-empty DataRows.
			GenerateDataFromDataGridSource();

			// The previewer is created after the rows are built. The row handlers wired in
			// GenerateDataFromDataGridSource read Previewer when they fire.
			Previewer = new PropertyAssignmentPreviewer(_proj.GeomGraph.TemporaryGeom);
			if (DataRows != null)
			{
				// Draws the rows that are valid at load. Later changes patch this preview rather
				// than restarting it.
				Previewer.StartPreview(DataRows, ImportOptionType);
			}
	
		}
		public ImportBoltsFromCSVWizardVM.CSVImportOptionType ImportOptionType { get; }
		public bool IsMultiStage { get; }
		public List<BoltData> BoltPropertiesLibrary { get; }
		public ObservableCollection<Stage> InstallStageList { get; }
		public ObservableCollection<Stage> RemovalStageList { get; }

		public string PropertyName
		{
			get => _propertyName;
			set
			{
				if (_propertyName != value)
				{
					_propertyName = value;
					NotifyPropertyChanged(nameof(PropertyName));
				}
			}
		}
		public RowPropCollection DataRows { get; private set; }
		public List<string> ErrorMsgList { get; }

		/// <summary>
		/// Example: with two invalid rows this is true. Once both rows are fixed through the
		/// decrement helper, the count reaches 0 and the change is announced.
		/// </summary>
		public bool HasInvalidData => _invalidRows > 0;
		/// <summary>
		/// The setter has no equality check, so every assignment sends a notification and
		/// recomputes which "to selected" menus are shown.
		/// </summary>
		public IList<DataGridCellInfo> SelectedDataGridCells {
			get => _selectedDataGridCells;
			set
			{
				_selectedDataGridCells = value;
				NotifyPropertyChanged(nameof(SelectedDataGridCells));
				SetSelectedMenus();
			}
		}
		public bool ShowAssignBoltToSelectedMenu
		{
			get => _showAssignBoltToSelectedMenu;
			set
			{
				if (_showAssignBoltToSelectedMenu != value)
				{
					_showAssignBoltToSelectedMenu = value;
					NotifyPropertyChanged(nameof(ShowAssignBoltToSelectedMenu));
				}
			}
		}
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
		/// Each list is built once in InitializeMenuItemsProperty, from the bolt library or the
		/// stage lists as they were at construction.
		/// </summary>
		public IList<MenuItem> AssignBoltToAllMenuItems { get; private set; }
		public IList<MenuItem> AssignBoltToSelectedMenuItems { get; private set; }
		public IList<MenuItem> AssignInstallStageToAllMenuItems { get; private set; }
		public IList<MenuItem> AssignInstallStageToSelectedMenuItems { get; private set; }
		public IList<MenuItem> AssignRemovalStageToAllMenuItems { get; private set; }
		public IList<MenuItem> AssignRemovalStageToSelectedMenuItems { get; private set; }

		public PropertyAssignmentPreviewer Previewer { get; }
			
		/// <summary>
		/// Re-checks the validity of the combo data in the DataRows and records error messages for invalid entries.
		/// </summary>
		public void Import()
		{
			// Assignment of bolt data is done upon contents change of the data grid cell. 
			// Therefore, there is no need to do here. For now, we will be only validating the data by re-checking the validity of the data.
			for (int i = 0 ; i < DataRows.Count; i++)
			{
				RowProp row = DataRows[i];
				// The loop index i is used as the row index, so the messages show row i + 1.
				// Messages are added to ErrorMsgList, which already holds the ones from loading
				// and isn't cleared here.
				ValidateDataGridComboData(row.BoltDataComboData, "Bolt Property", i);
				// In single-stage mode the stage combos aren't checked; a null combo would be
				// skipped by ValidateDataGridComboData anyway.
				if (IsMultiStage)
				{
					ValidateDataGridComboData(row.InstallStageComboData, "Installation Stage", i);
					ValidateDataGridComboData(row.RemovalStageComboData, "Removal Stage", i);
				}
			}
		}

		private void SetSelectedMenus()
		{
			// Each flag is true when at least one selected cell is in that column, matched by
			// header text. These strings must equal the grid's column headers.
			ShowAssignBoltToSelectedMenu =
				_selectedDataGridCells.Any(c => c.Column.Header as string == "Bolt Property");

			// In single-stage mode the stage flags are never set here, so they keep their initial
			// false.
			if (IsMultiStage)
			{
				ShowAssignInstallStageToSelectedMenu = _selectedDataGridCells.Any(c => c.Column.Header as string == "Installation Stage");
				ShowAssignRemovalStageToSelectedMenu = _selectedDataGridCells.Any(c => c.Column.Header as string == "Removal Stage");
			}
		}

		private void GenerateGeometryDataTypeToIdxDictionary()
		{
			// Rebuilt from scratch on each call. Dictionary.Add throws ArgumentException if the
			// grid lists the same geometry column twice.
			_geometryDataTypeToIdxDictionary = new Dictionary<string, int>();
			foreach (string columnName in _importerConstructor.dataGridControlVM.ColumnNames)
			{
				if (columnName is "Bolt Property" or "Installation Stage" or "Removal Stage")
				{
					continue;
				}

				// The index is stored as returned, and the generation methods use it to index
				// row_data directly.
				_geometryDataTypeToIdxDictionary.Add(columnName, _importerConstructor.GetColumnIndex(columnName));
			}
		}

		private void ValidateDataGridComboData<T>(DataGridComboData<T> data, string columnHeader, int rowIdx)
		{
			// A null combo and a valid combo both produce no message.
			if (data == null || data.IsValid)
			{
				return;
			}
			WriteToErrorMsgList(columnHeader, rowIdx, data.InvalidReason);
		}

		private void InitializeMenuItemsProperty()
		{
			AssignBoltToAllMenuItems = new List<MenuItem>();
			AssignBoltToAllMenuItems = CreateBoltDataMenuItems(_assignToAllCommand);
			AssignBoltToSelectedMenuItems = CreateBoltDataMenuItems(_assignToSelectedCommand);

			// Install and removal menus share the same commands. The header string inside each
			// item's parameter tells OnAssignToAll and OnAssignToSelected which combo to set.
			AssignInstallStageToAllMenuItems = CreateStageMenuItems(_assignToAllCommand, InstallStageList, "Installation Stage");
			AssignInstallStageToSelectedMenuItems = CreateStageMenuItems(_assignToSelectedCommand, InstallStageList, "Installation Stage");

			AssignRemovalStageToAllMenuItems = CreateStageMenuItems(_assignToAllCommand, RemovalStageList, "Removal Stage");
			AssignRemovalStageToSelectedMenuItems = CreateStageMenuItems(_assignToSelectedCommand, RemovalStageList, "Removal Stage");
		}

		private static IList<MenuItem> CreateStageMenuItems(ICommand command, IEnumerable<Stage> stageList, string stageHeader)
		{
			// The parameter is a (header, stage) tuple, which the assign handlers match with their
			// ValueTuple<string, Stage> pattern.
			return stageList.Select(stage => new MenuItem
			{
				Header = stage.Name,
				Command = command,
				CommandParameter = (stageHeader, stage)
			}).ToList();
		}

		private IList<MenuItem> CreateBoltDataMenuItems(ICommand command)
		{
			// The parameter is the BoltData itself, which the assign handlers match with their
			// BoltData pattern.
			return BoltPropertiesLibrary.Select(boltData => new MenuItem
			{
				Header = boltData.Name,
				Command = command,
				CommandParameter = boltData
			}).ToList();
		}

		private void OnAssignToAll(object param)
		{
			// Set first so the SelectedData changes below don't run the per-row handlers. Without
			// it, each row's handler would also update the preview and the invalid count, and the
			// same row would be handled twice.
			_isAssignToInProgress = true;

			// Assigning to all bolt properties
			if (param is BoltData boltData)
			{
				// Rows that are already drawn go to the change list, and rows that become drawable
				// go to the add list. Both lists are applied after the loop in two batched calls.
				var validModifyIndicesForInvalidNoStage = new List<int>();
				var validModifyIndicesForNewParse = new List<(int rowIdx, BoltData boltProp)>();

				foreach (RowProp rowProp in DataRows)
				{
					// Every row gets the bolt, including rows with invalid geometry; the helper
					// decides which rows affect the preview.
					rowProp.BoltDataComboData.SelectedData = boltData;

					HandlePreviewUpdateByBoltPropertyCollectively(
						rowProp,
						in validModifyIndicesForNewParse,
						boltData,
						in validModifyIndicesForInvalidNoStage);
				}

				Previewer.AddNewBoltEntries(validModifyIndicesForNewParse);
				Previewer.ChangeExistingBoltEntries(boltData, validModifyIndicesForInvalidNoStage);
			}
			// Assigning to all install and removal stage
			else if (param is ValueTuple<string, Stage> (var stageHeader, var stage))
			{
				// A header other than the two stage names leaves every row untouched, and both
				// batch calls then return early on their empty lists.
				var validModifyIndicesForInvalidNoBolt = new List<(int rowIdx, BoltData boltProp)>();
				var validModifyIndicesForStageChanged = new List<int>();


				foreach (RowProp rowProp in DataRows)
				{
					if (stageHeader == "Installation Stage")
					{
						rowProp.InstallStageComboData.SelectedData = stage;
						HandlePreviewUpdateByStageAssignmentCollectively(
							rowProp,
							validModifyIndicesForInvalidNoBolt,
							validModifyIndicesForStageChanged);
					}
					else if (stageHeader == "Removal Stage")
					{
						rowProp.RemovalStageComboData.SelectedData = stage;

						HandlePreviewUpdateByStageAssignmentCollectively(
							rowProp,
							validModifyIndicesForInvalidNoBolt,
							validModifyIndicesForStageChanged);
					}
				}

				// Rows made valid by the new stage are drawn with their current bolt, and rows
				// made invalid by it are removed.
				Previewer.AddNewBoltEntries(validModifyIndicesForInvalidNoBolt);
				Previewer.NullifyExistingBoltEntries(validModifyIndicesForStageChanged);
			}
			_isAssignToInProgress = false;
		}

		private void OnAssignToSelected(object param)
		{
			// An empty selection returns before the flag is set, so nothing needs to be reset.
			if (!SelectedDataGridCells.Any())
			{
				return;
			}

			_isAssignToInProgress = true;

			if (param is BoltData boltData)
			{
				var validModifyIndicesForInvalidNoStage = new List<int>();
				var validModifyIndicesForNewParse = new List<(int rowIdx, BoltData boltProp)>();

				// Only cells in the "Bolt Property" column count, so a row is assigned once for
				// each matching selected cell.
				foreach (DataGridCellInfo cell in SelectedDataGridCells)
				{
					if (cell.Column.Header as string != "Bolt Property")
					{
						continue;
					}

					// Cells whose item isn't a RowProp are skipped.
					if (cell.Item is not RowProp rowProp)
					{
						continue;
					}

					rowProp.BoltDataComboData.SelectedData = boltData;

					HandlePreviewUpdateByBoltPropertyCollectively(
						rowProp,
						in validModifyIndicesForNewParse,
						boltData,
						in validModifyIndicesForInvalidNoStage);
				}

				Previewer.AddNewBoltEntries(validModifyIndicesForNewParse);
				Previewer.ChangeExistingBoltEntries(boltData, validModifyIndicesForInvalidNoStage);
			}
			else if (param is ValueTuple<string, Stage> (var stageHeader, var stage))
			{
				var validModifyIndicesForInvalidNoBolt = new List<(int rowIdx, BoltData boltProp)>();
				var validModifyIndicesForStageChanged = new List<int>();

				foreach (DataGridCellInfo cell in SelectedDataGridCells)
				{
					// A stage assignment applies only to cells in the column named by the menu's
					// header. Cells from other columns in the selection are ignored.
					if (stageHeader == "Installation Stage")
					{
						if (cell.Column.Header as string != "Installation Stage")
						{
							continue;
						}

						if (cell.Item is not RowProp rowProp)
						{
							continue;
						}
						rowProp.InstallStageComboData.SelectedData = stage;
						HandlePreviewUpdateByStageAssignmentCollectively(
							rowProp,
							validModifyIndicesForInvalidNoBolt,
							validModifyIndicesForStageChanged);
					}
					else if (stageHeader == "Removal Stage")
					{
						if (cell.Column.Header as string != "Removal Stage")
						{
							continue;
						}

						if (cell.Item is not RowProp rowProp)
						{
							continue;
						}
						rowProp.RemovalStageComboData.SelectedData = stage;
						HandlePreviewUpdateByStageAssignmentCollectively(
							rowProp,
							validModifyIndicesForInvalidNoBolt,
							validModifyIndicesForStageChanged);
					}
				}

				Previewer.AddNewBoltEntries(validModifyIndicesForInvalidNoBolt);
				Previewer.NullifyExistingBoltEntries(validModifyIndicesForStageChanged);
			}
			_isAssignToInProgress = false;
		}

		/// <summary>
		/// Sorts one row after its bolt has changed. Rows with bad geometry or invalid stages stay
		/// undrawn and uncounted here. A row that isn't drawn yet is queued for adding and the
		/// invalid count drops by one. A drawn row is queued for a bolt change. Example: a row with
		/// valid geometry and stages but an empty bolt cell isn't in the preview, so it goes to
		/// invalidToValidRows and the count drops from, say, 3 to 2.
		/// </summary>
		private void HandlePreviewUpdateByBoltPropertyCollectively(
			RowProp rowProp,
			in List<(int rowIdx, BoltData boltProp)> invalidToValidRows,
			BoltData boltData,
			in List<int> changedIndices)
		{
			// Has invalid geometry or invalid staging settings: Can't do anything
			if (!rowProp.IsGeometryDataValid || !rowProp.IsStageSettingsValid)
			{
				return;
			}

			int rowIdx = rowProp.RowIdx;
			if (!Previewer.Contains(rowIdx))
			{
				invalidToValidRows.Add((rowIdx, boltData));
				DecrementInvalidRowsAndNotify();
				return;
			}

			changedIndices.Add(rowIdx);
		}

		/// <summary>
		/// Sorts one row after a stage change. Rows with bad geometry or an invalid bolt are
		/// skipped, so the count doesn't change for them. An undrawn row whose stages are now valid
		/// is queued for adding with its current bolt, and the count drops. A drawn row whose
		/// stages became invalid is queued for removal, and the count rises. A row whose state
		/// didn't flip needs nothing.
		/// </summary>
		private void HandlePreviewUpdateByStageAssignmentCollectively(
			RowProp rowProp,
			in ICollection<(int, BoltData)> invalidToValidRows,
			in ICollection<int> validToInvalidIndices)
		{
			int rowIdx = rowProp.RowIdx;

			// Invalid geometry or no bolt property picked: Can't do anything
			if (!rowProp.IsGeometryDataValid || !rowProp.IsBoltPropertyValid)
			{
				return;
			}

			// Previewer doesn't contain the bolt geometry but the staging is valid: Add
			if (!Previewer.Contains(rowIdx) && rowProp.IsStageSettingsValid)
			{
				invalidToValidRows.Add((rowIdx, rowProp.BoltDataComboData.SelectedData));
				DecrementInvalidRowsAndNotify();
				return;
			}

			// Previewer contains bolt geometry but staging info is invalid: Remove
			if (Previewer.Contains(rowIdx) && !rowProp.IsStageSettingsValid)
			{
				validToInvalidIndices.Add(rowIdx);
				IncrementInvalidRowsAndNotify();
			}
		}

		/// <summary>
		/// Parses every grid row into DataRows with the chosen geometry layout and counts invalid
		/// rows as it goes. It then wires each row's combos so that later edits reach the preview.
		/// </summary>
		private void GenerateDataFromDataGridSource()
		{
			GenerateGeometryDataTypeToIdxDictionary();

			ObservableCollection<CSVRow> dataGridSrc = _importerConstructor.dataGridControlVM.DataGridSource;
			if (!dataGridSrc.Any())
			{
				throw new Exception("Cannot generate data from data grid source.");
			}

			DataRows = new RowPropCollection();

			// With startRow at 0 every grid row is data and rowIdx equals the grid row index. A
			// non-zero value would shift rowIdx so it stays 0-based.
			int startRow = 0;

			switch (ImportOptionType)
			{
				case ImportBoltsFromCSVWizardVM.CSVImportOptionType.START_END_POINT:
					ValidateAndGenerateStartEndPoints(dataGridSrc, startRow);
					break;
				case ImportBoltsFromCSVWizardVM.CSVImportOptionType.START_TREND_PLUNGE_LENGTH:
					ValidateAndGenerateStartTrendPlungeLength(dataGridSrc, startRow);
					break;
				case ImportBoltsFromCSVWizardVM.CSVImportOptionType.START_VECTOR_LENGTH:
					ValidateAndGenerateStartVectorLength(dataGridSrc, startRow);
					break;
				// An unlisted option adds no rows, so the check below throws.
				default:
					break;
			}

			// Data rows must contain data
			if (DataRows == null || !DataRows.Any()) throw new Exception("Cannot create data rows from data grid source.");

			// Track the bolt-data and stage selections for preview update.
			foreach (RowProp rowProp in DataRows)
			{
				// Bolt handler: it reacts only to SelectedData changes, only for rows with valid
				// geometry and stages, and only outside a bulk assignment. Example: a user picks a
				// bolt for an undrawn row whose stages are valid, so the row is drawn and the
				// invalid count drops by one. For a row that is already drawn, only its bolt is
				// swapped.
				rowProp.BoltDataComboData.PropertyChanged += (_, e) =>
				{
					if (!rowProp.IsGeometryDataValid)
					{
						return;
					}

					if (_isAssignToInProgress)
					{
						return;
					}

					if (e.PropertyName != "SelectedData")
					{
						return;
					}

					BoltData assignedData = rowProp.BoltDataComboData.SelectedData;

					if (!rowProp.IsStageSettingsValid)
					{
						return;
					}

					// Mind if it is in the Preview Model
					if (!Previewer.Contains(rowProp.RowIdx))
					{
						Previewer.AddNewBoltEntries(new[]{(rowProp.RowIdx, assignedData)});
						DecrementInvalidRowsAndNotify();
						return;
					}
					Previewer.ChangeExistingBoltEntries(assignedData, new [] {rowProp.RowIdx});

				};

				// Stage combos can be null, so their handlers are attached only when present. Both
				// combos use the same handler, with the row captured in the lambda.
				if (rowProp.InstallStageComboData != null)
				{
					rowProp.InstallStageComboData.PropertyChanged += (s, e) => StageComboDataPropertyChanged(s, e, rowProp);
				}

				if (rowProp.RemovalStageComboData != null)
				{
					rowProp.RemovalStageComboData.PropertyChanged += (s, e) => StageComboDataPropertyChanged(s, e, rowProp);
				}
			}
		}

		private void DecrementInvalidRowsAndNotify()
		{
			// Example: going from 1 to 0 notifies HasInvalidData. Going from 3 to 2 doesn't,
			// because HasInvalidData stays true.
			int prevValidity = _invalidRows;
			int nowValidity = _invalidRows - 1;

			_invalidRows--;

			RaiseHasInvalidData(prevValidity, nowValidity);
		}

		private void IncrementInvalidRowsAndNotify()
		{
			// Example: going from 0 to 1 notifies HasInvalidData, because it turns true.
			int prevValidity = _invalidRows;
			int nowValidity = _invalidRows + 1;

			_invalidRows++;

			RaiseHasInvalidData(prevValidity, nowValidity);

		}

		/// <summary>
		/// Raise <see cref="HasInvalidData"/> property changed if validity changes between prev and now
		/// </summary>
		/// <param name="prev"> Invalid rows count before validity change </param>
		/// <param name="now"> Invalid rows count now </param>
		private void RaiseHasInvalidData(int prev, int now)
		{
			// The count moves by one at a time, so it touches zero exactly when HasInvalidData
			// flips.
			if (prev == 0 || now == 0)
			{
				NotifyPropertyChanged(nameof(HasInvalidData));
			}
		}

		/// <summary>
		/// Stage handler: it listens for the combo's IsValid notification rather than SelectedData.
		/// An invalid stage removes a drawn row and counts it as invalid. A valid stage draws an
		/// undrawn row only when its bolt and both stage settings are valid. Because both stage
		/// combos share this handler, IsStageSettingsValid decides the add, not only the sender's
		/// IsValid.
		/// </summary>
		private void StageComboDataPropertyChanged(object sender, PropertyChangedEventArgs e, RowProp rowProp)
		{
			if (!rowProp.IsGeometryDataValid)
			{
				return;
			}

			if (_isAssignToInProgress)
			{
				return;
			}

			if (e.PropertyName != nameof(DataGridComboData<Stage>.IsValid))
			{
				return;
			}

			BoltData boltData = rowProp.BoltDataComboData.SelectedData;
			int rowIdx = rowProp.RowIdx;

			// The sender must be the stage combo; any other sender is ignored.
			if (sender is not DataGridComboData<Stage> stageComboData)
			{
				return;
			}

			// If invalid stage data was selected, remove from Previewer if rowIdx is contained.
			if (!stageComboData.IsValid)
			{
				if (Previewer.Contains(rowIdx))
				{
					Previewer.NullifyExistingBoltEntries(new[] { rowIdx });
					IncrementInvalidRowsAndNotify();
				}
				return;
			}

			// If Stage data is valid, check whether the bolt property data was also valid.
			// If it was valid and Previewer didn't contain the row, put the data into Previewer.
			if (rowProp.IsBoltPropertyValid && rowProp.IsStageSettingsValid && !Previewer.Contains(rowIdx))
			{
				Previewer.AddNewBoltEntries(new[] { (rowIdx, boltData) });
				DecrementInvalidRowsAndNotify();
			}
		}

		/// <summary>
		/// Single-stage mode ignores CSV stage cells: install is the first project stage (null if
		/// there are none) and removal is Stage.AFTER_LAST. In multi-stage mode the same values are
		/// the defaults for absent columns.
		/// </summary>
		private (Stage installStage, Stage removalStage) GetStagingSettings(CSVImporterConstructor importerConstructor, CSVRow csvRow)
		{
			// Looked up in both modes but used only in multi-stage mode.
			int installStageColIdx = importerConstructor.GetColumnIndex("Installation Stage");

			Stage installStage, removalStage;
			if (IsMultiStage)
			{
				int removalStageColIdx = importerConstructor.GetColumnIndex("Removal Stage");

				installStage = GetImportedStageData(installStageColIdx, csvRow, _stages.FirstOrDefault());
				removalStage = GetImportedStageData(removalStageColIdx, csvRow, Stage.AFTER_LAST);
			}
			else
			{
				installStage = _stages.FirstOrDefault();
				removalStage = Stage.AFTER_LAST;
			}

			return (installStage, removalStage);
		}

		private BoltData GetImportedBoltData(CSVImporterConstructor importerConstructor, CSVRow csvRow)
		{
			// Outcomes: with no bolt column, the result is the library's first bolt (null for an
			// empty library); an empty cell gives null; a name that isn't in the library gives a
			// new BoltData with that name.
			int boltPropertyColumnIdx = importerConstructor.GetColumnIndex("Bolt Property");

			// If there are no 'Bolt Property' columns, use the first bolt data available.
			if (boltPropertyColumnIdx == -1)
			{
				return BoltPropertiesLibrary.FirstOrDefault();
			}

			string boltPropName = csvRow.row_data[boltPropertyColumnIdx];

			if (string.IsNullOrEmpty(boltPropName))
			{
				return null;
			}

			// The match uses string ==, so the name must match exactly, including case.
			BoltData boltData = BoltPropertiesLibrary.FirstOrDefault(b => b.Name == boltPropName)
				?? new BoltData(_proj, boltPropName, System.Windows.Media.Colors.Gainsboro);

			return boltData;
		}

		private bool CheckNumeric(string columnName, string s, int rowIdx, out double val)
		{
			// val is 0 whenever false is returned, because TryParse also sets 0 on failure.
			// Callers still store that value in the cell.
			val = 0;

			if (!string.IsNullOrWhiteSpace(s))
			{
				// The TryParse overload without a format provider uses the current culture, so
				// decimal separators follow the machine's settings.
				bool parsed = double.TryParse(s, out val);
				if (parsed)
				{
					return true;
				}
			}

			// Null, blank and unparsable text all record the same message for this cell.
			WriteToErrorMsgList(columnName, rowIdx, NumericValueInvalidMsg);
			return false;
		}

		private void ValidateAndGenerateStartEndPoints(IReadOnlyList<CSVRow> dataGridSrc, int startRow)
		{
			// One dictionary is reused for every row and cleared at the start of each row. Each
			// row object receives the cell objects themselves, not the dictionary.
			var geometryDataDictionary = new Dictionary<string, GeometryDataCellProp>();

			for (int i = startRow; i < dataGridSrc.Count; ++i)
			{
				CSVRow csvRow = dataGridSrc[i];
				
				// Row index should be zero-based
				int rowIdx = i - startRow;

				// Bolt and stages are resolved before the geometry, so every row, valid or not,
				// shows what the CSV named.
				BoltData importedBoltData = GetImportedBoltData(_importerConstructor, csvRow);
				(Stage installStage, Stage removalStage) = GetStagingSettings(_importerConstructor, csvRow);

				bool allEntryIsValid = true;
				geometryDataDictionary.Clear();
				// Non-numeric row data: set the row as invalid
				foreach (KeyValuePair<string, int> dataTypeToIdx in _geometryDataTypeToIdxDictionary)
				{
					string columnName = dataTypeToIdx.Key;
					int columnIdx = dataTypeToIdx.Value;
					string entryVal = csvRow.row_data[columnIdx];

					// The flag is cumulative, and each cell is built with the running value. Once
					// one entry fails, later cells of this row in iteration order are also built
					// invalid. Example: Start X "abc" followed by Start Y "2" gives Start Y a cell
					// marked invalid, though only Start X records a message.
					allEntryIsValid &= CheckNumeric(columnName, entryVal, rowIdx, out double doubleVal);

					var dataCellProp = new GeometryDataCellProp(columnName, entryVal, doubleVal, allEntryIsValid);

					geometryDataDictionary[columnName] = dataCellProp;
				}

				// Row contains non-numeric entry: Create new row data with invalid values and go to next item.
				if (!allEntryIsValid)
				{
					// Requires all six start/end columns in the grid; a missing one throws
					// KeyNotFoundException.
					DataRows.Add(new StartEndRowProp(
						rowIdx,
						isGeometryDataValid: false,
						startX: geometryDataDictionary["Start X"],
						startY: geometryDataDictionary["Start Y"],
						startZ: geometryDataDictionary["Start Z"],
						endX: geometryDataDictionary["End X"],
						endY: geometryDataDictionary["End Y"],
						endZ: geometryDataDictionary["End Z"],
						boltData: importedBoltData,
						installStage: installStage,
						removalStage: removalStage,
						boltCollectionView: _boltCollectionView,
						stages: _stages));
					// Counted directly rather than through the notify helpers, because this runs
					// inside the constructor.
					_invalidRows++;
					continue;
				}

				// Geometry data is numeric, but check if the positions make a good bolt.
				bool pointsValidated = GeometryDataValidator.ValidateStartEndPoints(
					geometryDataDictionary["Start X"].NumericValue,
					geometryDataDictionary["Start Y"].NumericValue,
					geometryDataDictionary["Start Z"].NumericValue,
					geometryDataDictionary["End X"].NumericValue,
					geometryDataDictionary["End Y"].NumericValue,
					geometryDataDictionary["End Z"].NumericValue,
					out string invalidStringForPoints);

				// If position values are not valid, set all the entries in that row invalid.
				if (!pointsValidated)
				{
					// Set invalid for all geometry information
					foreach (KeyValuePair<string, GeometryDataCellProp> geometryEntry in geometryDataDictionary)
					{
						geometryEntry.Value.IsValid = false;
						WriteToErrorMsgList(geometryEntry.Key, rowIdx, invalidStringForPoints);
					}

					DataRows.Add(new StartEndRowProp(
						rowIdx,
						isGeometryDataValid: false,
						startX: geometryDataDictionary["Start X"],
						startY: geometryDataDictionary["Start Y"],
						startZ: geometryDataDictionary["Start Z"],
						endX: geometryDataDictionary["End X"],
						endY: geometryDataDictionary["End Y"],
						endZ: geometryDataDictionary["End Z"],
						boltData: importedBoltData,
						installStage: installStage,
						removalStage: removalStage,
						boltCollectionView: _boltCollectionView,
						stages: _stages));
					_invalidRows++;
					continue;
				}

				// The geometry is valid here, but the row can still be invalid because of its bolt
				// or stages.
				var newRow = new StartEndRowProp(
					rowIdx,
					isGeometryDataValid: true,
					startX: geometryDataDictionary["Start X"],
					startY: geometryDataDictionary["Start Y"],
					startZ: geometryDataDictionary["Start Z"],
					endX: geometryDataDictionary["End X"],
					endY: geometryDataDictionary["End Y"],
					endZ: geometryDataDictionary["End Z"],
					boltData: importedBoltData,
					installStage: installStage,
					removalStage: removalStage,
					boltCollectionView: _boltCollectionView,
					stages: _stages);

				DataRows.Add(newRow);
					
				// isGeometryDataValid was true, but the row can still be invalid, for example from a
				// missing bolt or a stage entry, so the count is taken from the row.
				if (!newRow.IsRowValid)
				{
					_invalidRows++;
				}
			}
		}

		private void ValidateAndGenerateStartTrendPlungeLength(IReadOnlyList<CSVRow> dataGridSrc, int startRow)
		{
			var geometryDataDictionary = new Dictionary<string, GeometryDataCellProp>();

			// trend, plunge, length (validate within the range)
			// else: Check if number. 
			for (int i = startRow; i < dataGridSrc.Count; ++i)
			{
				CSVRow csvRow = dataGridSrc[i];
				
				// Row index should be zero-based
				int rowIdx = i - startRow;

				BoltData importedBoltData = GetImportedBoltData(_importerConstructor, csvRow);
				(Stage installStage, Stage removalStage) = GetStagingSettings(_importerConstructor, csvRow);

				bool allEntryIsValid = true;
				geometryDataDictionary.Clear();
				// Non-numeric row data: set the row as invalid
				foreach (KeyValuePair<string, int> dataTypeToIdx in _geometryDataTypeToIdxDictionary)
				{
					string columnName = dataTypeToIdx.Key;
					int columnIdx = dataTypeToIdx.Value;
					string entryVal = csvRow.row_data[columnIdx];

					// Unlike the start/end layout, each cell keeps its own validity. A non-numeric
					// entry marks only that cell, and the range checks apply only to Trend, Plunge
					// and Length.
					if (!CheckNumeric(columnName, entryVal, rowIdx, out double doubleVal))
					{
						geometryDataDictionary.Add(columnName, new GeometryDataCellProp(columnName, entryVal, doubleVal, false));
						allEntryIsValid = false;
						continue;
					}

					string invalidReason;

					switch (columnName)
					{
						case "Trend":
							bool trendValid = GeometryDataValidator.ValidateTrend(doubleVal, out invalidReason);
							allEntryIsValid &= trendValid;
							geometryDataDictionary.Add(columnName, new GeometryDataCellProp(columnName, entryVal, doubleVal, trendValid));
							if (!trendValid) WriteToErrorMsgList(columnName, rowIdx, invalidReason);
							break;
						case "Plunge":
							bool plungeValid = GeometryDataValidator.ValidatePlunge(doubleVal, out invalidReason);
							allEntryIsValid &= plungeValid;
							geometryDataDictionary.Add(columnName, new GeometryDataCellProp(columnName, entryVal, doubleVal, plungeValid));
							if (!plungeValid) WriteToErrorMsgList(columnName, rowIdx, invalidReason);
							break;
						case "Length":
							bool lengthValid = GeometryDataValidator.ValidateLength(doubleVal, out invalidReason);
							allEntryIsValid &= lengthValid;
							geometryDataDictionary.Add(columnName, new GeometryDataCellProp(columnName, entryVal, doubleVal, lengthValid));
							if (!lengthValid) WriteToErrorMsgList(columnName, rowIdx, invalidReason);
							break;
						// Start X/Y/Z only need to be numeric.
						default:
							geometryDataDictionary.Add(columnName, new GeometryDataCellProp(columnName, entryVal, doubleVal, true));
							break;
					}
				}

				// isGeometryDataValid is the AND over all cells, so one out-of-range value keeps
				// the whole row out of the preview.
				var newRow = new StartTrendPlungeLengthProp(
					rowIdx,
					isGeometryDataValid: allEntryIsValid,
					startX: geometryDataDictionary["Start X"],
					startY: geometryDataDictionary["Start Y"],
					startZ: geometryDataDictionary["Start Z"],
					trend: geometryDataDictionary["Trend"],
					plunge: geometryDataDictionary["Plunge"],
					length: geometryDataDictionary["Length"],
					boltData: importedBoltData,
					installStage: installStage,
					removalStage: removalStage,
					boltCollectionView: _boltCollectionView,
					stages: _stages);

				DataRows.Add(newRow);

				if (!newRow.IsRowValid)
				{
					_invalidRows++;
				}
				
			}
		}

		private void ValidateAndGenerateStartVectorLength(IReadOnlyList<CSVRow> dataGridSrc, int startRow)
		{
			var geometryDataDictionary = new Dictionary<string, GeometryDataCellProp>();
			for (int i = startRow; i < dataGridSrc.Count; i++)
			{
				CSVRow csvRow = dataGridSrc[i];
				// Row index should be zero-based
				int rowIdx = i - startRow;
				BoltData importedBoltData = GetImportedBoltData(_importerConstructor, csvRow);
				(Stage installStage, Stage removalStage) = GetStagingSettings(_importerConstructor, csvRow);

				geometryDataDictionary.Clear();

				// The components are filled as Direction X, Y and Z are visited, and the
				// zero-length test runs on reaching Direction Z. It assumes X and Y came first and
				// already have cells; otherwise the indexer lookups below throw.
				var xyzDirection = new Vector3(0, 0, 0);
				// directionIsNumeric turns false once any direction cell fails to parse.
				// lengthIsValid, despite its name, ends up as the whole row's geometry validity.
				bool directionIsNumeric = true, lengthIsValid = true;
				foreach (KeyValuePair<string, int> dataTypeToIdx in _geometryDataTypeToIdxDictionary)
				{
					string columnName = dataTypeToIdx.Key;
					int columnIdx = dataTypeToIdx.Value;
					string entryVal = csvRow.row_data[columnIdx];

					if (!CheckNumeric(columnName, entryVal, rowIdx, out double doubleVal))
					{
						// Only direction columns clear directionIsNumeric, but any non-numeric
						// column clears lengthIsValid.
						directionIsNumeric &= !(columnName is "Direction X" or "Direction Y" or "Direction Z");
						geometryDataDictionary.Add(columnName, new GeometryDataCellProp(columnName, entryVal, doubleVal, false));
						lengthIsValid = false;
						continue;						
					}

					switch (columnName)
					{
						case "Direction X":
							xyzDirection.x = doubleVal;
							geometryDataDictionary.Add(columnName, new GeometryDataCellProp(columnName, entryVal, doubleVal, true));
							break;
						case "Direction Y":
							xyzDirection.y = doubleVal;
							geometryDataDictionary.Add(columnName, new GeometryDataCellProp(columnName, entryVal, doubleVal, true));
							break;
						case "Direction Z":
							xyzDirection.z = doubleVal;
							// The zero-length test is skipped when a direction cell was
							// non-numeric, since that cell already carries its error. The continue
							// moves on to the next column.
							if (!directionIsNumeric || xyzDirection.length() > 0)
							{
								geometryDataDictionary.Add(columnName, new GeometryDataCellProp(columnName, entryVal, doubleVal, true));
								continue;
							}

							// Example: a direction of 0, 0, 0 has length 0, so all three direction
							// cells are marked invalid and three messages are written.
							geometryDataDictionary["Direction X"].IsValid = false;
							geometryDataDictionary["Direction Y"].IsValid = false;
							geometryDataDictionary.Add(columnName, new GeometryDataCellProp(columnName, entryVal, doubleVal, false));

							string invalidReason = DirectionInvalidMsg;
							WriteToErrorMsgList("Direction X", rowIdx, invalidReason);
							WriteToErrorMsgList("Direction Y", rowIdx, invalidReason);
							WriteToErrorMsgList("Direction Z", rowIdx, invalidReason);
							lengthIsValid = false;

							break;
						case "Length":
							// lengthIsValid is ANDed here, so an earlier failure in the row is
							// kept.
							bool lengthValid = GeometryDataValidator.ValidateLength(doubleVal, out string invalidReasonForLength);
							lengthIsValid &= lengthValid;
							geometryDataDictionary.Add(columnName, new GeometryDataCellProp(columnName, entryVal, doubleVal, lengthValid));
							if (!lengthValid) WriteToErrorMsgList(columnName, rowIdx, invalidReasonForLength);
							break;
						default:
							geometryDataDictionary.Add(columnName, new GeometryDataCellProp(columnName, entryVal, doubleVal, true));
							break;
					}						
				}

				var newRow = new StartVectorLengthProp(
					rowIdx,
					isGeometryDataValid: lengthIsValid,
					startX: geometryDataDictionary["Start X"],
					startY: geometryDataDictionary["Start Y"],
					startZ: geometryDataDictionary["Start Z"],
					dirX: geometryDataDictionary["Direction X"],
					dirY: geometryDataDictionary["Direction Y"],
					dirZ: geometryDataDictionary["Direction Z"],
					length: geometryDataDictionary["Length"],
					boltData: importedBoltData,
					installStage: installStage,
					removalStage: removalStage,
					boltCollectionView: _boltCollectionView,
					stages: _stages);

				DataRows.Add(newRow);

				if (!newRow.IsRowValid)
				{
					_invalidRows++;
				}
			}
		}

		private void WriteToErrorMsgList(string columnName, int rowIdx, string invalidReason)
		{
			// Row index stored here is 1 based 
			int rowIdx1B = rowIdx + 1;
			var errMsgBuilder = new System.Text.StringBuilder();
			errMsgBuilder.Append("Invalid data in column " + columnName + " and row " + rowIdx1B + ": ");
			errMsgBuilder.Append(invalidReason);

			ErrorMsgList.Add(errMsgBuilder.ToString());
		}

		/// <summary>
		/// Returns the stage named in the CSV row, or <paramref name="defaultStage"/> if the stage column is absent.
		/// </summary>
		private Stage GetImportedStageData(int propIdx, CSVRow csvRow, Stage defaultStage)
		{
			Stage returnData;
			// A propIdx of -1 means the grid has no such column.
			if (propIdx == -1)
			{
				returnData = defaultStage;
			}
			else
			{
				string stageName = csvRow.row_data[propIdx];
				// The literal "Never" maps to Stage.AFTER_LAST, the same value used as the removal
				// default.
				if (stageName == "Never")
				{
					returnData = Stage.AFTER_LAST;
				}
				else
				{
					// An unknown name gives a new Stage with that name rather than null.
					returnData = _stages.FirstOrDefault(s => s.Name == stageName) ?? new Stage(stageName);
				}
			}
			return returnData;
		}
	}
}
