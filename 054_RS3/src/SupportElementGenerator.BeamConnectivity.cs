using System.Collections.Generic;
using System.Linq;
using System;
using LORRAVIA;
using EntityOperators.Map;
using devDept.Geometry;
using System.ComponentModel.Design.Serialization;
using System.Runtime.ConstrainedExecution;

using System.Runtime.CompilerServices;

namespace RS3
{
    public partial class SupportElementGenerator : ISerialHierarchicalConvertible
    {
        /// <summary>
        /// A method that constructs the beam to liner connections in 3D
        /// </summary>
        /// <param name="bmgn">The beam geometry node</param>
        private void constructBeamConnectivity(BeamGeometryNode bmgn)
        {
            // Beams that produced no elements have nothing to connect.
            if (bmgn is null || !_beamUID_To_beamElements.ContainsKey(bmgn.UID)) return;

            BeamData bmData = (bmgn.ParentOperation as BeamOperationNode)?.AppliedProperty as BeamData;
            BoundaryApplicationDuration duration = (bmgn.ParentOperation as PropertyApplicatorNode)?.Duration;

            if (bmData is null || duration is null) return;

            if (_geometry_graph.GetSubentitiesOnBoundary(bmgn, out KeyedHashset<string, EntityPiece> eGenConnectedDict))
            {
                // eGenConnectedDict is used before its null check below, so a null dictionary
                // throws here rather than returning.
                List<int> allMeshingFaces = (from id in eGenConnectedDict?.Select(p => p.Key)
                                             where _m3D.GeometryUID_To_ElementIDs.ContainsKey(id)
                                             from fid in _m3D.GeometryUID_To_ElementIDs[id]
                                             select fid).ToList();

                if (eGenConnectedDict is null || !eGenConnectedDict.Any() || allMeshingFaces is null || !allMeshingFaces.Any()) return;

                foreach (var be in _beamUID_To_beamElements[bmgn.UID])
                {
                    // Fewer than two nodes cannot define an edge to look up boundary faces.
                    if (be.nIDs_unjointed.Count < 2) continue;

                    // Get all the elements on the boundary faces connected to the edge
                    var connEIDs = _m3D.GetElementsOnBoundaryFacesConnectedToEdge(be.nIDs_unjointed.ToList());
                    // Only elements on faces of geometry bordering this beam are candidates.
                    var intersectEIDs = connEIDs.Intersect(allMeshingFaces);

                    if (intersectEIDs is null || !intersectEIDs.Any()) continue;

                    // Connections are set only when at least one node found a liner.
                    if (IsBeamAttachedToLiner(be, duration, intersectEIDs.ToList(), out Dictionary<int, System.Tuple<string, string>> lnr_cnx_uid))
                        be.SetLinerElementConnection(lnr_cnx_uid);
                }
            }
        }

        /// <summary>
        ///     Gets the adjacent active two-noded liner element to the current node
        /// </summary>
        /// <param name="nID"></param>
        /// <param name="lining_elements"></param>
        /// <returns></returns>
        private List<ILiningElement> GetAdjLinerElementOnEdge(BeamElement be, int nID, List<ILiningElement> lining_elements)
        {
            // Without interface elements there is only one liner layer, so the list needs no
            // filtering.
            if (!lining_elements.Any(l => l is LinerInterfaceElement)) return lining_elements;

            // A list with interface elements but no LinerElement is returned unfiltered.
            if (!(lining_elements.FirstOrDefault(l => l is LinerElement) is LinerElement current_liner_element)) return lining_elements;

            Vector3D cnormal = current_liner_element.normal.Clone() as Vector3D;
            cnormal.Normalize();

            Vector3D bnormal = be.normal.Clone() as Vector3D;
            bnormal.Normalize();


            // be normal is pointing inwards
            // if cnormal == bnorma, want the lowest layer
            // if cnormal != bnormal, want the highest layer
            int layer_i = Vector3D.Dot(cnormal, bnormal) > 0 ? lining_elements.Min(l => l.layer) : lining_elements.Max(l => l.layer);

            var adj_elements = lining_elements.Where(l => l.layer == layer_i).ToList();

            // If the chosen layer starts with an interface element, the whole unfiltered list is
            // kept rather than returning no liner.
            return adj_elements.First() is LinerElement ? adj_elements : lining_elements;
        }

        /// <summary>
        ///     Gets the adjacent active two-noded liner element to the current node
        /// </summary>
        /// <param name="nID"></param>
        /// <param name="lining_elements"></param>
        /// <returns></returns>
        private List<ILiningElement> GetAdjLinerElementAtNode(BeamElement be, int nID, List<ILiningElement> lining_elements)
        {
            if (!lining_elements.Any(l => l is LinerInterfaceElement)) return lining_elements;

            if (!(lining_elements.FirstOrDefault(l => l is LinerElement) is LinerElement current_liner_element)) return lining_elements;

            Vector3D cnormal = current_liner_element.normal.Clone() as Vector3D;

            // A beam reaching out on the positive side of the liner normal takes the highest
            // layer, otherwise the lowest, so each node picks the layer the beam touches.
            int layer_i = IsBeamOnSide(be, nID, cnormal) ? lining_elements.Max(l => l.layer) : lining_elements.Min(l => l.layer);

            var adj_elements = lining_elements.Where(l => l.layer == layer_i).ToList();

            return adj_elements.First() is LinerElement ? adj_elements : lining_elements;
        }

        /// <summary>
        ///     Whether the beam is attached to the liner
        /// </summary>
        /// <param name="be"></param>
        /// <param name="duration"></param>
        /// <param name="eID_cxn"></param>
        /// <param name="lnr_cnx_uid"></param>
        /// <returns></returns>
        bool IsBeamAttachedToLiner(BeamElement be, BoundaryApplicationDuration duration, IReadOnlyList<int> eID_cxn, out Dictionary<int, Tuple<string, string>> lnr_cnx_uid)
        {
            lnr_cnx_uid = new Dictionary<int, Tuple<string, string>>();

            var be_edge_nIDs = be.nIDs_unjointed;
            var nIDs_to_liningE_dict = new Dictionary<int, List<Tuple<string, List<ILiningElement>>>>();

            // Get all the connected elements to the 2-noded beam element that are present at
            // the same stage as the beam
            foreach (int nID in be_edge_nIDs)
                if (GetLiningElementsAtNodeAtStage(nID, duration, out var lining_elements))
                    nIDs_to_liningE_dict[nID] = lining_elements;

            if (!nIDs_to_liningE_dict.Any()) return false;

            // Check whether the beam nodes share lining elements, i.e. the beam
            // runs along the liner
            bool is_beam_aligned = false;
            // With a single node in the map there is nothing to share, so the beam is treated as
            // crossing the liner and each node is resolved on its own.
            if (nIDs_to_liningE_dict.Count > 1)
            {
                // Start from every element at the first node and intersect with each node in turn;
                // what survives touches all beam nodes, meaning the beam runs along that liner.
                IEnumerable<ILiningElement> shared_elements = nIDs_to_liningE_dict.First().Value.SelectMany(t => t.Item2);
                foreach (var pair in nIDs_to_liningE_dict)
                {
                    shared_elements = shared_elements.Intersect(pair.Value.SelectMany(t => t.Item2));
                }
                shared_elements = shared_elements.ToList();
                if (shared_elements.Any())
                {
                    foreach (int nID in nIDs_to_liningE_dict.Keys.ToList())
                    {
                        var pairs = nIDs_to_liningE_dict[nID];
                        // Node entries with no shared element are dropped, and every kept entry
                        // receives the same layer-filtered shared set, so all nodes agree on one
                        // liner.
                        nIDs_to_liningE_dict[nID] = pairs.Where(pair => pair.Item2.Any(e => shared_elements.Contains(e))).Select(pair => new Tuple<string, List<ILiningElement>>(pair.Item1, GetAdjLinerElementOnEdge(be, nID, shared_elements.ToList()))).ToList();
                    }
                    is_beam_aligned = true;
                }
            }


            // If the beam does not run along the liner
            if (!is_beam_aligned)
            {
                foreach(int nID in nIDs_to_liningE_dict.Keys.ToList())
                    nIDs_to_liningE_dict[nID] = nIDs_to_liningE_dict[nID].ToList().Select(pair => new Tuple<string, List<ILiningElement>>(pair.Item1, GetAdjLinerElementAtNode(be, nID, pair.Item2))).ToList();
            }

            foreach (var pair in nIDs_to_liningE_dict)
            {
                int nID = pair.Key;
                List<Tuple<string, List<ILiningElement>>> lnr_elements = pair.Value;

                var linElements = (from t in lnr_elements
                                   from le in t.Item2
                                   select new Tuple<string, ILiningElement>(t.Item1, le)).ToList();

                // Sort them into ascending layer num
                linElements.Sort((t1, t2) => t1.Item2.layer - t2.Item2.layer);

                // Installation stage of the first liner element
                LORRAVIA.Stage first_lining_stage = linElements.FirstOrDefault(t => t.Item2 is LinerElement)?.Item2.install_stage;

                // Selecting the elements installed or removed at that stage
                var specific_stage_linElements = linElements.Where(t => t.Item2.install_stage == first_lining_stage || t.Item2.remove_stage == first_lining_stage);

                // Prefer the elements that are not stage generated, if there are any
                var named_stage_linElements = specific_stage_linElements.Where(t => !t.Item1.Contains(Names.GEN_NAME));
                // Stage generated names are used only when no named element remains.
                if (named_stage_linElements.Any())
                    specific_stage_linElements = named_stage_linElements;

                if (specific_stage_linElements.Any())
                {
                    // The connection uid and the liner uid come from the same first LinerElement,
                    // giving each node one pair of uids.
                    string cnx_uid = specific_stage_linElements.FirstOrDefault(t => t.Item2 is LinerElement)?.Item1;
                    LinerElement wind_lnr = specific_stage_linElements.FirstOrDefault(t => t.Item2 is LinerElement)?.Item2 as LinerElement;

                    // A node whose filtered set holds no LinerElement is skipped by this check.
                    if (cnx_uid != null && wind_lnr != null)
                        lnr_cnx_uid[nID] = new Tuple<string, string>(cnx_uid, wind_lnr.uID);
                }
            }

            return lnr_cnx_uid != null && lnr_cnx_uid.Any();
        }

        /// <summary>
        ///     Check wether the beam is on the correct on top of the liner element given the liner element normal
        /// </summary>
        /// <param name="be"></param>
        /// <param name="nid"></param>
        /// <param name="lnormal"></param>
        /// <returns></returns>
        private bool IsBeamOnSide(BeamElement be, int nid, Vector3D lnormal)
        {
            if (be.nIDs_unjointed.Count < 2) return false;

            Point3D fP = null, sP = null;

            // Only the first two node ids are checked; any other nid returns false through the
            // null check below.
            if (be.nIDs_unjointed[0] == nid)
            {
                fP = be.nodes[0].Clone() as Point3D;
                sP = be.nodes[1].Clone() as Point3D;
            }
            else if (be.nIDs_unjointed[1] == nid)
            {
                fP = be.nodes[1].Clone() as Point3D;
                sP = be.nodes[0].Clone() as Point3D;
            }

            if (fP is null || sP is null) return false;

            Plane nP = new Plane(fP, lnormal);
            // A positive signed distance means the far beam node lies on the side the normal
            // points to; a beam lying in the liner plane gives false.
            return nP.DistanceTo(sP) > 0;
        }


        private bool GetLiningElementsAtNodeAtStage(int nID, BoundaryApplicationDuration duration, out List<Tuple<string, List<ILiningElement>>> lining_elements)
        {
            lining_elements = new List<Tuple<string, List<ILiningElement>>>();

            if (!(_nids_to_liningElement?.ContainsKey(nID) ?? false)) return false;

            // An element counts as present when the beam's installation stage falls within its
            // install to remove interval.
            var StageIntervals = new StageIntervals(_staged_project);

            foreach (var pair in _nids_to_liningElement[nID])
            {
                var uid = pair.Key;
                var nids_to_lining_elements = pair.Value.Where(lnr_e => StageIntervals.Contains(lnr_e.install_stage, lnr_e.remove_stage, duration.InstallationStage)).ToList();


                // Groups with no element present at that stage are left out, so each kept tuple
                // has at least one element.
                if (nids_to_lining_elements.Any())
                    lining_elements.Add(System.Tuple.Create(uid, nids_to_lining_elements));
            }

            return lining_elements.Any();
        }

    }
}
