/*
 * Replaces the clean entity of an existing SSR geometry node as an undoable action, keeping both
 * the old and the new entity so Do and Undo can switch between them. In each direction the node's
 * original entity is rebuilt from the clean one and the graph's scale factors are recomputed. The
 * primitive parameters are exchanged rather than copied: _params always holds the set that is not
 * currently on the node, so Do and Undo must alternate for the two sets to stay in their right
 * places.
 */
using EntityOperators;
using LORRAVIA;
using devDept.Eyeshot.Entities;

namespace RS3
{
    /// <summary>
    /// The Edit SSR Action.
    /// </summary>
    public partial class EditSSRGeomAction : UndoableAction
    {
        /// <summary>
        /// The node's Name is read here for the action title, so node must not be null when the
        /// action is built.
        /// </summary>
        public EditSSRGeomAction(RS3ModelGraph graph, SSRGeomNode node, Entity newCleanEntity, Entity oldCleanEntity, PrimitiveParameters Params = null) : base("Edit " + node.Name)
        {
            this._graph = graph;
            this._node = node;
            this._newCleanEntity = newCleanEntity;
            this._oldCleanEntity = oldCleanEntity;
            this._params = Params;

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        /// <summary>
        /// see class description.
        /// </summary>
        public override bool Do()
        {
            // clear log
            this.Log = "";
            // A null new entity fails before anything is changed, so the node, the scale factors
            // and the parameters stay untouched.
            if (_newCleanEntity == null)
            {
                Log = "Could not create edited SSR Geometry.";
                return false;
            }
            else if (this._node is SSRGeomNode)
            {
                this._node.setCleanEntity(_newCleanEntity);

                // Adjust original entity for display
                this._node.updateOriginalEntityFromClean();

                _graph.computeScaleFactors(true);

                // swap parameters with node's
                PrimitiveParameters temp = this._node.Params;
                // Worked swap: the node holds P_old and the action holds P_new; after Do the node
                // holds P_new and _params holds P_old, ready for Undo.
                this._node.Params = this._params;
                this._params = temp;

                return true;
            }

            return false;
        }

        /// <summary>
        /// see class description.
        /// </summary>
        public override bool Undo()
        {
            // clear log
            this.Log = "";
            if (this._node is SSRGeomNode)
            {
                // revert
                this._node.setCleanEntity(this._oldCleanEntity);

                // Adjust original entity for display
                this._node.updateOriginalEntityFromClean();

                _graph.computeScaleFactors(true);

                // swap parameters back
                PrimitiveParameters temp = this._node.Params;
                // This mirrors the swap in Do. The node gets back the parameters it had before Do,
                // and _params again holds the edited set for a redo.
                this._node.Params = this._params;
                this._params = temp;

                return true;
            }

            return false;
        }
    }
}
