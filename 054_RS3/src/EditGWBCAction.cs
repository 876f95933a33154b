using System;
using System.Linq;

namespace RS3
{
    public class EditGWBCAction : LORRAVIA.UndoableAction
    {
        RS3Project _project;
        LORRAVIA.GeometryNode _parentNode;

        LORRAVIA.GWBCData _newGWBC;
        LORRAVIA.GWBCData _oldGWBC;
        LORRAVIA.BoundaryApplicationDuration _newDuration;
        LORRAVIA.BoundaryApplicationDuration _oldDuration;
        BCConflictSolver bc_solver;

        public EditGWBCAction(RS3Project proj, LORRAVIA.GeometryNode parent, LORRAVIA.GWBCData oldDC, LORRAVIA.GWBCData newDC, 
            LORRAVIA.BoundaryApplicationDuration oldDuration, LORRAVIA.BoundaryApplicationDuration newDuration) : base("Edit GWBC")
        {
            //The Geometry works the same way as boundary conditions do, hover before the parent geometry is no
            //longer valid so we need a pointer to the parent geometry so we can reapply the new GWBC to the geometry
            //after we've changed it
            _project = proj;
            _parentNode = parent;
            _newGWBC = newDC;
            _oldGWBC = oldDC;
            _newDuration = newDuration;
            _oldDuration = oldDuration;
            // The solver is built from the applicator's property at construction time, which is
            // before any edit.
            bc_solver = new BCConflictSolver(_project, _parentNode.ParentOperation as LORRAVIA.PropertyApplicatorNode, typeof(GWBCGeometryNode), (_parentNode.ParentOperation as LORRAVIA.PropertyApplicatorNode).AppliedProperty);

            Affects.Add("Mesh", false);
            Affects.Add("Results", true);/* a boolean should indiciate if stage re-running is needed. For example, if we're just
            *changes diffusivity, we don't need to re-run the analysis at different stages*/
        }

        public override bool Do()
        {
            Log = "";
            // Both the new and the old data are looked up again in the library by ID, so the
            // library instance is applied; a missing ID makes First throw.
            LORRAVIA.GWBCData newData = _project.PropertyLibrary.First(i => i.ID == _newGWBC.ID) as LORRAVIA.GWBCData;
            // For NELUMP the node's staged property is left as it is, but the applicator is still
            // updated.
            if (newData.type != LORRAVIA.GWBCType.None) // if we're  not deleting removing, then reapply to the parent graph node
            {
                _parentNode.ApplyPropertyForStages(newData, _newDuration.InstallationStage, _newDuration.RemovalStage);
            }

            (_parentNode.ParentOperation as LORRAVIA.PropertyApplicatorNode).AppliedProperty = newData;
            (_parentNode.ParentOperation as LORRAVIA.PropertyApplicatorNode).Duration = _newDuration;
            // The duration must be set on the solver before resolving, so conflicts are judged
            // over the new stages.
            bc_solver.UpdateDuration(_newDuration);

            bc_solver.ResolveConflictsIfAny();
            if (bc_solver.Log != null)
            {
                Log = Log + bc_solver.Log + Environment.NewLine;
            }
            return true;
        }

        public override bool Undo()
        {
            LORRAVIA.GWBCData newData = _project.PropertyLibrary.First(i => i.ID == _oldGWBC.ID) as LORRAVIA.GWBCData;
            if (newData.type != LORRAVIA.GWBCType.None) // if we're  not deleting removing, then reapply to the parent graph node
            {
                _parentNode.ApplyPropertyForStages(newData, _oldDuration.InstallationStage, _oldDuration.RemovalStage);
            }
            (_parentNode.ParentOperation as LORRAVIA.PropertyApplicatorNode).AppliedProperty = newData;
            (_parentNode.ParentOperation as LORRAVIA.PropertyApplicatorNode).Duration = _oldDuration;
            // The applicator and staged property are restored first, then the solver reverses its
            // conflict changes.
            bc_solver.UndoConflictSolving();

            return true;
        }
    }
}
