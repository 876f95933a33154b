using System.Linq;
using LORRAVIA;
using devDept.Eyeshot.Entities;

namespace RS3
{
    public class PathGeomAction : UndoableAction
    {
        private CAD3DGraph _graph;
        private LinearPath _path;
        private LORRAVIA.PathNode _newNode;
        private GeometryNode _parent;
        private string _name;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="parent"></param>
        /// <param name="path">Eyeshot path entity from which to read geometry.</param>
        /// <param name="name"></param>
        public PathGeomAction(CAD3DGraph graph, GeometryNode parent, LinearPath path, string name)
            : base("Derive Path from " + parent.Name)
        {
            _graph = graph;
            _path = path;
            _newNode = null;
            _parent = parent;
            _name = name;

            Affects.Add("Mesh", false);
            Affects.Add("Results", false);
        }

        /// <summary>
        /// Adds the derived path node to the graph. 
        /// </summary>
        /// <returns>true if successful, false otherwise</returns>
        public override bool Do()
        {

            bool success = false;

            Log = "";

            // The first Do builds the node from the Eyeshot path; a redo re-adds that same node,
            // so the undo history keeps pointing at the same object.
            if (_newNode == null)
            {
                _newNode = _graph.addPath(_parent, _path, _name);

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
        /// Removes the derived path node from the graph.
        /// </summary>
        /// <returns>true if successful, false otherwise</returns>
        public override bool Undo()
        {
            Log = "";

            // Removes the whole subtree under the path node; this assumes Do has succeeded once,
            // since _newNode is otherwise null.
            bool success = _graph.removeSubTreeFromGraph(_newNode);

            if (!success)
            {
                Log = "Failed to remove " + _newNode.Name;
            }

            return success;
        }
    }
}
