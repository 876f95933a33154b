/*
 * Keeps the mesh-side description of beams, piles and poles needed to show their results. It
 * groups incoming elements into sections by install and remove stage, keeps element lookups by ID,
 * and maps result data type codes to names, units, icons and file names. storeBFPs is the entry
 * point. It rebuilds every collection from scratch, storing piles and poles first and beams
 * second, then indexes beam, interface and end-spring elements by ID; if any input element is
 * unusable, everything is cleared again and the fields are left null. Pile/pole sections are
 * sorted along their direction, and every identifier carries its section's final list index, which
 * the stage filters use to find the section again. A range cache keyed by data type is kept apart
 * and survives clearMeshEntities.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using LORRAVIA;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RS3
{
    /// <summary>
    /// Instance state is the set of collections filled by storeBFPs plus the range cache. The
    /// nested types and static helpers describe identifiers, elements and data type codes, and they
    /// need no instance.
    /// </summary>
    public class ResultsBeamsForepolesPilesMetaData
    {
        #region Consts

        /// <summary>
        /// 16 - 9 = 7: the interface codes below the total rock displacement value. This is the
        /// same count as the entries of BEAM_INTERFACE_FILE_RESULTS_ORDER.
        /// </summary>
        public const int TOTAL_BEAM_INTERFACE_NONCOMPUTED_TYPES = (int)BFP_DATA_TYPES.INTERFACE_NONCOMPUTED_TYPES_FLAG - (int)BFP_DATA_TYPES.TOTAL_BEAM_ONLY_TYPES;
        /// <summary>
        /// 17 - 9 = 8: every interface code, including the total rock displacement value 16.
        /// </summary>
        public const int TOTAL_BEAM_INTERFACE_DATA_TYPES = (int)BFP_DATA_TYPES.TOTAL_BEAM_AND_INTERFACE_TYPES - (int)BFP_DATA_TYPES.TOTAL_BEAM_ONLY_TYPES;
        /// <summary>
        /// Eight beam codes in the sequence 0..7. The fourth entry is value 3, which the enum also
        /// names BEAM_AXIAL_FORCE_X. The beam total displacement 8 is not listed.
        /// </summary>
        public static readonly BFP_DATA_TYPES[] BEAM_FILE_RESULTS_ORDER = new BFP_DATA_TYPES[]
        {
            BFP_DATA_TYPES.BEAM_DISPLACEMENT_X,
            BFP_DATA_TYPES.BEAM_DISPLACEMENT_Y,
            BFP_DATA_TYPES.BEAM_DISPLACEMENT_Z,
            BFP_DATA_TYPES.TOTAL_BEAM_NODE_TYPES,
            BFP_DATA_TYPES.BEAM_SHEAR_FORCE_Y,
            BFP_DATA_TYPES.BEAM_SHEAR_FORCE_Z,
            BFP_DATA_TYPES.BEAM_MOMENT_Y,
            BFP_DATA_TYPES.BEAM_MOMENT_Z,
        };
        /// <summary>
        /// Seven interface codes, 9..15. The first entry is value 9, which the enum also names
        /// INTERFACE_SHEAR_FORCE. The total rock displacement 16 is not listed.
        /// </summary>
        public static readonly BFP_DATA_TYPES[] BEAM_INTERFACE_FILE_RESULTS_ORDER = new BFP_DATA_TYPES[]
        {
            BFP_DATA_TYPES.TOTAL_BEAM_ONLY_TYPES,
            BFP_DATA_TYPES.INTERFACE_NORMAL_FORCE_X,
            BFP_DATA_TYPES.INTERFACE_NORMAL_FORCE_Y,
            BFP_DATA_TYPES.INTERFACE_CONFINING_STRESS,
            BFP_DATA_TYPES.INTERFACE_ROCK_DISP_X,
            BFP_DATA_TYPES.INTERFACE_ROCK_DISP_Y,
            BFP_DATA_TYPES.INTERFACE_ROCK_DISP_Z,
        };
        /// <summary>
        /// Lists each of the 17 values 0..16 exactly once. Beam total displacement (8) follows the
        /// three beam components, and the rock displacements 13..16 come before the interface
        /// forces 9..12. getAllDisplayedBFPDataTypes returns this order.
        /// </summary>
        public static readonly BFP_DATA_TYPES[] BFP_DISPLAY_ORDER = new BFP_DATA_TYPES[]
        {
            BFP_DATA_TYPES.BEAM_DISPLACEMENT_X,
            BFP_DATA_TYPES.BEAM_DISPLACEMENT_Y,
            BFP_DATA_TYPES.BEAM_DISPLACEMENT_Z,
            BFP_DATA_TYPES.TOTAL_BEAM_NONCOMPUTED_TYPES,
            BFP_DATA_TYPES.TOTAL_BEAM_NODE_TYPES,
            BFP_DATA_TYPES.BEAM_SHEAR_FORCE_Y,
            BFP_DATA_TYPES.BEAM_SHEAR_FORCE_Z,
            BFP_DATA_TYPES.BEAM_MOMENT_Y,
            BFP_DATA_TYPES.BEAM_MOMENT_Z,
            BFP_DATA_TYPES.INTERFACE_ROCK_DISP_X,
            BFP_DATA_TYPES.INTERFACE_ROCK_DISP_Y,
            BFP_DATA_TYPES.INTERFACE_ROCK_DISP_Z,
            BFP_DATA_TYPES.INTERFACE_NONCOMPUTED_TYPES_FLAG,
            BFP_DATA_TYPES.TOTAL_BEAM_ONLY_TYPES,
            BFP_DATA_TYPES.INTERFACE_NORMAL_FORCE_X,
            BFP_DATA_TYPES.INTERFACE_NORMAL_FORCE_Y,
            BFP_DATA_TYPES.INTERFACE_CONFINING_STRESS
        };

        /// <summary>
        /// Kind reported by getModelBFPType. NUM_TYPES is also the result when the applied property
        /// is neither beam data nor pile/pole data.
        /// </summary>
        public enum BFP_TYPE
        {
            STANDALONE_BEAM,
            FORE_POLE,
            PILE,
            NUM_TYPES
        }

        /// <summary>
        /// Values 0..16 are result data types and 17 is their count. Several count-like members
        /// share a value with a real type (3, 8, 9 and 16). A switch cannot repeat a value, so the
        /// case labels in this class use the count-like name to mean that type.
        /// </summary>
        public enum BFP_DATA_TYPES
        {
            BEAM_DISPLACEMENT_X = 0,
            BEAM_DISPLACEMENT_Y = 1,
            BEAM_DISPLACEMENT_Z = 2,
            /// <summary>
            /// Also the number of node data types: only values below 3 pass
            /// getIsPredefinedBFPDataTypeANodeType.
            /// </summary>
            TOTAL_BEAM_NODE_TYPES = 3,
            BEAM_AXIAL_FORCE_X = TOTAL_BEAM_NODE_TYPES,
            BEAM_SHEAR_FORCE_Y = 4,
            BEAM_SHEAR_FORCE_Z = 5,
            BEAM_MOMENT_Y = 6,
            BEAM_MOMENT_Z = 7,
            TOTAL_BEAM_NONCOMPUTED_TYPES = 8,
            BEAM_DISPLACEMENT_TOTAL = TOTAL_BEAM_NONCOMPUTED_TYPES,
            /// <summary>
            /// Also the first interface value: getIsPredefinedBFPDataTypeAnInterfaceType treats 9
            /// and above as interface types.
            /// </summary>
            TOTAL_BEAM_ONLY_TYPES = 9,
            INTERFACE_SHEAR_FORCE = TOTAL_BEAM_ONLY_TYPES,
            INTERFACE_NORMAL_FORCE_X = 10,
            INTERFACE_NORMAL_FORCE_Y = 11,
            INTERFACE_CONFINING_STRESS = 12,
            INTERFACE_ROCK_DISP_X = 13,
            INTERFACE_ROCK_DISP_Y = 14,
            INTERFACE_ROCK_DISP_Z = 15,
            INTERFACE_NONCOMPUTED_TYPES_FLAG = 16,
            INTERFACE_ROCK_DISPLACEMENT_TOTAL = INTERFACE_NONCOMPUTED_TYPES_FLAG,
            /// <summary>
            /// Number of data codes. bfpDataTypeToName returns null for any code at or above 17.
            /// </summary>
            TOTAL_BEAM_AND_INTERFACE_TYPES = 17
        }

        public enum BFPSectionElementNodeType
        {
            FIRST,
            LAST,
            MIDSIDE,
            NUM_TYPES
        }

        /// <summary>
        /// These members serve as bit positions for BFPGaussPointFailureCombinations: SHEAR is bit
        /// 0 and TENSION is bit 1.
        /// </summary>
        public enum BFPGaussPointFailureType
        {
            SHEAR,
            TENSION,
            COMPRESSION,
            NUM_TYPES
        }

        /// <summary>
        /// The shifts give SHEAR = 1 and TENSION = 2, and their union TENSION_SHEAR = 3.
        /// COMPRESSION is set to 5 directly. Value 4 has no name, so getFailureTypeString returns
        /// null for it.
        /// </summary>
        public enum BFPGaussPointFailureCombinations
        {
            NONE = 0,
            SHEAR = 1 << (int)BFPGaussPointFailureType.SHEAR,
            TENSION = 1 << (int)BFPGaussPointFailureType.TENSION,
            TENSION_SHEAR = TENSION | SHEAR,
            COMPRESSION = 5,
            NUM_COMBINATIONS = 6
        }

        #endregion

        /// <summary>
        /// The Tuple base gives value equality and hashing on (string, index), so separately built
        /// identifiers match as HashSet and dictionary keys. Item1 is looked up in the project
        /// geometry graph. Item2 indexes the start and end location lists of a pile/pole node.
        /// </summary>
        public class BFPIdentifier : Tuple<string, int>
        {
            public BFPIdentifier(string id, int indexIntoPattern) : base(id, indexIntoPattern) { }
        }

        /// <summary>
        /// Adds the section index as Item3. The storing code first uses -1 and replaces it once the
        /// sections are numbered.
        /// </summary>
        public class BFPSectionIdentifier : Tuple<string, int, int>
        {
            public BFPSectionIdentifier(string id, int indexIntoPattern, int indexIntoSection) : base(id, indexIntoPattern, indexIntoSection) { }
            public BFPSectionIdentifier(BFPIdentifier bfpID, int indexIntoSection) : this(bfpID.Item1, bfpID.Item2, indexIntoSection) { }
            /// <summary>
            /// Drops the section index so the section can be found again through _modelBFPSections.
            /// </summary>
            public BFPIdentifier getBFPIdentifier()
            {
                return new BFPIdentifier(this.Item1, this.Item2);
            }
        }

        /// <summary>
        /// One node in an ordered walk along a beam or pile. It links to the elements before and
        /// after it and records whether each element's stored node order runs the same way as the
        /// walk.
        /// </summary>
        public class NodeInSortedBFP
        {
            public enum DirectionInBeam
            {
                SAME,
                OPPOSITE,
                NONE
            }

            /// <summary>
            /// A custom delegate is needed because the built-in Action types cannot take ref
            /// parameters. reverse uses it to swap fields in place.
            /// </summary>
            private delegate void Action2Ref<T>(ref T t0, ref T t1);

            /// <summary>
            /// Starts unlinked, with all directions NONE. Callers fill in the beam and interface
            /// links after construction.
            /// </summary>
            public NodeInSortedBFP(int nID)
            {
                nodeID = nID;
                prevBeam = null;
                directionInPrevBeam = DirectionInBeam.NONE;
                nextBeam = null;
                directionInNextBeam = DirectionInBeam.NONE;
                prevInterface = null;
                thisInterface = null;
                nextInterface = null;
            }

            /// <summary>
            /// This is the key in NodeInSortedBFPCollection, so it stays fixed after construction.
            /// </summary>
            public int nodeID { get; private set; }
            /// <summary>
            /// The links are plain fields, so reverse can pass them by ref. Null means there is no
            /// element on that side.
            /// </summary>
            public BFPSectionElement prevBeam;
            /// <summary>
            /// SAME means walking forward moves from the element's Item1 node towards its Item2
            /// node. OPPOSITE means the reverse, and NONE means no element is linked.
            /// </summary>
            public DirectionInBeam directionInPrevBeam;
            public BFPSectionElement nextBeam;
            public DirectionInBeam directionInNextBeam;
            public BFPSectionElement prevInterface;
            /// <summary>
            /// The interface element at this node. reverse leaves it in place while it swaps the
            /// prev and next interfaces.
            /// </summary>
            public BFPSectionElement thisInterface;
            public BFPSectionElement nextInterface;

            /// <summary>
            /// Finds the following node from nextBeam's install-stage node IDs, then looks that ID
            /// up in otherNodes. nextBeam is dereferenced on every path, so it must be set before
            /// the call. Returns null when the ID is -1 or is not in otherNodes.
            /// </summary>
            public NodeInSortedBFP getNextNode(NodeInSortedBFPCollection otherNodes)
            {
                NodeInSortedBFP nextNode = null;
                int nextNodeID = -1;
                // Different elements on the two sides (or nothing before) make this node an
                // element end. The next node is then the midside if the element has one, otherwise
                // the far end. For example, nextBeam IDs (10, 12, 11) give 11, while (10, 12, -1)
                // with SAME give 12.
                if (prevBeam != nextBeam)
                {
                    if (nextBeam.nodeIDsInInstallStage.nodeIDs.Item3 == -1)
                    {
                        if (directionInNextBeam == DirectionInBeam.SAME)
                        {
                            nextNodeID = nextBeam.nodeIDsInInstallStage.nodeIDs.Item2;
                        }
                        else
                        {
                            nextNodeID = nextBeam.nodeIDsInInstallStage.nodeIDs.Item1;
                        }
                    }
                    else
                    {
                        nextNodeID = nextBeam.nodeIDsInInstallStage.nodeIDs.Item3;
                    }
                }
                else if (directionInNextBeam == DirectionInBeam.SAME)
                {
                    // The same element on both sides makes this node that element's midside. The
                    // next node is the end the direction points to: with IDs (10, 12, 11) and
                    // SAME, node 11 leads to 12.
                    nextNodeID = nextBeam.nodeIDsInInstallStage.nodeIDs.Item2;
                }
                else
                {
                    nextNodeID = nextBeam.nodeIDsInInstallStage.nodeIDs.Item1;
                }
                // An ID of -1, or one absent from otherNodes, ends the walk with null.
                if (nextNodeID != -1 && otherNodes.Contains(nextNodeID))
                {
                    nextNode = otherNodes[nextNodeID];
                }

                return nextNode;
            }

            /// <summary>
            /// Turns a walk around in place. Each node's prev and next beams and interfaces trade
            /// places, and each direction flips because the walk now crosses its element the other
            /// way. The list order is reversed last.
            /// </summary>
            public static void reverse(List<NodeInSortedBFP> nodes)
            {
                Action2Ref<BFPSectionElement> swap = (ref BFPSectionElement e0, ref BFPSectionElement e1) => { BFPSectionElement eTmp = e0; e0 = e1; e1 = eTmp; };
                // NONE stays NONE; only SAME and OPPOSITE swap.
                Func<DirectionInBeam, DirectionInBeam> reverseDirection = (DirectionInBeam dir) =>
                {
                    DirectionInBeam reversedDir = DirectionInBeam.NONE;
                    switch (dir)
                    {
                        case DirectionInBeam.SAME:
                            reversedDir = DirectionInBeam.OPPOSITE;
                            break;
                        case DirectionInBeam.OPPOSITE:
                            reversedDir = DirectionInBeam.SAME;
                            break;
                        case DirectionInBeam.NONE:
                            reversedDir = DirectionInBeam.NONE;
                            break;
                    }
                    return reversedDir;
                };

                foreach (NodeInSortedBFP node in nodes)
                {
                    // Each direction moves with its element and flips. For example, prevBeam A
                    // with SAME and nextBeam B with OPPOSITE become prevBeam B with SAME and
                    // nextBeam A with OPPOSITE.
                    swap(ref node.prevBeam, ref node.nextBeam);
                    // Saved first because the next line overwrites directionInNextBeam before
                    // directionInPrevBeam is derived from its old value.
                    DirectionInBeam oldDirectionInNextBeam = node.directionInNextBeam;
                    node.directionInNextBeam = reverseDirection(node.directionInPrevBeam);
                    node.directionInPrevBeam = reverseDirection(oldDirectionInNextBeam);
                    swap(ref node.prevInterface, ref node.nextInterface);
                }

                // The loop changed only each node's links; this reorders the nodes themselves so
                // the walk starts from the former last node.
                nodes.Reverse();
            }
        }

        /// <summary>
        /// Walk nodes keyed by node ID. Adding two nodes with the same ID throws, as
        /// KeyedCollection does for duplicate keys.
        /// </summary>
        public class NodeInSortedBFPCollection : KeyedCollection<int, NodeInSortedBFP>
        {
            protected override int GetKeyForItem(NodeInSortedBFP item)
            {
                return item.nodeID;
            }
        }

        /// <summary>
        /// A run of elements of one beam or pile that share an install and remove stage.
        /// </summary>
        public class BFPSection
        {
            /// <summary>
            /// Item3 is the section's index in its _modelBFPSections list once numbering has run;
            /// before that it is -1.
            /// </summary>
            public BFPSectionIdentifier sectionID;
            public Tuple<Stage /*install*/, Stage /*remove*/> duration;
            public List<BFPSectionElement> elements;
            /// <summary>
            /// Stays null until the section receives an interface or end-spring element, and beam
            /// sections never do. Readers therefore check for null.
            /// </summary>
            public List<BFPSectionElement> interfaceElements;
            /// <summary>
            /// Single slot: a later zero-length interface element for the same section replaces an
            /// earlier one.
            /// </summary>
            public BFPSectionElement endSpringElement;
        }

        /// <summary>
        /// Beam sections keyed by their (install, remove) pair, so storeBeams puts every element
        /// with the same pair into one section.
        /// </summary>
        public class BFPSectionCollectionByDuration : KeyedCollection<Tuple<Stage, Stage>, BFPSection>
        {
            protected override Tuple<Stage, Stage> GetKeyForItem(BFPSection item)
            {
                return item.duration;
            }
        }

        /// <summary>
        /// Item4 is the element ID and the key of BFPSectionElementCollectionByID. Item1..Item3
        /// locate the owning section.
        /// </summary>
        public class BFPSectionElementIdentifier : Tuple<string, int, int, int>
        {
            public BFPSectionElementIdentifier(string id, int indexIntoPattern, int indexIntoSection, int elementID) : base(id, indexIntoPattern, indexIntoSection, elementID) { }
            public BFPSectionElementIdentifier(BFPSectionIdentifier bfpSectionID, int elementID) : this(bfpSectionID.Item1, bfpSectionID.Item2, bfpSectionID.Item3, elementID) { }
            public BFPIdentifier getBFPIdentifier()
            {
                return new BFPIdentifier(this.Item1, this.Item2);
            }
        }

        /// <summary>
        /// One beam, interface or end-spring element, with its node positions and its node IDs per
        /// stage.
        /// </summary>
        public class BFPSectionElement
        {
            public enum TYPE { BEAM, INTERFACE, END_SPRING, NUM_TYPES }
            /// <summary>
            /// NUM_TYPES until the storing code sets the real kind.
            /// </summary>
            public TYPE type = TYPE.NUM_TYPES;
            public BFPSectionElementIdentifier elementID;
            public ResultsElementStaging<NodeIDsForStage> nodeStaging;
            /// <summary>
            /// Reads through nodeStaging, so nodeStaging must be assigned before this is used.
            /// </summary>
            public NodeIDsForStage nodeIDsInInstallStage
            {
                get
                {
                    return nodeStaging.nodeIDsInInstallStage;
                }
            }
            /// <summary>
            /// Item1 and Item2 are the end points and Item3 is the midside point. Unused slots are
            /// null; a single-node end spring, for example, has only Item1.
            /// </summary>
            public Tuple<Point3D, Point3D, Point3D> nodeLocations;
            /// <summary>
            /// Set only by storeBeams; pile/pole elements leave it null.
            /// </summary>
            public Vector3D surfaceNormal;

            /// <summary>
            /// Node IDs that hold from one stage on. An element can own several of these, keyed by
            /// stage in nodeStaging.stagedNodeIDs.
            /// </summary>
            public class NodeIDsForStage : INodesInStage
            {
                /// <summary>
                /// The getters run in order along the element: slot 0 gives the first node (Item1),
                /// slot 1 the midside node (Item3, or -1) and slot 2 the second end node (Item2).
                /// They are not indexed by BFPSectionElementNodeType, whose LAST is 1.
                /// </summary>
                public static Func<Tuple<int, int, int>, int>[] nodeIDGetters = new Func<Tuple<int, int, int>, int>[]
                {
                    (Tuple<int, int, int> nIDs) => nIDs.Item1,
                    (Tuple<int, int, int> nIDs) => nIDs.Item3,
                    (Tuple<int, int, int> nIDs) => nIDs.Item2
                };

                /// <summary>
                /// Each ID is one higher than the input element's node ID. Item3 is -1 when there
                /// is no midside node, and Item2 is also -1 for single-node interface elements.
                /// </summary>
                public Tuple<int, int, int> nodeIDs;

                /// <summary>
                /// Slot 0, 1 or 2, in nodeIDGetters order. Any other index throws
                /// IndexOutOfRangeException.
                /// </summary>
                public int getNodeAt(int index)
                {
                    return nodeIDGetters[index](this.nodeIDs);
                }
            }
        };

        /// <summary>
        /// Adding two elements with the same Item4 throws, so element IDs must be unique within
        /// each of the three lookups storeBFPs builds.
        /// </summary>
        public class BFPSectionElementCollectionByID : KeyedCollection<int, BFPSectionElement>
        {
            protected override int GetKeyForItem(BFPSectionElement item)
            {
                return item.elementID.Item4;
            }
        }

        /// <summary>
        /// Gives access to the project used for geometry lookups, stage order and stage comparers.
        /// </summary>
        public ResultsCache CachedResults { get; private set; }

        /// <summary>
        /// Every beam and pile/pole identifier seen so far. Null until storeBFPs runs, and null
        /// again after a failed store or clearMeshEntities.
        /// </summary>
        HashSet<BFPIdentifier> _modelBFPIDs;
        /// <summary>
        /// Sections per identifier in their final order. A section's position here equals Item3 of
        /// its identifier.
        /// </summary>
        Dictionary<BFPIdentifier, List<BFPSection>> _modelBFPSections;
        /// <summary>
        /// Beam and pile/pole elements keyed by element ID. Interfaces and end springs have their
        /// own lookups below.
        /// </summary>
        BFPSectionElementCollectionByID _elementIDs;
        BFPSectionElementCollectionByID _interfaceElementIDs;
        BFPSectionElementCollectionByID _endSpringElementIDs;

        /// <summary>
        /// Maps a data type code to (min, max, readiness). Created once in the constructor and left
        /// untouched by clearMeshEntities.
        /// </summary>
        Dictionary<ulong, Tuple<double, double, Results.RangeReadiness>> _modelBFPRanges;

        #region Construction

        /// <summary>
        /// The mesh collections stay null until storeBFPs fills them.
        /// </summary>
        public ResultsBeamsForepolesPilesMetaData(ResultsCache cache)
        {
            CachedResults = cache;

            _modelBFPRanges = new Dictionary<ulong, Tuple<double, double, Results.RangeReadiness>>();
        }

        #endregion

        #region Entities

        /// <summary>
        /// Drops all mesh state but keeps the range cache. Afterwards getNumBFPs returns 0, and the
        /// lookups that do not check for null need storeBFPs to run again.
        /// </summary>
        public void clearMeshEntities()
        {
            _modelBFPIDs = null;
            _modelBFPSections = null;
            _elementIDs = null;
            _interfaceElementIDs = null;
            _endSpringElementIDs = null;
        }

        /// <summary>
        /// Counts beam and pile/pole identifiers together. Returns 0 whenever the mesh state is
        /// cleared.
        /// </summary>
        public int getNumBFPs()
        {
            int numBFPs = 0;
            if (_modelBFPIDs != null)
            {
                numBFPs = _modelBFPIDs.Count;
            }
            return numBFPs;
        }

        /// <summary>
        /// Resolves Item1 in the geometry graph. Only a boundary application node yields data,
        /// taken from its parent applicator's property; any other node gives null. The cast of
        /// ParentOperation throws if that parent is not a PropertyApplicatorNode.
        /// </summary>
        public PropertyData getModelBFPData(BFPIdentifier bfpID)
        {
            PropertyData appliedPropertyData = null;

            CAD3DNode node = CachedResults.Project.GeomGraph.getNodeFromID(bfpID.Item1);
            if (node is BoundaryApplicationGeometryNode)
            {
                appliedPropertyData = ((PropertyApplicatorNode)((BoundaryApplicationGeometryNode)node).ParentOperation).AppliedProperty;
            }

            return appliedPropertyData;
        }

        /// <summary>
        /// NUM_TYPES covers a null or unrecognised property. Pile versus pole is decided by the
        /// IsPile flag of PFPData.
        /// </summary>
        public BFP_TYPE getModelBFPType(BFPIdentifier bfpID)
        {
            BFP_TYPE bfpType = BFP_TYPE.NUM_TYPES;
            PropertyData bfpData = getModelBFPData(bfpID);
            if (bfpData is BeamData)
            {
                bfpType = BFP_TYPE.STANDALONE_BEAM;
            }
            else if (bfpData is PFPData)
            {
                if (((PFPData)bfpData).IsPile)
                {
                    bfpType = BFP_TYPE.PILE;
                }
                else
                {
                    bfpType = BFP_TYPE.FORE_POLE;
                }
            }
            return bfpType;
        }

        /// <summary>
        /// True only for PFPData; beam data, null and anything else give false.
        /// </summary>
        public bool getModelBFPGrouped(BFPIdentifier bfpID)
        {
            bool bfpGrouped = false;
            PropertyData bfpData = getModelBFPData(bfpID);
            if (bfpData is BeamData)
            {
                bfpGrouped = false;
            }
            else if (bfpData is PFPData)
            {
                bfpGrouped = true;
            }
            return bfpGrouped;
        }

        /// <summary>
        /// Null unless Item1 resolves to a PFPGeometryNode. Item2 picks the member of that node's
        /// pattern.
        /// </summary>
        public Vector3D getModelPFPDirection(BFPIdentifier bfpID)
        {
            Vector3D direction = null;
            PFPGeometryNode pfpNode = CachedResults.Project.GeomGraph.getNodeFromID(bfpID.Item1) as PFPGeometryNode;
            if (pfpNode != null)
            {
                direction = pfpNode.getPFPDirection(bfpID.Item2);
            }
            return direction;
        }

        /// <summary>
        /// Beam geometry gives one segment per sub-entity piece, from the first to the last vertex
        /// of its path, so inner vertices are dropped. Pile/pole geometry gives exactly one segment
        /// at Item2. Any other node gives null.
        /// </summary>
        public List<Tuple<Point3D, Point3D>> getModelBFPSegments(BFPIdentifier bfpID)
        {
            List<Tuple<Point3D, Point3D>> segments = null;
            CAD3DNode node = CachedResults.Project.GeomGraph.getNodeFromID(bfpID.Item1);
            if (node is BeamGeometryNode)
            {
                segments = new List<Tuple<Point3D, Point3D>>();
                BeamOperationNode bfpOpNode = (BeamOperationNode)((BeamGeometryNode)node).ParentOperation;
                foreach (var subEntity in bfpOpNode.SubEntityPieces)
                {
                    // The cast requires each piece to be a LinearPath and throws otherwise.
                    LinearPath line = (LinearPath)subEntity.Entity;
                    Point3D p0 = line.Vertices.First();
                    Point3D p1 = line.Vertices.Last();
                    segments.Add(Tuple.Create(p0, p1));
                }
            }
            else if (node is PFPGeometryNode)
            {
                segments = new List<Tuple<Point3D, Point3D>>();
                PFPGeometryNode pfpNode = (PFPGeometryNode)node;
                Point3D p0 = pfpNode.StartLocations[bfpID.Item2];
                Point3D p1 = pfpNode.EndLocations[bfpID.Item2];
                segments.Add(Tuple.Create(p0, p1));
            }
            return segments;
        }

        /// <summary>
        /// Flattens every identifier's sections into a new list, in dictionary enumeration order.
        /// Returns an empty list rather than null when nothing is stored.
        /// </summary>
        public IReadOnlyList<BFPSection> GetBFPSections()
        {
            List<BFPSection> sections = new List<BFPSection>();
            if (_modelBFPSections == null || LORRAVIA.CollectionUtil.Empty(_modelBFPSections))
            {
                return sections;
            }
            foreach (var kvp in _modelBFPSections)
            {
                sections.AddRange(kvp.Value);
            }
            return sections;
        }

        /// <summary>
        /// Rebuilds all mesh state. Piles and poles are stored before beams, and beams only if that
        /// step succeeds. The three element lookups are built only when both steps succeed;
        /// otherwise everything is cleared.
        /// </summary>
        public void storeBFPs(IReadOnlyDictionary<string, IList<BeamElement>> beamUIDToBeams, IReadOnlyDictionary<string, IList<IPFPElement>> pfpUIDToPFPs)
        {
            clearMeshEntities();
            // Both store steps add to these shared collections, so they must exist before either
            // step runs.
            _modelBFPIDs = new HashSet<BFPIdentifier>();
            _modelBFPSections = new Dictionary<BFPIdentifier, List<BFPSection>>();

            bool refreshedModel = false;
            var haveData = storeForepolesPiles(pfpUIDToPFPs);
            if (haveData)
            {
                refreshedModel = storeBeams(beamUIDToBeams);
            }

            // store element IDs
            if (haveData && refreshedModel)
            {
                // Element, interface and end-spring entries go to separate lookups. The same ID
                // can therefore appear once in each without a duplicate-key exception, though not
                // twice in one.
                _elementIDs = new BFPSectionElementCollectionByID();
                _interfaceElementIDs = new BFPSectionElementCollectionByID();
                _endSpringElementIDs = new BFPSectionElementCollectionByID();
                foreach (var kvp in _modelBFPSections)
                {
                    foreach (BFPSection section in kvp.Value)
                    {
                        foreach (BFPSectionElement bfpEl in section.elements)
                        {
                            _elementIDs.Add(bfpEl);
                        }
                        if (section.interfaceElements != null)
                        {
                            foreach (BFPSectionElement bfpEl in section.interfaceElements)
                            {
                                _interfaceElementIDs.Add(bfpEl);
                            }
                        }
                        if (section.endSpringElement != null)
                        {
                            _endSpringElementIDs.Add(section.endSpringElement);
                        }
                    }
                }
            }
            else
            {
                // Discards any partially filled state from a failed step, so callers never see
                // half-built sections.
                clearMeshEntities();
            }
        }

        /// <summary>
        /// Groups pile/pole elements into sections per identifier, then sorts and numbers those
        /// sections. Returns false as soon as an element has eID -1 or an identifier fails
        /// getIsValidForepolePileID, leaving partial state for storeBFPs to clear. Empty input
        /// returns true.
        /// </summary>
        private bool storeForepolesPiles(IReadOnlyDictionary<string, IList<IPFPElement>> pfpUIDToPFPs)
        {
            // A working copy of each identifier's sections as a linked list, searched newest first
            // while grouping. The same section objects are also in _modelBFPSections, which is
            // what gets sorted.
            var structureNodeIDToPFPNodes = new Dictionary<BFPIdentifier, LinkedList<BFPSection>>();
            // create all beam sections
            foreach (var kvp in pfpUIDToPFPs)
            {
                foreach (IPFPElement pfp in kvp.Value)
                {
                    if (pfp.eID == -1)
                    {
                        return false;
                    }
                    // Connection elements are not stored in any section.
                    if (pfp is PFPConnectionElement)
                    {
                        // Skip
                        continue;
                    }

                    BFPIdentifier bfpID = new BFPIdentifier(kvp.Key, pfp.pID);
                    if (!this.getIsValidForepolePileID(bfpID))
                    {
                        return false;
                    }

                    LinkedList<BFPSection> bfpSections = null;
                    // HashSet.Add returns true only the first time an identifier is seen, so each
                    // identifier gets its lists created once.
                    if (_modelBFPIDs.Add(bfpID))
                    {
                        _modelBFPSections.Add(bfpID, new List<BFPSection>());
                        bfpSections = new LinkedList<BFPSection>();
                        structureNodeIDToPFPNodes.Add(bfpID, bfpSections);
                    }
                    else
                    {
                        bfpSections = structureNodeIDToPFPNodes[bfpID];
                    }

                    var newDuration = Tuple.Create(pfp.install_stage, pfp.remove_stage);
                    BFPSection existingSection = null;
                    if (bfpSections.Any())
                    {
                        // Walks from the newest section back to the oldest, so an element joins
                        // the latest matching section.
                        for (LinkedListNode<BFPSection> bfpSectionNode = bfpSections.Last; bfpSectionNode != null; bfpSectionNode = bfpSectionNode.Previous)
                        {
                            // The stages are compared one by one with ==, not through the tuple.
                            if (bfpSectionNode.Value.duration.Item1 == pfp.install_stage && bfpSectionNode.Value.duration.Item2 == pfp.remove_stage)
                            {
                                if (pfp is PFPElement)
                                {
                                    // check that ths pile/pole element is contiguous with the one seen previously
                                    if (bfpSectionNode.Value.elements.Any())
                                    {
                                        // Contiguity check: the last collected element's second
                                        // end must equal this element's first node after the same
                                        // +1 shift. For example, a stored end of 8 matches input
                                        // first node 7, but input 11 (shifted to 12) does not.
                                        BFPSectionElement lastCollectedPFP = bfpSectionNode.Value.elements.Last();
                                        int ourFirstNID = pfp.nIDs[0] + 1;
                                        // A mismatch ends the whole search, so older sections with
                                        // the same stages are not tried and a new section starts.
                                        if (lastCollectedPFP.nodeIDsInInstallStage.nodeIDs.Item2 != ourFirstNID)
                                        {
                                            break; // Need different BFPSection for disconnected piles
                                        }
                                    }
                                    // A matching section that has no elements yet accepts the
                                    // element without the check.
                                    existingSection = bfpSectionNode.Value;
                                    break; // from for
                                }
                                else if (pfp is PFPInterfaceElement pfpie)
                                {
                                    // look for a bfpSectionNode with an element with the desired pfp_element_eID
                                    if (bfpSectionNode.Value.elements.Any(e =>
                                        {
                                            // An interface element joins the section holding its
                                            // beam element, matched by that element's eID plus
                                            // one. That beam element must already be stored, so it
                                            // has to come earlier in the input; otherwise the
                                            // interface starts a new section. The search moves on
                                            // to older sections when no match is found.
                                            return e.elementID.Item4 == pfpie.pfp_element_eID + 1;
                                        }))
                                    {
                                        existingSection = bfpSectionNode.Value;
                                        break; // from for
                                    }
                                }
                            }
                        }
                    }
                    BFPSection newSection;
                    if (existingSection != null)
                    {
                        newSection = existingSection;
                    }
                    else
                    {
                        // New sections start with section index -1; the sorting pass below assigns
                        // the real index.
                        newSection = new BFPSection();
                        newSection.sectionID = new BFPSectionIdentifier(bfpID, -1);
                        newSection.duration = newDuration;
                        newSection.elements = new List<BFPSectionElement>();
                        bfpSections.AddLast(newSection);
                        _modelBFPSections[bfpID].Add(newSection);
                    }

                    BFPSectionElement newBFPElement = null;

                    if (pfp is PFPElement asPFPElement)
                    {
                        // Element and node IDs are stored one higher than the input, so eID 41 is
                        // stored as 42.
                        int newBFPElementID = asPFPElement.eID + 1;
                        newBFPElement = new BFPSectionElement();
                        newSection.elements.Add(newBFPElement);
                        newBFPElement.type = BFPSectionElement.TYPE.BEAM;
                        newBFPElement.elementID = new BFPSectionElementIdentifier(newSection.sectionID, newBFPElementID);
                        newBFPElement.nodeStaging = new ResultsElementStaging<BFPSectionElement.NodeIDsForStage>(pfp.install_stage);
                        // The comparer orders staged node IDs by the project's stage order.
                        newBFPElement.nodeStaging.stagedNodeIDs = new SortedDictionary<Stage, BFPSectionElement.NodeIDsForStage>(new StageComparer(CachedResults.Project));
                        BFPSectionElement.NodeIDsForStage newNIDs = new BFPSectionElement.NodeIDsForStage();

                        // Two nodes means there is no midside; any other count reads three nodes.
                        if (pfp.nodes.Count == 2)
                        {
                            newBFPElement.nodeLocations = Tuple.Create(pfp.nodes[0], pfp.nodes[1], null as Point3D);
                            newNIDs.nodeIDs = Tuple.Create(pfp.nIDs[0] + 1, pfp.nIDs[1] + 1, -1);
                        }
                        else
                        {
                            newBFPElement.nodeLocations = Tuple.Create(pfp.nodes[0], pfp.nodes[1], pfp.nodes[2]);
                            newNIDs.nodeIDs = Tuple.Create(pfp.nIDs[0] + 1, pfp.nIDs[1] + 1, pfp.nIDs[2] + 1);
                        }

                        // A pile/pole element gets a single entry at its install stage, whereas
                        // storeBeams may add an entry per stage.
                        newBFPElement.nodeStaging.stagedNodeIDs.Add(pfp.install_stage, newNIDs);
                    }
                    else if (pfp is PFPInterfaceElement asPFPInterface)
                    {
                        int newBFPElementID = asPFPInterface.eID + 1; // +1 to go from IElement::eID semantics to RFC semantics

                        // Created on first use, so sections without interface or end-spring
                        // elements keep null.
                        if (newSection.interfaceElements == null)
                        {
                            newSection.interfaceElements = new List<BFPSectionElement>();
                        }
                        newBFPElement = new BFPSectionElement();
                        // A zero-length interface element becomes the section's end spring and is
                        // kept out of the interface list.
                        if (asPFPInterface.length == 0)
                        {
                            newSection.endSpringElement = newBFPElement;
                            newBFPElement.type = BFPSectionElement.TYPE.END_SPRING;
                        }
                        else
                        {
                            newSection.interfaceElements.Add(newBFPElement);
                            newBFPElement.type = BFPSectionElement.TYPE.INTERFACE;
                        }
                        newBFPElement.elementID = new BFPSectionElementIdentifier(newSection.sectionID, newBFPElementID);
                        newBFPElement.nodeStaging = new ResultsElementStaging<BFPSectionElement.NodeIDsForStage>(pfp.install_stage);
                        newBFPElement.nodeStaging.stagedNodeIDs = new SortedDictionary<Stage, BFPSectionElement.NodeIDsForStage>(new StageComparer(CachedResults.Project));
                        BFPSectionElement.NodeIDsForStage newNIDs = new BFPSectionElement.NodeIDsForStage();
                        // One node for an end spring, two without a midside, three otherwise.
                        // Missing slots are null for locations and -1 for IDs.
                        if (pfp.nodes.Count == 1)
                        {
                            newBFPElement.nodeLocations = Tuple.Create(pfp.nodes[0], null as Point3D, null as Point3D);
                            newNIDs.nodeIDs = Tuple.Create(pfp.nIDs[0] + 1, -1, -1);
                        }
                        else if (pfp.nodes.Count == 2)
                        {
                            newBFPElement.nodeLocations = Tuple.Create(pfp.nodes[0], pfp.nodes[1], null as Point3D);
                            newNIDs.nodeIDs = Tuple.Create(pfp.nIDs[0] + 1, pfp.nIDs[1] + 1, -1);
                        }
                        else
                        {
                            newBFPElement.nodeLocations = Tuple.Create(pfp.nodes[0], pfp.nodes[1], pfp.nodes[2]);
                            newNIDs.nodeIDs = Tuple.Create(pfp.nIDs[0] + 1, pfp.nIDs[1] + 1, pfp.nIDs[2] + 1);
                        }
                        newBFPElement.nodeStaging.stagedNodeIDs.Add(pfp.install_stage, newNIDs);
                    }
                }
            }

            // sort sections and elements along the dominant direction, update IDs
            foreach (var kvp in structureNodeIDToPFPNodes)
            {
                // The sort axis is the direction component with the largest magnitude, with ties
                // going to X and then to Y. A negative component reverses the order so that
                // elements run along the direction.
                Vector3D direction = this.getModelPFPDirection(kvp.Key);
                Vector3D directionABS = new Vector3D(Math.Abs(direction.X), Math.Abs(direction.Y), Math.Abs(direction.Z));
                Func<BFPSectionElement, double> elementCoordinateGetter;
                Func<BFPSection, double> sectionCoordinateGetter;
                bool reverseCoordinateOrder = false;
                // For example, direction (0.2, -0.9, 0.1) picks Y, and since -0.9 < 0 the larger Y
                // values come first.
                if (directionABS.X >= directionABS.Y && directionABS.X >= directionABS.Z)
                {
                    elementCoordinateGetter = (bse) => { return bse.nodeLocations.Item1.X; };
                    sectionCoordinateGetter = (bs) => { return bs.elements.First().nodeLocations.Item1.X; };
                    reverseCoordinateOrder = direction.X < 0;
                }
                else if (directionABS.Y >= directionABS.X && directionABS.Y >= directionABS.Z)
                {
                    elementCoordinateGetter = (bse) => { return bse.nodeLocations.Item1.Y; };
                    sectionCoordinateGetter = (bs) => { return bs.elements.First().nodeLocations.Item1.Y; };
                    reverseCoordinateOrder = direction.Y < 0;
                }
                else
                {
                    elementCoordinateGetter = (bse) => { return bse.nodeLocations.Item1.Z; };
                    sectionCoordinateGetter = (bs) => { return bs.elements.First().nodeLocations.Item1.Z; };
                    reverseCoordinateOrder = direction.Z < 0;
                }
                // Compares first-node coordinates on the chosen axis. List.Sort is not stable, so
                // elements with equal coordinates can end up in either order.
                Comparison<BFPSectionElement> cmpEls = (BFPSectionElement bse0, BFPSectionElement bse1) =>
                {
                    double c0 = elementCoordinateGetter(bse0);
                    double c1 = elementCoordinateGetter(bse1);
                    int sign;
                    if (reverseCoordinateOrder)
                    {
                        sign = Math.Sign(c1 - c0);
                    }
                    else
                    {
                        sign = Math.Sign(c0 - c1);
                    }
                    return sign;
                };
                // Sections compare by the first node of their first element, so every section
                // needs at least one element.
                Comparison<BFPSection> cmpSections = (BFPSection bs0, BFPSection bs1) =>
                {
                    double c0 = sectionCoordinateGetter(bs0);
                    double c1 = sectionCoordinateGetter(bs1);
                    int sign;
                    if (reverseCoordinateOrder)
                    {
                        sign = Math.Sign(c1 - c0);
                    }
                    else
                    {
                        sign = Math.Sign(c0 - c1);
                    }
                    return sign;
                };

                // sort elements within each section, then the sections
                foreach (BFPSection bfpSection in kvp.Value)
                {
                    // Elements are sorted before the sections because the section comparison reads
                    // each section's first element, which must already be the leading one.
                    bfpSection.elements.Sort(cmpEls);
                    if (bfpSection.interfaceElements != null)
                    {
                        bfpSection.interfaceElements.Sort(cmpEls);
                    }
                }
                List<BFPSection> sortedSections = _modelBFPSections[kvp.Key];
                // Sorting the stored list fixes each section's final index as its position along
                // the direction.
                sortedSections.Sort(cmpSections);

                // update section and element IDs, store BFPSections
                for (int bfpSectionIdx = 0; bfpSectionIdx < sortedSections.Count; bfpSectionIdx++)
                {
                    // Identifiers are immutable tuples, so each section and element gets a new
                    // identifier carrying the final index. The element ID in Item4 is kept.
                    BFPSectionIdentifier bfpSectionID = new BFPSectionIdentifier(kvp.Key, bfpSectionIdx);
                    sortedSections[bfpSectionIdx].sectionID = bfpSectionID;
                    foreach (var bfpEl in sortedSections[bfpSectionIdx].elements)
                    {
                        bfpEl.elementID = new BFPSectionElementIdentifier(bfpSectionID, bfpEl.elementID.Item4);
                    }
                    if (sortedSections[bfpSectionIdx].interfaceElements != null)
                    {
                        foreach (var bfpEl in sortedSections[bfpSectionIdx].interfaceElements)
                        {
                            bfpEl.elementID = new BFPSectionElementIdentifier(bfpSectionID, bfpEl.elementID.Item4);
                        }
                    }
                    if (sortedSections[bfpSectionIdx].endSpringElement != null)
                    {
                        sortedSections[bfpSectionIdx].endSpringElement.elementID = new BFPSectionElementIdentifier(bfpSectionID, sortedSections[bfpSectionIdx].endSpringElement.elementID.Item4);
                    }
                }
            }

            return true;

        }

        /// <summary>
        /// True when Item1 is a pile/pole node whose start and end lists both exist with equal
        /// length, and Item2 lies in [0, count). With 4 locations, for example, indices 0..3 pass
        /// and 4 fails.
        /// </summary>
        private bool getIsValidForepolePileID(BFPIdentifier bfpID)
        {
            bool isValid = false;
            PFPGeometryNode pfpNode = CachedResults.Project.GeomGraph.getNodeFromID(bfpID.Item1) as PFPGeometryNode;
            if (pfpNode != null)
            {
                isValid = pfpNode.StartLocations != null &&
                          pfpNode.EndLocations != null &&
                          pfpNode.StartLocations.Count == pfpNode.EndLocations.Count &&
                          0 <= bfpID.Item2 && bfpID.Item2 < pfpNode.StartLocations.Count;
            }

            return isValid;
        }

        /// <summary>
        /// Groups beam elements into sections by their exact install/remove pair and records each
        /// element's node IDs per stage. Sections are numbered in the order their pair first
        /// appears, with no geometric sort. Returns false as soon as an element has eID -1.
        /// </summary>
        private bool storeBeams(IReadOnlyDictionary<string, IList<BeamElement>> beamUIDToBeams)
        {
            // Maps a node ID through one stage's renumbering table. With no table, or no entry for
            // that ID, the ID passes through unchanged.
            Func<int, IReadOnlyDictionary<int, int>, int> getNID = (int nID, IReadOnlyDictionary<int, int> n2n) =>
                {
                    int mappedNID;
                    if (n2n == null || !n2n.TryGetValue(nID, out mappedNID))
                    {
                        mappedNID = nID;
                    }
                    return mappedNID;
                };

            // Compares all three IDs, so a change in the midside node alone counts as a
            // difference.
            Func<BFPSectionElement.NodeIDsForStage, BFPSectionElement.NodeIDsForStage, bool> nidsAreEqual = (BFPSectionElement.NodeIDsForStage nidsa, BFPSectionElement.NodeIDsForStage nidsb) =>
            {
                return nidsa.nodeIDs.Item1 == nidsb.nodeIDs.Item1 &&
                       nidsa.nodeIDs.Item2 == nidsb.nodeIDs.Item2 &&
                       nidsa.nodeIDs.Item3 == nidsb.nodeIDs.Item3;
            };

            Dictionary<BFPIdentifier, BFPSectionCollectionByDuration> structureNodeIDToBeamNodes = new Dictionary<BFPIdentifier, BFPSectionCollectionByDuration>();

            // create all beam sections
            foreach (var kvp in beamUIDToBeams)
            {
                foreach (BeamElement beam in kvp.Value)
                {
                    if (beam.eID == -1)
                    {
                        return false;
                    }
                    BFPIdentifier bfpID = new BFPIdentifier(kvp.Key, beam.bID);

                    BFPSectionCollectionByDuration bfpSections = null;
                    // The identifier set is shared with the pile/pole step that ran earlier.
                    if (_modelBFPIDs.Add(bfpID))
                    {
                        _modelBFPSections.Add(bfpID, new List<BFPSection>());
                        bfpSections = new BFPSectionCollectionByDuration();
                        structureNodeIDToBeamNodes.Add(bfpID, bfpSections);
                    }
                    else
                    {
                        bfpSections = structureNodeIDToBeamNodes[bfpID];
                    }

                    var newDuration = Tuple.Create(beam.install_stage, beam.remove_stage);
                    BFPSection existingSection = null;
                    // A keyed lookup on the (install, remove) tuple takes the place of the
                    // newest-first search used for piles. No contiguity check is made, so separate
                    // beam pieces with the same stages share a section.
                    if (bfpSections.Contains(newDuration))
                    {
                        existingSection = bfpSections[newDuration];
                    }
                    BFPSection newSection;
                    if (existingSection != null)
                    {
                        newSection = existingSection;
                    }
                    else
                    {
                        newSection = new BFPSection();
                        newSection.sectionID = new BFPSectionIdentifier(bfpID, -1);
                        newSection.duration = newDuration;
                        newSection.elements = new List<BFPSectionElement>();
                        bfpSections.Add(newSection);
                        _modelBFPSections[bfpID].Add(newSection);
                    }

                    BFPSectionElement newBFPElement = null;

                    // Uses the same one-higher shift as piles and poles.
                    int newBFPElementID = beam.eID + 1;

                    newBFPElement = new BFPSectionElement();
                    newSection.elements.Add(newBFPElement);
                    newBFPElement.type = BFPSectionElement.TYPE.BEAM;
                    newBFPElement.elementID = new BFPSectionElementIdentifier(newSection.sectionID, newBFPElementID);
                    newBFPElement.nodeStaging = new ResultsElementStaging<BFPSectionElement.NodeIDsForStage>(beam.install_stage);
                    newBFPElement.nodeStaging.stagedNodeIDs = new SortedDictionary<Stage, BFPSectionElement.NodeIDsForStage>(new StageComparer(CachedResults.Project));
                    BFPSectionElement.NodeIDsForStage installStageNIDs = new BFPSectionElement.NodeIDsForStage();

                    if (beam.nodes.Count == 2)
                    {
                        newBFPElement.nodeLocations = Tuple.Create(beam.nodes[0], beam.nodes[1], null as Point3D);
                        installStageNIDs.nodeIDs = Tuple.Create(beam.nIDs[0] + 1, beam.nIDs[1] + 1, -1);
                    }
                    else
                    {
                        newBFPElement.nodeLocations = Tuple.Create(beam.nodes[0], beam.nodes[1], beam.nodes[2]);
                        installStageNIDs.nodeIDs = Tuple.Create(beam.nIDs[0] + 1, beam.nIDs[1] + 1, beam.nIDs[2] + 1);
                    }

                    // Visits each stage from install up to, but not including, remove. If remove
                    // does not come after install, the loop does not run.
                    for (Stage s = beam.install_stage; CachedResults.Project.lessThan(s, beam.remove_stage); s = CachedResults.Project.next(s))
                    {
                        BFPSectionElement.NodeIDsForStage newNIDs = new BFPSectionElement.NodeIDsForStage();
                        // A stage with no renumbering table keeps the install-stage IDs.
                        if (!beam.stage2nids.TryGetValue(s, out var nidsMap))
                        {
                            nidsMap = null;
                        }
                        if (beam.nIDs.Count == 2)
                        {
                            // Subtracts 1 to get back to input numbering before mapping, then adds
                            // it again. For example, install IDs (6, 10, -1) with table {5 → 20}
                            // become (21, 10, -1).
                            int firstNID = getNID(installStageNIDs.nodeIDs.Item1 - 1, nidsMap);
                            int secondNID = getNID(installStageNIDs.nodeIDs.Item2 - 1, nidsMap);
                            newNIDs.nodeIDs = Tuple.Create(firstNID + 1, secondNID + 1, -1);
                        }
                        else if (beam.nIDs.Count == 3)
                        {
                            int firstNID = getNID(installStageNIDs.nodeIDs.Item1 - 1, nidsMap);
                            int secondNID = getNID(installStageNIDs.nodeIDs.Item2 - 1, nidsMap);
                            int thirdNID = getNID(installStageNIDs.nodeIDs.Item3 - 1, nidsMap);
                            newNIDs.nodeIDs = Tuple.Create(firstNID + 1, secondNID + 1, thirdNID + 1);
                        }
                        bool addNID;
                        // The install stage always gets an entry. A later stage gets one only when
                        // its IDs differ from the install-stage IDs, not from those of the
                        // previous stage.
                        if (s == beam.install_stage ||
                            !nidsAreEqual(installStageNIDs, newNIDs))
                        {
                            addNID = true;
                        }
                        else
                        {
                            addNID = false;
                        }
                        if (addNID)
                        {
                            newBFPElement.nodeStaging.stagedNodeIDs.Add(s, newNIDs);
                        }
                    }

                    newBFPElement.surfaceNormal = beam.normal;
                }
            }

            // update section and element IDs
            foreach (var kvp in structureNodeIDToBeamNodes)
            {
                // Beam sections keep insertion order; only their identifiers are rewritten with
                // the final index, as for piles and poles. Beam sections hold no interface or
                // end-spring elements to renumber.
                List<BFPSection> sortedSections = _modelBFPSections[kvp.Key];
                for (int bfpSectionIdx = 0; bfpSectionIdx < sortedSections.Count; bfpSectionIdx++)
                {
                    BFPSectionIdentifier bfpSectionID = new BFPSectionIdentifier(kvp.Key, bfpSectionIdx);
                    sortedSections[bfpSectionIdx].sectionID = bfpSectionID;
                    foreach (var bfpEl in sortedSections[bfpSectionIdx].elements)
                    {
                        bfpEl.elementID = new BFPSectionElementIdentifier(bfpSectionID, bfpEl.elementID.Item4);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the stored list itself, so changes to it alter the metadata. Returns null when
        /// nothing is stored for the identifier.
        /// </summary>
        public List<BFPSection> getBFPSections(BFPIdentifier bfpID)
        {
            List<BFPSection> newlyStoredArmatures = null;
            // TryGetValue leaves the out value null on a miss, so the result is already right
            // without a body.
            if (_modelBFPSections != null &&
                _modelBFPSections.TryGetValue(bfpID, out newlyStoredArmatures))
            {
            }
            return newlyStoredArmatures;
        }

        /// <summary>
        /// Union of beam and interface element IDs across all sections; end-spring elements are not
        /// included. Empty when the identifier is unknown.
        /// </summary>
        public HashSet<int> getBFPElementAndInterfaceElementIDs(BFPIdentifier bfpID)
        {
            HashSet<int> elementAndInterfaceElementIDs = new HashSet<int>();
            List<BFPSection> bfpSections = this.getBFPSections(bfpID);
            if (bfpSections != null)
            {
                foreach (BFPSection bfpSection in bfpSections)
                {
                    if (bfpSection != null)
                    {
                        if (bfpSection.elements != null)
                        {
                            foreach (BFPSectionElement bfpEl in bfpSection.elements)
                            {
                                elementAndInterfaceElementIDs.Add(bfpEl.elementID.Item4);
                            }
                        }
                        if (bfpSection.interfaceElements != null)
                        {
                            foreach (BFPSectionElement bfpEl in bfpSection.interfaceElements)
                            {
                                elementAndInterfaceElementIDs.Add(bfpEl.elementID.Item4);
                            }
                        }
                    }
                }
            }
            return elementAndInterfaceElementIDs;
        }

        /// <summary>
        /// Collects thisInterface, nextBeam and nextInterface from each walk node; prevBeam and
        /// prevInterface are not read. Null input gives an empty set.
        /// </summary>
        public HashSet<int> getAllElementIDsForNodes(IReadOnlyList<NodeInSortedBFP> nodesInBeams)
        {
            HashSet<int> elementIDs = new HashSet<int>();
            if (nodesInBeams == null)
            {
                return elementIDs;
            }
            foreach (var nb in nodesInBeams)
            {
                if (nb.thisInterface != null)
                {
                    elementIDs.Add(nb.thisInterface.elementID.Item4);
                }
                if (nb.nextBeam != null)
                {
                    elementIDs.Add(nb.nextBeam.elementID.Item4);
                }
                if (nb.nextInterface != null)
                {
                    elementIDs.Add(nb.nextInterface.elementID.Item4);
                }
            }
            return elementIDs;
        }

        /// <summary>
        /// Beam and pile/pole element IDs only, with interfaces and end springs left out.
        /// </summary>
        public HashSet<int> getBFPBeamElementIDs(BFPIdentifier bfpID)
        {
            HashSet<int> beamElementIDs = new HashSet<int>();
            List<BFPSection> bfpSections = this.getBFPSections(bfpID);
            if (bfpSections != null)
            {
                foreach (BFPSection bfpSection in bfpSections)
                {
                    if (bfpSection != null && bfpSection.elements != null)
                    {
                        foreach (BFPSectionElement bfpEl in bfpSection.elements)
                        {
                            beamElementIDs.Add(bfpEl.elementID.Item4);
                        }
                    }
                }
            }
            return beamElementIDs;
        }

        /// <summary>
        /// Interface element IDs only; zero-length end springs are kept elsewhere and are not
        /// included.
        /// </summary>
        public HashSet<int> getBFPInterfaceElementIDs(BFPIdentifier bfpID)
        {
            HashSet<int> interfaceElementIDs = new HashSet<int>();
            List<BFPSection> bfpSections = this.getBFPSections(bfpID);
            if (bfpSections != null)
            {
                foreach (BFPSection bfpSection in bfpSections)
                {
                    if (bfpSection != null && bfpSection.interfaceElements != null)
                    {
                        foreach (BFPSectionElement bfpEl in bfpSection.interfaceElements)
                        {
                            interfaceElementIDs.Add(bfpEl.elementID.Item4);
                        }
                    }
                }
            }
            return interfaceElementIDs;
        }

        /// <summary>
        /// Returns 0 for an unknown identifier or before storeBFPs.
        /// </summary>
        public int getBFPNumSections(BFPIdentifier bfpID)
        {
            int numSections = 0;
            List<BFPSection> sections = getBFPSections(bfpID);
            if (sections != null)
            {
                numSections = sections.Count;
            }
            return numSections;
        }

        /// <summary>
        /// Only the upper bound is checked, so the index must be non-negative. An index past the
        /// end gives null.
        /// </summary>
        public BFPSection getBFPSection(BFPIdentifier bfpID, int bfpSectionIndex)
        {
            BFPSection section = null;
            List<BFPSection> sections = getBFPSections(bfpID);
            if (sections != null && sections.Count > bfpSectionIndex)
            {
                section = sections[bfpSectionIndex];
            }
            return section;
        }

        /// <summary>
        /// Null when the section is not found.
        /// </summary>
        public Tuple<Stage /*install_stage*/, Stage /*remove_stage*/> getBFPSectionDuration(BFPIdentifier bfpID, int bfpSectionIndex)
        {
            Tuple<Stage, Stage> duration = null;
            var section = getBFPSection(bfpID, bfpSectionIndex);
            if (section != null)
            {
                duration = section.duration;
            }
            return duration;
        }

        /// <summary>
        /// Returns 0 when the section is not found.
        /// </summary>
        public int getBFPSectionNumElements(BFPIdentifier bfpID, int bfpSectionIndex)
        {
            int numElements = 0;
            var section = getBFPSection(bfpID, bfpSectionIndex);
            if (section != null && section.elements != null)
            {
                numElements = section.elements.Count;
            }
            return numElements;
        }

        /// <summary>
        /// Returns 0 both for a missing section and for a section whose interface list was never
        /// created.
        /// </summary>
        public int getBFPSectionNumInterfaceElements(BFPIdentifier bfpID, int bfpSectionIndex)
        {
            int numInterfaceElements = 0;
            var section = getBFPSection(bfpID, bfpSectionIndex);
            if (section != null && section.interfaceElements != null)
            {
                numInterfaceElements = section.interfaceElements.Count;
            }
            return numInterfaceElements;
        }

        public bool getBFPSectionHasEndSpring(BFPIdentifier bfpID, int bfpSectionIndex)
        {
            bool hasEndSpringElement = false;
            var section = getBFPSection(bfpID, bfpSectionIndex);
            if (section != null)
            {
                hasEndSpringElement = section.endSpringElement != null;
            }
            return hasEndSpringElement;
        }

        /// <summary>
        /// Node IDs of beam and pile/pole elements only, not of interfaces or end springs. With no
        /// stage, it uses every element's install-stage IDs. With a stage, it uses only elements
        /// whose section is active then, with their IDs for that stage. Reads _elementIDs, so
        /// storeBFPs must have succeeded.
        /// </summary>
        public HashSet<int> getNodeIDs(Stage stage = null)
        {
            HashSet<int> nodeIDs = new HashSet<int>();
            foreach (var bfpEl in _elementIDs)
            {
                bool addEl = false;
                if (stage == null)
                {
                    addEl = true;
                }
                else
                {
                    var bfpID = bfpEl.elementID.getBFPIdentifier();
                    // Item3 of the element identifier is its section's index, which the store
                    // steps keep equal to the section's list position.
                    var section = _modelBFPSections[bfpID][bfpEl.elementID.Item3];
                    // Active means install <= stage < remove. A section installed at stage 2 and
                    // removed at stage 5 counts for stages 2, 3 and 4.
                    if (CachedResults.Project.lessThanOrEqual(section.duration.Item1, stage) &&
                        CachedResults.Project.lessThan(stage, section.duration.Item2))
                    {
                        addEl = true;
                    }
                }
                if (addEl)
                {
                    // Per-stage IDs come from nodeStaging; the install-stage IDs are used when no
                    // stage is given.
                    var bfpNIDsInStage = stage == null ? bfpEl.nodeIDsInInstallStage : bfpEl.nodeStaging.getNodeIDsForStage(CachedResults.Project, stage);
                    nodeIDs.Add(bfpNIDsInStage.nodeIDs.Item1);
                    nodeIDs.Add(bfpNIDsInStage.nodeIDs.Item2);
                    // -1 marks a missing midside and is not added.
                    if (bfpNIDsInStage.nodeIDs.Item3 != -1)
                    {
                        nodeIDs.Add(bfpNIDsInStage.nodeIDs.Item3);
                    }
                }
            }
            return nodeIDs;
        }

        /// <summary>
        /// Applies the same stage filter as getNodeIDs but returns the element IDs themselves.
        /// </summary>
        public HashSet<int> getElementIDs(Stage stage = null)
        {
            HashSet<int> elementIDs = new HashSet<int>();
            foreach (var bfpEl in _elementIDs)
            {
                bool addEl = false;
                if (stage == null)
                {
                    addEl = true;
                }
                else
                {
                    var bfpID = bfpEl.elementID.getBFPIdentifier();
                    var section = _modelBFPSections[bfpID][bfpEl.elementID.Item3];
                    if (CachedResults.Project.lessThanOrEqual(section.duration.Item1, stage) &&
                        CachedResults.Project.lessThan(stage, section.duration.Item2))
                    {
                        addEl = true;
                    }
                }
                if (addEl)
                {
                    elementIDs.Add(bfpEl.elementID.Item4);
                }
            }
            return elementIDs;
        }

        /// <summary>
        /// Applies the same stage filter as getNodeIDs to the interface lookup.
        /// </summary>
        public HashSet<int> getInterfaceElementIDs(Stage stage = null)
        {
            HashSet<int> interfaceElementIDs = new HashSet<int>();
            foreach (var bfpEl in _interfaceElementIDs)
            {
                bool addEl = false;
                if (stage == null)
                {
                    addEl = true;
                }
                else
                {
                    var bfpID = bfpEl.elementID.getBFPIdentifier();
                    var section = _modelBFPSections[bfpID][bfpEl.elementID.Item3];
                    if (CachedResults.Project.lessThanOrEqual(section.duration.Item1, stage) &&
                        CachedResults.Project.lessThan(stage, section.duration.Item2))
                    {
                        addEl = true;
                    }
                }
                if (addEl)
                {
                    interfaceElementIDs.Add(bfpEl.elementID.Item4);
                }
            }
            return interfaceElementIDs;
        }

        /// <summary>
        /// Applies the same stage filter as getNodeIDs to the end-spring lookup.
        /// </summary>
        public HashSet<int> getEndSpringElementIDs(Stage stage = null)
        {
            HashSet<int> endSpringElementIDs = new HashSet<int>();
            foreach (var bfpEl in _endSpringElementIDs)
            {
                bool addEl = false;
                if (stage == null)
                {
                    addEl = true;
                }
                else
                {
                    var bfpID = bfpEl.elementID.getBFPIdentifier();
                    var section = _modelBFPSections[bfpID][bfpEl.elementID.Item3];
                    if (CachedResults.Project.lessThanOrEqual(section.duration.Item1, stage) &&
                        CachedResults.Project.lessThan(stage, section.duration.Item2))
                    {
                        addEl = true;
                    }
                }
                if (addEl)
                {
                    endSpringElementIDs.Add(bfpEl.elementID.Item4);
                }
            }
            return endSpringElementIDs;
        }

        /// <summary>
        /// Null for an unknown ID; needs the lookup built by storeBFPs.
        /// </summary>
        public BFPSectionElement getBFPSectionElementFromElementID(int elementID)
        {
            BFPSectionElement bfpEl = null;
            if (_elementIDs.Contains(elementID))
            {
                bfpEl = _elementIDs[elementID];
            }

            return bfpEl;
        }

        public BFPSectionElement getBFPSectionInterfaceElementFromInterfaceElementID(int interfaceElementID)
        {
            BFPSectionElement bfpEl = null;
            if (_interfaceElementIDs.Contains(interfaceElementID))
            {
                bfpEl = _interfaceElementIDs[interfaceElementID];
            }

            return bfpEl;
        }

        public BFPSectionElement getBFPSectionEndSpringElementFromEndSpringElementID(int endSpringElementID)
        {
            BFPSectionElement bfpEl = null;
            if (_endSpringElementIDs.Contains(endSpringElementID))
            {
                bfpEl = _endSpringElementIDs[endSpringElementID];
            }

            return bfpEl;
        }

        /// <summary>
        /// Searches the beam, interface and end-spring lookups in that order, so an ID present in
        /// more than one resolves to the beam element.
        /// </summary>
        public BFPSectionElement getAnyElementFromAnyElementID(int anyElementID)
        {
            BFPSectionElement bfpEl = null;
            if (_elementIDs.Contains(anyElementID))
            {
                bfpEl = getBFPSectionElementFromElementID(anyElementID);
            }
            else if (_interfaceElementIDs.Contains(anyElementID))
            {
                bfpEl = getBFPSectionInterfaceElementFromInterfaceElementID(anyElementID);
            }
            else if (_endSpringElementIDs.Contains(anyElementID))
            {
                bfpEl = getBFPSectionEndSpringElementFromEndSpringElementID(anyElementID);
            }
            return bfpEl;
        }

        public bool getIsInterfaceElementID(int anyElementID)
        {
            return _interfaceElementIDs.Contains(anyElementID);
        }

        public bool getIsEndSpringElementID(int anyElementID)
        {
            return _endSpringElementIDs.Contains(anyElementID);
        }

        /// <summary>
        /// Null when the ID is unknown.
        /// </summary>
        public Point3D getAnyElementBegin(int anyElementID)
        {
            Point3D begin = null;
            BFPSectionElement anyEl = getAnyElementFromAnyElementID(anyElementID);
            if (anyEl != null)
            {
                begin = anyEl.nodeLocations.Item1;
            }
            return begin;

        }

        /// <summary>
        /// The midside position, which is null for elements without one.
        /// </summary>
        public Point3D getAnyElementMid(int anyElementID)
        {
            Point3D mid = null;
            BFPSectionElement anyEl = getAnyElementFromAnyElementID(anyElementID);
            if (anyEl != null)
            {
                mid = anyEl.nodeLocations.Item3;
            }
            return mid;

        }

        /// <summary>
        /// The end is Item2 of nodeLocations, not Item3. It is null for single-node end springs.
        /// </summary>
        public Point3D getAnyElementEnd(int anyElementID)
        {
            Point3D end = null;
            BFPSectionElement anyEl = getAnyElementFromAnyElementID(anyElementID);
            if (anyEl != null)
            {
                end = anyEl.nodeLocations.Item2;
            }
            return end;

        }

        /// <summary>
        /// Empties the range cache, which clearMeshEntities leaves alone.
        /// </summary>
        public void clearModelBFPRanges()
        {
            _modelBFPRanges.Clear();
        }

        /// <summary>
        /// Adds a range for a new code. An existing entry is replaced only while it is not
        /// RANGE_READY, so once a ready range is stored, later calls leave it unchanged. For
        /// example, a NOT_YET_COMPUTED entry is overwritten but a RANGE_READY one is kept.
        /// </summary>
        public void addModelBFPRange(ulong dataType, Tuple<double, double, Results.RangeReadiness> range)
        {
            if (_modelBFPRanges.ContainsKey(dataType))
            {
                if (_modelBFPRanges[dataType].Item3 != Results.RangeReadiness.RANGE_READY)
                {
                    _modelBFPRanges[dataType] = range;
                    return;
                }
            }
            else
            {
                _modelBFPRanges.Add(dataType, range);
            }
        }

        /// <summary>
        /// With no stored range, returns NOT_YET_COMPUTED with min = double.MaxValue and max =
        /// double.MinValue, so min &gt; max marks the empty case.
        /// </summary>
        public Results.RangeReadiness getInterstageRange(ulong dataType, out double min, out double max)
        {
            Results.RangeReadiness readiness = Results.RangeReadiness.NOT_YET_COMPUTED;
            min = double.MaxValue;
            max = double.MinValue;
            Tuple<double, double, Results.RangeReadiness> range;
            if (_modelBFPRanges.TryGetValue(dataType, out range))
            {
                min = range.Item1;
                max = range.Item2;
                readiness = range.Item3;
            }
            return readiness;
        }

        #endregion

        #region Data types

        /// <summary>
        /// Codes 0..16 in numeric order, 17 in all.
        /// </summary>
        public List<ulong> getAllDisplayedAndNondisplayedBFPDataTypes()
        {
            List<ulong> bfpDataTypes = new List<ulong>((int)BFP_DATA_TYPES.TOTAL_BEAM_AND_INTERFACE_TYPES);

            int numDataTypes = (int)BFP_DATA_TYPES.TOTAL_BEAM_AND_INTERFACE_TYPES;
            for (int bfpDataTypeIdx = 0; bfpDataTypeIdx < numDataTypes; bfpDataTypeIdx++)
            {
                bfpDataTypes.Add((ulong)bfpDataTypeIdx);
            }

            return bfpDataTypes;
        }

        /// <summary>
        /// The same 17 codes, in BFP_DISPLAY_ORDER order.
        /// </summary>
        public List<ulong> getAllDisplayedBFPDataTypes()
        {
            List<ulong> bfpDataTypes = new List<ulong>(BFP_DISPLAY_ORDER.Length);

            int numDataTypes = BFP_DISPLAY_ORDER.Length;
            for (int bfpDataTypeIdx = 0; bfpDataTypeIdx < numDataTypes; bfpDataTypeIdx++)
            {
                bfpDataTypes.Add((ulong)BFP_DISPLAY_ORDER[bfpDataTypeIdx]);
            }

            return bfpDataTypes;
        }

        /// <summary>
        /// True only for the three displacement components 0..2; total displacement (8) is not
        /// counted.
        /// </summary>
        public static bool getIsPredefinedBFPDataTypeANodeType(BFP_DATA_TYPES dataType)
        {
            return dataType < BFP_DATA_TYPES.BEAM_AXIAL_FORCE_X;
        }

        /// <summary>
        /// True for 9 and above, including the count value 17.
        /// </summary>
        public static bool getIsPredefinedBFPDataTypeAnInterfaceType(BFP_DATA_TYPES dataType)
        {
            return BFP_DATA_TYPES.TOTAL_BEAM_ONLY_TYPES <= dataType;
        }

        /// <summary>
        /// Linear search over all 17 codes, comparing names without units, so a name that carries a
        /// units suffix is not found. Returns ulong.MaxValue when nothing matches.
        /// </summary>
        public ulong nameToBFPDataType(string name)
        {
            ulong dataType = ulong.MaxValue;
            foreach (var idt in this.getAllDisplayedAndNondisplayedBFPDataTypes())
            {
                if (this.bfpDataTypeToName(idt, false) == name)
                {
                    dataType = idt;
                    break;
                }
            }
            return dataType;
        }

        /// <summary>
        /// Codes 17 and above give null.
        /// </summary>
        public string bfpDataTypeToName(ulong dataType, bool include_units = false, Units units = null)
        {
            string name = null;
            if (dataType < (ulong)BFP_DATA_TYPES.TOTAL_BEAM_AND_INTERFACE_TYPES)
            {
                name = predefinedBFPDataTypeToName((BFP_DATA_TYPES)dataType, include_units, units);
            }
            return name;
        }

        /// <summary>
        /// Every code 0..16 has a distinct name. Units are appended only when include_units is true
        /// and units is non-null: for example, "Confining Stress", then a space, then the bracketed
        /// stress label.
        /// </summary>
        public static string predefinedBFPDataTypeToName(BFP_DATA_TYPES dataType, bool include_units = false, Units units = null)
        {
            string name = null;
            switch (dataType)
            {
                case BFP_DATA_TYPES.BEAM_DISPLACEMENT_X:
                    name = "Beam X Displacement";
                    break;
                case BFP_DATA_TYPES.BEAM_DISPLACEMENT_Y:
                    name = "Beam Y Displacement";
                    break;
                case BFP_DATA_TYPES.BEAM_DISPLACEMENT_Z:
                    name = "Beam Z Displacement";
                    break;
                // Value 8, which the enum also names BEAM_DISPLACEMENT_TOTAL.
                case BFP_DATA_TYPES.TOTAL_BEAM_NONCOMPUTED_TYPES:
                    name = "Beam Total Displacement";
                    break;

                // Value 3, which the enum also names BEAM_AXIAL_FORCE_X.
                case BFP_DATA_TYPES.TOTAL_BEAM_NODE_TYPES:
                    name = "Axial Force";
                    break;
                case BFP_DATA_TYPES.BEAM_SHEAR_FORCE_Y:
                    name = "Shear Force (Min Axis)";
                    break;
                case BFP_DATA_TYPES.BEAM_SHEAR_FORCE_Z:
                    name = "Shear Force (Max Axis)";
                    break;
                case BFP_DATA_TYPES.BEAM_MOMENT_Y:
                    name = "Moment (Min Axis)";
                    break;
                case BFP_DATA_TYPES.BEAM_MOMENT_Z:
                    name = "Moment (Max Axis)";
                    break;

                case BFP_DATA_TYPES.INTERFACE_ROCK_DISP_X:
                    name = "X Displacement";
                    break;
                case BFP_DATA_TYPES.INTERFACE_ROCK_DISP_Y:
                    name = "Y Displacement";
                    break;
                case BFP_DATA_TYPES.INTERFACE_ROCK_DISP_Z:
                    name = "Z Displacement";
                    break;
                // Value 16, which the enum also names INTERFACE_ROCK_DISPLACEMENT_TOTAL.
                case BFP_DATA_TYPES.INTERFACE_NONCOMPUTED_TYPES_FLAG:
                    name = "Total Displacement";
                    break;

                // Value 9, which the enum also names INTERFACE_SHEAR_FORCE.
                case BFP_DATA_TYPES.TOTAL_BEAM_ONLY_TYPES:
                    name = "Interface Shear Force";
                    break;
                case BFP_DATA_TYPES.INTERFACE_NORMAL_FORCE_X:
                    name = "Interface Normal Force (Min Axis)";
                    break;
                case BFP_DATA_TYPES.INTERFACE_NORMAL_FORCE_Y:
                    name = "Interface Normal Force (Max Axis)";
                    break;
                case BFP_DATA_TYPES.INTERFACE_CONFINING_STRESS:
                    name = "Confining Stress";
                    break;
            }
            if (name != null && include_units && units != null)
            {
                name += " ";
                name += ResultsBeamsForepolesPilesMetaData.DataTypeUnits((ulong)dataType, units);
            }
            return name;
        }

        /// <summary>
        /// Displacements use length, axial and shear forces use force, interface shear and normal
        /// forces use force per length, confining stress uses stress, and moments use moment.
        /// Unknown codes give an empty string, which is never bracketed.
        /// </summary>
        public static string DataTypeUnits(ulong dataType, Units units, bool include_brackets = true, Units.LabelLength label_length = Units.LabelLength.SHORT)
        {
            string dataTypeUnits = "";
            switch ((BFP_DATA_TYPES)dataType)
            {
                case BFP_DATA_TYPES.BEAM_DISPLACEMENT_X:
                case BFP_DATA_TYPES.BEAM_DISPLACEMENT_Y:
                case BFP_DATA_TYPES.BEAM_DISPLACEMENT_Z:
                case BFP_DATA_TYPES.TOTAL_BEAM_NONCOMPUTED_TYPES:
                case BFP_DATA_TYPES.INTERFACE_ROCK_DISP_X:
                case BFP_DATA_TYPES.INTERFACE_ROCK_DISP_Y:
                case BFP_DATA_TYPES.INTERFACE_ROCK_DISP_Z:
                case BFP_DATA_TYPES.INTERFACE_NONCOMPUTED_TYPES_FLAG:
                    dataTypeUnits = units.length(label_length);
                    break;
                case BFP_DATA_TYPES.TOTAL_BEAM_NODE_TYPES:
                case BFP_DATA_TYPES.BEAM_SHEAR_FORCE_Y:
                case BFP_DATA_TYPES.BEAM_SHEAR_FORCE_Z:
                    dataTypeUnits = units.force(label_length);
                    break;
                case BFP_DATA_TYPES.TOTAL_BEAM_ONLY_TYPES:
                case BFP_DATA_TYPES.INTERFACE_NORMAL_FORCE_X:
                case BFP_DATA_TYPES.INTERFACE_NORMAL_FORCE_Y:
                    // Force per length, built as the force label, a slash and the length label.
                    dataTypeUnits = units.force(label_length) + "/" + units.length(label_length);
                    break;
                case BFP_DATA_TYPES.INTERFACE_CONFINING_STRESS:
                    dataTypeUnits = units.stress(label_length);
                    break;
                case BFP_DATA_TYPES.BEAM_MOMENT_Y:
                case BFP_DATA_TYPES.BEAM_MOMENT_Z:
                    dataTypeUnits = units.moment(label_length);
                    break;
            }
            if (include_brackets && dataTypeUnits != "")
            {
                dataTypeUnits = "[" + dataTypeUnits + "]";
            }
            return dataTypeUnits;
        }

        /// <summary>
        /// Icon path under a single folder. Unknown codes give an empty string, not the bare
        /// folder. The interface normal forces reuse the beam shear force icons.
        /// </summary>
        public static string predefinedDataTypeToIcon(ulong dataType)
        {
            string icon_URI = "/RS3/Icons/results/";
            switch ((BFP_DATA_TYPES)dataType)
            {
                case BFP_DATA_TYPES.BEAM_DISPLACEMENT_X:
                    icon_URI += "dt_displacement_bolt.ico";
                    break;
                case BFP_DATA_TYPES.BEAM_DISPLACEMENT_Y:
                    icon_URI += "dt_displacement_bolt.ico";
                    break;
                case BFP_DATA_TYPES.BEAM_DISPLACEMENT_Z:
                    icon_URI += "dt_displacement_bolt.ico";
                    break;
                case BFP_DATA_TYPES.TOTAL_BEAM_NONCOMPUTED_TYPES:
                    icon_URI += "dt_displacement_bolt.ico";
                    break;
                case BFP_DATA_TYPES.INTERFACE_ROCK_DISP_X:
                    icon_URI += "dt_displacement_rock.ico";
                    break;
                case BFP_DATA_TYPES.INTERFACE_ROCK_DISP_Y:
                    icon_URI += "dt_displacement_rock.ico";
                    break;
                case BFP_DATA_TYPES.INTERFACE_ROCK_DISP_Z:
                    icon_URI += "dt_displacement_rock.ico";
                    break;
                case BFP_DATA_TYPES.INTERFACE_NONCOMPUTED_TYPES_FLAG:
                    icon_URI += "dt_displacement_rock.ico";
                    break;
                case BFP_DATA_TYPES.TOTAL_BEAM_NODE_TYPES:
                    icon_URI += "dt_force_axial.ico";
                    break;
                case BFP_DATA_TYPES.BEAM_SHEAR_FORCE_Y:
                    icon_URI += "dt_force_shear_x.ico";
                    break;
                case BFP_DATA_TYPES.BEAM_SHEAR_FORCE_Z:
                    icon_URI += "dt_force_shear_y.ico";
                    break;
                case BFP_DATA_TYPES.TOTAL_BEAM_ONLY_TYPES:
                    icon_URI += "dt_force_shear.ico";
                    break;
                case BFP_DATA_TYPES.INTERFACE_NORMAL_FORCE_X:
                    icon_URI += "dt_force_shear_x.ico";
                    break;
                case BFP_DATA_TYPES.INTERFACE_NORMAL_FORCE_Y:
                    icon_URI += "dt_force_shear_y.ico";
                    break;
                case BFP_DATA_TYPES.INTERFACE_CONFINING_STRESS:
                    icon_URI += "dt_stress_confining.ico";
                    break;
                case BFP_DATA_TYPES.BEAM_MOMENT_Y:
                    icon_URI += "dt_moment_x.ico";
                    break;
                case BFP_DATA_TYPES.BEAM_MOMENT_Z:
                    icon_URI += "dt_moment_y.ico";
                    break;
                default:
                    icon_URI = "";
                    break;
            }
            return icon_URI;
        }

        /// <summary>
        /// Returns null for unnamed values such as 4, and for NUM_COMBINATIONS.
        /// </summary>
        public static string getFailureTypeString(BFPGaussPointFailureCombinations failureType)
        {
            string failureTypeString;
            switch (failureType)
            {
                case BFPGaussPointFailureCombinations.NONE:
                    failureTypeString = "No failure";
                    break;
                case BFPGaussPointFailureCombinations.SHEAR:
                    failureTypeString = "Shear failure";
                    break;
                case BFPGaussPointFailureCombinations.TENSION:
                    failureTypeString = "Tension failure";
                    break;
                case BFPGaussPointFailureCombinations.TENSION_SHEAR:
                    failureTypeString = "Shear + tension failure";
                    break;
                case BFPGaussPointFailureCombinations.COMPRESSION:
                    failureTypeString = "Compression failure";
                    break;
                default:
                    failureTypeString = null;
                    break;
            }
            return failureTypeString;
        }

        /// <summary>
        /// Only the X, Y and Z beam displacements map to a solid node type.
        /// </summary>
        public static ResultsSolidsMetaData.SOLID_DATA_TYPES getSolidNodeDataType(ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES bfpDataType)
        {
            ResultsSolidsMetaData.SOLID_DATA_TYPES fullDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.TOTAL_DATA_TYPES; // indicates that the data type is not stored in a node
            switch (bfpDataType)
            {
                case ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.BEAM_DISPLACEMENT_X:
                    fullDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.X_DISP;
                    break;
                case ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.BEAM_DISPLACEMENT_Y:
                    fullDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_DISP;
                    break;
                case ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.BEAM_DISPLACEMENT_Z:
                    fullDataType = ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_DISP;
                    break;
            }
            return fullDataType;
        }

        /// <summary>
        /// Adds the solid types needed to build the given beam type: one component for X, Y or Z
        /// displacement, and all three for total displacement. Other types add nothing. The set
        /// absorbs repeats.
        /// </summary>
        public static void addRequiredSolidTypes(ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES bfpDataType, HashSet<ulong> solidDataTypes)
        {
            switch (bfpDataType)
            {
                case ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.BEAM_DISPLACEMENT_X:
                    solidDataTypes.Add(Convert.ToUInt64(ResultsSolidsMetaData.SOLID_DATA_TYPES.X_DISP));
                    break;
                case ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.BEAM_DISPLACEMENT_Y:
                    solidDataTypes.Add(Convert.ToUInt64(ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_DISP));
                    break;
                case ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.BEAM_DISPLACEMENT_Z:
                    solidDataTypes.Add(Convert.ToUInt64(ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_DISP));
                    break;
                case ResultsBeamsForepolesPilesMetaData.BFP_DATA_TYPES.TOTAL_BEAM_NONCOMPUTED_TYPES:
                    solidDataTypes.Add(Convert.ToUInt64(ResultsSolidsMetaData.SOLID_DATA_TYPES.X_DISP));
                    solidDataTypes.Add(Convert.ToUInt64(ResultsSolidsMetaData.SOLID_DATA_TYPES.Y_DISP));
                    solidDataTypes.Add(Convert.ToUInt64(ResultsSolidsMetaData.SOLID_DATA_TYPES.Z_DISP));
                    break;
            }
        }

        /// <summary>
        /// Builds the results folder path, then the file prefix at index 11, a dash, the stage text
        /// and the .rs3results extension.
        /// </summary>
        public static string getResultsBeamsFilename(string baseFilename, Stage stage, SRFValue srf, IStagedProject stageSource, IReadOnlyDictionary<SRFValue, int> srfSource)
        {
            string filename = Results.getResultsFolderName(baseFilename) + Results.RESULTS_FILE_PREFIXES[11];
            filename += "-";
            filename += Results.getResultsFilenameStageText(stage, srf, stageSource, srfSource);
            filename += ".rs3results";
            return filename;
        }

        /// <summary>
        /// Follows the same pattern as the beam file but uses prefix index 12.
        /// </summary>
        public static string getResultsBeamInterfacesFilename(string baseFilename, Stage stage, SRFValue srf, IStagedProject stageSource, IReadOnlyDictionary<SRFValue, int> srfSource)
        {
            string filename = Results.getResultsFolderName(baseFilename) + Results.RESULTS_FILE_PREFIXES[12];
            filename += "-";
            filename += Results.getResultsFilenameStageText(stage, srf, stageSource, srfSource);
            filename += ".rs3results";
            return filename;
        }

        #endregion
    }
}
