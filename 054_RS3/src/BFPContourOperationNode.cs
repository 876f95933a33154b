/*
 * Turns the results of one beam or PFP geometry node into child contour geometry nodes, one per
 * result polyline. For PFP parents, each pattern location with at least one result section becomes
 * a child. For beam parents, perform first runs gatherSections, which chains the section elements
 * of pattern index 0 into node sequences cached in _sortedNodes, and each non-empty sequence
 * becomes a child. Beam child constructors call back into getNodesInSegment, so the cache has to
 * be filled before any of them is built. The single parent added in the constructor is what
 * BeamNode, PFPNode and BFPNode read.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using static RS3.ResultsBeamsForepolesPilesMetaData;
using static RS3.ResultsBeamsForepolesPilesMetaData.NodeInSortedBFP;

namespace RS3 {
    
    public class BFPContourOperationNode : OperationNode, LORRAVIA.IValidChildNodeOfModelLeaf, ITaggable {

        public BFPContourOperationNode(string uid, string name, BeamGeometryNode beamGeometryNode, ResultsBeamsForepolesPilesMetaData bfpsResultsMetaData, CAD3DGraph graph)
            : this(uid, name, (BoundaryApplicationGeometryNode)beamGeometryNode, bfpsResultsMetaData, graph) {
        }

        public BFPContourOperationNode(string uid, string name, PFPGeometryNode pfpGeometryNode, ResultsBeamsForepolesPilesMetaData bfpsResultsMetaData, CAD3DGraph graph)
            : this(uid, name, (BoundaryApplicationGeometryNode)pfpGeometryNode, bfpsResultsMetaData, graph) {
        }

        /// <summary>
        /// The typed constructors funnel into this one; the geometry node becomes the parent that
        /// every node accessor reads as Parents[0].
        /// </summary>
        public BFPContourOperationNode(string uid, string name, BoundaryApplicationGeometryNode bfpGeometryNode, ResultsBeamsForepolesPilesMetaData bfpsResultsMetaData, CAD3DGraph graph)
            : base(uid, name, graph) {
            this.Role = CAD3DGraph.QUERY_ROLE;
            this.FileLabel = "BFPContourOperationNode";
            this.BeamsForepolesPilesResultsMetaData = bfpsResultsMetaData;

            this.addParent(bfpGeometryNode);
        }

        public override bool perform() {
            // Children are rebuilt from scratch on every call, so a repeated perform does not
            // duplicate them.
            this.clearChildren();


            // A parent that is not a BeamGeometryNode is handled as a PFP node through PFPNode.
            if (this.BeamNode == null) {

                int numLocations = this.PFPNode.getNumLocations();
                for (int index = 0; index < numLocations; ++index) {
                    ResultsBeamsForepolesPilesMetaData.BFPIdentifier bfpID = new ResultsBeamsForepolesPilesMetaData.BFPIdentifier(this.BFPNode.UID, index);
                    int numSections = this.BeamsForepolesPilesResultsMetaData.getBFPNumSections(bfpID);
                    // Locations without result sections get no child, so child indices can have
                    // gaps: sections at locations 0 and 2 give children with IDs starting "0-" and
                    // "2-".
                    if (0 < numSections) {
                        CAD3DNode geomNode = new BFPContourGeometryNode(BFPContourGeometryNode.getBFPContourGeometryNodeID(this.PFPNode, index),
                            this.Parents.Single<CAD3DNode>().Name + " Results", this.GeomGraph, this, index, false);
                        this.addChild(geomNode);
                    }
                }
            } else {
                // Must come before the loop: getNumSegments returns 0 until _sortedNodes is set,
                // and each child's constructor reads its segment through getNodesInSegment.
                gatherSections();
                int numSegments = getNumSegments();
                for (int segmentIndex = 0; segmentIndex < numSegments; segmentIndex++) {
                    IReadOnlyList<NodeInSortedBFP> nodesInSegment = getNodesInSegment(segmentIndex);
                    // Lists emptied by merging are already dropped in gatherSections; this check
                    // also covers a null entry.
                    if (nodesInSegment != null && nodesInSegment.Any()) {
                        CAD3DNode geomNode = new BFPContourGeometryNode(BFPContourGeometryNode.getBFPContourGeometryNodeID(this.BeamNode, segmentIndex),
                            this.Parents.Single<CAD3DNode>().Name + " Results", this.GeomGraph, this, segmentIndex, false);
                        this.addChild(geomNode);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Null when the parent is not a beam; perform uses this to choose the beam path.
        /// </summary>
        public BeamGeometryNode BeamNode {
            get {
                return this.Parents[0] as BeamGeometryNode;
            }
        }

        /// <summary>
        /// Null when the parent is not a PFP node.
        /// </summary>
        public PFPGeometryNode PFPNode {
            get {
                return this.Parents[0] as PFPGeometryNode;
            }
        }

        /// <summary>
        /// Hard cast, unlike the two properties above, so it serves either parent type.
        /// </summary>
        public BoundaryApplicationGeometryNode BFPNode {
            get {
                return (BoundaryApplicationGeometryNode)this.Parents[0];
            }
        }

        public ResultsBeamsForepolesPilesMetaData BeamsForepolesPilesResultsMetaData {
            get; private set;
        }

        #region Results Gathering

        /// <summary>
        /// Chains of nodes for a beam parent, filled by gatherSections; null until then.
        /// </summary>
        List<List<NodeInSortedBFP>> _sortedNodes;
        void gatherSections()
        {
            _sortedNodes = gatherSections(BeamsForepolesPilesResultsMetaData, this.BFPNode);
        }

        /// <summary>
        /// Handles each section of pattern index 0 on its own, so chains never join across
        /// sections. For each element, it builds a short node list from the element's install-stage
        /// node IDs. It splices that list onto an earlier chain whenever they share an end node and
        /// canMergeBFPNodes allows it, tracking in count where the grown chain now lives. Cleared
        /// lists keep their slot so indices into listOfLists stay valid; only non-empty lists are
        /// returned.
        /// </summary>
        public static List<List<NodeInSortedBFP>> gatherSections(ResultsBeamsForepolesPilesMetaData bfpResultsMetaData, BoundaryApplicationGeometryNode bfpNode)
        {
            

            // A shared node joins two chains only when exactly two (element key, getter position)
            // entries use it and their staged noding matches in the project; a node used by three
            // or more entries is never merged through.
            Func<HashSet<(int nodeID, int nodeIndex)>, bool> canMergeBFPNodes = (HashSet<(int, int)> elems) => {
                bool canMerge = false;
                if (elems.Count == 2)
                {
                    (int, int) first = elems.First();
                    (int, int) last = elems.Last();
                    BFPSectionElement elementFirst = bfpResultsMetaData.getBFPSectionElementFromElementID(first.Item1);
                    BFPSectionElement elementLast = bfpResultsMetaData.getBFPSectionElementFromElementID(last.Item1);
                    if (elementFirst.nodeStaging.doesNodingMatch(bfpNode.GeomGraph.StagedProject, first.Item2, elementLast.nodeStaging, last.Item2))
                    {
                        canMerge = true;
                    }
                }
                return canMerge;
            };

            var finalSegments = new List<List<NodeInSortedBFP>>(); 
            BFPIdentifier bfpID = new BFPIdentifier(bfpNode.UID, 0);
            int numSections = bfpResultsMetaData.getBFPNumSections(bfpID);
            for (int i = 0; i < numSections; i++)
            {
                BFPSection section = bfpResultsMetaData.getBFPSection(bfpID, i);

                // Combine wherever 2 segments start with same node ID
                {
                    // Maps each node ID to the set of element keys (fourth component of elementID)
                    // and getter positions that use it, which canMergeBFPNodes inspects.
                    Dictionary<int, HashSet<(int,int)>> nodeIndexMap = new Dictionary<int, HashSet<(int, int)>>();
                    foreach (BFPSectionElement element in section.elements)
                    {
                        for (int j = 0; j < BFPSectionElement.NodeIDsForStage.nodeIDGetters.Length; ++j)
                        {
                            int nodeID = BFPSectionElement.NodeIDsForStage.nodeIDGetters[j](element.nodeIDsInInstallStage.nodeIDs);
                            // Node IDs of -1 are skipped here and in the list building below, so
                            // both passes see the same nodes.
                            if (nodeID != -1) {
                                if (!nodeIndexMap.TryGetValue(nodeID, out var list))
                                {
                                    list = new HashSet<(int,int)>();
                                    nodeIndexMap.Add(nodeID, list);
                                }
                                list.Add((element.elementID.Item4, j));
                            }
                        }
                    }


                    List<List<NodeInSortedBFP>> listOfLists = new List<List<NodeInSortedBFP>>();
                    foreach (BFPSectionElement element in section.elements)
                    {
                        List<NodeInSortedBFP> newList = new List<NodeInSortedBFP>();
                        for (int i2 = 0; i2 < BFPSectionElement.NodeIDsForStage.nodeIDGetters.Length; ++i2)
                        {
                            int nodeID = BFPSectionElement.NodeIDsForStage.nodeIDGetters[i2](element.nodeIDsInInstallStage.nodeIDs);
                            if (nodeID != -1) {
                                NodeInSortedBFP newNode = new NodeInSortedBFP(nodeID);
                                // The getter position sets the links: position 0 is the element's
                                // start with no previous beam, position 1 has the element on both
                                // sides, and position 2 is its end with no next beam; other
                                // positions keep default links.
                                switch (i2)
                                {
                                    case 0:
                                        newNode.prevBeam = null;
                                        newNode.directionInPrevBeam = DirectionInBeam.NONE;
                                        newNode.nextBeam = element;
                                        newNode.directionInNextBeam = DirectionInBeam.SAME;
                                        break;
                                    case 1:
                                        newNode.prevBeam = element;
                                        newNode.directionInPrevBeam = DirectionInBeam.SAME;
                                        newNode.nextBeam = element;
                                        newNode.directionInNextBeam = DirectionInBeam.SAME;
                                        break;
                                    case 2:
                                        newNode.prevBeam = element;
                                        newNode.directionInPrevBeam = DirectionInBeam.SAME;
                                        newNode.nextBeam = null;
                                        newNode.directionInNextBeam = DirectionInBeam.NONE;
                                        break;
                                    default:
                                        break;
                                }
                                newList.Add(newNode);
                            }
                        }

                        // count first points at the new list's slot; after each merge it moves to
                        // the chain that absorbed the list, so a second merge extends that chain.
                        int count = listOfLists.Count;
                        listOfLists.Add(newList);
                        int mergeCount = 0;
                        // The bound excludes the slot just added, so a list is only compared with
                        // earlier ones.
                        for (int m2 = 0; m2 < (listOfLists.Count -1); m2++)
                        {
                            if (count == m2 || listOfLists[m2].Count == 0)
                                continue; // Can't merge the list with selt
                            // Both chains start at the same node: the new chain is reversed so
                            // that node sits at its end, its previous-beam link is copied onto
                            // m2's first node, the duplicate is dropped and the rest is prepended.
                            // With [7,8] and [7,5,6], [8,7] loses 7, giving [8,7,5,6].
                            if (listOfLists[count].First().nodeID == listOfLists[m2].First().nodeID)
                            {
                                nodeIndexMap.TryGetValue(listOfLists[count].First().nodeID, out var elems);
                                if (canMergeBFPNodes(elems))
                                {
                                    // Reverse
                                    NodeInSortedBFP.reverse(listOfLists[count]);

                                    listOfLists[m2].First().prevBeam = listOfLists[count].Last().prevBeam;
                                    listOfLists[m2].First().directionInPrevBeam = listOfLists[count].Last().directionInPrevBeam;

                                    listOfLists[count].RemoveAt(listOfLists[count].Count - 1);
                                    listOfLists[m2].InsertRange(0, listOfLists[count]);
                                    listOfLists[count].Clear();

                                    count = m2;
                                    ++mergeCount;
                                }
                            }
                            else if (listOfLists[count].First().nodeID == listOfLists[m2].Last().nodeID)
                            {
                                // New chain starts where m2 ends: m2's last node takes the new
                                // chain's next-beam link, the duplicate first node is dropped and
                                // the rest appended, so [5,6,7] and [7,8] become [5,6,7,8].
                                nodeIndexMap.TryGetValue(listOfLists[count].First().nodeID, out var elems);
                                if (canMergeBFPNodes(elems))
                                {

                                    listOfLists[m2].Last().nextBeam = listOfLists[count].First().nextBeam;
                                    listOfLists[m2].Last().directionInNextBeam = listOfLists[count].First().directionInNextBeam;

                                    listOfLists[count].RemoveAt(0);
                                    listOfLists[m2].AddRange(listOfLists[count]);
                                    listOfLists[count].Clear();

                                    count = m2;
                                    ++mergeCount;
                                }
                            }
                            else if (listOfLists[count].Last().nodeID == listOfLists[m2].First().nodeID)
                            {
                                // New chain ends where m2 starts: no reversal is needed; the
                                // previous-beam link moves onto m2's first node, the duplicate
                                // last node is dropped and the rest prepended, so [3,4] and [4,5]
                                // become [3,4,5].
                                nodeIndexMap.TryGetValue(listOfLists[count].Last().nodeID, out var elems);
                                if (canMergeBFPNodes(elems))
                                {

                                    listOfLists[m2].First().prevBeam = listOfLists[count].Last().prevBeam;
                                    listOfLists[m2].First().directionInPrevBeam = listOfLists[count].Last().directionInPrevBeam;

                                    listOfLists[count].RemoveAt(listOfLists[count].Count - 1);
                                    listOfLists[m2].InsertRange(0, listOfLists[count]);
                                    listOfLists[count].Clear();

                                    count = m2;
                                    ++mergeCount;
                                }
                            }
                            else if (listOfLists[count].Last().nodeID == listOfLists[m2].Last().nodeID)
                            {
                                // Both chains end at the same node: the new chain is reversed so
                                // the node comes first, then handled like the start-to-end case,
                                // so [5,6,7] and [8,7] become [5,6,7,8].
                                nodeIndexMap.TryGetValue(listOfLists[count].Last().nodeID, out var elems);
                                if (canMergeBFPNodes(elems))
                                {
                                    NodeInSortedBFP.reverse(listOfLists[count]);

                                    listOfLists[m2].Last().nextBeam = listOfLists[count].First().nextBeam;
                                    listOfLists[m2].Last().directionInNextBeam = listOfLists[count].First().directionInNextBeam;

                                    listOfLists[count].RemoveAt(0);
                                    listOfLists[m2].AddRange(listOfLists[count]);
                                    listOfLists[count].Clear();

                                    count = m2;
                                    ++mergeCount;
                                }
                            }

                            // A chain has two ends, so after two merges the search for this
                            // element stops.
                            if (mergeCount == 2)
                            {
                                break;
                            }
                        }
                    }

                    // Slots emptied by merging are skipped, so each merged chain appears once.
                    foreach (List<NodeInSortedBFP> lobList in listOfLists)
                    {
                        if (0 < lobList.Count)
                        {
                            finalSegments.Add(lobList);
                        }
                    }
                }
            }
            return finalSegments;
        }

        /// <summary>
        /// Zero until gatherSections has run, which perform does for beam parents only.
        /// </summary>
        public int getNumSegments()
        {
            int numSegments = 0;
            if (_sortedNodes != null)
            {
                numSegments = _sortedNodes.Count;
            }

            return numSegments;
        }

        /// <summary>
        /// Expects gatherSections to have run and segmentIndex to lie from 0 to getNumSegments() -
        /// 1; the cached list itself is returned.
        /// </summary>
        public IReadOnlyList<NodeInSortedBFP> getNodesInSegment(int segmentIndex)
        {
            return _sortedNodes[segmentIndex];
        }


        #endregion Results Gathering

        #region ID Getters
        /// <summary>
        /// Operation IDs are the parent UID prefixed with "op-".
        /// </summary>
        public static string getBFPContourOperationNodeID(BoundaryApplicationGeometryNode beamNode)
        {
            return "op-" + beamNode.UID;
        }

        #endregion IDGetters
    }
}
