/*
 * Holds the state of a joint modelling project and routes undoable actions through it. The
 * constructor builds the model graph, analysis settings, seismic loading, property library and
 * three computed-result holders, in that order. DoPreActions invalidates results and attaches
 * transient deletions of joint traces and trimmed joints to the incoming action, and DoPostActions
 * drives joint mesh recomputation and overlay signals. SetupJointInfoHelper fills the joint
 * dictionaries and engine-ID maps that GetJointNameID and GetModelerJointIDFromEngineID later
 * read. Property views are filtered collection views over the shared PropertyLibrary, and nested
 * proxies, created lazily, expose narrow provider interfaces that forward to the project and its
 * graph.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using JointGenerator;
using JointBlock_Model;
using JointBlock_Model.Model;
using GarveNix;
using System.Windows;

namespace GarveNix
{
	/// <summary>
	/// Derives from CAD3DProject and implements several provider interfaces directly;
	/// IBackgroundTaskFeedbackContainer and IPropertyProject are implemented explicitly near the
	/// end by forwarding to base members of the same name.
	/// </summary>
	public class GarveNixProject : CAD3DProject, IAnalysisSettingsProvider, IBackgroundTaskFeedbackContainer, INotifyPropertyChanged, IPropertyProject, IMaterialsLibraryProvider, IPhreaticWaterProvider, IGeometrySettingsProvider, IBoltsPropLibrary
	{
		/// <summary>
		/// Manager for determining which nodes need recomputing during undo / redo operations. Only for joints.
		/// </summary>
		JointsNodeMeshRecomputationManager _meshRecomputationManager = new JointsNodeMeshRecomputationManager();

		/// <summary>
		/// Exposes the single manager instance. Joint nodes register their data repositories with
		/// it in SignalJointsMeshRecomputePreAction, and SignalJointsMeshRecomputePostAction reads
		/// it to decide which nodes to recompute.
		/// </summary>
		public JointsNodeMeshRecomputationManager MeshRecomputationManager
		{
			get { return _meshRecomputationManager; }
		}

		/// <summary>
		/// Action IDs for the transient trace deletion operation.
		/// </summary>
		HashSet<string> _jointsTraceUpdateActionTracker = new HashSet<string>();

		/// <summary>
		/// DeleteJointTraceOnExternalOrJointsChanged adds an action ID here the first time it
		/// queues a trace deletion for that action. Later calls for the same ID see the entry and
		/// queue nothing. Entries are never removed in this class.
		/// </summary>
		public HashSet<string> JointsTraceUpdateActionTracker
		{
			get { return _jointsTraceUpdateActionTracker; }
		}

		/// <summary>
		/// Actions and IDs for the transient trim output deletion operation.
		/// </summary>
		HashSet<string> _trimNodesDelExternalChangedActionTracker = new HashSet<string>();

		/// <summary>
		/// Works the same way as JointsTraceUpdateActionTracker, but for
		/// DeleteTrimJointsOnExternalChanged, so each action ID gets at most one queued deletion of
		/// trimmed joint nodes.
		/// </summary>
		public HashSet<string> TrimNodesDelExternalChangedActionTracker
		{
			get { return _trimNodesDelExternalChangedActionTracker; }
		}

		/// <summary>
		/// The order matters here. The graph exists before any stage or property is created, and
		/// _analysisSetting is assigned before SeismicLoad defaults and InitializeProperties. The
		/// property overrides in this class read both GarveNixModelGraph and
		/// analysisSettings.Units. The result holders and lazy proxies come last because they only
		/// take a reference to the finished project.
		/// </summary>
		public GarveNixProject(string location, bool tempLoc, bool createDefaultProperties, ILongActionHandler longActionHandler, IDefaultsIO defaultsProvider, string tempTitle_ = "")
			: base(location, tempLoc, longActionHandler, tempTitle_)
		{
			// An empty CleanActionID is the same value notifyAfterSave assigns when the undo stack
			// is empty.
			CleanActionID = "";
			excavation_material = new ExcavationMaterial(null);
			dummy_prop = new DummyProperty();
			PersistDocData = new PersistentGarveNixProjectData();

			// The same graph object is stored both in the typed GarveNixModelGraph property and in
			// the base _geomGraph field, so base-class code and this class always operate on one
			// graph.
			GarveNixModelGraph = new GarveNixModelGraph(this, longActionHandler, new GeometrySettings());
			_geomGraph = GarveNixModelGraph;
			GarveNixModelGraph.PropertyChangedExtended += OnGeometryNodeAppliedPropertyChanged;
			_geomGraph.GeometryDisplayControl.EntityLevelSelectionFilter = EntityLevel.ENTITY;

			// CurrentUndoRedoManager returns this manager only while a temporary geometry
			// operation has undo disabled. Actions recorded then go to a manager that nothing else
			// in this class reads.
			EmptyUndoRedoManager = new UndoRedoManager(this);

			if (createDefaultProperties)
			{
				// New projects start with one stage. HasMaterialChanged and GetPhreaticCondition
				// call Stages.First(), which throws on an empty stage list.
				addStage(new Stage("Stage 1"));
			}

			// OnPreviewStagesChange is an empty handler. OnStagesChanged raises "NumStages" on
			// every change to the stage collection.
			PreviewStageCollectionChange += OnPreviewStagesChange;
			Stages.CollectionChanged += OnStagesChanged;

			// The settings start from the named defaults file, and then
			// defaultsProvider.ReadDefaults adjusts them.
			_analysisSetting = new AnalysisSettings(Units, "GarveNixProjectSettingsDefaults.txt", false);
			defaultsProvider.ReadDefaults(this, _analysisSetting);
			// The handler is attached only after ReadDefaults, so any property changes made while
			// the defaults are read do not call InitializeJointGeometryOperations.
			_analysisSetting.PropertyChanged += analysisSetting_PropertyChanged;

			_lastFileSaveTime = DateTime.Now;
			_functionLibrary = new GarveNixFunctionLibrary();

			// Every project gets a seismic loading object, but it is reset to defaults, in the
			// analysis units, only when default properties are requested.
			SeismicLoad = new JointBlockSeismicLoading(this);
			if (createDefaultProperties)
			{
				SeismicLoad.restoreDefaults(_analysisSetting.Units);
			}

			InitializeProperties(createDefaultProperties);

			// Only one holder is active at a time: computedResults picks among them by resultType,
			// while SetupJointInfoHelper always reads unitBlocksComputedResults.
			unitBlocksComputedResults = new UnitBlocksComputedResults(this);
			combinedBlocksComputedResults = new CombinedBlocksComputedResults(this);
			allComputedResults = new AllComputedResults(this);

			string tempDir = TemporaryPersistence.getTemporaryDirectory();
			// When the temporary directory is null or empty, the prefix becomes "", so TempFiles
			// receives just "\\".
			TempFiles = new TemporaryFiles((string.IsNullOrEmpty(tempDir) ? "" : tempDir) + "\\");

			// Each Lazy builds its proxy on the first read of the matching provider property, so
			// no proxy is constructed here.
			CreateLazyProxies();
		}

		/// <summary>
		/// Only changes to numDisc or joint_rot_angle reinitialise the joint geometry operations,
		/// using the current values of both. The property names are matched as exact strings, so
		/// renaming either property on AnalysisSettings silently stops this update.
		/// </summary>
		void analysisSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "joint_rot_angle" || e.PropertyName == "numDisc")
			{
				jointInfoHelper.InitializeJointGeometryOperations(_analysisSetting.numDisc, _analysisSetting.joint_rot_angle);
			}
		}

		#region Function Library
		GarveNixFunctionLibrary _functionLibrary;

		/// <summary>
		/// This returns the same instance as GetFunctionLibrary. BoltProxy reads and replaces its
		/// UserDefinedSupportFunctions.
		/// </summary>
		public GarveNixFunctionLibrary functionLibrary
		{
			get { return _functionLibrary; }
		}

		/// <summary>
		/// Project-specific function library.
		/// </summary>
		public override FunctionLibrary GetFunctionLibrary()
		{
			return _functionLibrary;
		}
		#endregion

		#region Persisted data
		/// <summary>
		/// Always assigned a fresh object in the constructor. The setter is private, so it is never
		/// replaced from outside.
		/// </summary>
		public PersistentGarveNixProjectData PersistDocData { get; private set; } 
		#endregion

        /// <summary>
        /// Reinitialised by SetupJointInfoHelper and whenever numDisc or joint_rot_angle change.
        /// Its joint geometry operations therefore follow the current analysis settings.
        /// </summary>
        public JointInfoHelper jointInfoHelper { get; private set; } = new JointInfoHelper();

        /// <summary>
        /// Keyed by node UID, with each value listing that node's JointInfo entries.
        /// SetupJointInfoHelper fills these three dictionaries with Add and never clears them, so
        /// it relies on each node UID not already being present.
        /// </summary>
        public Dictionary<string, List<JointInfo>> measuredJointDict { get; private set; } = new Dictionary<string, List<JointInfo>>();
        public Dictionary<string, List<JointInfo>> syntheticJointDict { get; private set; } = new Dictionary<string, List<JointInfo>>();
        public Dictionary<string, List<JointInfo>> userJointDict { get; private set; } = new Dictionary<string, List<JointInfo>>();
        /// <summary>
        /// Maps an engine joint ID to the graph node that produced the joint and an index within
        /// that node. User joints always get 0; synthetic and measured joints are numbered from 1
        /// within each node. GetJointNameID turns this pair into a display name.
        /// </summary>
        public Dictionary<string, (IGraphGeometryNode , int ) > jointID2IGNIndex { get; private set; } = new Dictionary<string, ( IGraphGeometryNode, int ) >();
        /// <summary>
        /// These three maps go from engine joint ID to the ID of the modeller property or data
        /// entry behind the joint. SetupJointInfoHelper either copies them from the ResultsNode or
        /// builds them from the joint nodes, and GetModelerJointIDFromEngineID searches them in
        /// order.
        /// </summary>
        public Dictionary<string, string> jointEngineIDToAddedSurfaceJointPropID { get; private set; } = new Dictionary<string, string>();
        public Dictionary<string, string> jointEngineIDToMeasuredJointPropID { get; private set; } = new Dictionary<string, string>();
        public Dictionary<string, string> jointEngineIDToSyntheticJointPropID { get; private set; } = new Dictionary<string, string>();

        /// Will recenter everything to the world origin when compute is run
        /// All results will be translated back
        public bool ShiftComputeNodesToOrigin { get; set; } = true;

        public bool ImportingOtherProject { get; set; } = false;
        /// <summary>
        /// Called after the project is saved to disk. Allows the project to update overlay data.
        /// </summary>
        public override void notifyAfterSave()
        {
            // Records which undo entry matches the saved file. With three actions on the undo
            // stack, CleanActionID becomes the ID of UndoStack[2], the entry at index Count - 1.
            // With no actions, it becomes "".
            base.notifyAfterSave();
            int undoStackCount = UndoRedoManager.UndoStack.Count;

            if (undoStackCount == 0)
            {
                CleanActionID = "";
                return;
            }

            CleanActionID = UndoRedoManager.UndoStack[undoStackCount - 1].ID;
        }

        /// <summary>
        /// Called after the model is finished loading onto the screen.
        /// Allows the model to do anything that can't be done in the background thread.
        /// Eg. This project has some overlay data that cannot be computed on the background thread.
        /// </summary>
        /// <param name="log"></param>
        public override void notifyAfterLoad(out string log)
        {
            // After loading, this wakes the seismic load and every geometry node's Sub from
            // dormancy and re-runs the used-properties filter against the loaded nodes. It then
            // asks the long action handler to stay alive with an argument of 1000.
            base.notifyAfterLoad(out log);
            SeismicLoad.IsDormant = false;
            _usedProperties.Refresh();
            foreach (GeometryNode gn in GeomGraph.GeometryNodes)
            {
                if (gn.Sub != null)
                {
                    gn.Sub.IsDormant = false;
                }
            }
            LongActionHandler.KeepAlive(1000);
        }

        public GarveNixModelGraph GarveNixModelGraph { get; private set; }

        public UndoRedoManager EmptyUndoRedoManager { get; protected set; }

        /// <summary>
        /// The choice is made on the exact string "Idle". When idle, the main manager is used. For
        /// any other operation, the empty manager is used if DisableUndoRedoForTempGeomOperation is
        /// set, and otherwise the temporary geometry's own manager.
        /// </summary>
        public override UndoRedoManager CurrentUndoRedoManager
        {
            get {
                if (ActiveOperation != "Idle")
                {
                    if (DisableUndoRedoForTempGeomOperation)
                    {
                        return EmptyUndoRedoManager;
                    }
                    else
                    {
                        return GarveNixModelGraph.TemporaryGeom.UndoRedoManager;
                    }
                }
                else
                {
                    return UndoRedoManager;
                }
            }
        }

        public enum ActiveResultType
        {
            UnitBlocks,
            CombinedBlocks,
            Both
        }

        /// <summary>
        /// UnitBlocks is the first enum member, so until UpdateComputedResultsType is called,
        /// computedResults returns the unit-block holder.
        /// </summary>
        public ActiveResultType resultType;
        public void UpdateComputedResultsType(ActiveResultType newType)
        {
            resultType = newType;
        }


        /// <summary>
        /// Any value other than UnitBlocks or CombinedBlocks, which here means Both, falls through
        /// to allComputedResults.
        /// </summary>
        public ComputedResultsBase computedResults
        {
            get
            {
                if (resultType == ActiveResultType.UnitBlocks)
                {
                    return unitBlocksComputedResults;
                }
                else if (resultType == ActiveResultType.CombinedBlocks)
                {
                    return combinedBlocksComputedResults;
                }
                else
				{
					return allComputedResults;
				}
            }
        }

        /// <summary>
        /// Adds the block counts of the unit and combined holders only; allComputedResults is not
        /// counted.
        /// </summary>
        public int GetTotalComputedBlocks()
		{
			return unitBlocksComputedResults.ComputedBlocks.Count + combinedBlocksComputedResults.ComputedBlocks.Count;
		}

        /// <summary>
        /// Rebuilds the joint lookups in three passes (joint-surface user joints, measured joints,
        /// synthetic joints) and then builds jointID2IGNIndex. With readFromFile, the engine-ID
        /// maps are copied from the first ResultsNode, and the engine IDs used as index keys are
        /// taken by position from unitBlocksComputedResults. Otherwise, the maps are built from
        /// each node's properties and the keys are the JointIDs just computed.
        /// </summary>
        public void SetupJointInfoHelper(bool readFromFile)
        {
            ResultsNode resultsNode = null;

            if( readFromFile )
            {
                // Takes the first ResultsNode in the graph. If there is none, the method returns
                // before reinitialising anything, so all dictionaries keep their previous
                // contents.
                resultsNode = GeomGraph.Nodes.Where(x => x is ResultsNode).FirstOrDefault() as ResultsNode;
                if( resultsNode == null)
                {
                    return;
                }
            }

            // Must run before any GetJointInfoFromMeshList call below, so the meshes are processed
            // with the current discretisation and rotation angle.
            jointInfoHelper.InitializeJointGeometryOperations(AnalysisSetting.numDisc, AnalysisSetting.joint_rot_angle);

            var jntSurfGNodes = GarveNixModelGraph.getOriginalJointSurfaceGeometryNodes();
            // Maps each joint-surface node UID to its entity as a Mesh, which is null when the
            // entity is not a mesh. ToDictionary throws if two nodes share a UID.
            var jSurfMeshes = jntSurfGNodes.
                ToDictionary(j => j.UID,
                                 j => j.Entity as Mesh);
            // The result is keyed by joint-surface node UID, as the lookup into jSurfPropIDs below
            // relies on. Because the code tests ?.Count > 0, a null or empty result adds nothing.
            var addedJointDict = JointInfoHelper.GetAddedJointCollection(jSurfMeshes, 0.01);

            // We need to map each user joint entry to the joint surface property and engine ID so we can revert to the data
            // if the properties change later
            //
            if ( readFromFile)
            {
                // The saved map replaces the current one completely. Add throws if the ResultsNode
                // somehow holds the same engine ID twice.
                jointEngineIDToAddedSurfaceJointPropID.Clear();
                foreach (var kvp in resultsNode.jointEngineIDToAddedSurfaceDataID)
                {
                    jointEngineIDToAddedSurfaceJointPropID.Add(kvp.Key, kvp.Value);  // add joints from joint surfaces
                }

                if (addedJointDict?.Count > 0)
                {
                    foreach (var ajd in addedJointDict)  // add additional joints from "add joint array" feature
                    {
                        userJointDict.Add(ajd.Key, ajd.Value);
                    }
                }
            }
            else
            {
                // Each user joint's engine ID is mapped to the JointProperty ID of the surface
                // node it came from. The indexer overwrites, so a repeated engine ID keeps the
                // last surface's property.
                var jSurfPropIDs = jntSurfGNodes.
                    ToDictionary(j => j.UID,
                                     j => j.JointProperty.ID);

                if (addedJointDict?.Count > 0)
                {
                    foreach (var ajd in addedJointDict)
                    {
                        userJointDict.Add(ajd.Key, ajd.Value);
                        foreach (var jinfo in ajd.Value)
                            jointEngineIDToAddedSurfaceJointPropID[jinfo.JointID] = jSurfPropIDs[ajd.Key];
                    }
                }
            }

            // Measured Joints
            var jointDefs = new List<JointDefinition>();
            // Kept parallel to jointDefs: entry i holds the ID of the i-th individual measured
            // joint, and it is paired with the i-th returned JointInfo further down.
            var jointPropIDs = new List<string>();

            var measuredJointNodes = GarveNixModelGraph.getOriginalMeasuredJointNodes();

            if( readFromFile )
            {
                jointEngineIDToMeasuredJointPropID.Clear();

                foreach (var kvp in resultsNode.jointEngineIDToMeasuredDataID)
                {
                    jointEngineIDToMeasuredJointPropID.Add(kvp.Key, kvp.Value);  // add measured joints including "add joint array" feature
                }

                // A node without individual measured joint data ends this loop, so any later
                // measured nodes are not added to measuredJointDict on this path.
                foreach ( var mjn in measuredJointNodes)
                {
                    if (mjn?.measuredJointData?.individualMeasuredJoints == null)
                        break;

                    jointDefs.Clear();
                    // Capacity is set right after Clear, while Count is zero, so any non-negative
                    // count is accepted; this only pre-sizes the list before AddRange.
                    jointDefs.Capacity = mjn.measuredJointData.individualMeasuredJoints.Count;
                    jointDefs.AddRange(mjn.GetJointDefinitionList());

                    // Only the node's clean mesh entities are processed, and every resulting joint
                    // is typed NormalJoint.
                    var measJInfos = jointInfoHelper.GetJointInfoFromMeshList(
                         mjn.CleanEntities.OfType<Mesh>().ToList(),
                        jointDefs,
                        JointDefinition.eJointType.NormalJoint).ToList();

                    if (measJInfos?.Count > 0)
                    {
                        measuredJointDict.Add(mjn.UID, measJInfos);
                    }
                }
            }
            else
            {
                foreach (var mjn in measuredJointNodes)
                {
                    jointDefs.Clear();
                    jointPropIDs.Clear();
                    jointDefs.Capacity = mjn.measuredJointData.individualMeasuredJoints.Count;
                    jointPropIDs.Capacity = mjn.measuredJointData.individualMeasuredJoints.Count;

                    jointDefs.AddRange(mjn.GetJointDefinitionList());
                    jointPropIDs.AddRange(mjn.measuredJointData.individualMeasuredJoints.
                        Select(imj => imj.ID).ToList());

                    // The measured joints are computed the same way as on the read path. The
                    // difference is that their property IDs are recorded next.
                    var measJInfos = jointInfoHelper.GetJointInfoFromMeshList(
                         mjn.CleanEntities.OfType<Mesh>().ToList(),
                        jointDefs,
                        JointDefinition.eJointType.NormalJoint).ToList();

                    if (measJInfos?.Count > 0)
                    {
                        measuredJointDict.Add(mjn.UID, measJInfos);
                        // Pairs the results with property IDs by position, so
                        // GetJointInfoFromMeshList is expected to return one JointInfo per
                        // individual joint, in the same order. For example, with three joints,
                        // JointInfo 0, 1 and 2 map to the IDs of individual joints 0, 1 and 2.
                        for (int i = 0; i < measJInfos.Count; i++)
                            jointEngineIDToMeasuredJointPropID[measJInfos[i].JointID] = jointPropIDs[i];
                    }
                }
            }
            // Synthetic Joints

            var synthNodes = GarveNixModelGraph.getOriginalSyntheticJointNodes();

            if( readFromFile )
            {
                jointEngineIDToSyntheticJointPropID.Clear();
                foreach (var kvp in resultsNode.jointEngineIDToSyntheticDataID)
                {
                    jointEngineIDToSyntheticJointPropID.Add(kvp.Key, kvp.Value);  // add synthetic joints including "add joint array" feature
                }

                // A null synthetic node ends this loop, so any later synthetic nodes are not read.
                foreach( var sn in synthNodes)
                {
                    if (sn == null)
                        break;

                    var syntheticJointDefs = sn.GetJointDefinitionList();

                    // Synthetic joints go through the same helper as measured joints, but are
                    // typed SyntheticJoint so they can be separated again in the engine results.
                    var synthNJInfos = jointInfoHelper.GetJointInfoFromMeshList(
                                    sn.CleanEntities.OfType<Mesh>().ToList(),
                                   syntheticJointDefs,
                                   JointDefinition.eJointType.SyntheticJoint).ToList();

                    if (synthNJInfos?.Count > 0)
                    {
                        syntheticJointDict.Add(sn.UID, synthNJInfos);
                    }
                }
            }
            else
            {
                foreach (var sn in synthNodes)
                {
                    var synData = sn?.SyntheticJointData;

                    if (sn != null)
                    {
                        var sjp = sn.syntheticJointParameters;
                    }

                    var syntheticJointDefs = sn.GetJointDefinitionList();

                    var synthNJInfos = jointInfoHelper.GetJointInfoFromMeshList(
                                    sn.CleanEntities.OfType<Mesh>().ToList(),
                                   syntheticJointDefs,
                                   JointDefinition.eJointType.SyntheticJoint).ToList();


                    if (synthNJInfos?.Count > 0)
                    {
                        syntheticJointDict.Add(sn.UID, synthNJInfos);

                        // Every joint produced by one synthetic node maps to that node's single
                        // SyntheticJointData ID.
                        foreach (var jinfo in synthNJInfos)
                            jointEngineIDToSyntheticJointPropID[jinfo.JointID] = synData.ID;
                    }
                }
            }

            // Cleared here so that entries for joints that no longer exist do not survive the
            // rebuild below.
            jointID2IGNIndex.Clear();

            // Important: the ordering for the IGN index follows the order above.
            // User joints are first, hence IGN with index 0. Synthetic joints are next, so the index within the
            //  IGN is incremented starting at 1 
            List<JointInfo> cjnList, syntheticJnList, measJnList;

            // Splits the unit-block engine joints by type, keeping the engine's order. If any link
            // in the chain is null, the list is null, and the read-from-file loops below then add
            // nothing.
            cjnList = unitBlocksComputedResults?.BlockEngineResults?.JointInfos?.Where(x => x.JointType.Equals(JointDefinition.eJointType.UserJoint)).ToList();
            syntheticJnList = unitBlocksComputedResults?.BlockEngineResults?.JointInfos?.Where(x => x.JointType.Equals(JointDefinition.eJointType.SyntheticJoint))?.ToList();
            measJnList = unitBlocksComputedResults?.BlockEngineResults?.JointInfos?.Where(x => x.JointType.Equals(JointDefinition.eJointType.NormalJoint)).ToList();

            // jid counts across all user joint sets rather than per set. When reading from file,
            // two surfaces with 2 and 3 joints therefore take engine user joints 0–1 and 2–4. Once
            // the engine list runs out, each inner loop breaks immediately.
            int jid = 0;
            foreach (var jsSet in userJointDict)
            {
                foreach (var cj in jsSet.Value)
                {
                    string jointID = cj.JointID;
                    if (readFromFile)
                    {
                        if (cjnList == null)
                            break;

                        if (jid >= cjnList.Count)
                            break;

                        jointID = cjnList[jid++].JointID;
                    }
                    // The key is the engine ID: the computed JointID, or when reading from file,
                    // the positional engine joint ID. The value is the source node with index 0,
                    // which GetJointNameID shows without a numeric suffix.
                    jointID2IGNIndex[jointID] = (GarveNixModelGraph.getGraphGeometryNodeFromID(jsSet.Key), 0);
                }
            }

            jid = 0;
            foreach (var sjs in syntheticJointDict)
            {
                // countr restarts at 1 for each synthetic node while jid keeps counting. Node A
                // with 2 joints gets indices 1 and 2, and node B then starts again at 1.
                int countr = 1;
                foreach (var cj in sjs.Value)
                {
                    string jointID = cj.JointID;
                    if (readFromFile)
                    {
                        if( syntheticJnList == null)
                            break;

                        if (jid >= syntheticJnList.Count)
                            break;
                        jointID = syntheticJnList[jid++].JointID;
                    }
                    jointID2IGNIndex[jointID] = (GarveNixModelGraph.getGraphGeometryNodeFromID(sjs.Key), countr++);
                }
            }

            jid = 0;
            // Measured joints follow the same scheme as synthetic joints, using their own
            // positional engine list and restarting countr at 1 for each node.
            foreach (var mjs in measuredJointDict)
            {
                int countr = 1;
                foreach (var cj in mjs.Value)
                {
                    string jointID = cj.JointID;
                    if (readFromFile)
                    {
                        if (measJnList == null)
                            break;

                        if (jid >= measJnList.Count)
                            break;
                        jointID = measJnList[jid++].JointID;
                    }

                    jointID2IGNIndex[jointID] = (GarveNixModelGraph.getGraphGeometryNodeFromID(mjs.Key), countr++);
                }
            }


        }

        /// <summary>
        /// Unknown engine IDs return "N/A". Otherwise the name comes from the node's first child
        /// geometry, falling back to the node's own name, and a "-counter" suffix is added when the
        /// counter is positive. For example, counter 3 with a first child named "Set A" gives "Set
        /// A-3", and counter 0 gives just "Set A".
        /// </summary>
        public string GetJointNameID(string jointID)
        {
			string s = "N/A";

			if (jointID2IGNIndex.ContainsKey(jointID))
			{
				(IGraphGeometryNode, int ) info = jointID2IGNIndex[jointID];
				IGraphGeometryNode jgn = info.Item1;
				int counter = info.Item2;
				IGraphGeometryNode graphGeomNode = jgn.GetNextChildGeometry(true).FirstOrDefault();
				s = graphGeomNode != null ? graphGeomNode.Name : jgn.Name;
				s += counter > 0 ? "-" + counter : "";
			}

			return s;
		}

        #region Temp Saving
        public bool IsTempComputeSaved { get; set; } = false;

        public string TempBaseFile { get; set; }

        #endregion

        #region Action Preparation
        public override void DoPreActions(UndoableAction action)
        {
            // if the action does not affect "Results", then we do not expect it to affect results directly or indirectly

            if (!action.Affects.ContainsKey("Results"))
            {
                return;
            }

            // Backwards compatibility - some derived nodes do not correctly add validity states
            if (action.Affects.ContainsKey("Results") && action.Affects["Results"]
                || (action is EditSingleImportedBoltsAction
                || action is AddImportedBoltsAction
                || action is LORRAVIA.ImportBoltsAction))
            {
                // Results are invalidated when the "Results" flag is true, and also for the three
                // bolt import or edit action types whatever that flag holds. The project raises
                // ActionAffectsResults, sets _resultsRefreshed for DoPostActions to announce, and
                // marks compute as INVALID.
                ActionAffectsResults?.Invoke();
                _resultsRefreshed = true;
                UndoRedoManager.setIsComputeValid(UndoRedoManager.eComputeValid.INVALID);
            }

            if ((action.Affects.ContainsKey(JointAffects.AFFECTS_JOINT_TRACES) &&
                 action.Affects[JointAffects.AFFECTS_JOINT_TRACES]) ||
                action.Affects.ContainsKey("External"))
            {
                // Trace deletion is queued when the joint-traces flag is true, or when an
                // "External" key is present with any value. The tracker limits this to once per
                // action ID.
                DeleteJointTraceOnExternalOrJointsChanged(action);
            }

            if (action.Affects.ContainsKey("External"))
            {
                // External actions also queue deletion of trimmed joint nodes and then return, so
                // the mesh recomputation pre-step below never runs for them.
                DeleteTrimJointsOnExternalChanged(action);
                return;
            }

            if (action.Affects.ContainsKey(JointAffects.AFFECTS_JOINT_MESH_COMPUTATIONS) &&
                    action.Affects[JointAffects.AFFECTS_JOINT_MESH_COMPUTATIONS])
            {
                SignalJointsMeshRecomputePreAction(action.ID);
            }
        }


        /// <summary>
        /// Each jointsnode that does triangulation should register a data repository with the meshmanager. See "recomputemesh" in joints
        /// </summary>
        /// <param name="actionID"></param>
        public void SignalJointsMeshRecomputePreAction(String actionID)
        {
            // Runs only the first time an action ID is seen. Once the manager holds the ID, the
            // nodes are not asked to register again. When GeomGraph is null, jointNodes is null
            // and nothing happens.
            var jointNodes = GeomGraph?.GeometryNodes.OfType<IJointsNodeCanRecomputeMeshInterface>();
            if (jointNodes != null &&
                jointNodes.Any() &&
                !MeshRecomputationManager.ActionExists(actionID))
            {
                foreach (var jointNode in jointNodes)
                {
                    jointNode.RegisterDataRepositoryIfAbsent(MeshRecomputationManager);
                }
            }
        }


        #endregion

        #region Action affect management
        /// <summary>
        /// Raised from DoPreActions when an action invalidates results, and on demand through
        /// RaiseActionAffectsResults.
        /// </summary>
        public event Action ActionAffectsResults;

        /// <summary>
        /// These names are passed to RaisePropertyChanged by the Signal methods, so listeners tell
        /// the overlay refreshes apart by comparing the property name with these strings.
        /// </summary>
        public static string SeismicOverlayUpdate = "SeismicOverlayUpdate";

        public void RaiseActionAffectsResults()
        {
            ActionAffectsResults?.Invoke();
        }

        public static string JointOverlayUpdate = "JointOverlayUpdate";

        public static string BoltOverlayUpdate = "BoltOverlayUpdate";

        public static string MaterialOverlayUpdate = "MaterialOverlayUpdate";

        public static string JointTraceUpdate = "JointTraceUpdate";

        /// <summary>
        /// Actions without a "Results" key skip everything here. A _resultsRefreshed flag set by
        /// TryRefreshResults is therefore announced only at the next action that carries that key.
        /// TryInheritForAllDerivedNodes runs last for every action that does carry it.
        /// </summary>
        public override void DoPostActions(UndoableAction action)
        {
            if (!action.Affects.ContainsKey("Results"))
            {
                return;
            }

            // The flag is reset before the notification is raised, so each refresh is announced
            // only once.
            if (_resultsRefreshed)
            {
                _resultsRefreshed = false;
                RaisePropertyChanged("ResultsRefreshed");
            }

            if (action.Affects.ContainsKey(JointAffects.AFFECTS_JOINT_OVERLAY) &&
                action.Affects[JointAffects.AFFECTS_JOINT_OVERLAY])
            {
                SignalJointOverlayTableUpdate();
            }
            if (action.Affects.ContainsKey(JointAffects.AFFECTS_JOINT_MESH_COMPUTATIONS) &&
                action.Affects[JointAffects.AFFECTS_JOINT_MESH_COMPUTATIONS])
            {
                SignalJointsMeshRecomputePostAction(action);
            }

            TryInheritForAllDerivedNodes();
        }

        public void SignalJointsMeshRecomputePostAction(UndoableAction action)
        {
            String actionID = action.ID;
            var jointNodes = GeomGraph?.GeometryNodes.OfType<IJointsNodeCanRecomputeMeshInterface>();

            // If the manager already holds this action ID, the action has been processed before.
            // Then only the nodes recorded as updated in it rerun their mesh computation and
            // update child references, while other measured joint nodes only refresh their
            // recolouring data. A new ID is registered, and each node known to the manager tries a
            // fresh recomputation.
            if (MeshRecomputationManager.ActionExists(actionID))
            {
                // on undo-redo

                var nodesPreviouslyUpdated = MeshRecomputationManager.GetPreviouslyUpdatedNodesInCurrentAction(actionID);

                if (jointNodes != null && jointNodes.Any())
                {
                    foreach (var jointNode in jointNodes)
                    {
                        if( nodesPreviouslyUpdated != null && nodesPreviouslyUpdated.ContainsKey(jointNode.nodeID))
                        {
                            jointNode.MeshComputationOnUndoRedo(MeshRecomputationManager);
                            MeshRecomputationManager.UpdateChildNodeReference(actionID, jointNode, GarveNixModelGraph);
                        }
                        else
                        {
                            JointBlock_Model.Model.MeasuredJointsNode mjn = jointNode as JointBlock_Model.Model.MeasuredJointsNode;
                            if( mjn != null)
                            {
                                mjn.UpdateJointDataForRecoloring();
                            }
                        }
                    }
                }

            }
            else
            {
                // on do

                MeshRecomputationManager.AddNewAction(actionID);

                foreach (var jointNode in jointNodes)
                {
                    // Only nodes that registered a data repository, for example during
                    // SignalJointsMeshRecomputePreAction, are considered for recomputation.
                    if (MeshRecomputationManager.NodeExists(jointNode.nodeID))
                    {
                        if (jointNode.TryMeshRecomputationOnDo(MeshRecomputationManager))
                        {
                            // Recording the node under this action is what lets a later pass with
                            // the same ID rerun MeshComputationOnUndoRedo for exactly the nodes
                            // updated here.
                            MeshRecomputationManager.AddUpdatedNodeIDInAction(actionID, jointNode.nodeID);
                            MeshRecomputationManager.UpdateChildNodeReference(actionID, jointNode, GarveNixModelGraph);
                        }
                        else
                        {
                            JointBlock_Model.Model.MeasuredJointsNode mjn = jointNode as JointBlock_Model.Model.MeasuredJointsNode;
                            if (mjn != null)
                            {
                                mjn.UpdateJointDataForRecoloring();
                            }
                        }
                    }                    
                }
            }

            // Runs after either branch, so intermediate joint nodes are hidden again after any
            // recomputation.
            JointsVisibilityUtility.HideNonLeafJointsNodes(GeomGraph);

        }

        /// <summary>
        /// Raises the material, joint and bolt overlay notifications in that order; the seismic
        /// overlay is signalled separately.
        /// </summary>
        public override void SignalOverlayTableUpdates()
        {
            SignalMaterialOverlayTableUpdate();
            SignalJointOverlayTableUpdate();
            SignalBoltOverlayTableUpdate();
        }

        public void SignalSeismicOverlayUpdate()
        {
            RaisePropertyChanged(SeismicOverlayUpdate);
        }

        public void SignalJointOverlayTableUpdate()
        {
            RaisePropertyChanged(JointOverlayUpdate);
        }

        public void SignalBoltOverlayTableUpdate()
        {
            RaisePropertyChanged(BoltOverlayUpdate);
        }

        public void SignalMaterialOverlayTableUpdate()
        {
            RaisePropertyChanged(MaterialOverlayUpdate);
        }

        #endregion

        #region External Data Mapping

        /// <summary>
        /// Searches the added-surface, measured and synthetic maps in that order, and the first
        /// match wins. If none matches, TryGetValue leaves modelerID at its default, so the result
        /// is null. An engine ID present in both the measured and synthetic maps therefore resolves
        /// to the measured property.
        /// </summary>
        public string GetModelerJointIDFromEngineID(string engineID)
        {
            string modelerID = null;

            // we try things in some order for the potential to have the engine ID map to multiple types
            if (jointEngineIDToAddedSurfaceJointPropID?.TryGetValue(engineID, out modelerID) ?? false)
            {
                return modelerID;
            }

            if (jointEngineIDToMeasuredJointPropID?.TryGetValue(engineID, out modelerID) ?? false)
            {
                return modelerID;
            }

            if (jointEngineIDToSyntheticJointPropID?.TryGetValue(engineID, out modelerID) ?? false)
            {
                return modelerID;
            }

            return modelerID;
        }
        #endregion

        #region Transient Action Creation and Handling
        /// <summary>
        /// On the first call for an action ID, this builds one delete action covering every
        /// JointTraceNode in the graph and adds it to the parent's PreActions, so it becomes part
        /// of that undoable action. A graph with no trace nodes still yields a delete action over
        /// an empty list.
        /// </summary>
        public void DeleteJointTraceOnExternalOrJointsChanged(UndoableAction parentAction)
        {
            if (!JointsTraceUpdateActionTracker.Contains(parentAction.ID))
            {
                JointsTraceUpdateActionTracker.Add(parentAction.ID);

                List<JointTraceNode> nodes = GarveNixModelGraph.Nodes.Where(x => x is JointTraceNode)
                                                                    .Cast<JointTraceNode>()
                                                                    .ToList();
                var deleteMLAAction = GarveNixModelGraph.DeleteMultipleNodesAction(nodes);

                parentAction.PreActions.Add(deleteMLAAction);
            }
        }

        /// <summary>
        /// Collects nodes by interface and then casts them to GeometryNode, so every node
        /// implementing IJointsTrimmedNodeInterface is expected to be a GeometryNode; otherwise
        /// Cast throws InvalidCastException.
        /// </summary>
        public void DeleteTrimJointsOnExternalChanged(UndoableAction parentAction)
        {
            if (!TrimNodesDelExternalChangedActionTracker.Contains(parentAction.ID))
            {
                TrimNodesDelExternalChangedActionTracker.Add(parentAction.ID);

                List<GeometryNode> nodes = GarveNixModelGraph.Nodes.Where(x => x is IJointsTrimmedNodeInterface)
                                                                    .Cast<GeometryNode>()
                                                                    .ToList();

                var deleteMLAAction = GarveNixModelGraph.DeleteMultipleNodesAction(nodes);

                parentAction.PreActions.Add(deleteMLAAction);
            }
        }
        #endregion

        #region Property library
        /// <summary>
        /// Returns a new list on every call, holding the construction role and "Geology".
        /// </summary>
        public override List<string> GetApplicableRoles()
        {
            return new List<string>() { CAD3DGraph.CONSTRUCTION_ROLE, "Geology" };
        }

        public override List<string> GetApplicableCuttingPlaneSpecialLayers()
        {
            return new List<string>();
        }

        /// <summary>
        /// The first stage always counts as changed. A null or excavated material counts as
        /// excavated, and a switch between excavated and not excavated counts as changed. Otherwise
        /// the material IDs are compared. For example, Material 1 followed by excavation gives
        /// true, two excavated stages give false, and Material 1 followed by Material 2 gives true.
        /// </summary>
        static public bool HasMaterialChanged(GeometryNode gn, Stage s, IStagedProject project)
        {
			Stage baseStage = project.Stages.First();
            if (s == baseStage)
                return true;

            var applied = gn.AppliedProperties;

            Stage prevStage = project.previous(s);
			var prop1 = applied[s];
            var prop0 = applied[prevStage];

            // Excavation is detected by reference equality with the project's excavated material
            // object, not by ID.
            bool isExcav0 = prop0 == null || prop0 == project.ExcavatedMaterialOb();
            bool isExcav1 = prop1 == null || prop1 == project.ExcavatedMaterialOb();

            if (isExcav0 && !isExcav1)
                return true;
            else if (isExcav0 && isExcav1)
                return false;
            else if (!isExcav0 && isExcav1)
                return true;

            MaterialData m1 = prop1 as MaterialData;
            MaterialData m0 = prop0 as MaterialData;

            return m1.ID != m0.ID;
        }

        /// <summary>
        /// Returns whether or not the specified property is currently applied to any of the project's geometry in the specified stage.
        /// </summary>
        /// <param name="prop"></param>
        /// <returns></returns>
        public override bool IsMaterialUsed(PropertyData prop, Stage s)
        {
            // Compares each node's property in stage s with ==, and returns at the first match.
            foreach(GeometryNode gn in GarveNixModelGraph.GeometryNodes)
            {
                if(gn.AppliedProperties[s] == prop)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns false and changes nothing if a property with the same ID is already in the
        /// library. A new material becomes the graph default when the library holds no MaterialData
        /// yet, or when the current default is null or a derived material. For example, with only
        /// "Derive" present as default, adding "Material 1" makes it the default, and adding
        /// "Material 2" afterwards leaves "Material 1".
        /// </summary>
        public override bool AddPropertyData(PropertyData data)
        {
            bool data_added = false;
            if (!_propertyLibrary.Contains(data.ID))
            {
                bool hasMaterial = _propertyLibrary.OfType<MaterialData>().Count() > 0;
                if (!hasMaterial)
                {
                    if (data is MaterialData)
                    {
                        GarveNixModelGraph.DefaultPropertyData = data;
                    }
                }
                else
                {
                    var currentDefault = GarveNixModelGraph.GetCurrentDefaultProperty() as MaterialData;
                    if (currentDefault == null || currentDefault.isDerivedMaterial)
                    {
                        if (data is MaterialData)
                        {
                            GarveNixModelGraph.DefaultPropertyData = data;
                        }
                    }
                }

                _propertyLibrary.Add(data);

                // Notifies listeners of the library and then refreshes every filtered view, so the
                // new entry appears in whichever view its type matches.
                RaisePropertyChanged("PropertyLibrary", _propertyLibrary, _propertyLibrary);
                RefreshAllPropertyLibraries();
                data_added = true;
            }
            return data_added;
        }

        /// <summary>
        /// This method removes all materials that are not derived from other properties.
        /// </summary>
        /// <returns></returns>
        public override bool FlushPropertyData()
        {
            //Remove base materials specified by the user
            List<PropertyData> materialsToRemove = new List<PropertyData>(); ;
            // Materials are collected first and removed in a second loop, because removing from
            // _propertyLibrary while enumerating it would invalidate the enumerator.
            foreach (var v in _propertyLibrary)
            {
                if (v is MaterialData && !((v as MaterialData).isDerivedMaterial))
                {
                    materialsToRemove.Add(v);
                }
            }
            foreach(var v in materialsToRemove)
            {
                _propertyLibrary.Remove(v);
            }

            RaisePropertyChanged("PropertyLibrary", _propertyLibrary, _propertyLibrary);
            RefreshAllPropertyLibraries();
            return true;
        }

        /// <summary>
        /// Removal is delegated to the base class. If the removed property was the graph default,
        /// the default moves to the first non-derived material in the library, or to null when
        /// there is none.
        /// </summary>
        public override bool RemovePropertyData(PropertyData data)
        {
            bool removedSuccessfully = base.RemovePropertyData(data);
            if (removedSuccessfully)
            {
                if (GeomGraph.GetCurrentDefaultProperty() != null
                    && data.ID == GeomGraph.GetCurrentDefaultProperty().ID)
                {
                    GeomGraph.DefaultPropertyData = PropertyLibrary.FirstOrDefault(p => p is MaterialData && !((MaterialData)p).isDerivedMaterial);
                }
            }
            return removedSuccessfully;
        }

        #endregion

        #region Property Views

        public ICollectionView MaterialsLibrary { get; private set; }

        public ICollectionView ShotcretePropertiesLibrary { get; private set; }
        public ICollectionView JointPropertiesLibrary { get; private set; }
        public ICollectionView SyntheticJointPropertiesLibrary { get; private set; }
        public ICollectionView BoltPropertiesLibrary { get; private set; }
        ICollectionView IBoltsPropLibrary.BoltPropsLibrary => BoltPropertiesLibrary;
        public ICollectionView SectionDataLibrary { get; private set; }
        public ICollectionView WaterByLocationPropsLibrary { get; private set; }
        public ICollectionView PWPPointSetPropsLibrary { get; private set; }
        public ICollectionView BoreholePropsLibrary { get; private set; }

        /// <summary>
        /// Every view is built over the same PropertyLibrary. The materials view filters with a
        /// predicate that excludes derived materials, and each other view filters by a single
        /// property type. All of these views are rebuilt by this method, and
        /// RefreshAllPropertyLibraries refreshes them.
        /// </summary>
        protected override void InitializeAllPropertyLibraries()
        {
            ICollectionView view = null;
            // A derived material returns false even though it is MaterialData, so the "Derive"
            // entry never appears in MaterialsLibrary or DefaultMaterial.
            Predicate<object> filterFunc = p =>
            {
                bool b = p is MaterialData;
                if (b && (p as MaterialData).isDerivedMaterial)
                {
                    b = false;
                }
                return b;
            };
            InitPropDataLib(PropertyLibrary, out _materialsViewSource, out view, filterFunc, true);
            MaterialsLibrary = view;
            InitPropDataLib(PropertyLibrary, out _shotcretePropertyViewSource, out view, typeof(ShotcreteData), true);
            ShotcretePropertiesLibrary = view;
            InitPropDataLib(PropertyLibrary, out _jointPropertyViewSource, out view, typeof(JointData), true);
            JointPropertiesLibrary = view;
            InitPropDataLib(PropertyLibrary, out _syntheticJointPropertyViewSource, out view, typeof(SyntheticJointData), true);
            SyntheticJointPropertiesLibrary = view;
            InitPropDataLib(PropertyLibrary, out _boltPropertyViewSource, out view, typeof(BlockJointBoltData), true);
            BoltPropertiesLibrary = view;
            InitPropDataLib(PropertyLibrary, out _sectionDataViewSource, out view, typeof(SectionData), true);
            SectionDataLibrary = view;
            InitPropDataLib(PropertyLibrary, out _pwpPointSetPropsViewSource, out view, typeof(PWPPointSetData), true);
            PWPPointSetPropsLibrary = view;
            InitPropDataLib(PropertyLibrary, out _waterSurfaceByLocationPropsViewSource, out view, typeof(WaterSurfaceByLocationData), false);
            WaterByLocationPropsLibrary = view;
            InitPropDataLib(PropertyLibrary, out _boreholePropsViewSource, out view, typeof(BoreholeData), true);
            BoreholePropsLibrary = view;
        }



        /// <summary>
        /// Returns true as soon as any geometry node has a property with the same ID as sjd in any
        /// stage.
        /// </summary>
        static bool IsSyntheticJointDataInUse(SyntheticJointData sjd, CAD3DGraph GeomGraph)
        {
            foreach (GeometryNode gn in GeomGraph.GeometryNodes)
            {
                if (gn.AppliedProperties.OrderedValues().Any(prop => prop != null && sjd.ID.Equals(prop.ID)))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the used-properties view as a filtered view of PropertyLibrary. The filter
        /// decides which properties count as in use, and notifyAfterLoad calls Refresh to run it
        /// again against the loaded nodes.
        /// </summary>
        protected override void InitializeUsedPropertyLibrary()
        {
            CollectionViewSource itemCollectionViewSource;
            ICollectionView itemCollectionView;

            itemCollectionViewSource = new CollectionViewSource();
            itemCollectionViewSource.Source = PropertyLibrary;

            _usedPropertiesViewSource = itemCollectionViewSource;

            itemCollectionView = itemCollectionViewSource.View;

            var jdItr = JointPropertiesLibrary.SourceCollection.OfType<JointData>();
            // OfType is deferred, so this sequence is enumerated again each time the filter needs
            // it, and it reflects the library at that moment.
            var synJointDataList = JointPropertiesLibrary.SourceCollection.OfType<SyntheticJointData>();
            // A property counts as used in any of these cases: it is applied to any node in any
            // stage; it is a joint property referenced by a step-path measured joint or by a
            // synthetic joints node's data; it is a shotcrete property referenced by a shotcrete
            // node's conditions; or it is a joint property referenced by an applied synthetic
            // joint data.
            var contains = new Predicate<object>(p =>
            {
                if (p is PropertyData)
                {
                    foreach (GeometryNode gn in GeomGraph.GeometryNodes)
                    {
                        if (p is JointData jd)
                        {
                            if (gn is MeasuredJointsNode mjn)
                            {
                                var x = mjn.measuredJointData;
                                if (x != null)
                                {
                                    // Individual measured joint property references count only
                                    // under the StepPath shear model; under any other option they
                                    // are not checked here.
                                    if (x.shearModelOption == MeasuredJointData.ShearModelOption.StepPath)
                                    {
                                        foreach (var imj in mjn.measuredJointData.individualMeasuredJoints)
                                        {
                                            if (imj.JointPropID == jd.ID)
                                                return true;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if( gn is SyntheticJointsNode sjn)
                                {
                                    var x = sjn.SyntheticJointData?.JointPropertyID;
                                    if ( x == jd.ID)
                                        return true;
                                }
                            }
                        }

                        if (p is ShotcreteData sd)
                        {
                            if( gn is ShotcreteGeometryNode sgn)
                            {
                                var sc = sgn.AppliedProperties.GetFirstOfType<ShotcreteConditions>();
                                if( sc!= null && sc.ShotcretePropertyID == sd.ID)
                                {
                                    return true;
                                }
                            }
                        }

                        if (gn.AppliedProperties.OrderedValues().Any(prop => prop != null && ((PropertyData)p).ID.Equals(prop.ID)))
                            return true;

                    }

                    // This check runs after the node loop. It catches a joint property that is
                    // used only indirectly, through a synthetic joint data that is itself applied
                    // somewhere.
                    var jdl = p as JointData;
                    if( jdl != null)
                    {
                        foreach( var syn in synJointDataList)
                        {
                            if( syn.JointPropertyID == jdl.ID && 
                                IsSyntheticJointDataInUse(syn, GeomGraph))
                            {
                                return true;
                            }
                        }
                    }
                }

                return false;
            });
            itemCollectionView.Filter = contains;

            _usedProperties = itemCollectionView;
        }

        protected override void CreateDefaultProperties(bool createDefaultProperties)
        {
            // Entries are added straight to _propertyLibrary rather than through AddPropertyData,
            // so none of its duplicate check, default-selection or notification logic runs here.
            if (createDefaultProperties)
            {
                System.Windows.Media.Color c;
                //Add the default Derived Material
                c = System.Windows.Media.Color.FromRgb(255, 255, 255);
                // The derived material is created first and briefly made the default. The loop
                // below replaces it with the first regular material, so a new project ends with
                // "Material 1" as default.
                MaterialData mRef = new MaterialData(this, "Derive", c);
                mRef.restoreDefaults(GetUnits());

                //Make this derived material.
                mRef.isDerivedMaterial = true;
                _propertyLibrary.Add(mRef);

                //Materials
                GarveNixModelGraph.DefaultPropertyData = mRef;
                // Creates "Material 1" to "Material 3", with colours picked by index 0, 1 and 2
                // from the material colour table.
                for (int i = 0; i < 3; i++)
                {
                    c = LORRAVIA.PropertyList.getDefaultPropertyColor(i,
                                                            MaterialData.DEFAULT_COLOURS,
                                                            MaterialData.BLEND_MAX_FACTOR,
                                                            MaterialData.BLEND_STEP_SIZE);
                    MaterialData m = new MaterialData(this, string.Format("Material {0}", i + 1), c);

                    m.restoreDefaults(analysisSettings.Units);
                    _propertyLibrary.Add(m);

                    if (i == 0)
                        GarveNixModelGraph.DefaultPropertyData = m;
                }

                //Shotcrete
                System.Windows.Media.Color scCol = LORRAVIA.PropertyList.getDefaultPropertyColor(0, ShotcreteData.DEFAULT_COLOURS, ShotcreteData.BLEND_MAX_FACTOR, ShotcreteData.BLEND_STEP_SIZE);
                var sc = new ShotcreteData("Shotcrete Property 1", scCol, this);
                sc.restoreDefaults(analysisSettings.Units);
                _propertyLibrary.Add(sc);

                System.Windows.Media.Color jd_col = LORRAVIA.PropertyList.getDefaultPropertyColor(0, JointData.DEFAULT_COLOURS, InterfaceData.BLEND_MAX_FACTOR, InterfaceData.BLEND_STEP_SIZE);
                var jd = new JointData(this, "Joint Property 1", jd_col);
                jd.restoreDefaults(analysisSettings.Units);
                _propertyLibrary.Add(jd);

                //Bolts
                System.Windows.Media.Color bd_col = LORRAVIA.PropertyList.getDefaultPropertyColor(0, BoltData.DEFAULT_COLOURS, BoltData.BLEND_MAX_FACTOR, BoltData.BLEND_STEP_SIZE);
                var bd = new BlockJointBoltData(this, "Bolt Property 1", bd_col);
                bd.restoreDefaults(analysisSettings.Units);
                _propertyLibrary.Add(bd);


                System.Windows.Media.Color jd_col2 = LORRAVIA.PropertyList.getDefaultPropertyColor(0, SyntheticJointData.DEFAULT_COLOURS, SyntheticJointData.BLEND_MAX_FACTOR, SyntheticJointData.BLEND_STEP_SIZE);
                // The name is the synthetic joint property type string followed by " 1".
                var jd2 = new SyntheticJointData(this, string.Format("{0} 1", SyntheticJointData.PROPERTY_TYPE_STRING), jd_col2);
                jd2.restoreDefaults(analysisSettings.Units);
                _propertyLibrary.Add(jd2);

                //Default borehole water surface property
                var default_wsp = new WaterSurfaceData("Borehole Water Table",
                                                                    WaterSurfaceData.getDefaultColor(),
                                                                    CAD3DGraph.WATERTABLE_ROLE);
                default_wsp.is_borehole_setting = true;
                _propertyLibrary.Add(default_wsp);

               // The same object is stored in the library and as the graph's borehole water
               // settings, so editing one changes both.
               GarveNixModelGraph.borehole_water_settings = default_wsp;
            }
        }

        /// <summary>
        /// Refreshes every typed view. The used-properties view is not refreshed here.
        /// </summary>
        protected override void RefreshAllPropertyLibraries()
        {
            MaterialsLibrary.Refresh();
            ShotcretePropertiesLibrary.Refresh();
            JointPropertiesLibrary.Refresh();
            SyntheticJointPropertiesLibrary.Refresh();
            BoltPropertiesLibrary.Refresh();
            SectionDataLibrary.Refresh();
            WaterByLocationPropsLibrary.Refresh();
            PWPPointSetPropsLibrary.Refresh();
            BoreholePropsLibrary.Refresh();
        }

        #endregion

        public LORRAVIA.SlopeWizardModel slope_wizard { get; set; } = new SlopeWizardModel();

        #region "Stages"
        /// <summary>
		/// List of full names of stages in a project.
		/// </summary>
		/// <param name="units">Project units.</param>
		/// <returns>Full name stage list.</returns>
		public List<string> GetFullNameStageList(Units units)
        {
            var fnList = new List<string>();
            foreach (var s in Stages)
            {
                fnList.Add(s.GetFullName(units, false));
            }

            return fnList;
        }
        #endregion

        public void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args)
        {
        }

        /// <summary>
        /// Raised for every kind of stage collection change, including add, remove, move and reset.
        /// </summary>
        public void OnStagesChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            RaisePropertyChanged("NumStages");
        }

        #region Materials
        /// <summary>
        /// The default material. For compatibility with BMv5 projects, this is the first material found in the Property library.
        /// </summary>
        /// <returns>The material.</returns>
        public JointBlock_Model.MaterialData DefaultMaterial()
        {
            // Returns the first entry of MaterialsLibrary, which already excludes derived
            // materials and follows the view's own ordering. The result is null when no regular
            // material exists.
            MaterialData m;
            foreach (var o in MaterialsLibrary)
            {
                if ((m = o as MaterialData) != null)
                    return m;
            }
            return null;
        }

        /// <summary>
        /// Called when any field in any sequential group in any stage is modified on the GUI
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnGWSettingMethodChanged(object sender, PropertyChangedExtendedEventArgs args)
        {

            // Only changes whose property set includes "Method" raise "isTimeOn"; any other
            // groundwater field change is ignored here.
            if (args.Properties.ContainsKey("Method"))
                RaisePropertyChanged("isTimeOn");
        }

        /// <summary>
        /// Called when the dynamic setting is enabled or disabled
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        public void OnDynamicSettingEnabledChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.Properties.ContainsKey("is_dynamic_on"))
                RaisePropertyChanged("isTimeOn");
        }
        #endregion

        #region Seismic Load

        /// <summary>
        /// One instance for the project's lifetime. SeismicLoadProxy copies new data into it
        /// instead of replacing it.
        /// </summary>
        public JointBlockSeismicLoading SeismicLoad { get; private set; }

        #endregion

        #region Analysis Settings
        JointBlock_Model.AnalysisSettings _analysisSetting;

        public AnalysisSettings AnalysisSetting
        {
            get { return _analysisSetting; }
        }

        #endregion

        public override void update_affects_flags_for_action(UndoableAction action)
        {
            // Adding "Results" with the value false lets project summary updates pass the early
            // returns in DoPreActions and DoPostActions without invalidating compute.
            if (action is UpdateProjectSummaryAction)
            {
                action.Affects.Add("Results", false);
            }
        }
        public override Units GetUnits()
        {
            // Returns null while _analysisSetting is unset, which is the case until the
            // constructor assigns it.
            return AnalysisSetting?.Units;
        }

        #region ComputedResults

        /// <summary>
        /// Assigned once in the constructor. computedResults and GetTotalComputedBlocks read them,
        /// and SetupJointInfoHelper reads only the unit-block holder.
        /// </summary>
        public readonly UnitBlocksComputedResults unitBlocksComputedResults;
        public readonly CombinedBlocksComputedResults combinedBlocksComputedResults;
        public readonly AllComputedResults allComputedResults;

        #endregion

        #region "Temporary Directory"

        public TemporaryFiles TempFiles { get; private set; }

        #endregion

        #region Refresh

        public bool CanRefreshResults()
        {
            // Refreshing is allowed only when no operation is active, meaning the exact string
            // "Idle", and results exist.
            return ActiveOperation == "Idle" && ResultsAvailable;
        }

        public void TryRefreshResults()
        {
            // Only sets the flag. The "ResultsRefreshed" notification is raised later in
            // DoPostActions.
            if (CanRefreshResults())
            {
                _resultsRefreshed = true;
            }
        }

        bool _resultsRefreshed = false;
        #endregion

        #region WaterConditions

        /// <summary>
        /// The node counts as active in a stage when some external volume leaf's phreatic condition
        /// for that stage has the node's UID. Leaves with no condition are skipped.
        /// </summary>
        public bool isWaterActive(CAD3DNode node, Stage CurrentStage)
        {
            GarveNixProject pr = this;
            Stage s = CurrentStage;
            foreach (var gn in GeomGraph.getExternalVolumeLeaves())
            {
                PhreaticCondition pc = GetPhreaticCondition(gn, s, pr);
                if (pc == null)
                    continue;

                if (pc.UID == node.UID)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks the stages in order and stops at the first stage where the node is active.
        /// </summary>
        public bool isWaterActiveInAnyStage(CAD3DNode node)
        {
            foreach (var s in Stages)
            {
                if (isWaterActive(node, s))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds one WaterSurface entry for each water surface node, whether located or geometric,
        /// using the colour of the node's first applied PropertyData.
        /// </summary>
        public List<PhreaticCondition> getPhreaticWaterSurfaceProperties()
        {
            var nodes = GeomGraph.GeometryNodeEnumerator
                .Where(x => x is WaterSurfaceByLocationNode || x is WaterSurfaceGeometryNode);
            List<PhreaticCondition> retval = new List<PhreaticCondition>();

            foreach (var node in nodes)
            {
                var t = PhreaticCondition.WaterType.WaterSurface;
                retval.Add(new PhreaticCondition(t, node.Name, node.UID, node.AppliedProperties.GetFirstOfType<PropertyData>().Colour, PhreaticCondition.ParameterType.Default, -1));
            }

            return retval;
        }

        /// <summary>
        /// This is intended for water grid data
        /// </summary>
        /// <returns></returns>
        public List<PhreaticCondition> getWaterGridsProperties()
        {
            var nodes = GeomGraph.GeometryNodeEnumerator
                .Where(x => x is PWPPointSetNode);
            List<PhreaticCondition> retval = new List<PhreaticCondition>();

            // The cast in the foreach matches the Where filter above, so every element is a
            // PWPPointSetNode.
            foreach (PWPPointSetNode node in nodes)
            {
                var t = PhreaticCondition.WaterType.PoreWaterPressures;
                retval.Add(new PhreaticCondition(t, node.Name, node.UID, node.AppliedProperties.GetFirstOfType<PropertyData>().Colour, PhreaticCondition.ParameterType.Default, -1));
            }

            return retval;
        }

        /// <summary>
        /// The water condition (if exists) has the highest precedence for the geometry node in the current stage. This includes the stage matching as well as the version match. 
        /// </summary>
        /// <param name="gn">The geometry node to check.</param>
        /// <param name="s">The current stage to check.</param>
        /// <param name="project">The project this node belongs to.</param>
        /// <returns>A water condition if one matches, otherwie null.</returns>
        public static PhreaticCondition GetPhreaticCondition(GeometryNode gn, Stage s, GarveNixProject project)
        {
			// Returns null when the stage is missing from the node's applied properties, when the
			// property is not MaterialData, or when the material's groundwater method is anything
			// other than WATER_SURFACE. Otherwise it returns the material's phreatic condition.
			Stage baseStage = project.Stages.First();
            var appliedProps = gn.AppliedProperties;
            if (!appliedProps.ProjectContainsStage(s))
                return null;

            var prop = appliedProps[s];
            if (!(prop is MaterialData))
                return null;

            var matData = prop as MaterialData;

            if (matData == null)
                return null;

            PhreaticCondition pcond = null;
            if (matData.groundwaterMethod == GroundwaterSettings.GroundwaterMethod.WATER_SURFACE)
            {
                pcond = matData.Hydraulic.Phreatic;
            }

            return pcond;
        }

        #endregion

        #region Interfaces
        /// <summary>
        /// These interface members forward to the graph or the analysis settings, so they always
        /// reflect the current objects rather than copies taken at construction.
        /// </summary>
        public ActivePieces GeometryDisplayControl
        {
            get { return _geomGraph.GeometryDisplayControl; }
        }

        public AnalysisSettings analysisSettings
        {
            get { return AnalysisSetting; }
        }

        public BoreholeSettings boreholeSettings
        {
            get { return _geomGraph.borehole_container.BoreholeSettings; }
        }

        public GeometrySettings geometrySettings
        {
            get { return _geomGraph.GeomSettings; }
        }
        #endregion

        #region Lazy proxies
        /// <summary>
        /// Created in CreateLazyProxies. Each Lazy runs its factory at most once, on the first read
        /// of the matching property below.
        /// </summary>
        Lazy<IMaterialsLibraryProvider> _lazyIMaterialsLibraryProvider;
        Lazy<IBoltActionProvider> _lazyBoltProvider;
        Lazy<ILoadActionProvider> _lazyLoadProvider;
        Lazy<IShotcreteActionProvider> _lazyShotcreteProvider;
        Lazy<ISeismicLoadActionProvider> _lazySeismicLoadProvider;
        Lazy<IJointActionProvider> _lazyJointProvider;

        private void CreateLazyProxies()
        {
            _lazyIMaterialsLibraryProvider = new Lazy<IMaterialsLibraryProvider>(() => new MaterialsLibraryProviderProxy(this));
            _lazyBoltProvider = new Lazy<IBoltActionProvider>(() => new BoltProxy(this));
            _lazyShotcreteProvider = new Lazy<IShotcreteActionProvider>(() => new ShotcreteProxy(this));
            _lazyLoadProvider = new Lazy<ILoadActionProvider>(() => new LoadProxy(this));
            _lazySeismicLoadProvider = new Lazy<ISeismicLoadActionProvider>(() => new SeismicLoadProxy(this));
            _lazyJointProvider = new Lazy<IJointActionProvider>(() => new JointProxy(this));
        }

        public IMaterialsLibraryProvider MaterialsLibraryProvider { get { return _lazyIMaterialsLibraryProvider.Value; } }
        public IBoltActionProvider BoltProvider { get { return _lazyBoltProvider.Value; } }
        public ILoadActionProvider LoadProvider { get { return _lazyLoadProvider.Value; } }
        public IShotcreteActionProvider ShotcreteProvider { get { return _lazyShotcreteProvider.Value; } }
        public ISeismicLoadActionProvider SeismicLoadProvider { get { return _lazySeismicLoadProvider.Value; } }
        public IJointActionProvider JointProvider { get { return _lazyJointProvider.Value; } }
        #endregion
        #region Private variables

        /// <summary>
        /// Bind to changes to the Materials / Shots / Joints collection in the XAML.
        /// </summary>
        CollectionViewSource _materialsViewSource, _shotcretePropertyViewSource, _jointPropertyViewSource, _syntheticJointPropertyViewSource,
            _boltPropertyViewSource, _usedPropertiesViewSource, _sectionDataViewSource, _waterSurfaceByLocationPropsViewSource, _pwpPointSetPropsViewSource,
            _boreholePropsViewSource;

        #endregion

        #region IBackgroundTaskFeedbackContainer interface reimplementations
        /// <summary>
        /// These explicit implementations forward to the inherited members with the same names, so
        /// the interface and the class share one value.
        /// </summary>
        string IBackgroundTaskFeedbackContainer.BackGroundTaskName
        {
            get
            {
                return BackGroundTaskName;
            }
            set
            {
                BackGroundTaskName = value;
            }
        }

        int IBackgroundTaskFeedbackContainer.BackGroundTaskProgress
        {
            get
            {
                return BackGroundTaskProgress;
            }
            set
            {
                BackGroundTaskProgress = value;
            }
        }

        string IBackgroundTaskFeedbackContainer.BackGroundTaskInformation
        {
            get
            {
                return BackGroundTaskInformation;
            }
            set
            {
                BackGroundTaskInformation = value;
            }
        }

        #endregion

        #region IPropertyProject interface reimplementations
        /// <summary>
        /// Subscriptions made through IPropertyProject attach to the inherited
        /// PropertyLibraryCollectionChanged event itself.
        /// </summary>
        event NotifyCollectionChangedEventHandler IPropertyProject.PropertyLibraryCollectionChanged
        {
            add { PropertyLibraryCollectionChanged += value; }
            remove { PropertyLibraryCollectionChanged -= value; }
        }

        void IPropertyProject.SetDefaultProperty(PropertyData newDefault)
        {
            SetDefaultProperty(newDefault);
        }

        PropertyData IPropertyProject.GetDefaultProperty(Type propType)
        {
            return GetDefaultProperty(propType);
        }

        void IPropertyProject.SetLastSelectedProperty(PropertyData newDefault)
        {
            SetLastSelectedProperty(newDefault);
        }

        PropertyData IPropertyProject.GetLastSelectedProperty(Type propType)
        {
            return GetLastSelectedProperty(propType);
        }
        #endregion

        #region IProvider proxies
        /// <summary>
        /// Base class of the action-provider proxies. _graph is a property read through the project
        /// on each access, and every member simply forwards to the project or its graph.
        /// </summary>
        private abstract class GraphProviderProxy : IGraphActionProvider
        {
            protected GarveNixProject _proj;
            public GraphProviderProxy(GarveNixProject proj)
            {
                _proj = proj;
            }

            protected GarveNixModelGraph _graph { get { return _proj.GarveNixModelGraph; } }

            public bool AddPropertyData(PropertyData appliedProperty) { return _proj.AddPropertyData(appliedProperty); }
            public bool UpdatePropertyData(PropertyData appliedProperty) { return _proj.UpdatePropertyData(appliedProperty); }
            public bool RemovePropertyData(PropertyData appliedProperty) { return _proj.RemovePropertyData(appliedProperty); }
            /// <summary>
            /// Removing an unknown UID is harmless for a dictionary-like Magnitudes.
            /// UpdateMagnitudeFromGraph's indexer assignment adds the entry or overwrites it.
            /// </summary>
            public void RemoveMagnitudeFromGraph(string uid) { _graph.Magnitudes.Remove(uid); }
            public void UpdateMagnitudeFromGraph(string uid, double magnitude) { _graph.Magnitudes[uid] = magnitude; }
            public void ComputeScaleFactors(bool raisePropertyChanged) { _graph.computeScaleFactors(raisePropertyChanged); }
            public string AddOrMakeUniqueName(string uid, string name) { return _graph.NodeNames.AddOrMakeUniqueName(uid, name); }
            public bool AddExistingNode(OperationNode operationNode) { return _graph.addExistingNode(operationNode); }
            public bool AddExistingNode(GeometryNode geometryNode) { return _graph.addExistingNode(geometryNode); }
            /// <summary>
            /// Both overloads pass null as the second argument to removeSubTreeFromGraph.
            /// </summary>
            public bool RemoveSubTreeFromGraph(OperationNode operationNode) { return _graph.removeSubTreeFromGraph(operationNode, null); }
            public bool RemoveSubTreeFromGraph(GeometryNode geometryNode) { return _graph.removeSubTreeFromGraph(geometryNode, null); }
            public string ActiveOperation
            {
                get { return _proj.ActiveOperation; }
                set { _proj.ActiveOperation = value; }
            }
        }

        /// <summary>
        /// Exposes only the project's materials view, which excludes derived materials.
        /// </summary>
        private class MaterialsLibraryProviderProxy : IMaterialsLibraryProvider
        {
            GarveNixProject _proj;
            public MaterialsLibraryProviderProxy(GarveNixProject proj)
            {
                _proj = proj;
            }
            public ICollectionView MaterialsLibrary { get { return _proj.MaterialsLibrary; } }
        }

        private class BoltProxy : GraphProviderProxy, IBoltActionProvider
        {
            public BoltProxy(GarveNixProject proj) : base(proj)
            {
                _proj = proj;
            }

            public IEnumerable<LORRAVIA.UserDefSupport.UserDefinedSupport> UserDefinedSupportFunctions
            {
                get { return _proj.functionLibrary.UserDefinedSupportFunctions; }
            }

            public IEnumerable BoltPropertiesLibrary { get { return _proj.BoltPropertiesLibrary; } }

            /// <summary>
            /// The list is copied into a new ObservableCollection, so later changes to the caller's
            /// list are not seen by the function library.
            /// </summary>
            public void UpdateUserDefinedSupportFunctions(IList<LORRAVIA.UserDefSupport.UserDefinedSupport> userDefinedSupportFunctions)
            {
                _proj.functionLibrary.UserDefinedSupportFunctions = new ObservableCollection<LORRAVIA.UserDefSupport.UserDefinedSupport>(userDefinedSupportFunctions);
            }

            public void SignalBoltOverlayTableUpdate() { _proj.SignalBoltOverlayTableUpdate(); }

            public JointBlockBoltOperationNode AddBoltToGraph(EntityPiece piece,
                 BoltApplicationProperties boltAppProps,
                 Point3D location,
                 BlockJointBoltData appliedProperty, BoundaryApplicationDuration duration)
            {
                return _graph.addBoltToGraph(piece, boltAppProps, location, appliedProperty, duration);
            }

            public JointBlockBoltOperationNode AddBoltPatternToGraph(List<GeometryNode> parents,
                List<EntityPiece> pieces, List<Point3D> locations,
                Dictionary<int, int> point_to_entity_piece,
                BoltApplicationProperties boltAppProps,
                BlockJointBoltData appliedProperty,
                BoundaryApplicationDuration duration,
                GeometryNode imprint_operand = null, List<GeometryNode> imprint_nodes = null, BCApplicationWizardParameters params_ = null)
            {
                return _graph.addBoltPatternToGraph(parents, pieces, locations, point_to_entity_piece, boltAppProps, appliedProperty, duration, imprint_operand, imprint_nodes, params_);
            }
        }

        private class LoadProxy : GraphProviderProxy, ILoadActionProvider
        {
            public LoadProxy(GarveNixProject proj) : base(proj)
            {
                _proj = proj;
            }

            public SupportPressureOperationNode AddSupportPressure(IList<GeometryNode> parents,
                IList<EntityPiece> surface, IList<EntityPiece> edges, IList<EntityPiece> vertices, PropertyData appliedProperty,
                BoundaryApplicationDuration duration, GeometryNode imprint_operand = null, List<GeometryNode> imprint_nodes = null, BCApplicationWizardParameters params_ = null)
            {
                return _graph.AddSupportPressure(parents, surface, edges, vertices, appliedProperty, duration, imprint_operand, imprint_nodes, params_);
            }
        }

        private class ShotcreteProxy : GraphProviderProxy, IShotcreteActionProvider
        {
            public ShotcreteProxy(GarveNixProject proj) : base(proj)
            {
                _proj = proj;
            }
            public IEnumerable ShotcretePropertiesLibrary { get { return _proj.ShotcretePropertiesLibrary; } }

            /// <summary>
            /// Forwards to the same graph call as BoltProxy.AddBoltToGraph, so shotcrete callers
            /// can place bolts without going through a bolt provider.
            /// </summary>
            public JointBlockBoltOperationNode AddBoltToGraph(EntityPiece piece,
                 BoltApplicationProperties boltAppProps,
                 Point3D location,
                BlockJointBoltData appliedProperty, BoundaryApplicationDuration duration)
            {
                return _graph.addBoltToGraph(piece, boltAppProps, location, appliedProperty, duration);
            }

            public ShotcreteOperationNode AddShotcreteToGraph(IList<GeometryNode> parents, IList<EntityPiece> surface,
                IList<EntityPiece> edges, IList<EntityPiece> vertices,
                PropertyData appliedProperty, BoundaryApplicationDuration duration,
                GeometryNode imprint_operand = null, List<GeometryNode> imprint_nodes = null,
                BCApplicationWizardParameters params_ = null)
            {
                return _graph.AddShotcrete(parents, surface, edges, vertices, appliedProperty, duration, imprint_operand, imprint_nodes, params_);
            }
        }

        private class SeismicLoadProxy : GraphProviderProxy, ISeismicLoadActionProvider
        {
            public SeismicLoadProxy(GarveNixProject proj) : base(proj)
            {
                _proj = proj;
            }

            /// <summary>
            /// Returns the project's single seismic loading object itself, not a copy.
            /// </summary>
            public JointBlockSeismicLoading SeismicLoading { get { return _proj.SeismicLoad; } }

            /// <summary>
            /// This is required for undo/redo (swap the seismic data to what it was in the previous action)
            /// Otherwise, you would have to create 2 seismic loads permanently in the core model (one for apply and one for update)
            /// </summary>
            public void UpdateSeismicLoading(JointBlockSeismicLoading seismicLoading)
            {
                // Copies the data into the existing object, so anything already holding the
                // project's SeismicLoad sees the new values.
                SeismicLoading.copyFrom(seismicLoading);
            }
            public void SignalSeismicOverlayUpdate() { _proj.SignalSeismicOverlayUpdate(); }
        }

        private class JointProxy : GraphProviderProxy, IJointActionProvider
        {
            public JointProxy(GarveNixProject proj) : base(proj)
            {
                _proj = proj;
            }

            public IList<PropertyData> JointPropertiesLibrary
            {
                // Builds a new list on each read, holding whatever the joint view currently passes
                // in its current order.
                get { return _proj.JointPropertiesLibrary.Cast<PropertyData>().ToList(); }
            }

            public IList<SyntheticJointData> SyntheticJointDatas { get { return _proj.SyntheticJointPropertiesLibrary.Cast<SyntheticJointData>().ToList(); } }

            /// <summary>
            /// Reads the full property list rather than a filtered view, so every MeasuredJointData
            /// is included.
            /// </summary>
            public IList<MeasuredJointData> MeasuredJointDatas { get { return _proj.GetPropertyList().Where(x => x is MeasuredJointData).Cast<MeasuredJointData>().ToList(); } }

            public void SignalJointOverlayTableUpdate() { _proj.SignalJointOverlayTableUpdate(); }

            /// <summary>
            /// Read live from the analysis settings, the same values SetupJointInfoHelper and the
            /// settings handler pass to jointInfoHelper.
            /// </summary>
            public int NumDiscretizations { get { return _proj.analysisSettings.numDisc; } }
            public double RotationAngle { get { return _proj.analysisSettings.joint_rot_angle; } }

            public StatisticsSettings.SamplingMethod SamplingMethod
            {
                get { return _proj.analysisSettings.statsSettings.samplingMethod; }
            }

            public MeasuredJointsNode AddMeasuredJointNode(string name, MeasuredJointData data) { return _graph.addMeasuredJointNode(name, data); }

            public IList<MeasuredJointsNode> GetMeasuredJointsNodes() { return _graph.getOriginalMeasuredJointNodes(); }

            public SyntheticJointsNode AddSyntheticJointNode(string guid, string name, SyntheticJointData data, SyntheticJointParameters parameters) { return _graph.addSyntheticJointNode(guid, name, data, parameters); }

            public IList<SyntheticJointsNode> GetSyntheticJointsNodes() { return _graph.getOriginalSyntheticJointNodes(); }

            public JointSurfaceOperationNode AddJointSurfaceNode(IEnumerable<GeometryNode> gns, JointData interfaceProperty, out string log) { return _graph.addJointSurfaceOperationNode(gns, interfaceProperty, out log); }

            public IList<JointSurfaceGeometryNode> GetJointSurfaceNodes() { return _graph.getOriginalJointSurfaceGeometryNodes().OfType<JointSurfaceGeometryNode>().ToList(); }

            public bool TryGetIndividualMeasuredJointDataFromPropertyID(string propertyID, out PropertyData jointData)
            {
                // Looks the ID up in the project's keyed property library. It returns false and no
                // data when the ID is absent.
                return _proj.KeyedPropertyLibrary.ReadOnlyTryGetValue(propertyID, out jointData);
            }

            public JointTraceOperationNode AddJointTrace(IEnumerable<LinearPath> jointTraceList, Dictionary<Stage, JointTraceData> stage2JointTracePropertyDatas = null) { return _graph.addJointTrace(jointTraceList); }

            /// <summary>
            /// Returns the first JointTraceNode in the graph, or null when there is none.
            /// </summary>
            public JointTraceNode GetJointTraceNode() { return _graph.Nodes.Where(x => x is JointTraceNode).OfType<JointTraceNode>().FirstOrDefault(); }
        }

        #endregion
    }
}
