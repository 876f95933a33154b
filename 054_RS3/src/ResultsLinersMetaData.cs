/*
 * Holds metadata for liner (shell/line) results in one analysis. It records which mesh elements
 * make up each liner layer, which node IDs each element uses at each stage, and a model-wide
 * min/max range for every liner data type. It also supplies the static name, unit, icon and
 * file-name lookups for those types. storeLiners builds the layer table and the element table from
 * the lining elements keyed by liner UID, and the query methods filter those tables by geometry
 * node, layer index, property or stage. updateInterstageRanges fills the range dictionary once
 * every stage and SRF result is read, and a new CoordinateFrameSource clears it, reprocesses each
 * read result and rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using LORRAVIA;
using static RS3.Results;
using System.Linq;
using System.Collections;
using devDept.Geometry;
using System.IO;
using System.IO.Compression;

namespace RS3
{
    /// <summary>
    /// This class is used to store metadata about result liner values in an interval during the analysis.
    /// It doesn't store the actual liner values - that is done by access to the database.
    /// </summary>
    public class ResultsLinersMetaData
    {
        // If the liner data typs in the enum result static array below are changed, the results file version number
        // must be changed to reflect the change and allow the software to not load the old version (this is handled automatically)

        public enum LINER_DATA_TYPES : int
        {
            DISPLACEMENT_X,  // any changes to these enums will invalidate existing results files so we can safely ignore this case.
            DISPLACEMENT_Y,
            DISPLACEMENT_Z,

            TOTAL_NODE_TYPES,            // general node types -- total number, separates types from current and interstage positions.
            /// <summary>
            /// TOTAL_NODE_TYPES gets the value 3, right after the three displacements, and
            /// AXIAL_FORCE_XX is set equal to it, so both names share one value; the switches below
            /// use either name for the same case.
            /// </summary>
            AXIAL_FORCE_XX = TOTAL_NODE_TYPES,
            AXIAL_FORCE_YY,
            AXIAL_FORCE_ZZ,
            SHEAR_FORCE_YZ,
            SHEAR_FORCE_XZ,
            SHEAR_FORCE_XY,
            MOMENT_XX,
            MOMENT_YY,
            MOMENT_ZZ,
            MOMENT_YZ,
            MOMENT_XZ,
            MOMENT_XY,
            /// <summary>
            /// TOTAL_NONCOMPUTED_TYPES is 15, the count of values 0 to 14, and DISPLACEMENT_TOTAL
            /// shares that value, so the two derived displacement types sit at 15 and 16 after
            /// every non-computed type.
            /// </summary>
            TOTAL_NONCOMPUTED_TYPES,
            DISPLACEMENT_TOTAL = TOTAL_NONCOMPUTED_TYPES,
            DISPLACEMENT_NORMAL,

            /// <summary>
            /// Comes out as 17; getAllDisplayedAndNondisplayedLinerDataTypes uses it as the count
            /// of data types, and linerDataTypeToName treats any number at or above it as unknown.
            /// </summary>
            TOTAL_DATA_TYPES
        };

        /// <summary>
        /// Lists eleven of the types in a fixed order; AXIAL_FORCE_ZZ, MOMENT_ZZ, MOMENT_YZ,
        /// MOMENT_XZ, DISPLACEMENT_TOTAL and DISPLACEMENT_NORMAL do not appear in it, unlike in
        /// LINER_DISPLAY_ORDER.
        /// </summary>
        public static readonly LINER_DATA_TYPES[] LINER_FILE_RESULTS_ORDER =
            {
                LINER_DATA_TYPES.DISPLACEMENT_X,
                LINER_DATA_TYPES.DISPLACEMENT_Y, 
                LINER_DATA_TYPES.DISPLACEMENT_Z,
                        
                LINER_DATA_TYPES.AXIAL_FORCE_XX,
                LINER_DATA_TYPES.AXIAL_FORCE_YY,
                LINER_DATA_TYPES.SHEAR_FORCE_YZ,
                LINER_DATA_TYPES.SHEAR_FORCE_XZ,
                LINER_DATA_TYPES.SHEAR_FORCE_XY,
                LINER_DATA_TYPES.MOMENT_XX,
                LINER_DATA_TYPES.MOMENT_YY,
                LINER_DATA_TYPES.MOMENT_XY,
            };
        /// <summary>
        /// Holds all seventeen types, each once, with the two derived displacements placed right
        /// after the X, Y and Z displacements; getAllDisplayedLinerDataTypes returns the types in
        /// exactly this order.
        /// </summary>
        public static readonly LINER_DATA_TYPES[] LINER_DISPLAY_ORDER =
             {
                LINER_DATA_TYPES.DISPLACEMENT_X,
                LINER_DATA_TYPES.DISPLACEMENT_Y, 
                LINER_DATA_TYPES.DISPLACEMENT_Z,
                LINER_DATA_TYPES.DISPLACEMENT_TOTAL,
                LINER_DATA_TYPES.DISPLACEMENT_NORMAL,
                        
                LINER_DATA_TYPES.AXIAL_FORCE_XX,
                LINER_DATA_TYPES.AXIAL_FORCE_YY,
                LINER_DATA_TYPES.AXIAL_FORCE_ZZ,
                LINER_DATA_TYPES.SHEAR_FORCE_YZ,
                LINER_DATA_TYPES.SHEAR_FORCE_XZ,
                LINER_DATA_TYPES.SHEAR_FORCE_XY,
                LINER_DATA_TYPES.MOMENT_XX,
                LINER_DATA_TYPES.MOMENT_YY,
                LINER_DATA_TYPES.MOMENT_ZZ,
                LINER_DATA_TYPES.MOMENT_YZ,
                LINER_DATA_TYPES.MOMENT_XZ,
                LINER_DATA_TYPES.MOMENT_XY,
            };


        /// <summary>
        /// NUM_TYPES gets the value 2, the number of failure kinds listed before it.
        /// </summary>
        public enum LinerGaussPointFailureType
        {
            COMPRESSION = 0,
            TENSION,
            NUM_TYPES
        };
        /// <summary>
        /// The named members carry explicit values 0, 2 and 5, and getFailureTypeString maps only
        /// these three to text; NUM_COMBINATIONS follows COMPRESSION and so gets the value 6.
        /// </summary>
        public enum LinerGaussPointFailureCombinations
        {
            NONE = 0,
            TENSION = 0x0002,
            COMPRESSION = 0x0005,
            NUM_COMBINATIONS
        };

        #region planar stack sections (i.e. shotcrete/rock bolt)
        // used by both node table and element table

        // results only affected by elements modeling a particular liner planar stack section layer for a given liner geometry node UID
        public class LinerPlanarStackSectionLayerIdentifier : Tuple<string, int, Stage, int>
        { // <- liner geometry node uid, index into shell or line pieces, results install stage, index into piece's layers> <- NOTE: for lines, the geometry might actually be made up of more than one mesh piece
            /// <summary>
            /// The Tuple base gives value equality and hashing over all four items, so two
            /// separately built identifiers for the same layer act as one key in the layer
            /// collection and in the HashSets returned below. Layers on the same piece and layer
            /// index but with different install stages get different keys.
            /// </summary>
            public LinerPlanarStackSectionLayerIdentifier(string id, int indexIntoParentPieces, Stage installationStage, int indexIntoLayers)
                : base(id, indexIntoParentPieces, installationStage, indexIntoLayers) { }
        };

        // corresponding liner planar stack section layer
        public class LinerPlanarStackSectionLayer
        {
            /// <summary>
            /// Key of this layer in LinerPlanarStackSectionLayerCollection; storeLiners sets it
            /// once when the entry is created and never changes it afterwards.
            /// </summary>
            public LinerPlanarStackSectionLayerIdentifier layerID;// liner geometry node uid, index into shell or line pieces, results install stage, index into piece's layers
            public List<LinerPlanarStackSectionLayerElement> elements; // these elements use the same material/property/liner geometry
            public Stage removalStage; // max. of remove stages for elements in this layer

            // results install stage is part of unique layer identifier               
            public Stage installationStage
            {
                // Returns null while layerID is unset instead of throwing; otherwise returns the
                // stage held as the third identifier item.
                get
                {
                    Stage installStage = null;
                    if (layerID != null)
                        installStage = layerID.Item3;
                    return installStage;
                }
            }


        }
        // planar stack section layer collection
        public class LinerPlanarStackSectionLayerCollection : KeyedCollection<LinerPlanarStackSectionLayerIdentifier, LinerPlanarStackSectionLayer>
        {
            /// <summary>
            /// The layer's own identifier is the collection key, so layerID must be set before Add,
            /// and adding a second layer with an equal identifier throws ArgumentException.
            /// </summary>
            protected override LinerPlanarStackSectionLayerIdentifier GetKeyForItem(LinerPlanarStackSectionLayer item)
            {
                return item.layerID;
            }
        }
        // element id within a particular liner's elements
        // just to avoid element id conflicts, use liner id AND element id together
        public class LinerPlanarStackSectionLayerElementIdentifier : Tuple<string, int, Stage, int, int> // <- liner uid, index into liner pieces, install stage, layer index, element id
        {
            /// <summary>
            /// Extends the four-item layer key with an element ID as the fifth item; storeLiners
            /// fills that item with the mesh eID plus one.
            /// </summary>
            public LinerPlanarStackSectionLayerElementIdentifier(string id, int indexIntoParentPieces, Stage installationStage, int indexIntoLayers, int elementID)
                    : base(id, indexIntoParentPieces, installationStage, indexIntoLayers, elementID) { }

            /// <summary>
            /// Drops the element ID and rebuilds the four-item key, which matches the owning
            /// layer's key in the layer collection by tuple value equality.
            /// </summary>
            public LinerPlanarStackSectionLayerIdentifier getLinerPlanarStackSectionLayerID()
            {
                return new LinerPlanarStackSectionLayerIdentifier(Item1, Item2, Item3, Item4);
            }
        }

        // corresponding planar stack layer section element
        public class LinerPlanarStackSectionLayerElement
        {
            /// <summary>
            /// Its fifth item is the key this element is stored under in
            /// LinerPlanarStackSectionLayerElementCollectionByID.
            /// </summary>
            public LinerPlanarStackSectionLayerElementIdentifier elementID;
            public Stage removalStage;
            /// <summary>
            /// Node IDs per stage, held in a dictionary sorted by StageComparer; storeLiners adds
            /// an entry for the install stage and for each later stage in which the nodes change.
            /// </summary>
            public ResultsElementStaging<NodeIDsForStage> nodeStaging;

            // results install stage same as element id's install stage       
            public Stage installationStage
            {
                // Requires elementID to be set; there is no null guard here as there is in the
                // layer's installationStage getter.
                get { return elementID.Item3; }
            }
            // NodeIds used for this element during its install stage
            public NodeIDsForStage nodeIDsInInstallStage
            {
                // Delegates to the staging object for the node set recorded at the install stage,
                // so nodeStaging must already be assigned.
                get
                {
                    return nodeStaging.nodeIDsInInstallStage;
                }
            }

            /// <summary>
            /// One element's node IDs for one stage, stored 1-based, with -1 in the last three
            /// slots of a three-node element.
            /// </summary>
            public class NodeIDsForStage : INodesInStage
            {
                /// <summary>
                /// Entry i reads tuple item i+1, which lets getNodeAt turn a 0-based position into
                /// tuple access without a switch.
                /// </summary>
                public static Func<Tuple<int, int, int, int, int, int>, int>[] nodeIDGetters =
                    new Func<Tuple<int, int, int, int, int, int>, int>[]{ nIDs => nIDs.Item1, nIDs => nIDs.Item2, nIDs => nIDs.Item3,
                                                                          nIDs => nIDs.Item4, nIDs => nIDs.Item5, nIDs => nIDs.Item6 };
                /// <summary>
                /// Same 0-based indexing scheme as nodeIDGetters, applied to tuples of six doubles.
                /// </summary>
                public static Func<Tuple<double, double, double, double, double, double>, double>[]
                    nodeDataGetters = new Func<Tuple<double, double, double, double, double, double>, double>[]
                    { nDatas => nDatas.Item1, nDatas => nDatas.Item2, nDatas => nDatas.Item3, nDatas => nDatas.Item4,
                        nDatas => nDatas.Item5, nDatas => nDatas.Item6 };

                public Tuple<int, int, int, int, int, int> nodeIDs; // 3 or 6 node IDs in the mesh for this planar stack section layer element
                /// <summary>
                /// Indices 0 to 5 map to nodes one to six, and any other index throws
                /// IndexOutOfRangeException from the array; indices 3 to 5 of a three-node element
                /// return the -1 padding.
                /// </summary>
                public virtual int getNodeAt(int index)
                {
                    return nodeIDGetters[index](nodeIDs);
                }
            };

            /// <summary>
            /// Reads mesh points for the install-stage node IDs, each 1-based ID used as a 0-based
            /// point index (node ID 7 reads mesh point 6). Points four to six are null where the ID
            /// is the -1 padding, so a linear triangle yields three points and a quadratic one
            /// yields six.
            /// </summary>
            public Tuple<Point3D, Point3D, Point3D, Point3D, Point3D, Point3D> getNodeLocations(ResultsCache cache)
            {
                Point3D v1 = cache.getMeshPoint(Convert.ToUInt64(nodeIDsInInstallStage.nodeIDs.Item1 - 1));
                Point3D v2 = cache.getMeshPoint(Convert.ToUInt64(nodeIDsInInstallStage.nodeIDs.Item2 - 1));
                Point3D v3 = cache.getMeshPoint(Convert.ToUInt64(nodeIDsInInstallStage.nodeIDs.Item3 - 1));

                // The -1 test has to come before the subtraction: -1 − 1 is −2, and
                // Convert.ToUInt64 throws OverflowException on a negative value.
                Point3D v4 = nodeIDsInInstallStage.nodeIDs.Item4 == -1 ? null : cache.getMeshPoint(Convert.ToUInt64(nodeIDsInInstallStage.nodeIDs.Item4 - 1));
                Point3D v5 = nodeIDsInInstallStage.nodeIDs.Item5 == -1 ? null : cache.getMeshPoint(Convert.ToUInt64(nodeIDsInInstallStage.nodeIDs.Item5 - 1));
                Point3D v6 = nodeIDsInInstallStage.nodeIDs.Item6 == -1 ? null : cache.getMeshPoint(Convert.ToUInt64(nodeIDsInInstallStage.nodeIDs.Item6 - 1));

                return new Tuple<Point3D, Point3D, Point3D, Point3D, Point3D, Point3D>(v1, v2, v3, v4, v5, v6);
            }

            /// <summary>
            /// Builds a frame at node A from the first three install-stage nodes. u points from A
            /// to B, w = u × (C − A) is the triangle normal, and v = w × u lies in the triangle
            /// plane at right angles to u. Example: A(0,0,0), B(2,0,0) and C(1,3,0) give u=(2,0,0),
            /// w=(0,0,6) and v=(0,12,0), and after normalising u and v become (1,0,0) and (0,1,0).
            /// </summary>
            public DefinedCoordinates getElementLocalCoordinateSystem(ResultsCache cache)
            {
                Point3D A = cache.getMeshPoint((ulong)nodeIDsInInstallStage.nodeIDs.Item1 - 1);
                Point3D B = cache.getMeshPoint((ulong)nodeIDsInInstallStage.nodeIDs.Item2 - 1);
                Point3D C = cache.getMeshPoint((ulong)nodeIDsInInstallStage.nodeIDs.Item3 - 1);

                Vector3D u = new Vector3D(A, B);
                Vector3D v = new Vector3D(A, C);
                Vector3D w = Vector3D.Cross(u, v);
                // This replaces the raw edge A→C, which is generally not perpendicular to u, with
                // an in-plane vector that is.
                v = Vector3D.Cross(w, u);

                // u and v are scaled to unit length before being handed to the frame.
                u.Normalize();
                v.Normalize();

                DefinedCoordinates c = new DefinedCoordinates();
                c.setAxesDirectly(u, v, w);
                c.SetTranslationVector(A.X, A.Y, A.Z);

                return c;
            }
            /// <summary>
            /// Computes the same in-plane u and v as getElementLocalCoordinateSystem, with the
            /// nested cross product on one line. The result is a CoordinateSystem initialised from
            /// origin A and the two unit directions, instead of three explicit axes.
            /// </summary>
            public CoordinateSystem getElementLocalCoordinateSystemLegacy(ResultsCache cache)
            {
                Point3D A = cache.getMeshPoint((ulong)nodeIDsInInstallStage.nodeIDs.Item1 - 1);
                Point3D B = cache.getMeshPoint((ulong)nodeIDsInInstallStage.nodeIDs.Item2 - 1);
                Point3D C = cache.getMeshPoint((ulong)nodeIDsInInstallStage.nodeIDs.Item3 - 1);

                Vector3D u = new Vector3D(A, B);
                Vector3D v = new Vector3D(A, C);
                v = Vector3D.Cross(Vector3D.Cross(u, v), u);

                u.Normalize();
                v.Normalize();

                CoordinateSystem c = new CoordinateSystem();
                c.initializeFromPointVectors(A, u, v);
                return c;
            }
        }
        // planar stack layer section element table
        // indexed by element IDs in current installation stage
        public class LinerPlanarStackSectionLayerElementCollectionByID : KeyedCollection<int, LinerPlanarStackSectionLayerElement>
        {
            /// <summary>
            /// Keys elements by the fifth identifier item, the 1-based element ID, so IDs must be
            /// unique across every liner and layer in one table; Add throws for a second element
            /// with the same ID.
            /// </summary>
            protected override int GetKeyForItem(LinerPlanarStackSectionLayerElement item)
            {
                return item.elementID.Item5;
            }
        }
        #endregion

        /// <summary>
        /// One shared global-frame instance, created when the type is first initialised.
        /// </summary>
        public static ICoordinateFrameSource GLOBAL_COORDINATE_FRAME_SOURCE
        {
            get;
        } = new GlobalCoordinateFrame();

        /// <summary>
        /// Null after construction; assigning a different object through CoordinateFrameSource
        /// triggers reprocessing of every read result.
        /// </summary>
        private ICoordinateFrameSource _coordinateFrameSource;
        private LinerPlanarStackSectionLayerCollection _linerPlanarStackSectionLayers;  // currently loaded liner planar stack section layer metadata
        private LinerPlanarStackSectionLayerElementCollectionByID _elementIDs;    // currently loaded liner planar stack section layer element metadata
        /// <summary>
        /// Model-wide range per data-type number, as min, max and readiness; updateInterstageRanges
        /// fills it and clearModelLinerRanges empties it.
        /// </summary>
        private Dictionary<UInt64, Tuple<double, double, RangeReadiness>> _modelLinerRanges;

        /// <summary>
        /// The range dictionary starts empty and no frame source is set; both mesh tables stay null
        /// until storeLiners runs, so the layer queries return empty results before then.
        /// </summary>
        public ResultsLinersMetaData(ResultsCache cache)
        {
            CachedResults = cache;
            _modelLinerRanges = new Dictionary<ulong, Tuple<double, double, RangeReadiness>>();
            _coordinateFrameSource = null;
        }

        #region CachedResults
        /// <summary>
        /// Set only in the constructor; supplies the project, the staged and SRF results and the
        /// mesh points used throughout.
        /// </summary>
        public ResultsCache CachedResults
        {
            get;
            private set;
        }
        #endregion

        #region CoordinateFrameSource
        public ICoordinateFrameSource CoordinateFrameSource
        {
            get
            {
                return _coordinateFrameSource;
            }
            set
            {
                // Reference comparison, so assigning the same object again does no reprocessing.
                if (value != _coordinateFrameSource)
                {
                    _coordinateFrameSource = value;
                    processCoordinateFrameSource();
                }
            }
        }
        /// <summary>
        /// Ranges are cleared first because addModelLinerRange never overwrites a RANGE_READY
        /// entry; without the clear, ranges built under the old frame would survive. Every stage
        /// and SRF result already read is then reprocessed, and updateInterstageRanges rebuilds the
        /// model-wide ranges from the new summary stats.
        /// </summary>
        private void processCoordinateFrameSource()
        {
            clearModelLinerRanges();
            foreach (KeyValuePair<Stage, ResultsForStage> kvp in CachedResults.StagedResults)
            {
                if (kvp.Value.StageRead)
                {
                    kvp.Value.Liners.processResults();
                }
            }
            foreach (KeyValuePair<SRFValue, ResultsForStage> kvp in CachedResults.SRFResults)
            {
                if (kvp.Value.StageRead)
                {
                    kvp.Value.Liners.processResults();
                }
            }

            updateInterstageRanges();
        }
        #endregion

        /// <summary>
        /// Does nothing until every stage and SRF result has been read, so a range is only built
        /// from the full set. For each of the seventeen types whose stored range is not
        /// RANGE_READY, it takes the least finite stage minimum and the greatest finite stage
        /// maximum. It stores the pair as RANGE_READY, or as NOT_APPLICABLE when no stage supplied
        /// a finite value.
        /// </summary>
        public void updateInterstageRanges()
        {
            int numRead = CachedResults.getTotalNumStagesAndSRFsRead();
            int numTotal = CachedResults.getTotalPossibleNumStagesAndSRFsRead();

            if (numRead == numTotal)
            {
                List<UInt64> dataTypes = getAllDisplayedAndNondisplayedLinerDataTypes();

                for (int i = 0; i < dataTypes.Count; ++i)
                {
                    double min;
                    double max;
                    RangeReadiness rr = getInterstageRange(dataTypes[i], out min, out max);
                    if (rr != RangeReadiness.RANGE_READY)
                    {
                        // Seeds that any finite value replaces; Double.MinValue is the most
                        // negative double, so Math.Max with any real maximum takes that value.
                        min = Double.MaxValue;
                        max = Double.MinValue;
                        // user has generously provided us the complete set of stage results, now do the min/max analysis
                        foreach (KeyValuePair<Stage, ResultsForStage> kvp in CachedResults.StagedResults)
                        {
                            if (kvp.Value.StageRead)
                            {
                                double tempMin = kvp.Value.Liners.SummaryStats[dataTypes[i]].min;
                                double tempMax = kvp.Value.Liners.SummaryStats[dataTypes[i]].max;
                                // Stats still at their seeds are skipped, because
                                // Math.Abs(Double.MaxValue) and Math.Abs(Double.MinValue) both
                                // equal Double.MaxValue and fail the strict test. Example: stage 1
                                // gives −2 to 3, stage 2 gives −5 to 1, and an SRF result has no
                                // finite values; the range becomes −5 to 3.
                                if (Math.Abs(tempMin) < Double.MaxValue && Math.Abs(tempMax) < Double.MaxValue)
                                {
                                    min = Math.Min(min, tempMin);
                                    max = Math.Max(max, tempMax);
                                }
                            }
                        }
                        // check SRF results too.
                        foreach (KeyValuePair<SRFValue, ResultsForStage> kvp in CachedResults.SRFResults)
                        {
                            if (kvp.Value.StageRead)
                            {
                                double tempMin = kvp.Value.Liners.SummaryStats[dataTypes[i]].min;
                                double tempMax = kvp.Value.Liners.SummaryStats[dataTypes[i]].max;
                                if (Math.Abs(tempMin) < Double.MaxValue && Math.Abs(tempMax) < Double.MaxValue)
                                {
                                    min = Math.Min(min, tempMin);
                                    max = Math.Max(max, tempMax);
                                }
                            }
                        }
                        // If nothing contributed, min and max are still at their seeds and fail
                        // the finite test, so the type is stored as NOT_APPLICABLE. Because that
                        // is not RANGE_READY, a later call recomputes it and addModelLinerRange
                        // accepts the replacement.
                        rr = RangeReadiness.NOT_APPLICABLE;
                        if (Math.Abs(min) < Double.MaxValue && Math.Abs(max) < Double.MaxValue)
                        {
                            rr = RangeReadiness.RANGE_READY;
                        }
                        addModelLinerRange(dataTypes[i], Tuple.Create(min, max, rr));
                    }
                }
            }
        }

        /// <summary>
        /// Sets both tables to null rather than emptying them; storeLiners calls this to tear
        /// everything down on bad input, and the layer queries treat null as no data.
        /// </summary>
        public void clearMeshEntities()
        {
            _linerPlanarStackSectionLayers = null;
            _elementIDs = null;
        }
        #region stored model mesh entities (used for tool tip at mouse location)
        // top level layer/element IDS and parsed results all over-written each time new results are loaded

        #region LinerPlanarStackSectionLayers (shell/line boltLayers)

        public IReadOnlyList<LinerPlanarStackSectionLayer> LinerPlanarStackSectionLayers
        {
            get
            {
                return _linerPlanarStackSectionLayers;
            }
        }
        /// <summary>
        /// Returns 0 rather than throwing when no tables are loaded.
        /// </summary>
        public int getNumLinerPlanarStackSectionLayers()
        {
            int layerCount = 0;
            if (_linerPlanarStackSectionLayers != null)
                layerCount = _linerPlanarStackSectionLayers.Count;
            return layerCount;
        }
        /// <summary>
        /// Needs loaded tables and an identifier that is present; the keyed collection throws
        /// KeyNotFoundException for an unknown one.
        /// </summary>
        public LinerPlanarStackSectionLayer getLayerFromLayerID(LinerPlanarStackSectionLayerIdentifier layerID)
        {
            return _linerPlanarStackSectionLayers[layerID];
        }

        /// <summary>
        /// Scans all layers and matches only on the geometry node UID, so the set spans every
        /// piece, install stage and layer index of that node.
        /// </summary>
        public HashSet<LinerPlanarStackSectionLayerIdentifier> getLayerIDsForLinerGeometryNode(string linerGeometryNodeUID)
        {
            HashSet<LinerPlanarStackSectionLayerIdentifier> nodeLayers = new HashSet<LinerPlanarStackSectionLayerIdentifier>();
            if (_linerPlanarStackSectionLayers == null)
            {
                return nodeLayers;
            }
            foreach (var planarStackSectionLayerData in _linerPlanarStackSectionLayers)
            {
                if (planarStackSectionLayerData.layerID.Item1 == linerGeometryNodeUID)
                {
                    nodeLayers.Add(planarStackSectionLayerData.layerID);
                }
            }
            return nodeLayers;
        }

        // Returns a list where the index into it corresponds to the index of the composition piece
        // Each time an index doesn't correspond to a liner layer (and thus that result will never be shown) a null
        // is inserted instead.
        public List<HashSet<LinerPlanarStackSectionLayerIdentifier>> getLayerIDsForLinerGeometryNodeByLayer(LinerGeometryNode linerGeometryNode)
        {
            // Returns an empty list, not one sized to the composition, when no tables are loaded,
            // so callers indexing by composition position must check the count.
            var nodeLayers = new List<HashSet<LinerPlanarStackSectionLayerIdentifier>>();
            if (_linerPlanarStackSectionLayers == null)
            {
                return nodeLayers;
            }
            // The node's parent operation must be a PropertyApplicatorNode whose applied property
            // is LiningData; otherwise the as-casts give null and the Composition access throws.
            LiningData liningData = (linerGeometryNode.ParentOperation as PropertyApplicatorNode).AppliedProperty as LiningData;
            for(int i = 0; i < liningData.Composition.Count; ++i)
            {
                HashSet<LinerPlanarStackSectionLayerIdentifier> layerIDsForThisLayer = null;
                if (liningData.Composition[i].Item is LinerLayerData)
                    layerIDsForThisLayer = new HashSet<LinerPlanarStackSectionLayerIdentifier>();
                nodeLayers.Add(layerIDsForThisLayer);
            }
            foreach (var planarStackSectionLayerData in _linerPlanarStackSectionLayers)
            {
                // The count and null checks drop identifiers whose layer index runs past the
                // composition or points at a non-layer item. Example: composition [layer, other,
                // layer] gives slots [set, null, set]; identifiers with index 1 or 3 are skipped,
                // and one with index 2 goes into the third set.
                if (planarStackSectionLayerData.layerID.Item1 == linerGeometryNode.UID 
                    && nodeLayers.Count > planarStackSectionLayerData.layerID.Item4
                    && nodeLayers[planarStackSectionLayerData.layerID.Item4] != null)
                {
                    nodeLayers[planarStackSectionLayerData.layerID.Item4].Add(planarStackSectionLayerData.layerID);
                }
            }
            return nodeLayers;
        }

        /// <summary>
        /// Same scan as getLayerIDsForLinerGeometryNode, narrowed to one layer index; the set still
        /// spans pieces and install stages.
        /// </summary>
        public HashSet<LinerPlanarStackSectionLayerIdentifier> getLayerIDsForLinerGeometryNodeLayer(string linerGeometryNodeUID, int layerIndex)
        {
            HashSet<LinerPlanarStackSectionLayerIdentifier> nodeLayers = new HashSet<LinerPlanarStackSectionLayerIdentifier>();
            if(_linerPlanarStackSectionLayers == null)
            {
                return nodeLayers;
            }
            foreach (var planarStackSectionLayerData in _linerPlanarStackSectionLayers)
            {
                if (planarStackSectionLayerData.layerID.Item1 == linerGeometryNodeUID &&
                    planarStackSectionLayerData.layerID.Item4 == layerIndex)
                {
                    nodeLayers.Add(planarStackSectionLayerData.layerID);
                }
            }
            return nodeLayers;
        }
        /// <summary>
        /// Keeps layers at the given layer index whose composition item has the given property ID,
        /// across all liner geometry nodes. The property lookup runs first for every layer, so each
        /// loaded layer must resolve to a LinerLayerData through getPropertyDataInLayer.
        /// </summary>
        public HashSet<LinerPlanarStackSectionLayerIdentifier> getLayerIDsForPropertyLayer(int layerIndex, string propertyDataID)
        {
            var propertyLayers = new HashSet<LinerPlanarStackSectionLayerIdentifier>();
            if (_linerPlanarStackSectionLayers == null)
            {
                return propertyLayers;
            }
            foreach (var planarStackSectionLayer in _linerPlanarStackSectionLayers)
            {
                if (getPropertyDataInLayer(planarStackSectionLayer.layerID).ID == propertyDataID &&
                    planarStackSectionLayer.layerID.Item4 == layerIndex)
                {
                    propertyLayers.Add(planarStackSectionLayer.layerID);
                }
            }
            return propertyLayers;
        }
        /// <summary>
        /// Keeps layers active in the stage: installed at or before it and removed strictly after
        /// it, the half-open interval [install, removal) in project order. A layer installed in
        /// stage 2 and removed in stage 4 is returned for stages 2 and 3 only.
        /// </summary>
        public HashSet<LinerPlanarStackSectionLayerIdentifier> getLayerIDsForStage(Stage stage)
        {
            var stageLayers = new HashSet<LinerPlanarStackSectionLayerIdentifier>();
            if (_linerPlanarStackSectionLayers == null)
            {
                return stageLayers;
            }
            var project = CachedResults.Project;
            foreach (var planarStackSectionLayer in _linerPlanarStackSectionLayers)
            {
                if (project.lessThanOrEqual(planarStackSectionLayer.installationStage, stage) &&
                    project.lessThan(stage, planarStackSectionLayer.removalStage))
                {
                    stageLayers.Add(planarStackSectionLayer.layerID);
                }
            }
            return stageLayers;
        }


        /// <summary>
        /// Follows the identifier to its geometry node, then to the lining applied by the node's
        /// parent operation, then to the composition item at the layer index. The direct casts
        /// throw InvalidCastException if any step has another type; storeLiners checks the UID and
        /// the index range through getIsValidLinerID before adding a layer.
        /// </summary>
        public LinerLayerData getPropertyDataInLayer(LinerPlanarStackSectionLayerIdentifier layerID)
        {
            LinerGeometryNode linerGeomNode = (LinerGeometryNode)CachedResults.Project.GeomGraph.getNodeFromID(layerID.Item1);
            LiningData lining = (LiningData)((LinerOperationNode)linerGeomNode.ParentOperation).AppliedProperty;
            return (LinerLayerData)lining.Composition[layerID.Item4].Item;
        }

        #endregion

        #region LinerPlanarstackSectionLayerElements
        /// <summary>
        /// Rebuilds both tables from the map of liner UID to lining elements. Each LinerElement
        /// active for at least one stage becomes one element entry, grouped into the layer keyed by
        /// liner UID, piece index, install stage and layer index. Each entry gets node IDs for its
        /// install stage and for every later stage in which they change. A bad element (eID of -1,
        /// a node count other than 3 or 6, or an invalid liner ID) leaves both tables null instead
        /// of partly filled.
        /// </summary>
        public void storeLiners(IReadOnlyDictionary<string, System.Collections.Generic.IList<ILiningElement>> linerUIDToLinerElements)
        {
            clearMeshEntities();

            _linerPlanarStackSectionLayers = new LinerPlanarStackSectionLayerCollection();
            _elementIDs = new LinerPlanarStackSectionLayerElementCollectionByID();

            // Maps a 0-based node ID through one stage's node map and keeps the ID when the map
            // has no entry for it. Example: with n2n {4 → 19}, ID 4 becomes 19 and ID 5 stays 5.
            Func<int, System.Collections.Generic.Dictionary<int, int>, int> tryGetLiningNode = (nID, n2n) =>
            {
                int nNID;
                if (!n2n.TryGetValue(nID, out nNID))
                    nNID = nID;
                return nNID;
            };


            // Compares all six slots, so the -1 padding of three-node elements compares equal as
            // well.
            Func<LinerPlanarStackSectionLayerElement.NodeIDsForStage,
                LinerPlanarStackSectionLayerElement.NodeIDsForStage, bool> doNodesMatch = (nidsa, nidsb) =>
                {
                    return (nidsa.nodeIDs.Item1 == nidsb.nodeIDs.Item1 && nidsa.nodeIDs.Item2 == nidsb.nodeIDs.Item2 && nidsa.nodeIDs.Item3 == nidsb.nodeIDs.Item3 &&
                            nidsa.nodeIDs.Item4 == nidsb.nodeIDs.Item4 && nidsa.nodeIDs.Item5 == nidsb.nodeIDs.Item5 && nidsa.nodeIDs.Item6 == nidsb.nodeIDs.Item6);
                };

            foreach (KeyValuePair<string, System.Collections.Generic.IList<ILiningElement>> kvp in linerUIDToLinerElements) // first populate hash layer entries
            {
                foreach (ILiningElement iLiningElement in kvp.Value)
                {
                    // Skips elements removed at or before their install stage, since they are
                    // active in no stage.
                    if (CachedResults.Project.lessThanOrEqual(iLiningElement.remove_stage, iLiningElement.install_stage))
                        continue;
                    LinerElement linerElement = iLiningElement as LinerElement;
                    if (linerElement != null)
                    {
                        // don't add to hash if stop element else messes up indexing (even if would result in end gps have same data - would create gap in data stats)
                        // Also, don't add any elements that have invalid/nonsense eIDs (i.e. any elements saved with version of RS3 without eIDs)
                        // and do not allow elements that aren't 3 or 6 quadratic/linear triangular nodes.
                        if (iLiningElement.eID == -1 || (linerElement.nIDs.Count != 3 && linerElement.nIDs.Count != 6))
                        {
                            // Stops at the first bad element with both tables null, which also
                            // drops every element already added from earlier liners.
                            clearMeshEntities();// tear down the whole thing (allows setting invalid flag)
                            return;
                        }

                        // this mesh element is participating in results, create hash entry if doesn't exist yet
                        LinerPlanarStackSectionLayerIdentifier hashKey =
                            new LinerPlanarStackSectionLayerIdentifier(kvp.Key, linerElement.subEntityIdx, linerElement.install_stage, linerElement.layer);
                        // Rejects a UID that is not a LinerGeometryNode, or a layer index outside
                        // its lining composition; getPropertyDataInLayer depends on both later.
                        if (!getIsValidLinerID(hashKey))
                        {// the project is likely corrupt
                            clearMeshEntities();
                            return;
                        }
                        LinerPlanarStackSectionLayer entry;
                        // Several mesh elements share one layer entry. The entry's removal stage
                        // grows to the latest removal stage among them, and they all share the
                        // install stage in the key, so the layer stays active while any of its
                        // elements is.
                        if (_linerPlanarStackSectionLayers.Contains(hashKey))
                        {// update the max removal stage if needed
                            entry = _linerPlanarStackSectionLayers[hashKey];
                            if (CachedResults.Project.lessThan(entry.removalStage, linerElement.remove_stage))
                            {
                                entry.removalStage = linerElement.remove_stage;
                            }
                        }
                        else
                        {
                            entry = new LinerPlanarStackSectionLayer();
                            entry.layerID = hashKey;
                            entry.removalStage = linerElement.remove_stage;
                            entry.elements = new List<LinerPlanarStackSectionLayerElement>();
                            _linerPlanarStackSectionLayers.Add(entry);
                        }
                        // add the liner planar stack section layer element
                        LinerPlanarStackSectionLayerElement planarStackSectionLayerElement = new LinerPlanarStackSectionLayerElement();

                        // The element ID is the 0-based mesh eID plus one, the same 1-based shift
                        // applied to node IDs below; getElementFromElementID and
                        // getElementIDsForStage work with this shifted value.
                        planarStackSectionLayerElement.elementID = new LinerPlanarStackSectionLayerElementIdentifier(entry.layerID.Item1, entry.layerID.Item2, entry.layerID.Item3, entry.layerID.Item4, linerElement.eID + 1);
                        planarStackSectionLayerElement.removalStage = linerElement.remove_stage;
                        // The staging starts from the element's install stage, and the sorted
                        // dictionary below orders its stage entries by the project's stage order
                        // through StageComparer.
                        planarStackSectionLayerElement.nodeStaging = new ResultsElementStaging<LinerPlanarStackSectionLayerElement.NodeIDsForStage>(linerElement.install_stage);
                        planarStackSectionLayerElement.nodeStaging.stagedNodeIDs =
                            new System.Collections.Generic.SortedDictionary<Stage, LinerPlanarStackSectionLayerElement.NodeIDsForStage>(
                                new StageComparer(CachedResults.Project));

                        // Install-stage node IDs from the element, shifted to 1-based; each
                        // stage's map in the loop is applied to the last IDs recorded, starting
                        // from these.
                        LinerPlanarStackSectionLayerElement.NodeIDsForStage prevStageNIDs = new LinerPlanarStackSectionLayerElement.NodeIDsForStage();

                        if (linerElement.nIDs.Count == 3)
                        {
                            // -1 marks the unused slots of a three-node element, and these slots
                            // are not shifted or mapped anywhere in this method.
                            prevStageNIDs.nodeIDs = Tuple.Create(linerElement.nIDs[0] + 1, linerElement.nIDs[1] + 1, linerElement.nIDs[2] + 1, -1, -1, -1);
                        }
                        else
                        {
                            prevStageNIDs.nodeIDs = Tuple.Create(linerElement.nIDs[0] + 1, linerElement.nIDs[1] + 1, linerElement.nIDs[2] + 1, linerElement.nIDs[3] + 1, linerElement.nIDs[4] + 1, linerElement.nIDs[5] + 1);
                        }

                        // Visits each stage from install up to, but not including, the element's
                        // own removal stage, stepping in project order with next.
                        for(var stage = planarStackSectionLayerElement.installationStage;
                            CachedResults.Project.lessThan(stage, planarStackSectionLayerElement.removalStage);
                            stage = CachedResults.Project.next(stage))
                        {
                            var newNIDsForStage = new LinerPlanarStackSectionLayerElement.NodeIDsForStage();
                            System.Collections.Generic.Dictionary<int, int> n2n; //stage-nodeID key to initial node value
                            // Fetches this stage's node map for this liner element; it is looked
                            // up with 0-based IDs from the last recorded stage.
                            CachedResults.Project.GetFEMesh.SupportElements.GetLiningElementStaging(kvp.Key, linerElement, stage, out n2n);
                            
                            if(linerElement.nIDs.Count == 3)
                            {
                                // Converts the last recorded 1-based IDs to 0-based, maps them,
                                // and shifts the results back to 1-based. Example: recorded (1, 2,
                                // 3) with n2n {1 → 40} becomes (1, 41, 3).
                                int na = tryGetLiningNode(prevStageNIDs.nodeIDs.Item1 - 1, n2n);
                                int nb = tryGetLiningNode(prevStageNIDs.nodeIDs.Item2 - 1, n2n);
                                int nc = tryGetLiningNode(prevStageNIDs.nodeIDs.Item3 - 1, n2n);
                                newNIDsForStage.nodeIDs = Tuple.Create(na + 1, nb + 1, nc + 1, -1, -1, -1);
                            }
                            else if(linerElement.nIDs.Count == 6)
                            {
                                int na = tryGetLiningNode(prevStageNIDs.nodeIDs.Item1 - 1, n2n);
                                int nb = tryGetLiningNode(prevStageNIDs.nodeIDs.Item2 - 1, n2n);
                                int nc = tryGetLiningNode(prevStageNIDs.nodeIDs.Item3 - 1, n2n);
                                int nd = tryGetLiningNode(prevStageNIDs.nodeIDs.Item4 - 1, n2n);
                                int ne = tryGetLiningNode(prevStageNIDs.nodeIDs.Item5 - 1, n2n);
                                int nf = tryGetLiningNode(prevStageNIDs.nodeIDs.Item6 - 1, n2n);
                                newNIDsForStage.nodeIDs = Tuple.Create(na + 1, nb + 1, nc + 1, nd + 1, ne + 1, nf + 1);
                            }

                            // before adding the node, check that it's not the same as the last node we added
                            // since this happens for non-support-elements
                            if (stage == planarStackSectionLayerElement.installationStage ||
                                !doNodesMatch(prevStageNIDs, newNIDsForStage))
                            {
                                // The install stage is always recorded, already passed through
                                // that stage's own map. A later stage is recorded only when its
                                // IDs differ from the last recorded ones, and the next stage maps
                                // from whatever was recorded last. Example: (1,2,3) at install,
                                // (1,41,3) at stage 2 and no change at stage 3 leave two entries.
                                prevStageNIDs = newNIDsForStage;
                                planarStackSectionLayerElement.nodeStaging.stagedNodeIDs.Add(
                                        stage, prevStageNIDs);
                            }
                        }

                        // The element joins its layer's list and the ID table, and the ID table's
                        // Add throws if another element already holds the same shifted eID.
                        entry.elements.Add(planarStackSectionLayerElement);
                        _elementIDs.Add(planarStackSectionLayerElement);
                    }
                    else
                    {
                        // Debug.Fail acts only in debug builds; otherwise a non-LinerElement is
                        // skipped and loading goes on.
                        Debug.Fail("RS3 DOES NOT SUPPORT THIS TYPE OF LINER YET");
                    }
                }
            }
        }
        /// <summary>
        /// True only when the UID resolves to a LinerGeometryNode and the layer index lies from 0
        /// to Composition.Count − 1 of the lining applied by its parent operation. A UID of another
        /// node type gives false rather than throwing, and the piece index and stage are not
        /// checked.
        /// </summary>
        private bool getIsValidLinerID(LinerPlanarStackSectionLayerIdentifier linerID)
        {
            bool isValid = false;
            LinerGeometryNode node = CachedResults.Project.GeomGraph.getNodeFromID(linerID.Item1) as LinerGeometryNode;
            if (node != null)
            {
                LiningData lining = (LiningData)((LinerOperationNode)node.ParentOperation).AppliedProperty;
                isValid = 0 <= linerID.Item4 && linerID.Item4 < lining.Composition.Count;
            }
            return isValid;
        }

        /// <summary>
        /// Collects the 1-based node IDs that each active element's staging reports for the stage,
        /// using the [install, removal) test. Three-node elements add three IDs and six-node ones
        /// add six, and shared nodes appear once. A null stage gives an empty set, and the element
        /// table must have been loaded by storeLiners.
        /// </summary>
        public HashSet<int> getNodeIDsForStage(Stage stage)
        {
            HashSet<int> nodeIDs = new HashSet<int>();
            if (stage != null)
            {
                foreach (LinerPlanarStackSectionLayerElement element in _elementIDs)
                {
                    if (CachedResults.Project.lessThanOrEqual(element.installationStage, stage) &&
                        CachedResults.Project.lessThan(stage, element.removalStage))
                    {
                        var nodeStage = element.nodeStaging.getNodeIDsForStage(CachedResults.Project, stage);
                        if (nodeStage != null)
                        {
                            nodeIDs.Add(nodeStage.nodeIDs.Item1);
                            nodeIDs.Add(nodeStage.nodeIDs.Item2);
                            nodeIDs.Add(nodeStage.nodeIDs.Item3);
                            if (nodeStage.nodeIDs.Item4 != -1)
                            {
                                nodeIDs.Add(nodeStage.nodeIDs.Item4);
                                nodeIDs.Add(nodeStage.nodeIDs.Item5);
                                nodeIDs.Add(nodeStage.nodeIDs.Item6);
                            }
                        }
                    }
                }
            }
            return nodeIDs;
        }
        /// <summary>
        /// Returns the 1-based IDs of elements active in the stage, with the same [install,
        /// removal) test as the layer queries; a null stage returns every element ID. The element
        /// table must have been loaded by storeLiners.
        /// </summary>
        public HashSet<int> getElementIDsForStage(Stage stage)
        {
            HashSet<int> elementIDsForStage = new HashSet<int>();
            foreach (LinerPlanarStackSectionLayerElement element in _elementIDs)
            {
                bool stageInRange = false;
                if (stage == null)
                {
                    stageInRange = true;
                }
                else
                {
                    stageInRange = CachedResults.Project.lessThanOrEqual(element.installationStage, stage) &&
                        CachedResults.Project.lessThan(stage, element.removalStage);
                }

                if (stageInRange)
                {
                    elementIDsForStage.Add(element.elementID.Item5);
                }
            }
            return elementIDsForStage;
        }
        /// <summary>
        /// Returns null instead of throwing for an unknown ID, which must be the shifted eID plus
        /// one.
        /// </summary>
        public LinerPlanarStackSectionLayerElement getElementFromElementID(int elementID)
        {
            LinerPlanarStackSectionLayerElement element = null;
            if (_elementIDs.Contains(elementID))
            {
                element = _elementIDs[elementID];
            }
            return element;
        }

        #endregion
        #endregion

        #region Model-wide State Tracking
        /// <summary>
        /// Forgets all ranges, RANGE_READY ones included; this is the only way new values can
        /// replace a ready range through addModelLinerRange.
        /// </summary>
        public void clearModelLinerRanges()
        {
            _modelLinerRanges.Clear();
        }
        /// <summary>
        /// A new type is added as given. An existing entry is replaced only while it is not
        /// RANGE_READY, so the first ready range for a type stays fixed until
        /// clearModelLinerRanges. For example, a NOT_APPLICABLE entry can later become RANGE_READY,
        /// but a ready one ignores any new value.
        /// </summary>
        public void addModelLinerRange(UInt64 dataType, Tuple<double, double, RangeReadiness> range)
        {
            if (_modelLinerRanges.ContainsKey(dataType))
            {
                // can only be replaced with a checked version of itself (awnser dervied from range state only,
                // other values are garauntted to be same otherwise results file corrupted).
                if (_modelLinerRanges[dataType].Item3 != RangeReadiness.RANGE_READY)
                {
                    _modelLinerRanges[dataType] = range;
                }
            }
            else
            {
                _modelLinerRanges.Add(dataType, range);
            }
        }
        /// <summary>
        /// A type with no stored range reports NOT_YET_COMPUTED, with min at Double.MaxValue and
        /// max at Double.MinValue, the same seeds updateInterstageRanges uses, so callers must
        /// check readiness before using the numbers.
        /// </summary>
        public RangeReadiness getInterstageRange(System.UInt64 dataType, out double min, out double max)
        {
            RangeReadiness readiness = RangeReadiness.NOT_YET_COMPUTED;
            min = Double.MaxValue;
            max = Double.MinValue;
            Tuple<double, double, RangeReadiness> range;
            if (_modelLinerRanges.TryGetValue(dataType, out range))
            {
                min = range.Item1;
                max = range.Item2;
                readiness = range.Item3;
            }
            return readiness;
        }
        /// <summary>
        /// Returns the numbers 0 to 16 in ascending order, every enum value once, including the
        /// derived DISPLACEMENT_TOTAL (15) and DISPLACEMENT_NORMAL (16).
        /// </summary>
        public List<System.UInt64> getAllDisplayedAndNondisplayedLinerDataTypes()
        {
            // liner data types all displayed in results legend, so just switching off those types
            List<System.UInt64> dataTypeNums = new List<System.UInt64>((int)LINER_DATA_TYPES.TOTAL_DATA_TYPES);
            int dataTypeCount = (int)LINER_DATA_TYPES.TOTAL_DATA_TYPES;
            for (int i = 0; i < dataTypeCount; ++i)
            {
                dataTypeNums.Add((UInt64)i);
            }

            return dataTypeNums;
        }
        /// <summary>
        /// Returns the same seventeen values in LINER_DISPLAY_ORDER, so total and normal
        /// displacement come right after Z displacement.
        /// </summary>
        public List<System.UInt64> getAllDisplayedLinerDataTypes()
        {
            // liner data types all displayed in results legend, so just switching off those types
            List<System.UInt64> dataTypeNums = new List<System.UInt64>(LINER_DISPLAY_ORDER.Length);
            int displayedCount = LINER_DISPLAY_ORDER.Length;
            for (int i = 0; i < displayedCount; ++i)
            {
                dataTypeNums.Add((UInt64)LINER_DISPLAY_ORDER[i]);
            }

            return dataTypeNums;
        }
        /// <summary>
        /// True for values 0 to 2, the X, Y and Z displacements; DISPLACEMENT_TOTAL and
        /// DISPLACEMENT_NORMAL are 15 and 16 and return false.
        /// </summary>
        public static bool getIsPredefinedLinerDataTypeANodeType(LINER_DATA_TYPES dataType)
        {
            return (int)dataType <= (int)LINER_DATA_TYPES.DISPLACEMENT_Z;
        }
        #endregion
        /// <summary>
        /// Linear search over all seventeen types, comparing against names without units, so the
        /// text must match exactly; for example, "Moment X" gives 9. Any other string, including a
        /// name with a unit label appended, gives UInt64.MaxValue.
        /// </summary>
        public System.UInt64 nameToLinerDataType(string name)
        {
            UInt64 dataType = UInt64.MaxValue;
            List<System.UInt64> dataTypeNums = getAllDisplayedAndNondisplayedLinerDataTypes();

            foreach (System.UInt64 type in dataTypeNums)
            {
                if (linerDataTypeToName(type) == name)
                {
                    dataType = type;
                    break;
                }
            }

            return dataType;
        }
        /// <summary>
        /// Numbers 17 and above return null without reaching the switch, so an out-of-range number
        /// is never cast to the enum.
        /// </summary>
        public string linerDataTypeToName(System.UInt64 dataType, bool include_units = false, LORRAVIA.Units units = null)
        {
            string dataTypeString = null;

            if(dataType < (ulong)LINER_DATA_TYPES.TOTAL_DATA_TYPES)
            {
                dataTypeString = predefinedLinerDataTypeToName((LINER_DATA_TYPES)dataType, include_units, units);
            }

            return dataTypeString;
        }
        /// <summary>
        /// Names each of the seventeen types; the cases written as TOTAL_NONCOMPUTED_TYPES and
        /// TOTAL_NODE_TYPES are DISPLACEMENT_TOTAL and AXIAL_FORCE_XX under their other names. With
        /// include_units set and non-null units, a space and the bracketed label from DataTypeUnits
        /// are appended; an unmatched value stays null and gets no units.
        /// </summary>
        public static string predefinedLinerDataTypeToName(LINER_DATA_TYPES dataType, bool include_units = false, LORRAVIA.Units units = null)
        {
            string dataTypeString = null;
            switch (dataType)
            {
                case LINER_DATA_TYPES.DISPLACEMENT_X: dataTypeString = "X Displacement"; break;
                case LINER_DATA_TYPES.DISPLACEMENT_Y: dataTypeString = "Y Displacement"; break;
                case LINER_DATA_TYPES.DISPLACEMENT_Z: dataTypeString = "Z Displacement"; break;
                case LINER_DATA_TYPES.TOTAL_NONCOMPUTED_TYPES: dataTypeString = "Total Displacement"; break;
                case LINER_DATA_TYPES.DISPLACEMENT_NORMAL: dataTypeString = "Normal Displacement"; break;
                case LINER_DATA_TYPES.TOTAL_NODE_TYPES: dataTypeString = "Axial Force X"; break;
                case LINER_DATA_TYPES.AXIAL_FORCE_YY: dataTypeString = "Axial Force Y"; break;
                case LINER_DATA_TYPES.AXIAL_FORCE_ZZ: dataTypeString = "Axial Force Z"; break;
                case LINER_DATA_TYPES.SHEAR_FORCE_YZ: dataTypeString = "Shear Force YZ"; break;
                case LINER_DATA_TYPES.SHEAR_FORCE_XZ: dataTypeString = "Shear Force XZ"; break;
                case LINER_DATA_TYPES.SHEAR_FORCE_XY: dataTypeString = "Shear Force XY"; break;
                case LINER_DATA_TYPES.MOMENT_XX: dataTypeString = "Moment X"; break;
                case LINER_DATA_TYPES.MOMENT_YY: dataTypeString = "Moment Y"; break;
                case LINER_DATA_TYPES.MOMENT_ZZ: dataTypeString = "Moment Z"; break;
                case LINER_DATA_TYPES.MOMENT_YZ: dataTypeString = "Moment YZ"; break;
                case LINER_DATA_TYPES.MOMENT_XZ: dataTypeString = "Moment XZ"; break;
                case LINER_DATA_TYPES.MOMENT_XY: dataTypeString = "Moment XY"; break;
            }

            if(dataTypeString != null &&
                include_units &&
                units != null)
            {
                dataTypeString += " ";
                dataTypeString += DataTypeUnits((UInt64)dataType, units);
            }

            return dataTypeString;
        }
        /// <summary>
        /// Picks the length label for the five displacement types, the axial-force label for the
        /// three axial types, the shear-force label for the three shear types and the hoop-moment
        /// label for all six moments. Unknown values give an empty string, which is not bracketed,
        /// and units must be non-null for known types.
        /// </summary>
        public static string DataTypeUnits(System.UInt64 dataType, LORRAVIA.Units units, bool include_brackets = true, LORRAVIA.Units.LabelLength label_length = LORRAVIA.Units.LabelLength.LONG)
        {
            string unitString = "";

            switch ((LINER_DATA_TYPES)dataType)
            {

                case LINER_DATA_TYPES.DISPLACEMENT_X:
                case LINER_DATA_TYPES.DISPLACEMENT_Y:
                case LINER_DATA_TYPES.DISPLACEMENT_Z:
                case LINER_DATA_TYPES.DISPLACEMENT_TOTAL:
                case LINER_DATA_TYPES.DISPLACEMENT_NORMAL:
                    unitString = units.length(label_length);
                    break;
                case LINER_DATA_TYPES.TOTAL_NODE_TYPES:
                case LINER_DATA_TYPES.AXIAL_FORCE_YY:
                case LINER_DATA_TYPES.AXIAL_FORCE_ZZ:
                    unitString = units.axial_force(label_length);
                    break;
                case LINER_DATA_TYPES.SHEAR_FORCE_YZ:
                case LINER_DATA_TYPES.SHEAR_FORCE_XZ:
                case LINER_DATA_TYPES.SHEAR_FORCE_XY:
                    unitString = units.shear_force(label_length);
                    break;
                case LINER_DATA_TYPES.MOMENT_XX:
                case LINER_DATA_TYPES.MOMENT_YY:
                case LINER_DATA_TYPES.MOMENT_ZZ:
                case LINER_DATA_TYPES.MOMENT_YZ:
                case LINER_DATA_TYPES.MOMENT_XZ:
                case LINER_DATA_TYPES.MOMENT_XY:
                    unitString = units.hoop_moment(label_length);
                    break;

            }
            if (include_brackets && unitString != "")
                unitString = "[" + unitString +"]";
            return unitString;
        }
        /// <summary>
        /// Builds an icon path under the results icon folder; total and normal displacement share
        /// one icon, and unknown values return an empty string rather than the bare folder.
        /// </summary>
        public static string predefinedDataTypeToIcon(System.UInt64 dataType)
        {
            string path = "/RS3/Icons/results/";

            switch ((LINER_DATA_TYPES)dataType)
            {

                // results legend types
                case LINER_DATA_TYPES.DISPLACEMENT_X:
                    path += "dt_ux.ico";
                    break;
                case LINER_DATA_TYPES.DISPLACEMENT_Y:
                    path += "dt_uy.ico";
                    break;
                case LINER_DATA_TYPES.DISPLACEMENT_Z:
                    path += "dt_uz.ico";
                    break;
                case LINER_DATA_TYPES.TOTAL_NONCOMPUTED_TYPES:
                    path += "dt_ut.ico";
                    break;
                case LINER_DATA_TYPES.DISPLACEMENT_NORMAL:
                    path += "dt_ut.ico";
                    break;
                case LINER_DATA_TYPES.TOTAL_NODE_TYPES:
                    path += "dt_force_axial_x.ico";
                    break;
                case LINER_DATA_TYPES.AXIAL_FORCE_YY:
                    path += "dt_force_axial_y.ico";
                    break;
                case LINER_DATA_TYPES.AXIAL_FORCE_ZZ:
                    path += "dt_force_axial_z.ico";
                    break;
                case LINER_DATA_TYPES.SHEAR_FORCE_YZ:
                    path += "dt_force_shear_z.ico";
                    break;
                case LINER_DATA_TYPES.SHEAR_FORCE_XZ:
                    path += "dt_force_shear_x.ico";
                    break;
                case LINER_DATA_TYPES.SHEAR_FORCE_XY:
                    path += "dt_force_shear_y.ico";
                    break;
                case LINER_DATA_TYPES.MOMENT_XX:
                    path += "dt_moment_x.ico";
                    break;
                case LINER_DATA_TYPES.MOMENT_YY:
                    path += "dt_moment_y.ico";
                    break;
                case LINER_DATA_TYPES.MOMENT_ZZ:
                    path += "dt_moment_z.ico";
                    break;
                case LINER_DATA_TYPES.MOMENT_YZ:
                    path += "dt_moment_yz.ico";
                    break;
                case LINER_DATA_TYPES.MOMENT_XZ:
                    path += "dt_moment_xz.ico";
                    break;
                case LINER_DATA_TYPES.MOMENT_XY:
                    path += "dt_moment_xy.ico";
                    break;
                default:
                    path = "";
                    break;
            }
            return path;
        }
        /// <summary>
        /// Maps the three named combinations to text; any other value, NUM_COMBINATIONS (6)
        /// included, gives null.
        /// </summary>
        public static string getFailureTypeString(LinerGaussPointFailureCombinations failureType)
        {
            string failureString;
            switch (failureType)
            {
                case LinerGaussPointFailureCombinations.NONE: failureString = "No failure"; break;
                case LinerGaussPointFailureCombinations.COMPRESSION: failureString = "Compression failure"; break;
                case LinerGaussPointFailureCombinations.TENSION: failureString = "Tensile failure"; break;
                default: failureString = null; break;
            }
            return failureString;
        }
        /// <summary>
        /// Populated the "solidDataTypes" set with the solid datatype needed to compute the liner datatype
        /// For displacements, the solid displacements are needed.  The derivation of the liner displacements
        /// of particular interest as they are displayed since the geometry can deform significantly.
        /// </summary>
        /// <param name="linerDataType"></param>
        /// <param name="solidDataTypes"></param>
        public static void addRequiredSolidTypes(LINER_DATA_TYPES linerDataType, HashSet<ulong> solidDataTypes)
        {
            // Force and moment types add nothing, while total and normal displacement add all
            // three solid displacement components. The set absorbs duplicates, so calls for
            // several liner types collect each solid type once.
            switch (linerDataType)
            {
                case LINER_DATA_TYPES.DISPLACEMENT_X:
                    solidDataTypes.Add(Convert.ToUInt64(ResultsSolidsMetaData.SOLID_DATA_TYPES.X_DISP));
                    break;
                case LINER_DATA_TYPES.DISPLACEMENT_Y:
                    solidDataTypes.Add(Convert.ToUInt64(ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_DISP));
                    break;
                case LINER_DATA_TYPES.DISPLACEMENT_Z:
                    solidDataTypes.Add(Convert.ToUInt64(ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_DISP));
                    break;
                case LINER_DATA_TYPES.DISPLACEMENT_TOTAL:
                case LINER_DATA_TYPES.DISPLACEMENT_NORMAL:
                    solidDataTypes.Add(Convert.ToUInt64(ResultsSolidsMetaData.SOLID_DATA_TYPES.X_DISP));
                    solidDataTypes.Add(Convert.ToUInt64(ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_DISP));
                    solidDataTypes.Add(Convert.ToUInt64(ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_DISP));
                    break;
            }
        }

        /// <summary>
        /// Joins the results folder name, the plate file prefix, a hyphen, the stage or SRF text
        /// and the ".rs3results" extension, in that order, into one path string.
        /// </summary>
        public static string getResultsLinersFilename(string baseFilename, Stage stage, SRFValue srf, IStagedProject stageSource, IReadOnlyDictionary<SRFValue, int> srfSource)
        {
            string ret = Results.getResultsFolderName(baseFilename) + Results.RESULTS_FILE_PREFIXES[(int)Results.FileTypes.PLATES];
            ret += "-" + Results.getResultsFilenameStageText(stage, srf, stageSource, srfSource);
            ret += ".rs3results";

            return ret;
        }
    }
}
