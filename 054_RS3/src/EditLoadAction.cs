/*
 * Undoable action that changes the load conditions and duration on the parent operation of a load
 * geometry. Both directions send Remove to the geometry, update the project property data and set
 * the operation's property and duration. They also store a magnitude under the operation's UID and
 * recompute scale factors. For a ponded water load derived from a water node, Do links the
 * operation under that node and unlinks it from the old water node. It records both nodes in
 * added_node and removed_node so Undo can swap the links back.
 */
using LORRAVIA;

namespace RS3
{
    public class EditLoadAction : LORRAVIA.UndoableAction
    {
        RS3Project _project;
        LORRAVIA.GeometryNode _parentNode;
        RS3LoadConditions _newLoadConditions, _oldLoadConditions;
        BoundaryApplicationDuration _newDuration, _oldDuration;
        CAD3DNode added_node;
        CAD3DNode removed_node;

        public EditLoadAction(RS3Project proj, GeometryNode parent, RS3LoadConditions oldDC, RS3LoadConditions newDC,
                              BoundaryApplicationDuration oldDuration, BoundaryApplicationDuration newDuration) : base("Edit Load")
        {
            _project = proj;
            _parentNode = parent;
            // Both conditions are built as new objects from the arguments with the project, so the
            // action does not hold the caller's instances.
            _newLoadConditions = new RS3LoadConditions(newDC, proj);
            _oldLoadConditions = new RS3LoadConditions(oldDC, proj);
            _newDuration = newDuration;
            _oldDuration = oldDuration;

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        public override bool Do()
        {
            (_parentNode as LoadGeometryNode).Call("Remove", null);
            _project.UpdatePropertyData(_newLoadConditions);
            LoadOperationNode opnode = _parentNode.ParentOperation as LoadOperationNode;
            opnode.AppliedProperty = _newLoadConditions;
            opnode.Duration = _newDuration;
            // Ponded water stores a magnitude of 0; any other load stores greatestMagnitude(true).
            // The map is keyed by the operation UID, so repeating Do or Undo overwrites the entry
            // rather than adding one.
            _project.RS3ModelGraph.Magnitudes[opnode.UID] = _newLoadConditions.LoadTypeIndex == LoadConditions.LoadType.PONDED_WATER ? 0 : _newLoadConditions.greatestMagnitude(true);
            _project.RS3ModelGraph.computeScaleFactors(true);
            // For a derived ponded water load, the node with attached_to_water_node_id becomes a
            // parent of the operation, linked from both ends.
            if (_newLoadConditions.LoadTypeIndex == LoadConditions.LoadType.PONDED_WATER && _newLoadConditions.PondedWaterLoad.isDerived())
            {
                var new_node = _project.GeomGraph.getNodeFromID(_newLoadConditions.PondedWaterLoad.attached_to_water_node_id);
                new_node.addChild(_parentNode.ParentOperation);
                opnode.addParent(new_node);
                added_node = new_node;
            }
            // If the old load was derived ponded water, its water node is unlinked. If that node
            // is no longer found, Do returns false after the new property, duration and magnitude
            // have already been applied.
            if (_oldLoadConditions.LoadTypeIndex == LoadConditions.LoadType.PONDED_WATER && _oldLoadConditions.PondedWaterLoad.isDerived())
            {
                var old_node = _project.GeomGraph.getNodeFromID(_oldLoadConditions.PondedWaterLoad.attached_to_water_node_id);
                if (old_node != null)
                {
                    old_node.removeChild(_parentNode.ParentOperation);
                    opnode.removeParent(old_node);
                    removed_node = old_node;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        public override bool Undo()
        {
            (_parentNode as LoadGeometryNode).Call("Remove", null);
            LoadOperationNode opnode = _parentNode.ParentOperation as LoadOperationNode;
            // added_node and removed_node stay null unless Do set them, so for ordinary loads Undo
            // only restores the property, duration and magnitude.
            if (added_node != null)
            {
                // Undo unlinks the parent operation node, which Do linked to the water node.
                opnode.removeParent(added_node);
                added_node.removeChild(_parentNode.ParentOperation);
            }
            // Links back the water node that Do detached, from both ends.
            if (removed_node != null)
            {
                opnode.addParent(removed_node);
                removed_node.addChild(_parentNode.ParentOperation);
            }

            _project.UpdatePropertyData(_oldLoadConditions);
            opnode.AppliedProperty = _oldLoadConditions;
            opnode.Duration = _oldDuration;
            // This follows the same rule as Do: 0 for ponded water, otherwise the largest
            // magnitude of the old conditions.
            _project.RS3ModelGraph.Magnitudes[opnode.UID] = _oldLoadConditions.LoadTypeIndex == LoadConditions.LoadType.PONDED_WATER ? 0 : _oldLoadConditions.greatestMagnitude(true);
            _project.RS3ModelGraph.computeScaleFactors(true);
            return true;
        }
    }
}
