using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Class to handle computations related to determining for a LORRAVIA.CAD3DGraph's LORRAVIA.GeometryNode's history if it is present
    /// and can be simplified.
    /// </summary>
    public static class GeometryProcessingHistory
    {
        /// <summary>
        /// returns the list of LORRAVIA.GeometryNodes in the input graph that have a removable geometry processing history.
        /// </summary>
        /// <param name="graph">The graph to search for removable geometry nodes</param>
        /// <returns>The list of LORRAVIA.GeometryNodes with removable geometry processing history</returns>
        public static List<GeometryNode> getNodesWithRemovableGeometryProcessingHistory(CAD3DGraph graph)
        {
            List<GeometryNode> nodesWithRemoableGeomHistory = new List<GeometryNode>();

            // Candidates are only leaves; interior history nodes are reached through the recursion
            // below.
            HashSet<GeometryNode> geomProcLeaves = getGeometryProcessingLeaves(graph);

            // Shared memo across all leaves so each node's result is computed once per call.
            var visitted = new Dictionary<GeometryNode, bool>();
            foreach (var gn in geomProcLeaves)
            {
                // A leaf with no parent operation is a primitive with nothing to remove, so it is
                // excluded here even though it counts as history.
                if (gn.ParentOperation != null && gn.ParentOperation.Parents != null && gn.ParentOperation.Parents.Any()
                    && getIsGeometryProcessingHistory(gn, geomProcLeaves, visitted))
                {
                    nodesWithRemoableGeomHistory.Add(gn);
                }
            }

            return nodesWithRemoableGeomHistory;
        }

        /// <summary>
        /// Returns for an input graph all the LORRAVIA.GeometryNodes describing the leaves of a geometry processing history;
        /// for the LORRAVIA.CAD3DGraph this implies all non-external nodes in Role (LORRAVIA.CAD3DGraph.GEOLOGY_ROLE,
        /// LORRAVIA.CAD3DGraph.EXCAVATION_ROLE, LORRAVIA.CAD3DGraph.CONSTRUCTION_ROLE, LORRAVIA.CAD3DGraph.DISCARDED_ROLE) that
        /// either have no child operations or whose child operations have one or more ChildNodes 
        /// representing something that's not part of a geometry processing history
        /// </summary>
        /// <param name="graph">The input graph to search for present LORRAVIA.GeometryNodes's with geometry processing history leaves</param>
        /// <returns>The collection of LORRAVIA.GeometryNode's with geometry processing history leaves</returns>
        public static HashSet<GeometryNode> getGeometryProcessingLeaves(CAD3DGraph graph)
        {
            var geomProcLeaves = new HashSet<GeometryNode>();
            foreach (var runner in graph.Nodes)
            {
                GeometryNode gn = runner as GeometryNode;
                if (gn != null && getIsGeometryProcessingNode(gn))
                {
                    // A processing node with no child operations is always a leaf.
                    if (gn.Children == null || !gn.Children.Any())
                    {
                        geomProcLeaves.Add(gn);
                    }
                    else
                    {
                        bool allChildrenPartOfGeomProc = true;
                        foreach (OperationNode childOp in gn.Children)
                        {
                            if (childOp.Children != null)
                            {
                                // A processing node becomes a leaf as soon as any grandchild
                                // geometry is not a processing node, e.g. a node feeding both an
                                // excavation and an external piece.
                                foreach (GeometryNode child in childOp.Children)
                                {
                                    if (!getIsGeometryProcessingNode(child))
                                    {
                                        allChildrenPartOfGeomProc = false;
                                        break;
                                    }
                                }
                            }
                            if (!allChildrenPartOfGeomProc)
                            {
                                break;
                            }
                        }
                        if (!allChildrenPartOfGeomProc)
                        {
                            geomProcLeaves.Add(gn);
                        }
                    }
                }
            }
            return geomProcLeaves;
        }

        /// <summary>
        /// Computes whether the geometry's node has part of a geometry processing history such that if any of it's geometry node's is being used
        /// anywhere else then it will be subject to being removed if "Clean Geometry History" is called
        /// </summary>
        /// <param name="gn">The input LORRAVIA.GeometryNode to test if it is part of a geometry processing history</param>
        /// <returns>true for the input gn being in a geometry processing history; false otherwise.</returns>
        public static bool getIsGeometryProcessingHistory(GeometryNode gn, HashSet<GeometryNode> geomProcLeaves, Dictionary<GeometryNode, bool> visitted)
        {
            bool isGeomProcHistory;
            if (!visitted.TryGetValue(gn, out isGeomProcHistory))
            {
                isGeomProcHistory = false;
                if (getIsGeometryProcessingNode(gn))
                {
                    // A root processing node ends the chain and counts as history.
                    if (gn.ParentOperation == null || gn.ParentOperation.Parents == null || !gn.ParentOperation.Parents.Any())
                    {
                        isGeomProcHistory = true;
                    }
                    else
                    {
                        isGeomProcHistory = true;
                        foreach (GeometryNode parent in gn.ParentOperation.Parents)
                        {
                            // Reaching another leaf means this chain is shared with geometry still
                            // in use, so the whole path is not removable.
                            if (geomProcLeaves.Contains(parent))
                            {
                                isGeomProcHistory = false;
                                break;
                            }
                            else if (!getIsGeometryProcessingHistory(parent, geomProcLeaves, visitted))
                            {
                                isGeomProcHistory = false;
                                break;
                            }
                        }
                    }
                }
                // Stored after the recursion returns, so a cycle would recurse without limit
                // before anything is memoised.
                visitted.Add(gn, isGeomProcHistory);
            }
            return isGeomProcHistory;
        }

        /// <summary>
        /// Computes whether an input LORRAVIA.GeometryNode is part of a geometry processing history in the LORRAVIA.CAD3DGraph
        /// </summary>
        /// <param name="gn">The geometry node to test within the geometry processing history</param>
        /// <returns>true for being present in a geomtry processing history; false otherwise</returns>
        public static bool getIsGeometryProcessingNode(GeometryNode gn)
        {
            bool isGeomProcNode = true;
            // External pieces are never part of processing history, whatever their role.
            if (CAD3DGraph.GetIsExternalPiece(gn))
            {
                isGeomProcNode = false;
            }
            else if (gn.Role != CAD3DGraph.GEOLOGY_ROLE && gn.Role != CAD3DGraph.EXCAVATION_ROLE
                && gn.Role != CAD3DGraph.CONSTRUCTION_ROLE && gn.Role != CAD3DGraph.DISCARDED_ROLE)
            {
                isGeomProcNode = false;
            }
            return isGeomProcNode;
        }

        /// <summary>
        /// Computes the heights of the Geometry tab's tree structure for the two root-groupings of non-external and external pieces.
        /// </summary>
        /// <param name="graph">The graph's heights that are to be computed</param>
        /// <param name="nonExternalTreeHeight">The height computed for the non-external part of the graph</param>
        /// <param name="externalTreeHeight">The height computed for the external part of the graph</param>
        public static void getGraphHeights(CAD3DGraph graph, out int nonExternalTreeHeight, out int externalTreeHeight)
        {
            var geomNodes = graph.GeometryNodeEnumerator;
            // Count enumerates once to size the memo; the loop below enumerates again.
            int nGeomNodes = geomNodes.Count();
            var maxHeights = new Dictionary<GeometryNode, int>(nGeomNodes);

            Predicate<GeometryNode> nonExternalPiecesCondition = (GeometryNode gn) => { return !CAD3DGraph.GetIsExternalPiece(gn); };
            int maxHeightNonExternal = 0;
            foreach (var geomNode in geomNodes)
            {
                // Heights start only from geometry with no parent operation, the roots of the
                // tree.
                if(geomNode.ParentOperation == null)
                {
                    int h = getMaxHeightWithCondition(geomNode, nonExternalPiecesCondition, maxHeights);
                    maxHeightNonExternal = Math.Max(maxHeightNonExternal, h);
                }
            }

            nonExternalTreeHeight = maxHeightNonExternal;

            // A fresh memo is needed because heights cached under the non-external condition would
            // be wrong under the external one.
            maxHeights = new Dictionary<GeometryNode, int>(nGeomNodes);
            Predicate<GeometryNode> externalPieceHeightCondition = (GeometryNode gn) => { return CAD3DGraph.GetIsExternalPiece(gn); };
            int maxHeightExternal = 0;
            if(graph.External != null)
            {
                maxHeightExternal = getMaxHeightWithCondition(graph.External, externalPieceHeightCondition, maxHeights);
            }
            externalTreeHeight = maxHeightExternal;
        }

        /// <summary>
        /// Computes the height of the node gn in the Geometry nodes only tree hierchy but restricted in only paths
        /// containing nodes of the input condition as computed by a lambda.
        /// </summary>
        /// <param name="gn">The LORRAVIA.GeometryNode being input from which the tree height is to be computed</param>
        /// <param name="condition">A function condition being a Predicate that is typically evaluated as input/output for is something along the lines of gn => condition</param>
        /// <param name="calculatedMaxHeights">A local variable used as a memo to ensure that the calculation is linear making a single visit
        /// of all nodes in the Geometry tree hierarchy</param>
        /// <returns>The height of the node gn within the Geometry tree hiearchy with the computational constraint based on the condition defined in the Predicate</returns>
        public static int getMaxHeightWithCondition(GeometryNode gn, Predicate<GeometryNode> condition, Dictionary<GeometryNode, int> calculatedMaxHeights)
        {
            int maxHeight = 0;
            if (!calculatedMaxHeights.TryGetValue(gn, out maxHeight))
            {
                // A node failing the condition has height 0 and cuts off its subtree, e.g. an
                // external child under a non-external root adds nothing.
                if (condition(gn))
                {
                    int maxChild = 0;
                    if (gn.Children != null)
                    {
                        foreach (CAD3DNode opChild in gn.Children)
                        {
                            var opNode = (OperationNode)opChild;
                            foreach(var geoChild in opNode.Children)
                            {
                                int childHeight = getMaxHeightWithCondition((GeometryNode)geoChild, condition, calculatedMaxHeights);
                                maxChild = Math.Max(maxChild, childHeight);
                            }
                        }
                    }
                    // Height counts nodes, so a root with one child level has height 2.
                    maxHeight = 1 + maxChild;
                }
                // Memoised so nodes shared by several parents are visited once.
                calculatedMaxHeights.Add(gn, maxHeight);
            }
            return maxHeight;
        }
    }
}
