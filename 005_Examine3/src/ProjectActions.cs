/*
 * Undoable project-level edits: field stress together with the material library, seismic loading,
 * adding a load that may replace an existing one, and editing a load's conditions and duration.
 * The field-stress and seismic actions snapshot the old state on the first Do. Both directions
 * write through copyFrom into the project's existing objects. The load actions keep the graph's
 * Magnitudes map, keyed by load operation UID with each load's greatest magnitude, in step with
 * the load nodes, and call computeScaleFactors after changing it. Load geometry nodes get a
 * "Remove" call before their load is taken out or changed.
 */
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Examine3
{
    public class DefineFieldStressAction : UndoableAction
    {
        Examine3Project _proj;
        FieldStress _newFieldStress;
        FieldStress _oldFieldStress;
        /// <summary>
        /// Library materials captured on the first Do, each built with new MaterialData(m, _proj),
        /// so the list holds new objects rather than the library's own.
        /// </summary>
        List<MaterialData> _oldMats;
        /// <summary>
        /// Held as passed in, not rebuilt, so the caller's collection is what Do applies.
        /// </summary>
        ObservableCollection<MaterialData> _newMats;

        public DefineFieldStressAction(Examine3Project proj, FieldStress newFieldStress, ObservableCollection<MaterialData> newMats)
            : base("Define field stress")
        {
            _proj = proj;

            _newFieldStress = newFieldStress;
            _newMats = newMats;

            _oldFieldStress = null;
            _oldMats = null;

            // Zones is set through the indexer, while mesh and results are added as new keys.
            Affects[LORRAVIA.Project.AFFECTS_ZONES] = true;
            Affects.Add(LORRAVIA.Project.AFFECTS_MESH, false);
            Affects.Add(LORRAVIA.Project.AFFECTS_RESULTS, true);
        }

        public override bool Do()
        {
            Log = "";

            // The snapshot is taken only once, so a redo after Undo still restores the state from
            // before the first Do.
            if (_oldFieldStress == null) //save
            {
                _oldFieldStress = new FieldStress(_proj.FldStress);
            }

            if (_oldMats == null)
            {   
                var curr_mats = _proj.MaterialsLibrary.Cast<MaterialData>(); 
                _oldMats = new List<MaterialData>(curr_mats.Count());

                foreach(var m in curr_mats)
                {
                    _oldMats.Add(new MaterialData(m, _proj));
                }
            }

            // The new values are copied into the project's existing FldStress object rather than
            // replacing it. Do always returns true.
            _proj.FldStress.copyFrom(_newFieldStress);

            updateProjectMaterialsWith(_newMats);
            
            return true;
        }

        public override bool Undo()
        {
            Log = "";

            _proj.FldStress.copyFrom(_oldFieldStress);

            updateProjectMaterialsWith(_oldMats);

            return true;
        }

        /// <summary>
        /// Makes the library match mats. Each given material is passed to UpdatePropertyData, then
        /// any library material whose ID is absent from mats is removed. For example, library IDs
        /// {1,2,3} and mats IDs {1,3} update 1 and 3 and remove 2.
        /// </summary>
        private bool updateProjectMaterialsWith(IEnumerable<MaterialData> mats)
        {
            foreach(var mat in mats)
            {
                _proj.UpdatePropertyData(mat);
            }
            // Removals are collected first so the library is not changed while it is being
            // enumerated.
            List<MaterialData> toRemove = new List<MaterialData>();
            foreach(MaterialData testMat in _proj.MaterialsLibrary)
            {

                if (!mats.Any((m) => { return m.ID == testMat.ID; }))
                {
                    //remove it
                    toRemove.Add(testMat);
                }
            }

            foreach(var rem in toRemove)
            {
                _proj.RemovePropertyData(rem);
            }
            

            return true;
        }


    }

    public class DefineSeismicLoadingAction : UndoableAction
    {
        Examine3Project _proj;
        Examine3SeismicLoading _newSeismicLoading;
        Examine3SeismicLoading _oldSeismicLoading;

        public DefineSeismicLoadingAction(Examine3Project proj, Examine3SeismicLoading newSeismicLoading)
            : base("Define seismic loading")
        {
            _proj = proj;

            _newSeismicLoading = newSeismicLoading;

            _oldSeismicLoading = null;

            Affects.Add(LORRAVIA.Project.AFFECTS_MESH, false);
            Affects.Add(LORRAVIA.Project.AFFECTS_RESULTS, true);
        }

        public override bool Do()
        {
            Log = "";

            // As with field stress, the old loading is captured once and reused for every Undo.
            if (_oldSeismicLoading == null) //save
            {
                _oldSeismicLoading = new Examine3SeismicLoading(_proj.SeismicLoad);
            }

            _proj.SeismicLoad.copyFrom(_newSeismicLoading);

            return true;
        }

        public override bool Undo()
        {
            Log = "";

            _proj.SeismicLoad.copyFrom(_oldSeismicLoading);

            return true;
        }
    }

    public class AddLoadAction : UndoableAction
    {
        private BCApplicationWizardParameters _params;

        /// <summary>
        /// Takes a replaced load out of the graph. It calls "Remove" on its load geometry children,
        /// drops its magnitude, and removes its subtree. It then removes _appliedProperty and any
        /// parent geometry node hidden from the visibility tree. The property is removed only if
        /// the subtree removal succeeded. Do ignores the returned flag.
        /// </summary>
        private bool RemovePrevLoad(LORRAVIA.LoadOperationNode old_load)
        {
            bool success = false;

            Log = "";

            foreach (var node in old_load.Children.OfType<LoadGeometryNode>())
            {
                node.Call("Remove", null);
            }

            _project.Examine3ModelGraph.Magnitudes.Remove(old_load.UID);
            success = _project.Examine3ModelGraph.removeSubTreeFromGraph(old_load);

            if (success)
            {
                success = _project.RemovePropertyData(_appliedProperty);
            }

            foreach (var par in old_load.Parents)
            {
                // Only GeometryNode parents flagged hide_from_visibility_tree are removed. Visible
                // parents stay in the graph.
                if (par is LORRAVIA.GeometryNode ? (par as LORRAVIA.GeometryNode).hide_from_visibility_tree : false)
                {
                    _project.Examine3ModelGraph.removeSubTreeFromGraph(par as LORRAVIA.GeometryNode);
                }
            }

            _project.Examine3ModelGraph.computeScaleFactors();

            return success;
        }

        /// <summary>
        /// Restores the replaced load and its hidden parents. The magnitude is rewritten under
        /// the old load's UID using the old load's own conditions.
        /// </summary>
        private bool ReinstallPrevLoad(LORRAVIA.LoadOperationNode old_load)
        {
            // Hidden parents are re-added before the load itself, in reverse of the order
            // RemovePrevLoad used. The returned flag reflects only the load's own re-add.
            foreach (var par in old_load.Parents)
            {
                if (par is LORRAVIA.GeometryNode ? (par as LORRAVIA.GeometryNode).hide_from_visibility_tree : false)
                {
                    _project.Examine3ModelGraph.addExistingNode(par);
                }
            }

            var success = _project.Examine3ModelGraph.addExistingNode(old_load);

            // The cast requires the replaced load to be an Examine3LoadOperationNode.
            var old_props = ((Examine3LoadOperationNode)old_load).AppliedLoadProperty;

            _project.Examine3ModelGraph.Magnitudes[old_load.UID] = old_props.greatestMagnitude();

            _project.Examine3ModelGraph.computeScaleFactors();

            return success;
        }

        private LORRAVIA.GeometryNode _imprint_operand;
        private List<LORRAVIA.GeometryNode> _imprint_operand0;
        /// <summary>
        /// The existing load that this action replaces. Do removes it and Undo reinstalls it.
        /// </summary>
        private LORRAVIA.LoadOperationNode _replacement_node;

        /// <summary>
        /// The load node created by the first successful Do, or null before that.
        /// </summary>
        public OperationNode op_node
        {
            get
            {
                return _newNode;
            }
        }

        private readonly Examine3Project _project;
        private readonly List<GeometryNode> _parentNodes;
        private readonly IList<EntityPiece> _faces;
        private readonly IList<EntityPiece> _edges;
        private readonly IList<EntityPiece> _vertices;
        private readonly Examine3LoadConditions _appliedProperty;
        private readonly BoundaryApplicationDuration _duration;
        private Examine3LoadOperationNode _newNode;

        public AddLoadAction(Examine3Project project,
            IEnumerable<GeometryNode> parentNodes,
            IList<EntityPiece> faces,
            IList<EntityPiece> edges,
            IList<EntityPiece> vertices,
            Examine3LoadConditions appliedProperty,
            BoundaryApplicationDuration duration,
            LORRAVIA.GeometryNode imprint_operand = null,
            List<LORRAVIA.GeometryNode> imprint_operand0 = null,
            BCApplicationWizardParameters params_ = null,
            LORRAVIA.LoadOperationNode replacement_node_ = null)
            : base("Add Load")
        {
            _params = params_;
            _imprint_operand = imprint_operand;
            _imprint_operand0 = imprint_operand0;
            _replacement_node = replacement_node_;
            _project = project;
            // The parent list is copied. The face, edge and vertex lists are kept as given.
            _parentNodes = new List<GeometryNode>(parentNodes);
            _faces = faces;
            _edges = edges;
            _vertices = vertices;
            _appliedProperty = appliedProperty;
            _duration = duration;

            _newNode = null;

            
            Affects[LORRAVIA.Project.AFFECTS_ZONES] = true;
            Affects[LORRAVIA.Project.AFFECTS_MESH] = false;
            Affects[LORRAVIA.Project.AFFECTS_RESULTS] = true;
    }

        public override bool Do()
        {
            bool success = false;

            Log = "";

            // The replaced load is removed on every Do, including a redo, before the new load's
            // property is added.
            if (_replacement_node != null)
            {
                RemovePrevLoad(_replacement_node);
            }

            // The property is added on every Do and removed again by Undo.
            _project.AddPropertyData(_appliedProperty);

            if (_newNode == null)
            {
                _newNode = _project.Examine3ModelGraph.addLoad(_parentNodes, _faces, _edges, _vertices, _appliedProperty, _duration, _imprint_operand, _imprint_operand0, _params);

                if (_newNode == null)
                {
                    Log = "Failed to apply " + _appliedProperty.Name + " on" + "\n";
                    foreach (var node in _parentNodes)
                    {
                        Log += "\t" + node.Name;
                    }
                }
                else
                {
                    // When imprint_operand0 is given, _params must be non-null. geom_node_ids is
                    // rewritten with the UIDs of those nodes. An empty list writes the single
                    // marker not_direct_host instead.
                    if (_imprint_operand0 != null)
                    {
                        _params.geom_node_ids.Clear();

                        foreach (var ret in _imprint_operand0)
                        {
                            _params.geom_node_ids.Add(ret.UID);
                        }

                        if (_imprint_operand0.Count == 0)
                        {
                            _params.geom_node_ids.Add(BCApplicationWizardParameters.not_direct_host);
                        }
                    }
                    success = true;
                }
            }
            else
            {
                success = _project.Examine3ModelGraph.addExistingNode(_newNode);

                //upate magnitudes

                var new_load = _newNode.AppliedLoadProperty;

                // Undo removed this UID from Magnitudes, so the redo path writes it back before
                // recomputing the scale factors.
                _project.Examine3ModelGraph.Magnitudes[_newNode.UID] = new_load.greatestMagnitude();

                if (!success)
                {
                    Log = "Failed to apply " + _appliedProperty.Name + " on" + "\n";
                    foreach (var node in _parentNodes)
                    {
                        Log += "\t" + node.Name;
                    }
                }

                _project.Examine3ModelGraph.computeScaleFactors();
            }

            return success;
        }

        public override bool Undo()
        {
            bool success = false;

            Log = "";

            // Mirrors RemovePrevLoad for the new load. It calls "Remove" on the load geometry
            // children, drops the magnitude, then removes the subtree.
            foreach (var node in _newNode.Children.OfType<LoadGeometryNode>())
            {
                node.Call("Remove", null);
            }
            _project.Examine3ModelGraph.Magnitudes.Remove(_newNode.UID);
            success = _project.Examine3ModelGraph.removeSubTreeFromGraph(_newNode);
            if (success)
            {
                // The property is removed only if the subtree removal succeeded. Both failure
                // messages can accumulate in Log.
                success = _project.RemovePropertyData(_appliedProperty);
                if (!success)
                {
                    Log = "Failed to remove property data";
                }
            }
            if (!success)
            {
                Log += " Failed to remove " + _newNode.Name;
            }

            _project.Examine3ModelGraph.computeScaleFactors();

            // The replaced load is reinstated only after the new one is gone. ReinstallPrevLoad
            // recomputes the scale factors once more.
            if (_replacement_node != null)
            {
                ReinstallPrevLoad(_replacement_node);
            }

            return success;
        }
    }

    public class EditLoadAction : UndoableAction
    {
        private readonly Examine3Project _project;
        private readonly LoadGeometryNode _parentNode;
        private readonly Examine3LoadConditions _newLoadConditions;
        private readonly Examine3LoadConditions _oldLoadConditions;
        private readonly BoundaryApplicationDuration _newDuration;
        private readonly BoundaryApplicationDuration _oldDuration;

        public EditLoadAction(Examine3Project proj, LoadGeometryNode parent, Examine3LoadConditions oldDC, Examine3LoadConditions newDC, BoundaryApplicationDuration oldDuration, BoundaryApplicationDuration newDuration)
            : base("Edit Load")
        {
            _project = proj;
            _parentNode = parent;
            // Both condition sets are built as new Examine3LoadConditions objects from the
            // arguments, and Do and Undo apply those objects.
            _newLoadConditions = new Examine3LoadConditions(newDC, proj);
            _oldLoadConditions = new Examine3LoadConditions(oldDC, proj);
            _newDuration = newDuration;
            _oldDuration = oldDuration;

            Affects[LORRAVIA.Project.AFFECTS_ZONES] = true;
            Affects[LORRAVIA.Project.AFFECTS_MESH] = false;
            Affects[LORRAVIA.Project.AFFECTS_RESULTS] = true;
        }

        public override bool Do()
        {
            // The load geometry node gets "Remove" first. Then the property data is updated, and
            // the operation's conditions and duration are swapped. If the parent operation is not
            // an Examine3LoadOperationNode, only the property update and the scale-factor
            // recompute happen. Do always returns true.
            _parentNode.Call("Remove", null);

            _project.UpdatePropertyData(_newLoadConditions);

            if (_parentNode.ParentOperation is Examine3LoadOperationNode) //this should normally be true
            {
                var op_node = _parentNode.ParentOperation as Examine3LoadOperationNode;
                op_node.AppliedProperty = _newLoadConditions;
                op_node.Duration = _newDuration;
                // The load records its greatest magnitude, which drives the scale factors.
                _project.Examine3ModelGraph.Magnitudes[op_node.UID] = _newLoadConditions.greatestMagnitude();
            }
            _project.Examine3ModelGraph.computeScaleFactors();

            return true;
        }

        public override bool Undo()
        {
            // Undo repeats the same steps as Do, but with the old conditions and duration.
            _parentNode.Call("Remove", null);

            _project.UpdatePropertyData(_oldLoadConditions);

            if (_parentNode.ParentOperation is Examine3LoadOperationNode) //this should normally be true
            {
                var op_node = _parentNode.ParentOperation as Examine3LoadOperationNode;
                op_node.AppliedProperty = _oldLoadConditions;
                op_node.Duration = _oldDuration;
                // Mirrors Do with the old values.
                _project.Examine3ModelGraph.Magnitudes[op_node.UID] = _oldLoadConditions.greatestMagnitude();
            }
            _project.Examine3ModelGraph.computeScaleFactors();

            return true;
        }
    }
}
