/*
 * Undoable action for deleting the mesh. Do records the graph's surface mesh when one exists; both
 * Do and Undo clear the log and report success.
 */
using LORRAVIA;

namespace Examine3
{
    public class DeleteMeshAction : UndoableAction
    {
        private Examine3Project _proj;
        private Examine3ModelGraph _graph;
        private Examine3Mesh _oldSurfaceMesh;

        public DeleteMeshAction(Examine3Project proj)
            : base("Delete Mesh")
        {
            _proj = proj;
            // The graph is looked up once, so Do works with the graph the project had when the
            // action was built.
            _graph = proj.Examine3ModelGraph;
            Affects.Add("Mesh", true);
            Affects.Add("Results", true);
        }

        public override bool Do()
        {
            bool result = true;
            Log = "";

            // The mesh is read only when the graph reports that one exists, so _oldSurfaceMesh
            // stays unset when there is no mesh.
            if (_graph.DoesMeshExist)
            {
                _oldSurfaceMesh = _graph.SurfaceMesh;
            }
            // only one mesh object is supported which is located in the graph.

            return result;
        }

        public override bool Undo()
        {
            bool result = true;
            Log = "";
            return result;
        }
    }
}
