/*
 * Undoable actions that partition the external geometry, plus one that reverses a partition.
 * PartitionExternalAction and its three subclasses differ only in which graph method addNode
 * calls; each first sizes the partition space from the bounding box of the external mesh vertices.
 * Do builds the operation once and re-adds the kept node on redo, hiding the operation's geometry
 * parents after success. UnPartitionExternalAction removes or restores the single
 * external-modifier operation under the external node and toggles the visibility of geometry
 * parents outside that subtree.
 */
using static CM2Util.VolumeSkin;
using System;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot;

namespace LORRAVIA
{
    public class PartitionExternalAction : ExternalProcessingAction
    {
        /// <summary>
        /// Optional node sets passed unchanged to the graph's divide methods; null is accepted and
        /// forwarded as is.
        /// </summary>
        protected System.Collections.Generic.IEnumerable<IGraphGeometryNode> _inactvExps;
        protected System.Collections.Generic.IEnumerable<IGraphGeometryNode> _inactvSpls;

        public PartitionExternalAction(CAD3DGraph graph, 
            System.Collections.Generic.IEnumerable<IGraphGeometryNode> inactv_exps = null, 
            System.Collections.Generic.IEnumerable<IGraphGeometryNode> inactv_spls = null) 
            : base("Divide All Geometry", graph)
        {
            this._inactvExps = inactv_exps;
            this._inactvSpls = inactv_spls;
            // Null-conditional, so a null graph passes construction and only shows up when Do
            // fails with the settings message.
            _graph?.SetAffectsFlagsForCommonActions(this);
        }

        /// <summary>
        /// Repeats the base Do, but also computes the partition-space size before addNode; redo
        /// takes the else branch and skips the sizing.
        /// </summary>
        public override bool Do()
        {
            var args = GeomArgs;
            var graph = _graph;
            if (args == null || graph == null)
            {
                Log = "Unable to find graph or partition settings";
                return false;
            }

            var success = false;

            if (_op == null)
            {
                // Example: bounding box corners (0,0,0) and (3,4,0) give a SizeOfPartitionSpace of
                // 5, the box diagonal; if either corner is null the size is 0.0.
                var extPts = _graph?.External?.Sub?.Mesh?.Vs;
                if (extPts != null)
                {
                    Utility.BoundingBox(extPts, out var min, out var max);
                    GeomArgs.SizeOfPartitionSpace = min != null && max != null ? Math.Abs(min.DistanceTo(max)) : 0.0;
                }

                success = addNode();

                if (success)
                {
                    TryDetachProps();
                }

                if (Worker?.Result is AsyncActionArg args2)
                {
                    args2.ExitState = success ? ExitState.Completed : args2.ExitState;
                }
            }
            else
            {
                // Redo re-adds the operation node built on the first run instead of partitioning
                // again.
                success = RFCBackgroundWorker.RunOnGUIIfPossible(() => _op != null  && graph.addExistingNode(_op), Worker);
            }

            Log = "";

            if (success)
            {
                RFCBackgroundWorker.RunOnGUIIfPossible(() =>
                {
                    // Hides every geometry parent of the operation; a null Parents list means
                    // there is nothing to hide.
                    if (_op.Parents == null) return;

                    foreach (var n in _op.Parents.OfType<GeometryNode>())
                        n.IsVisibleOverride = false;
                }, Worker);
            }
            else
            {
                var worker = Worker;
                string log = (worker?.Result as AsyncActionArg)?.Msg;
                Log = string.IsNullOrEmpty(log) ? "Failed to process external" : log;
            }

            return success;
        }

        /// <summary>
        /// updateGeomArgs recomputes the size right before the graph call; a null return from the
        /// graph means failure.
        /// </summary>
        protected override bool addNode() 
        {
            updateGeomArgs();
            _op = _graph?.addDivideAll(_inactvExps, _inactvSpls, GeomArgs, Worker);
            return _op != null;
        }

        /// <summary>
        /// Virtual, so subclasses can change how the settings are prepared; it does nothing when
        /// there are no mesh vertices or no GeomArgs.
        /// </summary>
        protected virtual void updateGeomArgs()
        {
            var extPts = _graph?.External?.Sub?.Mesh?.Vs;
            if (extPts != null && GeomArgs != null)
            {
                Utility.BoundingBox(extPts, out var min, out var max);
                GeomArgs.SizeOfPartitionSpace = min != null && max != null ? Math.Abs(min.DistanceTo(max)) : 0.0;
            }
        }
    }

    public class PartitionExternalByStrataAction : PartitionExternalAction
    {
        public PartitionExternalByStrataAction(CAD3DGraph graph,
            System.Collections.Generic.IEnumerable<IGraphGeometryNode> inactv_exps = null,
            System.Collections.Generic.IEnumerable<IGraphGeometryNode> inactv_spls = null) : base(graph, inactv_exps, inactv_spls)
        {
        }

        protected override bool addNode()
        {
            updateGeomArgs();
            // Differs from the base only in calling addDivideByStrataBoundary; sizing and the redo
            // path are inherited.
            _op = _graph?.addDivideByStrataBoundary(_inactvExps, _inactvSpls, GeomArgs, Worker);
            return _op != null;
        }
    }

    public class FacePreservingPartitionExternalAction : PartitionExternalAction
    {
        public FacePreservingPartitionExternalAction(CAD3DGraph graph,
            System.Collections.Generic.IEnumerable<IGraphGeometryNode> inactv_exps = null,
           System.Collections.Generic.IEnumerable<IGraphGeometryNode> inactv_spls = null) : base(graph, inactv_exps, inactv_spls)
        {
        }

        protected override bool addNode()
        {
            updateGeomArgs();
            _op = _graph?.addFacePreservingDivideAll(_inactvExps, _inactvSpls, GeomArgs, Worker);
            return _op != null;
        }
    }

    public class PartitionVirtualExternalAction : PartitionExternalAction
    {
        public PartitionVirtualExternalAction(CAD3DGraph graph, 
            System.Collections.Generic.IEnumerable<IGraphGeometryNode> inactv_exps = null, 
            System.Collections.Generic.IEnumerable<IGraphGeometryNode> inactv_spls = null) : base(graph, inactv_exps, inactv_spls)
        {
        }

        protected override bool addNode()
        {
            updateGeomArgs();
            // Calls addExternalLessDivideAll; the size is still taken from the external mesh when
            // one exists and is otherwise left as it was.
            _op = _graph?.addExternalLessDivideAll(_inactvExps, _inactvSpls, GeomArgs, Worker);
            return _op != null;
        }
    }

    public class UnPartitionExternalAction : UndoableAction
    {
        protected CAD3DGraph _graph;

        public UnPartitionExternalAction(CAD3DGraph graph) : base("Remove External pieces")
        {
            _graph = graph;
            // The subtree is captured once here, so Do and Undo act on the same operation node; if
            // it is null, both fail.
            this.SubtreeUnderExternal = GetSubTreeUnderExternal(_graph);
            graph.SetAffectsFlagsForCommonActions(this);
        }

        public override bool Do()
        {
            Log = "";

            // Fails when there is no single external-modifier subtree, when the graph is null, or
            // when the graph refuses the removal.
            if(this.SubtreeUnderExternal == null || _graph?.removeSubTreeFromGraph(this.SubtreeUnderExternal) != true)
            {
                Log = "Failed to remove External pieces";
                return false;
            }

            // Shows the geometry parents that feed the removed subtree from outside it.
            var prts = GetParentsOfSubtree(this.SubtreeUnderExternal);
            if (prts == null)
            {
                Log = "Failed to get the parents of the subtree";
                return false;
            }

            foreach (var p in prts)
            {
                p.IsVisibleOverride = true;
            }
            _graph.suggestZoomFit();

            _graph.SetIsExternalDivided();

            // Post-processing covers only the subtree root's direct children, with geometry nodes
            // and load operations handled separately.
            var geoms = this.SubtreeUnderExternal.Children.OfType<GeometryNode>().ToList();
            _graph.PostProcessNodesDeleted(geoms);

            var loadOps = this.SubtreeUnderExternal.Children.OfType<LoadOperationNode>().ToList();
            _graph.PostProcessLoadOperationNodesDeleted(loadOps);

            return true;
        }

        public override bool Undo()
        {
            Log = "";

            if (this.SubtreeUnderExternal == null || _graph == null || !_graph.addExistingNode(this.SubtreeUnderExternal))
            {
                Log = "Failed to add External pieces";
                return false;
            }

            var prts = GetParentsOfSubtree(this.SubtreeUnderExternal);
            if (prts == null)
            {
                Log = "Failed to get the parents of the subtree";
                return false;
            }

            foreach (var p in prts)
                p.IsVisibleOverride = false;
            _graph.suggestZoomFit();

            _graph.SetIsExternalDivided();

            return true;
        }

        public static OperationNode GetSubTreeUnderExternal(CAD3DGraph graph)
        {
            // Returns a node only when exactly one child of the external implements
            // IExternalModifier; two such children give null, as does a single match that is not
            // an OperationNode.
            var exts = graph?.External?.Children?.Where(on => on is IExternalModifier);
            return (exts == null || exts.Count() != 1) ? null : exts.First() as OperationNode;
        }

        public static System.Collections.Generic.HashSet<GeometryNode> GetParentsOfSubtree(OperationNode sub_tree_under_external)
        {
            if(sub_tree_under_external == null)
            {
                return null;
            }

            var prts = new System.Collections.Generic.HashSet<GeometryNode>();

            // Gathers every node of the subtree into a map, so parents inside the subtree can be
            // excluded.
            IDNodeMap subtree = new IDNodeMap();
            sub_tree_under_external.collectSubtree(subtree);

            var treeNdsWithPrts = subtree.Where(n => n.Value is OperationNode && n.Value.Parents != null);
            foreach (var n in treeNdsWithPrts)
            {
                foreach (var p in n.Value.Parents.OfType<GeometryNode>())
                {
                    // Only parents outside the subtree are kept; a parent shared by several
                    // operations is added once.
                    if (!subtree.Contains(p) && !prts.Contains(p))
                    {
                        prts.Add(p);
                    }
                }
            }
            return prts;
        }

        public OperationNode SubtreeUnderExternal { get; private set; }
    }

    public class RetriangulateExternalAction : ExternalProcessingAction
    {
        protected System.Collections.Generic.IEnumerable<GeometryNode> _regionOfInterest;
        /// <summary>
        /// Keeps the region of interest for addNode; unlike the partition actions, it does not
        /// compute SizeOfPartitionSpace before calling the graph.
        /// </summary>
        public RetriangulateExternalAction(CAD3DGraph graph, System.Collections.Generic.IEnumerable<GeometryNode> roi) : base("Re-triangulate external pieces", graph) {
            this._regionOfInterest = roi;
            _graph?.SetAffectsFlagsForCommonActions(this);
        }
        protected override bool addNode()
        {
            // Builds a retriangulate operation over the region with the shared GeomArgs; the base
            // Do handles redo and visibility.
            _op = _graph?.addRetriangulate(_regionOfInterest, GeomArgs, Worker);
            return _op != null;
        }
    }
}
