using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Undoable change of role for a set of nodes. It can also delete property applicators when
    /// mesh nodes become construction.
    /// </summary>
    public class ApplyRoleAction : UndoableAction
    {
        private ICAD3DProject _proj;

        private Stage _stage;
        private IList<CAD3DNode> _nodes;
        private string _role_to_apply;
        private bool _isRmDependents;

        private Dictionary<GeometryNode, string> _oldNodeRole;

        public ApplyRoleAction(ICAD3DProject project, Stage s, IList<CAD3DNode> nodes, string nodeRole) : base("Change Role to " + nodeRole)
        {
            _proj = project;

            _stage = s;
            _nodes = nodes;
            _role_to_apply = nodeRole;

            // This is true if any node is not construction, even though the name says all.
            var allAreMesh = _nodes.Any(m => m.Role != CAD3DGraph.CONSTRUCTION_ROLE);
            // Dependents are removed only when the new role is construction and at least one node
            // currently has another role.
            _isRmDependents = _role_to_apply == CAD3DGraph.CONSTRUCTION_ROLE && allAreMesh;

            // Turning any construction node into another role invalidates mesh and results.
            var anyIsConstruction = nodes.Any(n => n.Role == CAD3DGraph.CONSTRUCTION_ROLE);

            if (_role_to_apply != CAD3DGraph.CONSTRUCTION_ROLE && anyIsConstruction)
            {
                //when creating an Mesh from a Construction
                Affects.Add("Mesh", true);
                Affects.Add("Results", true);
            }
            else if (_isRmDependents)
            {
                //when creating Construction from Mesh and has PropertyApplicatorNode && results exist.
                Affects.Add("Mesh", _proj.GeomGraph.SettingNodeToConstructionAffectsMesh());
                Affects.Add("Results", true);

            }
            else
            {
                //any node not-constructution
                Affects.Add("Mesh", false);
                Affects.Add("Results", false);

            }

            //if external is changed then +1
            var notApplying = _nodes.Where(node => node.Role != _role_to_apply);

            //if all the probable external being applied are construction
            var isApplyingOnlyConstruction = _role_to_apply == CAD3DGraph.CONSTRUCTION_ROLE;
            //if any of the possible external being unapplied are Construction
            var notApplyingAConstruction = notApplying.Any(node => node.Role == CAD3DGraph.CONSTRUCTION_ROLE && CAD3DGraph.GetIsExternalPiece(node));

            //if either the probable external doesn't contain construction
            //    or the probable external being unapplied doesn't contain construction
            //it means that we are either
            //    changing all existing external nodes to non-construction, so the count will drop by the existing number
            //    or adding at least one external node, but none are being unapplied, so the count will increase (unless allow external stitching && allow mulitple biggest is true)
            Affects.Add("External", isApplyingOnlyConstruction != notApplyingAConstruction);
        }

        public override bool Do()
        {
            Log = "";

            // Old roles and dependents are captured only on the first Do. A redo reuses them and
            // does not queue the delete again.
            if(_oldNodeRole == null)
            {
                _oldNodeRole = new Dictionary<GeometryNode, string>(_nodes.Count);
                var dependentsOfGeoNodes = new HashSet<CAD3DNode>();
                // The cast to GeometryNode throws if any node in the list is not a GeometryNode.
                foreach (GeometryNode node in _nodes)
                {
                    _oldNodeRole.Add(node, node.Role);

                    if (_isRmDependents)
                    {
                        if (node.Children.Any(c => c is PropertyApplicatorNode))
                        {
                            foreach (var app in node.Children.Where(c => c is PropertyApplicatorNode))
                                dependentsOfGeoNodes.Add(app);
                        }
                    }
                }

                // The delete is queued as a post action, so it runs after the role change.
                if (dependentsOfGeoNodes.Any())
                {
                    var delete = _proj.GeomGraph.DeleteMultipleNodesAction(dependentsOfGeoNodes.ToList());
                    PostActions.Add(delete);
                }
            }

            foreach (GeometryNode node in _nodes)
            {
                node.Role = _role_to_apply;
            }

            return true;
        }

        public override bool Undo()
        {
            Log = "";
            // Undo assumes Do has already run. Before that, _oldNodeRole is null.
            foreach(var nodeR in _oldNodeRole)
            {
                nodeR.Key.Role = nodeR.Value;
            }
            return true;
        }
    }
}
