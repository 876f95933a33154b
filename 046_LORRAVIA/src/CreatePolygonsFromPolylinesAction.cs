/*
 * Undoable action that turns a list of polyline nodes into a planar-polygon node in the graph. The
 * first Do creates the node and keeps it, and redo re-adds that same node. On success the source
 * polylines are hidden; Undo removes the node and shows them again.
 */
using System.Collections.Generic;
using Deswik.Duf;

namespace LORRAVIA
{
    public class CreatePolygonsFromPolylinesAction : UndoableAction
    {
        private CAD3DGraph _graph;
        private IList<ObservableIndexedGeometryNode> _polylines;
        private CreatePlanarPolygonNode _newNode;

        public CreatePolygonsFromPolylinesAction(CAD3DGraph graph, IList<ObservableIndexedGeometryNode> polylines) : base("Create Polygons")
        {
            _graph = graph;
            _polylines = polylines;
        }

        public override bool Do()
        {
            bool success = false;

            Log = ""; 
            if (_newNode == null)
            {
                // The number of existing planar geometry nodes becomes the new plan ID. For
                // example, with 3 planar nodes the new one gets ID 3.
                var newPlanID = _graph.getGeometryNodesPlanar().Count;
                _newNode = _graph.addCreatePolygons(_polylines, newPlanID);
                if (_newNode == null)
                {
                    Log = "Failed to convert any path into surface\n";
                    foreach (var item in _polylines)
                    {
                        Log += "\t" + item.Node.Name + "\n";
                    }
                }
                else
                {
                    // The node's Err text is passed on as the log even though the action
                    // succeeded.
                    Log = _newNode.Err;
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

            if (success)
            {
                foreach (var item in _polylines)
                {
                    item.Node.IsVisibleOverride = false;
                }
            }

            return success;
        }

        public override bool Undo()
        {
            bool success = false;

            Log = ""; 

            success = _graph.removeSubTreeFromGraph(_newNode);
            if (!success)
            {
                Log = "Failed to remove " + _newNode.Name;
            }

            // Polylines are unhidden even when removal fails.
            foreach (var item in _polylines)
            {
                item.Node.IsVisibleOverride = true;
            }

            return success;
        }
    }
}
