/*
 * Undoable move or reorientation of a planar query node. Callers set ContourPlaneMesh,
 * OrientationNew and LocationNew before the first Do. That Do saves the node's current plane and
 * builds the new one, and later Do and Undo calls reapply these two saved planes.
 */
using devDept.Eyeshot;
using devDept.Geometry;

using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// Undoable edit of a general contour plane
    /// </summary>
    public class ContourPlaneMeshEditAction : UndoableAction
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ContourPlaneMeshEditAction() : base("Edit General Contour Plane")
        {
            Affects.Add("Mesh", false);
            Affects.Add("Results", false);

            // Don't need a batch behavior
        }

        public PlaneQueryNode ContourPlaneMesh { get; set; }
        public PlanarDirection OrientationNew { get; set; }
        public Point3D LocationNew { get; set; }
        

        public bool HasExecuted { get; private set; }
        public Plane PlaneOld { get; private set; }
        public Plane PlaneNew { get; private set; }

        #region BasicUndoableActionHandler
        // This part is pretty cut and dry ...
        public override bool Do()
        {
            if(!HasExecuted)
            {
                // Captured only until the first successful run, so a redo reuses the same planes
                // even if the input properties change afterwards.
                PlaneOld = ContourPlaneMesh.Plane;
                PlaneNew = new Plane(LocationNew, OrientationNew.getNormal());                
            }
            var done = updateWithPlane(PlaneNew);
            if (done) { HasExecuted = true; }
            return done;
        }
        public override bool Undo()
        {            
            return updateWithPlane(PlaneOld);
        }
        #endregion

        private bool updateWithPlane(Plane plane)
        {
            bool done = false;
            // A null plane, such as Undo before any Do, leaves the node untouched and reports
            // failure.
            if (plane != null)
            {
                ContourPlaneMesh.SetPlane(plane, true);                                    
                // The recompute comes after SetPlane so that it uses the new plane.
                ContourPlaneMesh.ForceRecompute();                

                done = true;
            }
            return done;
        }
    }
}
