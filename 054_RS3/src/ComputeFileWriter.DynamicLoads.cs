/*
 * Writes the dynamic-load sections of one stage to the compute file through fw, and holds small
 * string formatters and an interpolator builder used by the writer. write_dynamic_loads goes
 * through the dynamic boundary-condition leaves of the model graph. It keeps only loads installed
 * or removed in the given stage and maps their faces, edges or vertices onto mesh faces, edges and
 * nodes. It turns each into text lines and collects them in keyed dictionaries and in the shared
 * seen_dynamic_nodes field. The three write_* dictionary writers then emit each dictionary under
 * its own header, in a fixed order, with a blank line after each block.
 * GetInterpolatorsForUsedMaterials builds interpolators for each used material whose strength is a
 * discrete function.
 */
using LORRAVIA;
using EvviVik;
using Serilog;
using Serilog.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Dallatix;
using devDept.Geometry;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        /// <summary>
        /// Collects the dynamic loads of stage s and writes them to fw. A load counts only in its
        /// installation stage and its removal stage. Each mesh face, edge or node it covers is used
        /// only if getNonExcavatedElementID finds an element for it in s.
        /// </summary>
        private void write_dynamic_loads(Stage s)
        {
            // index 0 is the initial stage
            if (project.Stages.First() == s)
                return;

            // Clear seen dynamic nodes from the previous stage
            seen_dynamic_nodes.Clear();

            // Only graph leaves that are DynamicBCGeometryNode are taken as dynamic loads.
            var nodes = project.RS3ModelGraph.getLeaves(false).OfType<DynamicBCGeometryNode>().ToList();

            // Point Loads
            Dictionary<int, List<string>> stage_dynamic_point_forces = new Dictionary<int, List<string>>();
            // Edge tractions are keyed by the sorted node list of a mesh edge. Patch tractions, on
            // the next line, are keyed by the face node list as the mesh gives it.
            Dictionary<List<int>, List<string>> stage_dynamic_line_forces = new Dictionary<List<int>, List<string>>();
            Dictionary<List<int>, List<string>> stage_dynamic_patch_forces = new Dictionary<List<int>, List<string>>();
            // Tractions of loads that end in this stage are kept apart, for the "delete" block.
            Dictionary<List<int>, List<string>> stage_dynamic_removed_line_forces = new Dictionary<List<int>, List<string>>();
            Dictionary<List<int>, List<string>> stage_dynamic_removed_patch_forces = new Dictionary<List<int>, List<string>>();
            // The three nodal dictionaries are filled only after the load loop, by splitting
            // seen_dynamic_nodes by load type.
            Dictionary<int, List<string>> stage_dynamic_point_disps = new Dictionary<int, List<string>>();
            Dictionary<int, List<string>> stage_dynamic_point_velocs = new Dictionary<int, List<string>>();
            Dictionary<int, List<string>> stage_dynamic_point_accels = new Dictionary<int, List<string>>();
            // Compliant-base face loads are keyed by the sorted face node list, one entry per mesh
            // face.
            Dictionary<List<int>, List<string>> stage_dynamic_element_velocs = new Dictionary<List<int>, List<string>>();
            Dictionary<List<int>, List<string>> stage_dynamic_element_accels = new Dictionary<List<int>, List<string>>();
            // Keyed by mesh node index and holding one line set per node. It is filled only by
            // compliant-base velocity or acceleration on faces.
            Dictionary<int, string> add_elements = new Dictionary<int, string>();

            // Flag for checking to see if we should add "deleted" as prefix to dynamic tractions and dynamic forces. 
            bool isRemovalStage = false;
            foreach (var node in nodes)
            {
                // The applicator node above the geometry carries the load property and the stage
                // span it is active in.
                var geomProp = node.ParentOperation as PropertyApplicatorNode;
                Stage beginStage = geomProp.Duration.InstallationStage;
                Stage endStage = geomProp.Duration.RemovalStage;

                // A stage strictly between installation and removal writes nothing for this load.
                // When both stages are the same stage, the check on the next line makes the load
                // count as removed.
                if (s != beginStage && s != endStage) continue;
                // The flag is reset for every load, so it describes only the load being processed
                // now.
                isRemovalStage = s == endStage;
                // Only tractions get separate removal dictionaries. Point forces, nodal loads and
                // compliant-base loads share one dictionary for both cases, and they carry the
                // removal state only through the isRemovalStage argument of their string helpers.
                var line_forces = isRemovalStage ? stage_dynamic_removed_line_forces : stage_dynamic_line_forces;
                var patch_forces = isRemovalStage ? stage_dynamic_removed_patch_forces : stage_dynamic_patch_forces;

                var applied_property = geomProp.AppliedProperty;
                // Loads with no applied property are skipped.
                if (applied_property == null) continue;

                // Check that applied_property is dynamic load
                var load_data = applied_property as DynamicLoadData;
                // Any property other than DynamicLoadData is skipped as well.
                if (load_data == null) continue;

                // find the elements with node
                switch (node.AppliedOn)
                {
                    // Faces come in groups, one group per geometry face, with one normal per group
                    // in faceNormals at the same index.
                    case EntityLevel.FACE:
                        {
                            // When the lookup fails or finds no faces, nothing is written for this
                            // load.
                            if (femsh.GetFacesAndNormalsOn(node, out List<List<List<int>>> faces, out List<Vector3D> faceNormals) && faces.Any())
                            {
                                for (int i = 0; i < faces.Count(); i++)
                                {
                                    var faceNormal = faceNormals[i];
                                    foreach (List<int> f in faces[i])
                                    {
                                        int element_idx = -1;
                                        // The adjacent elements of the mesh face are looked up by
                                        // its node list.
                                        var face_element_ids = project.GetFEMesh.FaceNodeIDs_To_AdjElementIDs[f];
                                        // A failed search breaks out of the current group only.
                                        // The remaining faces of group i are skipped, but the next
                                        // group is still processed. The element_idx found is
                                        // passed to the force and compliant-base string helpers.
                                        if (!getNonExcavatedElementID(face_element_ids, s, out element_idx))
                                            break;

                                        // The sorted copy gives the node order for nodal loads and
                                        // the key for compliant-base dictionaries. nodes_ints
                                        // keeps the mesh order of f for compliant_base_to_string.
                                        // For example, f = [12, 3, 7] gives the sorted list [3, 7,
                                        // 12] and the unsorted list [12, 3, 7].
                                        var nodes_sorted_ints = f.ToList();
                                        nodes_sorted_ints.Sort();
                                        var nodes_ints = f.ToList();

                                        // DistributedForce
                                        if (load_data.type == DynamicLoadType.DistributedForce)
                                        {
                                            // Patch tractions are keyed by the face list f itself,
                                            // with the group normal, the stage and the element
                                            // found above.
                                            if (patch_forces.ContainsKey(f))
                                            {
                                                patch_forces[f] = distributed_force_to_string(s, element_idx, load_data, f, faceNormal, isRemovalStage); 
                                            }
                                            else
                                            {
                                                patch_forces.Add(f, distributed_force_to_string(s, element_idx, load_data, f, faceNormal, isRemovalStage));
                                            }
                                        }
                                        // PrescribedDisplacement
                                        if (load_data.type == DynamicLoadType.Displacement)
                                        {
                                            // Every node of the face gets a "u" line built with
                                            // the face normal. A node shared by two faces is
                                            // rewritten by the later face.
                                            foreach(var node_idx in nodes_sorted_ints)
                                            {
                                                if (seen_dynamic_nodes.ContainsKey(node_idx))
                                                    seen_dynamic_nodes[node_idx] = new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, load_data, node_idx, faceNormal, "u", isRemovalStage), DynamicLoadType.Displacement);
                                                else
                                                    seen_dynamic_nodes.Add(node_idx, new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, load_data, node_idx, faceNormal, "u", isRemovalStage), DynamicLoadType.Displacement));
                                            }
                                        }
                                        // PrescribedVelocity
                                        if (load_data.type == DynamicLoadType.Velocity && !load_data.compliant_base)
                                        {
                                            // Same as the displacement branch but with "v" lines.
                                            // This holds only when the load is not a compliant
                                            // base.
                                            foreach (var node_idx in nodes_sorted_ints)
                                            {
                                                if (seen_dynamic_nodes.ContainsKey(node_idx))
                                                    seen_dynamic_nodes[node_idx] = new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, load_data, node_idx, faceNormal, "v", isRemovalStage), DynamicLoadType.Velocity);
                                                else
                                                    seen_dynamic_nodes.Add(node_idx, new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, load_data, node_idx, faceNormal, "v", isRemovalStage), DynamicLoadType.Velocity));
                                            }
                                        } 
                                        else if (load_data.type == DynamicLoadType.Velocity && load_data.compliant_base)
                                        {
                                            // For a compliant base, the auxiliary BC data is used
                                            // with the material applied in stage s to the first
                                            // geometry returned by GetNextFamilyGeometry(true,
                                            // true).
                                            DynamicBCData bc = load_data.aux_bc;
                                            var m = (node.GetNextFamilyGeometry(true, true)[0] as GeometryNode).AppliedProperties[s] as MaterialData;
                                            foreach (var node_idx in nodes_sorted_ints)
                                            {
                                                // Each face node gets one add-elements line set
                                                // built with this face's normal, so the last face
                                                // reaching a node decides its line.
                                                if (add_elements.ContainsKey(node_idx))
                                                    add_elements[node_idx] = dynamic_bc_add_to_string(bc, node_idx, m, faceNormal, false);
                                                else
                                                    add_elements.Add(node_idx, dynamic_bc_add_to_string(bc, node_idx, m, faceNormal, false));
                                            }
                                            // One compliant velocity entry per mesh face, built
                                            // from the element found for the face and from the
                                            // unsorted node order.
                                            if (stage_dynamic_element_velocs.ContainsKey(nodes_sorted_ints))
                                                stage_dynamic_element_velocs[(nodes_sorted_ints)] = compliant_base_to_string(s, element_idx, load_data, nodes_ints, faceNormal, isRemovalStage);
                                            else
                                                stage_dynamic_element_velocs.Add(nodes_sorted_ints, compliant_base_to_string(s, element_idx, load_data, nodes_ints, faceNormal, isRemovalStage));
                                        }
                                        // PrescribedAcceleration
                                        if (load_data.type == DynamicLoadType.Acceleration && !load_data.compliant_base)
                                        {
                                            // Acceleration is handled the same way as velocity,
                                            // using "a" lines for plain loads.
                                            foreach (var node_idx in nodes_sorted_ints)
                                            {
                                                if (seen_dynamic_nodes.ContainsKey(node_idx))
                                                    seen_dynamic_nodes[node_idx] = new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, load_data, node_idx, faceNormal, "a", isRemovalStage), DynamicLoadType.Acceleration);
                                                else
                                                    seen_dynamic_nodes.Add(node_idx, new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, load_data, node_idx, faceNormal, "a", isRemovalStage), DynamicLoadType.Acceleration));
                                            }
                                        }
                                        else if (load_data.type == DynamicLoadType.Acceleration && load_data.compliant_base)
                                        {
                                            // A compliant-base acceleration builds the same
                                            // add-elements lines as a compliant-base velocity, but
                                            // its face entry goes to the acceleration dictionary.
                                            DynamicBCData bc = load_data.aux_bc;
                                            var m = (node.GetNextFamilyGeometry(true, true)[0] as GeometryNode).AppliedProperties[s] as MaterialData;
                                            foreach (var node_idx in nodes_sorted_ints)
                                            {
                                                if (add_elements.ContainsKey(node_idx))
                                                    add_elements[node_idx] = dynamic_bc_add_to_string(bc, node_idx, m, faceNormal, false);
                                                else
                                                    add_elements.Add(node_idx, dynamic_bc_add_to_string(bc, node_idx, m, faceNormal, false));
                                            }
                                            if (stage_dynamic_element_accels.ContainsKey(nodes_sorted_ints))
                                                stage_dynamic_element_accels[(nodes_sorted_ints)] = compliant_base_to_string(s, element_idx, load_data, nodes_ints, faceNormal, isRemovalStage);
                                            else
                                                stage_dynamic_element_accels.Add(nodes_sorted_ints, compliant_base_to_string(s, element_idx, load_data, nodes_ints, faceNormal, isRemovalStage));
                                        }
                                    }
                                }
                            }
                            // The switch sits inside the foreach, so continue moves on to the next
                            // load node.
                            continue;
                        }
                    // Edges have no compliant-base branch, so a compliant-base velocity or
                    // acceleration on an edge writes nothing.
                    case EntityLevel.EDGE:
                        {
                            List<List<List<int>>> edges = null;
                            List<Vector3D> edgeNormals = null;
                            // When the mesh lookup fails, this load is skipped.
                            if (!femsh.GetEdgesAndNormalsOn(node, out edges, out edgeNormals, false)) continue;
                            for (int i = 0; i < edges.Count(); i++)
                            {
                                var node_coordinates = new Dictionary<int, Point3D>();
                                // One normal per edge group, shared by all of its mesh edges.
                                var normal = edgeNormals[i];

                                for (int j = 0; j < edges[i].Count(); j++)
                                {
                                    foreach (var n in edges[i][j])
                                    {
                                        if (!node_coordinates.ContainsKey(n))
                                        {
                                            var p = femsh.Nodes[n];
                                            node_coordinates.Add(n, p);
                                        }
                                    }
                                }

                                for (int j = 0; j < edges[i].Count(); j++)
                                {
                                    var edge = edges[i][j];

                                    bool face_element_found = false;
                                    // The edge is accepted once any adjacent mesh face has an
                                    // element that getNonExcavatedElementID accepts for s. The
                                    // search stops at the first such face.
                                    foreach (var f in femsh.EdgeNodeIDs_To_AdjFaceNodeIDs[edge])
                                    {
                                        if (face_element_found) break;
                                        var face_element_ids = femsh.FaceNodeIDs_To_AdjElementIDs[f];
                                        face_element_found = getNonExcavatedElementID(face_element_ids, s, out int element_idx);
                                    }
                                    // With no such face, the rest of this edge group is skipped.
                                    // Later groups are still processed.
                                    if (!face_element_found) break;

                                    // Sorting makes the key and the node order independent of the
                                    // edge direction, so [9, 4] and [4, 9] both become [4, 9].
                                    var nodes_sorted_ints = edge.ToList();
                                    nodes_sorted_ints.Sort();

                                    // DistributedForce
                                    if (load_data.type == DynamicLoadType.DistributedForce)
                                    {
                                        // Line tractions use the sorted nodes and the group
                                        // normal. No element index is passed here.
                                        if (line_forces.ContainsKey(nodes_sorted_ints))
                                        {
                                            line_forces[(nodes_sorted_ints)] = line_force_to_string(s, load_data, nodes_sorted_ints, normal, isRemovalStage);
                                        }
                                        else
                                        {
                                            line_forces.Add(nodes_sorted_ints, line_force_to_string(s, load_data, nodes_sorted_ints, normal, isRemovalStage));
                                        }
                                    }
                                    // PrescribedDisplacement
                                    if (load_data.type == DynamicLoadType.Displacement)
                                    {
                                        // Each edge node gets a "u", "v" or "a" line built with
                                        // the group normal, and the last edge reaching a node
                                        // decides its line.
                                        foreach (var node_idx in nodes_sorted_ints)
                                        {
                                            if (seen_dynamic_nodes.ContainsKey(node_idx))
                                                seen_dynamic_nodes[node_idx] = new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, load_data, node_idx, normal, "u", isRemovalStage), DynamicLoadType.Displacement);
                                            else
                                                seen_dynamic_nodes.Add(node_idx, new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, load_data, node_idx, normal, "u", isRemovalStage), DynamicLoadType.Displacement));
                                        }
                                    }
                                    // PrescribedVelocity
                                    if (load_data.type == DynamicLoadType.Velocity && !load_data.compliant_base)
                                    {
                                        foreach (var node_idx in nodes_sorted_ints)
                                        {
                                            if (seen_dynamic_nodes.ContainsKey(node_idx))
                                                seen_dynamic_nodes[node_idx] = new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, load_data, node_idx, normal, "v", isRemovalStage), DynamicLoadType.Velocity);
                                            else
                                                seen_dynamic_nodes.Add(node_idx, new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, load_data, node_idx, normal, "v", isRemovalStage), DynamicLoadType.Velocity));
                                        }
                                    }
                                    // PrescribedAcceleration
                                    if (load_data.type == DynamicLoadType.Acceleration && !load_data.compliant_base)
                                    {
                                        foreach (var node_idx in nodes_sorted_ints)
                                        {
                                            if (seen_dynamic_nodes.ContainsKey(node_idx))
                                                seen_dynamic_nodes[node_idx] = new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, load_data, node_idx, normal, "a", isRemovalStage), DynamicLoadType.Acceleration);
                                            else
                                                seen_dynamic_nodes.Add(node_idx, new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, load_data, node_idx, normal, "a", isRemovalStage), DynamicLoadType.Acceleration));
                                        }
                                    }
                                }
                            }
                            continue;
                        }
                    // Each vertex maps to single mesh nodes, each with its own normal at the same
                    // index.
                    case EntityLevel.VERTEX:
                        {
                            List<int> corner_nodes = null;
                            List<Vector3D> nodeNormals = null;
                            if (!femsh.GetNodesAndNormalsOn(node, out corner_nodes, out nodeNormals, false)) continue;
                            for (int i = 0; i < corner_nodes.Count(); i++)
                            {
                                int index = corner_nodes[i];
                                var nodes_ints = new List<int>();
                                nodes_ints.Add(index);

                                Point3D coords = femsh.Nodes[index];
                                // All elements connected to the node are candidates.
                                var adjacent_elements = femsh.GetElementsConnectedToNode(index).ToList();
                                // A failed search breaks out of the whole corner-node loop, so the
                                // remaining nodes of this load are also skipped.
                                if (!getNonExcavatedElementID(adjacent_elements, s, out int adjacent_idx))
                                    break; 

                                var normal = nodeNormals[i];

                                // DistributedForce
                                if (load_data.type == DynamicLoadType.DistributedForce)
                                {
                                    // Point forces are keyed by node index, so a node reached
                                    // twice keeps the last line set.
                                    if (stage_dynamic_point_forces.ContainsKey(index))
                                    {
                                        stage_dynamic_point_forces[index] = point_force_to_string(s, load_data, index, normal, isRemovalStage);
                                    }
                                    else
                                    {
                                        stage_dynamic_point_forces.Add(index, point_force_to_string(s, load_data, index, normal, isRemovalStage));
                                    }
                                }
                                // PrescribedDisplacement
                                else if (load_data.type == DynamicLoadType.Displacement)
                                {
                                    // The "u", "v" and "a" cases below store into
                                    // seen_dynamic_nodes exactly as the face and edge cases do.
                                    if (seen_dynamic_nodes.ContainsKey(index))
                                        seen_dynamic_nodes[index] = new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, load_data, index, normal, "u", isRemovalStage), DynamicLoadType.Displacement);
                                    else
                                        seen_dynamic_nodes.Add(index, new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, load_data, index, normal, "u", isRemovalStage), DynamicLoadType.Displacement));
                                }
                                // PrescribedVelocity
                                else if (load_data.type == DynamicLoadType.Velocity && !load_data.compliant_base)
                                {
                                    if (seen_dynamic_nodes.ContainsKey(index))
                                        seen_dynamic_nodes[index] = new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, load_data, index, normal, "v", isRemovalStage), DynamicLoadType.Velocity);
                                    else
                                        seen_dynamic_nodes.Add(index, new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, load_data, index, normal, "v", isRemovalStage), DynamicLoadType.Velocity));
                                }
                                else if (load_data.type == DynamicLoadType.Velocity && load_data.compliant_base)
                                {
                                    // not supported in rs3 (for one geometry)
                                }
                                // PrescribedAcceleration
                                else if (load_data.type == DynamicLoadType.Acceleration && !load_data.compliant_base)
                                {
                                    if (seen_dynamic_nodes.ContainsKey(index))
                                        seen_dynamic_nodes[index] = new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, load_data, index, normal, "a", isRemovalStage), DynamicLoadType.Acceleration);
                                    else
                                        seen_dynamic_nodes.Add(index, new Tuple<List<string>, DynamicLoadType>(dynamic_load_auv_to_string(s, load_data, index, normal, "a", isRemovalStage), DynamicLoadType.Acceleration));
                                }
                                else if (load_data.type == DynamicLoadType.Acceleration && load_data.compliant_base)
                                {
                                    // not supported in rs3 (for one geometry)
                                }
                            }
                            // Ends this load and moves on to the next node in the foreach.
                            continue;
                        }
                }
            }

            // Tractions of loads that end in this stage are written under a "delete" header, before
            // those that begin in it. Line tractions come before patch tractions.
            write_dynamic_loads_tractions_dictionary(stage_dynamic_removed_line_forces, stage_dynamic_removed_patch_forces, "delete dynamic tractions:");
            // Each writer skips its header completely when its dictionaries are empty, so a stage
            // gets only the blocks it has data for.
            write_dynamic_loads_tractions_dictionary(stage_dynamic_line_forces, stage_dynamic_patch_forces, "dynamic tractions:");
            write_dynamic_nodal_loads_dictionary(stage_dynamic_point_forces, "dynamic force:");

            // seen_dynamic_nodes has one entry per node, so every node lands in just one of the
            // three nodal dictionaries and the Add calls cannot collide.
            foreach (var couple in seen_dynamic_nodes)
            {
                switch (couple.Value.Item2)
                {
                    case DynamicLoadType.Displacement:
                        stage_dynamic_point_disps.Add(couple.Key, couple.Value.Item1);
                        break;
                    case DynamicLoadType.Velocity:
                        stage_dynamic_point_velocs.Add(couple.Key, couple.Value.Item1);
                        break;
                    case DynamicLoadType.Acceleration:
                        stage_dynamic_point_accels.Add(couple.Key, couple.Value.Item1);
                        break;
                }
            }

            // Nodal displacements, velocities and accelerations are written before the
            // add-elements block and the two compliance blocks.
            write_dynamic_nodal_loads_dictionary(stage_dynamic_point_disps, "dynamic displacement:");
            write_dynamic_nodal_loads_dictionary(stage_dynamic_point_velocs, "dynamic velocities:");
            write_dynamic_nodal_loads_dictionary(stage_dynamic_point_accels, "dynamic accelerations:");
            // add_elements is written through write_dynamic_bc_dictionary, ahead of the compliance
            // loads that refer to the same faces.
            write_dynamic_bc_dictionary(add_elements, "add elements:");
            write_dynamic_element_loads_dictionary(stage_dynamic_element_velocs, "dynamic velocities compliance:");
            write_dynamic_element_loads_dictionary(stage_dynamic_element_accels, "dynamic accelerations compliance:");
        }

        /// <summary>
		/// The fw version of writeLoadsTractionsDictionary.
		/// </summary>
		private void write_dynamic_loads_tractions_dictionary(Dictionary<List<int>, List<string>> loadsT, Dictionary<List<int>, List<string>> tractions, string name)
        {
            // The header is written when either dictionary has entries. The caller passes line
            // tractions first, so their lines come before the patch lines, and one blank line
            // closes the block. For example, two edge entries and no patches give a header, two
            // lines and a blank line.
            if (loadsT.Any() || tractions.Any())
            {
                fw.WriteLine(name);
                foreach (var pair in loadsT)
                {
                    foreach (string s in pair.Value)
                    {
                        fw.WriteLine(s);
                    }
                }

                foreach (var pair in tractions)
                {
                    foreach (string s in pair.Value)
                    {
                        fw.WriteLine(s);
                    }
                }
                fw.WriteLine("");
            }
        }

        /// <summary>
        /// Writes the header, then every line of each entry in the dictionary's enumeration order,
        /// then a blank line. An empty dictionary writes nothing.
        /// </summary>
        private void write_dynamic_nodal_loads_dictionary(Dictionary<int, List<string>> dictionary, string name)
        {
            if (dictionary.Any())
            {
                fw.WriteLine(name);
                foreach (var pair in dictionary)
                {
                    foreach (string s in pair.Value)
                    {
                        fw.WriteLine(s);
                    }
                }
                fw.WriteLine("");
            }
        }

        /// <summary>
        /// Uses the same block layout as the nodal writer, for dictionaries keyed by node lists.
        /// </summary>
        private void write_dynamic_element_loads_dictionary(Dictionary<List<int>, List<string>> dictionary, string name)
        {
            if (dictionary.Any())
            {
                fw.WriteLine(name);
                foreach (var pair in dictionary)
                {
                    foreach (string s in pair.Value)
                    {
                        fw.WriteLine(s);
                    }
                }
                fw.WriteLine("");
            }
        }

        #region wrtie RS3 file function.

        /// <summary>
        /// Evaluates to false when project, MeshSetting or IsHybrid is null.
        /// </summary>
        private bool _IsHybridMesh => (project?.MeshSetting?.IsHybrid is bool isHybrid ? isHybrid : false);

        /// <summary>
        /// Node numbers are written 1-based, so index 4 is printed as 5. They are followed by
        /// tab-separated x, y and z fields and a line break.
        /// </summary>
        private string write_add_node(int nidx, Point3D p)
        {
            string str = "";
            str += (nidx + 1).ToString() + "\t" + "x: " + p.X.ToString() + "\t" + "y: " + p.Y.ToString() + "\t" + "z: " + p.Z.ToString("") + Environment.NewLine;
            return str;
        }
        /// <summary>
        /// Both indices are written 1-based. For example, nidx 4 and sidx 7 give "node: 5 to 8"
        /// followed by a line break.
        /// </summary>
        private string write_add_slave_node(int nidx, int sidx)
        {
            string str = "node: ";
            str += (nidx + 1).ToString() + " " + "to" + " " + (sidx + 1).ToString() + Environment.NewLine;
            return str;
        }

        /// <summary>
        /// Element indices are written 1-based and separated by commas, with no comma after the
        /// last one and no line break. For example, [0, 2, 9] gives "e: 1,3,10", and an empty list
        /// gives only the "e: " prefix.
        /// </summary>
        private string write_remove_elements(List<int> idxs)
        {
            string str = "e: ";
            for (int i = 0; i < idxs.Count; i++)
                str += (idxs[i] + 1).ToString() + ((i < idxs.Count - 1) ? "," : "");
            return str;
        }

        /// <summary>
        /// Builds a map from each used discrete-function material to its interpolators. Each
        /// interpolator is fitted to the function's data points inside the model bounding box.
        /// </summary>
        Dictionary<MaterialData, List<EvviVik.Interpolator>> GetInterpolatorsForUsedMaterials()
        {
            Dictionary<MaterialData, List<EvviVik.Interpolator>> interpolatorByDiscreteFunctionMaterial = new Dictionary<MaterialData, List<EvviVik.Interpolator>>();
            foreach (var prop in project.UsedProperties)
            {
                // Only materials whose strength type is DISCRETE_FUNCTION are processed.
                if (prop is MaterialData md && md.StrengthType == MaterialStrengthType.DISCRETE_FUNCTION)
                {
                    var ds = md.Strength as DiscreteFunctionStrength;
                    DiscreteFunctionStrengthFunction df = null;
                    // The function is matched by UUID against the material's selected function ID,
                    // and the first match is used.
                    foreach (var function in project.PropertyFunctions.DiscreteFunctions)
                    {
                        if (ds.SelectedFunctionID == function.UUID)
                        {
                            df = function;
                            break;
                        }
                    }

                    // A material whose selected function is not found gets no entry in the result.
                    if (df != null)
                    {
                        // This flag stays true only if every interpolator built for this material
                        // initializes.
                        bool interpolatorIsInitialized = true;

                        // Drained functions get two interpolators, in the order [cohesion,
                        // friction angle], so users of the list must index by position.
                        if (df.DiscreteFunctionType == DiscreteFunctionStrengthFunction.eDiscreteFunctionType.DF_DRAINED)
                        {
                            //first interpolator for cohesion, second for friction angle
                            List<InterpolationPoint3DData> interpolationCohesionData = new List<InterpolationPoint3DData>(df.DataPoints.Count);
                            List<InterpolationPoint3DData> interpolationFrictionAngleData = new List<InterpolationPoint3DData>(df.DataPoints.Count);
                            foreach(var dataPoint in df.DataPoints)
                            {
                                interpolationCohesionData.Add(new InterpolationPoint3DData(dataPoint.X, dataPoint.Y, dataPoint.Z, dataPoint.C));
                                interpolationFrictionAngleData.Add(new InterpolationPoint3DData(dataPoint.X, dataPoint.Y, dataPoint.Z, dataPoint.Phi));
                            }

                            // Each interpolator takes its dimension, 2D plane, method and model
                            // box bounds from the function and the model graph.
                            var interpolatorForC = new EvviVik.Interpolator(df.Is3D, df.Plane2D_type, df.InterpolationMethod, project.RS3ModelGraph.BoxMin, project.RS3ModelGraph.BoxMax);
                            interpolatorIsInitialized &= interpolatorForC.InitializeInterpolation(interpolationCohesionData);

                            var interpolatorForPhi = new EvviVik.Interpolator(df.Is3D, df.Plane2D_type, df.InterpolationMethod, project.RS3ModelGraph.BoxMin, project.RS3ModelGraph.BoxMax);
                            interpolatorIsInitialized &= interpolatorForPhi.InitializeInterpolation(interpolationFrictionAngleData);

                            interpolatorByDiscreteFunctionMaterial.Add(md, new List<EvviVik.Interpolator>(2) { interpolatorForC, interpolatorForPhi });
                        }
                        else
                        {
                            // Every other function type gets a single interpolator built on the Cu
                            // value of each point.
                            List<InterpolationPoint3DData> interpolationUCSData = new List<InterpolationPoint3DData>(df.DataPoints.Count);
                            foreach (var dataPoint in df.DataPoints)
                            {
                                interpolationUCSData.Add(new InterpolationPoint3DData(dataPoint.X, dataPoint.Y, dataPoint.Z, dataPoint.Cu));
                            }

                            var interpolatorForUcs = new EvviVik.Interpolator(df.Is3D, df.Plane2D_type, df.InterpolationMethod, project.RS3ModelGraph.BoxMin, project.RS3ModelGraph.BoxMax);
                            interpolatorIsInitialized &= interpolatorForUcs.InitializeInterpolation(interpolationUCSData);

                            // Dictionary.Add throws if the same MaterialData appears twice in
                            // UsedProperties.
                            interpolatorByDiscreteFunctionMaterial.Add(md, new List<EvviVik.Interpolator>(1) { interpolatorForUcs });
                        }

                        // A failed initialization does not remove the entry. The material keeps
                        // its interpolators, the error is logged, and a warning line is appended
                        // to Result.WarningMessage.
                        if (!interpolatorIsInitialized)
                        {
                            Log.Error("ComputeFileWriter: material property {MaterialName} has a discrete function strength which did not provide points sufficient to interpolate", md.Name);
                            Result.WarningMessage += $"Error in compute file: material property {md.Name} has a discrete function strength which did not provide points sufficient to interpolate." + Environment.NewLine;
                        }
                    }
                }
            }
            // Materials that are not discrete functions are absent from the returned map.
            return interpolatorByDiscreteFunctionMaterial;
        }

        #endregion
    }
}
