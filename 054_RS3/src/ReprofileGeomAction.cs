using System.Linq;
using LORRAVIA;
using devDept.Eyeshot.Entities;

namespace RS3
{
    public class ReprofileGeomAction : UndoableAction
    {
        private CAD3DGraph _graph;
        private ReprofileNode _newNode;
        private GeometryNode _parent;
        private Solid _reprofile;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="parent"></param>
        /// <param name="reprofile">Eyeshot solid entity from which to read reprofile geometry.</param>
        public ReprofileGeomAction(CAD3DGraph graph, GeometryNode parent, Solid reprofile)
            : base("Reprofile " + parent.Name)
        {
            _graph = graph;
            _newNode = null;
            _parent = parent;
            _reprofile = reprofile;

            Affects.Add("Mesh", false);
            Affects.Add("Results", false);
        }

        /// <summary>
        /// Adds the reprofile node to the graph. 
        /// </summary>
        /// <returns>true if successful, false otherwise</returns>
        public override bool Do()
        {

            bool success = false;

            Log = "";

            // As for paths, the node is created only once; later calls re-insert that same
            // reprofile node.
            if (_newNode == null)
            {
                _newNode = _graph.addReprofile(_parent, _reprofile);

                if (_newNode == null)
                {
                    Log = "Failed to path between\n";
                }
                else
                {
                    success = true;
                }
            }
            else
            {
                success = _graph.addExistingNode(_newNode);

                if (!success)
                {
                    Log = "Failed to add " + _newNode.Name;
                }
            }

            return success;
        }

        /// <summary>
        /// Removes the reprofile node from the graph.
        /// </summary>
        /// <returns>true if successful, false otherwise</returns>
        public override bool Undo()
        {
            Log = "";

            // The whole subtree under the reprofile node is removed; this assumes Do has succeeded
            // once.
            bool success = _graph.removeSubTreeFromGraph(_newNode);

            if (!success)
            {
                Log = "Failed to remove " + _newNode.Name;
            }

            return success;
        }
    }
}
