/*
 * Undoable action that applies one transformation to a list of nodes in two ways. Nodes
 * implementing IApplyTransformation get the transformation added to themselves and rebuild their
 * entities, and any supplied views are then signalled. All other nodes go into a
 * TransformationNode in the graph, built on the first Do and re-added on redo. Undo removes that
 * node, pops the self-applied transformation, rebuilds the entities, signals the views again and
 * makes every listed node visible.
 */
using System.Collections.Generic;
using System.Linq;
using EntityOperators;

namespace LORRAVIA
{
    public class TransformGeomAction : UndoableAction
    {
        private CAD3DGraph _graph;
        private devDept.Geometry.Transformation _transformation;
        private IList<ObservableIndexedGeometryNode> _toTransform;
        private TransformationParameters _params;

        private TransformationNode _newNode;

        private IEnumerable<IApplyTransformationView> _viewsToUpdate;

        /// <summary>
        /// Transforms the listed nodes; the given views are told after each change.
        /// </summary>
        public TransformGeomAction(CAD3DGraph graph, devDept.Geometry.Transformation transformation, IList<ObservableIndexedGeometryNode> toTransform,
            TransformationParameters parameters, IEnumerable<IApplyTransformationView> viewsToUpdate = null) :
            base("Transform " + (toTransform.Count == 1 ? toTransform[0].Node.Name : toTransform.Count.ToString() + " pieces"))
        {
            _graph = graph;
            _transformation = transformation;
            _toTransform = toTransform;
            _params = parameters;
            _viewsToUpdate = viewsToUpdate;
            graph.SetAffectsFlagsForCommonActions(this);
        }

        public override bool Do()
        {
            bool success = false;

            // Self-transforming nodes are handled here on every Do, including redo, before the
            // graph node is created or re-added.
            var toTransformAsGeometryNode = _toTransform.Where(ign => ign.Node is IApplyTransformation).Select(ign => ign.Node);
            
            foreach(var item in toTransformAsGeometryNode.Cast<IApplyTransformation>()) {
                item.AddTransformation(_transformation);
                item.ReconstructEntities();
            }
            
            if (_viewsToUpdate != null)
            {
                foreach (var view in _viewsToUpdate)
                {
                    view.SignalTransformation();
                }
            }
            
            Log = "";
            if (_newNode == null)
            {
                // Only nodes that cannot transform themselves go to the graph. For example, with
                // three listed nodes of which one implements IApplyTransformation, the
                // TransformationNode gets two inputs.
                var geometryNodesToTransform = _toTransform.Select(ni => ni.Node)
                                                            .Where(node => !(node is IApplyTransformation))
                                                           .ToList();
                _newNode = _graph.addTransformation(geometryNodesToTransform, _transformation, _params);
                if (_newNode == null)
                {
                    // The count in this message covers all listed nodes, not only those sent to
                    // the graph.
                    Log = "Failed to transform " + _toTransform.Count + " objects";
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

            if (success)
            {
                // Self-transformed nodes stay visible because they carry the change; the others
                // are hidden behind the new node.
                foreach (var node in _toTransform)
                {
                    if (node.Node is IApplyTransformation) {
                        node.Node.IsVisibleOverride = true;
                    }
                    else
                    {
                        node.Node.IsVisibleOverride = false;
                    }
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

            // RemoveTransformation runs once per self-transforming node, matching the single
            // AddTransformation in Do. This step runs even if removing the graph node failed.
            foreach(var item in _toTransform.Where(ign => ign.Node is IApplyTransformation).Select(ign => ign.Node).Cast<IApplyTransformation>()) {
                item.RemoveTransformation();
                item.ReconstructEntities();
            }
            
             if (_viewsToUpdate != null)
            {
                foreach (var view in _viewsToUpdate)
                {
                    view.SignalTransformation();
                }
            }

            // Every listed node is shown again, including the ones that were never hidden.
            foreach (var node in _toTransform)
            {
                node.Node.IsVisibleOverride = true;
            }

            return success;
        }
    }
}
