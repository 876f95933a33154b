/*
 * Keeps the joint-results metadata for a computed model. storeJoints turns the mesh's liner
 * interface elements and joint elements into layers keyed by geometry node, sub-entity, install
 * stage and layer index. Each layer holds element pieces with one-based element IDs and
 * stage-ordered node IDs, and the query methods answer which layers and elements exist at a stage.
 * storeJoints must run before those queries return anything; an element with no ID, or an
 * interface element whose node count is not 6 or 12, leaves both collections null, and the methods
 * that check for null then return empty results. The class also caches a min/max range and
 * readiness per data type, and maps JOINT_DATA_TYPES values to names, units, icons and the solid
 * displacement types they need.
 */
using devDept.Geometry;
using EntityOperators.Map;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Tooler;
using static RS3.ResultsJointsMetaData;

namespace RS3
{
    // Object for handling metadata information only for RM3 model for joint properties.
    public class ResultsJointsMetaData
    {
        #region Constructors
        /// <summary>
        /// Stores the cache whose Project supplies stage ordering and geometry lookups. The range
        /// dictionary starts empty, while the layer and element collections stay null until
        /// storeJoints runs.
        /// </summary>
        public ResultsJointsMetaData(ResultsCache cache)
        {
            CachedResults = cache;
            _modelJointRanges = new Dictionary<ulong, Tuple<double, double, Results.RangeReadiness>>();
        }
        #endregion
        #region Static Fields and Methods

        /// <summary>
        /// The three recorded types that are not node types, in the listed order. Normal stress
        /// appears as TOTAL_JOINT_NODE_TYPES, which shares the value 3 with NORMAL_STRESS.
        /// </summary>
        public static readonly JOINT_DATA_TYPES[] JOINT_FILE_RESULTS_ORDER = new JOINT_DATA_TYPES[]
        {
            JOINT_DATA_TYPES.TOTAL_JOINT_NODE_TYPES,
            JOINT_DATA_TYPES.SHEAR_STRESS,
            JOINT_DATA_TYPES.PLASTIC_STRAIN,
        };

        /// <summary>
        /// Order of all eight types as shown to the user, read by getAllDisplayedJointDataTypes.
        /// The three direct displacements come first, then the two displacements computed from
        /// them, then normal stress (listed as TOTAL_JOINT_NODE_TYPES, value 3), shear stress and
        /// plastic strain.
        /// </summary>
        public static readonly JOINT_DATA_TYPES[] JOINT_DISPLAY_ORDER = new JOINT_DATA_TYPES[]
        {
            JOINT_DATA_TYPES.DISPLACEMENT_X,
            JOINT_DATA_TYPES.DISPLACEMENT_Y,
            JOINT_DATA_TYPES.DISPLACEMENT_Z,
            JOINT_DATA_TYPES.DISPLACEMENT_NORMAL,
            JOINT_DATA_TYPES.DISPLACEMENT_SHEAR,
            JOINT_DATA_TYPES.TOTAL_JOINT_NODE_TYPES,
            JOINT_DATA_TYPES.SHEAR_STRESS,
            JOINT_DATA_TYPES.PLASTIC_STRAIN,
        };

        /// <summary>
        /// Builds the path from the results folder name, the prefix at index 8 of
        /// Results.RESULTS_FILE_PREFIXES, a hyphen, the text Results gives for this stage and SRF
        /// value, and the .rs3results extension.
        /// </summary>
        public static string getResultsJointsFilename(string baseFilename, Stage stage, SRFValue srf, IStagedProject stageSource,
            IReadOnlyDictionary<SRFValue, int> srfSource)
        {
            string dirName = Results.getResultsFolderName(baseFilename);
            string fileName = dirName + Results.RESULTS_FILE_PREFIXES[8] + "-" +
                Results.getResultsFilenameStageText(stage, srf, stageSource, srfSource);
            fileName += ".rs3results";
            return fileName;
        }

        /// <summary>
        /// True only for values 0 to 2, the X, Y and Z displacements. TOTAL_JOINT_NODE_TYPES (3) is
        /// excluded, and so are the computed normal and shear displacements, whose values are 6 and
        /// 7.
        /// </summary>
        public static bool isNodeDataType(JOINT_DATA_TYPES dataType)
        {
            return ((int)dataType >= (int)JOINT_DATA_TYPES.DISPLACEMENT_X &&
                       (int)dataType < (int)JOINT_DATA_TYPES.TOTAL_JOINT_NODE_TYPES);
        }

        #endregion
        #region Fields

        /// <summary>
        /// An interface element has two faces. Each face has 3 corner nodes, or 6 with midside
        /// nodes, so a whole element carries 6 or 12 node IDs; storeJoints accepts only these two
        /// counts for interface elements.
        /// </summary>
        public const int NUM_FACE_NODES_WITHOUT_MIDSIDES = 3;
        public const int NUM_FACE_NODES_WITH_MIDSIDES = 6;
        public const int NUM_ELEMENT_NODES_WITHOUT_MIDSIDES = 6;
        public const int NUM_ELEMENT_NODES_WITH_MIDSIDES = 12;

        #endregion
        #region Properties

        /// <summary>
        /// Set once by the constructor. Its Project provides lessThan, lessThanOrEqual, next and
        /// the geometry graph used throughout.
        /// </summary>
        public ResultsCache CachedResults {
            get;
            private set;
        }
        
        /// <summary>
        /// Read-only view of the stored layers; null before storeJoints has filled them and after
        /// clearMeshEntities.
        /// </summary>
        public IReadOnlyList<JointPlanarStackSectionLayer> JointPlanarStackSectionLayers {
            get { return _jointPlanarStackSectionLayers; }
        }

        #endregion
        #region Fields

        /// <summary>
        /// Layers keyed by their layer identifier; null means the model has not been computed.
        /// </summary>
        JointPlanarStackSectionLayerCollection _jointPlanarStackSectionLayers;
        /// <summary>
        /// Every stored element piece, keyed by its one-based element ID. IDs must be unique across
        /// liner interface and joint elements together, because KeyedCollection.Add throws on a
        /// duplicate key.
        /// </summary>
        JointPlanarStackSectionLayerElementCollectionByID _elementIDs;

        // Holds min and max value per support data pair as well as readiness
        private Dictionary<ulong, Tuple<double, double, Results.RangeReadiness>> _modelJointRanges;


        #endregion
        #region Methods

        /// <summary>
        /// Drops both mesh-derived collections, so the query methods that check for null return
        /// empty results. The range cache is left alone; clearModelJointRanges empties it.
        /// </summary>
        public void clearMeshEntities() {
            _jointPlanarStackSectionLayers = null;
            _elementIDs = null;
        }

        /// <summary>
        /// Returns 0 rather than throwing when no layers are stored.
        /// </summary>
        public int getNumJointPlanarStackSectionLayers() {
            int ret = 0;
            if (_jointPlanarStackSectionLayers != null) {
                ret = _jointPlanarStackSectionLayers.Count;
            }
            return ret;
        }

        /// <summary>
        /// Looks the layer up by key with no null check, so storeJoints must have succeeded first.
        /// KeyedCollection's indexer throws KeyNotFoundException for an unknown ID.
        /// </summary>
        public JointPlanarStackSectionLayer getLayerFromLayerID(JointPlanarStackSectionLayerIdentifier layerID) {
            return _jointPlanarStackSectionLayers[layerID];
        }

        /// <summary>
        /// Collects every layer whose geometry node UID (Item1) matches, across all sub-entities,
        /// install stages and layer indices.
        /// </summary>
        public HashSet<JointPlanarStackSectionLayerIdentifier> getLayerIDsForJointGeometryNode(string jointGeometryNodeUID) {
            HashSet<JointPlanarStackSectionLayerIdentifier> retVal = new HashSet<JointPlanarStackSectionLayerIdentifier>();
            if (_jointPlanarStackSectionLayers == null) {
                // Model has not been computed.
                return retVal;
            }
            foreach (JointPlanarStackSectionLayer layer in _jointPlanarStackSectionLayers) {
                if (layer.layerID.Item1 == jointGeometryNodeUID) {
                    retVal.Add((JointPlanarStackSectionLayerIdentifier)layer.layerID);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns one slot per property layer, indexed by layer index (Item4). For a lining
        /// property, the list gets one entry per composition item: a set for interface items and
        /// null for the rest. An interface property gets one set, and any other property leaves the
        /// list empty so nothing is collected. Example: a composition of liner, interface,
        /// interface gives [null, {}, {}], and a layer whose Item4 is 2 goes into the third set.
        /// </summary>
        public List<HashSet<JointPlanarStackSectionLayerIdentifier>> getLayerIDsForJointGeometryNodeByLayer(GeometryNode linerOrJointGeometryNode)
        {
            List<HashSet<JointPlanarStackSectionLayerIdentifier>> retVal = new List<HashSet<JointPlanarStackSectionLayerIdentifier>>();
            if(_jointPlanarStackSectionLayers == null)
            {
                //Model has not been computed.
                return retVal;
            }

            PropertyData jointInterface = JointContourOperationNode.getAppliedProperty(linerOrJointGeometryNode);
            // Only supports two types of liners, composite liners and interface properties
            LiningData liner = jointInterface as LiningData;
            if (liner != null)
            {
                for (int i = 0; i < liner.Composition.Count; i++)
                {
                    HashSet<JointPlanarStackSectionLayerIdentifier> layers = null;
                    if (liner.Composition[i].Item is InterfaceData)
                    {
                        layers = new HashSet<JointPlanarStackSectionLayerIdentifier>();
                    }
                    retVal.Add(layers);
                }
            }
            else if (jointInterface is InterfaceData)
            {
                HashSet<JointPlanarStackSectionLayerIdentifier> layers = new HashSet<JointPlanarStackSectionLayerIdentifier>();
                retVal.Add(layers);
            }
            foreach (JointPlanarStackSectionLayer layer in _jointPlanarStackSectionLayers)
            {
                // Layers whose index falls past the end of the list, or on a null slot, are passed
                // over rather than added.
                if (layer.layerID.Item1 == linerOrJointGeometryNode.UID && retVal.Count > layer.layerID.Item4 && retVal[layer.layerID.Item4] != null)
                {
                    retVal[layer.layerID.Item4].Add((JointPlanarStackSectionLayerIdentifier)layer.layerID);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Like getLayerIDsForJointGeometryNode, but limited to one layer index. Each stored ID is
        /// cast to IDType, so IDType must match the runtime type of the stored identifiers, or the
        /// cast throws InvalidCastException.
        /// </summary>
        public HashSet<IDType> getLayerIDsForJointGeometryNodeLayer<IDType>(string jointGeometryNodeUID, int layerIndex) where IDType : ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier
        {
            HashSet<IDType> retVal = new HashSet<IDType>();
            if (_jointPlanarStackSectionLayers == null)
            {
                // Model has not been computed.
                return retVal;
            }
            foreach (JointPlanarStackSectionLayer layer in _jointPlanarStackSectionLayers)
            {
                if (layer.layerID.Item1 == jointGeometryNodeUID && layer.layerID.Item4 == layerIndex)
                {
                    retVal.Add((IDType)layer.layerID);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Selects layers by layer index and by the ID of the interface property that
        /// getPropertyDataInLayer resolves for each layer. Every stored layer's property is looked
        /// up, not only those of one geometry node, and the same IDType cast rule applies.
        /// </summary>
        public HashSet<IDType> getLayerIDsForPropertyLayer<IDType>(int layerIndex, string propertyDataID) where IDType : ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier
        {
            HashSet<IDType> retVal = new HashSet<IDType>();
            if (_jointPlanarStackSectionLayers == null)
            {
                // Model has not been computed.
                return retVal;
            }
            foreach (JointPlanarStackSectionLayer layer in _jointPlanarStackSectionLayers)
            {
                if (getPropertyDataInLayer((JointPlanarStackSectionLayerIdentifier)layer.layerID).ID == propertyDataID && layer.layerID.Item4 == layerIndex)
                {
                    retVal.Add((IDType)layer.layerID);
                }
            }
            return retVal;
        }

        /// <summary>
        /// A layer is active when its installation stage is at or before the given stage and the
        /// stage is strictly before its removal stage. A layer removed at stage 3 is therefore
        /// active at stage 2 but not at 3.
        /// </summary>
        public HashSet<JointPlanarStackSectionLayerIdentifier> getLayerIDsForStage(Stage stage) {
            HashSet<JointPlanarStackSectionLayerIdentifier> retVal = new HashSet<JointPlanarStackSectionLayerIdentifier>();
            if (_jointPlanarStackSectionLayers == null) {
                // Model has not been computed.
                return retVal;
            }
            IStagedProject proj = CachedResults.Project;
            foreach (JointPlanarStackSectionLayer layer in _jointPlanarStackSectionLayers) {
                if (proj.lessThanOrEqual(layer.installationStage, stage) &&
                    proj.lessThan(stage, layer.removalStage)) {
                    retVal.Add((JointPlanarStackSectionLayerIdentifier)layer.layerID);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Resolves the interface property through the geometry graph. For a liner geometry node it
        /// takes composition item Item4 of the parent liner operation's applied lining data; for a
        /// joint surface node it takes InterfaceProperty; for any other node it returns null. The
        /// liner branch uses direct casts, so the item at that index must be InterfaceData.
        /// </summary>
        public InterfaceData getPropertyDataInLayer(JointPlanarStackSectionLayerIdentifier layerID)
        {
            InterfaceData retVal = null;
            GeometryNode layerGeomNode = (GeometryNode)CachedResults.Project.GeomGraph.getNodeFromID(layerID.Item1);
            LinerGeometryNode layerLinerGeomNode = layerGeomNode as LinerGeometryNode;
            if (layerLinerGeomNode != null)
            {
                retVal = (InterfaceData)((LiningData)((LinerOperationNode)layerLinerGeomNode.ParentOperation).AppliedProperty).Composition[layerID.Item4].Item;
            }
            else
            {
                JointSurfaceGeometryNode surfaceNode = layerGeomNode as JointSurfaceGeometryNode;
                if (surfaceNode != null)
                {
                    retVal = surfaceNode.InterfaceProperty;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Rebuilds all layer and element metadata, first from liner interface elements by liner
        /// UID, then from joint elements by joint UID. Each element joins the layer for its node,
        /// sub-entity, install stage and layer index, and that layer is created if missing. The
        /// element then becomes a piece with a one-based element ID and a stage-sorted map of its
        /// node IDs.
        /// </summary>
        public void storeJoints(IReadOnlyDictionary<string, IList<ILiningElement>> linerUIDToLinerInterfaceElements, KeyedList<string, LORRAVIA.JointElement> jointUIDToJointElements) {
            // Begin with clearing stored element pieces.
            this.clearMeshEntities();
            _jointPlanarStackSectionLayers = new JointPlanarStackSectionLayerCollection();
            _elementIDs = new JointPlanarStackSectionLayerElementCollectionByID();

            foreach (KeyValuePair<string, IList<ILiningElement>> linerUIDToElements in linerUIDToLinerInterfaceElements) {
                foreach (ILiningElement linerElement in linerUIDToElements.Value) {
                    if (CachedResults.Project.lessThanOrEqual(linerElement.remove_stage, linerElement.install_stage)) {
                        // Skip this element if the remove stage is before or equal to the install stage. It should never be rendered.
                        continue;
                    }
                    if (linerElement is LinerElement) {
                        // This is a liner element, not an interface node. Only deal with interface nodes.
                        continue;
                    }
                    LinerInterfaceElement interfaceElement = linerElement as LinerInterfaceElement;

                    // Only interface elements that are not attached to a void produce pieces;
                    // void-attached interfaces are passed over silently.
                    if (interfaceElement != null && !interfaceElement.isAttachedToVoid) {
                        // An unassigned element ID (-1) or a node count other than 6 or 12 aborts
                        // the whole rebuild, not only this element. Layers already stored are
                        // discarded as well.
                        if (linerElement.eID == -1 || (interfaceElement.nIDs.Count != NUM_ELEMENT_NODES_WITHOUT_MIDSIDES && interfaceElement.nIDs.Count != NUM_ELEMENT_NODES_WITH_MIDSIDES)) {
                            // This project hasn't been correctly computed. Do not display results.
                            clearMeshEntities();
                            return;
                        }
                        // The layerID is based off of the geometry (install stage), not the support install stage
                        JointPlanarStackSectionLayerIdentifier layerID = new JointPlanarStackSectionLayerIdentifier(linerUIDToElements.Key, interfaceElement.subEntityIdx, interfaceElement.install_stage, interfaceElement.layer);
                        JointPlanarStackSectionLayer currentLayerElementCollection;
                        // An existing layer keeps the latest removal stage among its elements, so
                        // it stays active while any of them remains.
                        if (_jointPlanarStackSectionLayers.Contains(layerID)) {
                            currentLayerElementCollection = _jointPlanarStackSectionLayers[layerID];
                            if (CachedResults.Project.lessThan(currentLayerElementCollection.removalStage, interfaceElement.remove_stage)) {
                                currentLayerElementCollection.removalStage = interfaceElement.remove_stage;
                            }
                        } else {
                            currentLayerElementCollection = new JointPlanarStackSectionLayer();
                            currentLayerElementCollection.layerID = layerID;
                            currentLayerElementCollection.removalStage = interfaceElement.remove_stage;
                            currentLayerElementCollection.elements = new List<ResultsLinersMetaData.LinerPlanarStackSectionLayerElement>();
                            _jointPlanarStackSectionLayers.Add(currentLayerElementCollection);
                        }
                        JointPlanarStackSectionLayerElement linerElementPiece = new JointPlanarStackSectionLayerElement();
                        linerElementPiece.removalStage = interfaceElement.remove_stage;
                        // The element identifier repeats the layer's node, sub-entity and layer
                        // index, but takes the element's own install stage.
                        linerElementPiece.elementID = new JointPlanarStackSectionLayerElementIdentifier(currentLayerElementCollection.layerID.Item1, currentLayerElementCollection.layerID.Item2,
                        interfaceElement.install_stage, currentLayerElementCollection.layerID.Item4, interfaceElement.eID + 1); // Increment by one to make the one index.

                        linerElementPiece.nodeStaging = new ResultsElementStaging<ResultsLinersMetaData.LinerPlanarStackSectionLayerElement.NodeIDsForStage>(interfaceElement.install_stage);
                        // The staged node map is sorted by a StageComparer over the cached
                        // project, so its keys follow the project's stage order.
                        linerElementPiece.nodeStaging.stagedNodeIDs = new SortedDictionary<Stage, ResultsLinersMetaData.LinerPlanarStackSectionLayerElement.NodeIDsForStage>(new StageComparer(CachedResults.Project));
                        JointPlanarStackSectionLayerElement.JointNodeIDsForStage nodeIDsForStage = new JointPlanarStackSectionLayerElement.JointNodeIDsForStage();
                        // Install-time node IDs, made one-based. With 6 nodes, indices 0-2 form
                        // one face and 3-5 the jointed face, and the midside slots hold -1. With
                        // 12 nodes, the first face is 0-2 plus midsides 6-8, and the jointed face
                        // is 3-5 plus midsides 9-11. Example: nIDs 10..15 give nodeIDs
                        // (11,12,13,-1,-1,-1) and jointedNodeIDs (14,15,16,-1,-1,-1).
                        if (interfaceElement.nIDs.Count == NUM_ELEMENT_NODES_WITHOUT_MIDSIDES) {
                            nodeIDsForStage.nodeIDs = Tuple.Create(interfaceElement.nIDs[0] + 1, interfaceElement.nIDs[1] + 1, interfaceElement.nIDs[2] + 1,
                                -1, -1, -1);
                            nodeIDsForStage.jointedNodeIDs = Tuple.Create(interfaceElement.nIDs[3] + 1, interfaceElement.nIDs[4] + 1, interfaceElement.nIDs[5] + 1,
                                -1, -1, -1);
                        } else if(interfaceElement.nIDs.Count == NUM_ELEMENT_NODES_WITH_MIDSIDES) {
                            nodeIDsForStage.nodeIDs = Tuple.Create(interfaceElement.nIDs[0] + 1, interfaceElement.nIDs[1] + 1, interfaceElement.nIDs[2] + 1,
                                interfaceElement.nIDs[6] + 1, interfaceElement.nIDs[7] + 1, interfaceElement.nIDs[8] + 1);
                            nodeIDsForStage.jointedNodeIDs = Tuple.Create(interfaceElement.nIDs[3] + 1, interfaceElement.nIDs[4] + 1, interfaceElement.nIDs[5] + 1,
                                interfaceElement.nIDs[9] + 1, interfaceElement.nIDs[10] + 1, interfaceElement.nIDs[11] + 1);
                        }

                        // Maps a zero-based node ID through the stage's node renumbering, and
                        // keeps the ID unchanged when the map has no entry for it.
                        Func<int, Dictionary<int, int>, int> getOriginalGeometryID = delegate (int nID, Dictionary<int, int> n2n) {
                            if (!n2n.TryGetValue(nID, out int new_nID)) {
                                new_nID = nID;
                            }
                            return new_nID;
                        };

                        // Compares all twelve node slots of two stage entries by value.
                        Func<JointPlanarStackSectionLayerElement.JointNodeIDsForStage, JointPlanarStackSectionLayerElement.JointNodeIDsForStage, bool> nidsEqual = delegate (JointPlanarStackSectionLayerElement.JointNodeIDsForStage nidsa, JointPlanarStackSectionLayerElement.JointNodeIDsForStage nidsb) {
                            return nidsa.nodeIDs.Item1 == nidsb.nodeIDs.Item1 &&
                                nidsa.nodeIDs.Item2 == nidsb.nodeIDs.Item2 &&
                                nidsa.nodeIDs.Item3 == nidsb.nodeIDs.Item3 &&
                                nidsa.nodeIDs.Item4 == nidsb.nodeIDs.Item4 &&
                                nidsa.nodeIDs.Item5 == nidsb.nodeIDs.Item5 &&
                                nidsa.nodeIDs.Item6 == nidsb.nodeIDs.Item6 &&
                                nidsa.jointedNodeIDs.Item1 == nidsb.jointedNodeIDs.Item1 &&
                                nidsa.jointedNodeIDs.Item2 == nidsb.jointedNodeIDs.Item2 &&
                                nidsa.jointedNodeIDs.Item3 == nidsb.jointedNodeIDs.Item3 &&
                                nidsa.jointedNodeIDs.Item4 == nidsb.jointedNodeIDs.Item4 &&
                                nidsa.jointedNodeIDs.Item5 == nidsb.jointedNodeIDs.Item5 &&
                                nidsa.jointedNodeIDs.Item6 == nidsb.jointedNodeIDs.Item6;
                        };

                        // Walks each stage from the piece's installation stage up to, but not
                        // including, its removal stage. At each stage it asks the mesh for that
                        // stage's node renumbering of this element.
                        for (Stage stage = linerElementPiece.installationStage; CachedResults.Project.lessThan(stage, linerElementPiece.removalStage); stage = CachedResults.Project.next(stage)) {
                            JointPlanarStackSectionLayerElement.JointNodeIDsForStage stageNodeInfo = new JointPlanarStackSectionLayerElement.JointNodeIDsForStage();

                            CachedResults.Project.GetFEMesh.SupportElements.GetLiningElementStaging(linerUIDToElements.Key, interfaceElement, stage, out Dictionary<int, int> n2n);

                            // Each stored one-based ID is turned back to zero-based, mapped, and
                            // made one-based again. Example: a stored 5 is looked up as 4; if the
                            // map holds 4→9, the new entry holds 10. The IDs being mapped come
                            // from the last kept entry, so renumberings carry forward from stage
                            // to stage. In the 6-node case the midside slots stay -1 and are not
                            // looked up.
                            if (interfaceElement.nIDs.Count == NUM_ELEMENT_NODES_WITHOUT_MIDSIDES) {
                                var oNID1 = getOriginalGeometryID(nodeIDsForStage.nodeIDs.Item1 - 1, n2n);
                                var oNID2 = getOriginalGeometryID(nodeIDsForStage.nodeIDs.Item2 - 1, n2n);
                                var oNID3 = getOriginalGeometryID(nodeIDsForStage.nodeIDs.Item3 - 1, n2n);
                                stageNodeInfo.nodeIDs = Tuple.Create(oNID1 + 1, oNID2 + 1, oNID3 + 1, -1, -1, -1);
                                var jNID1 = getOriginalGeometryID(nodeIDsForStage.jointedNodeIDs.Item1 - 1, n2n);
                                var jNID2 = getOriginalGeometryID(nodeIDsForStage.jointedNodeIDs.Item2 - 1, n2n);
                                var jNID3 = getOriginalGeometryID(nodeIDsForStage.jointedNodeIDs.Item3 - 1, n2n);
                                stageNodeInfo.jointedNodeIDs = Tuple.Create(jNID1 + 1, jNID2 + 1, jNID3 + 1, -1, -1, -1);
                            } else if (interfaceElement.nIDs.Count == NUM_ELEMENT_NODES_WITH_MIDSIDES) {
                                var oNID1 = getOriginalGeometryID(nodeIDsForStage.nodeIDs.Item1 - 1, n2n);
                                var oNID2 = getOriginalGeometryID(nodeIDsForStage.nodeIDs.Item2 - 1, n2n);
                                var oNID3 = getOriginalGeometryID(nodeIDsForStage.nodeIDs.Item3 - 1, n2n);
                                var oNID4 = getOriginalGeometryID(nodeIDsForStage.nodeIDs.Item4 - 1, n2n);
                                var oNID5 = getOriginalGeometryID(nodeIDsForStage.nodeIDs.Item5 - 1, n2n);
                                var oNID6 = getOriginalGeometryID(nodeIDsForStage.nodeIDs.Item6 - 1, n2n);
                                stageNodeInfo.nodeIDs = Tuple.Create(oNID1 + 1, oNID2 + 1, oNID3 + 1, oNID4 + 1, oNID5 + 1, oNID6 + 1);
                                var jNID1 = getOriginalGeometryID(nodeIDsForStage.jointedNodeIDs.Item1 - 1, n2n);
                                var jNID2 = getOriginalGeometryID(nodeIDsForStage.jointedNodeIDs.Item2 - 1, n2n);
                                var jNID3 = getOriginalGeometryID(nodeIDsForStage.jointedNodeIDs.Item3 - 1, n2n);
                                var jNID4 = getOriginalGeometryID(nodeIDsForStage.jointedNodeIDs.Item4 - 1, n2n);
                                var jNID5 = getOriginalGeometryID(nodeIDsForStage.jointedNodeIDs.Item5 - 1, n2n);
                                var jNID6 = getOriginalGeometryID(nodeIDsForStage.jointedNodeIDs.Item6 - 1, n2n);
                                stageNodeInfo.jointedNodeIDs = Tuple.Create(jNID1 + 1, jNID2 + 1, jNID3 + 1, jNID4 + 1, jNID5 + 1, jNID6 + 1);
                            }

                            // An entry is always kept at the element's install stage. After that,
                            // an entry is kept only where some node ID differs from the last kept
                            // one, so the map holds just the stages where the IDs change.
                            if (stage != interfaceElement.install_stage && nidsEqual(nodeIDsForStage, stageNodeInfo)) {
                                // Node IDs have not been updated, so no need to store a separate entry.
                                continue;
                            }

                            // The kept entry becomes the base for later comparisons and mappings.
                            nodeIDsForStage = stageNodeInfo;
                            linerElementPiece.nodeStaging.stagedNodeIDs.Add(stage, nodeIDsForStage);
                        }
                        // The piece is added both to its layer and to the ID-keyed collection that
                        // getElementFromElementID and getElementIDsForStage read.
                        currentLayerElementCollection.elements.Add(linerElementPiece);
                        _elementIDs.Add(linerElementPiece);
                    }
                }
            }
            // Joint elements are optional; a null map leaves only the liner interface layers.
            if (jointUIDToJointElements != null) {
                foreach (KeyValuePair<string, List<JointElement>> kvp in jointUIDToJointElements) {
                    foreach (JointElement element in kvp.Value) {
                        Stage removalStage = element.remove_stage;
                        if (CachedResults.Project.lessThanOrEqual(removalStage, element.install_stage)) {
                            continue;
                        }
                        // As with interface elements, one unassigned element ID discards
                        // everything stored so far, including every liner interface layer already
                        // built.
                        if (element.eID == -1) {
                            // This project hasn't been correctly computed. Do not display results.
                            clearMeshEntities();
                            return;
                        }

                        // Because the node IDs can possibly change at each support stage, we need to store the
                        // staging (tuples of initial installation stage and node stages).
                        SortedDictionary<Stage, IList<int>> jointedNodeStaging = new SortedDictionary<Stage, IList<int>>(new StageComparer(CachedResults.Project));
                        // The element's node updates are copied into new lists under the project's
                        // stage order, so the stored entries do not share list instances with the
                        // element.
                        foreach (KeyValuePair<Stage, IList<int>> nodeIDsPerStage in element.NodeIDUpdates) {
                            List<int> tmp = new List<int>(nodeIDsPerStage.Value);
                            jointedNodeStaging.Add(nodeIDsPerStage.Key, tmp);
                        }

                        // Joint layers always use layer index 0. That matches the single slot
                        // getLayerIDsForJointGeometryNodeByLayer builds for a node carrying an
                        // interface property.
                        JointPlanarStackSectionLayerIdentifier layerID = new JointPlanarStackSectionLayerIdentifier(kvp.Key, element.subEntityIdx, element.install_stage, 0);
                        JointPlanarStackSectionLayer linerElementCollection;
                        if (_jointPlanarStackSectionLayers.Contains(layerID)) {
                            linerElementCollection = _jointPlanarStackSectionLayers[layerID];
                            if (CachedResults.Project.lessThan(linerElementCollection.removalStage, removalStage)) {
                                linerElementCollection.removalStage = removalStage;
                            }
                        } else {
                            linerElementCollection = new JointPlanarStackSectionLayer();
                            linerElementCollection.layerID = layerID;
                            linerElementCollection.removalStage = removalStage;
                            linerElementCollection.elements = new List<ResultsLinersMetaData.LinerPlanarStackSectionLayerElement>();
                            _jointPlanarStackSectionLayers.Add(linerElementCollection);
                        }
                        JointPlanarStackSectionLayerElement linerElementPiece = new JointPlanarStackSectionLayerElement();
                        linerElementPiece.removalStage = removalStage;
                        linerElementPiece.elementID = new JointPlanarStackSectionLayerElementIdentifier(linerElementCollection.layerID.Item1, linerElementCollection.layerID.Item2,
                            element.install_stage, linerElementCollection.layerID.Item4, element.eID + 1);

                        linerElementPiece.nodeStaging = new ResultsElementStaging<ResultsLinersMetaData.LinerPlanarStackSectionLayerElement.NodeIDsForStage>(element.install_stage);
                        linerElementPiece.nodeStaging.stagedNodeIDs = new SortedDictionary<Stage, ResultsLinersMetaData.LinerPlanarStackSectionLayerElement.NodeIDsForStage>(new StageComparer(CachedResults.Project));
                        // Every staged update becomes an entry, with no merging of unchanged
                        // stages. The node layout and the one-based conversion match the interface
                        // elements above.
                        foreach (KeyValuePair<Stage, IList<int>> nodeIDsPerStage in jointedNodeStaging) {
                            JointPlanarStackSectionLayerElement.JointNodeIDsForStage stageNodeInfo = new JointPlanarStackSectionLayerElement.JointNodeIDsForStage();
                            if (nodeIDsPerStage.Value.Count == NUM_ELEMENT_NODES_WITHOUT_MIDSIDES) {
                                stageNodeInfo.nodeIDs = Tuple.Create(nodeIDsPerStage.Value[0] + 1, nodeIDsPerStage.Value[1] + 1, nodeIDsPerStage.Value[2] + 1,
                                    -1, -1, -1);
                                stageNodeInfo.jointedNodeIDs = Tuple.Create(nodeIDsPerStage.Value[3] + 1, nodeIDsPerStage.Value[4] + 1, nodeIDsPerStage.Value[5] + 1,
                                     -1, -1, -1);
                            } else if(nodeIDsPerStage.Value.Count == NUM_ELEMENT_NODES_WITH_MIDSIDES) {
                                stageNodeInfo.nodeIDs = Tuple.Create(nodeIDsPerStage.Value[0] + 1, nodeIDsPerStage.Value[1] + 1, nodeIDsPerStage.Value[2] + 1,
                                    nodeIDsPerStage.Value[6] + 1, nodeIDsPerStage.Value[7] + 1, nodeIDsPerStage.Value[8] + 1);
                                stageNodeInfo.jointedNodeIDs = Tuple.Create(nodeIDsPerStage.Value[3] + 1, nodeIDsPerStage.Value[4] + 1, nodeIDsPerStage.Value[5] + 1,
                                    nodeIDsPerStage.Value[9] + 1, nodeIDsPerStage.Value[10] + 1, nodeIDsPerStage.Value[11] + 1);
                            }
                            linerElementPiece.nodeStaging.stagedNodeIDs.Add(nodeIDsPerStage.Key, stageNodeInfo);
                        }
                        linerElementCollection.elements.Add(linerElementPiece);
                        _elementIDs.Add(linerElementPiece);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the one-based element IDs of pieces active at the stage: installed at or before
        /// it and removed strictly after it. A null stage returns every stored element.
        /// </summary>
        public HashSet<int> getElementIDsForStage(Stage stage) {
            HashSet<int> retVal = new HashSet<int>();
            if (_elementIDs == null) {
                // Model has not been computed.
                return retVal;
            }
            foreach (JointPlanarStackSectionLayerElement element in _elementIDs) {
                bool validUpWithInstall = false;
                if(stage == null) {
                    validUpWithInstall = true;
                } else {
                    validUpWithInstall = CachedResults.Project.lessThanOrEqual(element.installationStage, stage) &&
                        CachedResults.Project.lessThan(stage, element.removalStage);
                }
                if (validUpWithInstall) {
                    retVal.Add(element.elementID.Item5);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns null for an unknown ID. storeJoints must have run first, since the collection is
        /// read without a null check.
        /// </summary>
        public JointPlanarStackSectionLayerElement getElementFromElementID(int elementID) {
            JointPlanarStackSectionLayerElement retVal = null;
            if (_elementIDs.Contains(elementID)) {
                retVal = _elementIDs[elementID];
            }
            return retVal;
        }

        /// <summary>
        /// Empties the range cache, which is the only way to replace a range already marked
        /// RANGE_READY.
        /// </summary>
        public void clearModelJointRanges() {
            _modelJointRanges.Clear();
        }

        /// <summary>
        /// Adds a range for a new data type. An existing range is overwritten only while its
        /// readiness is not RANGE_READY, so a finished range survives every later call until
        /// clearModelJointRanges.
        /// </summary>
        public void addModelJointRange(ulong dataType, Tuple<double, double, Results.RangeReadiness> range) {
            if (_modelJointRanges.ContainsKey(dataType)) {
                if (_modelJointRanges[dataType].Item3 != Results.RangeReadiness.RANGE_READY) {
                    _modelJointRanges[dataType] = range;
                }
            } else {
                _modelJointRanges.Add(dataType, range);
            }
        }

        /// <summary>
        /// Returns the cached range and readiness. For an uncached type it returns
        /// NOT_YET_COMPUTED, with min at double.MaxValue and max at double.MinValue, so min starts
        /// above max.
        /// </summary>
        public Results.RangeReadiness getInterstageRange(ulong dataType, out double min, out double max) {
            Results.RangeReadiness retstat = Results.RangeReadiness.NOT_YET_COMPUTED;
            min = double.MaxValue;
            max = double.MinValue;
            Tuple<double, double, Results.RangeReadiness> minMax;
            if (_modelJointRanges.TryGetValue(dataType, out minMax)) {
                min = minMax.Item1;
                max = minMax.Item2;
                retstat = minMax.Item3;
            }

            return retstat;
        }

        /// <summary>
        /// Lists every value from 0 up to but not including TOTAL_JOINT_TYPES (8), so 0 to 7 in
        /// numeric order, including the computed displacement types.
        /// </summary>
        public List<ulong> getAllDisplayedAndNondisplayedJointDataTypes() {
            List<ulong> comboBoxOrder = new List<ulong>((int)JOINT_DATA_TYPES.TOTAL_JOINT_TYPES);
            for (int i = 0; i < (int)JOINT_DATA_TYPES.TOTAL_JOINT_TYPES; i++) {
                comboBoxOrder.Add((ulong)i);
            }

            return comboBoxOrder;
        }

        /// <summary>
        /// Retrieves the name and type id pairs in the order to display to the user in the results load window and in the Post Processing Window.
        /// </summary>
        public List<ulong> getAllDisplayedJointDataTypes() {
            // The result follows JOINT_DISPLAY_ORDER rather than numeric order, so the computed
            // displacements (6, 7) come before normal stress (3).
            int numDispNodalTypes = JOINT_DISPLAY_ORDER.Length;
            List<ulong> comboBoxOrder = new List<ulong>(numDispNodalTypes);
            for (int i = 0; i < numDispNodalTypes; i++) {
                comboBoxOrder.Add((ulong)JOINT_DISPLAY_ORDER[i]);
            }

            return comboBoxOrder;
        }

        /// <summary>
        /// Same test as isNodeDataType for non-negative values: only 0 to 2 count as node types.
        /// </summary>
        public static bool getIsPredefinedJointDataTypeANodeType(JOINT_DATA_TYPES dataType) {
            return dataType < JOINT_DATA_TYPES.TOTAL_JOINT_NODE_TYPES;
        }

        /// <summary>
        /// Finds a type by exact match against the names without units; an unknown name returns
        /// ulong.MaxValue. Example: "Shear Stress" matches value 4.
        /// </summary>
        public ulong nameToJointDataType(string name) {
            ulong dataType = ulong.MaxValue;
            foreach (ulong check in getAllDisplayedAndNondisplayedJointDataTypes()) {
                string opName = jointDataTypeToName(check);
                if (opName == name) {
                    dataType = check;
                    break;
                }
            }
            return dataType;
        }

        /// <summary>
        /// Values of 8 or more return null without reaching the switch.
        /// </summary>
        public string jointDataTypeToName(ulong dataType, bool include_units = false, Units units = null) {
            string retVal = null;
            if (dataType < ((ulong)JOINT_DATA_TYPES.TOTAL_JOINT_TYPES)) {
                retVal = predefinedJointDataTypeToName((JOINT_DATA_TYPES)dataType, include_units, units);
            }
            return retVal;
        }

        /// <summary>
        /// The TOTAL_JOINT_NODE_TYPES case names normal stress because that member and
        /// NORMAL_STRESS share the value 3. Units are appended only when a name was found,
        /// include_units is set and units is given; the result is the name, a space, and
        /// DataTypeUnits' label, bracketed by default.
        /// </summary>
        public static string predefinedJointDataTypeToName(JOINT_DATA_TYPES dataType, bool include_units = false, Units units = null) {
            string retval = null;

            switch (dataType) {
                case JOINT_DATA_TYPES.DISPLACEMENT_X:
                    retval = "Relative X Displacement";
                    break;
                case JOINT_DATA_TYPES.DISPLACEMENT_Y:
                    retval = "Relative Y Displacement";
                    break;
                case JOINT_DATA_TYPES.DISPLACEMENT_Z:
                    retval = "Relative Z Displacement";
                    break;
                case JOINT_DATA_TYPES.DISPLACEMENT_NORMAL:
                    retval = "Relative Normal Displacement";
                    break;
                case JOINT_DATA_TYPES.DISPLACEMENT_SHEAR:
                    retval = "Relative Shear Displacement";
                    break;
                case JOINT_DATA_TYPES.TOTAL_JOINT_NODE_TYPES:
                    retval = "Normal Stress";
                    break;
                case JOINT_DATA_TYPES.SHEAR_STRESS:
                    retval = "Shear Stress";
                    break;
                case JOINT_DATA_TYPES.PLASTIC_STRAIN:
                    retval = "Plastic Strain";
                    break;
            }
            if (retval != null && include_units && units != null) {
                retval += " ";
                retval += DataTypeUnits((ulong)dataType, units);
            }
            return retval;
        }

        /// <summary>
        /// Displacements take the length label, normal stress (value 3) and shear stress take the
        /// stress label, and plastic strain and any other value get an empty string. Brackets are
        /// added only around a non-empty label.
        /// </summary>
        public static string DataTypeUnits(ulong dataType, Units units, bool include_brackets = true, Units.LabelLength label_length = Units.LabelLength.SHORT) {
            string retval = "";

            switch ((JOINT_DATA_TYPES)dataType) {
                case JOINT_DATA_TYPES.DISPLACEMENT_X:
                case JOINT_DATA_TYPES.DISPLACEMENT_Y:
                case JOINT_DATA_TYPES.DISPLACEMENT_Z:
                case JOINT_DATA_TYPES.DISPLACEMENT_NORMAL:
                case JOINT_DATA_TYPES.DISPLACEMENT_SHEAR:
                    retval = units.length(label_length);
                    break;
                case JOINT_DATA_TYPES.TOTAL_JOINT_NODE_TYPES:
                case JOINT_DATA_TYPES.SHEAR_STRESS:
                    retval = units.stress(label_length);
                    break;
                case JOINT_DATA_TYPES.PLASTIC_STRAIN:
                    retval = "";
                    break;
            }

            if (include_brackets && retval != "") {
                retval = "[" + retval + "]";
            }
            return retval;
        }

        /// <summary>
        /// Returns a path under the results icon folder. Shear displacement, plastic strain and any
        /// value outside the named cases get an empty string instead.
        /// </summary>
        public static string predefinedDataTypeToIcon(ulong dataType) {
            String retVal = "/RS3/Icons/results/";
            switch ((JOINT_DATA_TYPES)dataType) {
                case JOINT_DATA_TYPES.DISPLACEMENT_X:
                    retVal += "dt_ux.ico";
                    break;
                case JOINT_DATA_TYPES.DISPLACEMENT_Y:
                    retVal += "dt_uy.ico";
                    break;
                case JOINT_DATA_TYPES.DISPLACEMENT_Z:
                    retVal += "dt_uz.ico";
                    break;
                case JOINT_DATA_TYPES.DISPLACEMENT_NORMAL:
                    retVal += "dt_ut.ico";
                    break;
                case JOINT_DATA_TYPES.DISPLACEMENT_SHEAR:
                    retVal = "";
                    break;
                case JOINT_DATA_TYPES.TOTAL_JOINT_NODE_TYPES:
                    retVal += "dt_stress_normal.ico";
                    break;
                case JOINT_DATA_TYPES.SHEAR_STRESS:
                    retVal += "dt_stress_shear.ico";
                    break;
                case JOINT_DATA_TYPES.PLASTIC_STRAIN:
                    retVal = "";
                    break;
                default:
                    retVal = "";
                    break;
            }
            return retVal;
        }

        // Convert an enumeration into an appropriate string
        public static string getFailureTypeString(JointGaussPointFailureCombinations failureType) {
            // Only the four combinations 0 to 3 have text; any other value, NUM_COMBINATIONS
            // included, returns null.
            string retVal;
            switch (failureType) {
                case JointGaussPointFailureCombinations.NONE:
                    retVal = "No failure";
                    break;
                case JointGaussPointFailureCombinations.SHEAR:
                    retVal = "Shear failure";
                    break;
                case JointGaussPointFailureCombinations.TENSION:
                    retVal = "Tension failure";
                    break;
                case JointGaussPointFailureCombinations.TENSION_SHEAR:
                    retVal = "Shear + tension failure";
                    break;
                default:
                    retVal = null;
                    break;
            }
            return retVal;
        }

        /// <summary>
        /// Adds to the caller's set the solid displacement types a joint type needs. X, Y and Z
        /// each need one component, and the computed normal and shear displacements need all three.
        /// Other joint types add nothing, and repeats are absorbed by the HashSet.
        /// </summary>
        public static void addRequiredSolidTypes(JOINT_DATA_TYPES jointDataType, HashSet<ulong> solidDataTypes) {
            if (jointDataType == JOINT_DATA_TYPES.DISPLACEMENT_X) {
                solidDataTypes.Add(Convert.ToUInt64(ResultsSolidsMetaData.SOLID_DATA_TYPES.X_DISP));
            } else if (jointDataType == JOINT_DATA_TYPES.DISPLACEMENT_Y) {
                solidDataTypes.Add(Convert.ToUInt64(ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_DISP));
            } else if (jointDataType == JOINT_DATA_TYPES.DISPLACEMENT_Z) {
                solidDataTypes.Add(Convert.ToUInt64(ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_DISP));
            } else if (jointDataType == JOINT_DATA_TYPES.DISPLACEMENT_NORMAL || jointDataType == JOINT_DATA_TYPES.DISPLACEMENT_SHEAR) {
                solidDataTypes.Add(Convert.ToUInt64(ResultsSolidsMetaData.SOLID_DATA_TYPES.X_DISP));
                solidDataTypes.Add(Convert.ToUInt64(ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_DISP));
                solidDataTypes.Add(Convert.ToUInt64(ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_DISP));
            }
        }

        #endregion

        #region Nested Classes

        /// <summary>
        /// Identifier of one layer, as the constructor passes it to the base: Item1 is the geometry
        /// node UID, Item2 the index into the parent's pieces, Item3 the installation stage, and
        /// Item4 the layer index.
        /// </summary>
        public class JointPlanarStackSectionLayerIdentifier : ResultsLinersMetaData.LinerPlanarStackSectionLayerIdentifier {

            public JointPlanarStackSectionLayerIdentifier(string id, int indexIntoParentPieces,
                Stage installationStage, int indexIntoLayers) : base(id, indexIntoParentPieces, installationStage, indexIntoLayers) {
            }


            /// <summary>
            /// This method will get the normal according to the geometry. This is assuming the orientation of the current operation, not the prior operation,
            /// that it is applied.
            /// </summary>
            public Vector3D getJointLayerNormal(CAD3DGraph graph)
            {
                // Returns null when the node is neither a liner nor a joint surface node, or when
                // the liner has no boundary sub-entity at Item2. For a joint surface, Item2 is
                // used as the face index.
                Vector3D normal = null;
                GeometryNode layerGeomNode = (GeometryNode)graph.getNodeFromID(this.Item1);
                LinerGeometryNode layerLinerGeomNode = layerGeomNode as LinerGeometryNode;
                if (layerLinerGeomNode != null)
                {
                    EntityPiece layerSub = graph.GetSubentityOnBoundary(layerLinerGeomNode, this.Item2);
                    if(layerSub != null)
                    {
                        normal = layerLinerGeomNode.getOrientation(layerSub);
                    }
                }
                else
                {
                    JointSurfaceGeometryNode surfaceNode = layerGeomNode as JointSurfaceGeometryNode;
                    if (surfaceNode != null)
                    {
                        normal = surfaceNode.Sub.GetFaceNormal(Item2);
                    }
                }
                return normal;
            }
        }

        /// <summary>
        /// A single layer of linings. Contains list of element pieces.
        /// </summary>
        public class JointPlanarStackSectionLayer : ResultsLinersMetaData.LinerPlanarStackSectionLayer
        {

        }

        /// <summary>
        /// A collection of linings with keys based on id, subEntityIdx, and the layer (NOT the element ID).
        /// </summary>
        public class JointPlanarStackSectionLayerCollection : KeyedCollection<JointPlanarStackSectionLayerIdentifier, JointPlanarStackSectionLayer> {

            /// <summary>
            /// Keys each layer by its own layerID, cast to the joint identifier type. Layers must
            /// therefore carry JointPlanarStackSectionLayerIdentifier keys, as storeJoints creates
            /// them.
            /// </summary>
            protected override JointPlanarStackSectionLayerIdentifier GetKeyForItem(JointPlanarStackSectionLayer item) {
                return (JointPlanarStackSectionLayerIdentifier)item.layerID;
            }
        }

        public class JointPlanarStackSectionLayerElement : ResultsLinersMetaData.LinerPlanarStackSectionLayerElement
        {
            /// <summary>
            /// Returns the base's entry for the stage as a joint entry, or null when that entry is
            /// not a JointNodeIDsForStage.
            /// </summary>
            public JointNodeIDsForStage getJointNodeIDsForStage(IStagedProject proj, Stage stage)
            {
                return this.nodeStaging.getNodeIDsForStage(proj, stage) as JointNodeIDsForStage;
            }

            /// <summary>
            /// Adds the jointed face's six node slots to the base's six, so an element's nodes are
            /// addressed by indices 0 to 11.
            /// </summary>
            public class JointNodeIDsForStage : NodeIDsForStage
            {
                /// <summary>
                /// One-based IDs of the jointed face, three corners then three midsides, with -1 in
                /// the midside slots for 6-node elements.
                /// </summary>
                public Tuple<int, int, int, int, int, int> jointedNodeIDs;
                /// <summary>
                /// Maps an offset of 0 to 5 to the matching tuple item, so getNodeAt can index the
                /// tuple by number.
                /// </summary>
                static public Func<Tuple<int, int, int, int, int, int>, int>[] jointedNodeIDGetters =
                    new Func<Tuple<int, int, int, int, int, int>, int>[] {
                        jnIDs => jnIDs.Item1,
                        jnIDs => jnIDs.Item2,
                        jnIDs => jnIDs.Item3,
                        jnIDs => jnIDs.Item4,
                        jnIDs => jnIDs.Item5,
                        jnIDs => jnIDs.Item6
                    };
                /// <summary>
                /// Indices below 6 go to the base's nodeIDs, and 6 to 11 read jointedNodeIDs at the
                /// index minus 6. Example: index 8 returns jointedNodeIDs.Item3. An index of 12 or
                /// more falls outside the getter array.
                /// </summary>
                public override int getNodeAt(int index) {
                    int retval = -1;
                    if (index < 6) {
                        retval = base.getNodeAt(index);
                    } else {
                        retval = jointedNodeIDGetters[index - 6](jointedNodeIDs);
                    }
                    return retval;
                }
            }
        }

        /// <summary>
        /// A single element identifier. Used as a key in JointPlanarStackSectionLayerElementCollectionByID.
        /// </summary>
        public class JointPlanarStackSectionLayerElementIdentifier : ResultsLinersMetaData.LinerPlanarStackSectionLayerElementIdentifier
        {

            public JointPlanarStackSectionLayerElementIdentifier(string id, int indexIntoParentPieces,
                           Stage installationStage, int indexIntoLayers, int elementID) : base(id, indexIntoParentPieces, installationStage, indexIntoLayers, elementID) {

            }

            /// <summary>
            /// Drops the element ID (Item5) to give the identifier of the layer the element belongs
            /// to.
            /// </summary>
            public JointPlanarStackSectionLayerIdentifier getJointPlanarStackSectionLayerID() {
                return new JointPlanarStackSectionLayerIdentifier(this.Item1, this.Item2, this.Item3, this.Item4);
            }
        }

        /// <summary>
        /// Keyed Collection of JointPlanarStackSectionLayerElement using the element ID. Used for displaying results on a mouse highlighted element.
        /// </summary>
        public class JointPlanarStackSectionLayerElementCollectionByID : KeyedCollection<int, JointPlanarStackSectionLayerElement> {

            /// <summary>
            /// Item5 is the one-based element ID that storeJoints sets.
            /// </summary>
            protected override int GetKeyForItem(JointPlanarStackSectionLayerElement item) {
                return item.elementID.Item5;
            }
        }

        #endregion

        #region Enumerations
        /// <summary>
        /// Supported data types that get computed into RS3Results.
        /// </summary>
        public enum JOINT_DATA_TYPES
        {
            // On the data types, the order of appearance of these in the combobox is based off of the index of these.
            // Note: Changing the enumerated values WILL BREAK saved .rs3results files. Add new values before TOTAL_JOINT_TYPES,
            // and make minimal changes to the existing enumerated values.

            // Delineates the start of the node data entries.
            DISPLACEMENT_X = 0,
            DISPLACEMENT_Y,
            DISPLACEMENT_Z,
            TOTAL_JOINT_NODE_TYPES, // Number of recorded node types not including inferred/computed ones.

            /// <summary>
            /// NORMAL_STRESS is set back to 3, the same value as TOTAL_JOINT_NODE_TYPES, so the two
            /// names are interchangeable; the switches in this class use the latter. The recorded
            /// types therefore run from 0 to 5.
            /// </summary>
            NORMAL_STRESS = 3,
            SHEAR_STRESS,
            PLASTIC_STRAIN,
            TOTAL_JOINT_NONCOMPUTED_TYPES, // Number of recorded non-computed types
            /// <summary>
            /// The computed displacements take 6 and 7, which makes TOTAL_JOINT_TYPES equal 8.
            /// </summary>
            DISPLACEMENT_NORMAL = TOTAL_JOINT_NONCOMPUTED_TYPES, // Computed from DISPLACEMENT_X, DISPLACEMENT_Y, DISPLACEMENT_Z.
            DISPLACEMENT_SHEAR, // Computed from DISPLACEMENT_X, DISPLACEMENT_Y, DISPLACEMENT_Z

            TOTAL_JOINT_TYPES // Total number of joint types both recorded and computed. This value MUST be the last value in this enum.
        };

        /// <summary>
        /// Types of failure for joint
        /// Notes: These types can be OR'ed/combined with other types,
        /// e.g., JointGaussPointFailureCombinations.SHEAR | JointGaussPointFailureCombinations.TENSION.
        /// We AND with a specific value to determine if there is a certain failure.
        /// </summary>
        public enum JointGaussPointFailureCombinations {
            NONE = 0,
            SHEAR = 1,
            TENSION = 2,
            TENSION_SHEAR = (SHEAR | TENSION), // This value must remain 3 for logical checks.
            /// <summary>
            /// NUM_COMBINATIONS is 4, one past the largest combination.
            /// </summary>
            NUM_COMBINATIONS
        };

        /// <summary>
        /// Plain sequential values (SHEAR 0, TENSION 1, NUM_TYPES 2), not the bit values of
        /// JointGaussPointFailureCombinations.
        /// </summary>
        public enum JointGaussPointFailureType {
            // The shear failure type.
            SHEAR,
            // The tension failure type.
            TENSION,

            // The number of failure types counter.
            NUM_TYPES
        };

        #endregion
    }
}
