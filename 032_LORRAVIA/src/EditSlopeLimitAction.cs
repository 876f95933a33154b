/*
 * Switches a search-limit geometry node between two property snapshots as an undoable step: Do
 * applies the new one, Undo the old one, and both always return true. For area nodes, the clean
 * entity is first rebuilt as a box from the snapshot's min, max and rotation. Every node then
 * receives the property for all stages, the project is updated, and the node takes the snapshot's
 * name.
 */
namespace LORRAVIA
{
    // action for editing search limits
    public class EditSlopeLimitAction : UndoableAction
    {
        private IPropertyProject _proj;
        
        private SlopeLimitGeometryNode _SLNode;

        /// <summary>
        /// Both snapshots are kept for the life of the action, so Do and Undo can alternate any
        /// number of times.
        /// </summary>
        private SlopeLimitData _oldSLProperty;
        private SlopeLimitData _newSLProperty;


        /// <summary>
        /// constructor for the class
        /// </summary>
        public EditSlopeLimitAction(IPropertyProject p, SlopeLimitGeometryNode slGN, 
            SlopeLimitData oldSL, SlopeLimitData newSL) : base("Edit Search Limit")
        {
            _proj = p;
            _SLNode = slGN;
            _oldSLProperty = oldSL;
            _newSLProperty = newSL;
            
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }


        /// <summary>
        /// implementation of undoable action Do method
        /// </summary>
        /// <returns></returns>
        public override bool Do()
        {
            // Only area nodes carry box geometry; other search limits change just their property.
            if (_SLNode is SlopeLimitAreaNode)
            {
                var newCleanEntity = DraggingBox.GetBox(_newSLProperty.box_min, _newSLProperty.box_max, _newSLProperty.Rotation, null);

                // Must update clean and cleanOriginal first.
                _SLNode.setCleanEntity(newCleanEntity, true, true);
                // The original entity is derived from the new clean box, not the other way round.
                _SLNode.updateOriginalEntityFromClean(false);
                
                _SLNode.ApplyPropertyForAllStages(_newSLProperty);
                _proj.UpdatePropertyData(_newSLProperty);
            }
            else
            {
                _SLNode.ApplyPropertyForAllStages(_newSLProperty);
                _proj.UpdatePropertyData(_newSLProperty);
            }

            // The node name follows the property, so it matches the applied snapshot.
            _SLNode.Name = _newSLProperty.Name;
            
            return true;
        }


        /// <summary>
        /// implementation of undoable action Undo method
        /// </summary>
        /// <returns></returns>
        public override bool Undo()
        {
            // Mirror of Do, using the old snapshot.
            if (_SLNode is SlopeLimitAreaNode)
            {
                var newCleanEntity = DraggingBox.GetBox(_oldSLProperty.box_min, _oldSLProperty.box_max, _oldSLProperty.Rotation, null);

                // Must update clean and cleanOriginal first.
                _SLNode.setCleanEntity(newCleanEntity, true, true);
                _SLNode.updateOriginalEntityFromClean(false);
                
                _SLNode.ApplyPropertyForAllStages(_oldSLProperty);
                _proj.UpdatePropertyData(_oldSLProperty);
            }
            else
            {
                _SLNode.ApplyPropertyForAllStages(_oldSLProperty);
                _proj.UpdatePropertyData(_oldSLProperty);
            }

            _SLNode.Name = _oldSLProperty.Name;
            
            return true;
        }
    }
}
