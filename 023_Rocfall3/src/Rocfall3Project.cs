/*
 * Holds the state of a rockfall project and connects its geometry graph, staged property library,
 * undo/redo managers, results caches and material-region nodes. The constructor builds the model
 * graph, the undo managers and the settings and caches in a fixed order. Undo/redo actions tagged
 * with a "Results" flag go through DoPreActions and DoPostActions, which invalidate the compute,
 * raise events and rebuild derived nodes. One shared PropertyLibrary feeds several filtered
 * collection views (materials, barriers, rock groups, seeders and others) that the GUI binds to.
 * Static helpers create or refresh the single material-region node and the single auto-assigned
 * material-region node through the undo manager.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using LORRAVIA;
using System.Windows.Data;
using devDept.Eyeshot.Entities;
using System.Collections.Specialized;
using System.ComponentModel;
using devDept.Geometry;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace Rocfall3
{
    public class Rocfall3Project : CAD3DProject, ICAD3DStagedProject
    {
        #region Beginning, Constructors, and Serialization (BETA 1.0)
        /// <summary>
        /// Set by DoPreActions when an action invalidates results, then read and cleared by
        /// DoPostActions, so "ResultsRefreshed" is raised once per such action.
        /// </summary>
        private bool _resultsRefreshed ;
        public PersistentRocfall3ProjectData PersistDocData;
        public ResultsDataTypesSettings ResultsToUse;

        /// <summary>
        /// Order matters here: the model graph must exist before the selection filter and undo
        /// managers are set, and Units.TimeUnit is fixed before Rocfall3ProjectSettings is built
        /// from Units.
        /// </summary>
        public Rocfall3Project (string location, bool tempLoc, bool createDefaultProperties, ILongActionHandler longActionHandler, string tempTitle_ = "")
            : base(location, tempLoc, longActionHandler, tempTitle_)
        {
            CleanActionID = "";
            PersistDocData = new PersistentRocfall3ProjectData();
            excavation_material = new ExcavationMaterial(null);
            dummy_prop = new DummyProperty(Colors.Transparent);
            Rocfall3ModelGraph = new Rocfall3ModelGraph(this, longActionHandler, new GeometrySettings());
            _geomGraph = Rocfall3ModelGraph;
            // The project listens to property changes on nodes of the model graph through its
            // extended property-changed event.
            Rocfall3ModelGraph.PropertyChangedExtended += OnGeometryNodeAppliedPropertyChanged;
            _geomGraph.GeometryDisplayControl.EntityLevelSelectionFilter = EntityLevel.ENTITY;
            EmptyUndoRedoManager = new UndoRedoManager(this);
            if (createDefaultProperties)
            {
                // The default stage is added before the stage handlers below are attached, so this
                // addition does not raise "NumStages".
                addStage(new Stage("Stage 1"));
            }
            PreviewStageCollectionChange += OnPreviewStagesChange;
            Stages.CollectionChanged += OnStagesChanged;
            Units.TimeUnit = Units.TimeUnits.SECONDS;
            ProjectSettings = new Rocfall3ProjectSettings(Units);
            ProjectSettings.io_defaults(true, this);
            _lastFileSaveTime = DateTime.Now;
            InitializeProperties(createDefaultProperties);
            ResultsToUse = new ResultsDataTypesSettings();
            CachedResults = new ResultsCache(Units);
            StatsResults = new ResultsStatistics(this);
            string tempDirectory = TemporaryPersistence.getTemporaryDirectory();
            // A trailing backslash is always appended; when no temporary directory is available
            // the base path is just "\\".
            TempFiles = new TemporaryFiles((string.IsNullOrEmpty(tempDirectory) ? "" : tempDirectory) + "\\");
        }

        public bool ImportingOtherProject { get; set; }
        public bool ShiftComputeNodesToOrigin { get; set; } = true;
        public bool HasExecutedRunComputeThisSession { get; set; }        
        /// <summary>
        /// Called before a project is saved.
        /// </summary>
        /// <param name="temporaryPersistence"></param>
        /// <returns></returns>
        public override bool CheckAndWarnCRC(TemporaryPersistence temporaryPersistence)
        {
            return CanSaveOrSaveAs();
        }

        /// <summary>
        /// Blocks saving only when all three hold: the file was saved with a version number below
        /// 1.009, the graph holds a RockPathsNode, and no compute has run this session. A recompute
        /// sets the session flag and lifts the block.
        /// </summary>
        public bool CanSaveOrSaveAs()
        {
            bool isOldVersion = file_saved_version < 1.009;
            bool hasRockPath = GeomGraph.Nodes.Any(x => x is RockPathsNode);

            if (isOldVersion && hasRockPath && !HasExecutedRunComputeThisSession)
            {
                MessageBox.Show("The current results are saved with a previous version of RocFall3. In order to proceed, please recompute or clear the results.",
                    "Version Outdated", MessageBoxButton.OK);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Called after a project has been saved. 
        /// Checks the last action in the undoStack and sets the Clean ID to it.
        /// </summary>
        public override void notifyAfterSave ()
        {
            // Records the ID of the top undo action as the clean point after the save, or "" when
            // the undo stack is empty.
            base.notifyAfterSave();
            var c = UndoRedoManager.UndoStack.Count;
            if (c == 0)
                CleanActionID = "";
            else
                CleanActionID = UndoRedoManager.UndoStack[c-1].ID;
        }

        /// <summary>
        /// Called after a project has been loaded. Refreshes the properties collection.
        /// </summary>
        /// <param name="log"></param>
        public override void notifyAfterLoad (out string log)
        {
            base.notifyAfterLoad(out log);

            // The used-properties view filter depends on node assignments, so it is re-evaluated
            // once loading has restored the graph.
            _usedProperties.Refresh();

            // set IsDormant to false for all the project on save load
            foreach (GeometryNode node in GeomGraph.GeometryNodes)
            {
                if (node.Sub != null)
                {
                    node.Sub.IsDormant = false;
                }
            }
            // Keeps the long-action handler alive with a refresh interval of 1000, in whatever
            // unit KeepAlive uses.
            LongActionHandler.KeepAlive(refresh_internval: 1000);
        }

        /// <summary>
        /// Elevation is the projection of the point onto the direction opposite gravity. With
        /// gravity (0, 0, -1), v is (0, 0, 1) and the point (5, 2, 40) gives 40. A non-unit gravity
        /// vector scales the result by its length.
        /// </summary>
        public double GetElevationForLocation (Point3D l)
        {
            Vector3D v = -1.0 * ProjectSettings.GravityDirection;
            return Vector3D.Dot(l, v);
        }

        public Rocfall3ModelGraph Rocfall3ModelGraph { get; private set; }
        #endregion
        /// <summary>
        /// For "ImportXYZRGB", the call expects the model graph in ps[0] and the imported entity in
        /// ps[2]; ps[1] is not read here. The entity is wrapped as a slope node named "Slope". In
        /// every other case, or when either cast fails, the base class picks the action.
        /// </summary>
        public override UndoableAction GetAppropriateAction (string actionName, params object[] ps)
        {
            if (actionName == "ImportXYZRGB")
            {
                Rocfall3ModelGraph PmG = ps[0] as Rocfall3ModelGraph;
                Entity entity = ps[2] as Entity;

                if (PmG != null && entity != null)
                    return new AddRocfallSlopeAction(PmG, "Slope", entity, null);
            }

            return base.GetAppropriateAction(actionName: actionName, ps: ps);
        }
        #region Undo/Redo, ActionAffectsResults and Do Pre/Post Actions (BETA 1.0)
        /// <summary>
        /// Used to return in UndoRedoManager if stage change has occurred during temporary geom operation.  
        /// Since stage cannot be changed during a temporary geom operation, this is valid.
        /// </summary>
        public UndoRedoManager EmptyUndoRedoManager { get; protected set; }

        /// <summary>
        /// The currently active Undo Redo Manager.  It will be changed if an Temp Graph operation is in progress.
        /// </summary>
        public override UndoRedoManager CurrentUndoRedoManager
        {
            // While any operation other than "Idle" is active, undo/redo goes to the temporary
            // geometry graph's manager, or to the empty manager when undo/redo is disabled for
            // that operation. Otherwise the project's main manager is used.
            get
            {
                if (ActiveOperation != "Idle")
                { 
                    if (DisableUndoRedoForTempGeomOperation)
                    {
                        return EmptyUndoRedoManager;
                    }
                    return Rocfall3ModelGraph.TemporaryGeom.UndoRedoManager;
                }
                else
                    return UndoRedoManager;
            }
        }
        #endregion

        #region Temporary Data, Graph, etc (BETA 1.0)

        public ResultsCache CachedResults { get; }
        public ResultsStatistics StatsResults { get; }
        public bool IsTempComputeSaved { get; set; } = false;

        public string TempBaseFile { get; set; }
        /// <summary>
        /// Runs before an undoable action. Only actions whose "Results" flag is present and true
        /// raise ActionAffectsResults, mark the compute invalid, and set the flag that
        /// DoPostActions consumes.
        /// </summary>
        public override void DoPreActions (UndoableAction action)
        {
            if (!action.Affects.ContainsKey("Results"))
                return;

            if (action.Affects.ContainsKey("Results") && action.Affects["Results"])
            {                
                ActionAffectsResults?.Invoke();
                _resultsRefreshed = true;
                UndoRedoManager.setIsComputeValid(UndoRedoManager.eComputeValid.INVALID);
            }
        }

        /// <summary>
        /// Raised by DoPreActions for result-affecting actions and also on demand through
        /// RaiseActionAffectsResults.
        /// </summary>
        public event Action ActionAffectsResults;

        public void RaiseActionAffectsResults ()
        {
            ActionAffectsResults?.Invoke();
        }

        /// <summary>
        /// Actions without a "Results" key skip all post-processing, including the materials
        /// update, so AFFECTS_MATERIALS only takes effect when a "Results" key is also present.
        /// </summary>
        public override void DoPostActions (UndoableAction action)
        {
            if (!action.Affects.ContainsKey("Results"))
                return;

            if (action.Affects.ContainsKey(AFFECTS_MATERIALS) && action.Affects[AFFECTS_MATERIALS])
            {
                UpdateMaterialRegionNode();
            }

            // Clearing the flag before raising the event means one notification per
            // result-invalidating action.
            if (_resultsRefreshed)
            {
                _resultsRefreshed = false ;
                RaisePropertyChanged("ResultsRefreshed") ;
            }

            // Runs after every action carrying a "Results" key, whether or not it invalidated
            // results.
            TryInheritForAllDerivedNodes(); 
        }

        #endregion
        #region Look-up Tables, Material Deatils, GUI Linkages, etc? (BETA 1.0)

        /// <summary>
        /// For this project the only available default roles are construction and geology
        /// </summary>
        /// <returns></returns>
        public override List<string> GetApplicableRoles ()
        {
            return new List<string>() {
                CAD3DGraph.CONSTRUCTION_ROLE,
                "Geology"
            };
        }

        public override List<String> GetApplicableCuttingPlaneSpecialLayers ()
        {
            return new List<string>() { };
        }

        /// <summary>
        /// Called when the user chooses to change all properties from one unit to another.
        /// Only handles MaterialData properties.
        /// </summary>
        /// <param name="oldUnit"></param>
        /// <param name="newUnit"></param>
        public void ChangePropertyUnits (Units oldUnit, Units newUnit)
        {
            foreach (PropertyData p in PropertyLibrary)
            {
                if (p is MaterialData)
                {
                    p.ConvertToUnit(oldUnit, newUnit);
                }     
            }
        }

        /// <summary>
        /// Resets property inputs to project default for materials.
        /// </summary>
        /// <param name="newUnit"></param>
        public void ChangePropertyUnits (Units newUnit)
        {
            foreach (PropertyData p in PropertyLibrary)
            {
                if (p is MaterialData)
                {
                    (p as MaterialData).restoreDefaults(newUnit);
                }
            }
        }


        /// <summary>
        /// Detemines if the given node's applied property has changed since the last stage.
        /// </summary>
        /// <param name="gn"></param>
        /// <param name="s"></param>
        /// <param name="project"></param>
        /// <returns></returns>
        public static bool HasMaterialChanged (GeometryNode gn, Stage s, IStagedProject project)
        {
            //first stage do not have previous stage nor changed material
            Stage fstage = project.Stages.First();
            if (s == fstage)
            {
                return true;
            }

            var applied_materials = gn.AppliedProperties;
            Stage prevStage = project.previous(s);
            // Both lookups index AppliedProperties by stage, so the node must have entries for s
            // and for the stage before it.
            PropertyData curr = applied_materials[s];
            PropertyData prev = applied_materials[prevStage];

            bool isCurrExcavated = curr == null || curr == project.ExcavatedMaterialOb();
            bool isPrevExcavated = prev == null || prev == project.ExcavatedMaterialOb();

            // current stage material is excavated mat, but the previous stage is not excavated mat
            if (isPrevExcavated && !isCurrExcavated)
            {
                return true;
            }
            else if (isPrevExcavated && isCurrExcavated)
            {
                return false;
            }
            else if(!isPrevExcavated && isCurrExcavated)
            {
                return true;
            }
            else   // neither are excavated mat
            {
                // Here both values are non-null and not the excavated material; they are compared
                // by ID rather than by reference.
                var cm = curr as MaterialData;
                var pm = prev as MaterialData;

                // the actual prop is different
                if(cm.ID != pm.ID)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Compares by reference the property each geometry node has at stage s, and returns on the
        /// first match.
        /// </summary>
        public override bool IsMaterialUsed (PropertyData prop, Stage s)
        {
            foreach (GeometryNode gn in Rocfall3ModelGraph.GeometryNodes)
            {
                if (gn.AppliedProperties[s] == prop)
                {
                    return true ;
                }
            }

            return false ;
        }

        /// <summary>
        /// Rejects data whose ID is already in the library. A new MaterialData becomes the graph
        /// default when MaterialsLibrary (which hides derived materials) is empty, or when the
        /// current default is null or derived. An existing non-derived default is never replaced.
        /// Non-material data is added without touching the default.
        /// </summary>
        public override bool AddPropertyData (PropertyData data)
        {
            bool added = false;
            if (!_propertyLibrary.Contains(data.ID))
            {
                if (MaterialsLibrary.IsEmpty)
                {
                    if (data is MaterialData)
                    {
                        Rocfall3ModelGraph.DefaultPropertyData = data;
                    }
                }
                else
                {
                    MaterialData currentDefault = Rocfall3ModelGraph.GetCurrentDefaultProperty() as MaterialData;
                    if (currentDefault == null || currentDefault.isDerivedMaterial)
                    {
                        if (data is MaterialData)
                        {
                            Rocfall3ModelGraph.DefaultPropertyData = data;
                        }
                    }
                }
                _propertyLibrary.Add(data);
                // After adding, listeners are notified and every filtered view is refreshed so the
                // new item shows up in its library.
                RaisePropertyChanged("PropertyLibrary", _propertyLibrary, _propertyLibrary, null);
                RefreshAllPropertyLibraries();
                added = true;
            }
            return added;
        }

        /// <summary>
        /// Removes every non-derived MaterialData; derived materials, barriers, rock groups,
        /// seeders and other data stay. Always returns true.
        /// </summary>
        public override bool FlushPropertyData ()
        {
            var toRemove = new List<PropertyData>();
            foreach (PropertyData p in _propertyLibrary)
            {
                // Removal is deferred to a second loop because _propertyLibrary cannot be changed
                // while it is being enumerated.
                if (p is MaterialData && !(p as MaterialData).isDerivedMaterial)
                {
                    toRemove.Add(p);
                }
            }
            foreach (PropertyData p in toRemove)
            {
                _propertyLibrary.Remove(p);
            }
            RaisePropertyChanged("PropertyLibrary", _propertyLibrary, _propertyLibrary, null);
            RefreshAllPropertyLibraries();
            return true;
        }

        public override bool RemovePropertyData (PropertyData data)
        {
            bool removed = base.RemovePropertyData(data);
            // When the removed item was the current default, the default falls back to the first
            // non-derived material left in PropertyLibrary, or null if none remains.
            if (removed && GeomGraph.GetCurrentDefaultProperty() != null && data.ID == GeomGraph.GetCurrentDefaultProperty().ID)
            {
                GeomGraph.DefaultPropertyData = PropertyLibrary.FirstOrDefault(p => p is MaterialData && !((MaterialData)p).isDerivedMaterial);
            }
            return removed;
        }

        public override List<PropertyData> GetPropertyList ()
        {
            // Only non-derived materials, barriers and seeders are listed, in that order. Rock
            // groups, barrier designs and section data are left out.
            return MaterialsLibrary.Cast<PropertyData>()
                .Concat(BarriersLibrary.Cast<PropertyData>())
                .Concat(SeedersLibrary.Cast<PropertyData>())
                .ToList();
        }

        public void CollectAffectedProperties (CAD3DNode node, List<PropertyData> properties)
        {
        }
        #endregion

        #region Bindable Library View Collections / Sources (BETA 1.0)
        /// <summary>
        /// All these views filter the one shared PropertyLibrary. They are null until
        /// InitializeAllPropertyLibraries runs, and RefreshAllPropertyLibraries dereferences them.
        /// </summary>
        public ICollectionView MaterialsLibrary { get; private set; } = null;
        public ICollectionView BarriersLibrary { get; private set; } = null;
        public ICollectionView BarrierDesignsLibrary { get; private set; } = null;

        public ICollectionView RockTypesLibrary { get; private set; } = null;
        /// <summary>
        /// A plain list rather than a view, so RefreshAllPropertyLibraries does not refresh it.
        /// </summary>
        public List<ShapeData> ShapesLibrary { get; private set; } = null;
        public ICollectionView SeedersLibrary { get; private set; } = null;
        public ICollectionView SectionDataLibrary { get; private set; } = null;


        /// <summary>
        /// View sources produced by InitPropDataLib alongside each view, one per library.
        /// </summary>
        private CollectionViewSource _usedPropertiesViewSource;
        private CollectionViewSource _materialsViewSource;
        private CollectionViewSource _barriersViewSource;
        private CollectionViewSource _barrierDesignsLibraryViewSource;
        
        private CollectionViewSource _rockTypesViewSource;
        private CollectionViewSource _seedersViewSource;
        private CollectionViewSource _sectionDataViewSource;

        /// <summary>
        /// Builds one filtered view per kind over PropertyLibrary. Each predicate decides
        /// membership, and section data is selected by type instead. The same tempCol variable is
        /// reused as the out target for each call.
        /// </summary>
        protected override void InitializeAllPropertyLibraries ()
        {
            ICollectionView tempCol = null;
            // Initialize MaterialsLibrary
            Predicate<object> isMat = (object p) => {
                MaterialData mat = p as MaterialData;
                bool isDrivedMat = mat != null;
                if (isDrivedMat && mat.isDerivedMaterial)
                {
                    isDrivedMat = false;
                }
                return isDrivedMat ;
            };
            InitPropDataLib(PropertyLibrary, out _materialsViewSource, out tempCol, isMat, true);
            MaterialsLibrary = tempCol;

            // Initialize BarriersLibrary
            Predicate<object> isBar = (object p) => { return p as BarrierData != null; };
            InitPropDataLib(PropertyLibrary, out _barriersViewSource, out tempCol, isBar, true);
            BarriersLibrary = tempCol;

            // Initialize BarrierDesignsLibrary
            Predicate<object> isBarDesigns = (object p) => { return p is BarrierLibraryPropData ; };
            InitPropDataLib(PropertyLibrary, out _barrierDesignsLibraryViewSource, out tempCol, isBarDesigns, true);
            BarrierDesignsLibrary = tempCol;

            // Initialize RockTyps
            Predicate<object> isRockGroup = (object p) => { return p as RockGroupData != null; };

            InitPropDataLib(PropertyLibrary, out _rockTypesViewSource, out tempCol, isRockGroup, true);
            RockTypesLibrary = tempCol;

            // initialize shapes
            ShapesLibrary = ShapeData.GetAllShapes();

            //Initialize Seeders
            Predicate<object> isSeeder = (object p) => { return p as SeederData != null; };
            InitPropDataLib(PropertyLibrary, out _seedersViewSource, out tempCol, isSeeder, true);
            SeedersLibrary = tempCol;

            // Initialize section data
            InitPropDataLib(PropertyLibrary, out _sectionDataViewSource, out tempCol, typeof(SectionData), true);
            SectionDataLibrary = tempCol;
        }

        /// <summary>
        /// Decides which properties count as in use by any geometry node or material layer.
        /// rocklist is a lazy query over the rock types source, so each filter run sees the current
        /// rock groups.
        /// </summary>
        protected override void InitializeUsedPropertyLibrary()
        {
            IEnumerable<RockGroupData> rocklist = RockTypesLibrary.SourceCollection.OfType<RockGroupData>();
            _usedPropertiesViewSource = new CollectionViewSource();
            _usedPropertiesViewSource.Source = PropertyLibrary;
            _usedProperties = _usedPropertiesViewSource.View;
            _usedProperties.Filter = (object p) =>
            {
                if (p is PropertyData)
                {

                    foreach (GeometryNode gn in GeomGraph.GeometryNodes)
                    {
                        // build seedable shape list from rockType
                        var seeder = gn as SeederNode;
                        // For a seeder node, any property other than SeederData is judged only
                        // through the seeder's rock groups. Its applied properties are not
                        // checked, and the loop moves on to the next node.
                        if (seeder != null && !(p is SeederData))
                        {

                            RockGroupData rg = p as RockGroupData;
                            // seeder, p is rock group
                            if (rg != null)
                            {
                                // A rock group is used when its ID appears in this seeder's
                                // RockGroupIDs. Example: RockGroupIDs ["g1"] and rg.ID "g1" gives
                                // true.
                                foreach (string rgid in seeder.SeederProperty.RockGroupIDs)
                                {
                                    if (rgid == rg.ID)
                                    {
                                        return true;
                                    }
                                }
                                continue;
                            }
                            // seeder p is shape, check if it's a assigned to the seeder
                            ShapeData sd = p as ShapeData;

                            if (sd != null)
                            {
                                // A shape is used when any rock group the seeder references lists
                                // the shape ID. IDs with no matching rock group are skipped.
                                foreach (string rockID in seeder.SeederProperty.RockGroupIDs)
                                {
                                    RockGroupData rData = rocklist.FirstOrDefault(x => x.ID == rockID);
                                    if (rData != null)
                                    {
                                        if (rData.ShapeIDs.FirstOrDefault(x => x == sd.ID) != null)
                                        {
                                            return true;
                                        }
                                    }
                                }
                            }
                            continue;
                        } else
                        {
                            // For other nodes, or when p is SeederData, p is used if its ID
                            // matches the node's applied property at any stage.
                            foreach (var ap in gn.AppliedProperties.Values)
                            {
                                if (ap != null && (p as PropertyData).ID.Equals(ap.ID))
                                {
                                    return true;
                                }
                            }
                        }
                    }

                    var mat = p as MaterialData;
                    if (mat != null)
                    {
                        // A material that no node uses still counts as used when any material
                        // layer references it.
                        foreach (var ml in MaterialLayers)
                        {
                            if (ml.materialProperty?.ID == mat.ID)
                                return true;
                        }
                    }
                }
                return false;
            };
        }

        protected override void CreateDefaultProperties(bool createDefaultProperties)
        {
            // Runs whether or not defaults are requested, so the predefined barrier designs are
            // always in the library. The default barrier below takes its design from this list and
            // needs it to be non-empty.
            initBarrierDesignLibrary();
            if (createDefaultProperties)
            {
                    //Derive Property
                    Color materialColor = Color.FromRgb(255, 255, 255);
                    // The derived "Derive" material is made default first and is then replaced by
                    // Bedrock; AddPropertyData also refuses to keep a derived material as default.
                    MaterialData derive_mat = new MaterialData(this, "Derive", materialColor);
                    derive_mat.restoreDefaults(Units);
                    derive_mat.isDerivedMaterial = true;
                    _propertyLibrary.Add(derive_mat);
                    Rocfall3ModelGraph.DefaultPropertyData = derive_mat;

                    //Bedrock Outcrops
                    MaterialData bedrock = new MaterialData(this, "Bedrock Outcrops", Color.FromRgb(107, 119, 141));
                    bedrock.restoreDefaults(Units);
                    // Restitution and friction values use uniform distributions, while friction
                    // angle and damping use no distribution.
                    bedrock.NormalRestitutionStats.set_all_values(0.35, StatsDistribution.StatsDistributionType.STATISTICS_UNIFORM, 0.04);
                    bedrock.TangentialRestitutionStats.set_all_values(0.85, StatsDistribution.StatsDistributionType.STATISTICS_UNIFORM, 0.04);
                    bedrock.DynamicFrictionStats.set_all_values(0.5, StatsDistribution.StatsDistributionType.STATISTICS_UNIFORM, 0.04);
                    bedrock.RollingFrictionStats.set_all_values(0.15, StatsDistribution.StatsDistributionType.STATISTICS_UNIFORM, 0.02);
                    bedrock.FrictionAngleStats.set_all_values(30.0, StatsDistribution.StatsDistributionType.STATISTICS_NONE, 0);
                    bedrock.GroundDampingCoefficientStats.set_all_values(0, StatsDistribution.StatsDistributionType.STATISTICS_NONE, 0);
                    _propertyLibrary.Add(bedrock);
                    Rocfall3ModelGraph.DefaultPropertyData = bedrock;
                    
                    //Talus Cover
                    MaterialData talus = new MaterialData(this, "Talus Cover", Color.FromRgb(109, 152, 134));
                    talus.restoreDefaults(Units);
                    talus.NormalRestitutionStats.set_all_values(0.32, StatsDistribution.StatsDistributionType.STATISTICS_UNIFORM, 0.04);
                    talus.TangentialRestitutionStats.set_all_values(0.8, StatsDistribution.StatsDistributionType.STATISTICS_UNIFORM, 0.04);
                    talus.DynamicFrictionStats.set_all_values(0.5, StatsDistribution.StatsDistributionType.STATISTICS_UNIFORM, 0.04);
                    talus.RollingFrictionStats.set_all_values(0.3, StatsDistribution.StatsDistributionType.STATISTICS_UNIFORM, 0.04);
                    talus.FrictionAngleStats.set_all_values(30.0, StatsDistribution.StatsDistributionType.STATISTICS_NONE, 0);
                    talus.GroundDampingCoefficientStats.set_all_values(0, StatsDistribution.StatsDistributionType.STATISTICS_NONE, 0);
                    _propertyLibrary.Add(talus);

                    //Asphalt
                    MaterialData asphalt = new MaterialData(this, "Asphalt", Color.FromRgb(154, 155, 148));
                    asphalt.restoreDefaults(Units);
                    asphalt.NormalRestitutionStats.set_all_values(0.4, StatsDistribution.StatsDistributionType.STATISTICS_UNIFORM, 0.04);
                    asphalt.TangentialRestitutionStats.set_all_values(0.9, StatsDistribution.StatsDistributionType.STATISTICS_UNIFORM, 0.03);
                    asphalt.DynamicFrictionStats.set_all_values(0.5, StatsDistribution.StatsDistributionType.STATISTICS_UNIFORM, 0.04);
                    asphalt.RollingFrictionStats.set_all_values(0.1, StatsDistribution.StatsDistributionType.STATISTICS_UNIFORM, 0.01);
                    asphalt.FrictionAngleStats.set_all_values(30.0, StatsDistribution.StatsDistributionType.STATISTICS_NONE, 0);
                    asphalt.GroundDampingCoefficientStats.set_all_values(0, StatsDistribution.StatsDistributionType.STATISTICS_NONE, 0);
                    _propertyLibrary.Add(asphalt);

                    // Default barrier
                    BarrierData db = new BarrierData(this, "Default Barrier", PropertyList.getDefaultPropertyColor(0,
                        BarrierData.DEFAULT_COLOURS,
                        BarrierData.BLEND_MAX_FACTOR,
                        BarrierData.BLEND_STEP_SIZE));
                    db.restoreDefaults(Units);
                    db.PredefinedBarrierDesign = predefinedBarierDesignLibrary.First();
                    _propertyLibrary.Add(db);

                    // The first rock group and the first seeder take colours from their own
                    // palettes, each at index 0.
                    RockGroupData r = new RockGroupData(this, "Group 1", PropertyList.getDefaultPropertyColor(0,
                        RockGroupData.DEFAULT_COLOURS,
                        MaterialData.BLEND_MAX_FACTOR,
                        MaterialData.BLEND_STEP_SIZE));

                    _propertyLibrary.Add(r);

                    SeederData sdata = new SeederData(this, "Seeder Property 1", PropertyList.getDefaultPropertyColor(0,
                        SeederData.DEFAULT_COLOURS,
                        MaterialData.BLEND_MAX_FACTOR,
                        MaterialData.BLEND_STEP_SIZE));

                    // Links the seeder to the rock group by ID, so the used-properties filter sees
                    // this group through any node using the seeder.
                    sdata.RockGroupIDs.Add(r.ID); // add the first rockGroup as default rockgroup

                    _propertyLibrary.Add(sdata);
                
            }

        }

        private List<BarrierLibraryPropData> predefinedBarierDesignLibrary { get; set; }

        /// <summary>
        /// Helper function used when need to re-init barrier design library.
        /// </summary>
        public void initBarrierDesignLibrary ()
        {
            // Each call loads the designs from file and appends them to _propertyLibrary. The
            // field holds only the latest loaded list.
            predefinedBarierDesignLibrary = BarrierLibraryPropData.InitBarrierDesignLibraryFromFile (this);
            _propertyLibrary.AddRange(predefinedBarierDesignLibrary);
        }

        /// <summary>
        /// Re-applies each view's filter after the shared library changes. ShapesLibrary is not
        /// included.
        /// </summary>
        protected override void RefreshAllPropertyLibraries()
        {
            MaterialsLibrary.Refresh();
            BarriersLibrary.Refresh();
            BarrierDesignsLibrary.Refresh();          
            RockTypesLibrary.Refresh();
            SeedersLibrary.Refresh();
            SectionDataLibrary.Refresh();
        }

        public override void SignalOverlayTableUpdates()
        {
            RaisePropertyChanged("PropertyLibrary");
        }

        public bool AnyMaterialRegionsDefined ()
        {
            // True only when at least one material layer has a non-empty region list; with no
            // layers at all it returns false.
            if(MaterialLayers.Count > 0)
            {
                if (MaterialLayers.Any(x => x.regionList.Count > 0))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Material Regions (BETA 1.0)
        protected List<MaterialLayerData> _materialLayers;

        public List<MaterialLayerData> MaterialLayers
        {
            get
            {
                // Created lazily, so callers never get null even before any layer is added.
                if (_materialLayers == null)
                {
                    _materialLayers = new List<MaterialLayerData>();
                }
                return _materialLayers;
            }
        }
        #endregion

        #region Listen-In to Model Setting Changes (BETA 1.0)

        /// <summary>
        /// Keeps the order of Stages, so the index of a name matches the stage's position.
        /// </summary>
        public List<String> GetFullNameStageList (LORRAVIA.Units units)
        {
            var sl = new List<String>();
            foreach (var s in Stages)
            {
                sl.Add (s.GetFullName (units, false));
            }
            return sl;
        }

        public void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args)
        {

        }

        public void OnStagesChanged (object sender, NotifyCollectionChangedEventArgs args)
        {
            RaisePropertyChanged("NumStages");
        }

        public MaterialData DefaultMaterial()
        {
            // Returns the first item in the materials view's current order. That item is never a
            // derived material, or null if the view is empty.
            foreach (var ob in MaterialsLibrary)
            {
                var mv = ob as MaterialData;
                if (mv != null)
                    return mv;

            }
            return null;
        }

        public BarrierData DefaultBarrier()
        {
            // Same rule as DefaultMaterial, applied to the barriers view.
            foreach (var ob in BarriersLibrary)
            {
                var bv = ob as BarrierData;
                if (bv != null)
                    return bv;

            }
            return null;
        }

        /// <summary>
        /// A change to the "Method" setting raises "isTimeOn".
        /// </summary>
        public void OnGWSettingMethodChanged (object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.Properties.ContainsKey("Method"))
            {
                RaisePropertyChanged("isTimeOn");
            }
        }

        public void OnDynamicSettingEnabledChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // A change to "is_dynamic_on" raises "isTimeOn".
            if (args.Properties.ContainsKey("is_dynamic_on"))
            {
                RaisePropertyChanged("isTimeOn");
            }
        }

        public Rocfall3ProjectSettings ProjectSettings { get; set; }

        #endregion

        #region Stage (BETA 1.0)
        public void UpdateMaterialRegionNode()
        {
            CreateOrUpdateMaterialRegionNode(this);
        }

        /// <summary>
        /// Assumes the graph has at most one MaterialRegionNode; SingleOrDefault throws if it finds
        /// more. A missing node is added through the undo manager only when some material region is
        /// defined. An existing node is made visible and recomputed whatever the region state.
        /// </summary>
        public static void CreateOrUpdateMaterialRegionNode(Rocfall3Project proj)
        {
            var node = proj.GeomGraph.Nodes.OfType<MaterialRegionNode>().SingleOrDefault();

            if (node == null)
            {
                if (proj.AnyMaterialRegionsDefined())
                {
                    MaterialRegionNode zd = new MaterialRegionNode(Guid.NewGuid().ToString(),
                                                        "Material Region View",
                                                        null,
                                                        proj.Rocfall3ModelGraph,
                                                        true);


                    UndoableAction act = new AddNodeAction(actionName: "Add Material Region View",
                                                            graph: proj.Rocfall3ModelGraph,
                                                            nodeToAdd: zd);



                    // On failure the action log is shown and nothing further is done.
                    if (!proj.UndoRedoManager.DoAction(act))
                    {
                        MessageBox.Show("Error creating material region view.\n\n" + act.Log);
                        return;
                    }
                }
            }
            else
            {
                node.IsVisibleOverride = true;
                node.ForceRecompute();
            }
        }

        public void UpdateAutoAssignedMaterialRegionNode()
        {
            CreateOrUpdateAutoAssignedMaterialRegionNode(this);
        }

        /// <summary>
        /// Unlike the plain region node, the auto-assigned node is created even when aamrd is null.
        /// An existing node is edited only when aamrd is given.
        /// </summary>
        public static void CreateOrUpdateAutoAssignedMaterialRegionNode(Rocfall3Project proj, AutoAssignedMaterialRegionData aamrd = null)
        {
            var node = proj.GeomGraph.Nodes.OfType<AutoAssignedMaterialRegionNode>().SingleOrDefault();

            // doesn't exist then create new and add to the model graph
            if (node == null)
            {
                AutoAssignedMaterialRegionNode zd = new AutoAssignedMaterialRegionNode(
                                                        Guid.NewGuid().ToString(),
                                                        "Auto Assigned Material Region View",
                                                        null,
                                                        proj.Rocfall3ModelGraph,
                                                        true, 
                                                        aamrd);

                UndoableAction act = new AddNodeAction(actionName: "Add Auto Assigned Material Region View",
                                                        graph: proj.Rocfall3ModelGraph,
                                                        nodeToAdd: zd);

                // Flagging the add as affecting results makes DoPreActions invalidate the compute
                // when this node is created.
                act.Affects["Results"] = true;

                if (!proj.UndoRedoManager.DoAction(act))
                {
                    MessageBox.Show("Error creating auto assigned material region view.\n\n" + act.Log);
                    return;
                }
            }
            else
            {
                if(aamrd != null)
                {
                    UndoableAction act = new EditAutoAssignedMaterialRegionAction(proj, node.AssignedData, aamrd);

                    if (!proj.UndoRedoManager.DoAction(act))
                    {
                        MessageBox.Show("Error editing auto assigned material region view.\n\n" + act.Log);
                    }

                    // The node is made visible and recomputed even if the edit action failed.
                    node.IsVisibleOverride = true;
                    node.ForceRecompute();
                }
            }
        }
        public override void update_affects_flags_for_action(UndoableAction action)
        {
            // Project summary updates are marked as not affecting results, so DoPostActions still
            // runs for them but no invalidation happens.
            if (action is UpdateProjectSummaryAction)
                action.Affects.Add("Results", false);
        }

        public override LORRAVIA.Units GetUnits()
        {
            return Units;
        }

        /// <summary>
        /// True when the model graph holds at least one RocfallSlopeNode.
        /// </summary>
        public bool IsSlopeSurfaceDefined()
        {
            return Rocfall3ModelGraph.Nodes.Where(x=>x is RocfallSlopeNode).FirstOrDefault() != null;
        }


        /// <summary>
        /// Key that DoPostActions looks up in an action's Affects flags to decide whether to
        /// rebuild the material-region node.
        /// </summary>
        public static String AFFECTS_MATERIALS = "Materials";

        #endregion

        public TemporaryFiles TempFiles { get; private set; }

        public void UpdateStages (List<Stage> update_stages)
        {
            //No stage files for now
        }

        /// <summary>
        /// Maps each seeder node's UID to its name; Dictionary.Add throws on a duplicate UID.
        /// </summary>
        public Dictionary<string, string> GetSeederIDNameLookup ()
        {
            var seeders = GeomGraph.Nodes.Where(x => x is SeederNode);

            Dictionary<string, string> IDToName = new Dictionary<string, string> (seeders.Count ());            
            foreach (var seeder in seeders)
            {
                IDToName.Add(seeder.UID, seeder.Name);
            }
            return IDToName;
        }

        /// <summary>
        /// Maps each rock group's ID to its name; Dictionary.Add throws on a duplicate ID.
        /// </summary>
        public Dictionary<string, string> GetGroupIDNameLookup()
        {
            var groups = PropertyLibrary.Where(x => x is RockGroupData);
            Dictionary<string, string> IDToName = new Dictionary<string, string>(groups.Count());
            foreach (var g in groups)
            {
                IDToName.Add(g.ID, g.Name);
            }
            return IDToName;
        }

        /// <summary>
        /// Keys are positions in the materials view, so derived materials get no index. In a
        /// default project, if the view keeps insertion order, Bedrock is 0, Talus is 1 and Asphalt
        /// is 2.
        /// </summary>
        public Dictionary<int, string> GetMaterialPropIndexNameLookup()
        {
            var mprops = MaterialsLibrary.Cast<MaterialData>();
            var mPath = new Dictionary<int, string>(mprops.Count());
            for (int i = 0; i < mprops.Count(); i++)
            {
                mPath.Add(i, mprops.ElementAt<MaterialData>(i).Name);
            }
            return mPath;
        }
    }
}
