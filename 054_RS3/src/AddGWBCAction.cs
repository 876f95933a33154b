/*
 * Adds a groundwater boundary condition as an undoable action. The first Do looks up the library
 * copy of the chosen property by ID. It then attaches a new applicator node over the given parent
 * nodes and geometry, and lets a BCConflictSolver settle clashes with existing conditions of the
 * same geometry type. Later Do calls re-insert that same node and replay the solver. Undo removes
 * the node's subtree and reverses the solver, so it needs a prior successful Do.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace RS3
{
    public class AddGWBCAction : LORRAVIA.UndoableAction
    {
        RS3Project _project;
        List<LORRAVIA.GeometryNode> _parentNodes;
        IList<LORRAVIA.EntityPiece> geometry;
        LORRAVIA.GWBCData _appliedProperty;
        LORRAVIA.BoundaryApplicationDuration _duration;
        LORRAVIA.PropertyApplicatorNode _newNode;
        BCConflictSolver bc_solver;

        public AddGWBCAction(RS3Project project, IEnumerable<LORRAVIA.GeometryNode> parentNodes, IList<LORRAVIA.EntityPiece> geometry_, LORRAVIA.GWBCData appliedProperty, LORRAVIA.BoundaryApplicationDuration duration) : base("Add GWBC")
        {
            _project = project;
            _parentNodes = new List<LORRAVIA.GeometryNode>(parentNodes);
            geometry = geometry_;
            _appliedProperty = appliedProperty;
            _duration = duration;

            // A null _newNode means Do has not yet built the node; Do checks it to choose between
            // first-time creation and redo.
            _newNode = null;
            bc_solver = null;

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);
        }

        public override bool Do()
        {
            bool success = false;
            Log = "";

            if (_newNode == null)
            {
                try
                {
                    // First throws when no library entry shares the ID; the empty catch then
                    // leaves _newNode null, and the failure branch below reports it.
                    LORRAVIA.GWBCData libraryProperty = _project.PropertyLibrary.First(IsAppliedProperty) as LORRAVIA.GWBCData;
                    _newNode = _project.RS3ModelGraph.addGWBC(_parentNodes, geometry, libraryProperty, _duration);
                    bc_solver = new BCConflictSolver(_project, _newNode, typeof(GWBCGeometryNode), _appliedProperty);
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
                    // Parent names are appended with a tab each and no newline between them, so
                    // parents A and B give "Failed to apply X on\n\tA\tB".
                    Log = "Failed to apply " + _appliedProperty.Name + " on\n";
                    foreach (LORRAVIA.GeometryNode gn in _parentNodes)
                    {
                        Log += "\t" + gn.Name;
                    }
                }
                else
                {
                    success = true; // added both the mesh operation and the boundary conditions succesfully
                }
            }
            else
            {
                // Redo reattaches the node kept from the first run and replays the solver's
                // earlier changes instead of building new ones.
                success = _project.RS3ModelGraph.addExistingNode(_newNode);
                success &= bc_solver.RedoConflictSolving();

                if (!success)
                {
                    Log = "Failed to apply " + _appliedProperty.Name + " on\n";
                    foreach (LORRAVIA.GeometryNode gn in _parentNodes)
                    {
                        Log += "\t" + gn.Name;
                    }
                }
            }
            return success;
        }

        public override bool Undo()
        {
            Log = "";
            // The single & evaluates both calls even when graph removal fails, so conflict solving
            // is reversed either way.
            bool success = _project.RS3ModelGraph.removeSubTreeFromGraph(_newNode) & bc_solver.UndoConflictSolving();

            if (!success)
            {
                Log = "Failed to remove " + _newNode.Name;
            }

            return success;
        }

        bool IsAppliedProperty(LORRAVIA.PropertyData i)
        {
            return _appliedProperty.ID == i.ID;
        }
    }
}
