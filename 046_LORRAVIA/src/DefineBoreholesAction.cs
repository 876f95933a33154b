/*
 * Replaces the project's borehole set with a new one as an undoable step. Do removes the old
 * borehole property data from the project, has the borehole container rebuild the borehole nodes
 * for the new data, can build an interpolated ground-water surface from the new holes, and then
 * adds the new property data. The first Do keeps the old and new node tuples that the container
 * returns. Later Do and Undo calls only swap those stored nodes in and out of the graph and do not
 * rebuild them. Undo relies on an earlier Do having filled both tuples.
 */
namespace LORRAVIA {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using devDept.Geometry;
    using devDept.Eyeshot.Entities;

    /// <summary>
    /// An action that defines the boreholes using the geometry of the loaded CSVs
    /// in the initial design stage.
    /// </summary>
    public class DefineBoreholesAction : UndoableAction {
        private BoreholeContainer _boreholeContainer;
        private BoreholeSettings borehole_settings;
        /// <summary>
        /// Snapshot of the container's settings, taken at construction only when replacement
        /// settings were passed in; Undo restores it.
        /// </summary>
        private BoreholeSettings back_up_borehole_settings;

        private System.Collections.ObjectModel.ObservableCollection<BoreholeData> _newHoles;
        /// <summary>
        /// Separate collection holding the same BoreholeData items that oldHoles held at
        /// construction, so later adds or removals on the caller's collection do not change what
        /// Undo restores.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<BoreholeData> back_up_borehole_data;

        /// <summary>
        /// Null until the first Do. Item1 holds the borehole nodes and Item2 the application node,
        /// which may be null. Do tests this field for null to choose between building and swapping.
        /// </summary>
        private Tuple<IList<BoreholeNode>, BoreholeApplicationNode> _newNodes;
        private Tuple<IList<BoreholeNode>, BoreholeApplicationNode> _oldNodes;
        /// <summary>
        /// Set by AddWater and cleared by RemoveWater; null when no water surface was produced.
        /// </summary>
        GeometryNode water_node;

        private Stage _initialStage;

        private bool _addWater;

        private ICAD3DProject _proj;

        /// <summary>
        /// Construct the action.
        /// </summary>
        /// <param name="proj">The Scene3DData.</param>
        /// <param name="boreholeContainer">The container managing the boreholes.</param>
        /// <param name="newHoles">The boreholes to use for the new CAD geometry.</param>
        /// <param name="oldHoles">The boreholes used by the current CAD geometry.</param>
        /// <param name="initialStage">The initial stage of CAD geometry.</param>
        /// <param name="addWater">Whether to add a ground water operation or not.</param>
        public DefineBoreholesAction(ICAD3DProject proj,
            BoreholeContainer boreholeContainer,
            System.Collections.ObjectModel.ObservableCollection<BoreholeData> newHoles,
            System.Collections.ObjectModel.ObservableCollection<BoreholeData> oldHoles,
            Stage initialStage,
            bool addWater = true,
            BoreholeSettings borehole_settings_ = null) : base("Define boreholes")
        {
            _proj = proj;
            _boreholeContainer = boreholeContainer;
            _newHoles = newHoles;
            _initialStage = initialStage;
            _addWater = addWater;

            // Settings are replaced only when the caller supplies them. Both snapshots are built
            // through the BoreholeSettings constructor so that Do and Undo each have their own
            // object.
            if (borehole_settings_ != null)
            {
                borehole_settings = new BoreholeSettings(borehole_settings_);
                back_up_borehole_settings = new BoreholeSettings(boreholeContainer.BoreholeSettings);
            }
                

            _newNodes = null;
            _oldNodes = null;

            back_up_borehole_data = new System.Collections.ObjectModel.ObservableCollection<BoreholeData>();
            foreach (var d in oldHoles)
            {
                back_up_borehole_data.Add(d);
            }

            Affects.Add("Mesh", true);
            Affects.Add("Results", true);
        }

        /// <summary>
        /// Copies the values into the container's existing settings object rather than replacing
        /// it, then rebuilds the boreholes so they use the new values.
        /// </summary>
        void UpdateBoreholeSettings(BoreholeSettings bhs)
        {
            _boreholeContainer.BoreholeSettings.copyFrom(bhs);

            _boreholeContainer.UpdateBoreholesWithSettings();
        }

        void UpdateProperties(System.Collections.ObjectModel.ObservableCollection<BoreholeData> add_boreholes,
            System.Collections.ObjectModel.ObservableCollection<BoreholeData> remove_boreholes, bool remove = false)
        {
            // remove true removes remove_boreholes from the project; false adds add_boreholes. Do
            // and Undo call remove then add.
            if (remove)
            {
                // Copying into a list first means RemovePropertyData never changes the collection
                // being enumerated, which would throw if it were the same collection.
                List<BoreholeData> remove_list = new List<BoreholeData>();
                foreach (var d in remove_boreholes)
                {
                    remove_list.Add(d);
                }
                foreach (var d in remove_list)
                {
                    _proj.RemovePropertyData(d);
                }
            }
            else
            {
                foreach (var d in add_boreholes)
                {
                    _proj.AddPropertyData(d);
                }
            }
        }

        /// <summary>
        /// Always returns true; whether a surface was built shows only in water_node, which may be
        /// null.
        /// </summary>
        bool AddWater(System.Collections.ObjectModel.ObservableCollection<BoreholeData> boreholes, BoreholeApplicationNode application_node)
        {
            bool suc = true;

            water_node = AddWaterFromBorehole(_proj.GeomGraph, boreholes, _boreholeContainer, application_node);

            return suc;
        }

        GeometryNode AddWaterFromBorehole(CAD3DGraph graph, System.Collections.ObjectModel.ObservableCollection<BoreholeData> boreholes, BoreholeContainer container, BoreholeApplicationNode application_node)
        {
            // With no boreholes or no application node there is nothing to hang the surface on, so
            // no node is created.
            if (boreholes.Count <= 0)
                return null;

            if (application_node == null)
                return null;

            bool use_grid = true;
            SurfaceInterpolation interp = new SurfaceInterpolation(container, use_grid);

            // The water settings of the first borehole drive the fill operation for the whole
            // surface.
            var first = boreholes.First();
            var water_data = first.water_settings;

            List <Point3D> pts = new List<Point3D>();

            // z is declared outside the loop, so a wet borehole whose method matches none of the
            // three branches reuses the previous borehole's z, or 0.0 if none came before.
            double z = 0.0;
            foreach (var bh in boreholes) {
                if (bh.gw_borehole_method != BoreholeData.GWBoreholeMethod.GW_BOREHOLE_DRY)
                {
                    if (bh.gw_borehole_method == BoreholeData.GWBoreholeMethod.GW_BOREHOLE_TOP)
                    {
                        z = bh.TopElevation;
                    } else if (bh.gw_borehole_method == BoreholeData.GWBoreholeMethod.GW_BOREHOLE_BOTTOM) {
                        // Bottom of the hole is top minus the sum of layer thicknesses: a top of
                        // 100 with layers of 5 and 12 gives z = 83.
                        var height = 0.0;
                        foreach (var hl in bh.BoreholeLayers)
                        {
                            height = height + hl.Thickness;
                        }
                        z = bh.TopElevation - height;
                    }
                    else if(bh.gw_borehole_method == BoreholeData.GWBoreholeMethod.GW_BOREHOLE_ELEVATION)
                    {
                        z = bh.water_elevation;
                    }

                    pts.Add(new Point3D(bh.TopXCoord, bh.TopYCoord, z));
                }
            }

            // Every borehole was dry, so there are no points to interpolate.
            if (pts.Count == 0)
                return null;

            Point3D min_corner, max_corner;
            // The interpolated water mesh is bounded by the box around the graph's external shell.
            graph.BoundingBoxOfExternalShell(out min_corner, out max_corner);

            Entity water_mesh = interp.MainInterpolation_BoreholeWater(pts, true, min_corner, max_corner);

            GeometryNode water_node = null;
            
            water_node = new BoreholeSurfaceNode(Guid.NewGuid().ToString(), "Borehole Water Surface", null, water_mesh, application_node, null, null, graph, false);
            water_node.Role = CAD3DGraph.BOREHOLE_SURFACE_ROLE;
            application_node.addChild(water_node);


            var water_fill_op = new WaterSurfaceOperationNode(Guid.NewGuid().ToString(), "<water surface>", water_node, water_data, graph, false);
            water_node.attachOperation(water_fill_op);

            // The begin and end calls form a bracket around the node additions and must stay
            // paired under the same flag.
            bool change = graph.getShouldBeginLongNodeListOperation(3);
            if (change)
                graph.beginLongNodeListOperation();

            graph.addNode(water_node);
            // On success the raw surface is hidden and the operation and its generated children
            // join the graph. On failure the operation is detached but the surface node stays in
            // the graph.
            if (water_fill_op.perform())
            {
                water_node.IsVisibleOverride = false;
                graph.addNode(water_fill_op);
                foreach (var gn in water_fill_op.Children)
                    graph.addNode(gn);
            }
            else
            {
                water_node.detachOperation(water_fill_op);
            }

            if (change)
                graph.endLongNodeListOperation();

            return water_node;
        }

        /// <summary>
        /// Removes the water node's subtree and clears the field; returns true when there is no
        /// node to remove.
        /// </summary>
        bool RemoveWater()
        {
            bool suc = true;

            if(water_node != null)
            {
                suc = _boreholeContainer.Graph.removeSubTreeFromGraph(water_node);
                water_node = null;
            }
            

            return suc;
        }

        public override bool Do()
        {
            bool suc = true;

            // Settings are applied before the container builds nodes, so the new nodes are created
            // with them.
            if (borehole_settings != null)
            {
                UpdateBoreholeSettings(borehole_settings);
            }

            // Old property data leaves the project before the nodes change; the new data is added
            // at the end of Do.
            UpdateProperties(_newHoles, back_up_borehole_data, true);

            this.Log = "";
            
            if (_newNodes == null) {

                // The container reports both the nodes it replaced and the nodes it created, and
                // Undo and later Do calls reuse them.
                suc = _boreholeContainer.setBoreholeDataForGraph(_newHoles, out _oldNodes, out _newNodes);

                if (_addWater)
                {
                    // When the application node is null, AddWaterFromBorehole returns null and no
                    // water is added.
                    suc &= AddWater(_newHoles, _newNodes.Item2);
                }


            }  else {
                // Redo path: the stored nodes are swapped back without rebuilding, old ones out
                // and new ones in.
                if (_oldNodes.Item2 != null)
                {
                    _boreholeContainer.Graph.removeSubTreeFromGraph(_oldNodes.Item2);
                }
                
                foreach (var n in _oldNodes.Item1) {
                    _boreholeContainer.Graph.removeSubTreeFromGraph(n);
                }

                foreach (var n in _newNodes.Item1) {
                    _boreholeContainer.Graph.addExistingNode(n);
                    // Each node's property for the initial stage is copied to every stage, so all
                    // stages start from the initial-stage assignment.
                    n.ApplyPropertyForAllStages(n.AppliedProperties[_initialStage]);
                }

                if (_newNodes.Item2 != null)
                {
                    _boreholeContainer.Graph.addExistingNode(_newNodes.Item2);
                }
            }

            UpdateProperties(_newHoles, back_up_borehole_data);

            return suc;
        }

        public override bool Undo()
        {
            bool suc = true;
            this.Log = "";

            // Mirrors Do in reverse: new property data out, new nodes out, old nodes back in,
            // settings restored, old property data added.
            UpdateProperties(back_up_borehole_data, _newHoles, true);

            if (_newNodes.Item2 != null)
            {
                _boreholeContainer.Graph.removeSubTreeFromGraph(_newNodes.Item2);
            }
            
            foreach (var n in _newNodes.Item1) {
                _boreholeContainer.Graph.removeSubTreeFromGraph(n);
            }

            foreach (var n in _oldNodes.Item1) {
                _boreholeContainer.Graph.addExistingNode(n);
                n.ApplyPropertyForAllStages(n.AppliedProperties[_initialStage]);
            }
            if (_oldNodes.Item2 != null)
            {
                _boreholeContainer.Graph.addExistingNode(_oldNodes.Item2);
            }

            // Both snapshots are set together in the constructor, so settings are restored only
            // when Do changed them.
            if (borehole_settings != null && back_up_borehole_settings != null)
            {
                UpdateBoreholeSettings(back_up_borehole_settings);
            }

            UpdateProperties(back_up_borehole_data, _newHoles);
            return suc;
        }
    }
}
