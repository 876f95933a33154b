using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using RS3;

namespace RS3
{
    /// <summary>
    /// Applies a selection of Properties to a selection of Operation Nodes and creates applicator nodes. 
    /// Because applicators have a path from root to themselves that is unique and should not be removed,
    /// there are special rules when operating on applicator nodes.
    /// Specifically, if a given property-geometry pair are already related by an applicator node, they are not re-hooked up to each other,
    /// only one instance of the property applicator node is created, and applied to as many of the new nodes as possible.
    /// </summary>    
    public class AddLinerBCAction : UndoableAction
    {
        RS3.RS3Project _project;

        private List<GeometryNode> _parentNodes;

        private IList<EntityPiece> geometry;

        private LinerBCData _appliedProperty;

        private LORRAVIA.BoundaryApplicationDuration _duration;

        private PropertyApplicatorNode _newNode;

        private BCConflictSolver bc_solver;


        /// <summary>
        /// Construction
        /// </summary>
        /// <param name="project"></param>
        /// <param name="parentNodes">Parent Nodes to apply property to</param>
        /// <param name="geometry_"></param>
        /// <param name="appliedProperty">Property to be applied</param>
        /// <param name="duration"></param>
        public AddLinerBCAction(ICAD3DProject project, IEnumerable<GeometryNode> parentNodes, IList<EntityPiece> geometry_, LinerBCData appliedProperty, LORRAVIA.BoundaryApplicationDuration duration)
            : base("Add Liner BC")
        {
            _project = project as RS3Project;
            _parentNodes = new List<GeometryNode>(parentNodes);
            geometry = geometry_;
            _appliedProperty = appliedProperty;
            _duration = duration;

            _newNode = null;

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);

        }

        /// <summary>
        /// Does all steps necessary to apply a property to an operation. 
        /// </summary>
        /// <returns>true if successful, false otherwise</returns>
        public override bool Do()
        {
            bool success = false;

            Log = "";

            if (_newNode == null)
            {
                try
                {
                    // First throws when the library has no property with the applied ID, and the
                    // empty catch then leaves _newNode null, so the failure message is logged
                    // instead.
                    LORRAVIA.LinerBCData appliedProperty = _project.PropertyLibrary.First(i => _appliedProperty.ID == i.ID) as LORRAVIA.LinerBCData;

                    _newNode = _project.GeomGraph.addLinerBC(_parentNodes, geometry,appliedProperty,_duration);

                    // Conflicts with other liner boundary conditions are resolved right after the
                    // node is added, and the solver is kept so Undo can reverse that work.
                    bc_solver = new BCConflictSolver(_project, _newNode, typeof(LinerBCGeometryNode), _appliedProperty);
                    bc_solver.ResolveConflictsIfAny();
                    if (bc_solver.Log != null)
                    {
                        Log += bc_solver.Log + Environment.NewLine;
                    }
                }
                catch (Exception)
                {
                }

                if (_newNode == null)
                {
                    Log = "Failed to apply " + _appliedProperty.Name + " on\n";
                    foreach (GeometryNode node in _parentNodes)
                    {
                        Log += "\t" + node.Name;
                    }
                }
                else
                {

                    success = true;
                }
            }
            else
            {
                // A redo re-adds the same applicator node, then replays the kept conflict
                // solver's changes.
                success = _project.GeomGraph.addExistingNode(_newNode);
                success &= bc_solver.RedoConflictSolving();
                if (!success)
                {
                    Log = "Failed to apply " + _appliedProperty.Name + " on\n";
                    foreach (GeometryNode node in _parentNodes)
                    {
                        Log += "\t" + node.Name;
                    }
                }
            }
         
            return success;
        }

        /// <summary>
        /// Undoes all steps necessary to revert a property applied to operation nodes,
        /// by removing all property algorithm nodes and setting them to not visible and not selectable.
        /// </summary>
        /// <returns>true if successful, false otherwise</returns>
        public override bool Undo()
        {
            Log = "";

            // The single & runs both steps even when the first fails; this assumes the first Do
            // succeeded, since bc_solver is otherwise null.
            bool success = _project.GeomGraph.removeSubTreeFromGraph(_newNode) & bc_solver.UndoConflictSolving();

            if (!success)
            {
                Log = "Failed to remove " + _newNode.Name;
            }

            return success;
        }
    }
    
}
