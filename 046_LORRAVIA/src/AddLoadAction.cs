/*
 * Undoable action that adds a load operation node to the graph and can replace an existing load at
 * the same time. The first Do asks the graph to build the node through AddLoad and registers its
 * LoadConditions with the project. Later Do calls, used as redo, put that same node back through
 * ReinstallPrevLoad instead of building a new one. RemovePrevLoad and ReinstallPrevLoad mirror
 * each other. They take a load out of, or put it back into, the graph, the Magnitudes table, the
 * project's property data and its hidden parent geometry, and then recompute scale factors. Undo
 * removes the new load and reinstalls the replaced one, so a replacement behaves as one swap.
 */
using System.Collections.Generic;

namespace LORRAVIA
{
    public class AddLoadAction : UndoableAction
    {
        /// <summary>
        /// When _imprint_operand0 is set, Do rewrites geom_node_ids in these parameters.
        /// </summary>
        private BCApplicationWizardParameters _params;

        private GeometryNode _imprint_operand;
        private List<GeometryNode> _imprint_operand0;

        /// <summary>
        /// Existing load that Do removes and Undo restores. It is null when the action only adds.
        /// </summary>
        private LoadOperationNode _replacement_node;

        private CAD3DProject _project;
        private CAD3DGraph _graph;
        private List<GeometryNode> _parentNodes;
        private IList<EntityPiece> _faces;
        private IList<EntityPiece> _edges;
        private IList<EntityPiece> _vertices;
        private LoadConditions _appliedProperty;
        private BoundaryApplicationDuration _duration;

        /// <summary>
        /// Stays null until the first successful Do. After that, Do takes the redo path.
        /// </summary>
        private OperationNode _newNode;
        public OperationNode op_node => this._newNode;

        public AddLoadAction(CAD3DProject project, CAD3DGraph graph, IEnumerable<GeometryNode> parentNodes,
            IList<EntityPiece> faces, IList<EntityPiece> edges, IList<EntityPiece> vertices,
            LoadConditions appliedProperty, BoundaryApplicationDuration duration = null, 
            GeometryNode imprint_operand = null, List<GeometryNode> imprint_operand0 = null,
            BCApplicationWizardParameters params_ = null, LoadOperationNode replacement_node_ = null) : 
             base("Add Load")
        {
            this._params = params_;
            this._imprint_operand = imprint_operand;
            this._imprint_operand0 = imprint_operand0;
            this._replacement_node = replacement_node_;
            this._project = project;
            this._graph = graph;
            this._parentNodes = new List<GeometryNode>(parentNodes);
            this._faces = faces;
            this._edges = edges;
            this._vertices = vertices;
            this._appliedProperty = appliedProperty;
            // A null duration means the load applies to all stages.
            if (duration == null) this._duration = BoundaryApplicationDuration.AllStages; else this._duration = duration;
            this._newNode = null;

            // Mesh is flagged only when an imprint operand is given. Results is always flagged.
            this.Affects.Add("Mesh", this._imprint_operand != null);
            this.Affects.Add("Results", true);
        }

        /// <summary>
        /// Takes a load out of the graph: each load geometry child is told to remove itself, then
        /// the magnitude entry, the subtree, the project property data and any hidden parents are
        /// removed. Each later step is combined into res with &amp;=, so one failure makes the
        /// result false while the remaining steps still run.
        /// </summary>
        private bool RemovePrevLoad(LoadOperationNode old_load) {
            bool res = true;
            this.Log = "";
            
            // The foreach casts each child to LoadGeometryNode, so a child of any other type would
            // throw here.
            foreach (LoadGeometryNode geom_node in old_load.Children) {
                geom_node.Call("Remove");
            }

            this._graph.Magnitudes.Remove(old_load.UID);
            res = this._graph.removeSubTreeFromGraph(old_load);
            var propertyData = old_load.AppliedProperty as LoadConditions;
            if (propertyData != null)
            {
                res &= _project.RemovePropertyData(propertyData);
            }
            // Parents flagged hide_from_visibility_tree are removed along with the load.
            // ReinstallPrevLoad adds them back before the load itself.
            foreach (var parent in old_load.Parents)
            {
                if ((parent as GeometryNode)?.hide_from_visibility_tree ?? false)
                {
                    res &= _graph.removeSubTreeFromGraph(parent as GeometryNode);
                }
            }

            this._graph.computeScaleFactors(raise: true);

            return res;
        }

        /// <summary>
        /// Reverse of RemovePrevLoad: hidden parents are added back first, then the load node, then
        /// its property data. Its magnitude entry is then set from greatestMagnitude(true), and
        /// scale factors are recomputed.
        /// </summary>
        private bool ReinstallPrevLoad(LoadOperationNode old_load) {
            bool res = true;

            // Hidden parents go back before the load, so the parents are already in the graph when
            // the load is added.
            foreach (CAD3DNode parent in old_load.Parents) {
                if ((parent as GeometryNode)?.hide_from_visibility_tree ?? false)
                {
                    res &= this._graph.addExistingNode(parent);
                }
            }

            res &= this._graph.addExistingNode(old_load);

            LoadConditions propertyData = old_load.AppliedProperty as LoadConditions;
            if (propertyData != null)
            {
                res &= this._project.AddPropertyData(propertyData);
            }
            this._graph.Magnitudes[old_load.UID] = propertyData.greatestMagnitude(true);

            this._graph.computeScaleFactors(raise: true);

            return res;
        }

        public override bool Do() 
        {
            bool _bOk = true;
            this.Log = "";
            // The replaced load is taken out before the new one is built or reinstalled.
            if (this._replacement_node != null)
            {
                _bOk &= this.RemovePrevLoad(this._replacement_node);
            }

            // On the first Do the node is built. If that succeeds, its property data is registered
            // with the project.
            if (this._newNode == null) {
                this._newNode = this._graph.AddLoad(this._parentNodes, this._faces, this._edges, this._vertices, this._appliedProperty,
                    this._duration, this._imprint_operand, this._imprint_operand0,
                    this._params);
                if (this._newNode == null) {
                    _bOk = false;
                    this.Log = "Failed to apply " + this._appliedProperty.Name + " on\n";
                    foreach (GeometryNode n in this._parentNodes)
                    {
                        this.Log += "\t" + n.Name;
                    }
                } else {
                    this._project.AddPropertyData(this._appliedProperty);

                    // geom_node_ids is refilled with the UIDs of _imprint_operand0. An empty list
                    // stores only the not_direct_host marker: two operands give two UIDs, zero
                    // operands give [not_direct_host].
                    if (this._imprint_operand0 != null)
                    {
                        this._params.geom_node_ids.Clear();
                        foreach (GeometryNode geom_node in this._imprint_operand0)
                        {
                            this._params.geom_node_ids.Add(geom_node.UID);
                        }
                        if (this._imprint_operand0.Count == 0)
                        {
                            this._params.geom_node_ids.Add(BCApplicationWizardParameters.not_direct_host);
                        }
                    }
                }
            }
            else {
                // On redo, the node built earlier is added back rather than rebuilt, so the same
                // object and UID return to the graph.
                _bOk &= this.ReinstallPrevLoad(this._newNode as LoadOperationNode);
                if (!_bOk) {
                    this.Log = "Failed to apply " + this._appliedProperty.Name + " on\n";
                    foreach (GeometryNode n in this._parentNodes)
                    {
                        this.Log += "\t" + n.Name;
                    }
                }
            }

            return _bOk;
        }

        public override bool Undo()
        {
            bool _bOk = true;
            this.Log = "";
            // Undo runs in the reverse order of Do: the new load is removed first, then the
            // replaced load is reinstalled.
            if (this._newNode != null)
            {
                _bOk &= this.RemovePrevLoad(this._newNode as LoadOperationNode);
            }
            if (this._replacement_node != null)
            {
                _bOk &= this.ReinstallPrevLoad(this._replacement_node);
            }
            if (!_bOk)
                this.Log += " Failed to remove " + this._newNode.Name;
            return _bOk;
        }
    }
}
