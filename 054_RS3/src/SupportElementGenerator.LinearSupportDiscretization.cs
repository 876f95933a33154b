/*
 * Splits a straight linear support between P0 and P1 into segments, each assigned to a volume
 * element. It casts the slightly extended segment against the facet mesh and groups coincident
 * hits into layers. For each segment it tests the midpoint against the hit element, that element's
 * neighbours or the latest-excavated candidate. Facet triangles map to elements in contiguous
 * blocks of NumTrianglesPerElement. The file also picks the liner and staged liner-interface
 * connections for a face, resolves element excavation stages through the geometry graph, and
 * builds and queries an R-tree of face bounding boxes. These members share _facet_mesh, _m3D,
 * _staged_project, _geometry_graph and _face_to_liningElement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Dallatix.RTree;
namespace RS3
{
    public partial class SupportElementGenerator : LORRAVIA.ISerialHierarchicalConvertible
    {
        /// <summary>
        /// Returns false with errmsg set when no usable intersection exists. On success the three
        /// outputs hold the head connectivity and, index for index, one element id and one
        /// two-point segment per piece along the support.
        /// </summary>
        bool discretizeLinearSupport(Tuple<Point3D, Point3D> geometry, List<List<int>> faces, RTree<int> faceRTree, LORRAVIA.BoundaryApplicationDuration duration, LinearSupportHeadType head_type,
            out List<int> support_head_cnx, out List<int> support_element_cxn, out List<List<Point3D>> support_intersection_pts, out string errmsg)
        {
            Mesh m = this._facet_mesh;

            // Outputs are created up front so every early return hands back empty lists rather
            // than unassigned ones.
            support_head_cnx = new List<int>();
            support_element_cxn = new List<int>();
            support_intersection_pts = new List<List<Point3D>>();
            errmsg = "";

            Point3D P0 = geometry.Item1.Clone() as Point3D; Point3D P1 = geometry.Item2.Clone() as Point3D;
            // The support is extended by a thousandth of its length at each end so hits exactly at
            // P0 or P1 are not lost; a 10-unit support gives splitLength 0.01.
            double splitLength = P0.DistanceTo(P1) / 1_000;
            Vector3D v01 = new Vector3D(P0, P1); v01.Normalize();
            Segment3D shortLine = new Segment3D(P0 - splitLength * v01, P1 + splitLength * v01);

            // Layer grouping below compares only neighbouring entries, so it depends on the order
            // in which these hits are returned.
            List<HitTriangle> hitTriangles = new List<HitTriangle>(m.FindClosestTriangle(null, shortLine));

            //1. Check if there is any intersection
            if (!hitTriangles.Any())
            {
                errmsg = "Error: linear support does not intersect any element; is this expected?"; return false;
            }


            //2. For support pile defn, we have cantilever piles, which the head is in the medium; so we have to check if the head is found on a boundary face or not
            Dictionary<int, List<int>> on_bdry_tri_to_cnx = new Dictionary<int, List<int>>();
            // An INTERNAL head lies inside the medium, so the hit list is replaced by the one
            // GetPointOnBoundaryFace returns, and its triangle-to-connectivity map later overrides
            // the raw triangle vertices for the head.
            if (head_type == LinearSupportHeadType.INTERNAL)
            {
                IList<HitTriangle> triangles;
                if (!GetPointOnBoundaryFace(hitTriangles.AsReadOnly(), P0, v01, splitLength, faces, faceRTree, out on_bdry_tri_to_cnx, out triangles))
                {
                    errmsg = "Error: linear support does not intersect a boundary face; is this expected?"; return false;
                }
                hitTriangles = triangles.ToList();
            }


            //3. Now, discretize the defn into segments
            List<List<HitTriangle>> hits_and_layers = new List<List<HitTriangle>>();

            // A single hit forms one layer on its own; the loop below would produce no layers for
            // it.
            if (hitTriangles.Count == 1) {
                hits_and_layers.Add(new List<HitTriangle>() { hitTriangles.First() });
            }
            else
            {
                int firstIdx = 0;
                // firstIdx always equals idx - 1, so each hit is compared with the one before it.
                // Hits at A, A, B give layers [h0, h1] and [h2].
                for(int idx = 1; idx < hitTriangles.Count();  idx++)
                {
                    Point3D p1 = hitTriangles[firstIdx].IntersectionPoint;
                    Point3D p2 = hitTriangles[idx].IntersectionPoint;
                 
                    // A squared distance under 1e-9 means the points are about 3.2e-5 apart or
                    // closer, so they count as one crossing shared by several triangles.
                    if(Point3D.DistanceSquared(p1, p2) < 1e-9)
                    {
                        //Combine layer
                        if(!hits_and_layers.Any())
                        {
                            hits_and_layers.Add(new List<HitTriangle>() { hitTriangles[firstIdx], hitTriangles[idx] });
                        }
                        else
                        {
                            hits_and_layers.Last().Add(hitTriangles[idx]);
                        }
                    }
                    else
                    {
                        if (!hits_and_layers.Any())
                        {
                            hits_and_layers.Add(new List<HitTriangle>() { hitTriangles[firstIdx] });
                            hits_and_layers.Add(new List<HitTriangle>() { hitTriangles[idx] });

                        }
                        else
                        {
                            hits_and_layers.Add(new List<HitTriangle>() { hitTriangles[idx] });
                        }
                    }
                    firstIdx++;
                }
            }



            // For an internal head, the piece from P0 to the first crossing is kept only if its
            // midpoint lies in the first hit's element or one of its neighbours.
            if (head_type == LinearSupportHeadType.INTERNAL && hits_and_layers.Any())
            {
                //Check if the segment 01 intersects any element by themselves
                HitTriangle hi_1 = hits_and_layers[0].First();
                Point3D p1 = hi_1.IntersectionPoint;

                // Facet triangles are stored per element in blocks, so integer division gives the
                // owning element; with 4 triangles per element, triangle 9 belongs to element 2.
                int ej1 = Convert.ToInt32(Math.Floor(Convert.ToDouble(hi_1.TriangleIndex) / Convert.ToDouble(_m3D.NumTrianglesPerElement)));

                // Skipped when P0 already sits on the first crossing, which would give a
                // zero-length piece.
                if (Point3D.DistanceSquared(P0, p1) > 1e-9)
                {
                    Point3D pOut = (P0 + p1) / 2.0;
                    if (_m3D.IsInsideElement(ej1, pOut) || isInsideNeighbouringElement(ref ej1, pOut))
                    {
                        support_element_cxn.Add(ej1);
                        support_intersection_pts.Add(new List<Point3D>(2) { P0.Clone() as Point3D, p1.Clone() as Point3D });
                    }
                }
            }




            // With a single layer the support runs from that crossing to P1 inside one element,
            // found directly or among its neighbours.
            if (hits_and_layers.Count() == 1)
            {
                HitTriangle hi_layer = hits_and_layers.First().First();
                Point3D P_1 = hi_layer.IntersectionPoint;
                Point3D P_2 = P1;

                int ejj = Convert.ToInt32(Math.Floor(Convert.ToDouble(hi_layer.TriangleIndex) / Convert.ToDouble(_m3D.NumTrianglesPerElement)));

                Point3D pOut = (P_1 + P_2) / 2.0;
                if(!_m3D.IsInsideElement(ejj, pOut))
                {
                    if(!isInsideNeighbouringElement(ref ejj, pOut))
                    {
                        errmsg = "Error defining support element at start; is this expected?"; return false;
                    }
                }

                int hit_triangleIdx = hi_layer.TriangleIndex;
                IndexTriangle it_hit = hit_triangleIdx >= 0 ? new IndexTriangle(m.Triangles[hit_triangleIdx]) : null;

                // Head nodes come from the boundary-face map when the hit triangle is in it,
                // otherwise from the three vertices of the hit facet triangle.
                List<int> support_pile_cnx = !(on_bdry_tri_to_cnx.ContainsKey(hit_triangleIdx)) ?
                  new List<int>() { it_hit.V1, it_hit.V2, it_hit.V3 } : on_bdry_tri_to_cnx[hit_triangleIdx];

                support_head_cnx = support_pile_cnx;
                support_element_cxn.Add(ejj);
                support_intersection_pts.Add(new List<Point3D>(2) { P_1, P_2 });
            }
            else
            {
                int b1 = 0;
                // Each pair of consecutive layers bounds one piece, running from the first hit of
                // layer b1 to the first hit of layer b2.
                for (int b2 = 1; b2 < hits_and_layers.Count(); b2++)
                {
                    Point3D gL = hits_and_layers[b1].First().IntersectionPoint;
                    Point3D gR = hits_and_layers[b2].First().IntersectionPoint;

                    int elementIdx = -1;
                    List<HitTriangle> tri_on_surface = hits_and_layers[b1];

                    // Every triangle in the layer can belong to a different element, so all their
                    // elements are candidates for the piece beyond this crossing.
                    List<int> neighbour_elements = hits_and_layers[b1]
                      .Select(tj => Convert.ToInt32(Math.Floor(Convert.ToDouble(tj.TriangleIndex) / Convert.ToDouble(_m3D.NumTrianglesPerElement))))
                      .ToList();

                    if (neighbour_elements.Any())
                    {
                        elementIdx = neighbour_elements.First();

                        Point3D p1 = 0.5 * gL + 0.5 * gR;
                        if (!_m3D.IsInsideElement(elementIdx, p1))
                        {
                            // Candidates are tried in order: the first element, the last one,
                            // neighbours of the first, then the latest-excavated element among the
                            // candidates. The excavation fallback succeeds whenever the candidate
                            // list is non-empty.
                            if (neighbour_elements.Count > 1 && _m3D.IsInsideElement(neighbour_elements.Last(), p1)) {
                                elementIdx = neighbour_elements.Last();
                            }
                            else if(!isInsideNeighbouringElement(ref elementIdx, p1) &&
                              !getLastExcavatedNeighbouringElement(ref elementIdx, neighbour_elements, duration.InstallationStage, duration.RemovalStage))
                            {
                                elementIdx = -1;
                            }
                        }
                    }

                    // A failed pair only records errmsg and is skipped; the loop continues and the
                    // method can still return true.
                    if (elementIdx < 0)
                    {
                        errmsg = "Error defining support element along linear element. Unhandled degenerate case. Linear elements incomplete.";
                    }
                    else
                    {
                        // The head connectivity is taken from the first layer only, the crossing
                        // nearest the start of the list.
                        if (b1 == 0)
                        {
                            int hit_triangleIdx = hits_and_layers[b1].First().TriangleIndex;
                            IndexTriangle it_hits = hit_triangleIdx >= 0 ? new IndexTriangle(m.Triangles[hit_triangleIdx]) : null;
                            List<int> support_head_cnxBy = !on_bdry_tri_to_cnx.ContainsKey(hit_triangleIdx) ?
                              new List<int>() { it_hits.V1, it_hits.V2, it_hits.V3 } : on_bdry_tri_to_cnx[hit_triangleIdx];
                            support_head_cnx = support_head_cnxBy;
                        }

                        support_element_cxn.Add(elementIdx);
                        support_intersection_pts.Add(new List<Point3D>(2) { gL, gR });
                    }
                    b1++;
                }
                Point3D p0_base = P0;
                // The tail starts from the last hit of the last layer, or from P1 itself when
                // there are no layers.
                Point3D p1_last = hits_and_layers.Any() ? hits_and_layers.Last().Last().IntersectionPoint : P1;

                double len2 = splitLength * splitLength;
                // tolSq is 1% of splitLength squared, so the snap distance is a tenth of
                // splitLength; for a 10-unit support the last hit snaps to P1 within 0.001.
                double tolSq = 1e-2 * len2;

                if (Point3D.DistanceSquared(p1_last, P1) < tolSq)
                {
                    p1_last = P1;
                }

                // True only when the last crossing stops short of P1, leaving a tail from p1_last
                // to P1 to assign.
                if (Point3D.DistanceSquared(p0_base, p1_last) < Point3D.DistanceSquared(p0_base, P1))
                {
                    List<int> usedEl01 = support_element_cxn.Any() ? new List<int>(1) { support_element_cxn.Last() } : new List<int>();
                    // The element already used for the previous piece is excluded, so the tail
                    // prefers an element from the last layer on the far side of the crossing.
                    List<int> js_elementIdx = hits_and_layers.Last().Select(tk => Convert.ToInt32(Math.Floor(Convert.ToDouble(tk.TriangleIndex) / Convert.ToDouble(_m3D.NumTrianglesPerElement)))).ToList().Except(usedEl01).ToList();

                    // Falls back to the previous piece's element when every last-layer candidate
                    // was excluded.
                    int elementIdx_last = js_elementIdx.Any() ? js_elementIdx.First() : usedEl01.First();
                    Point3D p_2tr = 0.5 * p1_last + 0.5 * P1;

                    if (!_m3D.IsInsideElement(elementIdx_last, p_2tr))
                    {
                        if (!isInsideNeighbouringElement(ref elementIdx_last, p_2tr))
                        {
                            // If both containment tests fail, the latest-excavated last-layer
                            // candidate is used; with no candidates the tail is dropped.
                            if (!getLastExcavatedNeighbouringElement(ref elementIdx_last, js_elementIdx, duration.InstallationStage, duration.RemovalStage))
                            {
                                elementIdx_last = -1;
                            }
                        }
                    }

                    if (0 <= elementIdx_last)
                    {
                        support_element_cxn.Add(elementIdx_last);
                        support_intersection_pts.Add(new List<Point3D>(2) { p1_last, P1 });
                    }
                }
                else
                {
                    // Here the last crossing was snapped onto P1 or lies beyond it, so no separate
                    // tail is added.
                    if (support_intersection_pts.Any())
                    {
                        Point3D hL_last = (support_intersection_pts.Last().First().Clone() as Point3D); Point3D hR = P1.Clone() as Point3D;
                        if (Point3D.DistanceSquared(hL_last, hR) > 1e-9)
                        {
                            // The last piece is stretched to end at P1, unless its start already
                            // coincides with P1.
                            support_intersection_pts[support_intersection_pts.Count() - 1] = new List<Point3D>(2) { hL_last, hR };
                        }
                    }
                    else
                    {
                        // No pieces were produced, so the whole span P0 to p1_last goes to the
                        // element of the first hit triangle or one of its neighbours.
                        int lastTr_index = Convert.ToInt32(Math.Floor(Convert.ToDouble(hitTriangles.First().TriangleIndex) / Convert.ToDouble(_m3D.NumTrianglesPerElement)));
                        Point3D midPoint = 0.5 * p0_base + 0.5 * p1_last;
                        if (!_m3D.IsInsideElement(lastTr_index, midPoint) && !isInsideNeighbouringElement(ref lastTr_index, midPoint))
                        {
                            errmsg = "Error finding support element cnx; how can this be?";
                            return false;
                        }
                        support_element_cxn.Add(lastTr_index);
                        support_intersection_pts.Add(new List<Point3D>(2) { p0_base, p1_last });
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns true when the face has at least one liner that matches the connection type.
        /// liner_cnx then holds the chosen liners. interface_cnx_duration stays null unless
        /// qualifying interfaces exist on the support's side.
        /// </summary>
        private bool doesLinerExist(List<int> face, LORRAVIA.BoundaryApplicationDuration duration, Vector3D direction, LORRAVIA.LiningConnectionType lctype, out List<ILiningElement> liner_cnx, out List<Tuple<LinerInterfaceElement, LORRAVIA.BoundaryApplicationDuration>> interface_cnx_duration)
        {
            liner_cnx = null;
            interface_cnx_duration = null;

            // Lining elements are keyed by the face identifier, not the raw node list.
            IReadOnlyList<int> face_id = get_face_identifier(face);
            if (_face_to_liningElement != null && this._face_to_liningElement.Any() && this._face_to_liningElement.ContainsKey(face_id))
            {
                // The interval helper starts empty; overlap checks are made through it before any
                // staging is added.
                LORRAVIA.StageIntervals StageIntervals = new LORRAVIA.StageIntervals(this._staged_project);
                List<LinerElement> liners = new List<LinerElement>(this._face_to_liningElement[face_id].Count);
                List<LinerInterfaceElement> interfaces = new List<LinerInterfaceElement>(this._face_to_liningElement[face_id].Count);

                foreach (ILiningElement lining in this._face_to_liningElement[face_id])
                {
                    // FIRST_LINER_AT_INSTALL keeps liners installed at or before the support install stage and
                    // whose install precedes their removal; ALL_LINERS keeps liners whose stage
                    // interval overlaps the support's.
                    if (lining is LinerElement && lctype == LORRAVIA.LiningConnectionType.FIRST_LINER_AT_INSTALL && this._staged_project.lessThanOrEqual(lining.install_stage, duration.InstallationStage) &&
                      this._staged_project.lessThan(lining.install_stage, lining.remove_stage))
                    {
                        liners.Add(lining as LinerElement);
                    }
                    else if (lining is LinerElement && lctype == LORRAVIA.LiningConnectionType.ALL_LINERS &&
                      StageIntervals.DoStagesOverlap(duration.InstallationStage, duration.RemovalStage, lining.install_stage, lining.remove_stage))
                    {
                        liners.Add(lining as LinerElement);
                    }

                    if (lining is LinerInterfaceElement && StageIntervals.DoStagesOverlap(duration.InstallationStage, duration.RemovalStage, lining.install_stage, lining.remove_stage))
                    {
                        interfaces.Add(lining as LinerInterfaceElement);
                    }
                }

                // Interfaces alone are not enough; without a liner nothing is connected.
                if (!liners.Any()) { return false; }

                // Liners are ordered by ascending layer, so First is the lowest layer and Last the
                // highest.
                liners.Sort((x, y) => x.layer.CompareTo(y.layer));

                // The lowest layer's normal is the reference for both the liner choice and the
                // interface side.
                Vector3D normal = liners.First().normal;

                if (lctype == LORRAVIA.LiningConnectionType.ALL_LINERS)
                {
                    liner_cnx = liners.Cast<ILiningElement>().ToList<ILiningElement>();
                }
                else
                {
                    // For FIRST_LINER_AT_INSTALL the support links to the first layer when its direction points
                    // along the lowest layer's normal, otherwise to the last layer.
                    LinerElement le = Vector3D.Dot(normal, direction) > 0 ? liners.First() : liners.Last();
                    liner_cnx = new List<ILiningElement>() { le };
                }

                // Liners were found, so the result is true even though no interface durations are
                // produced.
                if (!interfaces.Any()) { return true; } //No liner interface found

                // For ALL_LINERS this is the lowest layer; for FIRST_LINER_AT_INSTALL it is the
                // chosen outermost liner.
                int lnr_layer = liner_cnx.First().layer;

                List<LinerInterfaceElement> update_interfaces = new List<LinerInterfaceElement>();
                // Only interfaces on the support's side of the connected liner are kept: higher
                // layers when the direction follows the normal, lower layers otherwise, with that
                // list reversed.
                if (Vector3D.Dot(normal, direction) > 0)
                {
                    update_interfaces = interfaces.Where(i => i.layer > lnr_layer).ToList();
                }
                else
                {
                    update_interfaces = interfaces.Where(i => i.layer < lnr_layer).ToList();
                    update_interfaces.Reverse();
                }

                if (!update_interfaces.Any()) { return true; } //No liner interfaces to attach to any nearby surface


                //Merge overlapping intervals
                foreach (LinerInterfaceElement i in update_interfaces)
                {
                    // The staging intervals of the kept interfaces are registered so
                    // UniqueIntervals yields merged intervals to walk.
                    StageIntervals.AddStaging(i.install_stage, i.remove_stage);
                }

                interface_cnx_duration = new List<Tuple<LinerInterfaceElement, LORRAVIA.BoundaryApplicationDuration>>();

                // Each interval goes to the first kept interface that overlaps it. Consecutive
                // intervals won by the same interface are merged into one duration.
                foreach (System.Tuple<LORRAVIA.Stage, LORRAVIA.Stage> intvl in StageIntervals.UniqueIntervals)
                {
                    LinerInterfaceElement update_interface = update_interfaces.Where(i =>
                    StageIntervals.DoStagesOverlap(intvl.Item1, intvl.Item2, i.install_stage, i.remove_stage)).ToList().FirstOrDefault();
                    if (update_interface != null)
                    {
                        //Update first if first is empty, or if the last assigned interface is different from this interface
                        if (!interface_cnx_duration.Any() || update_interface != interface_cnx_duration.Last().Item1)
                        {
                            // A new entry starts when the list is empty or this interval's
                            // interface differs from the previous entry's.
                            interface_cnx_duration.Add(Tuple.Create(update_interface, new LORRAVIA.BoundaryApplicationDuration(intvl.Item1, intvl.Item2)));
                        }
                        else if (update_interface == interface_cnx_duration.Last().Item1) //Update the duration
                        {
                            // The existing duration object is extended in place to end at this
                            // interval's removal stage.
                            interface_cnx_duration.Last().Item2.RemovalStage = intvl.Item2;
                        }
                    }
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Scans the elements connected to ej in their listed order and moves ej to the first one
        /// containing p. On false, ej is left unchanged.
        /// </summary>
        private bool isInsideNeighbouringElement(ref int ej, Point3D p)
        {
            IReadOnlyList<int> neighbourIdx = _m3D.GetElementsConnectedToElement(ej);
            if (neighbourIdx == null) { return false; }
            foreach (int k in neighbourIdx)
            {
                if (_m3D.IsInsideElement(k, p))
                {
                    ej = k;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Picks, from ej and the given candidates, the element whose first excavation stage within
        /// [s_in, s_out] is latest. It returns true whenever the candidate list is non-empty.
        /// </summary>
        private bool getLastExcavatedNeighbouringElement(ref int ej, IList<int> neighbours, LORRAVIA.Stage s_in, LORRAVIA.Stage s_out)
        {
            if (neighbours == null || !neighbours.Any()) { return false; }
            int outid = ej;
            LORRAVIA.Stage outstage = this.getFirstExcavationStage(outid, s_in, s_out);
            foreach (int k in neighbours)
            {
                //Where there is tie, select the first 
                LORRAVIA.Stage kstage = this.getFirstExcavationStage(k, s_in, s_out);
                // A strict comparison keeps the earlier element on ties, so ej wins unless a
                // candidate is excavated later.
                if (this._staged_project.lessThan(outstage, kstage))
                {
                    outid = k;
                    outstage = kstage;
                }
            }
            ej = outid;
            return true;
        }

        /// <summary>
        /// Resolves an element to its graph node through its geometry UID; fails when the element
        /// has no UID or the node is not a GeometryNode.
        /// </summary>
        private bool getGeometryNode(int eID, out LORRAVIA.GeometryNode gn)
        {
            gn = null;
            if (!this._m3D.ElementID_To_GeometryUID.ContainsKey(eID)) { return false; }
            string nodeID = this._m3D.ElementID_To_GeometryUID[eID];
            LORRAVIA.CAD3DNode node = this._geometry_graph.getNodeFromID(nodeID);
            if (!(node is LORRAVIA.GeometryNode)) { return false; }
            gn = node as LORRAVIA.GeometryNode;
            return true;
        }
        /// <summary>
        /// Returns null when the element has no geometry node or the node's role is not a geometry
        /// role.
        /// </summary>
        private LORRAVIA.Stage getFirstExcavationStage(int eID, LORRAVIA.Stage s_in, LORRAVIA.Stage s_out)
        {
            LORRAVIA.GeometryNode gn;
            if (!getGeometryNode(eID, out gn) || !LORRAVIA.CAD3DGraph.IsGeometryRole(gn.Role))
            {
                return null;
            }
            return gn.get_first_excavated_stage(this._staged_project, s_in, s_out);
        }
        /// <summary>
        /// Returns true if any listed element's volume is excavated during the duration.
        /// removal_stage is the earliest such excavation stage, or the duration's own removal stage
        /// when none is earlier.
        /// </summary>
        private bool isExcavatedInDuration(IList<int> eIDs, LORRAVIA.BoundaryApplicationDuration duration, out LORRAVIA.Stage removal_stage)
        {
            bool ret = false;
            LORRAVIA.Stage removal = duration.RemovalStage;
            foreach (int eID in eIDs)
            {
                LORRAVIA.GeometryNode gn;
                if (getGeometryNode(eID, out gn))
                {
                    LORRAVIA.Stage tmp = null;
                    if (duration.IsVolumeExcavatedInDuration(gn, this._staged_project, out tmp))
                    {
                        // Keeps the earlier stage; excavations at stages 3 and 5 in a duration
                        // ending at 7 give 3.
                        removal = this._staged_project.lessThanOrEqual(tmp, removal) ? tmp : removal;
                        ret = true;
                    }
                }
            }
            removal_stage = removal;
            return ret;
        }

        /// <summary>
        /// Stores each face's axis-aligned bounding box with the face's index as the value, so a
        /// tree hit gives a position in faces.
        /// </summary>
        RTree<int> GetFaceRTree(List<List<int>> faces)
        {
            /*prepopulate the Rtree for finding the boundary face*/
            RTree<int> ret = new RTree<int>();
            IReadOnlyList<Point3D> nodes = this._m3D.Nodes;
            for (int i = 0; i < faces.Count; i++)
            {
                List<int> face = faces[i];
                // Only the first three node indices of each face go into its box.
                List<Point3D> fCoord = new List<Point3D>() { nodes[face[0]], nodes[face[1]], nodes[face[2]] };
                Point3D _min, _max;
                Utility.ComputeBoundingBox(fCoord, out _min, out _max);
                // The Rectangle takes its coordinates as min X, min Y, max X, max Y, then min Z,
                // max Z.
                Rectangle r = new Rectangle(_min.X, _min.Y, _max.X, _max.Y, _min.Z, _max.Z);
                ret.Add(r, i);
            }
            return ret;
        }
        /// <summary>
        /// Returns false as soon as one attachment point's small cube overlaps no face bounding
        /// box. This tests box overlap only, not that the point lies on a face.
        /// </summary>
        private bool IsFaceAttachmentOK(Point3D[] face_attachment, List<List<int>> faces, RTree<int> fTree)
        {
            // len becomes the shortest edge of the closed polygon, including the edge from the
            // last point back to the first.
            double len = -1; for (int i = 0; i < face_attachment.Count(); i++)
            {
                double len_i = face_attachment[i].DistanceTo(face_attachment[(i + 1) % face_attachment.Count()]);
                len = len < 0 ? len_i : Math.Min(len_i, len);
            }
            // The search half-width scales with the shortest edge; edges of 2, 3 and 4 give
            // 0.0002.
            double len10000 = len / 10000.0;

            foreach (Point3D p in face_attachment)
            {
                /*Use RTree*/
                Point3D pmin = p - new Point3D(len10000, len10000, len10000), pmax = p + new Point3D(len10000, len10000, len10000);
                Rectangle r = new Rectangle(pmin.X, pmin.Y, pmax.X, pmax.Y, pmin.Z, pmax.Z);
                // An empty attachment array skips this loop and is accepted.
                if (!fTree.Intersects(r).Any()) { return false; }//return false if no intersection
            }
            return true;
        }
    }
}
