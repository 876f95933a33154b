/*
 * Writes the groundwater sections of one stage's compute file through the shared writer fw: nodal
 * fluid restraints and nodal flows, transient user-function descriptors, wick drain nodes,
 * elements and material types, per-element face flux, seepage elements and ponded water loads.
 * Most methods walk leaf geometry nodes of the model graph and keep only items whose
 * install-to-removal duration contains the stage, using project.lessThan for stage order. Results
 * are gathered in dictionaries keyed by zero-based node or element id and written one-based (key +
 * 1). The node and element counters nID and eID are shared, and wick drain writing and seepage
 * writing both advance them. The flux factor trackers created by initialize_gwbc_flux_writer
 * persist across stages, so that method must run before write_flux_gwbc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using static LORRAVIA.CollectionUtil;
using LORRAVIA;
using static LORRAVIA.TetrahedralMesher;
using EntityOperators;
using System.Runtime.ExceptionServices;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// For each nodal or seepage boundary condition active at stage s, maps its geometry to
        /// mesh node ids on the correct side of staged joints. It then fills three node-keyed
        /// dictionaries, where a later condition overwrites an earlier string for the same node.
        /// Finally it writes the "fluid restraints:" and "nodal flow:" sections.
        /// </summary>
        private void write_nodal_gwbc(Stage s, StagedJointTracker sjt)//fixed position must be mapped to active nodes
        {
            var rs3p = project;// as RS3Project;

            // Restraint strings for conditions that are active and not being removed at this
            // stage. These take priority over removal strings for the same node when written.
            var gwbcStrings = new Dictionary<int, string>();
            // Removal strings, recorded only when s is the condition's removal stage.
            var fluidRestraintStrings = new Dictionary<int, string>();
            // Prescribed nodal flow values, which are written under "nodal flow:".
            var unknownFluidRestraintStrings = new Dictionary<int, string>();
            foreach (var bc in gwBC)//apply
            {
                // A property that is not GWBCData gives null, and the check below skips that
                // condition.
                var gwbc_prop = (bc.ParentOperation as PropertyApplicatorNode).AppliedProperty as GWBCData;
                if (gwbc_prop != null &&
                    (gwbc_prop.is_nodal || gwbc_prop.is_seepage)
                    )
                {
                    var du = (bc.ParentOperation as PropertyApplicatorNode).Duration;
                    // Both ends are inclusive, so the removal stage itself is processed and can
                    // emit removal strings. Example: install at stage 2 and removal at stage 5
                    // keep stages 2 through 5, and skip stages 1 and 6.
                    bool within_application_period = !(rs3p.lessThan(s, du.InstallationStage) || rs3p.lessThan(du.RemovalStage, s));
                    if (!within_application_period) continue;
                    //skip this groundwater boundary condition is not being applied at this stage

                    var unused_value_when_not_transient = gwbc_prop.StagedProject.previous(s);
                    // NormalInfiltration conditions produce no nodal entry here.
                    if (gwbc_prop.type != GWBCType.NormalInfiltration)
                    {
                        //get the active nodes connected to the parents
                        IEnumerable<string> parentUIDS = bc.ParentOperation.Parents.Select((CAD3DNode p) => p.UID);
                        //determine all the nodes on the femesh that are applied to the boundary condition
                        var boundary_on_side = new BoundaryOnSide(femsh, parentUIDS, sjt); 
                        // Stays null when no branch finds mesh entities, and then nothing is
                        // written for this condition.
                        List<int> nids = null;

                        // Each branch turns the condition's geometry into mesh nodes, then lets
                        // BoundaryOnSide pick the node ids on the parent geometry's side. A
                        // HashSet drops nodes shared by adjacent faces or edges.
                        switch (bc.AppliedOn)
                        {
                            case EntityLevel.FACE:
                                // fids holds one node-id list per mesh face. Failure or an empty
                                // result leaves nids null.
                                if (femsh.GetFacesOn(bc, out List<List<int>> fids) && fids.Any())
                                {
                                    var hs_nids = new HashSet<int>();
                                    foreach (var fid in fids)
                                    {
                                        // Returns nested node lists, which are flattened into the
                                        // set.
                                        var nids_on_side = boundary_on_side.GetNodesOnSideOfElementByFace(fid);
                                        hs_nids.AddRange(nids_on_side.SelectMany(n => n));
                                    }
                                        nids = hs_nids.ToList();
                                }
                                break;
                            case EntityLevel.EDGE:
                                List<List<int>> edgeIds = null;
                                // This continue applies to the enclosing foreach, so a failed edge
                                // lookup skips this condition entirely.
                                if (!femsh.GetEdgesOn(bc, out edgeIds)) continue;
                                var hs_nids_edge = new HashSet<int>();
                                foreach(var edge in edgeIds)
                                {
                                    // Returns nested node lists, which are flattened into the set.
                                    var nids_on_side = boundary_on_side.GetNodesOnSideOfElementByEdge(edge);
                                    hs_nids_edge.AddRange(nids_on_side.SelectMany(n=> n));
                                }
                                    nids = hs_nids_edge.ToList();
                                break;
                            case EntityLevel.VERTEX:
                                {
                                    List<Vector3D> normals = null;
                                    // On failure the condition is skipped. On success the raw ids
                                    // in nids are replaced below by the side-resolved ids.
                                    if (!femsh.GetNodesAndNormalsOn(bc, out nids, out normals, false)) continue;
                                    var hs_nids_vertex = new HashSet<int>();
                                    foreach (var nid in nids)//for nodal boundary conditions, we need to check if a corresponding hard-node exists.
                                    {
                                        // Unlike the face and edge lookups, this returns a flat
                                        // sequence of ids.
                                        var nodeIDsonSide = boundary_on_side.GetNodesOnSideOfElementByVertex(nid);//need different geometrynode for this one.
                                        hs_nids_vertex.AddRange(nodeIDsonSide);
                                    }
                                        nids = hs_nids_vertex.ToList();
                                }
                                break;
                        }
                        // Every resolved node gets the same string or strings from this condition.
                        if (nids != null && nids.Any())
                            {
                            foreach (var nid in nids)
                            {
                                // At removal, a removal string is recorded. It is written only if
                                // no other active condition put a restraint string on the same
                                // node this stage.
                                if (s == du.RemovalStage)
                                {
                                    var seepage_string = gwbc_res_removed_to_string();
                                    if (fluidRestraintStrings.ContainsKey(nid))
                                        fluidRestraintStrings[nid] = seepage_string;
                                    else
                                        fluidRestraintStrings.Add(nid, seepage_string);
                                }
                                // A fixed-value condition (not nodal flow) that is active and not
                                // being removed writes its own value as the restraint.
                                if (!gwbc_prop.is_nodal_flow && s != du.RemovalStage)
                                {
                                    var nodal_string = gwbc_nodal_to_string(s, gwbc_prop, s == du.InstallationStage, s == du.RemovalStage);
                                    if (gwbcStrings.ContainsKey(nid))
                                        gwbcStrings[nid] = nodal_string;
                                    else
                                        gwbcStrings.Add(nid, nodal_string);
                                }
                                else if (gwbc_prop.is_nodal_flow)  //nodal flow boundary condition
                                {
                                    // A non-seepage nodal flow condition also needs a restraint
                                    // line. It is produced from a PressureHead GWBCData built on
                                    // the spot rather than from the condition's own data.
                                    if (s != du.RemovalStage && !gwbc_prop.is_seepage) //seepage and nodal flows are the same thing, except that for seepage you specify initial and removal stage values
                                        //the "defined" keyword is implied for seepage and the initial state for seepage nodal flow is defined to be zero.
                                    {
                                        GWBCData unknown_flow_data = new GWBCData(project, "fake_unknown_nodal_flow", GWBCType.PressureHead);
                                        var nodal_string = gwbc_nodal_to_string(s, unknown_flow_data, s == du.InstallationStage, s == du.RemovalStage);
                                        if (gwbcStrings.ContainsKey(nid))
                                            gwbcStrings[nid] = nodal_string;
                                        else
                                            gwbcStrings.Add(nid, nodal_string);
                                    }
                                       
                                    // The prescribed flow value goes to the nodal flow section.
                                    // This branch has no stage check, so it also runs at the
                                    // removal stage, with the removal flag set.
                                    if (gwbc_prop.is_nodal_flow_true)
                                    {
                                        var nodal_string = gwbc_nodal_to_string(s, gwbc_prop, s == du.InstallationStage, s == du.RemovalStage);
                                        if (unknownFluidRestraintStrings.ContainsKey(nid))
                                            unknownFluidRestraintStrings[nid] = nodal_string;
                                        else
                                            unknownFluidRestraintStrings.Add(nid, nodal_string);
                                    }
                                }


                            }
                        }
                    }

                }
            }

            // The fluid restraints section is written when either the active dictionary or the
            // removal dictionary has entries.
            if (gwbcStrings.Any() || fluidRestraintStrings.Any())
            {
                fw.WriteLine("fluid restraints:");//seepage, also includes constant fluid restraint values
                foreach (var kv in gwbcStrings)
                {
                    // Node ids are zero-based in memory and one-based in the file. Example: key 0
                    // is written as "n: 1 ...".
                    fw.WriteLine("n: " + (kv.Key + 1) + " " + kv.Value);
                }
                foreach (var kv in fluidRestraintStrings)
                {
                    // A removal string is suppressed where an active condition already wrote that
                    // node.
                    if (!gwbcStrings.ContainsKey(kv.Key))
                        fw.WriteLine("n: " + (kv.Key + 1) + " " + kv.Value);
                }
                fw.WriteLine("");
            }
            // The nodal flow section is written on its own, after the restraints.
            if (unknownFluidRestraintStrings.Any())
            {
                fw.WriteLine("nodal flow:");
                foreach (var kv in unknownFluidRestraintStrings)
                {
                    fw.WriteLine("n: " + (kv.Key + 1) + " " + kv.Value + "");
                }
                fw.WriteLine("");
            }
        }
        /// <summary>
        /// Writes a header and then each value with Write, which adds no line break, so every value
        /// must end its own lines. Keys are not written.
        /// </summary>
        private void write_dictionary(Dictionary<int, string> dictionary, string name)
        {
            if (dictionary.Any())
            {
                fw.WriteLine(name);
                foreach (var nid_nstring in dictionary)
                {
                    fw.Write(nid_nstring.Value);
                }
                fw.WriteLine("");
            }
        }
        /// <summary>
        /// Writes one "e: id value" line per entry, with the element id made one-based. Nothing is
        /// written for an empty dictionary.
        /// </summary>
        private void write_dictionary_element(Dictionary<int, string> dictionary, string name)
        {
            if (dictionary.Any())
            {
                fw.WriteLine(name);
                foreach (var nid_nstring in dictionary)
                {
                    fw.WriteLine("e: " + (nid_nstring.Key + 1) + " " + nid_nstring.Value + "");
                }
                fw.WriteLine("");
            }
        }
        /// <summary>
        /// Builds a multi-line block for one transient function: an ID line with the sub-type code
        /// and UnknownBC flag, a "nump" point count, then one line per point. Each point line
        /// carries a zero-based index, its time and its scale. Example: two points give "nump: 2"
        /// followed by lines starting "0 time:" and "1 time:".
        /// </summary>
        private string GetUserFunctionDescriptor(GWBCData transient_function, int index)
        {
            string res = "";
            // Sub-types other than the four listed all map to "infiltration".
            string sub_bc_type = transient_function.Transient.sub_type == GWBCType.TotalHead ? "th" :
                transient_function.Transient.sub_type == GWBCType.ZeroPressure ? "p" :
                transient_function.Transient.sub_type == GWBCType.PressureHead ? "ph" :
                transient_function.Transient.sub_type == GWBCType.NodalFlowRate ? "nf" :
                "infiltration";
            // Seepage transient functions are flagged with UnknownBC 1, and all others with 0.
            int unknownBC = transient_function.Transient.is_seepage ? 1 : 0;
            res = "ID: " + index + " BCType: " + sub_bc_type + " UnknownBC: " + unknownBC + " " + Environment.NewLine;
            var points = transient_function.Transient.points;
            res += "nump: " + points.Count() + Environment.NewLine;
            int id = 0;
            foreach (var pt in transient_function.Transient.points)
            {
                res += id + " time: " + pt.time + " scale: " + pt.value + Environment.NewLine;
                id++;
            }
            return res;
        }

        /// <summary>
        /// Collects the descriptor of every transient property applied at stage s, keyed by its
        /// one-based position in _transient_props, and writes them under "user fluid boundary
        /// conditions:".
        /// </summary>
        private void write_gwbc_user_functions(Stage s)
        {
            var rs3p = project;
            var transient_strings = new Dictionary<int, string>();

            var femesh = rs3p.GetFEMesh;

            var gwbc_geometry_nodes = rs3p.RS3ModelGraph.getLeaves(false).OfType<GWBCGeometryNode>().ToList();
            // The first stage is treated as the initial stage, and no user functions are written
            // for it.
            var forecast_stage = rs3p.RS3ModelGraph.StagedProject.Stages.First();//starting the "first" stage = initial stage
            foreach (var geometry_gwbc in gwbc_geometry_nodes)
            {
                var lbc = geometry_gwbc.AppliedProperties[s] as GWBCData;
                // Properties equal to the project's DummyPropOb() result are excluded along with
                // null and non-transient ones.
                if (lbc != null && lbc != project.DummyPropOb() && lbc.is_transient && s != forecast_stage)
                {
                    //each transient BC must have associated transient function at each hard node.
                    string uid = lbc.Transient.gw_uid;
                    int transient_index = -1;
                    // Matching is by ID, so the same property found through different geometry
                    // nodes gives the same index.
                    var boundary_condition_site = _transient_props.Find((GWBCData i) => i.ID == lbc.ID);
                    // The index is made one-based. When no entry matches, IndexOf returns -1,
                    // which becomes 0 and is skipped by the check below.
                    transient_index = _transient_props.IndexOf(boundary_condition_site) + 1;

                    if (transient_index != 0)
                    { 

                        // When several geometry nodes share one transient function, only its first
                        // descriptor is kept.
                        if (!transient_strings.ContainsKey(transient_index))
                        {
                            transient_strings[transient_index] = GetUserFunctionDescriptor(lbc, transient_index);
                        }
                    }
                }
            }
            write_dictionary(transient_strings, "user fluid boundary conditions:");
        }
        /// <summary>
        /// At each drain's installation stage, intersects the drain with the FE mesh, which gives
        /// segments of (host element, end point, end point). Each distinct point becomes an added
        /// node numbered from nID. Each segment becomes a two-node element numbered from eID, and
        /// both counters advance.
        /// </summary>
        private void write_wick_drain_data(Stage s)
        {
            var rs3p = project;
            var allWickDrainLocations = rs3p.RS3ModelGraph.getLeaves(false).OfType<WickDrainGeometryNode>().ToList();
            // Counts every drain, including skipped ones, so "wickdrain" + (ind + 1) matches the
            // material number written by write_wick_drain_properties.
            int ind = -1;
            List<string> wickdrains = new List<string>();
            Dictionary<Point3D, int> addnodes = new Dictionary<Point3D, int>();
            foreach (WickDrainGeometryNode wickDrainLocation in allWickDrainLocations)
            {
                ind++;
                WickDrainAppProperties wdap = (wickDrainLocation.ParentOperation as WickDrainOperationNode).AppliedProperty as WickDrainAppProperties;
                Stage installStage = (wickDrainLocation.ParentOperation as PropertyApplicatorNode).Duration.InstallationStage;
                Stage removeStage = (wickDrainLocation.ParentOperation as PropertyApplicatorNode).Duration.RemovalStage;
                bool within_application_period = !(rs3p.lessThan(s, installStage) || rs3p.lessThan(removeStage, s));
                if (!within_application_period) continue;
                bool is_installation = s == installStage;
                // Geometry is written only once, at installation. Later stages inside the duration
                // write nothing here.
                if (!is_installation) continue;
                WickDrainGeometryNode.FEMeshIntersect(out var resid_nid1_nid2, rs3p, wdap);
                foreach (var eid_p3d1_p3d2 in resid_nid1_nid2)
                {
                    int nid1 = -1;
                    int nid2 = -1;
                    // A point already seen reuses its node id, so consecutive segments stay
                    // connected. Example: with nID at 100, segments (A,B) and (B,C) give A=100,
                    // B=101, C=102.
                    if (!addnodes.ContainsKey(eid_p3d1_p3d2.Item2))
                    {
                        nid1 = nID;
                        addnodes.Add(eid_p3d1_p3d2.Item2, nID);
                        nID++;
                    }
                    else nid1 = addnodes[eid_p3d1_p3d2.Item2];
                    if (!addnodes.ContainsKey(eid_p3d1_p3d2.Item3))
                    {
                        nid2 = nID;
                        addnodes.Add(eid_p3d1_p3d2.Item3, nID);
                        nID++;
                    }
                    else nid2 = addnodes[eid_p3d1_p3d2.Item3];
                    //ok when writing wick drains, dont give the same nodes different IDs....

                    string return_str = ((eID + 1) + " material: wickdrain" + (ind + 1) + " e: " + (eid_p3d1_p3d2.Item1 + 1)) + " nNodes: 2  nodes: [" + ((nid1 + 1) + "," + (nid2 + 1)) + "]";
                    // Example: with eID 9, ind 0, host element 4 and nodes 100 and 101, the line
                    // is "10 material: wickdrain1 e: 5 nNodes: 2  nodes: [101,102]".
                    wickdrains.Add(return_str);
                    // eID is the writer-wide element counter, so these elements take ids after all
                    // previously written ones.
                    eID++;
                }

            }
            if (addnodes.Any())
            {
                fw.WriteLine("add nodes:");
                // Dictionary Keys and Values enumerate in matching order, so ElementAt(i) on each
                // gives one node's id and point.
                for (int i = 0; i < addnodes.Count; i++)
                {
                    var id = addnodes.Values.ElementAt(i);
                    var point = addnodes.Keys.ElementAt(i);
                    var result = write_add_node(id, point);
                    fw.Write(result);
                }
                fw.WriteLine();
            }
            if (wickdrains.Any())
            {
                fw.WriteLine("wick drains:");
                foreach (string n in wickdrains)
                {
                    fw.Write(n);
                    fw.WriteLine();
                }
                fw.WriteLine();
            }
        }
        /// <summary>
        /// Creates a fresh map from groundwater property to its staged factor tracker. This
        /// discards any factor history, and write_flux_gwbc reads and extends the map.
        /// </summary>
        private void initialize_gwbc_flux_writer()
        {
            _gwbc_to_staged_factor_tracker_on_flux = new Dictionary<GWBCData, LORRAVIA.StateModel.StagedValueTracker>();
        }
        /// <summary>
        /// Writes face flux per element for non-nodal conditions, and only for a tetrahedral mesh.
        /// For each instanced end-node condition active at s, it derives an incrementally scaled
        /// value and finds the condition's mesh faces. It then writes one flux string to every
        /// element adjacent to each face. A later face overwrites an earlier string for the same
        /// element.
        /// </summary>
        private void write_flux_gwbc(Stage s, StagedJointTracker sjt, double delta_tol = 1E-12)
        {
            var rs3p = project;
            var rs3TetMesh = femsh as TetrahedralMesher;
            if (rs3TetMesh == null) //flux on faces, code is written based on TETMesher.
            {
                return;
            }
            // Returns early when the project, graph or leaf list is missing, or when there are no
            // groundwater geometry nodes.
            var allBCNodes = rs3p?.RS3ModelGraph?.getLeaves(false)?.OfType<GWBCGeometryNode>();
            if (allBCNodes == null || !allBCNodes.Any())
            {
                return;
            }

            var updated_nids_ids_singlely_assigned = new Dictionary<int, string>();
            //write out in terms of elements, instead of nodes.
            foreach (var bc in allBCNodes.WhereInstanced().Where(bc => bc.IsEndNode()))
            {
                var gwbc_prop = (bc.ParentOperation as PropertyApplicatorNode)?.AppliedProperty as GWBCData;
                if (gwbc_prop != null && !gwbc_prop.is_nodal)
                {
                    var du = (bc.ParentOperation as PropertyApplicatorNode).Duration;
                    if (du == null)
                        throw new GroundWaterWriterException("Error getting duration of the groundwater data");
                    bool within_application_period = !(rs3p.lessThan(s, du.InstallationStage) || rs3p.lessThan(du.RemovalStage, s));
                    if (!within_application_period)
                        continue; //skip this groundwater boundary condition is not being applied at this stage
                    if (!femsh.GetFacesAndNormalsOn(bc, out var allIds, out var norms))
                        continue;




                    bool is_installation_stage = s == du.InstallationStage;

                    // One tracker per property, kept across stages, so the factor history follows
                    // that property from its installation onward.
                    if (!_gwbc_to_staged_factor_tracker_on_flux.TryGetValue(gwbc_prop, out var svt))
                    {
                        svt = new LORRAVIA.StateModel.StagedValueTracker();
                        _gwbc_to_staged_factor_tracker_on_flux.Add(gwbc_prop, svt);
                    }

                    double f_on_s = 0;
                    // When no factor is defined for the stage, installation starts from 1 and
                    // later stages carry the tracked current factor forward. At removal the
                    // tracker is not updated.
                    bool has_factor_on_s = gwbc_prop.TryGetStageFactor(s, out f_on_s);
                    if (is_installation_stage)
                        svt.Initialize(0, has_factor_on_s ? f_on_s : 1);
                    else if (s != du.RemovalStage)
                        svt.UpdateCurrent(has_factor_on_s ? f_on_s : svt.Current);

                    // Only non-transient values are rescaled. Transient values are written with
                    // the default value as is.
                    double val = gwbc_prop.getDefaultValue(s);
                    if (!gwbc_prop.is_transient)
                    {
                        // Active stages apply the tracked increment. Removal applies the negative
                        // of the tracked current factor, so the total load applied over the
                        // duration cancels. Example: a factor of 1 at install gives -1 × value at
                        // removal.
                        double stage_factor = s == du.RemovalStage ? -1 * svt.Current : svt.Delta;
                        /*
                         * if numbers are not exactly the same, MCD convergence is
                         very slow, we have to make sure the applied load at
                         install stage is exact opposite at the removal stage so
                         that we dont have to load the stelemsh computation file.
                         * The duration checkbox is only designed for limited case
                         where two load values are exactly the same.
                        */
                        if (Math.Abs(stage_factor) < delta_tol)
                            continue;
                        // val is the default value times the stage increment, or times the removal
                        // factor.
                        val *= stage_factor;
                    }

                    GWBCType _gwbc_type = gwbc_prop.type;
                    // For a transient property, the sub-type decides the flux type, including
                    // whether it is vertical infiltration.
                    if (gwbc_prop.type == GWBCType.Transient)
                    {
                        if (gwbc_prop.Transient == null) throw new GroundWaterWriterException("data does not have a valid transient information");
                        _gwbc_type = gwbc_prop.Transient.sub_type;
                    }

                    IEnumerable<string> parentUIDS = bc.ParentOperation.Parents.Select(p => p.UID);
                    var boundary_on_side = new BoundaryOnSide(femsh, parentUIDS, sjt);


                    for (int i = 0; i < allIds.Count; i++)
                    {
                        // Mesh normals are flipped. VerticalInfiltration ignores them and always
                        // uses -Z.
                        var nrml = norms[i] * -1;
                        var nrml_used = _gwbc_type == GWBCType.VerticalInfiltration ? Vector3D.AxisZ * -1 : nrml;
                        foreach (var nids_on_face in allIds[i])
                        {
                            // Get the elements corresponding to the nodes on the face

                            // At the top of a consolidation analysis, it shouldn't matter which element the BC is applied to, as long as the BC is applied uniformly to the entire top surface.
                            // Tests to date have shown that this is true.
                            List<int> ordered_fnids = null;
                            // A face with no connected elements, or whose nodes cannot be ordered
                            // against the normal, is skipped.
                            if (rs3TetMesh.TryGetElementsConnectedToFace(nids_on_face, out var eids)
                                && rs3TetMesh.OrderFaceNodesAlignedWithNormal(nids_on_face, nrml, out ordered_fnids))
                            {
                                // Joints can split a face into several side-specific node sets,
                                // and each one yields its own flux string.
                                var side_faces = boundary_on_side.GetNodesOnSideOfElementByOrientedFace(nids_on_face, ordered_fnids);
                                foreach (var nids_on_side in side_faces)
                                {
                                    var gwbcString = gwbc_flux_to_string(gwbc_prop, nids_on_side, nrml_used, val);
                                    if (!string.IsNullOrEmpty(gwbcString))
                                    {
                                        // Every element connected to the face receives the same
                                        // string, replacing any earlier one.
                                        foreach (var eid in eids)
                                            updated_nids_ids_singlely_assigned[eid] = gwbcString;
                                    }

                                }
                            }
                        }
                    }
                }
            }

            if (updated_nids_ids_singlely_assigned.Any())
            {
                fw.WriteLine(ComputeFileWriterExtension.StringOf(Sections.FLUID_FLUX));
                foreach (var eid_fluid_flux in updated_nids_ids_singlely_assigned)
                {
                    // Element ids are written one-based under the FLUID_FLUX section header.
                    fw.WriteLine("e: " + (eid_fluid_flux.Key + 1) + " " + eid_fluid_flux.Value);
                }
                fw.WriteLine();
            }
        }
        /// <summary>
        /// If the seepage element writer is null, all three steps are skipped.
        /// </summary>
        private void write_seepage_gwbc(Stage s, Dictionary<int, ElementBase> updated_ses, StagedJointTracker sjt)
        {
            // Removal runs before updates and new elements; new elements take ids from eID, which
            // is passed by reference.
            _Seepage_Element_Writer?.RemoveElements(fw, s, updated_ses);
            _Seepage_Element_Writer?.UpdateElements(fw, s, updated_ses);
            _Seepage_Element_Writer?.WriteNewElements(fw, s, updated_ses, sjt, ref eID);
        }

        /// <summary>
        /// Writes derived ponded water loads attached to a groundwater boundary condition node.
        /// This is done only under steady-state or transient groundwater methods, and only at the
        /// load's installation stage. It produces one load string per element adjacent to each
        /// loaded face.
        /// </summary>
        private void write_ponded_water_loads(Stage s, StagedJointTracker sjt)
        {
            var rs3p = project; //as RS3Project;
            var femesh = rs3p.GetFEMesh;
            // Load conditions are a child class and therefore need to be resolved after external water boundary conditions,
            // which may be used to generated unbalanced forces
            var allConditionLeaves = rs3p.RS3ModelGraph.getLeaves(false).OfType<LoadGeometryNode>().ToList();
            var element_loading_dictionary = new Dictionary<int, string>();
            foreach (var node in allConditionLeaves)
            {
                RS3LoadConditions lc = (node.ParentOperation as PropertyApplicatorNode).AppliedProperty as RS3LoadConditions;
                if (lc != null)
                {
                    // Only derived ponded water loads are handled. Other load types are left to
                    // other writers.
                    if (lc.LoadTypeIndex == LoadConditions.LoadType.PONDED_WATER && lc.PondedWaterLoad.isDerived())
                    {
                        var ID = lc.PondedWaterLoad.attached_to_water_node_id;
                        var waterNode = project.GeomGraph.getNodeFromID(ID) as GeometryNode;
                        if (waterNode.Role == CAD3DGraph.GWBC_ROLE)
                        {
                            if (project.GWSetting.Method == GWMethod.GW_STEADYSTATE || project.GWSetting.Method == GWMethod.GW_TRANSIENT)
                            {
                                var du = (node.ParentOperation as PropertyApplicatorNode).Duration;
                                bool is_install_stage = s == du.InstallationStage;
                                // The load is emitted only once, at installation.
                                if (!is_install_stage) continue; //pondedwater load must be applied once, after which it grows or shrinks as the groundwater table fluctuates

                                // Only FACE-level loads produce output. Any other level writes
                                // nothing.
                                switch (node.AppliedOn)//must be parent of vertex
                                {
                                    case EntityLevel.FACE:
                                        if (femesh.GetFacesAndNormalsOn(node, out var fids, out var norms)
                                            && fids.Any())
                                        {
                                            for (int i = 0; i < fids.Count; i++)
                                            {
                                                var load_direction = LoadGeometryNode.getLoadDirection(lc, norms[i], true);
                                                foreach (var nids in fids[i])
                                                {
                                                    // Each face's node list maps to its adjacent
                                                    // elements. Each element gets its own node list,
                                                    // remapped through sjt to that element's active
                                                    // joint node when one exists.
                                                    foreach (var eid in project.GetFEMesh.FaceNodeIDs_To_AdjElementIDs[nids])
                                                    {
                                                        var updated_nids = nids.Select(nid =>
                                                        {
                                                            if (sjt != null && sjt.GetActiveSolidJointNode((nid,eid), out int nid_active)) return nid_active;
                                                            else return nid;
                                                        });
                                                        var ponded_water_str = load_to_string(s, lc, updated_nids, load_direction);//force...
                                                        // An empty load string aborts writing with an
                                                        // exception instead of emitting a blank load.
                                                        if (string.IsNullOrEmpty(ponded_water_str))
                                                            throw new Exception("Error writing ponded water load");
                                                        // A later face sharing an element replaces that
                                                        // element's load string.
                                                        element_loading_dictionary[eid] = ponded_water_str;
                                                    }
                                                    
                                                }
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            write_dictionary_element(element_loading_dictionary, "ponded water load:");
        }
        /// <summary>
        /// Writes a material block for each wick drain active at stage s. The block is always
        /// written at installation. After that it is written only when stage factors are used and
        /// the factored pressure differs from the previous stage.
        /// </summary>
        private void write_wick_drain_properties(Stage s) //compute wick_properties
        {
            var rs3p = project; //as RS3Project;
            var first_stage = rs3p.Stages.First();
            Stage last_stage = first_stage;
            // Finds the stage just before s. Example: for stages [A,B,C] and s=C, last_stage ends
            // as B. If s is the first stage, last_stage stays the first stage.
            foreach (var stage in rs3p.Stages)
            {
                if (stage == s)
                    break;
                last_stage = stage;
            }
            var fileLines = new List<string>();
            var fileLinesReliefWells = new List<string>();
            var allWickDrainLocations = rs3p.RS3ModelGraph.getLeaves(false).OfType<WickDrainGeometryNode>().ToList();
            if (!allWickDrainLocations.Any()) return;
            // Counted over all drains, so the material number matches the "wickdrain" number in
            // write_wick_drain_data.
            int ind = -1;
            foreach (WickDrainGeometryNode wickDrainLocation in allWickDrainLocations)
            {
                ind++;
                WickDrainAppProperties wdap = (wickDrainLocation.ParentOperation as WickDrainOperationNode).AppliedProperty as WickDrainAppProperties;
                Stage installStage = (wickDrainLocation.ParentOperation as PropertyApplicatorNode).Duration.InstallationStage;
                Stage removeStage = (wickDrainLocation.ParentOperation as PropertyApplicatorNode).Duration.RemovalStage;

                bool within_application_period = !(rs3p.lessThan(s, installStage) || rs3p.lessThan(removeStage, s));
                if (!within_application_period) continue;



                // The input is the pressure or the total head, depending on PressureType, and
                // isTotalHead records which one was used.
                double pressureInput = wdap.PressureType == WickDrainPressureType.Pressure ? wdap.Pressure : wdap.TotalHead;
                bool write = true;
                if (s != installStage)
                {
                    if (!wdap.UseStageFactors)
                        write = false;
                    else
                    {
                        var factor = pressureInput * wdap.StageFactors[s].Factor;
                        var last_factor = pressureInput * wdap.StageFactors[last_stage].Factor;
                        // Exact comparison of the factored values. Example: pressure 10 with
                        // factors 1 then 1 gives no new block, while factors 1 then 2 write
                        // pressure 20.
                        if (factor == last_factor)
                            write = false;
                    }
                }
                if (write)
                {
                    var line1 = "material " + (ind + 1) + ":";
                    var diameter = wdap.Diameter;
                    if (wdap.UseStageFactors)
                        pressureInput *= wdap.StageFactors[s].Factor;
                    // Flags are written as 1 or 0, and the permeability is written whether or not
                    // it is marked as input.
                    var line2 = (" formulation: wick" + " diameter: " + diameter + " pressure: " + pressureInput + " permeability: " + wdap.EquivalentPermeability + " PermeabilityIsInput: " + (wdap.EquivalentPermeabilityEnabled ? 1 : 0) + " isTotalHead: " + (wdap.PressureType == WickDrainPressureType.TotalHead ? 1 : 0) + " isReliefWell: " + (wdap.IsReliefWell == DrainFunction.ReliefWell ? 1 : 0));
                    fileLines.Add(line1);
                    fileLinesReliefWells.Add(line2);
                }
            }
            if (fileLines.Count() > 0)
            {
                fw.WriteLine("wick drain types:");
            }
            for (int i = 0; i < fileLines.Count(); i++)
            {
                fw.WriteLine(fileLines[i]);
                fw.WriteLine(fileLinesReliefWells[i]);
            }
            // The trailing blank line is written even when no block changed at this stage.
            fw.WriteLine();
        }
    }
}
