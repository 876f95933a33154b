using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using BlockModel;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// A slope stability project: the model graph of the slope, its property libraries
    /// (materials, bolts, boreholes, tension cracks by location), the analysis, surface search,
    /// groundwater, seismic, statistics and design standard settings, the function library and the
    /// results read back from the engine.
    /// </summary>
    public class SlideProject : CAD3DProject, IBoltsPropLibrary
    {
        #region Project Properties
        public PersistentSlideProjectData PersistDocData;

        /// <summary>
        /// Listener order matters: the project-specific hooks are attached before the base class
        /// ones. Seismic loading stays dormant for projects without defaults until notifyAfterLoad
        /// wakes it.
        /// </summary>
        public SlideProject(string location, bool tempLoc, bool createDefaultProperties, ILongActionHandler longActionHandler, string tempTitle_ = "")
            : base(location, tempLoc, longActionHandler, tempTitle_)
        {
            CleanActionID = "";
            PersistDocData = new PersistentSlideProjectData();

            excavation_material = new ExcavationMaterial(null);
            dummy_prop = new DummyProperty(Colors.Transparent);

            SlideModelGraph = new SlideModelGraph(this, longActionHandler, new GeometrySettings());
            _geomGraph = SlideModelGraph;

            SlideModelGraph.PropertyChangedExtended += base.OnGeomExternalChanged;
            SlideModelGraph.PropertyChangedExtended += base.OnGeometryNodeAppliedPropertyChanged;

            _geomGraph.GeometryDisplayControl.EntityLevelSelectionFilter = EntityLevel.ENTITY;

            EmptyUndoRedoManager = new UndoRedoManager(this);

            // A slope model has a single stage.
            if (createDefaultProperties)
            {
                addStage(new Stage("Stage 1"));
            }

            _lastFileSaveTime = DateTime.Now;

            AnalysisSetting = new AnalysisSettings(Units);
            SurfOptions = new SurfaceOptions();
            GWSetting = new GroundwaterSettings(Units);
            StatsSetting = new StatisticsSettings();
            DesignStandardSetting = new DesignStandardSettings();
            genAnisoAdvancedOptions = new GeneralizedAnisotropicAdvancedOptions();
            AutomaticTensionCrackSettings = new TensionCrackData();
            MultiPlanarSettings = new MultiPlanarModel();

            SeismicLoad = new SlideSeismicLoading(this);
            if (createDefaultProperties)
            {
                SeismicLoad.restoreDefaults(Units);
            }
            else
            {
                SeismicLoad.IsDormant = true;
            }

            functionLibrary = new SlideFunctionLibrary(this);

            InitializeProperties(createDefaultProperties);

            CachedResults = new ResultsCache(this);
            StatsResults = new ResultsStatistics(this);

            infoviewOptions = new SlideInfoViewOptions();
        }

        public SlideModelGraph SlideModelGraph { get; private set; }

        public AnalysisSettings AnalysisSetting { get; set; }
        public SurfaceOptions SurfOptions { get; set; }
        public GroundwaterSettings GWSetting { get; set; }
        public SlideSeismicLoading SeismicLoad { get; set; }
        public StatisticsSettings StatsSetting { get; set; }
        public DesignStandardSettings DesignStandardSetting { get; set; }
        public GeneralizedAnisotropicAdvancedOptions genAnisoAdvancedOptions { get; set; }

        /// <summary>
        /// Project-wide settings of the tension cracks created automatically.
        /// </summary>
        public TensionCrackData AutomaticTensionCrackSettings { get; set; }

        /// <summary>
        /// The multi-planar surface model used by wedge searches.
        /// </summary>
        public MultiPlanarModel MultiPlanarSettings { get; set; }

        public SlideFunctionLibrary functionLibrary { get; set; }

        /// <summary>
        /// User geosynthetic files the project uses. Each one is stored in the project archive
        /// under its full path and extracted to the temporary directory on load.
        /// </summary>
        public List<string> ProjectUserDefinedGeosyntheticFiles { get; } = new List<string>();

        public SlideInfoViewOptions infoviewOptions { get; set; }

        /// <summary>
        /// Asks the engine for its detailed output.
        /// </summary>
        public bool ShowOutput { get; set; }

        public UndoRedoManager EmptyUndoRedoManager { get; protected set; }
        #endregion Project Properties

        #region Results
        public ResultsCache CachedResults { get; }
        public ResultsStatistics StatsResults { get; }

        /// <summary>
        /// The lambda / factor of safety minima of the last GLE run, read from the results
        /// folder; null when there are none.
        /// </summary>
        public List<LambdaFSData> LambdaFSResults { get; set; }

        /// <summary>
        /// Results are available when they were computed from the compute file beside the
        /// project; then the lambda / factor of safety minima and, where the statistics settings
        /// ask for them, the probabilistic and sensitivity samples are read from the results
        /// folder.
        /// </summary>
        public void CheckResultsAvailability()
        {
            ResultsAvailable = CachedResults.check_results_available();
            if (!ResultsAvailable)
                return;

            LambdaFSResults = LambdaFSData.ReadLambdaFSResults(Location, SurfOptions.pswrm_is_multi_modal, out _, out List<LambdaFSData> lambdaFS) ? lambdaFS : null;
            if (StatsSetting.is_probabilistic)
                StatsResults.ReadStatisticsResults(out _);
            if (StatsSetting.is_sensitivity)
                StatsResults.ReadSensitivityResults(out _);
        }
        #endregion Results

        #region Block model
        /// <summary>
        /// The block model read with the project (the function library's block model function),
        /// through which materials take parameters from the blocks; null when there is none.
        /// </summary>
        public BlockModelFunctionData TempBlockModelStrengthFunction { get; set; }

        /// <summary>
        /// A material parameter can come from the block model only when the block model carries
        /// that data type and the caller has not disabled it.
        /// </summary>
        public bool IsBlockModelParameterEnabled(DataTypeNameSet.DataTypeName dataType, bool disabled)
        {
            if (disabled || (TempBlockModelStrengthFunction?.BlockModelNew?.TryGetDataType(dataType) == null))
                return false;

            return true;
        }
        #endregion Block model

        #region Lifecycle
        /// <summary>
        /// The clean marker is the ID of the top undo action at save time, or "" when the stack is
        /// empty. Comparing it later shows whether the project has unsaved edits.
        /// </summary>
        public override void notifyAfterSave()
        {
            base.notifyAfterSave();

            var n = UndoRedoManager.UndoStack.Count;
            if (n == 0)
            {
                CleanActionID = "";
                return;
            }
            CleanActionID = UndoRedoManager.UndoStack[n - 1].ID;
        }

        /// <summary>
        /// Loaded projects start with seismic loading and sub-entities dormant; they are woken
        /// here once loading has finished, and the results beside the project are checked and
        /// read.
        /// </summary>
        public override void notifyAfterLoad(out string log)
        {
            base.notifyAfterLoad(out log);

            SeismicLoad.IsDormant = false;

            _usedProperties.Refresh();

            foreach (GeometryNode gn in GeomGraph.GeometryNodeEnumerator)
            {
                gn.SetSubEntityDormant(false);
            }

            LongActionHandler.KeepAlive(1000);

            CheckResultsAvailability();
        }
        #endregion Lifecycle

        #region Undo/Redo
        /// <summary>
        /// While a non-idle operation is active, undo follows the temporary geometry. When undo is
        /// disabled for that operation, an empty manager is returned instead, so nothing gets
        /// recorded.
        /// </summary>
        public override UndoRedoManager CurrentUndoRedoManager
        {
            get
            {
                if (ActiveOperation != "Idle")
                {
                    if (DisableUndoRedoForTempGeomOperation)
                    {
                        return EmptyUndoRedoManager;
                    }
                    return SlideModelGraph.TemporaryGeom.UndoRedoManager;
                }
                else
                    return UndoRedoManager;
            }
        }

        /// <summary>
        /// An edit of the external drops the cached external shell. An edit that changes the
        /// results (every common action of the slope's graph, see
        /// SlideModelGraph.SetAffectsFlagsForCommonActions) marks the compute file out of date
        /// before it runs; undoing the edit takes that back.
        /// </summary>
        public override void DoPreActions(UndoableAction action)
        {
            GeomGraph?.InvalidateExternalShell(action);

            if (action.Affects.TryGetValue(AFFECTS_RESULTS, out bool affectsResults) && affectsResults)
            {
                UndoRedoManager.setIsComputeValid(UndoRedoManager.eComputeValid.INVALID);
            }
        }

        /// <summary>
        /// After an edit that states its effect on the results, derived nodes take the groups of
        /// their parents again.
        /// </summary>
        public override void DoPostActions(UndoableAction action)
        {
            if (action.Affects.ContainsKey(AFFECTS_RESULTS))
            {
                TryInheritForAllDerivedNodes();
            }
        }
        #endregion Undo/Redo

        #region Property libraries
        public ICollectionView MaterialsLibrary { get; private set; }
        public ICollectionView BoltPropsLibrary { get; private set; }
        public ICollectionView BoreholePropsLibrary { get; private set; }
        public ICollectionView TensionCrackByLocationPropsLibrary { get; private set; }

        private CollectionViewSource _usedPropertiesViewSource;
        private CollectionViewSource _materialsViewSource;
        private CollectionViewSource _boltPropsViewSource;
        private CollectionViewSource _boreholePropsViewSource;
        private CollectionViewSource _tensionCrackByLocationViewSource;

        /// <summary>
        /// One filtered view per property kind, all over the same library.
        /// </summary>
        protected override void InitializeAllPropertyLibraries()
        {
            ICollectionView view = null;
            base.InitPropDataLib(base.PropertyLibrary, out _materialsViewSource, out view, typeof(MaterialData), true);
            MaterialsLibrary = view;
            base.InitPropDataLib(base.PropertyLibrary, out _boltPropsViewSource, out view, typeof(SlideBoltData), true);
            BoltPropsLibrary = view;
            base.InitPropDataLib(base.PropertyLibrary, out _boreholePropsViewSource, out view, typeof(BoreholeData), true);
            BoreholePropsLibrary = view;
            base.InitPropDataLib(base.PropertyLibrary, out _tensionCrackByLocationViewSource, out view, typeof(TensionCrackByLocationData), true);
            TensionCrackByLocationPropsLibrary = view;
        }

        /// <summary>
        /// A property counts as used if any geometry node applies it at any stage.
        /// </summary>
        protected override void InitializeUsedPropertyLibrary()
        {
            _usedPropertiesViewSource = new CollectionViewSource();
            _usedPropertiesViewSource.Source = _propertyLibrary;
            _usedProperties = _usedPropertiesViewSource.View;
            _usedProperties.Filter = (object p) =>
            {
                if (p is PropertyData)
                {
                    foreach (GeometryNode gn in GeomGraph.GeometryNodeEnumerator)
                    {
                        foreach (PropertyData prop in gn.AppliedProperties.OrderedValues())
                        {
                            if (prop == p)
                                return true;
                        }
                    }
                }
                return false;
            };
        }

        /// <summary>
        /// A new project starts with "Material 1", the default material of new geometry.
        /// </summary>
        protected override void CreateDefaultProperties(bool createDefaultProperties)
        {
            if (createDefaultProperties)
            {
                Color propColour = PropertyList.getDefaultPropertyColor(0, MaterialData.DEFAULT_COLOURS, MaterialData.BLEND_MAX_FACTOR, MaterialData.BLEND_STEP_SIZE);
                MaterialData data = new MaterialData(this, "Material 1", propColour);
                data.restoreDefaults(Units);
                _propertyLibrary.Add(data);
                SlideModelGraph.DefaultPropertyData = data;
            }
        }

        protected override void RefreshAllPropertyLibraries()
        {
            MaterialsLibrary.Refresh();
            BoltPropsLibrary.Refresh();
            BoreholePropsLibrary.Refresh();
            TensionCrackByLocationPropsLibrary.Refresh();
        }

        public override void SignalOverlayTableUpdates()
        {
            RaisePropertyChanged("PropertyLibrary");
        }

        public override List<PropertyData> GetPropertyList()
        {
            return MaterialsLibrary.Cast<PropertyData>()
                .Concat(BoltPropsLibrary.Cast<PropertyData>())
                .ToList();
        }

        /// <summary>
        /// Returns true only when the property was newly added; an ID already in the library is
        /// ignored. The first material added becomes the default of new geometry, and so does any
        /// material added while the current default is missing or derived.
        /// </summary>
        public override bool AddPropertyData(PropertyData data)
        {
            if (_propertyLibrary.Contains(data.ID))
                return false;

            if (data is MaterialData)
            {
                MaterialData currentDefault = SlideModelGraph.GetCurrentDefaultProperty() as MaterialData;
                if (!_propertyLibrary.OfType<MaterialData>().Any() || currentDefault == null || currentDefault.isDerivedMaterial)
                {
                    SlideModelGraph.DefaultPropertyData = data;
                }
            }
            _propertyLibrary.Add(data);
            RaisePropertyChanged("PropertyLibrary", _propertyLibrary, _propertyLibrary);
            RefreshAllPropertyLibraries();
            return true;
        }

        /// <summary>
        /// The slope's function library, which holds its block model (written and read with the
        /// project by Slide3BlockModelWriter and Slide3BlockModelReader).
        /// </summary>
        public override FunctionLibrary GetFunctionLibrary()
        {
            return functionLibrary;
        }
        #endregion Property libraries

        #region Roles
        /// <summary>
        /// The roles a geometry node of a slope can take: construction and geology.
        /// </summary>
        public override List<string> GetApplicableRoles()
        {
            return new List<string>() { CAD3DGraph.CONSTRUCTION_ROLE, CAD3DGraph.GEOLOGY_ROLE };
        }

        /// <summary>
        /// The surfaces a cutting plane shows beside the geology without taking a material: the
        /// anisotropic and weak layer surfaces.
        /// </summary>
        public override List<string> GetApplicableCuttingPlaneSpecialLayers()
        {
            return new List<string>() { CAD3DGraph.ANISOTROPICSURFACE_ROLE, CAD3DGraph.WEAKLAYERSURFACE_ROLE };
        }
        #endregion Roles

        /// <summary>
        /// A slope analysis has no time: its stages carry no times.
        /// </summary>
        public bool isTimeOn()
        {
            return false;
        }

        public override Units GetUnits()
        {
            return Units;
        }
    }
}
