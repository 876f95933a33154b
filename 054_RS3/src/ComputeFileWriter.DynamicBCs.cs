/*
 * Builds the dynamic-analysis sections of a stage's compute file: added absorbing and damper
 * elements, hydrodynamic and nodal masses, free-field transmit blocks and time-history queries.
 * precompute_dynamic takes a stage and links each dynamic BC node to a neighbouring load, then
 * precomputes its face data, including auxiliary absorb properties for compliant-base loads. The
 * write_ methods gather the dynamic BC leaves of the model graph installed at the stage and route
 * each face through the add_ methods into dictionaries keyed by node or element id. They then emit
 * those dictionaries through fw under section headers. Element ids come from the shared eID
 * counter and are memoised per node in dynamic_bc_ids or dynamic_freefield_bc_ids, and taken_nodes
 * records nodes already written as added elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using devDept.Geometry;
using Serilog;
using devDept.Eyeshot.Entities;
    namespace RS3
    {
        public partial class ComputeFileWriter
        {

        #region dynamic compute file write

        /// <summary>
        /// Get string corresponding to data for solid or liquid elements
        /// </summary>
        /// <param name="data">dynamic bc</param>
        /// <param name="node_id">node id </param>
        private string dynamic_bc_add_to_string(DynamicBCData data, int node_id, MaterialData material, Vector3D orientation, bool free_field = false)
        {


            // Builds one element line for node_id. Absorb and Transmit lines carry kx/ky/kz from
            // the absolute orientation components and the node's area from data.areas. Damper
            // lines carry the Damper vector and no area. Any other BC type falls through the
            // switch and returns the empty string.
            string element_text = "";

            string matid = "material";
            // The material token is the 1-based position of material in usedSolidMaterials, so
            // index 2 gives material3; a material missing from the list makes IndexOf return -1
            // and gives material0.
            matid += (usedSolidMaterials.IndexOf(material) + 1).ToString();

            int id = -1;
            switch (data.type)
            {
                case DynamicBCType.Absorb:
                case DynamicBCType.Transmit:
                    if (!free_field)
                    {
                        // Ids are memoised per node: the first call for a node takes the current
                        // eID and advances it, and later calls reuse that id, so a node shared by
                        // several faces keeps one element id. Example: node 4 first seen with eID
                        // 10 stores 10 and eID becomes 11; the line then starts with 11 and lists
                        // node 5.
                        if (!dynamic_bc_ids.ContainsKey(node_id))
                        {
                            dynamic_bc_ids[node_id] = eID++;
                        }
                        id = dynamic_bc_ids[node_id];
                    }
                    else
                    {
                        // Free-field calls draw from the same eID counter but memoise in a
                        // separate map, so one node can own both a regular and a free-field
                        // element id.
                        if (!dynamic_freefield_bc_ids.ContainsKey(node_id))
                        {
                            dynamic_freefield_bc_ids[node_id] = eID++;
                        }
                        id = dynamic_freefield_bc_ids[node_id];
                    }
                    // viscous damper
                    string bctype = "ABSORB_CSF_3D_N1_D_E";
                    // dx dy dz are the absorb axis, not the orientation system.
                    // it is derived from the orientation of the bc.
                    string dampers = " kx: " + Math.Abs(orientation.X) + " ky: " + Math.Abs(orientation.Y) + " kz: " + Math.Abs(orientation.Z);
                    // The prop output for *_CSF* conditions is per unit area of absorbing surface.
                    string area = " area: " + data.areas[node_id];

                    // Element ids and node numbers are written 1-based. Taking absolute values
                    // makes the damping axes sign-free: an orientation of (0, -1, 0) becomes kx: 0
                    // ky: 1 kz: 0.
                    element_text = element_text + "" + (1 + id) + " type: " + bctype + " nodes: [" + (node_id + 1) + "] material: " + matid + "" + dampers + "" + area + "";

                    break;
                case DynamicBCType.Damper:
                    // finite element surface damper
                    if (!free_field)
                    {
                        // Same per-node memoisation as the Absorb/Transmit branch, so a node keeps
                        // its id whichever branch allocated it first.
                        if (!dynamic_bc_ids.ContainsKey(node_id))
                        {
                            dynamic_bc_ids[node_id] = eID++;
                        }
                        id = dynamic_bc_ids[node_id];
                    }
                    else
                    {
                        if (!dynamic_freefield_bc_ids.ContainsKey(node_id))
                        {
                            dynamic_freefield_bc_ids[node_id] = eID++;
                        }
                        id = dynamic_freefield_bc_ids[node_id];
                    }
                    bctype = "ABSORB_CSF_3D_N1_D_E";
                    // Here the damping values come from the BC's own Damper vector, independent of
                    // the face orientation, and no area term is appended.
                    dampers = " kx: " + data.Damper.x + " ky: " + data.Damper.y + " kz: " + data.Damper.z;

                    element_text = element_text + "" + (1 + id) + " type: " + bctype + " nodes: [" + (node_id + 1) + "] material: " + matid + "" + dampers + "";
                    break;
            }
            return element_text;
        }

        #region add dynamic bc 
        /// <summary>
        /// Adds dynamic boundary condition to the bc list (or free field bc if specified)
        /// </summary>
        private void add_dynamic_bc(DynamicBCData data, DynamicBCGeometryNode node, Dictionary<int, string> to_write_dic, Dictionary<int, string> hydro_mass_dic, Dictionary<int, string> solid_mass_dic, MaterialData material)
        {
            // GetFacesAndNormalsOn fills f with face groups, each holding lists of face node ids,
            // and normals with one normal per group. Absorb and Damper write one element line per
            // face node, HydroMass one line per element adjacent to each face, and NodalMass one
            // line per face node; other types add nothing here.
            switch (node.AppliedOn)
            {
                case EntityLevel.FACE:

                    List<List<List<int>>> f;
                    List<Vector3D> normals;
                    if (femsh.GetFacesAndNormalsOn(node, out f, out normals))
                    {
                        if (f.Any())//face by face
                        {
                            for (int h = 0; h < f.Count(); h++)
                            {
                                // normals is indexed in step with f, so every face list in group h
                                // uses normals[h].
                                Vector3D normal = normals[h];

                                foreach (List<int> j in f[h])
                                {
                                    foreach (int m in j)
                                    {
                                        if (data.type == DynamicBCType.Absorb || data.type == DynamicBCType.Damper)
                                        {
                                            // Entries are keyed by node id, so a node on several
                                            // faces is rewritten and ends up with the line built
                                            // from the last face visited.
                                            if (to_write_dic.ContainsKey(m))
                                            {
                                                to_write_dic[m] = dynamic_bc_add_to_string(data, m, material, normal) + "\n";
                                            }
                                            else
                                            {
                                                to_write_dic.Add(m, dynamic_bc_add_to_string(data, m, material, normal) + "\n");
                                            }
                                        }
                                    }

                                    // The face node list j itself is the key into the mesh's
                                    // face-to-adjacent-element map; the lookup happens for every
                                    // face whatever the BC type.
                                    List<int> neighbors_eids = project.GetFEMesh.FaceNodeIDs_To_AdjElementIDs[j];
                                    if (data.type == DynamicBCType.HydroMass)
                                    {
                                        foreach (int neighbor in neighbors_eids)
                                        {
                                            // Keyed by adjacent element id, so an element touching
                                            // several faces of this BC keeps the line for the last
                                            // face visited.
                                            if (hydro_mass_dic.ContainsKey(neighbor))
                                            {
                                                hydro_mass_dic[neighbor] = hydro_mass_to_string(neighbor, j, normal);
                                            }
                                            else
                                            {
                                                hydro_mass_dic.Add(neighbor, hydro_mass_to_string(neighbor, j, normal));

                                            }
                                        }
                                    } 
                                    else if (data.type == DynamicBCType.NodalMass)
                                    {
                                        foreach (int nodeid in j)
                                        {
                                            // Keyed by node id, so each face node has one entry
                                            // however many faces share it.
                                            if (solid_mass_dic.ContainsKey(nodeid))
                                            {
                                                solid_mass_dic[nodeid] = nodal_mass_to_string(nodeid, data);
                                            }
                                            else
                                            {
                                                solid_mass_dic.Add(nodeid, nodal_mass_to_string(nodeid, data));
                                            }
                                        }
                                    }

                                }
                            }

                        }

                    }
                    break;
                case EntityLevel.ENTITY:
                    //not implemented yet
                    break;
            }
        }

        /// <summary>
        /// Adds dynamic boundary condition to the bc list (or free field bc if specified)
        /// </summary>
        private void add_transmit_bc(DynamicBCData data, DynamicBCGeometryNode node, Dictionary<int, string> absort_transmit, Dictionary<int, string> load_transmit, MaterialData material)
        {
            transmit_element_id = 0; // this restarts the transmit ids
            // Because the counter restarts on every call, load_transmit keys run from 1 for each
            // transmit BC; the caller clears load_transmit after each BC is written so keys from
            // different BCs never meet in one dictionary.
            switch (node.AppliedOn)
            {
                case EntityLevel.FACE:

                    List<List<List<int>>> f;
                    List<Vector3D> normals;
                    if (femsh.GetFacesAndNormalsOn(node, out f, out normals))
                    {
                        if (f.Any())//face by face
                        {
                            for (int h = 0; h < f.Count(); h++)
                            {
                                Vector3D normal = normals[h];

                                foreach (List<int> j in f[h])
                                {
                                    foreach (int m in j)
                                    {
                                        // Only Transmit BCs produce absorber lines here. They are
                                        // built with free_field set, so their ids come from
                                        // dynamic_freefield_bc_ids.
                                        if (data.type == DynamicBCType.Transmit)
                                        {
                                            if (absort_transmit.ContainsKey(m))
                                            {
                                                absort_transmit[m] = dynamic_bc_add_to_string(data, m, material, normal, true) + "\n";
                                            }
                                            else
                                            {
                                                absort_transmit.Add(m, dynamic_bc_add_to_string(data, m, material, normal, true) + "\n");
                                            }
                                        }
                                        
                                    }

                                    // One load line per face node list, numbered in visiting
                                    // order; three face lists give keys 1, 2 and 3.
                                    transmit_element_id++;
                                    if (load_transmit.ContainsKey(transmit_element_id))
                                    {
                                        load_transmit[transmit_element_id] = dynamic_transmit_load_to_string(transmit_element_id, j, material);
                                    }
                                    else
                                    {
                                        load_transmit.Add(transmit_element_id, dynamic_transmit_load_to_string(transmit_element_id, j, material));
                                    }

                                }
                            }
                        }
                        // Runs after all face lines whenever faces were found, so bottom-node keys
                        // continue the same sequence: with three face lists and two bottom nodes,
                        // the bottom nodes get keys 4 and 5.
                        for (int h = 0; h < node.bottom_nodes.Count(); h++)
                        {
                            // for each bottom node we save the load to the bottom node element id
                            // id of the bottom node
                            int id = node.bottom_nodes[h];
                            // area of the surface containing this node.
                            var area = node.area[id];

                            transmit_element_id++;
                            if (load_transmit.ContainsKey(transmit_element_id))
                            {
                                load_transmit[transmit_element_id] = dynamic_transmit_bottom_node_to_string(transmit_element_id, id, area, material);
                            }
                            else
                            {
                                load_transmit.Add(transmit_element_id, dynamic_transmit_bottom_node_to_string(transmit_element_id, id, area, material));
                            }
                        }

                    }
                    break;
                case EntityLevel.ENTITY:
                    //not implemented yet
                    break;
            }
        }

        #endregion
        #region remove dynamic bc 
        /// <summary>
        /// Removes dynamic boundary condition from the bc list (or free field bc if specified)
        /// </summary>
        private void rm_dynamic_bc(DynamicBCData data, DynamicBCGeometryNode node, HashSet<int> prop, MaterialData material)
        {
            // Collects into prop the ids held in data.ids for every face node of an Absorb or
            // Damper BC. Since prop is a set, a node on several faces contributes its id once.
            // Other BC types leave prop unchanged.
            switch (node.AppliedOn)
            {
                case EntityLevel.FACE:
                    List<List<List<int>>> f;
                    List<Vector3D> normals;
                    if (femsh.GetFacesAndNormalsOn(node, out f, out normals))
                    {
                        if (f.Any())//face by face
                        {
                            for (int h = 0; h < f.Count(); h++)
                            {
                                Vector3D normal = normals[h];

                                foreach (List<int> j in f[h])
                                {
                                    foreach (int m in j)
                                    {
                                        if (data.type == DynamicBCType.Absorb || data.type == DynamicBCType.Damper)
                                        {
                                            int id = data.ids[m];
                                            prop.Add(id);
                                        }
                                    }

                                    List<int> neighbors_eids = project.GetFEMesh.FaceNodeIDs_To_AdjElementIDs[j];
                                }
                            }

                        }
                    }
                    break;
                case EntityLevel.ENTITY:
                    //not implemented yet
                    break;
            }
        }

        #endregion
        #region precompute dynamic and writing them to file

        private void precompute_dynamic(Stage s)
        {

            // The same list of dynamic BC leaves serves both as the nodes to process and as the
            // candidates for linking.
            List<DynamicBCGeometryNode> dynamic_bcs = project.RS3ModelGraph.getLeaves(false).OfType<DynamicBCGeometryNode>().ToList();
            foreach (DynamicBCGeometryNode node in dynamic_bcs)
            {
                // A node is skipped only when its parent is a DynamicBCOperationNode installed at
                // another stage; nodes with any other parent operation are processed at every
                // stage.
                if (!(node.ParentOperation is DynamicBCOperationNode op && op.Duration.InstallationStage != s))
                {
                    // AppliedProperties is indexed by stage, and a null entry skips the node.
                    PropertyData bc = node.AppliedProperties[s];

                    if (bc != null)
                    {
                        if (bc is DynamicLoadData)
                        {
                            DynamicLoadData load_data = bc as DynamicLoadData;
                            // Clears any compute data held by the auxiliary absorb property before
                            // it is precomputed again below.
                            if (load_data.aux_bc != null)
                            {
                                load_data.aux_bc.RemoveAuxilaryComputeData();
                            }
                        }
                        // get face pattern
                        if (femsh.GetFacesAndNormalsOn(node, out List<List<List<int>>> node_faceNodeIDs, out List<Vector3D> normals) && node_faceNodeIDs.Any())
                        {
                            // initBottom runs on this node's face lists before linking. The loop
                            // then links the node to the first other velocity, acceleration or
                            // distributed-force load whose faces exist in the mesh and for which
                            // link returns true, passing that load's first normal. Because the
                            // first true result ends the loop, a node links to at most one load.
                            node.initBottom(femsh, node_faceNodeIDs);
                            foreach (DynamicBCGeometryNode linked_node in dynamic_bcs)
                            {
                                // Skips nodes whose property at s is not a DynamicLoadData, and
                                // skips the node's own property.
                                if (!(linked_node.AppliedProperties[s] is DynamicLoadData linked_bc) || linked_bc == bc)
                                { continue; }
                                if (!(linked_bc.type == DynamicLoadType.Velocity || linked_bc.type == DynamicLoadType.Acceleration || linked_bc.type == DynamicLoadType.DistributedForce))
                                { continue; }

                                if (!(femsh.GetFacesAndNormalsOn(linked_node, out List<List<List<int>>> linked_node_faceNodeIDs, out List<Vector3D> linked_norms)
                                    && linked_node_faceNodeIDs.Any()))
                                { continue; }
                                if (node.link(linked_node_faceNodeIDs, linked_node, linked_norms.First()))
                                    break;
                            }

                            for (int h = 0; h < node_faceNodeIDs.Count(); h++)
                            {
                                Vector3D normal = normals[h];

                                foreach (List<int> faceNodeIDs in node_faceNodeIDs[h])
                                {

                                    // For each face node list, an absorb BC precomputes directly.
                                    // Velocity, acceleration and distributed-force loads on a
                                    // compliant base precompute through an auxiliary Absorb
                                    // property, which is created once per load and reused
                                    // afterwards.
                                    if (bc is DynamicBCData)
                                    {
                                        DynamicBCData absorbBc = bc as DynamicBCData;
                                        dynamic_bc_precompute(absorbBc, faceNodeIDs);
                                    }
                                    else if (bc is DynamicLoadData)
                                    {
                                        DynamicLoadData load = bc as DynamicLoadData;
                                        if (load.type == DynamicLoadType.Velocity || load.type == DynamicLoadType.Acceleration || load.type == DynamicLoadType.DistributedForce)
                                            if (load.compliant_base)
                                            {
                                                if (load.aux_bc == null)
                                                {
                                                    load.aux_bc = new DynamicBCData(project, "aux_absorb_prop", DynamicBCType.Absorb);
                                                }
                                                DynamicBCData absorbBc = load.aux_bc;
                                                dynamic_bc_precompute(absorbBc, faceNodeIDs);
                                            }
                                    }
                                }

                            }

                        }
                    }
                }
            }
        }


        /// <summary>
        /// Writes dynamic transmit BCs at the bottom of the model to a compute file.
        /// </summary>
        /// <param name="s"></param>
        private void write_dynamic_transmit_bcs(Stage s)
        {
            // no transmit at the first stage
            if (project.Stages.First() == s)
                return;

            // States if this is a dynamic stage

            if (!RS3Stage.IsStageDynamic(s))
            {
                return;
            }



            // get all dynamic bcs
            List<DynamicBCGeometryNode> dynamic_bcs = project.RS3ModelGraph.getLeaves(false).OfType<DynamicBCGeometryNode>().ToList();
            // list of .txt elements to write. The dictionnary associates an entity to its description line for the .txt file 
            Dictionary<int, string> absort_transmit = new Dictionary<int, string>();
            // absort_transmit maps node id to absorber line, and load_transmit maps transmit
            // element id to load line. Both are emptied after each BC is written, so every
            // freefield block holds one BC's entries.
            Dictionary<int, string> load_transmit = new Dictionary<int, string>();

            // Makes the freefield: header and the closing blank line appear once, and only if at
            // least one block was written.
            bool wrote_something = false;
            // process dynamic bc for adding elements and nodal and hydrodynamic masses.
            foreach (DynamicBCGeometryNode node in dynamic_bcs)
            {
                // Installation stage and property come from the parent PropertyApplicatorNode, and
                // only Transmit BCs installed exactly at s are written below.
                Stage u_s = (node.ParentOperation as PropertyApplicatorNode).Duration.InstallationStage;
                PropertyData bc = (node.ParentOperation as PropertyApplicatorNode).AppliedProperty;


                if (bc != null)
                {
                    // The first geometry returned by GetNextFamilyGeometry supplies the material,
                    // taken at stage s, that the absorber lines refer to.
                    GeometryNode solid_node = node.GetNextFamilyGeometry(true, true)[0] as GeometryNode;
                    DynamicBCData data = bc as DynamicBCData;
                    if (data != null)
                    {
                        if (data.type != DynamicBCType.Transmit)
                        {
                            continue;
                        }
                        // if bc is activated this stage
                        if (u_s == s)
                        {

                            // check if geometry is defined by neighbor
                            var neighbor_node = node.neighbor as GeometryNode;
                            // A transmit BC with no neighbour geometry is logged, reported as a
                            // warning in Result, and skipped without writing anything.
                            if (neighbor_node == null)
                            {
                                Log.Error("ComputeFileWriter: Transmit BC {BCName} has no attached Load", node.Name);
                                Result.WarningMessage += $"Warning: Transmit BC {node.Name} has no attached Load.{Environment.NewLine}";
                                continue;
                            }

                            if (femsh.GetFacesAndNormalsOn(node, out List<List<List<int>>> node_faceNodeIDs, out List<Vector3D> normals)
                                   && node_faceNodeIDs.Any())
                            {
                                //just take on normal, there is only one normal. 
                                Vector3D normal = normals.First();
                                string norm = vector_to_string(normal);
                                transmit_function_id++;
                                // The function line takes the next transmit_function_id,
                                // bottomNodesToString(1), the normal, a width of 1, and a header
                                // built from the neighbour's load at s and the node's
                                // neibhbor_normal.
                                string fw_str = $"id: {transmit_function_id} bottomNodes: {node.bottomNodesToString(1)} normalDirection: {norm} width: 1 {dynamic_tansmit_header_to_string(neighbor_node.AppliedProperties[s] as DynamicLoadData, node.neibhbor_normal)}";
                                
                                add_transmit_bc(data, node, absort_transmit, load_transmit, solid_node.AppliedProperties[s] as MaterialData);
                                // Each block is written as the function line, then the absorber
                                // lines in free-field id order, then the load lines, with the
                                // freefield: header written before the first block only.
                                if (absort_transmit.Any())
                                {
                                    if (!wrote_something)
                                    {
                                        fw.WriteLine("freefield:");
                                        wrote_something = true;
                                    }
                                    fw.WriteLine(fw_str);
                                    write_dynamic_no_header(absort_transmit);
                                    write_dynamic_freefield(load_transmit);
                                    // Clearing keeps the next BC's block from repeating these
                                    // lines. The free-field id map is not cleared, so nodes keep
                                    // their ids across BCs.
                                    absort_transmit.Clear();
                                    load_transmit.Clear();
                                    
                                }
                            }
                        }
                    }                    
                }
            }
            // write data in the file

            if (wrote_something)
            {
                // Closes the freefield section with a blank line.
                fw.WriteLine("");
            }
            

        }



        /// <summary>
        /// Writes dynamic boundary conditions to a compute file.
        /// </summary>
        /// <param name="s"></param>
        private void write_dynamic_bcs(Stage s)
        {
            // no dynamic boundary conditions for the first stage.
            if (project.Stages.First() == s)
                return;

            // States if this is a dynamic stage

            if (!RS3Stage.IsStageDynamic(s))
            {
                return;
            }

            // get all dynamic bcs
            List<DynamicBCGeometryNode> dynamic_bcs = project.RS3ModelGraph.getLeaves(false).OfType<DynamicBCGeometryNode>().ToList();
            // list of .txt elements to write. The dictionnary associates an entity to its description line for the .txt file 
            Dictionary<int, string> to_write_dic = new Dictionary<int, string>();
            // Holds one hydro mass dictionary per BC, paired by list position with its
            // waterheight/baseElev line in hydroMassWaterHBaseList. Element lines and nodal masses
            // instead share one dictionary across all BCs.
            List<Dictionary<int, string>> hydrodynamic_dictionaries = new List<Dictionary<int, string>>();
            //HydroMassWaterHeightBaseList
            List<string> hydroMassWaterHBaseList = new List<string>();
            
            Dictionary<int, string> solid_masses = new Dictionary<int, string>();           


            // process dynamic bc for adding elements and nodal and hydrodynamic masses.
            foreach (DynamicBCGeometryNode node in dynamic_bcs)
            {
                Stage u_s = (node.ParentOperation as PropertyApplicatorNode).Duration.InstallationStage;
                PropertyData bc = (node.ParentOperation as PropertyApplicatorNode).AppliedProperty;


                if (bc != null)
                {
                    GeometryNode solid_node = node.GetNextFamilyGeometry(true, true)[0] as GeometryNode;
                    DynamicBCData data = bc as DynamicBCData;
                    if (data != null)
                    {
                        // if bc is activated this stage
                        if (u_s == s)
                        {

                            // A fresh dictionary per BC collects that BC's hydro mass lines, so
                            // they are written under its own waterheight line.
                            Dictionary<int, string> add = new Dictionary<int, string>();

                            add_dynamic_bc(data, node, to_write_dic, add, solid_masses, solid_node.AppliedProperties[s] as MaterialData);
                            // add hydrodynamic masses
                            if (!add.Empty())
                            {
                                hydrodynamic_dictionaries.Add(add);
                                // HydroMass.x is written as the water height and HydroMass.y as
                                // the base elevation.
                                string ss = $"waterheight: {data.HydroMass.x} baseElev: {data.HydroMass.y}";
                                
                                hydroMassWaterHBaseList.Add(ss);
                            }
                        }
                    }
                }
            }
            // write data in the file
            write_dynamic_bc_dictionary(to_write_dic, "add elements:");
            // Sections come out in the order add elements, hydro mass, nodal mass, and each writer
            // skips its header when it has nothing to write.
            write_dynamic_hydro_mass_dictionary(hydrodynamic_dictionaries, hydroMassWaterHBaseList, "hydro mass:");
            write_dynamic_nodal_mass_dictionary(solid_masses, "nodal mass:");

            //there are no hydro or nodal masses or free field bc to remove


        }

        /// <summary>
        /// Writes dynamic hydro mass boundary conditions to a compute file.
        /// </summary>
        private void write_dynamic_hydro_mass_dictionary(List<Dictionary<int, string>> dictionary_list, List<string> hydroMassWaterHBaseList, string name)
        {
            // Writes only when both lists are non-empty and of equal length. Each group i prints
            // its waterheight/baseElev line and then its element lines, and one blank line closes
            // the section.
            if (dictionary_list.Count == hydroMassWaterHBaseList.Count && dictionary_list.Any())
            {
                fw.WriteLine(name);
                for (int i = 0; i < dictionary_list.Count; i++)
                {
                    fw.WriteLine(hydroMassWaterHBaseList[i]);
                    foreach (KeyValuePair<int, string> kv in dictionary_list[i])
                    {
                        fw.WriteLine(kv.Value);
                    }
                }
                fw.WriteLine("");
            }

        }

        /// <summary>
        /// Writes dynamic boundary conditions to a compute file.
        /// </summary>
        private void write_dynamic_bc_dictionary(Dictionary<int,string> dictionary, string name)
        {
            if (dictionary.Any())
            {
                // Lines follow the order in which ids were allocated in dynamic_bc_ids rather than
                // dictionary order. Only nodes present in dictionary and not yet in taken_nodes
                // qualify.
                var ordered_dynamic = dynamic_bc_ids.OrderBy(i => i.Value);
                // The first pass only checks whether any line qualifies, so a header with nothing
                // under it is never written.
                bool to_write = false;
                foreach (KeyValuePair<int, int> kv in ordered_dynamic)
                {
                    if (dictionary.ContainsKey(kv.Key) && !taken_nodes.Contains(kv.Key))
                    {
                        to_write = true;
                        break;
                    }
                }
                if (!to_write)
                {
                    return;
                }
                fw.WriteLine(name);
                foreach (KeyValuePair<int, int> kv in ordered_dynamic)
                {
                    if (dictionary.ContainsKey(kv.Key) && !taken_nodes.Contains(kv.Key))
                    {
                        fw.WriteLine(dictionary[kv.Key]);
                        // Recording the node means any later call with the same node skips it.
                        taken_nodes.Add(kv.Key);
                    }
                }
                fw.WriteLine("");
            }

        }

        private void write_dynamic_remove_bc_elem_dictionary(Dictionary<int, string> dictionary, string name)
        {
        }

        /// <summary>
        /// Writes dynamic nodal mass boundary conditions to a compute file.
        /// </summary>
        private void write_dynamic_nodal_mass_dictionary(Dictionary<int, string> dictionary, string name)
        {
            // Nodal masses print in dictionary enumeration order, with no id-based sorting,
            // followed by a blank line.
            if (dictionary.Any())
            {
                fw.WriteLine(name);
                foreach (KeyValuePair<int, string> kv in dictionary)
                {
                    fw.WriteLine(kv.Value);
                }
                fw.WriteLine("");
            }
        }

        /// <summary>
        /// Writes dynamic free field boundary conditions to a compute file.
        /// </summary>
        private void write_dynamic_no_header(Dictionary<int, string> dictionary)
        {
            if (dictionary.Any())
            {
                // Free-field absorber lines follow the order of their ids in
                // dynamic_freefield_bc_ids. Nodes in that map but absent from dictionary, such as
                // those of earlier BCs, are skipped. No header or blank line is written here.
                var ordered_dynamic = dynamic_freefield_bc_ids.OrderBy(i => i.Value);
                foreach (KeyValuePair<int, int> kv in ordered_dynamic)
                {
                    if (dictionary.ContainsKey(kv.Key))
                    {
                        fw.WriteLine(dictionary[kv.Key]);
                    }
                }
            }
        }

        private void write_dynamic_freefield(Dictionary<int, string> dictionary)
        {
            // Load lines are written as the dictionary enumerates, with no header and no trailing
            // blank line.
            if (dictionary.Any())
            {
                foreach (var kv in dictionary)
                {
                    fw.WriteLine(dictionary[kv.Key]);
                }
            }
        }
        #endregion

        private string time_query_to_string(Stage s)
        {
            return "";
        }

        /// <summary>
        /// Writes dynamic time query data.
        /// </summary>
        /// <param name="s"></param>
        private void write_dynamic_time_queries(Stage s)
        {

            // check option switch
            if (!project.DynamicSetting.is_dynamic_on)
                return;

            // data pairs each signal label with its history lines. Entries are added per query and
            // per label, so two time queries give 18 entries with repeating labels.
            List<Tuple<string, List<string>>> data = new List<Tuple<string, List<string>>>();

            // Nine signal labels; every time query contributes one list of lines under each label.
            string[] sig_type = new string[] { "xdisp", "ydisp", "zdisp", "xvel", "yvel", "zvel", "xacc", "yacc", "zacc" };

            List<PolylineQueryNode> time_queries = project.RS3ModelGraph.getLeaves(false).OfType<PolylineQueryNode>().ToList();
            // roles the model has been updated with time queries.
            foreach (PolylineQueryNode query in time_queries)
            {
                // Only polylines with the time-query role are considered, here and in the writing
                // loop below.
                if (query.Role != CAD3DGraph.TIME_QUERY_ROLE)
                {   
                    
                    continue;
                }
                 
                // A query lacking a bounding volume or mesh is intersected with the model's
                // external shell and FE mesh before its sample locations are read below.
                if (query.BoundingVolume == null || query.FEMesh == null)
                {
                    query.SetIntersectedGeometry(project.RS3ModelGraph.ExternalShell, project.GetFEMesh, project.GetFEMesh != null);
                    query.IntersectWithMesh();
                }
            }
            // time_id counts across all queries and labels, so every history line gets a distinct
            // id: one query with two inside samples yields ids 1 to 18 over the nine labels.
            int time_id = 0;
            foreach (PolylineQueryNode query in time_queries)
            {
                if (query.Role != CAD3DGraph.TIME_QUERY_ROLE)
                    continue;
                foreach (string type in sig_type)
                {
                    // history time query dic.
                    List<string> time_query = new List<string>();
                    foreach (Tuple<Point3D, IList<int>> sample_loc_tuple in query.SampleLocations)
                    {
                        int elid = -1;
                        // Samples with no adjacent element are skipped and consume no id.
                        if (sample_loc_tuple.Item2.Count() > 0) // check if this is actually inside of the model
                        {
                            // first try to find a shell element from the query's list of adjacent elements
                            elid = sample_loc_tuple.Item2.First() - 1;

                            // The line reads e: <first adjacent element id> stepandnode: 1
                            // <time_id> <x y z>; for example, adjacent id 12 on the third line
                            // gives e: 12 stepandnode: 1 3 followed by the coordinates.
                            string row_0 = "e: " + (elid + 1) + " ";
                            string row_1 = "stepandnode: 1 ";
                            time_id++;
                            string row_2 = time_id + " ";
                            Point3D loc = sample_loc_tuple.Item1;
                            string row_3 =
                                loc.X + " " +
                                loc.Y + " " +
                                loc.Z;
                            string line = row_0 + row_1 + row_2 + row_3;
                            time_query.Add(line);
                        }


                    }
                    // A label is added even when no sample lies inside the model, which gives a
                    // label line with no history lines under it.
                    data.Add(new Tuple<string, List<string>>(type, time_query));
                }
            }
            // data has entries whenever any time query exists, so histories: and the label lines
            // are written even if every list is empty.
            if (data.Any())
            {
                fw.WriteLine("histories:");
                foreach (Tuple<string, List<string>> row in data)
                {
                    fw.WriteLine(row.Item1 + ":");
                    foreach (string line in row.Item2)
                    {
                        fw.WriteLine(line);
                    }
                }
                fw.WriteLine("");
            }


        }
        #endregion



    }
    }
