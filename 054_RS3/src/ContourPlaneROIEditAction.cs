/*
 * Undoable edit of a contour plane node's definition: its fixed plane definition, its value on the
 * non-fixed axis and its attached stress grid UID. Callers set ContourPlaneROI and DataNew. The
 * first Do snapshots the current values into DataOld. Do and Undo then write DataNew or DataOld
 * into the node's PlaneData and recompute it.
 */
using System.Windows.Media.Media3D;

using devDept.Eyeshot;
using devDept.Geometry;

using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// Undoable edit of a sweeping contour plane
    /// </summary>
    public class ContourPlaneROIEditAction : UndoableAction
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ContourPlaneROIEditAction() : base("Edit Sweeping Contour Plane")
        {
            Affects.Add("Mesh", false);
            Affects.Add("Results", false);
            // Don't need a batch behavior
        }

        public ContourPlaneNode ContourPlaneROI { get; set; }
        public ContourPlaneNodeData DataNew { get; set; }
        
        public bool HasExecuted { get; private set; }
        public ContourPlaneNodeData DataOld { get; private set; }
        
        #region BasicUndoableActionHandler
        // This part is pretty cut and dry ...
        public override bool Do()
        {
            if (!HasExecuted)
            {
                // A new object is built from the three current values, so the snapshot does not
                // change when PlaneData is later edited in place.
                DataOld = new ContourPlaneNodeData(ContourPlaneROI.PlaneData.FixedPlaneDefinition, 
                                                   ContourPlaneROI.PlaneData.NonFixedAxisValue, 
                                                   ContourPlaneROI.PlaneData.AttachedStressGridNodeUID);
            }
            // DataNew is the caller's object and is read again on every redo.
            var done = updateWithData(DataNew);
            if (done) { HasExecuted = true; }
            return done;
        }
        public override bool Undo()
        {            
            return updateWithData(DataOld);
        }
        #endregion

        private bool updateWithData(ContourPlaneNodeData data)
        {
            bool done = false;
            // Null data, such as Undo before any successful Do, changes nothing and returns false.
            if (data != null)
            {
                // Values are invalidated before the fields change, and the node recomputes only
                // after all three fields are set.
                ContourPlaneROI.InvalidateValues();

                ContourPlaneROI.PlaneData.AttachedStressGridNodeUID = data.AttachedStressGridNodeUID;
                ContourPlaneROI.PlaneData.FixedPlaneDefinition = data.FixedPlaneDefinition;
                ContourPlaneROI.PlaneData.NonFixedAxisValue = data.NonFixedAxisValue;

                ContourPlaneROI.ForceRecompute();

                done = true;
            }
            return done;
        }
    }
}
