using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using Serilog;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Write compute file interfaces material properties based on list check for validity in the study regions.
        /// Also if there are study regions also write the special interface ssr material properties
        /// </summary>
        /// <param name="s"></param>
        private void write_interface_properties(LORRAVIA.Stage s)
        {
            var first_stage = project.Stages.First();
            // Every used interface is written in the first stage; later stages write only those
            // listed for that stage, and skip the section when none are listed.
            if (s != first_stage && !stage_to_usedInterfaces.ContainsKey(s)) return;
            // No interfaces used means no "joint material types:" heading at all.
            if (!usedInterfaces.Any()) return;

            fw.WriteLine("joint material types:");
            foreach (var interface_data in usedInterfaces)
            {
                if (s == first_stage || stage_to_usedInterfaces[s].Contains(interface_data))
                    write_interface_property(s,interface_data , usedInterfaces.IndexOf(interface_data));
            }

            // The ssr and no-slip copies carry their own material indices, so they are written
            // after the normal list and for every stage.
            foreach (var interface_data in usedInterfaces)
            {
                if (usedInterfaceData_to_ssrInterfaceData.ContainsKey(interface_data))
                {
                    // write it as a special interface 
                    var ssr_data = usedInterfaceData_to_ssrInterfaceData[interface_data];
                    var new_interface_data = ssr_data.Item2;
                    var new_inteface_data_idx = ssr_data.Item1; // this is the material itself
                    write_interface_property(s,new_interface_data, new_inteface_data_idx);
                }
            }

            foreach (var interface_data in usedInterfaces)
            {
                if (_PlasticStudyRegion.NoSlipInterfaceData.ContainsKey(interface_data))
                {
                    var (faked_data_idx, faked_data) = _PlasticStudyRegion.NoSlipInterfaceData[interface_data];

                    write_interface_property(s,faked_data, faked_data_idx);
                }
            }

            fw.WriteLine();
        }

        /// <summary>
        /// Write the liner element given the input.  If the liner is relative in this stage, then
        /// we are going to use the relative data, otherwise we are going to use the non-relative data as is
        /// </summary>
        private string write_add_liner_layer_element(LinerElement lle, LORRAVIA.LinerLayerData lnr, string gnID,
            int layer_idx)
        {
            // All element and node IDs are zero-based internally and written one-based.
            string s = (lle.eID + 1) + " ";
            List<int> nids = lle.nIDs;
            string eltype = nids.Count == 4 ? "Q4" : 
                nids.Count == 8 ? "Q8" :
                nids.Count == 3 ? "T3" :
                nids.Count == 6 ? "T6" : "ERROR";
            s += "type: PLATE_CSF_3D_" + eltype + "_D_E ";
            string ss_ns = "nodes: [";
            for (int i = 0; i < nids.Count; ++i)
            {
                ss_ns += (nids[i] + 1) + (i < nids.Count - 1 ? "," : "");
            }

            ss_ns += "] ";
            s += ss_ns;

            if (lnr.IsRelativeStagingOn())
            {
                // find the corresponding relative liner from the data structure and get its index for use in the
                // those below
                var relative_idx = usedRelativeLiners.Find(
                        l => l.Item2 == gnID && l.Item4 == layer_idx)
                    .Item5;

                // Inside a plastic study region the elastic copy of the relative liner data
                // replaces the relative index.
                if (_PlasticStudyRegion.UseElasticRelativeLinerData(relative_idx,
                    lle.nIDs_unjointed, out int d_idx))
                {
                    relative_idx = d_idx;

                    if (!_PlasticStudyRegionUsed) _PlasticStudyRegionUsed = true;
                }

                // Material 0 is written when the element is removed at or before install;
                // otherwise indices are shifted by one so that material numbers start at plate1.
                var mat_number = (project.lessThanOrEqual(lle.remove_stage, lle.install_stage)) ? 0 :
                relative_idx + 1;
                s += "material: plate" + mat_number;
            }
            else
            {
                var layer_number = usedLinerLayers.IndexOf(lnr);

                // figure out if this is in an SR and if so, use the PSS data if needed
                if (_PlasticStudyRegion.UseElasticLinerData(lnr,lle.nIDs_unjointed, out int d_idx))
                {
                    layer_number = d_idx;

                    if (!_PlasticStudyRegionUsed) _PlasticStudyRegionUsed = true;
                }

                var mat_number = project.lessThanOrEqual(lle.remove_stage, lle.install_stage) ? 0 :
                    layer_number + 1;
                s += "material: plate" + mat_number;
            }

            return s;
        }

        /// <summary>
        /// Using the order of interface elements in the mesher, create the correct compute file element index order.
        /// </summary>
        /// <param name="nids"></param>
        /// <returns></returns>
        List<int> swap_interface_element_node_order(List<int> nids)
        {
            List<int> new_nids = new List<int>(nids.Count);

            // Nodes on one face: corners only, or corners plus the same number of mid-side nodes.
            // For a 12-node joint with triangular faces that is 3 * 2 = 6.
            int nnodes_per = femsh.HasMidSideNodes ?
                2 * femsh.NumCornersPerFace : femsh.NumCornersPerFace;

            // n is half the node count, so the first face's nodes come after the second face in
            // the output; with 12 nodes and mid-side nodes, GetRange(6,6) then GetRange(0,6).
            int n = nids.Count() / 2;

            new_nids.AddRange(nids.GetRange(n, nnodes_per));
            new_nids.AddRange(nids.GetRange(0, nnodes_per));

            return new_nids;
        }

        /// <summary>
        /// Given a particular nID order from the mesher's point of view, create a node list corresponding 
        /// to the order of nodes giving to the compute file.
        /// </summary>
        /// <param name="nidx"></param>
        /// <returns></returns>
        List<int> reorder_interface_element_nodes(List<int> nidx)
        {
            List<int> new_nids = new List<int>(nidx.Count);
            if (femsh.HasMidSideNodes)
            {
                int ncorner = femsh.NumCornersPerFace;
                new_nids.AddRange(nidx.GetRange(0, ncorner));
                // With mid-side nodes the element list is corners A, mid-sides A, corners B,
                // mid-sides B; the output wants corners A, corners B, mid-sides A, mid-sides B.
                // With 3 corners, indices 0-2, 6-8, 3-5, 9-11.
                new_nids.AddRange(nidx.GetRange(2*ncorner, ncorner));
                new_nids.AddRange(nidx.GetRange(ncorner, ncorner));
                new_nids.AddRange(nidx.GetRange(3*ncorner, ncorner));
            }
            else
            {
                // Without mid-side nodes the order already matches, and the same list instance is
                // returned rather than a copy.
                new_nids = nidx;
            }

            return new_nids;
        }

        /// <summary>
        /// Write the liner interface element given the input.  Inside a plastic study region the
        /// no-slip interface data is used if needed.
        /// </summary>
        private string write_add_interface_element(LinerInterfaceElement lie, LORRAVIA.InterfaceData lnr)
        {
            if (lie == null || lnr == null || usedInterfaces == null) 
                return "";

            string s = (lie.eID + 1) + " ";
            string eltype = lie.nIDs.Count == 8 ? "Q8" : lie.nIDs.Count == 16 ? "Q16" : lie.nIDs.Count == 6 ? "T6" :
                lie.nIDs.Count == 12 ? "T12" : "ERROR";
            s += "type: JOINT_CSF_3D_" + eltype + "_D_E ";
            string ss_ns = "nodes: [";
            for (int i = 0; i < lie.nIDs.Count; ++i)
            {
                ss_ns += (lie.nIDs[i] + 1) + (i < lie.nIDs.Count - 1 ? "," : "");
            }

            ss_ns += "] ";
            s += ss_ns;

            var mat_number = usedInterfaces.IndexOf(lnr);

            // Inside a plastic study region the no-slip copy of the interface material is used in
            // place of the normal one.
            if (_PlasticStudyRegion.UseNoSlipInterfaceData(lnr, lie.nIDs_unjointed, out int ng))
            {
                mat_number = ng;
                if (!_PlasticStudyRegionUsed)
                    _PlasticStudyRegionUsed = true;
            }
            // Same shift as for plates: joint0 marks an element removed at or before install, else
            // the interface index plus one.
            var mat_number_out = (project.lessThanOrEqual(lie.remove_stage, lie.install_stage)) ? 0 :
                mat_number + 1;
            s += "material: joint" + mat_number_out;

            return s;
        }

        /// <summary>
        /// Write an interface element where we directly state the material number, element index, etc.
        /// To be used to over write elements (such as shotcrete hiding -> corrosion)
        /// </summary>
        private string write_add_interface_element(int eid, IList<int> nidx, int lidx)
        {
            if (nidx == null) return "";

            string s = (eid + 1) + " ";
            string eltype = nidx.Count == 8 ? "Q8" : nidx.Count == 16 ? "Q16" : nidx.Count == 6 ? "T6" :
                nidx.Count == 12 ? "T12" : "ERROR";
            s += "type: JOINT_CSF_3D_" + eltype + "_D_E ";
            string ss_ns = "nodes: [";
            for (int i = 0; i < nidx.Count; ++i)
            {
                ss_ns += (nidx[i] + 1) + (i < nidx.Count - 1 ? "," : "");
            }

            ss_ns += "] ";
            s += ss_ns;

            // lidx is written as is, with no shift; the caller supplies the final material number.
            s += "material: joint" + lidx;

            return s;
        }

        /// <summary>
        /// The key-value pairs are flattened as old node, new node, old node, new node; the order
        /// follows the dictionary's enumeration.
        /// </summary>
        private string write_change_lining_element(int eID, Dictionary<int, int> d)
        {
            // split up dictionary to a flat list of pairs
            var list = new List<int>();
            foreach (var k in d)
            {
                list.Add(k.Key);
                list.Add(k.Value);
            }

            return write_change_element(eID, list);
        }

        private string write_change_element(int eidx, IReadOnlyList<int> jnidx)
        {
            string s = "";
            s += (eidx + 1) + " nodes: [";
            for (int i = 0; i < jnidx.Count(); ++i)
            {
                int j = jnidx[i];
                s += (j + 1);
                s += (i == jnidx.Count - 1) ? "" : ",";
            }

            // Each change line ends its own newline, so the caller writes it with Write, not
            // WriteLine.
            s += "]" + Environment.NewLine;
            return s;
        }

        private void write_liners(LORRAVIA.Stage s, Dictionary<int, ElementBase> updated_ses, StagedJointTracker sjt)
        {
            // Without liner elements nothing is written for this stage, not even empty section
            // headings.
            if (liner_elements == null || !liner_elements.Any()) return;
            if (sjt == null) throw new Exception("Error creating lining elements");

            var project = this.project;
            var c_femsh = project.GetFEMesh;
            var liners = project.RS3ModelGraph.getModelLeaves().OfType<LinerGeometryNode>().ToList();
            // Sorted by node ID, so a node found twice is written once and the nodes come out in
            // ascending order.
            SortedDictionary<int, string> new_node_strings = new();
            // Keyed by slave and new node pair, so repeated links collapse to one line.
            SortedDictionary<(int, int), string> new_slave_strings = new();
            List<string> new_elem_strings = new();
            List<string> change_elem_strings = new();
            List<string> delete_elem_strings = new();

            var already_removed_les  = new HashSet<ILiningElement>(); // so we don't delete same element twice 

            foreach (var l in liners)
            {
                var installation_stage = (l.ParentOperation as PropertyApplicatorNode).Duration.InstallationStage;
                var removal_stage = (l.ParentOperation as PropertyApplicatorNode).Duration.RemovalStage;
                // Liners not active in this stage are skipped: installed later, or removed before
                // it.
                if (project.lessThan(s, installation_stage) || project.lessThan(removal_stage, s)) continue;

                LiningData lprop = (l.ParentOperation as LinerOperationNode).AppliedProperty as LiningData;

                if (!liner_elements.TryGetValue(l.UID, out var layers))
                {
                    Log.Error("ComputeFileWriter: liner elements are not defined for this liner: {LinerName} in Stage {Stage}",
                        l.Name, s.Name);
                    Result.WarningMessage += "Error in compute file: liner elements are not defined for this liner: " + l.Name + " in Stage " +
                                     s.Name + Environment.NewLine;
                    continue;
                }

                HashSet<(string, int)> removed_les = new();

                foreach (var ci in lprop.Composition)
                {
                    var idx = (lprop.Composition.IndexOf(ci));

                    if (!layers.Contains(idx))
                    {
                        Log.Error("ComputeFileWriter: liner elements are not defined for this liner: {LinerName} layer {Layer}",
                            l.Name, idx);
                        Result.WarningMessage += "Error in compute file: liner elements are not defined for " + l.Name +
                                         " layer " + idx + Environment.NewLine;
                        continue;
                    }


                    if (lprop.HasInterface)
                    {
                        // compute the new interface nodeIDs
                        nID = c_femsh.SupportElements.NumberInterfaceNodesAndElements(l, lprop, idx, s, nID);

                        // obtain the new interface nodes and add them to the output
                        var new_nodes = c_femsh.SupportElements.GetNewInterfaceNodes(l.UID, s);
                        foreach (var n in new_nodes)
                        {
                            // The new interface node is written at the coordinates of its dual
                            // node.
                            new_node_strings[n.nID] = write_add_node(n.nID, (femsh.Nodes[n.nID_dual]));
                        }
                        foreach (var n in new_nodes)
                        {
                            if (c_femsh.SupportElements.GetSlaveNodeID(l.UID, s, n, out var slave_nid))
                                new_slave_strings[(slave_nid, n.nID)] = write_add_slave_node(slave_nid, n.nID);
                        }
                    }

                    foreach (var le in layers[idx])
                    {
                        if (le.install_stage != s) continue;

                        // only output if liner is applicable
                        if (le is LinerElement li && ci.Item is LinerLayerData lld)
                        {
                            // An element whose removal stage is at or before its install stage is
                            // recorded in removed_les and is neither numbered nor written; the
                            // delete pass below skips it.
                            if (project.lessThanOrEqual(li.remove_stage, li.install_stage)) // setting removal stage to install stage removes support element
                            {
                                removed_les.Add((li.uID, li.eID));
                                continue;
                            }

                            // eID is taken from the running counter only for elements that are
                            // written, so removed-at-install elements use no number.
                            li.eID = eID++;
                            if (li.nIDs.Any(n => n < 0))
                            {
                                // check if just created
                                c_femsh.SupportElements.SetLiningElementNIDs(l, lprop, idx, s, new List<ILiningElement>{le});
                            }

                            string s2 = write_add_liner_layer_element(li, lld, l.UID, idx);
                            new_elem_strings.Add(s2);
                        }
                        else if (le is LinerInterfaceElement && ci.Item is InterfaceData id)
                        {
                            LinerInterfaceElement lie = le as LinerInterfaceElement;
                            // Only 6- or 12-node interface elements pass here; the Q8 and Q16
                            // labels in the writer are never reached from this path.
                            if (lie.nIDs.Count != 6 && lie.nIDs.Count != 12)
                            {
                                Log.Error("ComputeFileWriter: liner interface elements are not correctly defined for this liner: {LinerName} layer {Layer}",
                                    l.Name, idx);
                                Result.WarningMessage += "Error in compute file: liner elements are not correctly defined for " + l.Name +
                                                 " layer " + idx + Environment.NewLine;

                                throw new Exception(
                                    "Error: Invalid lining composition. Please check the sequencing " +
                                    "applied for composite liner and try Mesh > Reconstruct All Support elements to update support elements.");
                            }

                            if (lie.isAttachedToVoid) continue; // this does not exist anymore


                            lie.eID = eID++;
                            // Elements installed before the interface have their faces the other
                            // way round, so the two halves are swapped first.
                            if (!lie.isAfterInterface)
                            {
                                // need to swap the element nodes
                                lie.nIDs = swap_interface_element_node_order(lie.nIDs);
                            }
                            // Reordering must run after the optional swap, because the reorder
                            // assumes the face order the swap produces.
                            lie.nIDs = reorder_interface_element_nodes(lie.nIDs);

                            string s2 = write_add_interface_element(lie, id);

                            // output liner info and infer joint info
                            new_elem_strings.Add(s2);

                            // Interface elements are kept in the joint tracker so joint data can
                            // be output later; removing one below takes it out again.
                            _jtp?.Add(lie, id);
                            
                        }
                    }

                }

                // Deletions run in a second pass, after all elements of this liner in this stage
                // have been numbered and added.
                foreach (var ci in lprop.Composition)
                {
                    var idx = (lprop.Composition.IndexOf(ci));
                    if (!layers.Contains(idx))
                    {
                        Log.Error("ComputeFileWriter: liner elements are not defined for this liner: {LinerName} layer {Layer}",
                            l.Name, idx);
                        Result.WarningMessage += "Error in compute file: liner elements are not defined for " + l.Name +
                                         " layer " + idx + Environment.NewLine;
                        continue;
                    }

                    List<int> eids = new List<int>();
                    // output les to be removed
                    foreach (var le in layers[idx])
                    {
                        // can't remove it again, can't remove if had been removed, and it's not a parent layer
                        if (le is LinerInterfaceElement lie && lie.isAttachedToVoid) continue;
                        // Elements never written (removed at install, or installed after the last
                        // stage) and those not removed in this stage are not deleted.
                        if (removed_les.Contains((le.uID, le.eID)) 
                            || le.install_stage == RS3Stage.AFTER_LAST ||
                            le.remove_stage != s) continue;
                        

                        eids.Add(le.eID);
                        already_removed_les.Add(le);

                        
                        if (le is LinerInterfaceElement)
                        {
                            // remove it from our data structure, so it's not output in compute file
                            _jtp.Remove(le.eID);
                        }
                    }

                    if (eids.Any())
                    {
                        string s3 =  write_remove_elements(eids);
                        delete_elem_strings.Add(s3);
                    }
                }

                // change staging elements
                foreach (var ci in lprop.Composition)
                {
                    var idx = (lprop.Composition.IndexOf(ci));
                    if (!layers.Contains(idx)) continue; // no need to throw another error
                    // output les to be changed

                    foreach (var le in layers[idx])
                    {
                        // Only elements active through this stage get node changes; an element
                        // removed in this stage is left alone.
                        if (project.lessThan(s, le.install_stage) || project.lessThanOrEqual(le.remove_stage, s)) continue;

                        var d = c_femsh.SupportElements.GetStagingByInterfaces(l.UID, le, s);
                        var more_cx_nodes = new Dictionary<int, int>(); // this is a local thing only
                        if (updated_ses != null)
                        {
                            var sup_el = new HashSet<int>();
                            if (le is LinerElement lnr && lnr.isOnSolid && lnr.eID_base >= 0) // is a parent lining
                                sup_el.Add(!lnr.after_interface ? lnr.eID_base : lnr.eID_cxn); // either before or after interface
                            else if (le is LinerInterfaceElement hlnr && hlnr.isEndInterface)
                            {
                                // the beginning / liner element was modified
                                if (hlnr.layer == 0 & hlnr.eID_base >= 0)
                                    sup_el.Add(hlnr.eID_base);
                                sup_el.Add(hlnr.eID_cxn);
                            }

                            // Without a base or connecting element to look up, no node updates
                            // apply and the staging change for this element is skipped too.
                            if (!sup_el.Any()) continue; // only relevant when (1) you already write out elements or (2) you are doing something before the model is created

                            foreach (var i in sup_el)
                            {
                                if (updated_ses.TryGetValue(i, out var el))
                                {
                                    var l_updates = el.GetInitialAndUpdated();
                                    if (l_updates == null || !l_updates.Any()) continue;

                                    foreach (var u in l_updates)
                                    {
                                        var out_nid = u.Item2;
                                        var new_nid = u.Item3;

                                        // we only need to change it if the update is also applied to the defined new lining's install stage
                                        if (out_nid != new_nid
                                            && le.nIDs.Contains(out_nid) // nid is in lining 
                                            && !le.nIDs.Contains(new_nid)) // we haven't already changed it (change it only once)
                                        {
                                            
                                            more_cx_nodes[out_nid] = new_nid;
                                        }
                                    }
                                }
                            }
                        }

                        // The extra remaps are stored on the element before being merged into the
                        // stage's change map.
                        le.AddJointNodeStaging(s, more_cx_nodes);
                        foreach (var kv in more_cx_nodes)
                        {
                            // Updates from changed base elements override the interface staging
                            // for the same old node.
                            d[kv.Key] = kv.Value;
                        }

                        // we have elements to change
                        if (d.Any())
                        {
                            // if it's an interface element attached to a void, we don't need to change it
                            var lie = le as LinerInterfaceElement;
                            if (lie != null && lie.isAttachedToVoid) continue;
                            // counter intuitive, but we have to change compute file elements so output continues to work correctly
                            string s3 = write_change_lining_element(le.eID, d);
                            change_elem_strings.Add(s3);
                        }
                    }
                }
            }


            if (new_node_strings.Any())
            {
                fw.WriteLine("add nodes:");
                foreach (var s1 in new_node_strings)
                {
                    fw.Write(s1.Value);
                }

                fw.WriteLine();
            }

            if (new_slave_strings.Any())
            {
                fw.WriteLine("slave:");
                foreach (var s1 in new_slave_strings)
                {
                    fw.Write(s1.Value);
                }

                fw.WriteLine();
            }

            if (new_elem_strings.Any())
            {
                fw.WriteLine("add elements:");
                foreach (var s1 in new_elem_strings)
                {
                    fw.WriteLine(s1);
                }
                fw.WriteLine();
            }


            if (change_elem_strings.Any())
            {
                fw.WriteLine("change element nodes:");
                foreach (var cs in change_elem_strings)
                {
                    fw.Write(cs);
                }

                fw.WriteLine();
            }

            // Deletions are buffered rather than written straight away, unlike the other sections,
            // so they appear wherever the buffer is flushed.
            if (delete_elem_strings.Any())
            {
                List<string> temp = new List<string>();
                temp.Add("delete elements:");
                temp.AddRange(delete_elem_strings);
                temp.Add("");
                buffer_txts(temp);
            }
        }



        string load_to_string(Stage s, RS3LoadConditions dbc, IEnumerable<int> nids, devDept.Geometry.Vector3D orientation)
        {
            if (s == null || dbc == null || nids == null || orientation == null)
                return null;

            string numstr = "numnodes: " + nids.Count().ToString() + " n:";
            foreach (int i in nids)
            {
                numstr += " " + (i + 1);
            }

            numstr += " tx: " + orientation.X + " ty: " + orientation.Y + " tz: " + orientation.Z;

            return numstr;
        }
    }
}
