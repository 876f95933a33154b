/*
 * Replaces a study region's clean entity and primitive parameters as an undoable step, recomputing
 * graph scale factors after each change.
 */
using LORRAVIA;
using System.Windows;
using Tooler;

namespace RS3
{
    /// <summary>
    /// This class defines the command corresponding to editing a StudyRegion's geometry
    /// </summary>
    public partial class EditStudyRegionEntityAction : UndoableAction
    {
        private RS3ModelGraph _graph;
        private IStudyRegionNode _studyRegionNode;
        private devDept.Eyeshot.Entities.Entity _newCleanEntity;
        private devDept.Eyeshot.Entities.Entity _oldCleanEntity;
        private PrimitiveParameters _newParams;
        private PrimitiveParameters _oldParams;

        /// <summary>
        /// The node's parameters at construction time are what Undo restores, whatever Do later
        /// assigns.
        /// </summary>
        public EditStudyRegionEntityAction(RS3ModelGraph graph, IStudyRegionNode node, devDept.Eyeshot.Entities.Entity newCleanEntity, devDept.Eyeshot.Entities.Entity oldCleanEntity, PrimitiveParameters primparam = null)
            : base("Edit " + (node as GeometryNode)?.Name)
        {
            _graph = graph;
            _studyRegionNode = node;
            _newCleanEntity = newCleanEntity;
            _oldCleanEntity = oldCleanEntity;
            _newParams = primparam;
            _oldParams = node.Params;

            // Add affect target
            this.Affects.Add("Mesh", false);
            this.Affects.Add("Results", true);
        }

        public override bool Do()
        {
            base.Log = "";

            // A null new entity aborts before anything changes.
            if (_newCleanEntity == null) { base.Log = "Can not update " + _node.Name + "'s entity."; return false; }

            if (_studyRegionNode != null)
            {
                // The entity is set through the GeometryNode view of the node, and parameters are
                // assigned only after scale factors are recomputed.
                _node.setCleanEntity(_newCleanEntity, true);
                _graph.computeScaleFactors();
                _studyRegionNode.Params = _newParams;

                return true;
            }
            return false;
        }

        public override bool Undo()
        {
            base.Log = "";
            if (_studyRegionNode != null)
            {
                // Undo restores the old entity and parameters in the same order as Do.
                _node.setCleanEntity(_oldCleanEntity, true);
                _graph.computeScaleFactors();
                _studyRegionNode.Params = _oldParams;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Casts the interface to GeometryNode for setCleanEntity and Name. It is null when the
        /// node is not a GeometryNode.
        /// </summary>
        private GeometryNode _node => _studyRegionNode as GeometryNode;  // compatibility node
    }
}
