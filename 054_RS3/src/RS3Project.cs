/*
 * Holds the state of one staged 3D finite-element geotechnical project and the rules that keep
 * that state consistent. The state includes material and support properties, analysis,
 * groundwater, dynamic and mesh settings, the model graph, cached results, and tool data such as
 * DFN sets and tunnel designs. The constructor builds the settings and the model graph and
 * subscribes the change handlers before the base class initializes properties. Filtered collection
 * views over one shared property library feed the UI. Undo/redo pre-actions and post-actions
 * invalidate the mesh and results, delete dependent nodes and signal overlay tables. The load hook
 * rebuilds runtime-only state such as mesh links, intersections and result availability.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Diagnostics;
using System.Reflection;
using System.ComponentModel;
using System.Collections;
using System.Xml.Linq;
using Xceed.Wpf.Toolkit;
using Color = System.Windows.Media.Color;

using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using devDept.Graphics;

using LORRAVIA;
using LORRAVIA.StageFactors;
using CM2Interop;
using BlockModel;

using Tooler;
using TunnelDesigner;
using DFN3DModel;
using System.Runtime.CompilerServices;

namespace RS3
{
    /// <summary>
    /// Project type that combines the generic CAD project base with staging, undo/redo, property
    /// libraries and tool-data storage. Most members either derive a value from the model graph and
    /// the stage list, or keep the property views and caches in step after an edit, load or save.
    /// </summary>
    public class RS3Project : CAD3DProject, IBoltsPropLibrary, IUndoRedoContainer, ICAD3DStagedProject, IProjectDependency, IExternalValidatedProject, IToolDataHolder
    {
        #region private declarations
        #region UndoRedoManager
        /// <summary>
        /// Operation identifiers for undo/redo. These are const strings, so their values are
        /// compiled into every assembly that uses them, and changing one means rebuilding those
        /// callers.
        /// </summary>
        public const string AddBoltPattern = "AddBoltPattern";
        public const string AddPFPPattern = "AddPFPPattern";
        public const string AddBeamsOp = "AddBeams";
        #endregion //UndoRedoManager

        /// <summary>
        /// Backing field for CurrentModelerVersion. It is static, so every project in the process
        /// shares one value, computed on first access.
        /// </summary>
        private static Version _currentModelerVersion;
        /// <summary>
        /// Per-document settings kept with the project; the constructor sets the settings tab shown
        /// on open to "Units".
        /// </summary>
        public PersistentRS3ProjectData PersistDocData;

        #region Used Properties View Source
        /// <summary>
        /// Built in InitializeUsedPropertyLibrary over the same _propertyLibrary as every other
        /// view; its view becomes the base _usedProperties, which notifyAfterLoad refreshes.
        /// </summary>
        private CollectionViewSource _usedPropertiesViewSource;
        #endregion //Used Properties View Source

        /// <summary>
        /// Tunnel designs keyed by ID; TunnelDesignLibrary casts and copies them into a new list on
        /// every read.
        /// </summary>
        private PropertyList TunnelID2Model; 
        
        //DFN
        private ID2ToolData<DFNSetModel> DFNID2Model; 

        //Analysis
        private SSRProperties _ssrSetting;
        /// <summary>
        /// The settings objects are created once in the constructor and exposed through getter-only
        /// properties; only _meshPreProcessingOptions can be replaced afterwards, through
        /// MeshPreProcessing.
        /// </summary>
        private DynamicProperties _dynamicSetting;
        private AnalysisSettings _analysisSetting;
        private GroundwaterSettings _gwSetting;
        private RS3MeshSettings _meshSetting;
        private MeshPreProcessingOptions _meshPreProcessingOptions;

        /// <summary>
        /// Returned both by GetFunctionLibrary and PropertyFunctions; it supplies the generalized
        /// anisotropic functions and the block-model function that the material checks below look
        /// up by ID.
        /// </summary>
        private RS3FunctionLibrary _propertyFunctions;

        /// <summary>
        /// The constructor sets this to true; outside code changes it through
        /// ResultsHideNoMaterialFlag, which also raises a change notification.
        /// </summary>
        private bool _resultsHideNoMaterialFlag; //false = render in colours and use any value range for colour gradient, true=render in white and assume Value Range = [-1,1]
        #endregion //private declarations

        /// <summary>
        /// Assigned only after base.InitializeProperties has run, so any code reached from that
        /// call sees this field as null.
        /// </summary>
        public readonly ResultsCache CachedResults;

        /// <summary>
        /// Starts as an empty list for every new project instance.
        /// </summary>
        public List<string> ProjectUserDefinedGeosyntheticFiles;
 
        /// <summary>
        /// constructor
        /// </summary>
        public RS3Project(string location, bool tempLoc, bool createDefaultProperties, ILongActionHandler longActionHandler, string tempTitle_ = "")
            : base(location, tempLoc, longActionHandler, tempTitle_)
        {
            // The tool-data containers are created first so they exist before any later setup step
            // can reach them.
            TunnelID2Model = new PropertyList();
            DFNID2Model = new ID2ToolData<DFNSetModel>();
            _resultsHideNoMaterialFlag = true;
            ProjectUserDefinedGeosyntheticFiles = new List<string>();
            // Get-only auto-property, so this constructor is the only place it can be assigned.
            this.ResetDisplacementSetting = new ResetDisplacementsSetting();

            // An empty CleanActionID stands for the state with an empty undo stack, matching what
            // notifyAfterSave writes in that case.
            this.CleanActionID = "";

            // A fresh persistent-data object, so every new document starts from default UI state.
            this.PersistDocData = new PersistentRS3ProjectData();

            // Restore defaults on opening a new doc
            this.PersistDocData.projectSettingsTabOnOpen = "Units"; // Default

            // Shared placeholder properties created before the model graph, which receives this
            // project in its constructor.
            this.excavation_material = new ExcavationMaterial(null);
            this.dummy_prop = new DummyProperty();
            // The model graph gets this project, the long-action handler and new GeometrySettings;
            // the property RS3ModelGraph casts _geomGraph back to this type.
            this._geomGraph = new RS3ModelGraph(this, longActionHandler, new GeometrySettings());
            // Two extended-change handlers follow, one local and one from the base class, so
            // geometry edits reach both the project and the applied-property bookkeeping.
            this.RS3ModelGraph.PropertyChangedExtended += OnGeomExternalChanged;
            this.RS3ModelGraph.PropertyChangedExtended += base.OnGeometryNodeAppliedPropertyChanged;
            // The preview event fires before a change, so interpretation nodes are invalidated
            // before the FE mesh node is replaced.
            this.RS3ModelGraph.PropertyChangePreview += OnPreviewFEMeshNodeChange;
            this.RS3ModelGraph.PropertyChangedExtended += OnFEMeshNodeChanged;


            // Stands in as the undo manager during temporary-geometry operations that have undo
            // disabled (see CurrentUndoRedoManager).
            this.EmptyUndoRedoManager = new UndoRedoManager(this);

            // Only a brand-new project gets the default "Stage 1"; otherwise no stage is added
            // here.
            if (createDefaultProperties)
            {
                // Add in Stage
                RS3Stage s = new RS3Stage("Stage 1");
                this.addStage(s);
            }

            // Subscribed after the default stage is added, so adding "Stage 1" does not raise a
            // NumStages notification.
            this.PreviewStageCollectionChange += OnPreviewStagesChange;
            this.Stages.CollectionChanged += OnStagesChanged;

            // Analysis
            this._analysisSetting = new AnalysisSettings(this.Units);
            // Groundwater settings need this project. Defaults in the analysis units are applied
            // only for new projects, so a loaded project keeps its stored values.
            this._gwSetting = new RS3GroundwaterSettings(this);
            if (createDefaultProperties)
            {
                _gwSetting.restoreDefaults(this._analysisSetting.Units);
            }

            // The remaining settings objects are created with their default constructors whether
            // or not defaults were requested.
            this._ssrSetting = new SSRProperties();
            this._dynamicSetting = new DynamicProperties();
            // The save timer starts at construction time.
            this._lastFileSaveTime = DateTime.Now;
            this._meshSetting = new RS3MeshSettings();
            this._meshPreProcessingOptions = new MeshPreProcessingOptions();

            (this.GWSetting as RS3GroundwaterSettings).PropertyChangedExtended += OnGWSettingMethodChanged;
            // Turning dynamic analysis on or off changes isTimeOn, so the handler re-raises that
            // property.
            this.DynamicSetting.PropertyChangedExtended += OnDynamicSettingEnabledChanged;
            // Field stress defaults, like groundwater defaults, are written only for a new
            // project.
            this.FldStress = new FieldStress();
            if (createDefaultProperties)
            {
                FldStress.restoreDefaults(this._analysisSetting.Units);
            }

            // A new project gets seismic defaults. A loaded one marks the seismic load dormant
            // until notifyAfterLoad sets IsDormant back to false.
            this.SeismicLoad = new RS3SeismicLoading(this);
            if (createDefaultProperties)
            {
                SeismicLoad.restoreDefaults(this._analysisSetting.Units);
            }
            else
            {
                SeismicLoad.IsDormant=true;
            }

            // Runs after every settings object exists. CreateDefaultProperties, if reached from
            // here, reads _analysisSetting.Units and DynamicSetting.is_dynamic_on.
            base.InitializeProperties(createDefaultProperties);

            // The results cache is bound to this fully built project.
            this.CachedResults = new ResultsCache(this);

            _propertyFunctions = new RS3FunctionLibrary();
            // Temporary files go under the shared temporary directory with a trailing backslash.
            // For example "C:\Temp" becomes "C:\Temp\", and a null or empty directory gives just
            // "\".
            string sharedDir = TemporaryPersistence.getTemporaryDirectory();
            TempFiles = new TemporaryFiles((string.IsNullOrEmpty(sharedDir) ? "" : sharedDir) + "\\");
        }

        /// <summary>
        /// The version a project was written with, recorded through SetModelerVerison; it can
        /// differ from CurrentModelerVersion.
        /// </summary>
        public Version ModelerVersion { get; private set; }
        public void SetModelerVerison(Version version)
        {
            ModelerVersion = version;
        }
        /// <summary>
        /// Read lazily from the product version of the executing assembly. That string must parse
        /// as a Version of two to four numeric parts, otherwise the Version constructor throws. The
        /// lazy check has no lock, so two first calls at once may each compute the same value.
        /// </summary>
        public static Version CurrentModelerVersion
        {
            get
            {
                if(_currentModelerVersion == null)
                {
                    _currentModelerVersion = new Version(FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion);
                }
                return _currentModelerVersion;
            }
        }
        /// <summary>
        /// returns the function library
        /// </summary>
        public override FunctionLibrary GetFunctionLibrary()
        {
            return this._propertyFunctions;
        }

        /// <summary>
        /// this function is to back calcuate from model
        /// </summary>
        public int GetYieldedSolidJointCount()
        {
            // The result starts at zero, so a project with no qualifying anisotropic material
            // returns 0.
            int maxJointCount = 0;           
            
            
            // Deferred query: the anisotropic materials are kept only if the model uses them, and
            // nothing runs until the foreach below enumerates it.
            var mats = this.PropertyLibrary.OfType<MaterialData>().Where(mat =>MaterialStrength.IsStrengthEnumAnisotropic(mat.StrengthType)).
                Where(mat => {


                    // With an external boundary, only its volume leaves are checked. A material
                    // counts if it is applied directly, or if it is the base material or a
                    // data-point material of the generalized anisotropic function applied to a
                    // leaf.
                    if (this._geomGraph.External != null)
                    {
                        foreach (GeometryNode bc in this.GeomGraph.getExternalVolumeLeaves())
                            {
                                foreach (PropertyData prop in bc.AppliedProperties.OrderedValues())
                                {
                                    //if intersection solid is EXCAVATE this would cover the material here
                                    if (mat.ID.Equals(prop?.ID))
                                    {
                                        return true;
                                    }

                                    //also check if you have jointed volumes....
                                    if (prop is MaterialData mat_bc_applied && mat_bc_applied.StrengthType == MaterialStrengthType.GENERALIZED_ANISOTROPIC)
                                    {
                                        GeneralizedAnisotropicStrength anisotropic_bc_strength = mat_bc_applied.Strength as GeneralizedAnisotropicStrength;
                                        // The null-conditional lets a null strength through as a
                                        // null ID; get_index_of_function returns -1 when no
                                        // function has that ID, and that case is skipped.
                                        int index_gen = this.PropertyFunctions.get_index_of_function(anisotropic_bc_strength?.SelectedFunctionID);
                                        if (index_gen != -1)
                                        {
                                            GeneralizedAnisotropicStrengthFunction selected_function = this.PropertyFunctions.GeneralizedAnisotropicFunctions[index_gen];
                                            if (selected_function.BaseMaterialID.Equals(mat.ID))
                                            {
                                                return true;
                                            }
                                            if (selected_function.DataPoints.Any(pt => pt.MaterialID.Equals(mat.ID)))
                                            {
                                                return true;
                                            }
                                        }

                                    }
                                }
                            }
                    }

                        // This loop runs whenever no external leaf matched, but its checks only
                        // apply when there is no external boundary. With a boundary it always ends
                        // in false, so only the leaves decide.
                        foreach (GeometryNode gn in this.GeomGraph.GeometryNodeEnumerator)
                    {
                        foreach (PropertyData prop in gn.AppliedProperties.OrderedValues())
                        {
                            if (prop != null)
                            {
                                //Only do this if you don't have an external boundary
                                if (this._geomGraph.External == null)
                                {
                                    // Without an external boundary, every geometry node at every
                                    // stage is checked with the same direct and
                                    // anisotropic-function matches as above.
                                    if (prop is MaterialData mat_applied)
                                    {
                                        if (mat.ID.Equals(mat_applied.ID))
                                        {
                                            return true;
                                        }

                                        //also check if you have jointed volumes....
                                        if (mat_applied.StrengthType == MaterialStrengthType.GENERALIZED_ANISOTROPIC)
                                        {
                                            GeneralizedAnisotropicStrength anisotropic_strength = mat_applied.Strength as GeneralizedAnisotropicStrength;
                                            int index = this.PropertyFunctions.get_index_of_function(anisotropic_strength.SelectedFunctionID);
                                            if (index != -1)
                                            {
                                                GeneralizedAnisotropicStrengthFunction selected_function = this.PropertyFunctions.GeneralizedAnisotropicFunctions[index];
                                                if (selected_function.BaseMaterialID.Equals(mat.ID))
                                                {
                                                    return true;
                                                }
                                                if (selected_function.DataPoints.Any(pt => pt.MaterialID.Equals(mat.ID)))
                                                {
                                                    return true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // A material reached here is not referenced by any node in the model and is
                    // dropped from the count.
                    return false;
                });

            foreach (MaterialData mat in mats)
            {
                // The cast requires every strength that passed the anisotropic filter to implement
                // IMultiYieldGeneralSurfaceStrength, otherwise it throws InvalidCastException.
                List<GeneralizedAnisotropicPoint> yieldGeneralSurfaceJoints = ((IMultiYieldGeneralSurfaceStrength)mat.Strength).multiYieldGeneralSurfaceJoints;
                if(yieldGeneralSurfaceJoints != null)
                {
                    // The largest joint list wins: used materials with 3 and 5 joints give 5.
                    // Materials whose list is null are skipped.
                    maxJointCount = Math.Max(maxJointCount, yieldGeneralSurfaceJoints.Count);
                }
            }

            return maxJointCount;
        }
        #region Methods

        public override void notifyAfterSave()
        {
            base.notifyAfterSave();
            // After a save, CleanActionID records the ID of the action on top of the undo stack,
            // so the saved state can be recognised later by that action.
            int count = this.UndoRedoManager.UndoStack.Count;
            if (count == 0)
            {
                this.CleanActionID = "";
            }
            else
            {
                this.CleanActionID = this.UndoRedoManager.UndoStack[count - 1].ID;
            }
        }

        public override void notifyAfterLoad(out string log)
        {
            // The base load runs first and fills log; the steps below only append to it.
            base.notifyAfterLoad(out log);
            // Ends the dormancy the constructor set for loaded projects.
            this.SeismicLoad.IsDormant = false;
            // The used-properties filter scans the geometry graph, so it is re-run now that the
            // loaded graph is in place.
            base._usedProperties.Refresh();

            foreach (MaterialData prop in MaterialsLibrary)
            {
                // Every material's Generalized Hoek-Brown entry is fetched whatever its active
                // strength type, and its ERM is recomputed from the intact compressive strength in
                // the current units.
                var strength = (GeneralizedHoekBrownStrength)prop.Strengths[MaterialStrengthType.GENERALIZED_HOEK_BROWN];
                strength.GsiParameters.updateERM(strength.IntactCompressiveStrengthValue, this.AnalysisSetting.Units);

                // For anisotropic materials, the function object is relinked from the library by
                // its stored ID. If the ID is not found, the current link is left unchanged.
                GeneralizedAnisotropicStrength anisotropic_bc_strength = prop.Strength as GeneralizedAnisotropicStrength;
                if (anisotropic_bc_strength != null)
                {
                    int index = this.PropertyFunctions.get_index_of_function(anisotropic_bc_strength.SelectedFunctionID);
                    if (index != -1)
                    {
                        GeneralizedAnisotropicStrengthFunction selected_function = this.PropertyFunctions.GeneralizedAnisotropicFunctions[index];
                        anisotropic_bc_strength.AnisotropicFunction = selected_function;
                    }
                }
                else if (this.PropertyFunctions.BlockModelFunction.ContainsBlocks)
                {
                    if (prop.Strength is GeneralizedHoekBrownStrength gh)
                    {
                        gh.setResidualToPeak = false;
                    }
                    else if (prop.Strength is MohrCoulombStrength mc)
                    {
                        mc.setResidualToPeak = false;
                    }
                }
            }

            // Subentities of every geometry node are made active again after loading.
            foreach (GeometryNode node in this.GeomGraph.GeometryNodeEnumerator)
            {
                node.SetSubEntityDormant(false);
            }
            // Boreholes are bounded by the external volume, which may be null in a project without
            // one.
            this.RS3ModelGraph.BoreholeContainer.setBoundingVolume(this.RS3ModelGraph.External);

            // The external shell is read once and passed to every query node below.
            Mesh extShell = this.RS3ModelGraph.ExternalShell;
            IMesh3D msh = null;
            if (RS3ModelGraph.FEMeshNode != null)
            {
                msh = RS3ModelGraph.FEMeshNode.Msh; // pass it down
            }

            if (msh != null)
            {
                var runtime_mesh = msh;

                // The discharge-section lookup is rebuilt only when elements exist but the map is
                // missing. Solid joint stage-2 elements are rebuilt whenever a jointer is present.
                if (runtime_mesh.DischargeElements != null && runtime_mesh.DischargeElements.DischargeSectionUID_To_DischargeSectionElements == null)
                    runtime_mesh.DischargeElements.createAndStoreDischargeSectionElements();

                if (runtime_mesh.SolidJointer != null)
                    runtime_mesh.SolidJointer.ConstructStage2JElements();
            }
            else if (msh == null || msh.IsEmpty())
            {
                this.RS3ModelGraph?.clearImprinted();
            }

            // Mesh entities are stored in the results cache, and any message from that step is
            // appended to the load log.
            CachedResults.storeMeshEntities(out string stoering_mesh_log);
            if (!string.IsNullOrEmpty(stoering_mesh_log))
            {
                log += stoering_mesh_log;
            }

            // Signals the long-action handler between the heavy steps so the long-running load is
            // reported as still active.
            this.LongActionHandler.KeepAlive(1000);

            // Query nodes are intersected with the shell and the mesh; the third argument says
            // whether an FE mesh node exists, even if its mesh is null.
            foreach (QueryNode queryNode in this.GeomGraph.GeometryNodeEnumerator.OfType<QueryNode>())
            {
                queryNode.SetIntersectedGeometry(extShell, msh, RS3ModelGraph.FEMeshNode != null);
            }

            this.LongActionHandler.KeepAlive(1000);

            // Regions of interest are intersected with the mesh alone, which may be null here.
            foreach (RegionOfInterestNode region in this.GeomGraph.GeometryNodeEnumerator.OfType<RegionOfInterestNode>())
            {
                region.SetIntersectedGeometry(msh);
            }

            this.LongActionHandler.KeepAlive(1000);

            // Check if any results are available and also store the data required to access results from the results cache 
            CheckResultsAvailability();
            // Result availability is set by the call above, and the notification flag copies it so
            // the UI reports results present at load.
            ResultsNotificationFlag = ResultsAvailable;

            this.LongActionHandler.KeepAlive(1000);
        }


        /// <summary>
        /// Handle extra things that could throw errors
        /// </summary>
        public bool HasProblematicNodes(out string log)
        {
            // Starts empty so callers always get a string, even when no node is flagged.
            log = "";

            // A node is flagged only if it is a load geometry node whose parent load operation
            // applies a ponded-water load in a mode other than Surface. Missing application
            // parameters leave the node unflagged. The query is deferred and is evaluated again
            // for Any and for the foreach.
            IEnumerable<GeometryNode> probNodes = this.RS3ModelGraph.GeometryNodeEnumerator.Where(n => 
            { 
                 if (n is LoadGeometryNode && (n.ParentOperation as LoadOperationNode) != null)
                    {
                        var load_op_node = (n.ParentOperation as LoadOperationNode);
                        if (load_op_node.AppliedProperty is LoadConditions load_condition)
                        {
                            if (load_condition.LoadTypeIndex == LoadConditions.LoadType.PONDED_WATER && load_op_node.bc_application_parameters != null)
                            {
                                return load_op_node.bc_application_parameters.mode != BCGeometryApplicationMode.Surface;
                            }
                        }
                    }
                    return false;
                }
            );
            
            if (probNodes.Any())
            {
                // Example output: the header, a blank line, "Please remove nodes:", one
                // tab-indented line per node name, then a pointer to the loading menu. The method
                // returns true.
                log = "This RS3 project contains undefined ponded water node(s)." + System.Environment.NewLine +System.Environment.NewLine + "Please remove nodes:" + System.Environment.NewLine;
                foreach (GeometryNode node in probNodes)
                {
                    log += "\t" + node.Name + System.Environment.NewLine;
                }
                log += "Define ponded water loads using Loading > Add loads to selected ...";
                return true;
            }
            return false;
        }

        /// <summary>
        /// Handle fixes to properties
        /// </summary>
        public bool HasProblematicProperties(out string log)
        {
            
            // log stays empty when no material needs adjusting and the PWP check reports nothing.
            log = "";
            // Receives the porosity check message, which this method does not use.
            string theLog;
            // Entries after the first are stored with a leading ", ", so plain concatenation below
            // gives "Material 1, Material 2".
            List<string> mat_water_content = new List<string>();
            foreach (MaterialData property in MaterialsLibrary)
            {
                HydraulicData hydro = property?.Hydraulic;
                if (hydro != null)
                {
                    // Only materials that use water content or degree of saturation, with water
                    // content as the input type, are checked against porosity.
                    if (hydro.IsWaterContentOrDegOfSaturation() && hydro.WCInput == HydraulicData.WCInputType.WATERCONTENT)
                    {
                        // A failed porosity check records the name and then changes the material
                        // by capping its water content at its porosity, so calling this method
                        // edits data.
                        if (!hydro.IsPorosityOK(out theLog))
                        {
                            mat_water_content.Add($"{(mat_water_content.Any() ? ", " : "")}{property.Name}");
                            hydro.CapWaterContentToPorosity();
                        }
                    }
                }
            }
            if (mat_water_content.Any())
            {
                // Each block of the log starts with the literal "<WARNING>" marker.
                log += $"<WARNING>";
                foreach (string mat in mat_water_content)
                {
                    log += $"{mat}";
                }
                log += System.Environment.NewLine;
                // The verb agrees with the count: one material gives "has", two or more give
                // "have".
                log += $"{(mat_water_content.Count > 1 ? "have" : "has")} Water Content > Porosity, so " +
                            $"the Water Content values are adjusted to match with Porosity." + System.Environment.NewLine;
            }
            // The PWP correction report is appended as its own "<WARNING>" block after the
            // water-content block.
            if (IsUseMaxNegativePWPCorrected(out string pwp_log))
            {
                log += $"<WARNING>";
                log += pwp_log;
            }

            // True when either check produced text.
            return !string.IsNullOrEmpty(log);
        }

        public bool IsUseMaxNegativePWPCorrected(out string log)
        {
            // Starts empty; each affected material name is appended, with ", " before all but the
            // first.
            log = "";
            foreach(MaterialData m in MaterialsLibrary)
            {
                // The per-strength method decides whether the setting was corrected; this loop
                // only collects the names.
                if(m.Strength.IsUseMaxNegativePWPCorrected())
                {
                    log += (string.IsNullOrEmpty(log)? "" : ", ") + m.Name;
                }
            }
            if(!string.IsNullOrEmpty(log))
            {
                // Example: two affected materials give "Material 1, Material 2 had Use Maximum
                // Negative PWP corrected."
                log += " had Use Maximum Negative PWP corrected."; 
            }
            return !string.IsNullOrEmpty(log);  
        }

        public override void SignalOverlayTableUpdates()
        {
            // Raises all six overlay change notifications, one per support or material table,
            // using the static names below as property names.
            SignalMaterialOverlayTableUpdate();
            SignalBoltOverlayTableUpdate();
            SignalJointOverlayTableUpdate();
            SignalLinerOverlayTableUpdate(); 
            SignalPileForepoleOverlayTableUpdate();
            SignalBeamOverlayTableUpdate();
        }

        public void SignalBoltOverlayTableUpdate()
        {
            // Each Signal method raises a property-change notification whose name is the matching
            // static string, so listeners must compare against those same strings.
            RaisePropertyChanged(BoltOverlayUpdate);
        }

        public void SignalMaterialOverlayTableUpdate()
        {
            RaisePropertyChanged(MaterialOverlayUpdate);
        }

        public void SignalLinerOverlayTableUpdate()
        {
            RaisePropertyChanged(LinerOverlayUpdate);
        }

        public void SignalPileForepoleOverlayTableUpdate()
        {
            RaisePropertyChanged(PileForepoleOverlayUpdate);
        }
        public void SignalBeamOverlayTableUpdate()
        {
            RaisePropertyChanged(BeamOverlayUpdate);
        }
        public void SignalJointOverlayTableUpdate()
        {
            RaisePropertyChanged(JointOverlayUpdate);
        }



        /// <summary>
        /// Property-change names for the overlay signals; they are static fields, not constants.
        /// </summary>
        public static string MaterialOverlayUpdate = "MaterialOverlayUpdate";
        public static string BoltOverlayUpdate = "BoltOverlayUpdate";
        public static string LinerOverlayUpdate = "LinerOverlayUpdate";
        public static string PileForepoleOverlayUpdate = "PileForepoleOverlayUpdate";
        public static string BeamOverlayUpdate = "BeamOverlayUpdate";
        public static string JointOverlayUpdate = "JointOverlayUpdate";


        public double GetElevationForLocation(Point3D l)
        {
            //-1*grav will give you the vertical direction - no matter where it is rotated - this is consistent with the other function
            Vector3D gravity = -1 * new Vector3D(this.AnalysisSetting.GravityDirection.X, this.AnalysisSetting.GravityDirection.Y, this.AnalysisSetting.GravityDirection.Z);

            // Example: gravity (0,0,-1) and point (5,2,10) give 10. A gravity vector that is not
            // unit length scales the result by its length.
            return Vector3D.Dot(l, gravity); // plane projection would be weird in this context
        }
        #endregion //Methods
        #region ID2Props




        /// <summary>
        /// Cast of the base graph field. The constructor always stores an RS3ModelGraph there, so
        /// this does not return null after construction.
        /// </summary>
        public RS3ModelGraph RS3ModelGraph
        {
            get
            {
                return this._geomGraph as RS3ModelGraph;
            }
        }

        /// <summary>
        /// when temporary geometry is active, the temporary Undo Redo manager should be used.
        /// when temporary geometry isn't active, use the normal Undo Redo Manager.
        /// when a temporary geoemtry operation is happening, do nothing for undo / redo actions
        /// </summary>
        public UndoRedoManager EmptyUndoRedoManager { get; protected set; }
        /// <summary>
        /// Any ActiveOperation value other than the literal "Idle" counts as a temporary-geometry
        /// operation.
        /// </summary>
        public override UndoRedoManager CurrentUndoRedoManager
        {
            get
            {
                // Outside temporary geometry, the project's main undo manager is used.
                if(this.ActiveOperation == "Idle")
                {
                    return UndoRedoManager;
                }
                if(DisableUndoRedoForTempGeomOperation)
                {
                    return this.EmptyUndoRedoManager;
                }
                // During a temporary-geometry operation with undo enabled, the temporary
                // geometry's own manager records the actions.
                return this.RS3ModelGraph.TemporaryGeom.UndoRedoManager;
            }
        }

        public override void AddPreActions(UndoableAction action)
        {
            // Pre-actions are added only when the action declares both a "Mesh" and a "Results"
            // flag; an action without either key gets none.
            if (!action.Affects.ContainsKey("Mesh") || !action.Affects.ContainsKey("Results"))
            {
                return;
            }

            //Delete Mesh
            if (action.Affects.ContainsKey("Mesh") && action.Affects["Mesh"])
            {
                if (this.RS3ModelGraph.External != null)
                {
                    if (this.RS3ModelGraph.FEMeshNode != null)
                    {
                        MeshGeometryNode msh = this.RS3ModelGraph.FEMeshNode;
                        // The path is built by plain concatenation: DefaultFileDir + "_tmp_" + UID
                        // + ".rs3dmesh", so UID "abc" gives "<dir>_tmp_abc.rs3dmesh"; no separator
                        // is added here.
                        string fileName = this.TempFiles.DefaultFileDir + "_tmp_" + msh.UID + ".rs3dmesh";

                        action.PreActions.Add(new DeleteMeshAction(this, msh.ParentOperation as MeshOperationNode, fileName));
                    }
                }
            }

            #region delete associated CP NOde
            //Delete contour trace node if the stress grid box node is being deleted.
            List<StressGridBoxFieldPointNode> stress_grid_box_to_be_del = new List<StressGridBoxFieldPointNode>();
            //single selected nodes
            if (action is DeleteNodeAction current_deletion_action)
            {
                // A single-node deletion contributes its node if it is a stress grid box.
                if (current_deletion_action.NodeToDelete is StressGridBoxFieldPointNode node)
                {
                    stress_grid_box_to_be_del.Add(node);
                }
            }
            //multi selected nodes
            if (action is DeleteMultipleNodesAction multi_deletion_action)
            {
                // A multi-node deletion contributes every stress grid box among its nodes.
                foreach (CAD3DNode node in multi_deletion_action.DeletedNodes)
                {
                    if (node is StressGridBoxFieldPointNode)
                    {
                        stress_grid_box_to_be_del.Add((StressGridBoxFieldPointNode)node);
                    }
                }
            }
            
            // For each deleted grid box that is also a region of interest, the contour planes
            // attached to it are deleted in one extra pre-action, so no contour plane keeps a link
            // to a removed grid.
            if (stress_grid_box_to_be_del.Any())
            {
                foreach(CAD3DNode boxfp_node in stress_grid_box_to_be_del)
                {
                    if (boxfp_node is RegionOfInterestNode region)
                    {
                        List<CAD3DNode> cp_to_be_del = new List<CAD3DNode>();
                        // The type test in Where makes the later ContourPlaneNode cast always
                        // succeed.
                        var cp_type_support_planes = this.GeomGraph.GeometryNodeEnumerator.Where(n => n is ContourPlaneNode).ToList().Cast<CAD3DNode>();
                        foreach (CAD3DNode sp_node in cp_type_support_planes)
                        {
                            ContourPlaneNode cp_node = sp_node as ContourPlaneNode;
                            // Contour planes are matched to the grid box through the UID stored in
                            // their plane data.
                            if (cp_node.PlaneData.AttachedStressGridNodeUID == boxfp_node.UID)
                            {
                                cp_to_be_del.Add(cp_node);
                            }
                        }
                        if (cp_to_be_del.Any())
                        {
                            // One DeleteMultipleNodesAction per grid box, added only when that box
                            // has attached contour planes.
                            action.PreActions.Add(new DeleteMultipleNodesAction(this, cp_to_be_del));
                        }                       
                    }

                }
            }
            #endregion
        }

        public override void DoPreActions(UndoableAction action)
        {
            // The external shell is invalidated for every action, before the check below that can
            // return early.
            this.GeomGraph?.InvalidateExternalShell(action);

            //results invalidation is before subclass history , but after base class history
            if (!action.Affects.ContainsKey("Mesh") || !action.Affects.ContainsKey("Results"))
            {
                return;
            }
            // A mesh change counts only if the action flags it and a mesh exists under an external
            // boundary; compute validity is then marked INVALID.
            bool meshChanged = false;
            if (action.Affects.ContainsKey("Mesh") && action.Affects["Mesh"] && this.RS3ModelGraph.External != null && this.RS3ModelGraph.FEMeshNode != null)
            {
                meshChanged = true;
                this.UndoRedoManager.setIsComputeValid(UndoRedoManager.eComputeValid.INVALID);
            }

            // A mesh change or a flagged results change invalidates interpretation nodes and the
            // jointed mesh, clears the cached results, and marks compute as invalid.
            if(meshChanged || (action.Affects.ContainsKey("Results") && action.Affects["Results"]))
            {
                this.RS3ModelGraph.invalidateInterpretNodes();
                this.RS3ModelGraph.InvalidateJointedMesh();
                this.CachedResults.clearResults();

                this.UndoRedoManager.setIsComputeValid(UndoRedoManager.eComputeValid.INVALID);
            }
            
        }

        public override void DoPostActions(UndoableAction action)
        {
            // A null action is ignored; nothing is remapped or signalled.
            if (action == null)
                return;
            bool meshChanged;
            // External piece faces are remapped only when the "Mesh" flag is present and true.
            if (action.Affects.TryGetValue("Mesh", out meshChanged))
            {
                if (meshChanged)
                {
                    // set the external piece faces
                    CAD3DGraphExtension.MapFacesOnExternalPieces(GeomGraph);
                }
            }

            // Each overlay flag set to true raises its table signal; a missing key means no signal
            // for that table.
            if (action.Affects.ContainsKey(CAD3DProject.AFFECTS_MATERIAL_OVERLAY) && action.Affects[CAD3DProject.AFFECTS_MATERIAL_OVERLAY])
            {
                SignalMaterialOverlayTableUpdate();
            }
            if (action.Affects.ContainsKey(AFFECTS_BOLT_OVERLAY) && action.Affects[AFFECTS_BOLT_OVERLAY])
            {
                SignalBoltOverlayTableUpdate();
            }
            if (action.Affects.ContainsKey(AFFECTS_LINER_OVERLAY) && action.Affects[AFFECTS_LINER_OVERLAY])
            {
                SignalLinerOverlayTableUpdate();
            }
            if (action.Affects.ContainsKey(AFFECTS_PFP_OVERLAY) && action.Affects[AFFECTS_PFP_OVERLAY])
            {
                SignalPileForepoleOverlayTableUpdate();
            }
            if (action.Affects.ContainsKey(AFFECTS_BEAM_OVERLAY) && action.Affects[AFFECTS_BEAM_OVERLAY])
            {
                SignalBeamOverlayTableUpdate();
            }
            if (action.Affects.ContainsKey(AFFECTS_JOINT_OVERLAY) && action.Affects[AFFECTS_JOINT_OVERLAY])
            {
                SignalJointOverlayTableUpdate();
            }

            //handle subclass history postprocessing
            TryInheritForAllDerivedNodes();
        }


        #region Roles

        public override List<string> GetApplicableRoles()
        {
            // The applicable roles are construction, excavation and the literal "Geology".
            return new List<string>() { CAD3DGraph.CONSTRUCTION_ROLE, CAD3DGraph.EXCAVATION_ROLE, "Geology" };
        }

        public override List<string> GetApplicableCuttingPlaneSpecialLayers()
        {
            // Cutting planes may use the anisotropic-surface and water-surface special layers.
            return new List<string>() { CAD3DGraph.ANISOTROPICSURFACE_ROLE, CAD3DGraph.WATERSURFACE_ROLE };
        }
        #endregion


        public void OnPreviewFEMeshNodeChange(object sender, PropertyChangedExtendedEventArgs args)
        {
            // Invalidates interpretation nodes when the FE mesh node is about to change, before
            // listeners see the new mesh.
            if (args.Properties.ContainsKey("FEMeshNode"))
            {
                this.RS3ModelGraph.invalidateInterpretNodes();
            }
        }

        public void OnFEMeshNodeChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            var changed = args.Properties.ContainsKey("FEMeshNode");
        }
        #endregion //Methods

        #region Properties

        public void ChangePropertyUnits(Units oldUnit, Units newUnit)
        {
            // Converts stored values from the old units to the new units for materials, bolts,
            // liner layers, interfaces, beams and piles, plus the field stress. Other property
            // kinds are left unchanged.
            foreach (PropertyData data in PropertyLibrary)
            {
                if (data is MaterialData || data is RS3BoltData || data is LinerLayerData || data is InterfaceData || data is BeamData ||
                    data is PFPData)
                {
                    data.ConvertToUnit(oldUnit, newUnit);
                }
            }

            FldStress.ConvertToUnit(oldUnit, newUnit);
        }

        public void ChangePropertyUnits(Units newUnit)
        {
            // Unlike the two-unit overload, this one resets properties to their defaults in the
            // new units instead of converting them; materials also pick up the current dynamic
            // flag.
            foreach (PropertyData data in PropertyLibrary)
            {
                if (data is MaterialData)
                {
                    ((MaterialData)data).restoreDefaults(newUnit);
                    ((MaterialData)data).UseDynamic = this.DynamicSetting.is_dynamic_on;
                }
                else if (data is RS3BoltData)
                {
                    ((RS3BoltData)data).restoreDefaults(newUnit);
                }
                else if (data is LinerLayerData)
                {
                    ((LinerLayerData)data).restoreDefaults(newUnit);
                }
                else if (data is InterfaceData)
                {
                    ((InterfaceData)data).restoreDefaults(newUnit);
                }
                else if (data is BeamData)
                {
                    ((BeamData)data).restoreDefaults(newUnit);
                }
                else if (data is PFPData)
                {
                    ((PFPData)data).restoreDefaults(newUnit);
                }
            }
            // SSR settings are reset, and only the unit-dependent part of the field stress is
            // reset.
            this.SSRSetting.restoreDefaults();
            this.FldStress.restoreDefaults_unitDependentValues(newUnit);
        }

        public bool isHydraulicCustomModel_Mv_And_WaterContentTable_used()
        {
            // True only for a transient groundwater analysis with an uncoupled stress analysis.
            return this.GWSetting.Method == GWMethod.GW_TRANSIENT &&
                this.AnalysisSetting.Method == AnalysisSettings.AnalysisMethod.UNCOUPLED;
        }
        public bool IsWaterContent()
        {
            // True for transient groundwater with coupled Biot analysis, and for steady-state
            // groundwater whatever the analysis method. Transient with uncoupled analysis returns
            // false.
            return (this.GWSetting.Method == GWMethod.GW_TRANSIENT && this.AnalysisSetting.Method == AnalysisSettings.AnalysisMethod.COUPLED_BIOT) ||
                    this.GWSetting.Method == GWMethod.GW_STEADYSTATE;
        }

        /// <summary>
        /// helper to get the active PhreaticCondition.  may return null.
        /// </summary>
        public PhreaticCondition GetPhreaticCondition(LORRAVIA.GeometryNode gn, LORRAVIA.Stage s)
        {
            #region get_phreatic_surface_from_initial_setting
            // Local function, so its nested helpers can share gn, s, mat and first_stage without
            // passing them.
            PhreaticCondition get_phreatic_surface_from_initial_setting(GeometryNode gn, Stage s)
            {
                // Returns null for missing inputs, the BEFORE_FIRST marker stage, a project with
                // no stages, or missing groundwater settings.
                if (gn?.AppliedProperties == null || s == null || s == Stage.BEFORE_FIRST || this.Stages == null || !this.Stages.Any() ||
                    this.GWSetting == null)
                {
                    return null;
                }
                // Only a material applied to the node at that stage can supply a phreatic
                // condition; any other property gives null.
                PropertyData prop = gn.AppliedProperties[s];
                MaterialData mat = prop as MaterialData;

                if (mat == null)
                {
                    return null;
                }

                // The first stage is where initial water always applies (see the _from_wo helper).
                LORRAVIA.Stage first_stage = this.Stages.First();
                #region PhreaticCondition_return_method_section

                PhreaticCondition ret = null;

                // Groundwater methods not listed in the switch, such as GW_NONE, leave ret as
                // null.
                switch (this.GWSetting.Method)
                {
                    
                    // Surfaces method: use the material's stage-factor condition if one is found,
                    // otherwise the material's own phreatic condition, then drop a PWP
                    // interpolation surface.
                    case GWMethod.GW_SURFACES:
                        
                        if (!get_phreatic_surface_at_current_stage_from_wp(out ret))
                        {
                            ret = mat.Hydraulic?.Phreatic;
                        }

                        //override the return condition if the stage has initial water condition which transfer the steady state stage to a PWP stage
                        ret = override_if_steady_state_with_initial_water_condition(ret);

                        break;
                    case GWMethod.GW_STEADYSTATE:
                        // Steady state returns the initial-water condition directly, without the
                        // PWP override.
                        return get_phreatic_surface_at_current_stage_from_wo(s);

                    case GWMethod.GW_TRANSIENT:
                        // Transient starts from the initial-water condition. When groundwater
                        // methods vary by stage and this stage uses surfaces, a stage-factor
                        // condition replaces it, and the PWP override applies.
                        ret = get_phreatic_surface_at_current_stage_from_wo(s);

                        if (GWSetting.PWPMethodByStage && RS3Stage.GetGWMethod(s) == GWMethod.GW_SURFACES)
                        {
                            if (get_phreatic_surface_at_current_stage_from_wp(out PhreaticCondition condition))
                            {
                                ret = condition;
                            }

                            //override the return condition if the stage has initial water condition which transfer the steady state stage to a PWP stage
                            ret = override_if_steady_state_with_initial_water_condition(ret);

                        }

                        break;
                }
                #endregion
                return ret;

                //stages: stage 1 steady state; stage 2 transient with no geometry, stage 3 transient with material
                bool get_phreatic_surface_at_current_stage_from_wp(out PhreaticCondition condition)
                {
                    // False when the material has groundwater stage factors turned off or has none
                    // at all.
                    condition = null;
                    
                    if (!mat.UseGWStageFactors || mat.StageFactors == null)
                    {
                        return false;
                    }
                    MaterialStageFactors sf;

                    //if the material has stage factor for current stage then set it 
                    if (mat.StageFactors.TryGetValue(s, out sf))
                    {
                        // An entry exactly at this stage wins, even if its condition is null, in
                        // which case the method returns false.
                        condition = sf.PhreaticCondition;
                    }
                    else //otherwise get last specified water input...  before....
                    {
                        // Otherwise the last entry at a stage earlier than s is used. For entries
                        // at stages 1 and 3, a query at stage 2 uses stage 1 and a query at stage
                        // 4 uses stage 3. With no earlier entry, sf stays null.
                        foreach (var pair in mat.StageFactors.OrderedStageValues())
                        {
                            if (!this.lessThan(pair.Key, s))
                            {
                                break;
                            }

                            sf = pair.Value;

                        }
                        condition = sf?.PhreaticCondition;
                    }
                    return condition != null;
                }

                // Initial water applies only when the material enables it, and then only at the
                // first stage or at a stage where the node's material changed.
                PhreaticCondition get_phreatic_surface_at_current_stage_from_wo(Stage stage)
                {
                    var hydraulic_initial_condition = mat.Hydraulic;
                    if (hydraulic_initial_condition == null || !hydraulic_initial_condition.apply_initial_water)
                    {
                        return null;
                    }
                    // Example: the same material in stages 1 and 2 gives a condition at stage 1
                    // and null at stage 2.
                    if (stage != first_stage && !HasMaterialChanged(gn, stage, this))
                    {
                        return null;
                    }
                    return hydraulic_initial_condition.Phreatic;
                    
                }

                // if the initial water condition is PWP, then the stage become a transience stage and have PWP as the default water condition in this staget. 
                PhreaticCondition override_if_steady_state_with_initial_water_condition(PhreaticCondition condition)
                {
                    // Only a PWP interpolation surface is replaced by null; any other condition,
                    // including null, is returned unchanged.
                    if (condition?.Type != PhreaticCondition.WaterType.PWP_INTERPOLATION_SURFACE)
                    {
                        return condition;
                    }
                    return null;
                }
            }
            #endregion
            return get_phreatic_surface_from_initial_setting(gn, s);
        }


        #region Material Overlay methods ... code to check if material used in entire project and within a particular stage





        /// <summary>
        /// It is used to determine if a material has been assigned at a particular stage s
        /// </summary>
        /// <returns>true if used , false if indavlid propId or not used!</returns>
        public override bool IsMaterialUsed(PropertyData prop, Stage s)
        {

            //Go through each node and check for given stage s if prop was used 
            foreach (var gn in this.GeomGraph.GeometryNodeEnumerator)
            {
                // Compares the applied property by reference at stage s and returns at the first
                // node that uses it.
                if (gn.AppliedProperties[s] == prop)
                {
                    return true;
                }
            }
            return false;
        }

        public static bool HasMaterialChanged(LORRAVIA.GeometryNode gn, LORRAVIA.Stage s, LORRAVIA.IStagedProject project)
        {

            // handle beginning condition
            Stage init = project.Stages.First();
            // The first stage always counts as a change, since it has no previous stage.
            if (s == init)
                return true;

            // get materials for a certain stage
            StageDictionary<PropertyData> dict = gn.AppliedProperties;
            // Compares the properties applied to the node at s and at the stage before it.
            Stage prev = project.previous(s);
            PropertyData curProp = dict[s];
            PropertyData prevProp = dict[prev];
            // No property and the excavated-material placeholder both count as "no material".
            bool init_me_null = (curProp == null || curProp == project.ExcavatedMaterialOb());
            bool init_pr_null = (prevProp == null || prevProp == project.ExcavatedMaterialOb());

            // The four cases: none then some is a change; none then none is not; some then none is
            // a change; some then some is a change only if the material IDs differ.
            if (init_pr_null && !init_me_null) // if the previous one is null, material changed
                return true;

            if (init_pr_null && init_me_null) // both null, material doesnt' change
                return false;

            if (!init_pr_null && init_me_null) // previous is not null and this one is
                return true;

            // By here both sides hold a property, and they are compared through their MaterialData
            // IDs.
            MaterialData me = curProp as MaterialData;
            MaterialData pr = prevProp as MaterialData;

            if (me.ID != pr.ID) // both not null, different - material changed
                return true;

            return false;
        }

        /// <summary>
        /// determine if the phrc has been changed, accounting for diamond opereations
        /// </summary>
        public bool HasPhreaticConditionChanged(LORRAVIA.GeometryNode gn, LORRAVIA.Stage s)
        {
            // handle beginning condition
            Stage init = this.Stages.First();
            // The first stage always counts as a change, as in HasMaterialChanged.
            if (s == init)
                return true;

            // get materials for a certain stage
            StageDictionary<PropertyData> dict = gn.AppliedProperties;
            Stage prev = this.previous(s);

            // Both conditions come from GetPhreaticCondition, so they follow the same groundwater
            // method rules and stage-factor fallback.
            PhreaticCondition curStagePhrc = this.GetPhreaticCondition(gn, s);
            PhreaticCondition prevStagePhrc = this.GetPhreaticCondition(gn, prev);

            // Null at both stages means no change. A null on one side only means a change.
            if (prevStagePhrc == null && curStagePhrc == null)
                return false;

            if (prevStagePhrc == null && curStagePhrc != null) // if the previous one is null, material changed
                return true;

            if (prevStagePhrc != null && curStagePhrc == null) // if the previous one is null, material changed
                return true;

            // Two non-null conditions are compared by UID rather than by reference.
            if (prevStagePhrc.UID != curStagePhrc.UID) // both not null, different - material changed
                return true;

            return false;
        }
        #endregion

        #endregion //Properties

        #region Properties
        public override bool AddPropertyData(PropertyData data)
        {
            bool result = false;
            // A property whose ID is already in the library is rejected, and the method returns
            // false with nothing changed.
            if (!this._propertyLibrary.Contains(data.ID))
            {
                // The first material ever added becomes the graph's default property.
                if(this.PropertyLibrary.OfType<MaterialData>().Count() == 0)
                {
                    if(data is MaterialData)
                    {
                        this.RS3ModelGraph.DefaultPropertyData = data;
                    }
                }
                else
                {
                    // Later materials replace the default only if the current default is not a
                    // material or is the derived "Derive" material. A normal default material
                    // stays in place.
                    MaterialData default_prop = this.RS3ModelGraph.GetCurrentDefaultProperty() as MaterialData;
                    if (default_prop == null || default_prop.isDerivedMaterial)
                    {
                        if(data is MaterialData)
                        {
                            this.RS3ModelGraph.DefaultPropertyData = data;
                        }                        
                    }
                }
                
                // After the add, the library change is raised with the same object as old and new
                // value, and every filtered view is refreshed so the new entry appears.
                _propertyLibrary.Add(data);
                RaisePropertyChanged("PropertyLibrary", _propertyLibrary, _propertyLibrary);
                RefreshAllPropertyLibraries();
                result = true;
            }
            return result;
        }

        public override bool FlushPropertyData()
        {
            List<PropertyData> derivedMatToDel = new List<PropertyData>();
            // Marks every non-derived material, bolt, load condition and interface for removal.
            // The derived material and all other kinds, such as liners, beams and displacements,
            // stay.
            foreach (PropertyData data in _propertyLibrary)            
            {
                if ((data is MaterialData && !(data as MaterialData).isDerivedMaterial) || data is RS3BoltData || data is RS3LoadConditions || data is InterfaceData)
                {
                    derivedMatToDel.Add(data);
                }
            }

            // Removal is a second pass so the library is not modified while it is being
            // enumerated.
            foreach(PropertyData derived in derivedMatToDel)
            {
                _propertyLibrary.Remove(derived);
            }

            RaisePropertyChanged("PropertyLibrary", _propertyLibrary, _propertyLibrary);
            RefreshAllPropertyLibraries();
            return true;
        }

        public override List<PropertyData> GetPropertyList()
        {
            // Built from the filtered views in the order materials, bolts, liners, piles, beams,
            // interfaces. Since the materials view hides derived materials, they are not in this
            // list.
            List<PropertyData> propList = MaterialsLibrary.Cast<PropertyData>().ToList()
                .Concat(BoltPropsLibrary.Cast<PropertyData>().ToList())
                .Concat(LinerLibrary.Cast<PropertyData>().ToList())
                .Concat(PFPPropsLibrary.Cast<PropertyData>().ToList())
                .Concat(BeamPropsLibrary.Cast<PropertyData>().ToList())
                .Concat(InterfaceLibrary.Cast<PropertyData>().ToList()).ToList();

            return propList;
        }

        public override bool RemovePropertyData(PropertyData data)
        {
            // If the removed property was the default, the first non-derived material becomes the
            // new default, or null if there is none.
            bool removed = base.RemovePropertyData(data);
            if(removed && this.GeomGraph.GetCurrentDefaultProperty() != null && data.ID == this.GeomGraph.GetCurrentDefaultProperty().ID)
            {
                this.GeomGraph.DefaultPropertyData = this.PropertyLibrary.FirstOrDefault(p => p is MaterialData && !((MaterialData)p).isDerivedMaterial);
            }
            return removed;
        }
        #endregion //Properties

        #region IBoltsPropLibrary Members
        /// <summary>
        /// Filtered views over the one shared property library. They are created in
        /// InitializeAllPropertyLibraries and refreshed together by RefreshAllPropertyLibraries.
        /// </summary>
        public ICollectionView MaterialsLibrary { get;  private set; }
        public ICollectionView LinerLibrary { get;  private set; }
        public ICollectionView LiningLibrary { get;  private set; }
        public ICollectionView InterfaceLibrary { get;  private set; }
        public ICollectionView BoltPropsLibrary { get;  private set; }
        public ICollectionView BeamPropsLibrary { get;  private set; }
        public ICollectionView PFPPropsLibrary { get;  private set; }
        public ICollectionView DisplacementLibrary { get;  private set; }
        public ICollectionView WaterByLocationPropsLibrary { get;  private set; }
        public ICollectionView AnisotropicSurfaceByLocationPropsLibrary { get;  private set; }
        public ICollectionView PWPPointSetPropsLibrary { get;  private set; }
        public ICollectionView WaterInterpolationLoadPropsLibrary { get;  private set; }
        public ICollectionView BoreholePropsLibrary { get;  private set;}        
        public ICollectionView GWBCLibrary { get; private set; }
        public ICollectionView LinerBCLibrary { get; private set; }
        public ICollectionView DynamicBCLibrary { get; private set; }
        public ICollectionView DynamicLoadLibrary { get; private set; }
        public ICollectionView SectionDataLibrary { get; private set; }
        #endregion //IBoltsPropLibrary Members

        #region Methods
        protected override void InitializeAllPropertyLibraries()
        {
            ICollectionView view = null;
            // The materials view shows only non-derived materials; the derived "Derive" entry
            // never appears in it.
            Predicate<object> filter = new Predicate<object>(p =>
            {
                bool show_prop = p is MaterialData;
                //Derived materials should not be displayed since we don't allow user to edit them.
                if (show_prop && (p as MaterialData).isDerivedMaterial)
                {
                    show_prop = false;
                }

                return show_prop;
            });
            // Each call fills a view source and its view through out parameters, reusing the one
            // view variable; every view is stored in its property at once, before the next call
            // overwrites the variable.
            base.InitPropDataLib(base.PropertyLibrary, out _materialsViewSource, out view, filter, true);
            MaterialsLibrary = view;
            base.InitPropDataLib(base.PropertyLibrary, out _linerViewSource, out view, typeof(LinerLayerData), true);
            LinerLibrary = view;
            base.InitPropDataLib(base.PropertyLibrary, out _liningViewSource, out view, typeof(LiningData), true);
            LiningLibrary = view;
            base.InitPropDataLib(base.PropertyLibrary, out _interfaceViewSource, out view, typeof(InterfaceData), true);
            InterfaceLibrary = view;
            base.InitPropDataLib(base.PropertyLibrary, out _boltPropsViewSource, out view, typeof(RS3BoltData), true);
            BoltPropsLibrary = view;
            base.InitPropDataLib(base.PropertyLibrary, out _beamPropsViewSource, out view, typeof(BeamData), true);
            BeamPropsLibrary = view;
            base.InitPropDataLib(base.PropertyLibrary, out _pfpPropsViewSource, out view, typeof(PFPData), true);
            PFPPropsLibrary = view;
            base.InitPropDataLib(base.PropertyLibrary, out _displacementViewSource, out view, typeof(DisplacementData), false);
            DisplacementLibrary = view;
            base.InitPropDataLib(base.PropertyLibrary, out _waterSurfaceByLocationPropsViewSource, out view, typeof(WaterSurfaceByLocationData), true);
            WaterByLocationPropsLibrary = view;
            base.InitPropDataLib(base.PropertyLibrary, out _anisotropicSurfaceByLocationPropsViewSource, out view, typeof(AnisotropicSurfaceByLocationData), true);
            AnisotropicSurfaceByLocationPropsLibrary = view;
            base.InitPropDataLib(base.PropertyLibrary, out _pwpPointSetPropsViewSource, out view, typeof(PWPPointSetData), true);
            PWPPointSetPropsLibrary = view;
            // This view holds only load conditions of the ponded-water type, not every load
            // condition.
            Predicate<object> load_filter = new Predicate<object>(p =>
            {
                return p is RS3LoadConditions && ((RS3LoadConditions)p).LoadTypeIndex == LoadConditions.LoadType.PONDED_WATER;
            });
            base.InitPropDataLib(base.PropertyLibrary, out _waterInterpolationLoadPropsViewSource, out view, load_filter, false);
            WaterInterpolationLoadPropsLibrary = view;
            base.InitPropDataLib(base.PropertyLibrary, out _boreholePropsViewSource, out view, typeof(BoreholeData), true);
            BoreholePropsLibrary = view;            
            base.InitPropDataLib(base.PropertyLibrary, out _gwbcViewSource, out view, typeof(GWBCData), true);
            GWBCLibrary = view;
            base.InitPropDataLib(base.PropertyLibrary, out _linerBCViewSource, out view, typeof(LinerBCData), true);
            LinerBCLibrary = view;
            base.InitPropDataLib(base.PropertyLibrary, out _dynamicbcViewSource, out view, typeof(DynamicBCData), false);
            DynamicBCLibrary = view;
            base.InitPropDataLib(base.PropertyLibrary, out _dynamicLoadViewSource, out view, typeof(DynamicLoadData), false);
            DynamicLoadLibrary = view;
            base.InitPropDataLib(base.PropertyLibrary, out _sectionDataViewSource, out view, typeof(SectionData), true);
            SectionDataLibrary = view;

            
        }

        protected override void InitializeUsedPropertyLibrary()
        {
            // A deferred query, so each run of the filter sees the library's current child block
            // materials rather than a snapshot.
            IEnumerable<MaterialData> child_blk_mat = PropertyLibrary.OfType<MaterialData>().Where(m=>m != null && m.BlockType == MaterialData.BlockModelType.CHILD);
            _usedPropertiesViewSource = new CollectionViewSource();
            _usedPropertiesViewSource.Source = _propertyLibrary;
            this._usedProperties = _usedPropertiesViewSource.View;
            // A property counts as used if any node applies it at any stage, directly or inside a
            // lining composition, a borehole layer, a pile's beam material, or an applied
            // anisotropic function's base or data points.
            this._usedProperties.Filter = new Predicate<object>(p =>
            {
                if (p is PropertyData)
                {
                    foreach (GeometryNode gn in this.GeomGraph.GeometryNodeEnumerator)
                    {
                        foreach (PropertyData prop in gn.AppliedProperties.OrderedValues())
                        {
                            if (prop != null)
                            {
                                if ((p as PropertyData).ID.Equals(prop.ID))
                                {
                                    return true;
                                }
                                if (prop is LiningData)
                                {
                                    foreach (CompositeItem item in (prop as LiningData).Composition)
                                    {
                                        if (item.Item.ID.Equals((p as PropertyData).ID))
                                        {
                                            return true;
                                        }
                                    }
                                }
                                else if (prop is BoreholeData)
                                {
                                    foreach (ObservableIndexedBoreholeLayer layer in (prop as BoreholeData).BoreholeLayers)
                                    {
                                        if (layer.Material.ID.Equals((p as PropertyData).ID))
                                        {
                                            return true;
                                        }
                                    }
                                }
                                else if (prop is PFPData)
                                {
                                    if ((prop as PFPData).BeamMaterial.ID.Equals((p as PropertyData).ID))
                                    {
                                        return true;
                                    }
                                }
                                else if (prop is MaterialData && (prop as MaterialData).StrengthType == MaterialStrengthType.GENERALIZED_ANISOTROPIC)
                                {
                                    GeneralizedAnisotropicStrength anisotropic_strength = (prop as MaterialData).Strength as GeneralizedAnisotropicStrength;
                                    int index = this.PropertyFunctions.get_index_of_function(anisotropic_strength.SelectedFunctionID);
                                    if (index != -1)
                                    {
                                        GeneralizedAnisotropicStrengthFunction selected_function = this.PropertyFunctions.GeneralizedAnisotropicFunctions[index];
                                        if (selected_function.BaseMaterialID.Equals((p as PropertyData).ID))
                                        {
                                            return true;
                                        }
                                        foreach (GeneralizedAnisotropicPoint pt in selected_function.DataPoints)
                                        {
                                            if (pt.MaterialID.Equals((p as PropertyData).ID))
                                            {
                                                return true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Child block materials always count as used, even if no node references them.
                    var child_blk_mat_prop = p as MaterialData;
                    if (child_blk_mat_prop != null && child_blk_mat_prop.BlockType == MaterialData.BlockModelType.CHILD)
                        return true;

                    var matProperty = p as MaterialData;
                    if(matProperty != null)
                    {
                        //for child blocks in blk file, the base-on material need to be added.
                        if (this.PropertyFunctions?.GeneralizedAnisotropicFunctions != null)
                        {
                            if (child_blk_mat.Any(m => m.Strength is GeneralizedAnisotropicStrength))
                            {
                                var anisotropic_materials = child_blk_mat.Where(m => m.Strength is GeneralizedAnisotropicStrength).Select(m => m.Strength as GeneralizedAnisotropicStrength);
                                foreach (var anisotropic_material in anisotropic_materials)
                                {
                                    GeneralizedAnisotropicStrengthFunction func = anisotropic_material.AnisotropicFunction;
                                    if (func != null)
                                    {
                                        if (!string.IsNullOrEmpty(func.BaseMaterialID) && matProperty.ID == func.BaseMaterialID)
                                            return true;
                                        foreach (GeneralizedAnisotropicPoint pt in func.DataPoints)
                                        {
                                            if (!string.IsNullOrEmpty(pt.MaterialID) && matProperty.ID == pt.MaterialID)
                                                return true;
                                        }
                                    }
                                }
                            }


                        }
                    }

                }
                return false;
            });
        }

        protected override void CreateDefaultProperties(bool createDefaultProperties)
        {
            // Default properties are created only for a new project; the liner boundary conditions
            // at the end are checked for every project.
            if (createDefaultProperties)
            {

                Array enumValues = Enum.GetValues(typeof(DisplacementType));

                // Add in original property
                Color propColour = System.Windows.Media.Color.FromRgb(255, 255, 255);
                // The white "Derive" material is flagged as derived. It is the default only until
                // "Material 1" replaces it a few lines below.
                MaterialData data = new MaterialData(this, "Derive", propColour);
                data.restoreDefaults(this._analysisSetting.Units);
                data.UseDynamic = this.DynamicSetting.is_dynamic_on;
                data.isDerivedMaterial = true;
                _propertyLibrary.Add(data);
                this.RS3ModelGraph.DefaultPropertyData = data;

                // Add in extra properties - see MaterialsLibrary.cs (RFC)
                Color propColours = PropertyList.getDefaultPropertyColor(0, MaterialData.DEFAULT_COLOURS, MaterialData.BLEND_MAX_FACTOR, MaterialData.BLEND_STEP_SIZE);
                MaterialData new_data = new MaterialData(this, "Material 1", propColours);
                new_data.restoreDefaults(this._analysisSetting.Units);
                new_data.UseDynamic = this.DynamicSetting.is_dynamic_on;

                _propertyLibrary.Add(new_data);
                this.RS3ModelGraph.DefaultPropertyData = new_data;
                // The loop adds four more materials; i = 1 gives "Material 2" with palette colour
                // 1, and i = 4 gives "Material 5".
                for (int i = 1; i < 5; i++)
                {
                    Color nextColours = PropertyList.getDefaultPropertyColor(i, MaterialData.DEFAULT_COLOURS, MaterialData.BLEND_MAX_FACTOR, MaterialData.BLEND_STEP_SIZE);
                    MaterialData next_new_data = new MaterialData(this, "Material " + (i + 1).ToString(), nextColours);
                    next_new_data.restoreDefaults(this._analysisSetting.Units);
                    next_new_data.UseDynamic = this.DynamicSetting.is_dynamic_on;
                    _propertyLibrary.Add(next_new_data);
                }


                // One displacement entry per displacement type, named by the enum description,
                // except the DISPLACE type.
                foreach (Enum value in enumValues)
                {
                    DisplacementType curDispType = (DisplacementType)value;

                    // The prescribed displacement type gets no library entry.
                    if (curDispType == DisplacementType.DISPLACE)
                        continue;

                    DisplacementData data_displacement = new DisplacementData(this, EnumViewConverter.GetEnumDescription(curDispType), curDispType);
                    _propertyLibrary.Add(data_displacement);
                }
                #region Create at studio startup. Don't need to create at here
                // One default groundwater boundary condition, one dynamic boundary condition and
                // one dynamic load are added.
                GWBCData newGWBC = new GWBCData(this, "Groundwater BC 1", GWBCType.NodalFlowRate);
                _propertyLibrary.Add(newGWBC);

                DynamicBCData newDynamicBC = new DynamicBCData(this, "Dynamic BC 1", DynamicBCType.Absorb);
                _propertyLibrary.Add(newDynamicBC);

                DynamicLoadData newDynamicLoad = new DynamicLoadData(this, "Dynamic Load 1", DynamicLoadType.Acceleration);
                _propertyLibrary.Add(newDynamicLoad);

                DischargeSectionData discharge_section_data = new DischargeSectionData("Discharge Section", DischargeSectionData.getDefaultColor());
                _propertyLibrary.Add(discharge_section_data);
                // The discharge section property is added to the library and also given to the
                // model graph.
                this.RS3ModelGraph.discharge_property = discharge_section_data;

                #region Create Custom Supports
                //Liner
                Color linerColour = PropertyList.getDefaultPropertyColor(0, LinerLayerData.DEFAULT_COLOURS, LinerLayerData.BLEND_MAX_FACTOR, LinerLayerData.BLEND_STEP_SIZE);
                LinerLayerData newLiner = new LinerLayerData(this, "Liner 1", linerColour);
                newLiner.restoreDefaults(this._analysisSetting.Units);
                _propertyLibrary.Add(newLiner);

                //Bolt
                Color bolt_colour = PropertyList.getDefaultPropertyColor(0, LORRAVIA.BoltData.DEFAULT_COLOURS, LORRAVIA.BoltData.BLEND_MAX_FACTOR, LORRAVIA.BoltData.BLEND_STEP_SIZE);
                RS3BoltData newBolt = new RS3BoltData(this, "Bolt 1", bolt_colour);
                newBolt.restoreDefaults(this._analysisSetting.Units);
                _propertyLibrary.Add(newBolt);

                //Liner
                CompositeItem lining_item = new CompositeItem(_propertyLibrary.OfType<LinerLayerData>().ElementAt(0), this, true);
                System.Windows.Media.Color lining_colour = lining_item.Item.Colour;
                LiningData newLining = new LiningData(this, "Lining 1", lining_colour, lining_item);
                newLining.restoreDefaults(this._analysisSetting.Units);
                _propertyLibrary.Add(newLining);

                //Joints
                Color jointColour = PropertyList.getDefaultPropertyColor(0, LORRAVIA.InterfaceData.DEFAULT_COLOURS, LORRAVIA.InterfaceData.BLEND_MAX_FACTOR, LORRAVIA.InterfaceData.BLEND_STEP_SIZE);
                InterfaceData newJoint = new InterfaceData(this, "Joint 1", jointColour, "Joint");
                newJoint.restoreDefaults(this._analysisSetting.Units);
                _propertyLibrary.Add(newJoint);


                // Beams
                Color BeamColour = PropertyList.getDefaultPropertyColor(0, LORRAVIA.BeamData.DEFAULT_COLOURS, LORRAVIA.BeamData.BLEND_MAX_FACTOR, LORRAVIA.BeamData.BLEND_STEP_SIZE);
                BeamData newBeam = new BeamData(this, "Beam 1", BeamColour);
                newBeam.restoreDefaults(this._analysisSetting.Units);
                _propertyLibrary.Add(newBeam);

                //Piles / Forepoles
                Color pfpcolour = PropertyList.getDefaultPropertyColor(0, LORRAVIA.PFPData.DEFAULT_COLOURS, LORRAVIA.PFPData.BLEND_MAX_FACTOR, LORRAVIA.PFPData.BLEND_STEP_SIZE);
                // The pile references the first beam in the library. beamData stays null only if
                // there is no beam, and the beam added above means one exists.
                BeamData beamData = null;
                try
                {
                    beamData = this.PropertyLibrary.OfType<BeamData>().ToArray()[0];
                }
                catch(Exception) { }
                PFPData pfpData = new PFPData(this, "Pile 1", pfpcolour, beamData); 
                pfpData.restoreDefaults(this._analysisSetting.Units);
                _propertyLibrary.Add(pfpData);
                #endregion //Create Custom Supports

                //Water Surfaces
                WaterSurfaceData ws = new WaterSurfaceData("Borehole Water Surface", WaterSurfaceData.getDefaultColor(), "Water Table");
                // The borehole water surface is flagged as a borehole setting and registered on
                // the model graph.
                ws.is_borehole_setting = true;
                this.RS3ModelGraph.borehole_water_settings = ws;
                _propertyLibrary.Add(ws);
                #endregion
                this.RS3ModelGraph.borehole_water_settings = ws;
            }

            // Runs for new and loaded projects: when no liner boundary condition exists, the
            // "Closed Joint" and "Open Joint" entries are added.
            if (!_propertyLibrary.Where(i => i is LinerBCData).Any())
            {
                LinerBCData newLinerBC = new LinerBCData(this, "Closed Joint", LinerBCType.ClosedEdge);
                _propertyLibrary.Add(newLinerBC);

                LinerBCData newLinerBC2 = new LinerBCData(this, "Open Joint", LinerBCType.None);
                _propertyLibrary.Add(newLinerBC2);
            }
        }

        protected override void RefreshAllPropertyLibraries()
        {
            // Re-applies the filter on all eighteen library views; the used-properties view is not
            // refreshed here.
            MaterialsLibrary.Refresh();
            LinerLibrary.Refresh();
            LiningLibrary.Refresh();
            InterfaceLibrary.Refresh();
            BoltPropsLibrary.Refresh();
            BeamPropsLibrary.Refresh();
            PFPPropsLibrary.Refresh();
            DisplacementLibrary.Refresh();
            WaterByLocationPropsLibrary.Refresh();
            AnisotropicSurfaceByLocationPropsLibrary.Refresh();
            BoreholePropsLibrary.Refresh();
            PWPPointSetPropsLibrary.Refresh();
            WaterInterpolationLoadPropsLibrary.Refresh();
            GWBCLibrary.Refresh();
            DynamicBCLibrary.Refresh();
            DynamicLoadLibrary.Refresh();
            LinerBCLibrary.Refresh();
            SectionDataLibrary.Refresh();
        }

        #endregion

        #region Tools Functions

        /// <summary>
        /// Each read returns a new list copy, so adding to or removing from it does not change the
        /// stored designs.
        /// </summary>
        public IReadOnlyList<TunnelDesignModel> TunnelDesignLibrary { get { return TunnelID2Model.Cast<TunnelDesignModel>().ToList(); } }

        public IReadOnlyList<DFNSetModel> DFNLibrary { get { return DFNID2Model; } }


        /// <summary>
        /// Only DFN sets are accepted. A duplicate ID is ignored but still returns true, and any
        /// other tool type returns false.
        /// </summary>
        public bool AddToolData(ToolData q)
        {
            DFNSetModel D = q as DFNSetModel;
            if (D != null)
            {
                if (!DFNID2Model.Contains(D.ID))
                {
                    DFNID2Model.Add(D);
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Adds a tunnel design; a duplicate ID is ignored but still returns true.
        /// </summary>
        public bool AddToolData(TunnelDesignModel T)
        {
            if (!TunnelID2Model.Contains(T.ID))
            {
                TunnelID2Model.Add(T);
            }
            return true;
        }

        public bool RemoveToolData(ToolData q)
        {
            DFNSetModel D = q as DFNSetModel;
            if (D != null)
            {
                // Returns the container's removal result; non-DFN tool data returns false.
                return DFNID2Model.Remove(D.ID);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false when the tunnel design's ID is not present.
        /// </summary>
        public bool RemoveToolData(TunnelDesignModel T)
        {
            return TunnelID2Model.Remove(T.ID);
        }

        public bool ReplaceToolData(ToolData q)
        {
            DFNSetModel D = q as DFNSetModel;
            if (D != null)
            {
                // Any DFN set returns true here whatever Replace did; non-DFN tool data returns
                // false.
                DFNID2Model.Replace(D);
            }
            else
            {
                return false;
            }
            return true;
        }

        public void ClearToolData(IReadOnlyCollection<ToolData> q)
        {
            // Chooses what to clear from the runtime type of the collection passed in:
            // TunnelDesignLibrary's list clears tunnels, DFNLibrary clears DFN sets, and anything
            // else clears nothing.
            if (q is IReadOnlyList<TunnelDesignModel>)
            {
                TunnelID2Model.Clear();
            }
            else if (q is IReadOnlyList<DFNSetModel>)
            {
                DFNID2Model.Clear();
            }
        }

        public bool GetDFN(string dfn_id, out DFNSetModel dfn)
        {
            // Outputs null and returns false when the ID is unknown.
            dfn = DFNID2Model.Contains(dfn_id) ? DFNID2Model[dfn_id] : null;
            return DFNID2Model.Contains(dfn_id);
        }
        #endregion

        #region "Getting Stage (useful for making plot contexts)"

        public List<RS3LocalEvaluationContext.StageAndSRFDimension> GetAllAvailableStagesForCharting(LORRAVIA.Stage referenceStage, LORRAVIA.SRFValue referenceSRF)
        {
            // One entry per stage without SRF, then, if SRF is on, one per cached SRF value in
            // ascending order, all tied to the last stage. Three stages and SRF values 1.0 and 1.2
            // give five entries.
            List<RS3LocalEvaluationContext.StageAndSRFDimension> ret = new List<RS3LocalEvaluationContext.StageAndSRFDimension>();
            foreach(Stage s in this.Stages)
            {
                RS3LocalEvaluationContext.StageAndSRFDimension stageAndSrf = new RS3LocalEvaluationContext.StageAndSRFDimension(this, s, SRFValue.SRFNONE, referenceStage, referenceSRF);
                ret.Add(
                            stageAndSrf
                        );
            }           
            if (this.SSRSetting.SRF_is_on)
            {
                foreach(SRFValue srf in this.CachedResults.SRFValues.OrderBy(val=>val.SRF))
                {
                    // The SRFNONE value in the cache is skipped, so no stage appears twice.
                    if(srf != SRFValue.SRFNONE)
                    {
                            RS3LocalEvaluationContext.StageAndSRFDimension stageAndSrf = new RS3LocalEvaluationContext.StageAndSRFDimension(this, this.Stages.Last(), srf, referenceStage, referenceSRF);
                            ret.Add(
                                stageAndSrf
                            );
                        }
                }
            }


            return ret;
        }

        public List<RS3LocalEvaluationContext.StageAndSRFDimension> GetAllAvailableDynamicStagesForCharting()
        {
            List<RS3LocalEvaluationContext.StageAndSRFDimension> ret = new List<RS3LocalEvaluationContext.StageAndSRFDimension>();
            foreach(LORRAVIA.Stage stage in this.Stages)
            {
                if(RS3Stage.IsStageDynamic(stage))
                {
                    // Only dynamic stages are listed, and they carry no reference stage or SRF.
                    RS3LocalEvaluationContext.StageAndSRFDimension stageAndSrf = new RS3LocalEvaluationContext.StageAndSRFDimension(this, stage, LORRAVIA.SRFValue.SRFNONE, null, null);
                    ret.Add(
                        stageAndSrf
                    );
                }
            }
            return ret;
        }

        #endregion

        #region "handling Stages changed events."

        public void OnPreviewStagesChange (object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {

        }

        public void OnStagesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            // Any change to the stage collection raises NumStages so bound stage counts update.
            RaisePropertyChanged("NumStages");
        }

        public int getIndexSilent (LORRAVIA.Stage stage)
        {
            // AFTER_LAST maps to one past the last index, so with four stages it gives 4. Other
            // stages use getIndex.
            if(stage == RS3Stage.AFTER_LAST)
            {
                return this.Stages.Count;
            }
            return this.getIndex(stage);
        }

        #endregion

        #region Declarations

        #region timing-notification
        /// <summary>
        /// called by phreatic changed events for the GW model
        /// </summary>
        public void OnGWSettingMethodChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // Only a change of the groundwater method can change isTimeOn, so other groundwater
            // edits raise nothing.
            if (args.Properties.ContainsKey(nameof(GroundwaterSettings.Method)))
            {
                this.RaisePropertyChanged("isTimeOn");
            }
        }

        /// <summary>
        /// called by phreatic changed events for the dynamic model
        /// </summary>
        public void OnDynamicSettingEnabledChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.Properties.ContainsKey(nameof(DynamicProperties.is_dynamic_on)))
            {
                this.RaisePropertyChanged("isTimeOn");
            }
        }

        /// <summary>
        /// flag to indicate that the toolbar is capable of doing time stepping - if this model has a groundwater time stepping or a dynamic
        /// model.
        /// </summary>
        public bool isTimeOn
        {
            get
            {
                // True when either transient groundwater or dynamic analysis is on.
                return this.GWSetting.isTransient() || this.DynamicSetting.is_dynamic_on;
            }
        }

        /// <summary>
        /// flag to indicate that the toolbar has enabled the time1970 parameter - if this model has a groundwater time stepping or a dynamic
        /// model.
        /// </summary>
        public bool isDateOn()
        {
            // Reads the dynamic settings' time1970 flag only.
            return this.DynamicSetting.is_time1970_on;
        }
        #endregion //timing-notification

        #region Analysis Members
        public SSRProperties SSRSetting
        {
            get
            {
                return this._ssrSetting;
            }
        }

        ////////////////////////////////////////////////
        public DynamicProperties DynamicSetting
        {
            get
            {
                return this._dynamicSetting;
            }
        }

        ////////////////////////////////////////////////
        public AnalysisSettings AnalysisSetting
        {
            get
            {
                return this._analysisSetting;
            }
        }

        ////////////////////////////////////////////////
        public GroundwaterSettings GWSetting
        {
            get
            {
                return this._gwSetting;
            }
        }

        ////////////////////////////////////////////////
        public bool IsUseBiotForEffectiveStress(AnalysisSettings a, GroundwaterSettings gw)
        {
            // Uses the settings passed in, not the project's own. True only for a coupled Biot
            // analysis with transient groundwater; a null analysis or null groundwater returns
            // false.
            if (a?.Method != AnalysisSettings.AnalysisMethod.COUPLED_BIOT)
            {
                return false;
            }
            if (gw == null)
            {
                return false;
            }

            return gw.Method == GWMethod.GW_TRANSIENT;
        }

        public RS3MeshSettings MeshSetting
        {
            get
            {
                return this._meshSetting;
            }
        }

        /// <summary>
        /// The only settings object that can be replaced after construction.
        /// </summary>
        public MeshPreProcessingOptions MeshPreProcessing
        {
            get
            {
                return this._meshPreProcessingOptions;
            }
            set
            {
                this._meshPreProcessingOptions = value;
            }
        }
        #endregion //Analysis Members

        public RS3FunctionLibrary PropertyFunctions
        {
            get
            {
                return this._propertyFunctions;
            }
        }
        #endregion //Declarations

        #region Field Stress
        /// <summary>
        /// the analysis stage
        /// </summary>
        public FieldStress FldStress
        {
            get;
            private set;
        }
        #endregion //Field Stress

        #region Seismic Load
        /// <summary>
        /// the SeismicLoad
        /// </summary>
        public RS3SeismicLoading SeismicLoad
        {
            get;
            private set;
        }
        #endregion //Seismic Load
        #region Results Members
        /// <summary>
        /// Parse saved results if they exist and check if results are available for the project at all
        /// </summary>
        public void CheckResultsAvailability()
        {
            // The results cache decides availability; notifyAfterLoad copies the result into
            // ResultsNotificationFlag.
            ResultsAvailable = CachedResults.check_results_available();
        }

        public bool ResultsHideNoMaterialFlag { get => _resultsHideNoMaterialFlag; set { _resultsHideNoMaterialFlag = value; RaisePropertyChanged("ResultsHideNoMaterialFlag"); } }
        #endregion //Results Members
        #region Stress Grid -- deprecated
        #region Stress Grid
        /// <summary>
        /// the types of solid data that will need to be interpolated from the FE mesh, based upon the application presently open by the user.
        /// </summary>
        public void getRequiredSolidDataTypes(HashSet<ulong> requiredSolidDataTypes)
        {
            // Adds to the caller's set, so repeated data types stay single. Isosurfaces add their
            // own data type and query nodes add theirs.
            foreach (GeometryNode node in this.GeomGraph.GeometryNodeEnumerator)
            {
                if (node is IsosurfaceNode)
                {
                    IsosurfaceNode isoNode = (IsosurfaceNode)node;

                    requiredSolidDataTypes.Add(isoNode.Data.DataType);
                }
                else if (node is QueryNode)
                {
                    ((QueryNode)node).getRequiredSolidDataTypes(requiredSolidDataTypes);
                }
                else if(node is LinerGeometryNode || node is JointSurfaceGeometryNode || node is BoltGeometryNode || node is LORRAVIA.Bolts.ImportedBoltGeometryNode || node is BeamGeometryNode || node is PFPGeometryNode)
                {
                    // Every liner, joint, bolt, imported bolt, beam or pile node adds this same
                    // fixed data-type key.
                    requiredSolidDataTypes.Add(47ul);
                }
            }
        }
        #endregion //Stress Grid
        #endregion

        public bool isStageInDurationInclusive(LORRAVIA.Stage stage, LORRAVIA.BoundaryApplicationDuration t)
        {
            // Inclusive at both ends: installed at stage 2 and removed at stage 4 means active at
            // stages 2, 3 and 4.
            return this.lessThanOrEqual(t.InstallationStage, stage) && this.lessThanOrEqual(stage, t.RemovalStage);
        }

        ////////////////////////////////////////////////
        public bool isWaterActive(LORRAVIA.CAD3DNode node, LORRAVIA.Stage currentStage)
        {
            // With groundwater turned off, no node is ever water-active.
            if (this.GWSetting.Method == GWMethod.GW_NONE)
            {
                return false;
            }

            if (node is GWBCGeometryNode)
            {

                // A groundwater boundary geometry node follows its parent operation's duration;
                // without such a parent it is never active.
                if (node.Parents.Count > 0 && node.Parents[0] is GWBCOperationNode)
                {
                    GWBCOperationNode opNode = node.Parents[0] as GWBCOperationNode;
                    if (this.isStageInDurationInclusive(currentStage, opNode.Duration))
                    {
                        return true;
                    }
                }
                else
                {
                    return false; // data corruption
                }
            }
            else if (node is GWBCOperationNode)
            {
                GWBCOperationNode opNode = node as GWBCOperationNode;
                return this.isStageInDurationInclusive(currentStage, opNode.Duration);
            }
            else
            {
                // Any other node is active when it is the phreatic condition, matched by UID, of
                // some external volume leaf at this stage.
                foreach (GeometryNode gn in this.GeomGraph.getExternalVolumeLeaves())
                {
                    PhreaticCondition phrc = this.GetPhreaticCondition(gn, currentStage);

                    if (phrc != null)
                    {
                        if (phrc.UID == node.UID)
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// returns if a node is active in any stage.
        /// </summary>
        /// <returns></returns>
        public bool isWaterActiveInAnyStage(CAD3DNode node)
        {
            // Stops at the first stage where the node is active.
            foreach (Stage stage in Stages) {
                if (isWaterActive(node, stage)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only when the mesh node, its mesh, and a non-empty mesh all exist.
        /// </summary>
        public bool HasFEMesh { get { return this.RS3ModelGraph.FEMeshNode != null && this.RS3ModelGraph.FEMeshNode.Msh != null && !this.RS3ModelGraph.FEMeshNode.Msh.IsEmpty(); } }

        public IMesh3D GetFEMesh
        {
            get
            {
                // Returns null instead of an empty mesh, so callers check for null only.
                if (!HasFEMesh)
                    return null;
                return this.RS3ModelGraph.FEMeshNode.Msh;
            }
        }

        public override void update_affects_flags_for_action(UndoableAction action)
        {
            // Project-summary updates are flagged as affecting neither mesh nor results, so they
            // pass AddPreActions' key check without deleting the mesh or clearing results.
            if(action is UpdateProjectSummaryAction)
            {
                action.Affects.Add("Mesh", false);
                action.Affects.Add("Results", false);
            }
        }

        public override Units GetUnits()
        {
            // Null when no analysis settings exist.
            return this.AnalysisSetting?.Units;
        }

        /// TemporaryFiles
        public TemporaryFiles TempFiles { get; private set; }


        /// <summary>
        /// Function to check for the conditions that might make RS3 unsolvable
        /// </summary>
        /// <param name="errors">A string 'errors' to output all the errors found</param>
        /// <returns> A boolean determining if the RS3 is valid for compute </returns>
        public bool IsProjectValidForCompute(out string errors)
        {
            // All checks run and their messages accumulate, so one call reports every problem
            // found.
            errors = string.Empty;
            bool status = true;
            //check in code that the FE mesh is up to date
            if (!HasFEMesh || GetFEMesh.SupportElements == null)
            {
                errors += "Incorrect usage: Finite element mesh not defined as expected. Please mesh the model first. \n";
                status = false;
            }

            // User-defined materials and material-dependent joints cannot be used together.
            if (this.PropertyLibrary.Any((p) => { return p is MaterialData && ((MaterialData)p).isUserDefinedMaterial; }))
            {
                if (this.PropertyLibrary.Any((p) => { return p is InterfaceData && (p as InterfaceData).InterfaceTypeIndex == InterfaceType.MATERIAL_DEPENDENT; }))
                {
                    errors += "Project cannot have both user-defined materials, and material dependent joints. \n";
                    status = false;
                }
            }
            if (this.PropertyLibrary.Any((p) =>
            {
                MaterialData data_mat = p as MaterialData;
                if (data_mat != null)
                {
                    GeneralizedAnisotropicStrength strength = data_mat.Strength as GeneralizedAnisotropicStrength;
                    if (strength != null)
                    {
                        // An anisotropic material is invalid when it has no function or when the
                        // function's base material ID is null or empty.
                        bool is_base_material_valid = strength.AnisotropicFunction != null;
                        is_base_material_valid = is_base_material_valid && !(strength.AnisotropicFunction.BaseMaterialID == null || strength.AnisotropicFunction.BaseMaterialID == "");
                        return !is_base_material_valid;
                    }
                }
                return false;
            }))
            {
                errors += "Generalized anisotropic function and/or base material is not defined for Generalized Anisotropic Strength.";
                status = false;
            }

            return status;
        }

        /// <summary>
        /// Checks the external geometries for validity
        /// </summary>
        /// <param name="msg"></param>
        /// <returns></returns>
        public bool ValidateExternalGeometries(out string msg)
        {
            msg = "";
            // Construction-role leaves are excluded from validation; if the graph or its leaves
            // are null, null is passed on to Check.
            var externalNodes = this.RS3ModelGraph?.getExternalVolumeLeaves()?.Where(gn => !CAD3DGraph.CONSTRUCTION_ROLE.Equals((gn as CAD3DNode)?.Role));
            LORRAVIA.ExternalValidation.Error e = default;
            int badNode = default;
            if(LORRAVIA.ExternalValidation.Check(externalNodes, out e, out badNode))
            {
                return true;
            }
            else
            {
                // On failure, the message comes from the validator's description of the error and
                // the index of the failing node.
                msg = LORRAVIA.ExternalValidation.Interpret(e, badNode);
                return false;
            }
        }

        public void UpdateStages(List<Stage> update_stages)
        {
            
        }

        public void AddDeriveMaterial()
        {
            // Does nothing if a derived material already exists, so calling it again never adds a
            // second one.
            if(this._propertyLibrary.Any( p => p is MaterialData && ((MaterialData) p).isDerivedMaterial))
            { return; }
            // Add in original property
            Color propColour = System.Windows.Media.Color.FromRgb(255, 255, 255);
            // Same recipe as in CreateDefaultProperties, but here the default property is not
            // changed and no change event or view refresh is raised.
            MaterialData data = new MaterialData(this, "Derive", propColour);
            data.restoreDefaults(this._analysisSetting.Units);
            data.UseDynamic = this.DynamicSetting.is_dynamic_on;
            data.isDerivedMaterial = true;
            _propertyLibrary.Add(data);
        }

        /// <summary>
        /// Get-only, so the instance the constructor creates stays for the project's lifetime.
        /// </summary>
        public ResetDisplacementsSetting ResetDisplacementSetting { get; }
        #region Constants

        /// <summary>
        /// Keys in an action's Affects map that DoPostActions checks to choose which overlay table
        /// to signal.
        /// </summary>
        public static readonly string AFFECTS_BOLT_OVERLAY = "BoltOverlay";
        public static readonly string AFFECTS_LINER_OVERLAY = "LinerOverlay";
        public static readonly string AFFECTS_PFP_OVERLAY = "PFPOverlay";
        public static readonly string AFFECTS_BEAM_OVERLAY = "BeamOverlay";
        public static readonly string AFFECTS_JOINT_OVERLAY = "JointOverlay";

        #endregion

        #region Declarations
        #region ID2Props

        #region property list
        #region Used Properties View Source
        /// <summary>
        /// Filled through out parameters in InitializeAllPropertyLibraries; each pairs with the
        /// ICollectionView property of matching name.
        /// </summary>
        private CollectionViewSource _materialsViewSource;
        private CollectionViewSource _linerViewSource;
        private CollectionViewSource _liningViewSource;

        private CollectionViewSource _interfaceViewSource;

        private CollectionViewSource _boltPropsViewSource;
        private CollectionViewSource _beamPropsViewSource;
        private CollectionViewSource _pfpPropsViewSource;

        private CollectionViewSource _displacementViewSource;
        private CollectionViewSource _waterSurfaceByLocationPropsViewSource;
        private CollectionViewSource _anisotropicSurfaceByLocationPropsViewSource;
        private CollectionViewSource _pwpPointSetPropsViewSource;
        private CollectionViewSource _waterInterpolationLoadPropsViewSource;
        private CollectionViewSource _boreholePropsViewSource;        
        private CollectionViewSource _gwbcViewSource;
        private CollectionViewSource _linerBCViewSource;
        private CollectionViewSource _dynamicbcViewSource;
        private CollectionViewSource _dynamicLoadViewSource;
        private CollectionViewSource _sectionDataViewSource;
        #endregion
        #endregion
        #endregion //ID2Props

        #endregion //Declarations
    }

}
