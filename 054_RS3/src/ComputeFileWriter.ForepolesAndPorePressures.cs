/*
 * Writes the stage-by-stage sections of the RS3 compute file for pile forepoles and for pore-water
 * pressures. write_pile_forepoles walks the pile forepole geometry nodes that are active at a
 * stage. It gives elements installed at that stage IDs from the shared eID and nID counters and
 * writes their add blocks, then writes the delete, forces and solid restraints blocks it has
 * gathered. write_water_pore_pressures reads the phreatic condition of each external volume and
 * collects nodal pressures from user values, point sets and water surfaces, plus node pairings
 * from interpolation surfaces. It writes these one-based, repeating each line for joint node IDs
 * held by the StagedJointTracker.
 */
using EntityOperators.Map;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace RS3
{
    /// <summary>
    /// The class for writing the RS3 file which controls the computation.
    /// </summary>
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Writes everything pile forepoles add to stage s. Add nodes, add elements and add
        /// forepoles blocks are written at once for each pile location. Delete, force and
        /// displacement commands are collected over all piles and written together at the end.
        /// Element and node IDs are set only in the call for an element's install stage and are
        /// stored on the element, so stages must be written in order for later removals and forces
        /// to see valid IDs.
        /// </summary>
        private void write_pile_forepoles(Stage s)
        {
            // pfp_elements is indexed by geometry node UID and then by location index. With no
            // entries there is nothing to write.
            if (pfp_elements == null || !pfp_elements.Any())
                return;

            var proj = this.project;
            var pfp_nodes = proj.RS3ModelGraph.getModelLeaves().OfType<PFPGeometryNode>().ToList();
            // Keyed by node ID, so a node returned by two elements is written once. Sorted, so the
            // add nodes block lists IDs in ascending order.
            SortedDictionary<int, Point3D> nodes = new SortedDictionary<int, Point3D>();

            List<string> pfp_add_elements = new List<string>();
            List<string> pi_elements = new List<string>();
            List<string> remove_elements = new List<string>();

            List<string> displacements = new List<string>();
            List<string> solid_restraints = new List<string>();


            foreach (var pfp in pfp_nodes)
            {
                // The install and removal stages come from the duration of the parent operation,
                // which is cast with as to a PropertyApplicatorNode.
                Stage installStage = (pfp.ParentOperation as LORRAVIA.PropertyApplicatorNode).Duration.InstallationStage;
                Stage removalStage = (pfp.ParentOperation as LORRAVIA.PropertyApplicatorNode).Duration.RemovalStage;
                // The active window includes both ends. With install at stage 2 and removal at
                // stage 5, stages 2 through 5 are processed, so the removal stage itself is
                // reached and its delete commands can be written.
                if (!proj.lessThan(s, installStage) && !proj.lessThan(removalStage, s))
                {

                    // Entry i of the lookup holds the elements of the pile at location i, in their
                    // list order from first to last.
                    var lookup = this.pfp_elements[pfp.UID];
                    var appliedProperty = ((pfp.ParentOperation as PFPOperationNode).AppliedProperty) as PFPData;

                    // Each start/end location pair is one pile, and each one is handled
                    // separately.
                    for (int i = 0; i < pfp.StartLocations.Count(); i++)
                    {
                        var pfpi_elements = lookup[i].ToList();
                        for (int j = 0; j < pfpi_elements.Count; j++)
                        {
                            IPFPElement el = pfpi_elements[j];
                            // Only elements whose own install stage is s get new IDs and add
                            // commands. Elements installed earlier keep the IDs set in an earlier
                            // call.
                            if (el.install_stage.Equals(s))
                            {
                                //install nodes and elements
                                //update ID and add nodes/elements to element/node collections
                                if (el is PFPElement)
                                {
                                    (el as PFPElement).eID = eID;
                                    // eID is a counter shared by the writer, so each installed
                                    // element takes the next free element ID whatever its kind.
                                    eID++;
                                }
                                else if (el is PFPInterfaceElement)
                                {
                                    (el as PFPInterfaceElement).eID = eID;
                                    eID++;
                                }
                                else if (el is PFPConnectionElement)
                                {
                                    (el as PFPConnectionElement).eID = eID;
                                    eID++;
                                }


                                if (el is PFPElement)
                                {
                                    // nIDs is rebuilt from scratch, so the element ends up with
                                    // exactly one ID per node.
                                    el.nIDs.Clear();
                                    for (int n_index = 0; n_index < el.nodes.Count(); n_index++)
                                    {
                                        int nid = -1;
                                        // The first element of a pile gets fresh IDs for all its
                                        // nodes. Every later element gets fresh IDs for all nodes
                                        // but its first, which reuses the element just before it
                                        // in the list. With nID at 10 and three two-node segments,
                                        // the IDs are 10,11 then 11,12 then 12,13, so the segments
                                        // form one chain.
                                        if (el == pfpi_elements.First() || n_index != 0)
                                        {
                                            nid = nID;
                                            nID++;
                                        }
                                        else
                                        {
                                            //first node of a following element, shared with the end node of the previous element
                                            int idx = pfpi_elements.IndexOf(el);
                                            // This reads nIDs[1] of the element before it, so that
                                            // element's node IDs must already be set, either
                                            // earlier in this loop or in the call for its own
                                            // install stage.
                                            nid = pfpi_elements[idx - 1].nIDs[1];
                                        }
                                        el.nIDs.Add(nid);
                                    }
                                }

                                //install elements
                                bool isLastPile = false;
                                if (el is PFPInterfaceElement)
                                {
                                    PFPInterfaceElement ie = (el as PFPInterfaceElement);
                                    // Only an interface element at the END spring location of a
                                    // property marked as a pile sets isLastPile for the helper.
                                    if (appliedProperty.IsPile && ie.spring_location == PFPInterfaceElement.PFPSpringLocation.END)
                                    {
                                        isLastPile = true;
                                    }
                                }

                                // The helper returns the command text for the element and the
                                // nodes it brings in, each with its coordinates.
                                Tuple<string, List<Tuple<int, Point3D>>> res = write_add_pfp_element(s, el, appliedProperty, pfp.PFPAppProps, pfp.StartLocations[i], pfp.EndLocations[i], isLastPile);
                                string strFg = res.Item1;
                                List<Tuple<int, Point3D>> addedNodes = res.Item2;
                                // Structural segments go to the add elements block. Every other
                                // element kind goes to the add forepoles block.
                                if (el is PFPElement)
                                {
                                    pfp_add_elements.Add(strFg);
                                }
                                else
                                {
                                    pi_elements.Add(strFg);
                                }
                                //merge added nodes
                                foreach (Tuple<int, Point3D> item in addedNodes)
                                {
                                    // If a node ID is already present, its first coordinates are
                                    // kept and later ones are dropped.
                                    if (!nodes.ContainsKey(item.Item1))
                                    {
                                        nodes.Add(item.Item1, item.Item2);
                                    }
                                }
                            }
                        }


                        #region point force/displacement

                        {
                            //point forces/displacements
                            if (appliedProperty.HasForceDisplacement)
                            {
                                if (appliedProperty.ForceDisplacementType == ForceType.FORCE)
                                {
                                    // Point forces go into the "forces" block and prescribed
                                    // displacements into the "solid restraints" block. Both are
                                    // written after every pile has been processed. The helper can
                                    // return an empty string, and such a string is not added to
                                    // the list.
                                    string strForce = write_pile_forepoles_point_force_or_displacement(pfpi_elements, appliedProperty, s);
                                    if (!string.IsNullOrEmpty(strForce))
                                        displacements.Add(strForce);
                                }
                                else if (appliedProperty.ForceDisplacementType == ForceType.DISPLACEMENT)
                                {
                                    string strDisp = write_pile_forepoles_point_force_or_displacement(pfpi_elements, appliedProperty, s);
                                    if (!string.IsNullOrEmpty(strDisp))
                                        solid_restraints.Add(strDisp);
                                }
                            }
                        }

                        #endregion point force/displacement

                        #region write nodes/elements



                        // These blocks are written once per pile location and cleared afterwards,
                        // so each location with new installs gets its own group of add nodes, add
                        // elements and add forepoles blocks.
                        if (nodes.Any())
                        {
                            fw.WriteLine("add nodes:");
                            foreach (KeyValuePair<int, Point3D> pair in nodes)
                            {
                                fw.Write(write_add_node(pair.Key, pair.Value));
                            }
                            fw.WriteLine();
                        }
                        nodes.Clear();


                        if (pfp_add_elements.Any())
                        {
                            fw.WriteLine("add elements:");
                            foreach (string pen in pfp_add_elements)
                            {
                                fw.Write(pen);
                            }
                            fw.WriteLine();
                        }
                        pfp_add_elements.Clear();

                        if (pi_elements.Any())
                        {
                            fw.WriteLine("add forepoles:");
                            foreach (string pin in pi_elements)
                            {
                                fw.Write(pin);
                            }
                            fw.WriteLine();
                        }
                        pi_elements.Clear();
                        #endregion write nodes/elements
                    }


                    // Removals are found in a second pass over all locations. They use the eIDs
                    // set when the elements were installed, which may be in an earlier stage.
                    List<int> remove_pfp_eids = new List<int>();
                    for (int i = 0; i < pfp.StartLocations.Count(); i++)
                    {
                        var pfpi_elements = lookup[i].ToList();
                        foreach (IPFPElement el in pfpi_elements)
                        {
                            if (el.remove_stage.Equals(s))
                            {
                                remove_pfp_eids.Add(el.eID);
                            }
                        }
                    }

                    if (remove_pfp_eids.Any())
                    {
                        // Each pile geometry node with removals gives one delete line, and these
                        // lines are written together after all piles.
                        string rm_strFg = write_remove_elements(remove_pfp_eids);
                        remove_elements.Add(rm_strFg);
                    }

                }
            }

            //delete element commands
            if (remove_elements.Any())
            {
                fw.WriteLine("delete elements:");
                foreach (var rp in remove_elements)
                {
                    fw.WriteLine(rp);
                }
                fw.WriteLine();
            }

            //write the point forces
            if (displacements.Any())
            {
                fw.WriteLine("forces:");
                foreach (var rp in displacements)
                {
                    fw.WriteLine(rp);
                }
                fw.WriteLine();
            }

            //write the point displacements
            if (solid_restraints.Any())
            {
                fw.WriteLine("solid restraints:");
                foreach (var rp in solid_restraints)
                {
                    fw.WriteLine(rp);
                }
                fw.WriteLine();
            }
        }

        /// <summary>
        /// Writes the pile forepoles point force or displacement.
        /// </summary>
        /// <param name="pfpi_elements">The PFPI_elements.</param>
        /// <param name="pfp_prop">The PFP_prop.</param>
        /// <param name="s">The s.</param>
        /// <returns>System.String.</returns>
        private string write_pile_forepoles_point_force_or_displacement(List<IPFPElement> pfpi_elements, PFPData pfp_prop, Stage s)
        {
            // An empty string means there is nothing to write. The caller drops empty results.
            string res = string.Empty;
            // No command is made when the option is off, the magnitude is zero or the direction
            // vector is zero. This also keeps the Normalize calls below from getting a zero
            // vector.
            if (!pfp_prop.HasForceDisplacement || pfp_prop.ForceDisplacementValue == 0 || pfp_prop.ForceDisplacementVectorX == 0 && pfp_prop.ForceDisplacementVectorY == 0 && pfp_prop.ForceDisplacementVectorZ == 0)
            {
                return res;
            }
            // The force or displacement goes on the first element by default, which is the TOP
            // placement.
            IPFPElement piElement = pfpi_elements.First();
            if (pfp_prop.ForceDisplacementPlacement == ForcePlacementType.TOP)
            {
                piElement = pfpi_elements.First();
            }
            else if (pfp_prop.ForceDisplacementPlacement == ForcePlacementType.BOTTOM)
            {
                // For BOTTOM, the target is the last element before the first one that is not a
                // PFPElement, or the last element if every element is a PFPElement. For a list of
                // segment, segment, segment, interface, ei reaches 3 and the element at index 2 is
                // chosen.
                for (var ei = 0; ei < pfpi_elements.Count(); ei++)
                {
                    if (!(pfpi_elements[ei] is PFPElement))
                    {
                        piElement = pfpi_elements[ei - 1];
                        break;
                    }
                    else if (ei == pfpi_elements.Count() - 1)
                    {
                        piElement = pfpi_elements[ei];
                        break;
                    }
                }
            }
            // Only structural segments carry point loads. If the chosen element is another kind,
            // nothing is written.
            if (!(piElement is PFPElement))
            {
                return res;
            }
            PFPElement pfpElement = piElement as PFPElement;
            Stage installStage = pfpElement.install_stage;
            Stage removalStage = pfpElement.remove_stage;
            // TOP loads the segment's start node nIDs[0]. BOTTOM loads its end node nIDs[1].
            int nid = (pfp_prop.ForceDisplacementPlacement == ForcePlacementType.TOP) ? pfpElement.nIDs[0] : pfpElement.nIDs[1];
            // Outside the chosen element's own install-to-removal window, nothing is written.
            if (project.lessThan(s, installStage) || project.lessThan(removalStage, s))
            {
                return res;
            }

            switch (pfp_prop.ForceDisplacementType)
            {
                case ForceType.FORCE:
                    #region point force
                    {
                        Vector3D vf = new Vector3D(pfp_prop.ForceDisplacementVectorX, pfp_prop.ForceDisplacementVectorY, pfp_prop.ForceDisplacementVectorZ);
                        // The direction is made a unit vector, so the size comes only from the
                        // value and the stage factor.
                        vf.Normalize();
                        // Item1 false means no force applies at this stage. Item2 scales the value
                        // for this stage.
                        Tuple<bool, double> res_change_force = pfp_prop.getChangeInForceDispStageFactor(s, installStage, removalStage);
                        if (!res_change_force.Item1)
                        {
                            return res;
                        }

                        // For example, vector (0,0,-2) becomes (0,0,-1). With value 100 and factor
                        // 0.5 this gives fz -50.
                        Vector3D value_f = vf * pfp_prop.ForceDisplacementValue * res_change_force.Item2;
                        // Node IDs are kept zero-based in memory and written one-based.
                        res = res + "n: " + (nid + 1).ToString() + " fx: " + value_f.X.ToString() + " fy: " + value_f.Y.ToString() + " fz: " + value_f.Z.ToString();
                    }
                    #endregion point force

                    break;
                case ForceType.DISPLACEMENT:
                    #region displacement
                    {
                        // At the element's removal stage the prescribed displacement is released
                        // by freeing all three directions.
                        if (s == removalStage)
                            res = res + "n: " + (nid + 1).ToString() + " ux: free uy: free uz: free";
                        else
                        {
                            Vector3D vf = new Vector3D(pfp_prop.ForceDisplacementVectorX, pfp_prop.ForceDisplacementVectorY, pfp_prop.ForceDisplacementVectorZ);
                            vf.Normalize();
                            // Here the factor only decides whether a line is written. The size
                            // comes from ForceDisplacementValueAtStage.
                            Tuple<bool, double> res_change_disp = pfp_prop.getChangeInForceDispStageFactor(s, installStage, removalStage);
                            if (!res_change_disp.Item1)
                            {
                                return res;
                            }
                            Vector3D value_d = vf * pfp_prop.ForceDisplacementValueAtStage(s);
                            res = res + "n: " + (nid + 1).ToString() + " ux: " + value_d.X.ToString() + " uy: " + value_d.Y.ToString() + " uz: " + value_d.Z.ToString();
                        }
                    }


                    #endregion displacement

                    break;
            }

            return res;
        }


        /// <summary>
        /// Returns the method stored on the stage when the groundwater method depends on the stage,
        /// and otherwise the project-wide method. A null stage throws, so a caller that passes a
        /// Stage which is not an RS3Stage through an as cast gets an exception.
        /// </summary>
        private GWMethod get_gw_method_by_stage(RS3Stage stage)
        {
            if (stage == null || project?.GWSetting == null)
            {
                throw new ArgumentNullException("Invalid stage or GWSetting");
            }
            return is_pwp_method_stage_dependent()
                ? stage.pwp_method
                : project.GWSetting.Method;
        }

        private bool is_pwp_method_stage_dependent()
        {
            if (project?.GWSetting == null)
            {
                throw new ArgumentNullException("Invalid GWSetting");
            }
            // The method counts as stage dependent when that flag is set or when the global method
            // is GW_SURFACES.
            return project.GWSetting.PWPMethodByStage || project.GWSetting.Method == GWMethod.GW_SURFACES;
        }


        static string free_node_from_fluid_restraint(int node)
        {
            // Builds a line that frees the pressure at one node, with the zero-based node index
            // written one-based.
            return $"n: {node + 1} p: free";
        }

        static string free_all_nodes_from_fluid_restraints()
        {
            // This single line releases every nodal pore pressure restraint at once.
            return "pore pressures free all";
        }


        /// <summary>
        /// Writes the water pore pressures.
        /// </summary>
        /// <param name="s">The s.</param>
        /// <exception cref="System.ArgumentNullException">Invalid external_leaf_nodes</exception>
        private void write_water_pore_pressures(Stage s, StagedJointTracker sjt)
        {
            //get water surface nodes
            IEnumerable<GeometryNode> external_leaf_nodes = project?.RS3ModelGraph?.getExternalVolumeLeaves()?.Where((gn) => { return !gn.Role.Equals(LORRAVIA.CAD3DGraph.CONSTRUCTION_ROLE); });
            // The null-conditional chain gives null when the project, the graph or the leaves are
            // missing. Null and empty both throw, so the method needs at least one external volume
            // that is not construction geometry.
            if (external_leaf_nodes == null || !external_leaf_nodes.Any())
            {
                throw new ArgumentNullException("Invalid external_leaf_nodes");
            }
            // pwps collects a list of values per node, because overlapping volumes and sources can
            // each give a node a pressure. The lists are resolved later by taking the largest
            // value.
            KeyedList<int, double> pwps = new KeyedList<int, double>();
            // Water surfaces and interpolation surfaces are keyed by the condition UID. Each
            // surface is then handled once, together with all the volumes that use it.
            KeyedList<string, GeometryNode> water_surface_nodes = new KeyedList<string, GeometryNode>();
            KeyedList<string, GeometryNode> pwp_interpolation_surface_nodes = new KeyedList<string, GeometryNode>();

            //first gather all the external volume nodes with non-none pwp inital condition
            foreach (var gn in external_leaf_nodes)
            {

                // Volumes with no phreatic condition at this stage give no pressures.
                PhreaticCondition pc = project.GetPhreaticCondition(gn, s);
                if (pc == null)
                {
                    continue;
                }

                // User-defined values and point sets are computed at once for each volume. Water
                // surfaces and interpolation surfaces are only grouped here and handled after the
                // loop.
                if (pc.Type == PhreaticCondition.WaterType.WATER_SURFACE)
                {
                    water_surface_nodes.Add(pc.UID, gn);
                }
                else if (pc.Type == PhreaticCondition.WaterType.USER_DEFINED_VALUE)
                {
                    var res = get_pore_pressure_from_user_def(pc, gn, s);
                    if (res != null)
                    {
                        foreach (var kv in res)
                        {
                            pwps.Add(kv.Key, kv.Value);
                        }
                    }

                }
                else if (pc.Type == PhreaticCondition.WaterType.PWP_POINT_SET)
                {
                    var res = get_pore_pressures_from_pwpPointDataSet(gn, s);
                    if (res != null)
                    {
                        foreach (var kv in res)
                        {
                            pwps.Add(kv.Key, kv.Value);
                        }
                    }
                }
                else if (pc.Type == PhreaticCondition.WaterType.PWP_INTERPOLATION_SURFACE)
                {
                    pwp_interpolation_surface_nodes.Add(pc.UID, gn);
                }
            }

            //get pore pressures from water surfaces
            foreach (var kv in water_surface_nodes)
            {
                // The condition UID is looked up as a surface geometry node. If the lookup fails,
                // that surface group is skipped.
                GeometryNode wn = project.GeomGraph.getNodeFromID(kv.Key) as GeometryNode;
                if (wn != null)
                {
                    var res = get_pore_pressures_from_water_surface(wn, kv.Value, s);
                    if (res != null)
                    {
                        foreach (var kv1 in res)
                        {
                            pwps.Add(kv1.Key, kv1.Value);
                        }
                    }
                }
            }

            // This stays null unless some interpolation surface returns pairings, and null keeps
            // the interpolation block from being written.
            Dictionary<int, Tuple<int, double>> interpolating_nodes = null; //initialize to null
            foreach (var kv in pwp_interpolation_surface_nodes)
            {
                GeometryNode wn = project.GeomGraph.getNodeFromID(kv.Key) as GeometryNode;
                // The pairings from every interpolation surface are merged, so all surfaces are
                // written.
                var pairings = get_node_pairings_from_pwp_interpolation_surface(wn, kv.Value);
                // When two surfaces pair the same mesh node, the surface handled later overwrites
                // the earlier pairing.
                if (pairings != null)
                {
                    if (interpolating_nodes == null)
                        interpolating_nodes = new Dictionary<int, Tuple<int, double>>();
                    foreach (var p in pairings)
                        interpolating_nodes[p.Key] = p.Value;
                }
            }


            // s is cast with as to RS3Stage, so a stage of another type reaches
            // get_gw_method_by_stage as null and throws.
            GWMethod method = get_gw_method_by_stage(s as RS3Stage);

            //check if we need joint_nodes
            bool needJointNodes = sjt != null && sjt.ActiveSolidNID2JIDs != null && sjt.ActiveSolidNID2JIDs.Any();

            // When a seepage stage follows a stage that was not seepage, all pore pressure
            // restraints are freed before the new pressures are written.
            if (GroundwaterSettings.IsSeepageAnalysis(method))
            {
                #region restore previous pwp

                //restore the stuffs after drained/undrained
                Stage previous = project.previous(s);
                // The previous stage is checked only when it comes after BEFORE_FIRST, so the
                // first stage never writes the free-all line.
                if (project.lessThan(RS3Stage.BEFORE_FIRST, previous))
                {
                    RS3Stage prev_stage = previous as RS3Stage;
                    GWMethod prev_method = get_gw_method_by_stage(prev_stage);
                    if (!GroundwaterSettings.IsSeepageAnalysis(prev_method))
                    {
                        fw.WriteLine(free_all_nodes_from_fluid_restraints());
                        fw.WriteLine();
                    }
                }

                #endregion restore previous pwp
            }
            {
                #region write pwps

                // Nodes whose value list is empty are skipped. The query is lazy and is enumerated
                // again by the ordered loop below.
                var non_zero_pwps = pwps.Where((kv) => { return kv.Value.Any(); });
                if (non_zero_pwps.Any())
                {

                    // Seepage stages write the pressures as initial pore pressures. Other methods
                    // write them as pore pressures.
                    fw.WriteLine(GroundwaterSettings.IsSeepageAnalysis(method) ? "initial pore pressures:" : "pore pressures:");
                    // Nodes are written in ascending node index order.
                    foreach (KeyValuePair<int, List<double>> kv in non_zero_pwps.OrderBy(kv => kv.Key))
                    {

                        // For example, a node given 10 by one volume and 12 by another is written
                        // with 12.
                        double pp = kv.Value.Max();//use the largest for final value (more conservative)
                        // A largest value of exactly zero writes no line. User-defined values near
                        // zero are snapped to zero for this reason.
                        if (pp != 0)
                        {

                            int nid = kv.Key;
                            fw.WriteLine($"n: {nid + 1} p: {pp}");
                            // Each active joint node paired with this solid node gets the same
                            // pressure on its own line.
                            if (needJointNodes)
                            {
                                //need to simulate the pwp fluid restraints using weak pores
                                if (sjt.ActiveSolidNID2JIDs.TryGetValue(nid, out var jidSet))
                                {
                                    foreach (int jid in jidSet)
                                    {
                                        fw.WriteLine($"n: {jid + 1} p: {pp}");
                                    }
                                }
                            }

                            // Write virtual JIDs for virtual solids
                            HashSet<int> virtualJidSet = null;
                            // Virtual joint IDs for this node, when the tracker has any, also get
                            // the same pressure.
                            if (sjt != null && sjt.GetActiveVirtualJIDFromNID(nid, out virtualJidSet))
                            {
                                foreach (var jid in virtualJidSet)
                                {
                                    fw.WriteLine($"n: {jid + 1} p: {pp}");
                                }
                            }
                        }
                    }
                    fw.WriteLine();
                }
                {

                    // Each entry pairs a mesh node nid with a surface node sid and a vertical
                    // offset deltaZ. Entries are written in the dictionary's own order, not
                    // sorted.
                    if (interpolating_nodes != null && interpolating_nodes.Any())
                    {
                        fw.WriteLine("pwp interpolation surface:");
                        foreach (KeyValuePair<int, Tuple<int, double>> kv in interpolating_nodes)
                        {

                            int nid = kv.Key;
                            int sid = kv.Value.Item1;
                            double deltaZ = kv.Value.Item2;
                            // Both the mesh node and the surface node are written one-based.
                            fw.WriteLine($"n: {nid + 1} sn: {sid + 1} deltaZ: {deltaZ}");
                            // Joint nodes and virtual joint nodes copy the pairing of their solid
                            // node, as the pressure block does.
                            if (needJointNodes)
                            {
                                //need to simulate the pwp interpolation restraints using weak pores
                                if (sjt.ActiveSolidNID2JIDs.TryGetValue(nid, out var jidSet))
                                {
                                    foreach (var jid in jidSet)
                                    {
                                        fw.WriteLine($"n: {jid + 1} sn: {sid + 1} deltaZ: {deltaZ}");
                                    }
                                }
                            }

                            // Write virtual JIDs for virtual solids
                            HashSet<int> virtualJidSet = null;
                            if (sjt != null && sjt.GetActiveVirtualJIDFromNID(nid, out virtualJidSet))
                            {
                                foreach (var jid in virtualJidSet)
                                {
                                    fw.WriteLine($"n: {jid + 1} sn: {sid + 1} deltaZ: {deltaZ}");
                                }
                            }
                        }
                        fw.WriteLine();
                    }
                }
                #endregion write pwps
            }
        }

        /// <summary>
        /// Gets the pore pressure from user define pc.
        /// </summary>
        /// <param name="pc_user_def">The pc_user_def.</param>
        /// <param name="gn">The external leaf node.</param>
        /// <param name="s">The s.</param>
        /// <returns>Dictionary&lt;System.Int32, System.Double&gt;.</returns>
        private Dictionary<int, double> get_pore_pressure_from_user_def(PhreaticCondition pc_user_def, GeometryNode gn, Stage s)
        {
            // Null is returned when the condition is not user-defined or the volume's property at
            // this stage is not MaterialData. An empty dictionary is returned when no mesh nodes
            // are found. The caller treats both as no pressures.
            Dictionary<int, double> new_pwps = new Dictionary<int, double>();

            if (pc_user_def.Type != PhreaticCondition.WaterType.USER_DEFINED_VALUE)
            {
                return null;
            }

            LORRAVIA.PropertyData mat_data = gn.AppliedProperties[s];
            if (!(mat_data is MaterialData))
            {
                return null;
            }

            MaterialData mat = mat_data as MaterialData;
            if (mat == null)
            {
                return null;
            }


            // get list of nodal IDs in the volume
            List<int> nodes;
            // A failed lookup, a null list or an empty list all give the empty dictionary.
            if (!femsh.GetNodesInVolume(gn, out nodes) || nodes == null || !nodes.Any())
            {
                return new_pwps;
            }

            // The set removes repeated node IDs, so ToDictionary below cannot meet a duplicate
            // key.
            HashSet<int> nodal_list = new HashSet<int>(nodes);

            // use a uniform value for every node
            if (pc_user_def.UserDefinedType == PhreaticCondition.ParameterType.PWP)
            {
                // The PWP type gives every node in the volume the same value.
                new_pwps = nodal_list.ToDictionary(nid => nid, nid => pc_user_def.UserDefinedValue);
            }
            // use ru times the vertical stress
            else if (pc_user_def.UserDefinedType == PhreaticCondition.ParameterType.RU)
            {
                // The ru type applies only when the initial loading includes body forces. With any
                // other loading the result stays empty.
                if (mat.InitialConditions.InitialElementLoading == InitialElementLoading.BODY_FORCE_ONLY
                   || mat.InitialConditions.InitialElementLoading == InitialElementLoading.BOTH_FIELD_AND_BODY)
                {
                    int idx_stage = project.getIndex(s);

                    //calculate stress component
                    List<Tuple<int, int, MaterialData>> tfs = nodal_list.Select(nid => new Tuple<int, int, MaterialData>(nid, idx_stage, mat)).ToList();
                    // Stresses are computed for every node of the volume at this stage index with
                    // this material.
                    var res_stress = initial_stress_bulder_for_Ru.CalculateStress(tfs, true);

                    foreach (int nid in nodal_list)
                    {
                        // Nodes that have no computed stress are left out of the result.
                        if (res_stress.TryGetValue(nid, out var sxx))
                        {
                            // The pressure is ru times the negated vertical stress. A sigzz of
                            // -200 with ru 0.3 gives 60.
                            double pp = (-sxx.sigzz) * pc_user_def.UserDefinedValue;
                            // Values within 1e-10 of zero become exactly zero, so the writer's
                            // nonzero check skips them.
                            if (pp <= 1e-10 && pp >= -1e-10)
                            {
                                pp = 0;
                            }

                            new_pwps.Add(nid, pp);
                        }
                    }
                }
            }

            return new_pwps;
        }

        /// <summary>
        /// Gets the pore pressure from a water surface
        /// </summary>
        /// <param name="proj">The project.</param>
        /// <param name="wn">The water surface node.</param>
        /// <param name="nodes">The mesh node indexes.</param>
        /// <param name="nodeToHydraulicDataMap">The hydraulic data by mesh node index.</param>
        /// <returns>The pore pressure by mesh node index.</returns>
        private static Dictionary<int, double> GetPorePressureFromWaterSurface(RS3Project proj, GeometryNode wn, List<int> nodes, Dictionary<int, List<HydraulicData>> nodeToHydraulicDataMap = null)
        {
            // Converts the water surface to a mesh once and then evaluates the pressure at the
            // position of each given mesh node. An empty dictionary is returned when there are no
            // nodes, when the node is neither water surface type, or when conversion throws or
            // yields null.
            Dictionary<int, double> new_pwps = new Dictionary<int, double>();

            double pore_fluid_weight = proj.GWSetting.PoreFluidWeight;
            if (!nodes.Any())
            {
                return new_pwps;
            }
            if (!(wn is WaterSurfaceGeometryNode) && !(wn is WaterSurfaceByLocationNode))
            {
                return new_pwps;
            }
            devDept.Eyeshot.Entities.Mesh waterMesh = null;
            try
            {
                waterMesh = LORRAVIA.Geometer.ConvertToMesh(wn.CleanEntity);
            }
            catch (Exception)
            {
                return new_pwps;
            }

            if (waterMesh == null)
            {
                return new_pwps;
            }

            // The node indexes are used as indexes into the FE mesh node list to get each
            // position.
            IMesh3D mesh = proj.GetFEMesh;
            foreach (int nid in nodes)
            {
                Point3D pos = mesh.Nodes[nid];

                double pp;

                // Check if this node has hydraulic areas and pass them to GetPorePressureFromWaterSurface for conductivity calculations
                if (nodeToHydraulicDataMap != null && nodeToHydraulicDataMap.ContainsKey(nid))
                {
                    // Nodes that have hydraulic data pass all the entries gathered from the
                    // volumes that contain them.
                    pp = RS3LoadConditions.GetPorePressureFromWaterSurface(proj, pos, wn, waterMesh, nodeToHydraulicDataMap[nid]);
                }
                else
                {
                    pp = RS3LoadConditions.GetPorePressureFromWaterSurface(proj, pos, wn, waterMesh);
                }

                // Add throws on a repeated node, so the list passed in must hold distinct indexes.
                // The caller builds it from a HashSet.
                new_pwps.Add(nid, pp);
            }
            return new_pwps;
        }
        /// <summary>
        /// Joins the mesh nodes of every volume that shares this water surface and records each
        /// volume's hydraulic data per node, then evaluates all of them in one call.
        /// </summary>
        private Dictionary<int, double> get_pore_pressures_from_water_surface(GeometryNode wn, List<GeometryNode> gn, Stage s)
        {
            Dictionary<int, double> new_pwps = new Dictionary<int, double>();
            double pore_fluid_weight = project.GWSetting.PoreFluidWeight;
            // No volumes means an empty result.
            if (gn == null || !gn.Any())
            {
                return new_pwps;
            }
            HashSet<int> nodal_list = new HashSet<int>();

            // track all hydraulic data that affects each node
            var nodeToHydraulicDataMap = new Dictionary<int, List<HydraulicData>>();

            _ = project.GetFEMesh;
            foreach (GeometryNode gni in gn)
            {
                List<int> femNodes;
                if (!femsh.GetNodesInVolume(gni, out femNodes))
                {
                    // If any volume's nodes cannot be found, an empty result is returned and nodes
                    // gathered from earlier volumes are dropped.
                    return new_pwps;
                }

                // add nodal index with hydraulic data
                foreach (int femNode in femNodes)
                {
                    // get hydraulic data
                    HydraulicData hd = (gni.AppliedProperties[s] as MaterialData).Hydraulic;

                    // A node on the boundary of two volumes gets one entry from each volume that
                    // has hydraulic data. A node with none is still evaluated, just without
                    // hydraulic data.
                    if (hd != null)
                    {
                        // initialize a list of hydraulic data for this node
                        if (!nodeToHydraulicDataMap.ContainsKey(femNode))
                        {
                            nodeToHydraulicDataMap.Add(femNode, new List<HydraulicData>());
                        }

                        // add to list of hydraulic data
                        nodeToHydraulicDataMap[femNode].Add(hd);
                    }

                    // The set gives each node once even when volumes share it.
                    nodal_list.Add(femNode);
                }
            }

            return GetPorePressureFromWaterSurface(project, wn, nodal_list.ToList(), nodeToHydraulicDataMap);
        }
        /// <summary>
        /// Reads pressures prepared for this stage by pwp_pointset_builder for the mesh nodes in
        /// the volume. The list position is used as the mesh node index.
        /// </summary>
        private Dictionary<int, double> get_pore_pressures_from_pwpPointDataSet(GeometryNode gn, Stage s)
        {
            Dictionary<int, double> new_pwps = new Dictionary<int, double>();
            List<int> nodes;
            HashSet<int> nodal_list = new HashSet<int>();
            _ = project.GetFEMesh;

            // If the volume's nodes cannot be found, the result is empty.
            if (!femsh.GetNodesInVolume(gn, out nodes))
            {
                return new_pwps;
            }

            foreach (int node in nodes)
            {
                nodal_list.Add(node);
            }

            // A null or empty list for this stage gives an empty result.
            var pp_values_by_node = pwp_pointset_builder.pp_by_stage[s];
            if (pp_values_by_node == null || pp_values_by_node.Count < 1)
                return new_pwps;
            // Every node in the volume starts at zero, so nodes past the end of the list are
            // written as zero pressure, which the writer then skips.
            foreach (var id in nodal_list)
                new_pwps.Add(id, 0);
            // Entry i is copied only when node i lies in this volume. For nodes {3, 7} and a list
            // of 10 values, node 3 gets entry 3 and node 7 gets entry 7.
            for (int i = 0; i < pp_values_by_node.Count(); i++)
            {
                if (new_pwps.ContainsKey(i))
                    new_pwps[i] = pp_values_by_node[i];
            }


            return new_pwps;
        }
    }
}
