/*
 * Adds one search-limit area node to the CAD graph as an undoable step. Do builds the node from
 * the stored entities and property on its first successful run and keeps it in NewNode. Later Do
 * calls re-insert that same node, Undo removes its subtree, and both end by recomputing scale
 * factors.
 */
using System;

namespace LORRAVIA
{
    /// <summary>
    /// action for adding a search limit area
    /// </summary>
    public class AddSlopeLimitAreaAction : UndoableAction
    {
        private CAD3DGraph _graph;
        private IPropertyProject _project;

        private PropertyData _appliedProperty;
        private String _slopeLimitName;
        private devDept.Eyeshot.Entities.Entity _originalEntity;
        private devDept.Eyeshot.Entities.Entity _cleanEntity;
        private string _role;

        /// <summary>
        /// constructor for the class
        /// </summary>
        public AddSlopeLimitAreaAction(IPropertyProject proj, CAD3DGraph graph, PropertyData appliedProperty, String slopeLimitName,
            devDept.Eyeshot.Entities.Entity origEntity, devDept.Eyeshot.Entities.Entity cleanEntity, string role) : base("Add " + slopeLimitName)
        {
            _graph = graph;
            _project = proj;

            _appliedProperty = appliedProperty;
            _slopeLimitName = slopeLimitName;
            _originalEntity = origEntity;
            _cleanEntity = cleanEntity;

            _role = role;
            
            NewNode = null;
            
            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        /// <summary>
        /// Null until creation succeeds; a failed first Do leaves it null, so the next Do attempts
        /// creation again rather than re-adding.
        /// </summary>
        public SlopeLimitAreaNode NewNode { get; private set; }

        /// <summary>
        /// implementation of undoable action Do method
        /// </summary>
        /// <returns></returns>
        public override bool Do()
        {
            bool ret = false;

            Log = "";

            if (NewNode == null)
            {
                // Creation needs at least one of the two entities; with both null, nothing is
                // added to the project and Do returns false.
                if (_originalEntity == null && _cleanEntity == null)
                {
                    Log = ("Could not create " + _slopeLimitName);
                }
                else
                {
                    // The property goes into the project before the graph call that uses it.
                    _project.AddPropertyData(_appliedProperty);

                    NewNode =
                        _graph.addSlopeLimitArea(_originalEntity, _cleanEntity, _slopeLimitName, _role, _appliedProperty, false);

                    if (NewNode == null)
                    {
                        Log = "Failed to add " + _slopeLimitName;
                    }
                    else
                    {
                        ret = true;
                    }
                }
            }
            else
            {
                // On redo the saved node is re-added to the graph first, then its property to the
                // project.
                ret = _graph.addExistingNode(NewNode);
                _project.AddPropertyData(_appliedProperty);

                if (!ret)
                {
                    Log = "Failed to add " + _slopeLimitName;
                }
            }
            
            // Runs after every path, including the case where both entities are null.
            _graph.computeScaleFactors(true);

            return ret;
        }


        /// <summary>
        /// implementation of undoable action Undo method
        /// </summary>
        /// <returns></returns>
        public override bool Undo()
        {
            Log = "";

            // Undo takes out the node together with everything below it in the graph.
            bool ret = _graph.removeSubTreeFromGraph(NewNode);

            if (!ret)
            {
                Log = "Failed to remove " + _slopeLimitName;
            }

            _graph.computeScaleFactors(true);

            return ret;
        }
    }
}
