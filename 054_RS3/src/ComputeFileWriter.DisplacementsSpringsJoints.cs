/*
 * Writes the per-stage loading and joint sections of the compute input file: nodal displacement
 * restraints, spring elements to add or delete, and joint interface elements to delete, renumber
 * or add. Displacement boundaries are mapped to mesh nodes through BoundaryOnSide and gathered in
 * a DisplacementWriter, and only nodes whose restraint differs from the previous call's records
 * are written. Springs and joints both take their element ids from the shared eID counter.
 * spring_to_topId, displacement_prev and the joint tracker _jtp carry state from one call to the
 * next, so stages must be written in order. A spring can only be deleted after its installation
 * stage was written through the same writer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using LORRAVIA;
using System.Windows.Controls;
using System.Windows;
using EntityOperators;
using devDept.Geometry;

namespace RS3
{
    public partial class ComputeFileWriter
    {
        #region LOADING

        /// <summary>
        /// Adds to dw the nodes of each displacement boundary whose duration covers stage s, along
        /// with the restraint type and displacement vector. Vertex, edge and face boundaries go to
        /// DisplacementWriter.UpdateRecord with normals, and whole-volume boundaries go without
        /// normals. to_remove selects which boundaries this pass handles: only those whose removal
        /// stage is s, or only those whose removal stage is not s.
        /// </summary>
        void add_remove_displacements(DisplacementWriter dw, Stage s, bool to_remove, StagedJointTracker sjt)
        {
            RS3Project project = this.project;
            DisplacementData disp;
            BoundaryApplicationDuration duration;
            foreach (var d in displacementBC)
            {
                // The as-cast gives null when the boundary has no DisplacementData at this stage;
                // the check below still lets such a boundary through if the previous stage had
                // data.
                disp = d.AppliedProperties[s] as DisplacementData;
                duration = (d.ParentOperation as PropertyApplicatorNode).Duration;
                // Keeps boundaries with installation <= s <= removal. For example, installed at
                // stage 2 and removed at stage 5: s = 5 passes, s = 6 fails because lessThan(5, 6)
                // holds, and s = 1 fails because lessThan(1, 2) holds.
                if (project.lessThan(s, duration.InstallationStage) == false && project.lessThan(duration.RemovalStage, s) == false)
                {
                    // For the first stage there is no earlier stage, so prev_disp stays null and
                    // the preset type is taken from the current data alone.
                    var prev_stage = project.previous(s);
                    DisplacementData prev_disp = null;
                    if (prev_stage != RS3Stage.BEFORE_FIRST)
                    {
                        prev_disp = d.AppliedProperties[prev_stage] as DisplacementData;
                    }
                    // A boundary is skipped only when it has no data at this stage or the previous
                    // one.
                    if (disp != null || prev_disp != null)
                    {
                        var is_rem_stage = duration.RemovalStage == s;
                        // Because of this test each boundary is handled in exactly one of the two
                        // passes made by write_displacement_restraints.
                        if (is_rem_stage == to_remove)
                        {
                            DisplacementVector dv = DisplacementData.GetDisplacementVector(disp, s);

                            // The preset type is derived from the current and previous data
                            // together, which lets a stage where the data went from set to unset
                            // still produce a record.
                            var type = DisplacementData.GetInstalledPresetType(disp, prev_disp);

                            var attachedUIDs = d.ParentOperation.Parents.Select(p => p.UID);
                            // The parent UIDs tell BoundaryOnSide which sides the boundary is
                            // attached to, and the joint tracker lets it return joint-duplicated
                            // nodes in place of the original mesh node.
                            BoundaryOnSide bos = new BoundaryOnSide(this.femsh, attachedUIDs, sjt);

                            switch (d.AppliedOn)
                            {
                                case EntityLevel.VERTEX:
                                    {
                                        List<int> nodes = null;
                                        List<Vector3D> normals = null;

                                        if (femsh.GetNodesAndNormalsOn(d, out nodes, out normals, true))
                                        {
                                            List<int> nodes_on_boundary = new List<int>();
                                            List<Vector3D> normal_for_each_node = new List<Vector3D>();

                                            for (int i = 0; i < nodes.Count; i++)
                                            {
                                                int node_id = nodes[i];
                                                Vector3D node_normal = normals[i];

                                                // One mesh node can map to several nodes, for
                                                // example duplicates across a joint, so the result
                                                // is a list.
                                                IList<int> mapped_nodes_id = bos.GetNodesOnSideOfElementByVertex(node_id);

                                                nodes_on_boundary.AddRange(mapped_nodes_id);
                                                // The node's normal is repeated once per mapped
                                                // node, so nodes_on_boundary and
                                                // normal_for_each_node stay the same length with
                                                // matching indices.
                                                normal_for_each_node.AddRange(Enumerable.Repeat(node_normal, mapped_nodes_id.Count));
                                            }
                                            dw.UpdateRecord(nodes_on_boundary, normal_for_each_node, type, is_rem_stage, dv);
                                        }
                                    }
                                    break;
                                case EntityLevel.EDGE:
                                    {
                                        List<List<List<int>>> edgeAndSides = null;
                                        List<Vector3D> normals = null;

                                        if (femsh.GetEdgesAndNormalsOn(d, out edgeAndSides, out normals, true))
                                        {
                                            List<List<List<int>>> nodes_on_boundary = new List<List<List<int>>>();

                                            // The edge query returns, per edge, a list of element
                                            // sides, each a list of node ids. The nesting is kept
                                            // per edge so each edge still lines up with its entry
                                            // in normals.
                                            foreach (List<List<int>> by_edge in edgeAndSides)
                                            {
                                                List<List<int>> mapped_nodes_on_boundary = new List<List<int>>();
                                                foreach (List<int> by_side_of_element in by_edge)
                                                {
                                                    var mapped_nodes_on_side_of_element = bos.GetNodesOnSideOfElementByEdge(by_side_of_element);
                                                    // All mapped sides of one edge are flattened into
                                                    // that edge's list, keeping the same edge → sides →
                                                    // nodes shape that UpdateRecord receives.
                                                    mapped_nodes_on_boundary.AddRange(mapped_nodes_on_side_of_element.ToList());
                                                }
                                                nodes_on_boundary.Add(mapped_nodes_on_boundary);
                                            }

                                            dw.UpdateRecord(nodes_on_boundary, normals, type, is_rem_stage, dv);
                                        }
                                    }
                                    break;
                                case EntityLevel.FACE:
                                    {
                                        List<List<List<int>>> faceAndSides;
                                        List<Vector3D> normals;

                                        // An empty face list is treated the same as a failed
                                        // query, so no record is added.
                                        if (femsh.GetFacesAndNormalsOn(d, out faceAndSides, out normals) && faceAndSides.Any())
                                        {
                                            List<List<List<int>>> nodes_on_boundary = new List<List<List<int>>>();

                                            // Mirrors the edge case: one entry per face, holding
                                            // the mapped node lists of each element side on that
                                            // face.
                                            foreach (List<List<int>> by_face in faceAndSides)
                                            {
                                                List<List<int>> mapped_nodes_on_boundary = new List<List<int>>();
                                                foreach (List<int> by_side_of_element in by_face)
                                                {
                                                    var mapped_nodes_on_side_of_element = bos.GetNodesOnSideOfElementByFace(by_side_of_element);
                                                    mapped_nodes_on_boundary.AddRange(mapped_nodes_on_side_of_element.ToList());
                                                }
                                                nodes_on_boundary.Add(mapped_nodes_on_boundary);
                                            }

                                            dw.UpdateRecord(nodes_on_boundary, normals, type, is_rem_stage, dv);
                                        }
                                    }
                                    break;
                                case EntityLevel.ENTITY:
                                    // Whole-volume boundaries are written only for presets other
                                    // than RESTRAIN_XYZ and FREE_XYZ; those two presets add
                                    // nothing at the entity level.
                                    if (disp.Displacement.Preset != DisplacementType.RESTRAIN_XYZ && disp.Displacement.Preset != DisplacementType.FREE_XYZ)
                                    {
                                        List<IGraphGeometryNode> family = d.GetNextFamilyGeometry(true, true);
                                        List<int> nodes;
                                        // Only the first geometry node of the family is used to
                                        // collect the nodes inside the volume, and an empty node
                                        // list writes nothing.
                                        if (femsh.GetNodesInVolume(family.First() as GeometryNode, out nodes) && nodes.Any())
                                        {
                                            dw.UpdateRecord(nodes, type, is_rem_stage, dv);
                                        }
                                    }
                                    break;
                                default:
                                    // continue moves on to the next boundary, skipping unknown
                                    // entity levels.
                                    continue;
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Builds the restraint records for stage s and writes a "solid restraints:" section
        /// listing only nodes whose record is new or differs from the previous call. It then stores
        /// every record in displacement_restraint_state and keeps the full set for the next
        /// comparison.
        /// </summary>
        void write_displacement_restraints(Stage s, StagedJointTracker sjt)
        {
            DisplacementWriter dw = new DisplacementWriter();
            // The removal pass runs first and the pass for boundaries still active runs second, so
            // records from active boundaries are added to dw after those of boundaries removed at
            // this stage.
            add_remove_displacements(dw, s, true, sjt);
            add_remove_displacements(dw, s, false, sjt);
            var records = dw.GetRecords();
            // The header and trailing blank line are written whenever there are records, even if
            // none of them differ from the previous stage.
            if (records != null && records.Any())
            {
                fw.WriteLine("solid restraints:");
                foreach (var r in records)
                {
                    // A node is written when it was absent from the last stage's records or its
                    // value changed. Keys are zero-based, so node key 4 is written as "n: 5"
                    // followed by its restraint value.
                    if (!displacement_prev.TryGetValue(r.Key, out var restraints) || r.Value != restraints)
                    {
                        fw.WriteLine($"n: {r.Key + 1} {r.Value}");
                    }
                }
                fw.WriteLine();
            }
            if (records.Any())
            {
                foreach (var r in records)
                {
                    // Every record is stored, not just the changed ones, so
                    // displacement_restraint_state holds the latest value for each node seen so
                    // far.
                    displacement_restraint_state[r.Key] = r.Value;
                }
            }
            // The whole record set becomes the baseline for the next stage's change test.
            displacement_prev = records;
        }

        /// <summary>
        /// Writes spring elements for springs installed at this stage and collects the element ids
        /// of springs removed at this stage, writing them in a delete section at the end. Each
        /// spring element is a single-node SPRING_CSF_3D_L1_D_E element that carries the spring
        /// load's stiffness and force components.
        /// </summary>
        void write_springs(Stage stage, StagedJointTracker stage_jt)
        {
            bool wrote_elements = false;
            RS3Project project = this.project;
            List<int> springs_to_remove = new List<int>();
            // spn is not changed in this method, so every element here is written with material
            // spring1.
            int spn = 1;

            // Only LoadGeometryNode leaves of the model graph are considered; the load type test
            // below narrows them to springs.
            var allLeaves = project.RS3ModelGraph.getLeaves(false).OfType<LoadGeometryNode>().ToList();

            foreach (var spring in allLeaves)
            {
                var liconds = (spring.ParentOperation as PropertyApplicatorNode).AppliedProperty as RS3LoadConditions;
                var load = liconds.Load;
                var durat = (spring.ParentOperation as PropertyApplicatorNode).Duration;

                if (liconds.LoadTypeIndex == LoadConditions.LoadType.SPRING)
                {
                    // Installation is checked first, so a spring whose installation and removal
                    // stage are the same is only installed at that stage.
                    if (stage.Equals(durat.InstallationStage))
                    {
                        // Stores the current eID, which is the zero-based id of this spring's
                        // first element. Its elements are written consecutively from there, so the
                        // removal branch can rebuild their ids by counting.
                        spring_to_topId.Add(spring, eID);

                        // The "add elements:" header is written once, before the first installed
                        // spring, and is closed by the blank line after the loop.
                        if (wrote_elements == false)
                        {
                            fw.WriteLine("add elements:");
                            wrote_elements = true;
                        }

                        switch (spring.AppliedOn)
                        {
                            case EntityLevel.FACE:
                                {
                                    List<List<List<int>>> faceAndSides;
                                    List<Vector3D> normals;
                                    if (femsh.GetFacesAndNormalsOn(spring, out faceAndSides, out normals) && faceAndSides.Any())
                                    {
                                        // Declared outside the face loop, so a node shared by
                                        // several sides or faces of the same spring gets only one
                                        // spring element.
                                        List<int> written_node_ids = new List<int>();
                                        for (int i = 0; i < faceAndSides.Count; i++)
                                        {
                                            Vector3D forcedir = LoadGeometryNode.getLoadDirection(liconds, normals[i], true);

                                            double fx = 0;
                                            double fy = 0;
                                            double fz = 0;
                                            double kx = 0;
                                            double ky = 0;
                                            double kz = 0;

                                            foreach (var by_face in faceAndSides[i])
                                            {
                                                int etemp = -1;
                                                // Each element side is looked up in the
                                                // face-to-adjacent-elements map. A side is skipped
                                                // when getNonExcavatedElementID finds no adjacent
                                                // element that is still present at this stage.
                                                var related = femsh.FaceNodeIDs_To_AdjElementIDs[by_face];
                                                bool succeed = getNonExcavatedElementID(related, stage, out etemp);
                                                if (succeed)
                                                {
                                                    List<int> nids_for_compute = by_face.Select(nid => 
                                                    { int tmp = -1; return stage_jt != null && stage_jt.GetActiveSolidJointNode((nid, etemp), out tmp) ? tmp : nid; }
                                                    ).ToList();
                                                    for (int j = 0; j < nids_for_compute.Count; j++)
                                                    {
                                                        // Deduplication uses the original mesh node id in
                                                        // by_face, which is also the id written in the
                                                        // element's node list.
                                                        if (written_node_ids.Contains(by_face[j]))
                                                        {
                                                            continue;
                                                        }
                                                        written_node_ids.Add(by_face[j]);
                                                        // Element and node ids are written one-based. With
                                                        // eID = 100 and node 7 this writes "101 type:
                                                        // SPRING_CSF_3D_L1_D_E nodes: [8] material: spring1
                                                        // " followed by the stiffness and force values.
                                                        fw.Write($"{eID + 1} " +
                                                            $"type: SPRING_CSF_3D_L1_D_E " +
                                                            $"nodes: [{by_face[j] + 1}] " +
                                                            $"material: spring{spn} ");
                                                        // eID advances once per written element, keeping
                                                        // this spring's element ids contiguous from the
                                                        // value stored in spring_to_topId.
                                                        eID++;
                                                        // The load is cast to SpringLoad and its three
                                                        // stiffness and three force components are written
                                                        // unchanged on the same line.
                                                        var spload = load as SpringLoad;
                                                        fx = spload.Forcex;
                                                        fy = spload.Forcey;
                                                        fz = spload.Forcez;
                                                        kx = spload.Stiffx;
                                                        ky = spload.Stiffy;
                                                        kz = spload.Stiffz;
                                                        fw.Write($"Kx: {kx} Ky: {ky} Kz: {kz} fxx: {fx} fyy: {fy} fzz: {fz}");
                                                        fw.WriteLine();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    break;
                                }
                            case EntityLevel.EDGE:
                                {
                                    List<List<List<int>>> edgeAndSides = null;
                                    List<Vector3D> normals = null;
                                    if (femsh.GetEdgesAndNormalsOn(spring, out edgeAndSides, out normals, false))
                                    {
                                        for (int i = 0; i < edgeAndSides.Count; i++)
                                        {
                                            Dictionary<int, Point3D> nidToNodeCoord = new Dictionary<int, Point3D>();
                                            for (int i2 = 0; i2 < edgeAndSides[i].Count; i2++)
                                            {
                                                var nodes_l = edgeAndSides[i][i2];
                                                foreach (var nid in nodes_l)
                                                {
                                                    if (nidToNodeCoord.ContainsKey(nid) == false)
                                                    {
                                                        var coords = femsh.Nodes[nid];
                                                        nidToNodeCoord.Add(nid, coords);
                                                    }
                                                }
                                            }

                                            // lastIndex is reset for each edge, and only a node
                                            // that repeats the node visited just before it is
                                            // skipped. For sides [3,4] and [4,5] this writes nodes
                                            // 3, 4 and 5, with 4 once.
                                            int lastIndex = -1;
                                            for (int j = 0; j < edgeAndSides[i].Count; j++)
                                            {
                                                var l = edgeAndSides[i][j];

                                                var fx = 0d;
                                                var fy = 0d;
                                                var fz = 0d;
                                                var kx = 0d;
                                                var ky = 0d;
                                                var kz = 0d;

                                                foreach (var nid in l)
                                                {
                                                    // Each written node becomes its own spring element
                                                    // with the next eID, in the same format as the face
                                                    // case.
                                                    if (lastIndex != nid)
                                                    {
                                                        fw.Write($"{eID + 1} " +
                                                            $"type: SPRING_CSF_3D_L1_D_E " +
                                                            $"nodes: [{nid + 1}] " +
                                                            $"material: spring{spn} ");
                                                        eID++;
                                                        var spload = load as SpringLoad;
                                                        fx = spload.Forcex;
                                                        fy = spload.Forcey;
                                                        fz = spload.Forcez;
                                                        kx = spload.Stiffx;
                                                        ky = spload.Stiffy;
                                                        kz = spload.Stiffz;
                                                        fw.Write($"Kx: {kx} Ky: {ky} Kz: {kz} fxx: {fx} fyy: {fy} fzz: {fz}");
                                                        fw.WriteLine();
                                                    }
                                                    lastIndex = nid;
                                                }
                                            }
                                        }
                                    }
                                    break;
                                }
                            case EntityLevel.VERTEX:
                                {

                                    List<int> vertex = null;
                                    List<Vector3D> normals = null;
                                    // Vertex springs write one element for every node returned,
                                    // with no excavation or duplicate filtering.
                                    if (femsh.GetNodesAndNormalsOn(spring, out vertex, out normals, false))
                                    {
                                        for (int i = 0; i < vertex.Count; i++)
                                        {
                                            var nid = vertex[i];
                                            var coords = femsh.Nodes[nid];

                                            var fx = 0d;
                                            var fy = 0d;
                                            var fz = 0d;
                                            var kx = 0d;
                                            var ky = 0d;
                                            var kz = 0d;

                                            int etemp = -1;
                                            var related = femsh.GetElementsConnectedToNode(nid);
                                            bool succeed = getNonExcavatedElementID(related.ToList(), stage, out etemp);

                                            fw.Write($"{eID + 1} " +
                                                $"type: SPRING_CSF_3D_L1_D_E " +
                                                $"nodes: [{nid + 1}] " +
                                                $"material: spring{spn} ");
                                            eID++;
                                            var spload = load as SpringLoad;
                                            fx = spload.Forcex;
                                            fy = spload.Forcey;
                                            fz = spload.Forcez;
                                            kx = spload.Stiffx;
                                            ky = spload.Stiffy;
                                            kz = spload.Stiffz;
                                            fw.Write($"Kx: {kx} Ky: {ky} Kz: {kz} fxx: {fx} fyy: {fy} fzz: {fz}");
                                            fw.WriteLine();
                                        }
                                    }
                                    break;
                                }
                            default:
                                continue;
                        }
                    }
                    else if (stage.Equals(durat.RemovalStage))
                    {
                        // Only springs whose installation was written earlier through this writer
                        // have a stored first id; any other spring reaching its removal stage
                        // deletes nothing.
                        if (spring_to_topId.ContainsKey(spring))
                        {
                            // The element ids to delete are rebuilt by counting from the stored
                            // first id, so each branch below has to walk the nodes the same way
                            // its installation branch did.
                            var topid_start_new_springs = spring_to_topId[spring];
                            switch (spring.AppliedOn)
                            {
                                case EntityLevel.EDGE:
                                    {
                                        List<List<List<int>>> edgeAndSides = null;
                                        List<Vector3D> normals = null;
                                        // Same edge query and flag as the installation branch, so
                                        // the consecutive-duplicate rule below produces the same
                                        // count of elements.
                                        if (femsh.GetEdgesAndNormalsOn(spring, out edgeAndSides, out normals, false))
                                        {
                                            for (int i = 0; i < edgeAndSides.Count; i++)
                                            {
                                                Dictionary<int, Point3D> nidToNodeCoord = new Dictionary<int, Point3D>();
                                                for (int i2 = 0; i2 < edgeAndSides[i].Count; i2++)
                                                {
                                                    var nodes_l = edgeAndSides[i][i2];
                                                    foreach (var nid in nodes_l)
                                                    {
                                                        if (nidToNodeCoord.ContainsKey(nid) == false)
                                                        {
                                                            var coords = femsh.Nodes[nid];
                                                            nidToNodeCoord.Add(nid, coords);
                                                        }
                                                    }
                                                }

                                                int lastIndex = -1;
                                                for (int j = 0; j < edgeAndSides[i].Count; j++)
                                                {
                                                    var l = edgeAndSides[i][j];
                                                    foreach (var nid in l)
                                                    {
                                                        if (lastIndex != nid)
                                                        {
                                                            // Ids are recorded one-based, matching the eID + 1
                                                            // written at installation. A stored first id of 100
                                                            // with three nodes gives 101, 102 and 103.
                                                            springs_to_remove.Add(topid_start_new_springs + 1);
                                                            topid_start_new_springs++;
                                                        }
                                                        lastIndex = nid;
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    }
                                case EntityLevel.FACE:
                                    {
                                        // Repeats the face traversal of the installation branch,
                                        // including the per-spring duplicate set and the
                                        // adjacent-element test, which here is evaluated at the
                                        // removal stage.
                                        if (femsh.GetFacesAndNormalsOn(spring, out List<List<List<int>>> faceAndSides, out List<Vector3D> normals) && faceAndSides.Any())
                                        {
                                            List<int> written_node_ids = new List<int>();
                                            for (int i = 0; i < faceAndSides.Count; i++)
                                            {
                                                foreach (var by_face in faceAndSides[i])
                                                {
                                                    int etemp = -1;
                                                    var related = femsh.FaceNodeIDs_To_AdjElementIDs[by_face];
                                                    bool succeed = getNonExcavatedElementID(related, stage, out etemp);
                                                    if (succeed)
                                                    {
                                                        List<int> nids_for_compute = by_face.Select(nid =>
                                                        { int tmp = -1; return stage_jt != null && stage_jt.GetActiveSolidJointNode((nid, etemp), out tmp) ? tmp : nid; }
                                                        ).ToList();
                                                        for (int j = 0; j < nids_for_compute.Count; j++)
                                                        {
                                                            if (written_node_ids.Contains(by_face[j]))
                                                            {
                                                                continue;
                                                            }
                                                            written_node_ids.Add(by_face[j]);

                                                            // One id is added for each node the installation
                                                            // branch would write, continuing from the stored
                                                            // first id.
                                                            springs_to_remove.Add(topid_start_new_springs + 1);
                                                            topid_start_new_springs++;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    }
                                case EntityLevel.VERTEX:
                                    {
                                        // One id is removed per node returned for the vertex,
                                        // as installation writes one element per node.
                                        if (femsh.GetNodesAndNormalsOn(spring, out List<int> vertex, out _, false))
                                        {
                                            for (int i = 0; i < vertex.Count; i++)
                                            {
                                                springs_to_remove.Add(topid_start_new_springs + 1);
                                                topid_start_new_springs++;
                                            }
                                        }
                                        break;
                                    }
                                default:
                                    continue;
                            }
                        }
                    }
                }
            }
            // Closes the "add elements:" section only if at least one installed spring opened it.
            if (wrote_elements)
            {
                fw.WriteLine();
            }

            // Deletions come after all additions of this stage and are written only when at least
            // one id was collected.
            if (springs_to_remove.Any())
            {
                write_remove_springs(springs_to_remove);
            }

        }

        /// <summary>
        /// Writes a "delete elements:" section with all ids on one comma-separated line, for
        /// example [101,102,103] becomes "e: 101,102,103", followed by a blank line.
        /// </summary>
        void write_remove_springs(List<int> springs_to_remove)
        {
            fw.WriteLine("delete elements:");
            var element_ids_intro = "e: ";
            for (int i = 0; i < springs_to_remove.Count; i++)
            {
                // A comma is appended after every id except the last, so there is no trailing
                // separator.
                element_ids_intro += springs_to_remove[i].ToString() + (i < springs_to_remove.Count - 1 ? "," : "");
            }
            fw.Write($"{element_ids_intro}");
            // The first WriteLine ends the id line and the second leaves the blank line that
            // separates sections.
            fw.WriteLine();
            fw.WriteLine();
        }

        #endregion
        #region JOINTS
        /// <summary>
        /// Prepares the mesh's joint element generator only when there is a project with a model
        /// graph containing a strictly jointable node and a mesh; otherwise it does nothing.
        /// </summary>
        void initialize_joint_element_generator()
        {
            if (project?.RS3ModelGraph == null ||
                !project.RS3ModelGraph.AnyIStrictlyJointableNode() ||
                project.GetFEMesh == null)
            {
                return;
            }
            project.GetFEMesh.InitializeJointElementGenerator();
        }

        /// <summary>
        /// For stage s, builds joint elements on the mesh, buffers the deletion of joints removed
        /// at this stage, rewrites the node lists of active joints whose face nodes changed, and
        /// writes new joint interface elements with the next eID values. Each new element's
        /// interface material is chosen from usedInterfaces, with the SSR elastic or no-slip
        /// variants taking its place when they apply.
        /// </summary>
        void write_joints(Stage s, StagedJointTracker sjt)
        {
            //first remove the joints needed removal at this stage
            //@s is the analysis stage. 

            var joint_surfaces = project?.RS3ModelGraph?.getExternalGeometryLeaves()?.OfType<JointSurfaceGeometryNode>()?.Where(j => j.Has2DRepresentation());

            // Nothing is written when the project, graph or leaf list is missing, or when no joint
            // surface has a 2D representation.
            if (joint_surfaces == null || joint_surfaces.Any() == false)
            {
                return;
            }

            // ConstructElements must succeed before the stage map and removal list below are read;
            // a failure aborts writing with an exception.
            if (project.GetFEMesh.JointElements.ConstructElements(s, sjt) == false)
            {
                throw new Exception("null project.GetFEMesh?.JointElements?.ConstructElements");
            }
            var jes_by_stage = project.GetFEMesh?.JointElements?.Stage2NewJointElements;
            if (jes_by_stage == null)
            {
                throw new Exception("null project.GetFEMesh?.JointElements?.Stage2JointElements");
            }

            // Deletion runs only if at least one joint to remove is instanced. All returned joints
            // are then dropped from _jtp, but only the instanced ones go into the delete list.
            if (project.GetFEMesh.JointElements.ElementsToRemove(s, out var joints_to_remove) &&
                joints_to_remove.WhereInstanced().Any())
            {
                foreach (var x in joints_to_remove)
                {
                    _jtp?.Remove(x.eID);
                }

                // Removal text goes through buffer_txts with the delete section header and an
                // empty line, while the change and add sections below are written directly to fw.
                string remove_joints = write_remove_elements(joints_to_remove.WhereInstanced().Select(je => je.eID).ToList());
                if (string.IsNullOrEmpty(remove_joints) == false)
                {
                    buffer_txts(new string[] { ComputeFileWriterExtension.StringOf(Sections.DELETE_ELEMENTS), remove_joints, "" });
                }
            }
            ///collect interfaces; check if the interfaces are to be used; if not use them, then give the ids
            var uid_infdatum = new Dictionary<string, InterfaceData>();
            // Maps a joint surface UID to the index of its interface in usedInterfaces, and the
            // dictionary above maps it to the interface data itself. Joint elements whose UID is
            // missing from these maps are neither tracked in _jtp nor added.
            var uid_usedInfIndex_astElnIndex = new Dictionary<string, int>();
            foreach (var jsgn in joint_surfaces)
            {
                // When several joint surfaces share a UID, the first one seen sets its interface.
                if (uid_usedInfIndex_astElnIndex.ContainsKey(jsgn.UID) == false)
                {
                    var interfaceID = usedInterfaces.IndexOf(jsgn.InterfaceProperty);
                    if (interfaceID != -1)///false value when stage-removed
                    {
                        uid_usedInfIndex_astElnIndex.Add(jsgn.UID, interfaceID);
                        uid_infdatum.Add(jsgn.UID, jsgn.InterfaceProperty);
                    }
                }
            }

            ///update jids in file outputs
            Tuple<int, List<int>> sol = null, tri = null;
            // Changed node ids are written in a full change section ordered by element id, before
            // any new elements of this stage are added.
            if (project.GetFEMesh.JointElements.ActiveJointElements != null)
            {
                var updated_joints = new List<Tuple<int, IList<int>>>();
                foreach (var je in project.GetFEMesh.JointElements.ActiveJointElements)
                {
                    // sol and tri are reused across iterations; sjt is used here without a null
                    // check, so a tracker has to be passed whenever there are active joint
                    // elements.
                    var found = sjt.GetFacesOfJoint(je.Unjointed, this.femsh, out sol, out tri);
                    if (found)
                    {
                        bool updated_ids = false;
                        // Both sol.Item2 and tri.Item2 are indexed up to Unjointed.Count, so they
                        // need at least that many entries. The element is marked changed if any
                        // jID or nID differs.
                        for (int i = 0; i < je.Unjointed.Count; i++)
                        {
                            if (je.jIDs[i] != sol.Item2[i])
                            {
                                je.jIDs[i] = sol.Item2[i];
                                updated_ids = true;
                            }

                            if (je.nIDs[i] != tri.Item2[i])
                            {
                                je.nIDs[i] = tri.Item2[i];
                                updated_ids = true;
                            }
                        }
                        if (updated_ids)
                        {
                            // After its ids change, the element has to rebuild its node ids for
                            // this stage, and a failure aborts writing.
                            if (je.UpdateNodeIDs(s) == false)
                            {
                                throw new Exception("Error at updating the joint element's node ids");
                            }

                            ///1594: support multiple bedding planes
                            if (uid_usedInfIndex_astElnIndex.TryGetValue(je.uID, out var eln_inf_idx))
                            {
                                // The joint tracker is refreshed with the new node ids and, where
                                // the UID is known, its interface.
                                this._jtp?.Update(je, usedInterfaces[eln_inf_idx]);
                            }
                            // The element's current eID is paired with its rebuilt compute node
                            // list for the change section.
                            updated_joints.Add(new Tuple<int, IList<int>>(je.eID, je.NidsForComputeAndResults()));
                        }
                    }
                }

                if (updated_joints.Any())
                {
                    fw.WriteLine(ComputeFileWriterExtension.StringOf(Sections.CHANGE_ELEMENT_NODES_FULL));
                    // Updates are written in ascending element id order, whatever order the active
                    // elements were visited in.
                    foreach (var updated_je in updated_joints.OrderBy(updated_je => updated_je.Item1))
                    {
                        // IDX_BEGIN is passed so ChangeElement can apply the file's id base when
                        // formatting.
                        fw.Write(ComputeFileWriterExtension.ChangeElement(updated_je.Item1, updated_je.Item2, IDX_BEGIN));
                    }
                    fw.WriteLine();
                }
            }

            ///But first determine the interfaces that apply to this joint element
            if (jes_by_stage.TryGetValue(s, out var jelements) == true)
            {
                List<string> new_joint_strings = new List<string>();
                // Null and invalid elements of this stage are skipped and receive no element id.
                foreach (var je in jelements.Where(je => je != null && je.IsValid))
                {
                    if (uid_usedInfIndex_astElnIndex.TryGetValue(je.uID, out var interfaceID))
                    {
                        // The default material is the joint's index in usedInterfaces; one is
                        // added to it when it is written.
                        int id_for_compute = interfaceID;
                        var infdata = uid_infdatum[je.uID];
                        // SSR elastic interface data takes precedence, and the no-slip variant is
                        // only tried when it does not apply.
                        if (use_SSR_Elastic_Interface_Material(infdata, je.Unjointed))
                        {
                            // The SSR variant's id is the first item stored for this interface in
                            // usedInterfaceData_to_ssrInterfaceData.
                            id_for_compute = usedInterfaceData_to_ssrInterfaceData[infdata].Item1;
                        }
                        else
                        {
                            if (_PlasticStudyRegion.UseNoSlipInterfaceData(infdata, je.Unjointed, out var ssr_infdata_id))
                            {
                                id_for_compute = ssr_infdata_id;
                                // Records that the plastic study region's no-slip interface data
                                // has been used at least once.
                                if(_PlasticStudyRegionUsed == false)
                                {
                                    _PlasticStudyRegionUsed = true;
                                }
                            }
                        }
                        // eID advances even if the returned string is empty, so that id is not
                        // used by any later element.
                        je.eID = eID++;
                        string add_string = write_add_interface_element(je.eID, je.NidsForComputeAndResults(), id_for_compute + 1);
                        if (string.IsNullOrEmpty(add_string) == false)
                        {
                            new_joint_strings.Add(add_string);
                            // _jtp is given the base interface from usedInterfaces, not the SSR or
                            // no-slip variant used for the material id.
                            this._jtp?.Add(je, usedInterfaces[interfaceID]);
                            // Only elements whose add string was produced are buffered as written
                            // on the mesh's joint elements.
                            project.GetFEMesh.JointElements.BufferWrittenElements(je);
                        }
                    }
                }

                // The add section header, one line per new element and a closing blank line are
                // written only when at least one element was produced.
                if (new_joint_strings.Any())
                {
                    fw.WriteLine(ComputeFileWriterExtension.StringOf(Sections.ADD_ELEMENTS));

                    foreach (string add_string in new_joint_strings)
                    {
                        fw.WriteLine(add_string);
                    }
                    fw.WriteLine();
                }
            }
        }

        #endregion
    }
}
