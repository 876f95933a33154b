/*
 * Upsamples the triangles of every selected node that has an input mesh and adds each result as a
 * new node, named after its source with " up sampled". All additions form one undoable action.
 */
using devDept.Eyeshot.Entities;





using Tri = EntityOperators.MeshUtility.Tri;

namespace LORRAVIA
{
    public class UpSamplingUIC : UICommandList.WithSelectionUIC, ICommandLineUIC
    {
        public UpSamplingUIC(Workspace context) : base(context, "UpSamplingUIC", -1)
        { }


        public override void Execute(object parameter)
        {
            var mUndoableActions = new System.Collections.Generic.List<UndoableAction>();
            // These buffers and the vertex map are passed by ref and reused for every node.
            System.Collections.Generic.List<devDept.Geometry.IndexTriangle> new_tris = default;
            System.Collections.Generic.List<devDept.Geometry.Point3D> new_ipts = default;
            int[] vertexMap = default;
            foreach (var kv in UID2GN)
            {
                var om = kv.Value?.Sub?.Mesh?.Input;
                // Nodes without an input mesh are skipped.
                if (om == null) continue;
                if (Tri.UpSample(om.Triangles,
                        om.Vertices,
                        ref new_tris,
                        ref new_ipts, ref vertexMap))
                {
                    mUndoableActions.Add(new AddPrimitiveGeomAction(GeomGraph, kv.Value.Name + " up sampled",
                        null, new Mesh(new_ipts, new_tris), "Geology"));
                }
            }

            // The composite action is issued even when the list is empty. It runs only if the
            // project is a Project with an undo/redo manager.
            var action =
                new MultipleUndoableActions("Up sample surface triangles", mUndoableActions);
            (ICADProj as Project)?.UndoRedoManager?.DoAction(action);


        }
    }
}
