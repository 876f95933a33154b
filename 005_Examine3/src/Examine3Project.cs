/*
 * Project state for a staged 3D model: it holds the model graph and its surface mesh, analysis,
 * mesh, field-stress and seismic settings, the property library with its filtered views, and a
 * cache of results. The constructor hooks mesh and graph events into the project's own change
 * notifications, and the load and save hooks restore a working state and record which undo action
 * matches the saved file. The undo hooks AddPreActions, DoPreActions, AddPostActions and
 * DoPostActions add cascading node deletions and check an action's "Mesh", "Zones" and "Results"
 * flags. When those flags are set, the hooks invalidate the compute file and cached results, and
 * afterwards they rebuild or post-process the mesh. The private _resultsRefreshed flag is set by
 * DoPreActions and TryRefreshResults and is consumed only by DoPostActions, which raises
 * ResultsRefreshed once and then clears it.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using devDept.Eyeshot;
using devDept.Geometry;
using LORRAVIA;
using LORRAVIA.StageFactors;
using TunnelProfiler;
using Units = LORRAVIA.Units;

namespace Examine3
{
    public class Examine3Project : CAD3DProject, IExternalValidatedProject
    {
        // Demand that all project properties are public
        #region Project Properties

        public readonly ResultsCache CachedResults;

        /// <summary>
        /// Settings object holding which result data types to use; it is created in the constructor
        /// after the property set-up.
        /// </summary>
        public ResultsDataTypesSettings ResultsToUse;

        private AnalysisSettings _analysisSetting;
        private Examine3MeshSettings _meshSetting;

        /// <summary>
        /// Construction order matters: the model graph must exist before its events are hooked, and
        /// _analysisSetting must exist before FldStress and SeismicLoad read its Units. When
        /// createDefaultProperties is false, the defaults are skipped because loaded data is
        /// expected to fill them in.
        /// </summary>
        public Examine3Project(string location, bool tempLoc, bool createDefaultProperties, ILongActionHandler longActionHandler, string tempTitle_ = "") : base(location, tempLoc, longActionHandler, tempTitle_)
        {
            // An empty CleanActionID is the same value notifyAfterSave stores when the undo stack
            // is empty.
            CleanActionID = "";
                        
            PersistDocData = new PersistentExamineProjectData();

            #region Initialize Properties with dummy data
            excavation_material = new ExcavationMaterial(null);
            dummy_prop = new DummyProperty();
            #endregion // Initialize Properties with dummy data

            // The same graph instance is kept both as Examine3ModelGraph and as the base class's
            // _geomGraph, so base and derived code work on one graph.
            Examine3ModelGraph = new Examine3ModelGraph(this, longActionHandler, new GeometrySettings());
            _geomGraph = Examine3ModelGraph;

            // We need the add project-specific *then* base class pl hooks
            Examine3ModelGraph.PropertyChangedExtended += base.OnGeomExternalChanged;
            Examine3ModelGraph.PropertyChangedExtended += base.OnGeometryNodeAppliedPropertyChanged;

            // Only "MeshPostProcessed" changes on the surface mesh are passed on; see
            // OnSurfaceMeshChanged.
            Examine3ModelGraph.SurfaceMesh.PropertyChanged += OnSurfaceMeshChanged;
            Examine3ModelGraph.SurfaceMesh.NotifyMeshFinishedPostProcessing += OnSurfaceMeshFinishedPostProcessing;

            _geomGraph.GeometryDisplayControl.EntityLevelSelectionFilter = EntityLevel.ENTITY;

            // Returned by CurrentUndoRedoManager while a non-idle operation runs with
            // DisableUndoRedoForTempGeomOperation set, so undo and redo during that operation do
            // nothing to the model.
            EmptyUndoRedoManager = new UndoRedoManager(this);

            if (createDefaultProperties)
            {
                // A new project gets a single stage named "Stage 1"; projects that will be loaded
                // start with no stages.
                addStage(new Examine3Stage("Stage 1"));
            }

            PreviewStageCollectionChange += OnPreviewStagesChange;
            Stages.CollectionChanged += OnStagesChanged;

            _analysisSetting = new AnalysisSettings(Units);
            _lastFileSaveTime = System.DateTime.Now;
            // New projects start with the LOW mesh density.
            _meshSetting = new Examine3MeshSettings(Examine3MeshSettings.eMeshDensity.LOW);

            FldStress = new FieldStress();

            if (createDefaultProperties)
            {
                FldStress.restoreDefaults(_analysisSetting.Units);
            }

            // Without defaults the seismic loading is left dormant; notifyAfterLoad wakes it once
            // the file's data is in place.
            SeismicLoad = new Examine3SeismicLoading(this);
            if (createDefaultProperties)
            {
                SeismicLoad.restoreDefaults(_analysisSetting.Units);
            }
            else
            {
                SeismicLoad.IsDormant = true;
            }

            // The property set-up overrides in this class read _analysisSetting.Units and
            // Examine3ModelGraph, and both are assigned above this call.
            InitializeProperties(createDefaultProperties);
            ResultsToUse = new ResultsDataTypesSettings();
            // CachedResults is readonly, so this is the only place it can be assigned;
            // DoPreActions clears it and CheckResultsAvailability queries it.
            CachedResults = new ResultsCache(this);

            // Relays ActiveOperation changes as a change of CurrentUndoRedoManager, because that
            // getter depends on the active operation.
            this.PropertyChangedExtended2 += OnActiveOperationChanged2;

            infoviewOptions = new Examine3InfoViewOptions();

            string td = TemporaryPersistence.getTemporaryDirectory();
            // The temporary directory gets a trailing backslash so file names can be appended
            // directly, for example a directory of C:\Temp becomes C:\Temp\.
            TempFiles = new TemporaryFiles(string.Format("{0}\\", string.IsNullOrEmpty(td) ? "" : td));
        }

        public Point3D ExternalExpansionFactorDefault
        {
            // A new (3, 3, 3) point is built on each get, so a caller that changes the returned
            // point does not change the default.
            get { return new Point3D(3, 3, 3); }
        }

        /// <summary>
        /// Defaults to true for every project, including loaded ones, until something sets it.
        /// </summary>
        public bool ShiftComputeNodesToOrigin { get; set; } = true;

        private InfoViewOptions _infoviewOptions;

        public Examine3InfoViewOptions infoviewOptions
        {
            // The value is stored as the base InfoViewOptions type and cast back here; the setter
            // only accepts Examine3InfoViewOptions, so the cast holds for values set through this
            // property.
            get { return _infoviewOptions as Examine3InfoViewOptions; }
            set { _infoviewOptions = value; }
        }

        #endregion Project Properties

        #region Project Behaviour
        // This property must not be identified as requiring a resave to change (for example, it will go unchanged on successful saving operation occurs when it is serialised)
        // which is why it is not explicitly the subject of some undoable operation.
        public bool ImportingRS3Project;

        #region Lifecycle
        /// <summary>
        /// Records the ID of the newest undo action as the clean point after a save. For example,
        /// with three actions on the undo stack, CleanActionID becomes the ID of the third one.
        /// With an empty stack, it is reset to "".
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
        /// Steps run in order after a file is read: wake the seismic loading, re-evaluate the
        /// used-properties filter, clear dormant sub-entities, check for results, and start mesh
        /// construction only if no mesh was loaded. The KeepAlive calls between the longer steps
        /// tell the long-action handler that work is still in progress.
        /// </summary>
        public override void notifyAfterLoad(out string log)
        {
            base.notifyAfterLoad(out log);

            SeismicLoad.IsDormant = false;

            // The used-properties filter scans applied properties on geometry nodes, so it has to
            // be re-run once the loaded nodes are present.
            _usedProperties.Refresh();

            foreach (GeometryNode gn in GeomGraph.GeometryNodeEnumerator)
            {
                gn.SetSubEntityDormant(false);
            }

            LongActionHandler.KeepAlive(1000);

            CheckResultsAvailability();

            LongActionHandler.KeepAlive(1000);

            if (!Examine3ModelGraph.SurfaceMesh.MeshExists)
            {
                Examine3ModelGraph.SurfaceMesh.BeginConstructMesh();
            }

            LongActionHandler.KeepAlive(1000);
        }
        #endregion Lifecycle

        #region Observations
        /// <summary>
        /// Elevation is the projection of the point onto the direction opposite gravity. For
        /// example, with gravity (0, 0, -1) the inverse is (0, 0, 1), and the point (5, 2, 10)
        /// gives an elevation of 10. The result is scaled by the length of GravityDirection if that
        /// vector is not a unit vector.
        /// </summary>
        public double GetElevationForLocation(Point3D l)
        {
            var gravityInverse = -1 * AnalysisSetting.GravityDirection;
            return Vector3D.Dot(l, gravityInverse);
        }
        #endregion Observations

        public Examine3ModelGraph Examine3ModelGraph { get; private set; }
        
        public UndoRedoManager EmptyUndoRedoManager { get; protected set; }

#endregion // Project Behaviour

        #region Undo/Redo
        /// <summary>
        /// Picks the manager by state. While idle, the project's main manager is used. During any
        /// other operation, the temporary-geometry graph's manager is used, unless undo is disabled
        /// for that operation, in which case the empty manager is used.
        /// </summary>
        public override UndoRedoManager CurrentUndoRedoManager
        {
            get
            {
                if (ActiveOperation != CAD3DProject.IDLE_OPERATION)
                {
                    if (DisableUndoRedoForTempGeomOperation)
                    {
                        return EmptyUndoRedoManager;
                    }
                    else
                    {
                        return Examine3ModelGraph.TemporaryGeom.UndoRedoManager;
                    }
                }
                else
                {
                    return base.UndoRedoManager;
                }
            }
        }
        #endregion // Undo/Redo

        /// <summary>
        /// Property names raised through RaisePropertyChanged so that listeners can tell mesh,
        /// quality, background-task and results events apart.
        /// </summary>
        public const string SurfaceParameterization = "Surface Parameterization";
        public const string ModelMeshProperty = "ModelMesh";
        public const string ModelMeshProcessedProperty = "ModelMeshProcessed";
        public const string MeshQualityProperty = "MeshQuality";
        public const string AnyActiveBackGroundTaskToShowProperty = "AnyActiveBackGroundTaskToShow";
        public const string ResultsRefreshProperty = "ResultsRefreshed";
        public static readonly string AFFECTS_JOINT_OVERLAY = "JointOverlay";
        public const string PotentialRefinementChangeProperty = "RefinementFlagMightChange";

        public bool IsTempComputeSaved { get; set; }
        public string TempBaseFile { get; set; }

        /// <summary>
        /// Raises the material overlay update first and the joint overlay update second.
        /// </summary>
        public override void SignalOverlayTableUpdates()
        {
            SignalMaterialOverlayTableUpdate();
            SignalJointOverlayTableUpdate();
        }

        public void SignalJointOverlayTableUpdate()
        {
            this.RaisePropertyChanged("JointOverlayUpdate");
        }

        public void SignalMaterialOverlayTableUpdate()
        {
            this.RaisePropertyChanged("MaterialOverlayUpdate");
        }

        /// <summary>
        /// When an action deletes stress grid box field-point nodes, either one node or several at
        /// once, this adds a pre-action that deletes the nodes built on them. These are contour
        /// planes attached to a deleted box, isosurfaces whose only selected grid is a deleted box,
        /// and stress ribbon queries on a deleted box. Example: with boxes A and B, deleting A
        /// keeps an isosurface that selects both A and B. Deleting both boxes removes that
        /// isosurface as well.
        /// </summary>
        public override void AddPreActions(UndoableAction action)
        {
            base.AddPreActions(action);

            // Gathers the box nodes from either action type into one list so the cascade below can
            // treat single and multiple deletes the same way.
            List<StressGridBoxFieldPointNode> deletedBoxNodes = new List<StressGridBoxFieldPointNode>();

            DeleteNodeAction delNodeAction = action as DeleteNodeAction;

            if (delNodeAction != null)
            {
                StressGridBoxFieldPointNode sgbfpn = delNodeAction.NodeToDelete as StressGridBoxFieldPointNode;
                if (sgbfpn != null)
                {
                    deletedBoxNodes.Add( sgbfpn );
                }
            }
            else
            {
                DeleteMultipleNodesAction delMultiNodeAction = action as DeleteMultipleNodesAction;
                if (delMultiNodeAction != null)
                {
                    foreach (CAD3DNode delNode in delMultiNodeAction.DeletedNodes)
                    {
                        StressGridBoxFieldPointNode sgbfpn = delNode as StressGridBoxFieldPointNode;
                        if( sgbfpn != null )
                        {
                            deletedBoxNodes.Add( sgbfpn );
                        }
                    }
                }
            }
            // When no box node is being deleted, no pre-action is added; otherwise one
            // DeleteMultipleNodesAction is always added, even if it finds no dependents.
            if( deletedBoxNodes.Any() )
            {
                // delete any contour and isosurface nodes as well

                IEnumerable<CAD3DNode> allNodes = Examine3ModelGraph.getLeaves(false);

                List<CAD3DNode> extraNodesToDelete = new List<CAD3DNode>();

                foreach (StressGridBoxFieldPointNode deletedBoxNode in deletedBoxNodes)
                {
                    foreach (CAD3DNode node in allNodes)
                    {
                        if (node is ContourPlaneNode)
                        {
                            ContourPlaneNode cpn = node as ContourPlaneNode;
                            if (cpn.PlaneData.AttachedStressGridNodeUID == deletedBoxNode.UID)
                            {
                                extraNodesToDelete.Add(cpn);
                            }
                        }
                        else if (node is IsosurfaceNode)
                        {
                            IsosurfaceNode isn = node as IsosurfaceNode;
                            // An isosurface that also uses other grids is kept here; it is only
                            // removed in the step below when no box node remains at all.
                            if (isn.Data.SelectedStressGridUIDs.Count == 1 &&
                            isn.Data.SelectedStressGridUIDs.Contains(deletedBoxNode.UID))
                            {
                                extraNodesToDelete.Add(isn);
                            }
                        }
                        else if (node is StressRibbonQueryNode)
                        {
                            StressRibbonQueryNode srq = node as StressRibbonQueryNode;
                            if (srq.stressGridBoxUID == deletedBoxNode.UID)
                            {
                                extraNodesToDelete.Add(srq);
                            }
                        }
                    }
                }

                // As long as there are no field point nodes remaining that are not about to be deleted,
                // and we did not previously reach here, then also delete query planes and isosurfaces
                // since we are deleting all field point nodes
                if (!allNodes.Any(node => node is StressGridBoxFieldPointNode && !deletedBoxNodes.Contains(node as StressGridBoxFieldPointNode)))
                {
                    foreach (CAD3DNode node in allNodes)
                    {
                        if (node is Examine3PlaneQueryNode)
                        {
                            extraNodesToDelete.Add((Examine3PlaneQueryNode)node);
                        }
                        else if (node is IsosurfaceNode)
                        {
                            IsosurfaceNode isn = node as IsosurfaceNode;
                            if (isn != null && !extraNodesToDelete.Contains(isn))
                            {
                                extraNodesToDelete.Add(isn);
                            }
                        }
                    }
                }

                action.PreActions.Add(new DeleteMultipleNodesAction(this, extraNodesToDelete));
            }
        }

        /// <summary>
        /// The external shell is invalidated for every action. The rest of this method only runs
        /// for actions whose Affects map has both "Mesh" and "Results" keys;
        /// update_affects_flags_for_action adds both keys, set to false, for project summary
        /// updates.
        /// </summary>
        public override void DoPreActions(UndoableAction action)
        {
            GeomGraph?.InvalidateExternalShell(action);

            if (action.Affects.ContainsKey("Mesh") && action.Affects.ContainsKey("Results"))
            {
                bool dependentsInvalidated = false;
                // A mesh change only invalidates the compute file when an external exists and a
                // mesh has already been built; changing the geometry of an unmeshed model leaves
                // the dependents alone.
                if ((action.Affects.ContainsKey("Mesh") && action.Affects["Mesh"]) && Examine3ModelGraph.External != null && Examine3ModelGraph.DoesMeshExist)
                {
                    dependentsInvalidated = true;
                    UndoRedoManager.setIsComputeValid(UndoRedoManager.eComputeValid.INVALID);
                }
                // A zone change on a meshed model also invalidates the dependents, although it
                // does not trigger the mesh check above.
                if (!dependentsInvalidated && action.Affects.ContainsKey("Zones") && action.Affects["Zones"] && this.Examine3ModelGraph.DoesMeshExist)
                {
                    dependentsInvalidated = true;
                }
                // Example: Mesh=false, Zones=false, Results=true still clears the cache, because
                // the Results flag on its own is enough. In every invalidating case,
                // _resultsRefreshed is set so that DoPostActions raises ResultsRefreshed after the
                // action runs.
                if (dependentsInvalidated ||
                    ((action.Affects.ContainsKey("Results") && action.Affects["Results"])))
                {
                    _resultsRefreshed = true;
                    Examine3ModelGraph.invalidateInterpretNodes();
                    CachedResults.clearResults();
                    UndoRedoManager.setIsComputeValid(UndoRedoManager.eComputeValid.INVALID);
                }
            }
        }

        /// <summary>
        /// After an unpartition leaves the model without an external, the external reference is
        /// cleared first and then its node is deleted, in that order within PostActions.
        /// </summary>
        public override void AddPostActions(UndoableAction action)
        {
            base.AddPostActions(action);

            if (action is UnPartitionExternalAction)
            {
                if (Examine3ModelGraph.GetIsModelExternaless())
                {
                    action.PostActions.Add(new Examine3SetExternalAction(this, Examine3ModelGraph, null));
                    action.PostActions.Add(new DeleteNodeAction(Examine3ModelGraph, Examine3ModelGraph.External));
                }
            }

            // Material overlays are keyed by the inherited AFFECTS_MATERIAL_OVERLAY; joint
            // overlays are keyed by the "JointOverlay" value of AFFECTS_JOINT_OVERLAY.
            if (action.Affects.ContainsKey(AFFECTS_MATERIAL_OVERLAY) && action.Affects[AFFECTS_MATERIAL_OVERLAY])
            {
                SignalMaterialOverlayTableUpdate();
            }
            if (action.Affects.ContainsKey(AFFECTS_JOINT_OVERLAY) && action.Affects["JointOverlay"])
            {
                SignalJointOverlayTableUpdate();
            }
        }

        /// <summary>
        /// Runs after the action, under the same key test as DoPreActions. A mesh change rebuilds
        /// the whole surface mesh. Otherwise listeners are told that refinement flags may have
        /// changed, and a zone-only change re-runs just the mesh post-processing. Example:
        /// Mesh=false, Zones=true gives a PotentialRefinementChange notification followed by
        /// BeginPostProcessMesh.
        /// </summary>
        public override void DoPostActions(UndoableAction action)
        {
            if (action.Affects.ContainsKey("Mesh") && action.Affects.ContainsKey("Results"))
            {
                if (action.Affects.ContainsKey("Mesh") && action.Affects["Mesh"])
                {
                    Examine3ModelGraph.SurfaceMesh.BeginConstructMesh();
                }
                else
                {
                    this.RaisePropertyChanged(PotentialRefinementChangeProperty);
                }
                if ((action.Affects.ContainsKey("Zones") && action.Affects["Zones"]))
                {
                    if( !action.Affects.ContainsKey("Mesh") || !action.Affects["Mesh"] )
                    {
                        Examine3ModelGraph.SurfaceMesh.BeginPostProcessMesh();
                    }
                }
                // Consumes the flag set in DoPreActions or TryRefreshResults, so ResultsRefreshed
                // is raised once for each action, and only for actions that reach this block.
                if (_resultsRefreshed)
                {
                    _resultsRefreshed = false;
                    this.RaisePropertyChanged(ResultsRefreshProperty);
                }

                TryInheritForAllDerivedNodes();
            }
        }

        private bool _resultsRefreshed;

        #region Temporary Persisted Properties
        // These properties are not explicitly stored other than in memory, and should not be considered when saving all the data model, but are incorporated in Examine-specific loading/saving.
        public PersistentExamineProjectData PersistDocData;
        #endregion // Temporary Persisted Properties

        /// <summary>
        /// A new list is returned on each call, so callers may change it freely.
        /// </summary>
        public override List<string> GetApplicableRoles()
        {
            var applicableRoleTypes = new List<string> { CAD3DGraph.CONSTRUCTION_ROLE, CAD3DGraph.EXCAVATION_ROLE, "Geology" };
            
            return applicableRoleTypes;
        }

        public override List<string> GetApplicableCuttingPlaneSpecialLayers()
        {
            var applicableSpecialLayers = new List<string> { Examine3ModelGraph.FIELD_POINT_ROLE };
            
            return applicableSpecialLayers;
        }

        #region Examine 3 Surrogates

        public static event RFCGenericEventHandler NotifyMaterialDataResultsNotShown;

        private string _backGroundTaskName;
        private int _backGroundTaskProgress;
        private string _backGroundTaskInformation;

        private CollectionViewSource _usedPropertiesViewSource;
        private CollectionViewSource _materialsViewSource;
        private CollectionViewSource _jointsViewSource;
        private CollectionViewSource _sectionDataViewSource;
        private CollectionViewSource _displacementViewSource;

        /// <summary>
        /// Fires the static event only when file_saved_version is below 1.025; with no subscribers,
        /// the null-conditional call does nothing.
        /// </summary>
        public void NotifyUserOfOutdatedResultsIfNecessary()
        {
            if(file_saved_version < 1.025)
            {
                NotifyMaterialDataResultsNotShown?.Invoke();
            }
        }

        public void NotifyOfBackGroundTaskChange()
        {
            RaisePropertyChanged(AnyActiveBackGroundTaskToShowProperty);
        }

        /// <summary>
        /// The three background-task setters raise a notification only when the value really
        /// changes, so repeated progress updates with the same value are silent.
        /// </summary>
        public string BackGroundTaskName
        {
            get { return _backGroundTaskName; }
            set {
                if( _backGroundTaskName != value)
                {
                    _backGroundTaskName = value;
                    RaisePropertyChanged("BackGroundTaskName");
                }
            }
        }

        public int BackGroundTaskProgress
        {
            get { return _backGroundTaskProgress; }
            set {
                if( _backGroundTaskProgress != value)
                {
                    _backGroundTaskProgress = value;
                    RaisePropertyChanged("BackGroundTaskProgress");
                }
            }
        }

        public string BackGroundTaskInformation
        {
            get { return _backGroundTaskInformation; }
            set
            {
                if (_backGroundTaskInformation != value)
                {
                    _backGroundTaskInformation = value;
                    RaisePropertyChanged("BackGroundTaskInformation");
                }
            }
        }

        public void OnSurfaceMeshChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "MeshPostProcessed")
            {
                this.RaisePropertyChanged(ModelMeshProperty);
                // Quality listeners receive the model graph as the event argument, while ModelMesh
                // is raised without one.
                this.RaisePropertyChanged(MeshQualityProperty, Examine3ModelGraph);
            }
        }

        public void OnSurfaceMeshFinishedPostProcessing()
        {
            this.RaisePropertyChanged(ModelMeshProcessedProperty);
        }

        /// <summary>
        /// Converts existing values of materials, liner layers, interfaces, beams and PFP data,
        /// plus the field stress, from oldUnit to newUnit. Other property types in the library are
        /// left untouched.
        /// </summary>
        public void ChangePropertyUnits(Units oldUnit, Units newUnit)
        {
            foreach (PropertyData prop in PropertyLibrary)
            {
                if (prop is MaterialData || prop is LinerLayerData || prop is InterfaceData || prop is BeamData || prop is PFPData)
                {
                    prop.ConvertToUnit(oldUnit, newUnit);
                }
            }
            FldStress.ConvertToUnit(oldUnit, newUnit);
        }

        /// <summary>
        /// Unlike the two-argument overload, this discards values and restores defaults in newUnit
        /// for the same five property types. For the field stress, only the unit-dependent defaults
        /// are restored.
        /// </summary>
        public void ChangePropertyUnits(Units newUnit)
        {
            foreach (PropertyData prop in PropertyLibrary)
            {
                if (prop is MaterialData)
                {
                    (prop as MaterialData).restoreDefaults(newUnit);
                }
                else if (prop is LinerLayerData)
                {
                    (prop as LinerLayerData).restoreDefaults(newUnit);
                }
                else if (prop is InterfaceData)
                {
                    (prop as InterfaceData).restoreDefaults(newUnit);
                }
                else if (prop is BeamData)
                {
                    (prop as BeamData).restoreDefaults(newUnit);
                }
                else if (prop is PFPData)
                {
                    (prop as PFPData).restoreDefaults(newUnit);
                }
            }
            FldStress.restoreDefaults_unitDependentValues(newUnit);
        }

        /// <summary>
        /// Decides whether a node's material counts as changed going into stage s. The first stage
        /// always counts as changed, and a null or excavated property counts as excavation. Going
        /// from excavation to material, or from material to excavation, is a change; excavation in
        /// both stages is not. Two materials are compared by ID, so a material with the same ID in
        /// both stages is not a change.
        /// </summary>
        public static bool HasMaterialChanged(GeometryNode gn, Stage s, IStagedProject project)
        {
            Stage firstStage = project.Stages.First();
            if (s == firstStage) return true;
            StageDictionary<PropertyData> appliedProperties = gn.AppliedProperties;

            var prevStage = project.previous(s);
            var matInC = appliedProperties[s];
            var matInP = appliedProperties[prevStage];
            // get also treats unset as excavation
            var isExInC = matInC == null || matInC == project.ExcavatedMaterialOb();
            var isExInP = matInP == null || matInP == project.ExcavatedMaterialOb();
            if (isExInP && !isExInC)
            {
                return true;
            }
            if (isExInP && isExInC)
            {
                return false;
            }
            if(!isExInP && isExInC)
            {
                return true;
            }
            MaterialData matDC = matInC as MaterialData;
            MaterialData matDP = matInP as MaterialData;
            if (matDC.ID != matDP.ID)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The host rock material counts as used at every stage. Any other property counts as used
        /// when some geometry node has that exact object applied at stage s; this is a reference
        /// check, not an ID check.
        /// </summary>
        public override bool IsMaterialUsed(PropertyData prop, Stage s)
        {
            MaterialData matD = prop as MaterialData;
            if (matD != null)
            {
                if(matD.MaterialIsHostRock)
                {
                    return true;
                }
            }
            foreach (GeometryNode gn in Examine3ModelGraph.GeometryNodeEnumerator)
            {
                if (gn.AppliedProperties[s] == prop) return true;
            }
            return false;
        }

        /// <summary>
        /// Adds data only when no entry with its ID exists. The first material added to a library
        /// with no materials becomes the default. Later materials take over as default only when
        /// the current default is missing, is not a material, or is the derived material. The
        /// return value is true when the data was added and false when its ID was already present.
        /// </summary>
        public override bool AddPropertyData(PropertyData data)
        {
            bool alreadyHere = false;
            if (!_propertyLibrary.Contains(data.ID))
            {
                if (_propertyLibrary.OfType<MaterialData>().Count() == 0)
                {
                    if (data is MaterialData)
                    {
                        Examine3ModelGraph.DefaultPropertyData = data;
                    }
                }
                else
                {
                    MaterialData currentDefaultProperty = Examine3ModelGraph.GetCurrentDefaultProperty() as MaterialData;
                    if (currentDefaultProperty == null || currentDefaultProperty.isDerivedMaterial)
                    {
                        if (data is MaterialData)
                        {
                            Examine3ModelGraph.DefaultPropertyData = data;
                        }
                    }
                }
                // After adding, the library change is announced and every filtered view is
                // refreshed so that the new entry appears in the right list.
                _propertyLibrary.Add(data);
                RaisePropertyChanged("PropertyLibrary", _propertyLibrary, _propertyLibrary);
                RefreshAllPropertyLibraries();
                alreadyHere = true;
            }
            return alreadyHere;
        }

        public override bool FlushPropertyData()
        {
            List<PropertyData> delPropData = new List<PropertyData>();
            foreach (PropertyData prop in _propertyLibrary)
            {
                // The && binds tighter than ||, so this selects non-derived materials and all load
                // conditions. The derived material, joints and other property types remain.
                if (prop is MaterialData && !(prop as MaterialData).isDerivedMaterial  ||  prop is Examine3LoadConditions)
                {
                    delPropData.Add(prop);
                }
            }
            // Removal happens in a second loop so that the library is not changed while it is
            // being enumerated.
            foreach (PropertyData del in delPropData)
            {
                _propertyLibrary.Remove(del);
            }
            RaisePropertyChanged("PropertyLibrary", _propertyLibrary, _propertyLibrary);
            RefreshAllPropertyLibraries();
            return true;
        }

        public override List<PropertyData> GetPropertyList()
        {
            // Materials come first, then joints, each in its view's current order; the materials
            // view already leaves out the derived material.
            return MaterialsLibrary.Cast<PropertyData>().ToList().Concat(JointsLibrary.Cast<PropertyData>().ToList()).ToList();
        }

        public override bool RemovePropertyData(PropertyData data)
        {
            bool success = base.RemovePropertyData(data);
            // When the removed entry was the default, the first non-derived material still in the
            // library becomes the default, or null if there is none.
            if (success && GeomGraph.GetCurrentDefaultProperty() != null && data.ID == GeomGraph.GetCurrentDefaultProperty().ID)
            {
                GeomGraph.DefaultPropertyData = PropertyLibrary.FirstOrDefault(p => p is MaterialData && !((MaterialData)p).isDerivedMaterial);
            }
            return success;
        }

        public ICollectionView MaterialsLibrary { get; private set; }
        public ICollectionView JointsLibrary { get; private set; }
        public ICollectionView SectionDataLibrary { get; private set; }
        public ICollectionView DisplacementLibrary { get; private set; }

        protected override void InitializeAllPropertyLibraries()
        {
            ICollectionView view = null;
            // Accepts only MaterialData that is not the derived material, so "Derive" never
            // appears in the materials list.
            Predicate<object> materialFilter = delegate (object p)
            {
                MaterialData material = p as MaterialData;
                if (material != null)
                {
                    if (material.isDerivedMaterial)
                    {
                        return false;
                    }
                }
                return (material != null);
            };

            InitPropDataLib(PropertyLibrary, out _materialsViewSource, out view, materialFilter, true);
            MaterialsLibrary = view;
            InitPropDataLib(PropertyLibrary, out _sectionDataViewSource, out view, typeof(SectionData), true);
            SectionDataLibrary = view;
            InitPropDataLib(PropertyLibrary, out _displacementViewSource, out view, typeof(DisplacementData), false);
            DisplacementLibrary = view;
            InitPropDataLib(PropertyLibrary, out _jointsViewSource, out view, typeof(JointData), true);
            JointsLibrary = view;
        }
        /// <summary>
        /// The used-properties view keeps the host rock and any property applied at any stage on
        /// any geometry node, matched by ID. It also keeps items that appear inside a lining's
        /// composition or serve as a PFP's beam material. Items that are not PropertyData are
        /// excluded. The result is only recomputed on Refresh, as notifyAfterLoad does.
        /// </summary>
        protected override void InitializeUsedPropertyLibrary()
        {
            _usedPropertiesViewSource = new CollectionViewSource();
            _usedPropertiesViewSource.Source = PropertyLibrary;
            _usedProperties = _usedPropertiesViewSource.View;
            _usedProperties.Filter = delegate (object p)
            {
                // Always include the rockmass material
                if (p is PropertyData)
                {
                    MaterialData material = p as MaterialData;
                    if (material != null)
                    {
                        if (material.MaterialIsHostRock)
                        {
                            return true;
                        }
                    }

                    foreach (GeometryNode gn in GeomGraph.GeometryNodeEnumerator)
                    {
                        foreach (PropertyData propData in gn.AppliedProperties.Values)
                        {
                            if (propData != null)
                            {
                                if ((p as PropertyData).ID.Equals(propData.ID))
                                {
                                    return true;
                                }


                                if (propData is LiningData)
                                {
                                    foreach (CompositeItem item in (propData as LiningData).Composition)
                                    {
                                        if (item.Item.ID.Equals((p as PropertyData).ID))
                                        {
                                            return true;
                                        }
                                    }
                                }
                                else if (propData is PFPData)
                                {
                                    if ((propData as PFPData).BeamMaterial.ID.Equals((p as PropertyData).ID))
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
                return false;
            };
        }
        /// <summary>
        /// Seeds a new project with three entries: the white derived material "Derive", a host
        /// rock, and "Joint 1". The host rock and joint use colour index 0 of their palettes. The
        /// default property is set to Derive and then to the host rock, so the host rock is the
        /// default when this returns.
        /// </summary>
        protected override void CreateDefaultProperties(bool createDefaultProperties)
        {
            if (createDefaultProperties)
            {
                Color defaultHostRockColor = Color.FromRgb(255, 255, 255); // So default applies. White. 

                MaterialData derived = new MaterialData(this, "Derive", defaultHostRockColor);
                derived.restoreDefaults(_analysisSetting.Units);
                derived.isDerivedMaterial = true;
                _propertyLibrary.Add(derived);
                Examine3ModelGraph.DefaultPropertyData = derived;
                
                
                Color materialColor = PropertyList.getDefaultPropertyColor(0, MaterialData.DEFAULT_COLOURS, MaterialData.BLEND_MAX_FACTOR, MaterialData.BLEND_STEP_SIZE);
                MaterialData hostrock = new HostRockMaterialData(this, materialColor);
                hostrock.restoreDefaults(_analysisSetting.Units);
                _propertyLibrary.Add(hostrock);

                this.Examine3ModelGraph.DefaultPropertyData = hostrock;

                Color jointColor = PropertyList.getDefaultPropertyColor(0, JointData.DEFAULT_COLOURS, JointData.BLEND_MAX_FACTOR, JointData.BLEND_STEP_SIZE);
                JointData j1 = new JointData(this, "Joint 1", jointColor);
                j1.RestoreDefaults(_analysisSetting.Units);

                _propertyLibrary.Add(j1);

            }
        }
        /// <summary>
        /// The four views must already exist here, because InitializeAllPropertyLibraries is what
        /// assigns them.
        /// </summary>
        protected override void RefreshAllPropertyLibraries()
        {
            MaterialsLibrary.Refresh();
            SectionDataLibrary.Refresh();
            DisplacementLibrary.Refresh();
            JointsLibrary.Refresh();
        }

        /// <summary>
        /// Builds one full name per stage, in stage order, using the given units.
        /// </summary>
        public List<string> GetFullNameStageList(Units units)
        {
            List<string> list = new List<string>();
            foreach(Stage stage in Stages)
            {
                list.Add(stage.GetFullName(units));
            }
            return list;
        }

        public void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args)
        {
            
        }

        /// <summary>
        /// Any change to the stage collection, such as an add, remove or move, is reported as a
        /// change of NumStages.
        /// </summary>
        public void OnStagesChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            RaisePropertyChanged("NumStages");
        }

        /// <summary>
        /// Returns the first host-rock material in the materials view's order, or null when none is
        /// present.
        /// </summary>
        public MaterialData HostRockMaterialObject()
        {
            foreach (var m in MaterialsLibrary)
            {
                MaterialData material = m as MaterialData;
                if (material != null)
                {
                    if( material.MaterialIsHostRock)
                    {
                        return material;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// The undo/redo manager in use follows the active operation (see CurrentUndoRedoManager),
        /// so a change of operation is passed on as a change of the current manager.
        /// </summary>
        public void OnActiveOperationChanged2(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.Properties.ContainsKey("ActiveOperation"))
            {
                RaisePropertyChanged(nameof(CurrentUndoRedoManager));
            }
        }

        /// <summary>
        /// Both this handler and the one below raise "isTimeOn": one reacts to a change of the
        /// groundwater method, the other to a change of the dynamic setting.
        /// </summary>
        public void OnGWSettingMethodChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if(args.Properties.ContainsKey("Method"))
            {
                RaisePropertyChanged("isTimeOn");
            }
        }
        public void OnDynamicSettingEnabledChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.Properties.ContainsKey("is_dynamic_on"))
            {
                RaisePropertyChanged("isTimeOn");
            }
        }

        public AnalysisSettings AnalysisSetting { get { return _analysisSetting; } }

        public Examine3MeshSettings MeshSetting { get { return _meshSetting; } }



        public FieldStress FldStress { get; private set; }

        public Examine3SeismicLoading SeismicLoad { get; private set; }


        /// <summary>
        /// Stores whether the cache reports results; CanRefreshResults depends on this value.
        /// </summary>
        public void CheckResultsAvailability()
        {
            bool resultsAvailable = CachedResults.check_results_available();
            ResultsAvailable = resultsAvailable;
            
        }

        /// <summary>
        /// Adds to the caller's set, so data types already present stay and duplicates collapse.
        /// Isosurfaces add their own data type, query nodes add theirs, and each support node type
        /// adds the fixed support-constraint type.
        /// </summary>
        public void getRequiredSolidDataTypes(HashSet<ulong> requiredSolidDataTypes)
        {
            foreach (var gn in GeomGraph.GeometryNodeEnumerator)
            {
                if (gn is IsosurfaceNode)
                {
                    IsosurfaceNode isn = (IsosurfaceNode)gn;
                    requiredSolidDataTypes.Add(isn.Data.DataType);
                }
                else if (gn is QueryNode)
                {
                    ((QueryNode)gn).getRequiredSolidDataTypes(requiredSolidDataTypes);
                }
                else if (gn is LinerGeometryNode ||
                         gn is BoltGeometryNode ||
                         gn is BeamGeometryNode ||
                         gn is PFPGeometryNode)
                {
                    requiredSolidDataTypes.Add(47ul); // the support constraint data, as RS3Project asks for it
                }
            }
        }
        #endregion // Examine 3 Surrogates

        #region Computefile validation
        /// <summary>
        /// Setting true marks the compute file VALID. Setting false uses FORCE_INVALID, not the
        /// INVALID state that DoPreActions sets.
        /// </summary>
        public bool IsComputeFileValid
        {
            get { return UndoRedoManager.IsComputeValid; }
            set
            {
                if (value)
                {
                    UndoRedoManager.setIsComputeValid(UndoRedoManager.eComputeValid.VALID);
                }
                else
                {
                    UndoRedoManager.setIsComputeValid(UndoRedoManager.eComputeValid.FORCE_INVALID);
                }
            }
        }
        #endregion // Computefile validation


        /// <summary>
        /// Giving project summary updates explicit false flags lets them pass the "Mesh"/"Results"
        /// key test in the pre and post hooks without invalidating the mesh or results.
        /// </summary>
        public override void update_affects_flags_for_action(UndoableAction action)
        {
            if (action is UpdateProjectSummaryAction)
            {
                action.Affects.Add("Mesh", false);
                action.Affects.Add("Results", false);
            }

        }

        public override Units GetUnits()
        {
            // The null-conditional returns null if this is called before the constructor assigns
            // _analysisSetting.
            return AnalysisSetting?.Units;
        }

        public TemporaryFiles TempFiles { get; private set; }

        /// <summary>
        /// Results can only be refreshed while no operation is active and the cache has reported
        /// results.
        /// </summary>
        public bool CanRefreshResults()
        {
            return ActiveOperation == CAD3DProject.IDLE_OPERATION && ResultsAvailable;
        }

        /// <summary>
        /// A missing graph fails with an empty message, and a model without an external passes.
        /// Otherwise the external volume leaves, excluding construction-role nodes, are checked
        /// together. On failure the error and its stage offset are turned into the message.
        /// </summary>
        public bool ValidateExternalGeometries( out string msg )
        {
            msg = "";
            var g3g = Examine3ModelGraph;
            if (g3g == null)
            {
                return false;
            }
            if (g3g.GetIsModelExternaless())
            {
                return true;
            }
            var externalNodes = (from gn in g3g.getExternalVolumeLeaves() where !CAD3DGraph.CONSTRUCTION_ROLE.Equals(gn?.Role) select gn);
            ExternalValidation.Error err = default(ExternalValidation.Error);
            int stageOffset = 0;
            if (!ExternalValidation.Check(externalNodes, out err, out stageOffset))
            {
                msg = ExternalValidation.Interpret(err, stageOffset);
                return false;
            }
            return true;
        }

        /// <summary>
        /// This only sets _resultsRefreshed; the ResultsRefreshed notification comes from the next
        /// DoPostActions that reaches its results block.
        /// </summary>
        public void TryRefreshResults()
        {
            if (CanRefreshResults())
            {
                _resultsRefreshed = true;
            }
        }


        public void UpdateStages(List<Stage> update_stages)
        {
            return;
        }

    }
}
