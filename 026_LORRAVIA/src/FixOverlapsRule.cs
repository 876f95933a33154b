/*
 * Removes duplicated segments from open polylines: segments that repeat inside one polyline, or
 * that two polylines share through connected vertices. Execute lists secondary nodes and then
 * primary nodes, and records each overlap in a LORRAVIA_GeoOverlapArray keyed by its end points.
 * cleanup then leaves, in each overlap, the references whose segments must go, gathered per node.
 * Each affected open polyline is replaced by pieces made of its remaining runs of segments. Vertex
 * connections move to the pieces, and only then are the originals removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace LORRAVIA {
    public class FixOverlapsRule : CAD2DGeometryFixRule {
        /// <summary>
        /// Holds overlaps as end-point pairs, each with the nodes and segment indices lying on it,
        /// and after cleanup holds per node the segment indices to drop.
        /// </summary>
        protected class LORRAVIA_GeoOverlapArray {
            /// <summary>
            /// arEnt and arSegment are parallel lists: entry k names a node and the index of its
            /// segment on pt1-pt2, and one node can appear more than once.
            /// </summary>
            protected class SingleOverlap {
                public LORRAVIA2DPoint pt1;
                public LORRAVIA2DPoint pt2;
                public List<Polyline2DNode> arEnt = new List<Polyline2DNode>();
                public List<int> arSegment = new List<int>();
                public SingleOverlap(LORRAVIA2DPoint pt1_, LORRAVIA2DPoint pt2_) {
                    pt1 = pt1_;
                    pt2 = pt2_;
                }
            }
            private List<SingleOverlap> m_Overlaps = new List<SingleOverlap>();

            /// <summary>
            /// Filled only by cleanup; a node absent from it has no segment to drop.
            /// </summary>
            public Dictionary<Polyline2DNode, HashSet<int>> nodeToSelectedSegmentsLookup = new Dictionary<Polyline2DNode, HashSet<int>>();
            public int add_overlap(LORRAVIA2DPoint pt1, LORRAVIA2DPoint pt2) {
                SingleOverlap pOverlap = new SingleOverlap(pt1, pt2);
                m_Overlaps.Add(pOverlap);
                // Returns the index of the entry just added, which is the last one.
                return m_Overlaps.UpperBound();
            }
            /// <summary>
            /// Both lists are appended together, which keeps them in step for the index-wise
            /// removals in cleanup.
            /// </summary>
            public void add_ref(int index, Polyline2DNode pEnt, int segment) {
                m_Overlaps[index].arEnt.Add(pEnt);
                m_Overlaps[index].arSegment.Add(segment);
            }
            /// <summary>
            /// Linear scan in which end points match in either order within eps, so a-b and b-a are
            /// the same overlap; returns -1 when nothing matches.
            /// </summary>
            public int find(LORRAVIA2DPoint pt1, LORRAVIA2DPoint pt2, double eps) {
                for (int i = 0; i < m_Overlaps.Count; ++i) {
                    if ((BCGeometry.PointsEqual(pt1.X, pt1.Y, m_Overlaps[i].pt1.X, m_Overlaps[i].pt1.Y, eps) &&
                        BCGeometry.PointsEqual(pt2.X, pt2.Y, m_Overlaps[i].pt2.X, m_Overlaps[i].pt2.Y, eps))
                        ||
                        (BCGeometry.PointsEqual(pt1.X, pt1.Y, m_Overlaps[i].pt2.X, m_Overlaps[i].pt2.Y, eps) &&
                        BCGeometry.PointsEqual(pt2.X, pt2.Y, m_Overlaps[i].pt1.X, m_Overlaps[i].pt1.Y, eps))) {
                        return i;
                    }
                }
                return -1;
            }
            public int find_or_add(LORRAVIA2DPoint pt1, LORRAVIA2DPoint pt2, double eps) {
                int i = find(pt1, pt2, eps);
                if (i == -1) {
                    return add_overlap(pt1, pt2);
                }
                return i;
            }
            /// <summary>
            /// Three passes run in order: drop repeated references, choose which references
            /// survive, then publish the survivors. A surviving reference marks a segment to drop
            /// from its node, and a reference removed in the second pass keeps its segment.
            /// </summary>
            public void cleanup(HashSet<TypeInfo> arNonFixable, List<TypeInfo> arFixableOrder, Polyline2DNode pEntToPrioritize) {
                //delete duplicates
                for (int o = 0; o < m_Overlaps.Count; ++o) {
                    SingleOverlap pOverlap = m_Overlaps[o];
                    for (int i1 = 0; i1 < pOverlap.arEnt.Count; ++i1) {
                        // Scans backwards from the end down to i1+1, so a removal at i2 never
                        // shifts i1 or the indices still to be scanned. Duplicates arise when one
                        // segment is matched several times, as with three coincident segments in
                        // one polyline, which add references pair by pair.
                        for (int i2 = pOverlap.arEnt.UpperBound(); i2 > i1; --i2) {
                            if (pOverlap.arEnt[i2] == pOverlap.arEnt[i1] &&
                                pOverlap.arSegment[i2] == pOverlap.arSegment[i1]) {
                                pOverlap.arEnt.RemoveAt(i2);
                                pOverlap.arSegment.RemoveAt(i2);
                            }
                        }
                    }
                }

                //decide which to keep/delete
                for (int o = 0; o < m_Overlaps.Count; ++o) {
                    SingleOverlap pOverlap = m_Overlaps[o];
                    bool hasNonFixable = false;
                    for (int i = pOverlap.arEnt.UpperBound(); i >= 0; --i) {
                        // The exact runtime type is looked up, so a subclass counts as non-fixable
                        // only if it is in the set itself. When any arNonFixable node shares the
                        // overlap, its references are dropped and every other reference stays, so
                        // the other nodes lose the segment while the arNonFixable node keeps it.
                        if (arNonFixable.Contains(pOverlap.arEnt[i].GetType().GetTypeInfo())) {
                            hasNonFixable = true;
                            pOverlap.arEnt.RemoveAt(i);
                            pOverlap.arSegment.RemoveAt(i);
                        }
                    }
                    // Only continue to remove duplicates if there was only
                    // fixable things in the overlap
                    if (!hasNonFixable && pOverlap.arEnt.Count > 0) {
                        // type_ind picks the one reference to remove, which is the occurrence that
                        // keeps its segment. That is the prioritized node if it appears, otherwise
                        // the reference whose type comes earliest in arFixableOrder. Example: with
                        // references A on segment 2 and B on segment 5, and an order listing B's
                        // type before A's, type_num goes 1 then 0 and type_ind is 1. B keeps
                        // segment 5 and A loses segment 2. A tie does not update, so the earliest
                        // reference of the best type wins.
                        int type_ind = -1;
                        // start with the highest possible number, that way we won't
                        // accidentally try to remove any node with unknown type
                        int type_num = Int32.MaxValue;
                        for (int i = 0; i < pOverlap.arEnt.Count; ++i) {
                            // Reaching the prioritized node ends the search at once, even if an
                            // earlier reference had already been chosen by type.
                            if (pEntToPrioritize != null &&
                                object.ReferenceEquals(pOverlap.arEnt[i], pEntToPrioritize)) {
                                type_ind = i;
                                break;
                            }
                            TypeInfo entType = pOverlap.arEnt[i].GetType().GetTypeInfo();
                            for (int up = 0; up < arFixableOrder.Count; ++up) {
                                if (entType == arFixableOrder[up] && up < type_num) {
                                    type_num = up;
                                    type_ind = i;
                                    break;
                                }
                            }
                        }
                        // if all nodes are the same type, we want to delete all but one,
                        // chosen arbitrarily. This case should only ever occur for Periphs,
                        // as none of the other fixable types can overlap with themselves
                        if (type_ind == -1) {
                            pOverlap.arEnt.RemoveAt(pOverlap.arEnt.UpperBound());
                            pOverlap.arSegment.RemoveAt(pOverlap.arSegment.UpperBound());
                        } else {
                            pOverlap.arEnt.RemoveAt(type_ind);
                            pOverlap.arSegment.RemoveAt(type_ind);
                        }
                    }
                }

                //flag objects to keep
                for (int o = 0; o < m_Overlaps.Count; ++o) {
                    SingleOverlap pOverlap = m_Overlaps[o];
                    for (int k = 0; k < pOverlap.arEnt.Count; ++k) {
                        var ent = pOverlap.arEnt[k];
                        // Keys are the nodes themselves, so a node gathers segment indices from
                        // every overlap it appears in.
                        if (!nodeToSelectedSegmentsLookup.ContainsKey(ent)) {
                            nodeToSelectedSegmentsLookup.Add(ent, new HashSet<int>());
                        }
                        // Each node receives only the segment index recorded for it in this overlap.
                        nodeToSelectedSegmentsLookup[ent].Add(pOverlap.arSegment[k]);
                    }
                }
            }
        }

        /// <summary>
        /// overlapEntToPrioritize_ names a node type; Execute takes the first node of that type in
        /// the database as the one that keeps its segment in any overlap it is part of.
        /// </summary>
        public FixOverlapsRule(IList<TypeInfo> typesToClipTo, IList<TypeInfo> typesToClip, System.Type overlapEntToPrioritize_ = null,
                                IList<bool> includeSubTypes = null, IList<bool> includeSecondarySubTypes = null) {
            AddPrimaryNodeTypeList(typesToClipTo, includeSubTypes);
            AddSecondaryNodeTypeList(typesToClip, includeSecondarySubTypes);
            overlapEntToPrioritize = overlapEntToPrioritize_;
        }

        protected override bool IsCorrectNodeType(TypeInfo type) {
            if (type.IsOrIsSubclassOf(typeof(Polyline2DNode))) {
                return true;
            }
            return false;
        }

        private System.Type overlapEntToPrioritize;

        public override void Execute(CAD2DProject cadProject) {
            var cadDatabase = cadProject.Database;
            var primaryNodes = RetrievePrimaryNodes(cadDatabase).OfType<Polyline2DNode>().ToList();
            var secondaryNodes = RetrieveSecondaryNodes(cadDatabase).OfType<Polyline2DNode>().ToList();
            // The tolerance comes from the secondary nodes and is then refined with the primary
            // nodes; it serves every point comparison and the extents test.
            double epsilon = GetEpsilon(secondaryNodes);
            epsilon = GetEpsilon(primaryNodes, epsilon);

            List<Polyline2DNode> new_resulting_polys = new List<Polyline2DNode>();
            Polyline2DNode pEntToPrioritize = null;

            if (overlapEntToPrioritize != null) {
                // The cast yields null when that first node is not a polyline node, and then no
                // node is prioritized.
                pEntToPrioritize = cadDatabase.GetFirstNode(overlapEntToPrioritize) as Polyline2DNode;
            }

            HashSet<TypeInfo> arNonFixable = new HashSet<TypeInfo>();

            var primaryNodeTypes = GetPrimaryNodeTypes();

            // Primary types form arNonFixable: their nodes are never cut, and they keep their
            // segment in every overlap they share.
            foreach (var entry in primaryNodeTypes) {
                if (!arNonFixable.Contains(entry.Item1)) {
                    arNonFixable.Add(entry.Item1);
                }
            }

            List<TypeInfo> arFixableOrder = new List<TypeInfo>();

            var secondaryNodeTypes = GetSecondaryNodeTypes();

            // Secondary types, in the order given, set the priority used in cleanup, with earlier
            // types winning.
            foreach (var entry in secondaryNodeTypes) {
                arFixableOrder.Add(entry.Item1);
            }

            List<Polyline2DNode> pallEnts = new List<Polyline2DNode>();
            // Order of nodes in this list matters
            // Because we want to choose one polyline in a group of overlappings
            // to keep, and prioritize certain ones over others
            pallEnts.AddRange(secondaryNodes);
            pallEnts.AddRange(primaryNodes);

            LORRAVIA_GeoOverlapArray pOverlaps = new LORRAVIA_GeoOverlapArray();

            // Segment v of a node runs from vertex v-1 to vertex v. In a closed polyline segment 0
            // is the closing one from the last vertex to vertex 0, and an open polyline has no
            // segment 0. This first pass compares each segment with later segments of the same
            // node by coordinates.
            for (int i = 0; i < pallEnts.Count; ++i) {
                Polyline2DNode pE = pallEnts[i];
                var pts = pE.Polyline.Points;
                for (int v = 0; v < pts.Count; ++v) {
                    // Don't look at first vertex in open polylines
                    if (v != 0 || pE.Polyline.IsPolygon) {
                        var nextVert = pts.ElementAt(v);
                        int prevVertInd = v == 0 ? pts.UpperBound() : v - 1;
                        var prevVert = pts.ElementAt(prevVertInd);
                        // The later segment is always v2-1 to v2, so the closing segment is only
                        // ever taken as the first of a pair.
                        for (int v2 = v + 1; v2 < pts.Count; ++v2) {
                            var nextVert2 = pts.ElementAt(v2);
                            var prevVert2 = pts.ElementAt(v2 - 1);
                            if (
                                (BCGeometry.PointsEqual(nextVert.X, nextVert.Y, nextVert2.X, nextVert2.Y, epsilon) &&
                                BCGeometry.PointsEqual(prevVert.X, prevVert.Y, prevVert2.X, prevVert2.Y, epsilon))
                                ||
                                (BCGeometry.PointsEqual(nextVert.X, nextVert.Y, prevVert2.X, prevVert2.Y, epsilon) &&
                                BCGeometry.PointsEqual(prevVert.X, prevVert.Y, nextVert2.X, nextVert2.Y, epsilon))
                            ) {
                                // Both references point at the same node, once for each segment
                                // index.
                                int found_ind = pOverlaps.find_or_add(nextVert, prevVert, epsilon);
                                pOverlaps.add_ref(found_ind, pE, v);
                                pOverlaps.add_ref(found_ind, pE, v2);
                            }
                        }
                    }
                }
                // Second pass: segments of this node are matched against segments of later nodes
                // in pallEnts by vertex connections rather than coordinates. Each pair of nodes is
                // visited once, with the earlier node as pE.
                for (int v = 0; v < pts.Count; ++v) {
                    if (v != 0 || pE.Polyline.IsPolygon) {
                        LORRAVIA2DPoint pVert1 = pts.ElementAt(v);
                        int prevVertInd = v == 0 ? pts.UpperBound() : v - 1;
                        LORRAVIA2DPoint pVert2 = pts.ElementAt(prevVertInd);

                        // The segment's box shrinks by epsilon on each side, which lets the other
                        // node's extents fall up to epsilon short. Example: (0,0) to (10,0) with
                        // epsilon 0.01 gives left 0.01, right 9.99, bottom 0.01 and top -0.01. The
                        // inverted Y range still passes for a node whose extents span Y = 0.
                        double left = epsilon + (pVert1.X < pVert2.X ? pVert1.X : pVert2.X);
                        double right = -epsilon + (pVert1.X > pVert2.X ? pVert1.X : pVert2.X);
                        double bottom = epsilon + (pVert1.Y < pVert2.Y ? pVert1.Y : pVert2.Y);
                        double top = -epsilon + (pVert1.Y > pVert2.Y ? pVert1.Y : pVert2.Y);

                        for (int i1 = i + 1; i1 < pallEnts.Count; ++i1) {
                            Polyline2DNode pE1 = pallEnts[i1];
                            var vertices1 = pE1.Polyline.Points;
                            var extents = pE1.Polyline.GetExtents();
                            // Only nodes whose extents contain the shrunk box have their segments
                            // examined.
                            if (left >= extents.Left && right <= extents.Right
                                && bottom >= extents.Bottom &&
                                top <= extents.Top) {
                                for (int v1 = 0; v1 < vertices1.Count; ++v1) {
                                    // Don't look at first vertex in open polylines
                                    if (v1 != 0 || pE1.Polyline.IsPolygon) {
                                        int prevVert1Ind = v1 == 0 ? vertices1.UpperBound() : v1 - 1;

                                        // A segment of pE1 overlaps when its two end vertices are
                                        // connected to the two end vertices of pE's segment, in
                                        // the same or the reversed pairing.
                                        if ((cadProject.VertexConnections.AreVerticesConnected(pE, v, pE1, v1) && cadProject.VertexConnections.AreVerticesConnected(pE, prevVertInd, pE1, prevVert1Ind)) ||
                                            // Not sure if reverse overlaps are going to happen... this is the cautios force handling method
                                            (cadProject.VertexConnections.AreVerticesConnected(pE, v, pE1, prevVert1Ind) && cadProject.VertexConnections.AreVerticesConnected(pE, prevVertInd, pE1, v1))) {
                                            // The overlap is keyed by pE's end points, so find can
                                            // merge it with an overlap already found by
                                            // coordinates.
                                            int found_ind = pOverlaps.find_or_add(pVert1, pVert2, epsilon);
                                            pOverlaps.add_ref(found_ind, pE, v);
                                            pOverlaps.add_ref(found_ind, pE1, v1);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // cleanup has to run before nodeToSelectedSegmentsLookup is read below.
            pOverlaps.cleanup(arNonFixable, arFixableOrder, pEntToPrioritize);

            // delete runs parallel to pallEnts, with one flag added per node in the loop.
            List<bool> delete = new List<bool>();

            // This is a list of (new_polyline, polyline it was split from, remap of old indices)
            List<(Polyline2DNode, Polyline2DNode, Dictionary<int, int>)> newPolylinesRemap = new List<(Polyline2DNode, Polyline2DNode, Dictionary<int, int>)> ();

            for (int i = 0; i < pallEnts.Count; ++i) {
                delete.Add(false);
                Polyline2DNode poly = pallEnts[i];
                // Only open polylines are split; a closed polyline with selected segments is
                // neither changed nor removed.
                if (pOverlaps.nodeToSelectedSegmentsLookup.ContainsKey(poly) &&
                    !poly.Polyline.IsPolygon) {
                    var selected_segments = pOverlaps.nodeToSelectedSegmentsLookup[poly];
                    
                    // These need to be in-scope for createNewPoly
                    int new_v_start = -1, new_v_end = -1;

                    // Reads the current new_v_start and new_v_end and copies that vertex range
                    // into a node of the same type and name. It also records a map from each old
                    // vertex index to its index in the piece.
                    void createNewPoly()
                    {
                        Polyline2D new_poly = CAD2DGeometryRuleHelpers.Helper_CreatePolylineCopyButOnlyWithVertexRange(poly.Polyline, new_v_start, new_v_end);
                        var new_poly_node = CAD2DGeometryRuleHelpers.CreateNewNodeFromPolyline(poly.GetType(), new_poly, poly.Name, cadProject);

                        new_resulting_polys.Add(new_poly_node);

                        Dictionary<int, int> remap = new Dictionary<int, int>();
                        for (int j = 0; j <= new_v_end - new_v_start; j++)
                        {
                            remap[new_v_start + j] = j;
                        }
                        newPolylinesRemap.Add((poly, new_poly_node, remap));
                    }

                    // remove un-chosen segments
                    new_v_start = -1;
                    new_v_end = -1;
                    int old_num_results = new_resulting_polys.Count;
                    // Walks segments 1..Count-1: an unselected segment starts or extends a run,
                    // and a selected one closes the open run as a piece. Example: 5 vertices with
                    // segment 3 selected give piece 0..2 (0 to 0, 1 to 1, 2 to 2) and piece 3..4
                    // (3 to 0, 4 to 1). The segment from vertex 2 to vertex 3 is left out.
                    for (int v = 1; v < poly.Polyline.Points.Count; ++v) {
                        if (selected_segments.Contains(v)) {
                            if (new_v_start != -1) {
                                createNewPoly();
                                new_v_start = -1;
                                new_v_end = -1;
                            }
                        } else {
                            if (new_v_start == -1) {
                                new_v_start = v - 1;
                                new_v_end = v;
                            } else {
                                new_v_end = v;
                            }
                        }
                    }
                    // Emits the run that is still open when the walk ends.
                    if (new_v_start != -1 && new_v_end != -1) {
                        createNewPoly();
                    }

                    // The original node is removed; any pieces made replace it. If every
                    // segment is selected, no piece is made and the node is removed as well.
                    delete[i] = true;
                }
            }

            if (new_resulting_polys.Count > 0) {
                // Pieces are added first, and then each connection moves from the original node
                // and old index (Item1 and the key) to the piece and new index (Item2 and the
                // value).
                cadProject.Database.AddNodes(new_resulting_polys, false);
                foreach (var x in newPolylinesRemap)
                {
                    foreach (var y in x.Item3)
                    {
                        cadProject.VertexConnections.UpdateVertexConnections(Tuple.Create(x.Item1, y.Key), Tuple.Create(x.Item2, y.Value));
                    }
                }
            }

            // Originals are removed only after their connections have moved to the pieces.
            for (int i = 0; i < pallEnts.Count; ++i) {
                if (delete[i]) {
                    cadProject.Database.RemoveNode(pallEnts[i], false);
                }
            }
        }
    }
}
