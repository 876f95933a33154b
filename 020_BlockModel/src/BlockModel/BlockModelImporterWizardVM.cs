/*
 * Drives a four-step wizard that imports a block model from a delimited text file. The steps are
 * column-group selection, CSV column assignment, block parameter selection and a material warning
 * step. Next checks and post-processes the step being left, then sets up the following one. Back
 * throws away the view model of the step being left so it is rebuilt when that step is entered
 * again. Leaving the block-parameter step parses the file into two block models, checks their
 * values against the ranges in NamesToRange, and adds any unknown material names to MaterialList.
 * Finish then builds the BlockModelFunctionDataVM, which BlockModelChangesActionGenerator compares
 * with an existing function to produce undoable actions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;

using LORRAVIA;
using LORRAVIA.UserInterface;
using LORRAVIA.CSVControls;
using LORRAVIA.GenericViewModel;

using devDept.Geometry;
using System.Collections.ObjectModel;
using System.Windows;
using System.IO;

namespace BlockModel
{
    /// <summary>
    /// Keeps the wizard position in _current_step and one child view model per step. Each child is
    /// created lazily in SetupStep and cleared in SetVMOnBack.
    /// </summary>
    public class BlockModelImporterWizardVM : DialogViewModelBase
    {
        #region Constructor

        /// <summary>
        /// Used only for its LongActionHandler, which runs the file reads.
        /// </summary>
        private Project _proj;
        /// <summary>
        /// Order matters here: _namesToRange must exist before GetExtraParameterOptions runs,
        /// because each option column looks up its range string. data_names is passed directly
        /// because _nameSet is not assigned until later in the constructor.
        /// </summary>
        public BlockModelImporterWizardVM(Project proj, Units units, IEnumerable<MaterialProperty> mat_no_blockmodel, string filename, GetNewMaterialDelegate fn, IsBlockMaterialDelegate ck, BlockModelDataTypeNames data_names, BlockModelDataTypeFactory<BlockModelDataTypeNames> fty)
        {
            _units = units;
            this._proj = proj;
            MaterialList = new ObservableCollection<MaterialProperty>(mat_no_blockmodel);
            // _namesToRange is static, so only the first wizard instance calls InitNamesToRange.
            // Later instances, including derived classes that override it, reuse that first
            // object.
            if (_namesToRange == null)
            {
                _namesToRange = InitNamesToRange();
            }
            _file_name = filename;
            
            csv_options_vm = new CSVOptionColumnVM(GetExtraParameterOptions(data_names), ColumnSelectionWindowPrompt, _file_name, ColumnSelectionWindowTitle);

            getNewMaterial = fn;
            isBlockMaterial = ck;
            _nameSet = data_names;
            _factory = fty;
        }
        #endregion

        #region Properties/Fields

        /// <summary>
        /// The units for various values in this viewmodel
        /// </summary>
        private Units _units;
        /// <summary>
        /// The units for various values in this viewmodel
        /// </summary>
        public Units Units
        {
            get
            {
                return _units;
            }
            set
            {
                _units = value;
            }
        }
        /// <summary>
        /// Returns the selected file name
        /// </summary>
        public string SelectedFilename
        {
            get
            {
                return _file_name;
            }
        }
        /// <summary>
        /// Contains the material list currently loaded in this model
        /// </summary>
        public ObservableCollection<MaterialProperty> MaterialList { get; protected set; }
        /// <summary>
        /// Tells whether the next button should be enabled
        /// </summary>
        public bool AllowNext
        {
            get
            {
                // Step 2 is the block-parameter step. Next stays disabled there until the
                // parameter view model reports estimated parameters, and a null view model also
                // gives false.
                if (_current_step == 2)
                {
                    return _block_model_params?.EstimatedParameters ?? false;
                }
                return true;
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// Method to move to the next step in the wizard. Returns whether the step was completed successfully
        /// </summary>
        /// <param name="step">The current step value</param>
        /// <returns>Whether the step was completed successfully</returns>
        public bool Next(int step)
        {
            // Parameters are verified only when leaving the block-parameter step. A failed check
            // keeps the wizard on that step.
            if (_current_step == (int)eBlockModelWizardSteps.BLOCK_MODEL_WIZARD_STEP_BLOCK_PARAMETERS &&
                !this.block_model_params.Verify())
            {
                MessageBox.Show("Please make sure that values conform to points before pressing OK.", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            // PostProcessStep works from _current_step, not from the step argument, so the two are
            // expected to match.
            if (!PostProcessStep())
            {
                return false;
            }
            // The new step comes from the caller's step value plus one. For example, Next(1) moves
            // to step 2, the block-parameter step.
            _current_step = step + 1;
            if (!SetupStep(_current_step))
            {
                // If setup reports failure the dialog is closed, but Next still returns true
                // because the step change has already happened.
                Close();
            }
            return true;
        }
        /// <summary>
        /// Method to move to the preceding step in the wizard.
        /// </summary>
        /// <param name="step">The current step value</param>
        public void Back(int step)
        {
            
            // set the index of the panel before the step we are going back to
            // to null
            this.SetVMOnBack(_current_step);
            // set the current step
            this._current_step = step - 1;
            // The result of SetupStep is ignored on the way back.
            SetupStep(this._current_step);
        }
        /// <summary>
        /// Method to indicate that it is safe to close the dialog and create the block model function view
        /// </summary>
        public void Finish()
        {
            // Must run before CreateMaterialDictionary so that materials replaced through
            // overrides are the ones placed in the dictionary. It relies on
            // material_import_info_vm, which only exists after step 2 was post-processed
            // successfully.
            this.OverrideApplicableMaterials();
            this._bm_result = new BlockModelFunctionDataVM(_nameSet);
            // Uses the location type chosen on the parameter step. This means _block_model_params
            // must still be set, i.e. the user has not gone back past that step.
            this._bm_result.DefineType = _block_model_params.LocationType;
            this._bm_result.BlockModel = this._bm_mat;
            this._bm_result.BlockModelNew = this._bm_new;
            this._bm_result.CreateMaterialDictionary(MaterialList.ToList());
        }
        /// <summary>
        /// Returns the FunctionData for the BlockModelVisualizer resulting from this wizard.
        /// </summary>
        /// <returns>A BlockModelFunctionData for use in the BlockModelVisualizer</returns>
        public BlockModelFunctionDataVM GetResultingBlockModel()
        {
            // Stays null until Finish has run.
            return _bm_result;
        }
        #endregion

        #region Step Setups/PostProcesses

        /// <summary>
        /// Each branch builds a step's view model only if it is missing, so returning to a step
        /// keeps whatever was not cleared by SetVMOnBack. No setup is done for the warning step
        /// because its view model is made in PostProcessStep.
        /// </summary>
        private bool SetupStep(int step)
        {
            // Rebuilds the options view model after Back from step 0 has cleared it. The
            // constructor already builds one for the first visit.
            if (step == 0 && this.csv_options_vm == null)
            {
                this.csv_options_vm = new CSVOptionColumnVM(
                        GetExtraParameterOptions(_nameSet),
                        BlockModelImporterWizardVM.ColumnSelectionWindowPrompt, _file_name,
                        BlockModelImporterWizardVM.ColumnSelectionWindowTitle);
            }
            else if (step == (int) eBlockModelWizardSteps.BLOCK_MODEL_WIZARD_STEP_CSV_ASSIGNMENTS)
            {
                if (this.csv_constructor_vm == null)
                {
                    string materialKey = "Material";
                    // The preview is given the fixed keys X, Y, Z and Material followed by the
                    // optional columns the user chose. Later code looks up column indexes by these
                    // same strings.
                    List<string> old_keys = new List<string>() { "X", "Y", "Z", materialKey };
                    old_keys.AddRange(this.csv_options_vm.GetSelectedColumnNames());

                    csv_constructor_vm = new CSVImporterConstructor(_file_name, 1,
                        old_keys.ToArray());
                }
                else
                {
                    // Going back from step 2 leaves the constructor in place, so only its window
                    // is recreated and the earlier column assignments are kept.
                    csv_constructor_vm.RecreateWindow();
                }
            }
            else if ((step == (int) eBlockModelWizardSteps.BLOCK_MODEL_WIZARD_STEP_BLOCK_PARAMETERS) && block_model_params == null)
            {
                // Built once from the points read with the current column assignment, starting
                // with the size/corner definition. It is rebuilt only after Back from step 2 has
                // cleared it.
                block_model_params = new BlockModelParameterSelectionViewModel(
                    BlockModelFunctionData.BlockModelDefineType.SIZE_CORNER, 
                    GetPointsFromCSV(), 
                    csv_constructor_vm.dataGridControlVM);
                    
            }
            return true;
        }
        private bool PostProcessStep()
        {
            if (_current_step == 0)
            {
                // The file may have been changed on the options step, so the chosen name replaces
                // _file_name before any later step reads the file.
                this._file_name = this.csv_options_vm.SelectedFilename;
                return true;
            }
            else if (_current_step == 2)
            {
                // Both checks are run separately rather than with &&, so the parse errors and the
                // range errors can each show their own message. CheckRanges also needs the _bm_new
                // that CreateNewBlockModel always builds.
                bool b = CreateNewBlockModel();
                bool k = CheckRanges();
                bool did_step_succeed = b && k;
                
                if (did_step_succeed)
                {
                    // Parameters are replaced with a fresh object before the warning step.
                    _bm_mat.Parameters = new BlockModelParameters();
                    
                    // CollectIssueList also appends missing materials to MaterialList as a side
                    // effect. This is why Back from the warning step removes _added_mats.
                    material_import_info_vm = new MaterialImportInfoOptionsVM(this.CollectIssueList(), 
                        new List<MaterialProperty>(), new List<string>());
                }
                return did_step_succeed;

            }
            return true;
        }
        /// <summary>
        /// Receives the step being left and clears only what that step produced.
        /// </summary>
        private void SetVMOnBack(int step)
        {
            switch (step)
            {
                case (int)eBlockModelWizardSteps.BLOCK_MODEL_WIZARD_STEP_CSV_OPTIONS:
                    this.csv_options_vm = null;
                    break;
                case (int)eBlockModelWizardSteps.BLOCK_MODEL_WIZARD_STEP_CSV_ASSIGNMENTS:
                    this._csv_constructor_vm = null;
                    break;
                case (int)eBlockModelWizardSteps.BLOCK_MODEL_WIZARD_STEP_BLOCK_PARAMETERS:
                    this._block_model_params = null;
                    break;
                case (int)eBlockModelWizardSteps.BLOCK_MODEL_WIZARD_STEP_WARNING:
                    this._material_import_info_vm = null;
                    this._bm_new = null;
                    this._bm_mat = null;
                    // Removes only the materials added by CollectIssueList, so materials loaded
                    // before the wizard stay in the list.
                    MaterialList.RemoveRange(_added_mats);
                    break;
            }
        }
        #endregion

        #region Post Process Methods

        /// <summary>
        /// Parses the whole file into _bm_mat and then builds _bm_new from the same data type
        /// builders. It returns false if the parser reports index errors or any non-numeric values.
        /// </summary>
        private bool CreateNewBlockModel()
        {
            
            
            // The data type names are Material followed by each selected optional column. The cast
            // holds because GetExtraParameterOptions creates every selectable column as a
            // BlockModelImportOptionColumn.
            IEnumerable<DataTypeNameSet.DataTypeName> all_names = Enumerable.Empty<DataTypeNameSet.DataTypeName>()
                .Append(_nameSet.Material)
                .Concat(csv_options_vm.GetSelectedColumns().Select(x => (x as BlockModelImportOptionColumn).DataTypeName));
            // Each builder is paired with the preview's column index for its data name. A name the
            // preview does not know gets whatever index GetColumnIndex returns for it.
            List<BlockModelCSVParser.DataTypeBuilderToColumnIndex> creators =
                _factory.GetDataTypeBuilders(all_names).Select(x => new BlockModelCSVParser.DataTypeBuilderToColumnIndex(this._csv_constructor_vm.GetColumnIndex((string)x.DataName), x)).ToList();
            
            // using this because we can't figure out how to import the rLV file by inheriting AsyncCSVReader
            BlockModelCoordinateSystemWithOffset bmcso = BlockModelParameterSelectionViewModel.BuildCoords(_block_model_params.GetParameters());

            // X, Y and Z indexes come from the same fixed keys that were given to the preview in
            // SetupStep.
            BlockModelCSVParser fbr = new BlockModelCSVParser(_file_name, this._csv_constructor_vm.GetColumnIndex(x_col),
                this._csv_constructor_vm.GetColumnIndex(y_col), this._csv_constructor_vm.GetColumnIndex(z_col), creators, bmcso, 100);
            
            // The delimiters and skip count are copied from the preview so the parse matches what
            // the user saw.
            fbr.SetDelimiters(this._csv_constructor_vm.Delimiters);
            fbr.NumberOfLinesToSkip = this._csv_constructor_vm.RowsToSkip;
            
            _bm_mat = new BlockModelWithMaterial(10000000);
            
            ILongActionHandler lah = this._proj.LongActionHandler;
            lah.SetupLongAction("Creating block model from parameters");
            lah.DoLongAction((object sender, DoWorkEventArgs args) =>
            {
                // Fills _bm_mat.Blocks and the builders inside creators. The string reported
                // through the out parameter is discarded.
                fbr.GetDataFromFile(_bm_mat.Blocks, out string _);
            }, null);
            
            bool bSucceeded = true;
            using (new WaitCursor())
            {

                // After an index error the dialog is closed, but the numeric check below still
                // runs and may show a second message.
                if (fbr.GetIndexError())
                {
                    System.Windows.MessageBox.Show(
                        "An error has occurred while parsing the data. Please try adjusting the csv column assignments and try again.");
                    this.Close();
                    bSucceeded = false;
                }

                var dataTypesWithInvalidNumericData = fbr.GetDataTypesWithInvalidNumericData();
                if (dataTypesWithInvalidNumericData.Any())
                {
                    String errorMessage =
                        "The following parameters contained at least one value that is not numeric:\r\n";

                    foreach (string name in dataTypesWithInvalidNumericData)
                    {
                        // Each bad name is added as a tab-indented line. For example, Dip and GSI
                        // give "\t-Dip\r\n\t-GSI\r\n" after the heading line.
                        errorMessage = string.Format("{0}\t-{1}\r\n", errorMessage, name);
                    }

                    errorMessage = string.Format(
                        "{0}Please adjust the invalid values and try importing again, or select a different file for import.",
                        errorMessage);

                    System.Windows.MessageBox.Show(errorMessage, "Invalid Inputs");

                    bSucceeded = false;
                }
            }
            
            // Built from the creators after the parse, even when parsing failed, so CheckRanges
            // always has a model to iterate.
            _bm_new = new BlockModelNew(bmcso,
                new HashBasedIndexer(),
                creators.Select(x => x.creator.BuildDataType())); 
            
            return bSucceeded;
        }

        /// <summary>
        /// Checks only data types that expose double values. At most one bad value is recorded per
        /// data type, because the loop stops at the first value outside its range.
        /// </summary>
        private bool CheckRanges()
        {
            List<Tuple<DataTypeNameSet.DataTypeName, double>> outOfRanges = new List<Tuple<DataTypeNameSet.DataTypeName, double>>();
            
            foreach (BlockModelDataType blockModelDataType in _bm_new.GetAllDataTypes())
            {
                IValueIterableBlockModelQuery<double> query =
                    blockModelDataType as IValueIterableBlockModelQuery<double>;
                if (query != null)
                {
                    DoubleRange range = _namesToRange.GetRangeByDataTypeName(blockModelDataType.DataName);
                    // The NamesToRange shown here never returns null, because unknown names get an
                    // unbounded range. The check still guards derived lookups.
                    if (range != null)
                    {
                        foreach (double value in query.ValuesInQuery())
                        {
                            // For example, a GSI value of 0 fails because the GSI range is (0,100]
                            // and excludes its minimum.
                            if (!range.IsInRange(value))
                            {
                                outOfRanges.Add(new Tuple<DataTypeNameSet.DataTypeName, double>(blockModelDataType.DataName, value));
                                break;
                            }
                        }
                    }
                }
            }

            if (outOfRanges.Any())
            {
                String errorMessage = "The following parameters contained at least one value outside of the valid range:\r\n";

                foreach (var tuple in outOfRanges)
                {
                    // Each line shows the name, the first bad value and the range text. For
                    // example: "\t-GSI where value was 0 and valid range is (0,100]".
                    errorMessage =
                        $"{errorMessage}\t-{tuple.Item1.Name} where value was {tuple.Item2} and valid range is {_namesToRange.GetRangeByDataTypeName(tuple.Item1).GetRangeString()}\r\n";
                }

                errorMessage = string.Format(
                    "{0}Please adjust the invalid values and try importing again, or select a different file for import.",
                    errorMessage);

                System.Windows.MessageBox.Show(errorMessage, "Invalid Inputs");

                this.Close();
            }

            // The result is true only if no data type had an out-of-range value. The dialog is
            // already closed when this returns false.
            return !outOfRanges.Any();
        }
        /// <summary>
        /// Matches each distinct material name in the file to a non-block material with the same
        /// name. Names with no match get a new material and an issue message. The Material data
        /// type is then remapped from names to material IDs.
        /// </summary>
        private Dictionary<string, string> CollectIssueList()
        {
            MaterialExample me = _bm_new.TryGetExactDataType<MaterialExample>(_nameSet.Material);
            IEnumerable<string> file_names = me?.GetAllValueOptions();
            Dictionary<string, string> issue_list = new Dictionary<string, string>();
            // Reset on every call so that Back from the warning step removes only this pass's
            // additions.
            this._added_mats = new List<MaterialProperty>();
            using (new WaitCursor())
            {
                Dictionary<string, MaterialProperty> material_props = new Dictionary<string, MaterialProperty>();
                Dictionary<string, string> name2ForRemap = new Dictionary<string, string>();
                // Keyed by name with Add, so two non-block materials sharing a name would throw
                // here.
                foreach (MaterialProperty test in MaterialList.Where(mat => !this.isBlockMaterial(mat)))
                {
                    material_props.Add(test.Name, test);
                }
                // Each new material receives the next list index. For example, with 3 materials
                // loaded and a file naming "Granite" (present) and "Shale" (absent), Shale is
                // created with index 3 and the count becomes 4.
                int count = MaterialList.Count;
                foreach (string file_name in file_names)
                {
                    if (!material_props.TryGetValue(file_name, out MaterialProperty mat))
                    {
                        MaterialProperty new_mat = this.getNewMaterial(file_name, count);
                        this.MaterialList.Add(new_mat);
                        this._added_mats.Add(new_mat);
                        // Added to the lookup as well, which keeps the lookup and MaterialList in
                        // step for the rest of the loop.
                        material_props.Add(new_mat.Name, new_mat);
                        issue_list[file_name] = "Could not find a material with this name. It will be created as a default Generalized Hoek Brown material.";
                        name2ForRemap.Add(file_name, new_mat.ID);
                        count++;
                    }
                    else
                    {
                        name2ForRemap.Add(file_name, mat.ID);
                    }
                }
                // After this call the Material values hold material IDs, not the names read from
                // the file.
                me.Remap((string s) => name2ForRemap[s]);
            }
            return issue_list;
        }
        /// <summary>
        /// Replaces, at the same index, each material the user marked for override with a fresh one
        /// from getNewMaterial. Positions in MaterialList therefore do not change.
        /// </summary>
        private void OverrideApplicableMaterials()
        {
            foreach (OverrideItem item in this.material_import_info_vm.OverrideItems)
            {
                if (item.Override)
                {
                    // Matches by name and takes the first match.
                    MaterialProperty mat = this.MaterialList.Where(i => i.Name == item.Prop.Name).First();
                    int idx = this.MaterialList.IndexOf(mat);
                    MaterialProperty new_mat = getNewMaterial(item.Prop.Name, idx);
                    this.MaterialList[idx] = new_mat;
                }
            }
        }
        /// <summary>
        /// Reads X, Y and Z through the preview's column assignment. On an IOException it shows a
        /// message, closes the dialog and returns null.
        /// </summary>
        private List<Point3D> GetPointsFromCSV()
        {
            List<Point3D> points = null;
            try
            {
                points = GetJustPoints(this._file_name,
                this.csv_constructor_vm.Delimiters,
                this.csv_constructor_vm.RowsToSkip,
                this.csv_constructor_vm.GetColumnIndex("X"),
                this.csv_constructor_vm.GetColumnIndex("Y"),
                this.csv_constructor_vm.GetColumnIndex("Z")).ToList();
            }
            catch (IOException)
            {
                MessageBox.Show("Unable to access file: " + _file_name + "\nEnsure file exists and is not open in another program. ");
                Close();
            }
            return points;
        }
        
        /// <summary>
        /// Blank lines before the first non-blank line are ignored and not counted. After that, the
        /// first numRowsToSkip lines are skipped, including blank ones. Rows with too few fields or
        /// a non-numeric X, Y or Z are dropped. Example: with numRowsToSkip 1, the lines "",
        /// "X,Y,Z", "1,2,3" skip the blank, count the header as skipped, and give one point
        /// (1,2,3).
        /// </summary>
        public List<Point3D> GetJustPoints(string fileName, char[] delimiters, int numRowsToSkip,  int xInd, int yInd, int zInd)
        {
            List<Point3D> points = new List<Point3D>();
            
            _proj.LongActionHandler.SetupLongAction("Reading csv into points");
            _proj.LongActionHandler.DoLongAction((object sender, DoWorkEventArgs args) =>
            {
                int count = 0;

                // FileShare.ReadWrite lets the file be read while another process has it open for
                // writing.
                using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, bufferSize: 100, FileOptions.SequentialScan))
                using (StreamReader reader = new StreamReader(fs, Encoding.UTF8))
                {
                    bool bFirstDataLineReached = false;
                    while (!reader.EndOfStream)
                    {
                        String line = reader.ReadLine();
                        // Once a non-blank line has been seen, later blank lines go through the
                        // skip and parse logic like any other line.
                        if (!bFirstDataLineReached &&
                            line.Trim() == "")
                        {
                            continue;
                        }

                        //we start processing real lines after the first data line is read.
                        bFirstDataLineReached = true;

                        if (count >= numRowsToSkip)
                        {
                            String[] values = line.Split(delimiters);

                            

                            // The length check covers the largest of the three indexes, so every
                            // index used below exists. double.TryParse uses the current culture.
                            if (values.Length > Math.Max(xInd, Math.Max(yInd, zInd)) &&
                                double.TryParse(values[xInd], out var x) &&
                                double.TryParse(values[yInd], out var y) &&
                                double.TryParse(values[zInd], out var z))
                            {
                                points.Add(new Point3D(x, y, z));
                            }
                        }
                        else
                        {
                            // count grows only while rows are being skipped and stops once it
                            // reaches numRowsToSkip.
                            count++;
                        }                        
                    }
                    
                        
                }
            }, null);

            return points;
        }
        #endregion


        #region Bindable Properties

        /// <summary>
        /// viewmodel for the csv options window
        /// </summary>
        public CSVOptionColumnVM csv_options_vm { get; set; }

        /// <summary>
        /// vm for the csv preview window
        /// </summary>
        CSVImporterConstructor _csv_constructor_vm;

        /// <summary>
        /// These must match the X, Y and Z keys given to the preview in SetupStep for
        /// GetColumnIndex to find the columns.
        /// </summary>
        private const string x_col = "X";
        private const string y_col = "Y";
        private const string z_col = "Z";

        /// <summary>
        /// Raises the change notification only when a different instance is assigned. Clearing the
        /// field directly in SetVMOnBack therefore raises none.
        /// </summary>
        public CSVImporterConstructor csv_constructor_vm
        {
            get 
            {
                return _csv_constructor_vm;
            }
            set 
            {
                if (this._csv_constructor_vm != value)
                {
                    _csv_constructor_vm = value;
                    NotifyPropertyChanged("csv_constructor_vm");
                }
            }
        }


        /// <summary>
        /// Choose the location (constant v predefined) and the parameters for the block model
        /// </summary>
        BlockModelParameterSelectionViewModel _block_model_params;

        /// <summary>
        /// Setting a different instance notifies bindings. SetVMOnBack clears the backing field
        /// directly instead.
        /// </summary>
        public BlockModelParameterSelectionViewModel block_model_params
        {
            get
            {
                return _block_model_params;
            }
            set
            {
                if (this._block_model_params != value)
                {
                    _block_model_params = value;
                    NotifyPropertyChanged("block_model_params");
                }
            }
        }
        /// <summary>
        /// Provides information about material import success
        /// </summary>
        MaterialImportInfoOptionsVM _material_import_info_vm;
        /// <summary>
        /// Created when step 2 is post-processed. Finish reads its OverrideItems.
        /// </summary>
        public MaterialImportInfoOptionsVM material_import_info_vm
        {
            get
            {
                return _material_import_info_vm;
            }
            set
            {
                if (this._material_import_info_vm != value)
                {
                    _material_import_info_vm = value;
                    NotifyPropertyChanged("material_import_info_vm");
                }
            }
        }

        #endregion

        #region View Setup
        public override string DefaultTitle
        {
            get { return "Block Model Import Wizard"; }
        }
        /// <summary>
        /// The numeric values also appear as the literals 0 and 2 in AllowNext, SetupStep and
        /// PostProcessStep, so renumbering would need those changed too.
        /// </summary>
        public enum eBlockModelWizardSteps
        {
            BLOCK_MODEL_WIZARD_STEP_CSV_OPTIONS = 0,
            BLOCK_MODEL_WIZARD_STEP_CSV_ASSIGNMENTS,
            BLOCK_MODEL_WIZARD_STEP_BLOCK_PARAMETERS,
            BLOCK_MODEL_WIZARD_STEP_WARNING
        };
        #endregion

        #region Data
        /// <summary>
        /// Window title 
        /// </summary>
        public static readonly String ColumnSelectionWindowTitle = "Block Model Import Options";
        /// <summary>
        /// Prompt at beginning of column selection window.
        /// </summary>
        public static readonly string ColumnSelectionWindowPrompt = "Select the properties you want to import at the block-level.";
        /// <summary>
        /// Called with a material name and the list index the new material will take.
        /// </summary>
        public delegate MaterialProperty GetNewMaterialDelegate(string name, int idx);
        /// <summary>
        /// Materials for which this returns true are left out of name matching in CollectIssueList.
        /// </summary>
        public delegate bool IsBlockMaterialDelegate(MaterialProperty m);
        GetNewMaterialDelegate getNewMaterial;
        IsBlockMaterialDelegate isBlockMaterial;
        /// <summary>
        /// Keeps the typed data name alongside the string name that the base CSV column uses, so
        /// CreateNewBlockModel can map selected columns back to data type builders.
        /// </summary>
        protected class BlockModelImportOptionColumn : CSVImportOptionColumn
        {
            private DataTypeNameSet.DataTypeName nameInternal;
            public BlockModelImportOptionColumn(DataTypeNameSet.DataTypeName name, String range_string = "",
                bool selectable = true,
                bool selected = false, bool enabled = true) : base((string)name, selectable, selected, enabled)
            {
                nameInternal = name;
                RangeString = range_string;
            }
            public DataTypeNameSet.DataTypeName DataTypeName
            {
                get
                {
                    return this.nameInternal;
                }
            }
            public override string OptionName
            {
                get
                {
                    return (string)this.nameInternal;
                }
            }
            /// <summary>
            /// Filled from NamesToRange when the column is built in GetExtraParameterOptions.
            /// </summary>
            public String RangeString = string.Empty;

        }

        #region Block Model construction
        /// <summary>
        /// Filled by the file parse and cleared on Back from the warning step.
        /// </summary>
        private BlockModelWithMaterial _bm_mat;
        private BlockModelNew _bm_new;
        private BlockModelFunctionDataVM _bm_result;

        /// <summary>
        /// Set by the constructor and replaced by the options step's selection when that step is
        /// post-processed.
        /// </summary>
        private string _file_name = string.Empty;

        private BlockModelDataTypeNames _nameSet;
        private BlockModelDataTypeFactory<BlockModelDataTypeNames> _factory;

        /// <summary>
        /// Holds only the materials added by the latest CollectIssueList call.
        /// </summary>
        private List<MaterialProperty> _added_mats;
        #endregion

        /// <summary>
        /// Starts at 0, the CSV options step.
        /// </summary>
        private int _current_step = 0;

        protected static NamesToRange _namesToRange;
        #endregion

        /// <summary>
        /// Builds four option groups: Material (with no columns), Anisotropic (dip, dip direction),
        /// Generalized Hoek-Brown (GSI, mi, disturbance, UCS) and Mohr Coulomb (cohesion, friction
        /// angle). Each column is labelled with its range text. This runs from the constructor, so
        /// _namesToRange must already be set.
        /// </summary>
        public virtual List<CSVImportOption> GetExtraParameterOptions(BlockModelDataTypeNames nameSet)
        {
            List<CSVImportOption> options = new List<CSVImportOption>();
            CSVImportOption materialColumn = new CSVImportOption(new List<CSVImportOptionColumn>(), "Material (required)", true, false);
            options.Add(materialColumn);
            
            // A name missing from the range table gets the unbounded range, which reads
            // "[-inf,inf]".
            BlockModelImportOptionColumn dip = new BlockModelImportOptionColumn(nameSet.Dip, _namesToRange.GetRangeByDataTypeName(nameSet.Dip).GetRangeString());
            BlockModelImportOptionColumn dipDirection = new BlockModelImportOptionColumn(nameSet.DipDirection, _namesToRange.GetRangeByDataTypeName(nameSet.DipDirection).GetRangeString());
            CSVImportOption anisotropicColumn = new CSVImportOption(new List<CSVImportOptionColumn>() { dip, dipDirection}, "Anisotropic", false, true);
            options.Add(anisotropicColumn);
            
            BlockModelImportOptionColumn gsi = new BlockModelImportOptionColumn(nameSet.GSI, _namesToRange.GetRangeByDataTypeName(nameSet.GSI).GetRangeString());
            BlockModelImportOptionColumn mi = new BlockModelImportOptionColumn(nameSet.MI, _namesToRange.GetRangeByDataTypeName(nameSet.MI).GetRangeString());
            BlockModelImportOptionColumn d = new BlockModelImportOptionColumn(nameSet.D, _namesToRange.GetRangeByDataTypeName(nameSet.D).GetRangeString());
            BlockModelImportOptionColumn uniconfined_compressive_strength = new BlockModelImportOptionColumn(nameSet.UCS, _namesToRange.GetRangeByDataTypeName(nameSet.UCS).GetRangeString());
            CSVImportOption hoekBrownColumn = new CSVImportOption(new List<CSVImportOptionColumn>()
                { gsi, mi, d, uniconfined_compressive_strength}, "Generalized Hoek-Brown", false, true);
            options.Add(hoekBrownColumn);
            
            BlockModelImportOptionColumn cohesion = new BlockModelImportOptionColumn(nameSet.Cohesion, _namesToRange.GetRangeByDataTypeName(nameSet.Cohesion).GetRangeString());
            BlockModelImportOptionColumn phi = new BlockModelImportOptionColumn(nameSet.Phi, _namesToRange.GetRangeByDataTypeName(nameSet.Phi).GetRangeString());
            CSVImportOption mohrColumn = new CSVImportOption(new List<CSVImportOptionColumn>()
                { cohesion, phi}, "Mohr Coulomb", false, true);
            options.Add(mohrColumn);
            return options;
        }
        public IList<UndoableAction> GetChangeActions(BlockModelFunctionData func, BlockModelFunctionDataVM func_view)
        {
            // Passes on to the static generator, using the name set given to this wizard.
            return BlockModelChangesActionGenerator.GetChangeActions(func, func_view, this._nameSet);
        }

        /// <summary>
        /// Called at most once per process, because its result is stored in the static
        /// _namesToRange.
        /// </summary>
        protected virtual NamesToRange InitNamesToRange()
        {
            return new NamesToRange();
        }
    }

    /// <summary>
    /// Turns an edited BlockModelFunctionDataVM into undoable actions against the stored function.
    /// </summary>
    public static class BlockModelChangesActionGenerator
    {
        public static IList<UndoableAction> GetChangeActions(BlockModelFunctionData oldFunc, BlockModelFunctionDataVM view, BlockModelDataTypeNames n)
        {
            // A missing function or view gives null rather than an empty list.
            if (oldFunc == null || view == null)
            {
                return null;
            }

            // The stored function is used only if it has the same UUID as the view. Otherwise the
            // comparison is against a fresh function, so a non-null name or block model on the
            // view is reported as a change.
            BlockModelFunctionData compare = new BlockModelFunctionData(n);
            if (oldFunc.UUID == view.UUID)
            {
                compare = oldFunc;
            }



            List<UndoableAction> all_actions = new List<UndoableAction>();
            all_actions.AddRange(GetEditedFunctions(compare, view));
            foreach (UndoableAction ua in all_actions)
            {
                // Every generated action is registered as affecting "Results".
                ua.Affects.Add("Results", false);
            }
            return all_actions;

        }



        #region Detailed Actions
        # region Edit Staged Construction

        /// <summary>
        /// Produces at most two actions: a rename when the view has a non-null, different name, and
        /// an import when the block model differs under !=.
        /// </summary>
        private static List<UndoableAction> GetEditedFunctions(BlockModelFunctionData func, BlockModelFunctionDataVM view)
        {
            List<UndoableAction> actions = new List<UndoableAction>();
            if (view.Name != null && view.Name != func.Name)
            {
                actions.Add(new BlockModelFunctionNameChangeAction(func, view.Name));
            }
            if (view.BlockModel != func.BlockModel)
            {
                // The import action carries both the material block model and the newer block
                // model from the view.
                actions.Add(new BlockModelFunctionDataImportAction(func, view.BlockModel, view.BlockModelNew));
            }

            return actions;
        }
        #endregion
        #endregion
    }
    /// <summary>
    /// Maps a data type's string name to its valid value range. The table is static and is built by
    /// the first instance only, so later subclasses that override InitNameToRangeLookup get the
    /// table that was built first.
    /// </summary>
    public class NamesToRange
    {
        protected static Dictionary<string, DoubleRange> nameToRangeObj = null;

        public NamesToRange()
        {
            if (nameToRangeObj == null)
            {
                nameToRangeObj = InitNameToRangeLookup();
            }
        }
        /// <summary>
        /// Keys must equal the string form of each DataTypeName. For example, GSI is (0,100] and
        /// excludes 0, Disturbance is [0,1], and Cohesion is [0,inf) with an exclusive upper bound.
        /// </summary>
        protected virtual Dictionary<string, DoubleRange> InitNameToRangeLookup()
        {
            return new Dictionary<string, DoubleRange>()
            {
            { "Dip", new DoubleRange(double.MinValue, double.MaxValue, true, true) },
            { "Dip Direction", new DoubleRange(double.MinValue, double.MaxValue, true, true) },
            { "UCS", new DoubleRange(0, double.MaxValue, true, true) },
            { "GSI", new DoubleRange(0, 100, false, true) },
            { "mi", new DoubleRange(0, 50, false, true) },
            { "Disturbance", new DoubleRange(0, 1, true, true) },
            { "Cohesion", new DoubleRange(0, double.MaxValue, true, false) },
            { "Friction Angle", new DoubleRange(0, 90, true, true) }
            };
        }

        /// <summary>
        /// Never returns null. Names not in the table get a fully inclusive range from
        /// double.MinValue to double.MaxValue.
        /// </summary>
        public DoubleRange GetRangeByDataTypeName(DataTypeNameSet.DataTypeName name)
        {
            if (!nameToRangeObj.TryGetValue((string)name, out var range))
            {
                return new DoubleRange(double.MinValue, double.MaxValue, true, true);
            }
            return range;
        }
    }
    /// <summary>
    /// A closed, open or half-open interval of doubles, with each end chosen separately as
    /// inclusive or exclusive.
    /// </summary>
    public class DoubleRange
    {
        double _min;
        double _max;
        bool _minInclusive;
        bool _maxInclusive;


        public DoubleRange(double min, double max, bool min_inclusive, bool max_inclusive)
        {
            _min = min;
            _max = max;
            _minInclusive = min_inclusive;
            _maxInclusive = max_inclusive;
        }

        /// <summary>
        /// Values beyond either bound fail first; an exclusive end then rejects a value equal to
        /// it. For example, for (0,100], 100 passes and 0 fails.
        /// </summary>
        public bool IsInRange(double value)
        {
            if (value < _min || value > _max)
            {
                return false;
            }
            if ((!_minInclusive && value == _min) || (!_maxInclusive && value == _max))
            {
                return false;
            }

            return true;
        }

        public string GetRangeString()
        {
            // Uses [ or ( for the lower end and ] or ) for the upper end. double.MinValue and
            // double.MaxValue are written as -inf and inf, so the Cohesion range reads "[0,inf)".
            // Other bounds use the current culture's number format.
            return $"{(_minInclusive ? "[" : "(")}{(_min == Double.MinValue ? "-inf" : _min.ToString())},{(_max == Double.MaxValue ? "inf" : _max.ToString())}{(_maxInclusive ? "]" : ")")}";
        }
    }
}
