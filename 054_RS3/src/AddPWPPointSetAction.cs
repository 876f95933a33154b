/*
 * Undoable action that replaces the project's whole set of PWP point set properties with a new
 * list and brings the graph's point set nodes into line with it, optionally adding a ponded-water
 * load for each set. The constructor snapshots the current point set and load property libraries.
 * The first Do swaps the property lists and calls InitOldAndNewNodes, which matches each new
 * property to an existing node by ID, or else creates a node, and builds the loads. Later Do calls
 * add the stored nodes back. Undo restores the old properties, removes created nodes and loads,
 * and reapplies old properties to reused nodes. Each old node's aux_reuse flag carries the match
 * result between these methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;

namespace RS3
{
    public class AddPWPPointSetAction : UndoableAction
    {
        /// <summary>
        /// Constructor snapshot of the point set library; Undo adds these back and looks up reused
        /// nodes' old properties in it by ID.
        /// </summary>
        PropertyList old_water_properties;
        /// <summary>
        /// Holds only the most recently created load; the full set is kept in load_nodes.
        /// </summary>
        LORRAVIA.WP_LoadOperationNode load_operation;
        
        /// <summary>
        /// Null until the first Do, so it also serves as the first-run marker.
        /// </summary>
        List<PWPPointSetNode> added_nodes;
        List<PWPPointSetNode> old_nodes;
        /// <summary>
        /// First WP load child of each node that existed before the first Do; Undo adds these back.
        /// </summary>
        List<WP_LoadOperationNode> old_load_nodes;
        List<WP_LoadOperationNode> load_nodes;

        PropertyList old_load_props;
        PropertyList load_props;

        // Inputs
        Dictionary<PropertyData, List<EntityPiece>> selected_entities;
        /// <summary>
        /// Both dictionaries are keyed by property and must hold an entry for every property that
        /// applies ponded water, or the indexer throws.
        /// </summary>
        Dictionary<PropertyData, List<GeometryNode>> selected_nodes;
        RS3Project proj;
        PropertyList water_properties;

        public AddPWPPointSetAction(RS3Project proj_, PropertyList water_properties_, Dictionary<PropertyData, List<EntityPiece>> selected_entities_,
            Dictionary<PropertyData, List<GeometryNode>> selected_nodes_) : base("Add Water By Location")
        {
            proj = proj_;
            water_properties = water_properties_;
            old_water_properties = new PropertyList();
            old_load_props = new PropertyList();
            load_props = new PropertyList();
            old_load_nodes = new List<WP_LoadOperationNode>();
            load_nodes = new List<WP_LoadOperationNode>();
            selected_entities = selected_entities_;
            selected_nodes = selected_nodes_;
            load_operation = null;
            // The typed foreach casts each entry, so a library holding any other property type
            // throws here.
            foreach (PWPPointSetData prop in proj.PWPPointSetPropsLibrary)
            {
                old_water_properties.Add(prop);
            }

            foreach (RS3LoadConditions op_prop in proj.WaterInterpolationLoadPropsLibrary)
            {
                old_load_props.Add(op_prop);
            }

            Affects.Add("Mesh", false);
            Affects.Add("Results", false);
            Affects.Add(CAD3DProject.AFFECTS_MATERIAL_OVERLAY, true);
        }

        /// <summary>
        /// Initialize the old and new nodes
        /// </summary>
        void InitOldAndNewNodes()
        {
            // Runs only on the first Do, after the property lists are swapped, so old_nodes
            // captures every point set node in the graph before this action changes it.
            added_nodes = new List<PWPPointSetNode>();
            old_nodes = proj.RS3ModelGraph.GeometryNodeEnumerator.OfType<PWPPointSetNode>().ToList();
            foreach (PWPPointSetNode node in old_nodes)
            {
                // Flags are cleared first so that only nodes matched below end up marked as
                // reused; Do and Undo read them later.
                node.aux_reuse = false;
                List<WP_LoadOperationNode> old_ops = node.Children.OfType<WP_LoadOperationNode>().ToList();
                // Only the first load child of each node is recorded.
                if (old_ops != null && old_ops.Count > 0)
                {
                    old_load_nodes.Add(old_ops.First());
                }
            }

            foreach (PWPPointSetData property in water_properties)
            {
                // Prepare a sphere mesh at the location of the first point
                List<Point3D> points = new List<Point3D>(property.points.Count);
                // The loop breaks after the first point, so the sphere marks only the first point.
                // With no points, entity_to_add stays null.
                Mesh entity_to_add = null;
                foreach (InterpolationPoint point in property.points)
                {
                    points.Add(point.point);

                    // Create dummy sphere
                    entity_to_add = Mesh.CreateSphere(3, 3, 3);
                    entity_to_add.Translate(point.point.X, point.point.Y, point.point.Z);
                    break;
                }

                PWPPointSetNode pwp_node = null;
                bool reuse = false;

                // Search existing stuff for reusing
                foreach (PWPPointSetNode node in old_nodes)
                {
                    // Matching reads the property each node has at the first stage and casts it to
                    // PWPPointSetData. For example, an existing node whose stage-0 property has ID
                    // 7 is reused for the new property with ID 7, even if the name changed.
                    Stage stage = proj.Stages[0];
                    if (((node.AppliedProperties[stage] as PWPPointSetData)).ID == property.ID) // Check ID instead of name
                    {
                        reuse = true;
                        pwp_node = node;
                        node.aux_reuse = true;
                        node.ApplyPropertyForAllStages(property); // This will not make any difference when it is upgraded.
                        // Move the node
                        proj.RS3ModelGraph.removeSubTreeFromGraph(node);
                        proj.RS3ModelGraph.addExistingConnectedNode(node);
                        break;
                    }
                }

                // If we are not reusing, we need another solution
                if (!reuse)
                {
                    // We need to add a new PWP node
                    pwp_node = proj.RS3ModelGraph.addWP_InterpolationSet(entity_to_add, null, property.Name, CAD3DGraph.PWP_POINT_SET, property);
                    added_nodes.Add(pwp_node);
                }

                // If the user wants to create the water load
                if (selected_nodes == null || selected_nodes.Count == 0 || !property.ApplyPondedWater)
                {
                    property.ApplyPondedWater = false;
                    continue;
                }

                // A set keeps the point set node and each selected node once, even if a selection
                // repeats a node or includes the point set node itself.
                HashSet<GeometryNode> parent = new HashSet<GeometryNode>();
                parent.Add(pwp_node);
                foreach (GeometryNode node in selected_nodes[property])
                {
                    parent.Add(node);
                }

                // Create a "standard" load property for the user to configure
                RS3LoadConditions water_conditions = new RS3LoadConditions(proj, "wp load", LORRAVIA.LoadConditions.LoadAttachmentType.SOLID);
                water_conditions.restoreDefaults(proj.AnalysisSetting.Units);
                water_conditions.LoadTypeIndex = LORRAVIA.LoadConditions.LoadType.PONDED_WATER;
                water_conditions.OrientationType = LORRAVIA.LoadConditions.LoadOrientationType.NORMAL;
                load_props.Add(water_conditions);
                BoundaryApplicationDuration duration = new BoundaryApplicationDuration(RS3Stage.BEFORE_FIRST, RS3Stage.AFTER_LAST);
                load_operation = proj.RS3ModelGraph.addWP_InterpolationLoad(parent.ToList(), selected_entities[property], water_conditions, duration);

                // load_nodes collects every created load so that redo and Undo can add or remove
                // them all.
                load_nodes.Add(load_operation);
            }
        }

        /// <summary>
        /// Do the process
        /// </summary>
        /// <returns></returns>
        public override bool Do()
        {
            bool added_successfully = true;
            // All old properties are removed before the new ones are added, so properties that
            // share an ID are swapped rather than duplicated.
            foreach (PWPPointSetData property in old_water_properties)
            {
                proj.RemovePropertyData(property);
            }

            foreach (PWPPointSetData property in water_properties)
            {
                proj.AddPropertyData(property);
            }

            proj.UpdatePropertyDataViewOrder(water_properties);

            // Insert all the nodes
            if (added_nodes == null)
            {
                // First run: nodes are matched or created here, and reused nodes get moved a first
                // time.
                InitOldAndNewNodes();
            }
            else
            {
                // On redo only the created nodes are added back here; old nodes are handled by the
                // loop below.
                foreach (PWPPointSetNode node in added_nodes)
                {
                    proj.RS3ModelGraph.addExistingConnectedNode(node);
                }
            }

            // Each old node is either moved with the new property of matching ID reapplied, or
            // dropped from the graph when no new property matched it.
            foreach (PWPPointSetNode node in old_nodes)
            {
                if (node.aux_reuse)
                {
                    Stage stage = proj.Stages.First();
                    PropertyData property = node.AppliedProperties[stage];
                    // The node still carries the new property from the first run, so its ID finds
                    // the matching entry in the new list.
                    PWPPointSetData pwp_property = water_properties[property.ID] as PWPPointSetData; // Check ID instead of name
                    node.ApplyPropertyForAllStages(pwp_property); // This will not make any difference when it is upgraded.
                    // Move the node
                    proj.RS3ModelGraph.removeSubTreeFromGraph(node);
                    proj.RS3ModelGraph.addExistingConnectedNode(node);
                    continue;
                }

                proj.RS3ModelGraph.removeSubTreeFromGraph(node);
            }

            // Moving a reused node above takes its load operation out with its subtree, and Undo
            // unlinked each load operation from its parents; this relinks it and brings back its
            // load nodes.
            foreach (WP_LoadOperationNode load_node in load_nodes)
            {
                proj.RS3ModelGraph.addExistingNode(load_node);
            }

            return added_successfully;
        }

        /// <summary>
        /// Undo
        /// </summary>
        /// <returns></returns>
        public override bool Undo()
        {
            bool really_added_nodes = true;
            foreach (PWPPointSetData property in water_properties)
            {
                proj.RemovePropertyData(property);
            }

            foreach (PWPPointSetData property in old_water_properties)
            {
                proj.AddPropertyData(property);
            }

            // Loads are removed before the point set nodes they hang under.
            foreach (WP_LoadOperationNode load_node in load_nodes)
            {
                proj.RS3ModelGraph.removeSubTreeFromGraph(load_node);
            }

            foreach (PWPPointSetNode node in added_nodes)
            {
                // Created nodes leave the graph; the check skips any that carry the reuse flag.
                if (!node.aux_reuse)
                {
                    proj.RS3ModelGraph.removeSubTreeFromGraph(node);
                }
            }

            foreach (PWPPointSetNode node in old_nodes)
            {
                if (node.aux_reuse)
                {
                    Stage stage = proj.Stages.First();
                    PropertyData property = node.AppliedProperties[stage];
                    // Reused nodes get back the old property with the same ID from the constructor
                    // snapshot and are moved again.
                    PWPPointSetData pwp_property = old_water_properties[property.ID] as PWPPointSetData;
                    node.ApplyPropertyForAllStages(pwp_property); // This will not make any difference when it is upgraded.
                    // Move the node
                    proj.RS3ModelGraph.removeSubTreeFromGraph(node);
                    proj.RS3ModelGraph.addExistingConnectedNode(node);
                    continue;
                }
                // Old nodes that Do dropped are added back to the graph.
                proj.RS3ModelGraph.addExistingConnectedNode(node);
            }

            // Do took the old nodes' load operations out with their subtrees; they come back here.
            foreach (WP_LoadOperationNode load_node in old_load_nodes)
            {
                proj.RS3ModelGraph.addExistingNode(load_node);
            }

            return really_added_nodes;
        }
    }
}
