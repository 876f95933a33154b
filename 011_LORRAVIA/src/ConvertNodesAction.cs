/*
 * Replaces a set of nodes with new geometry nodes of a chosen type in one database action. The
 * constructor builds the replacements up front from each polyline's points, and Do removes the
 * originals and adds the replacements. AffectedNodes reports only the new nodes.
 */
using System;
using System.Collections.Generic;
using LORRAVIA.AppActions;
using LORRAVIA.AppActions.Affect;

namespace LORRAVIA
{
    public class ConvertNodesAction : CAD2DDatabaseAction
    {
        private readonly IList<CADNode> _nodesToDelete;
        private readonly IList<CADNode> _nodesToAdd;
        private readonly CAD2DDatabase _database;

        public override string Name
        {
            get { return "Converted " + _nodesToDelete.Count + " Nodes"; }
        }

        public ConvertNodesAction(ICAD2DStagedProject project, Type nodeType, string name, CAD2DProject proj, IList<CADNode> nodesToDelete, CAD2DDatabase database) : base(project)
        {
            _database = database;
            _nodesToDelete = nodesToDelete;
            _nodesToAdd = new List<CADNode>();
            // Only Polyline2DNode inputs get a replacement, and a null result from
            // GetNew2DGeometryNode is skipped. Every input is still removed, so for example 3
            // inputs with one non-polyline give 3 deletions but 2 additions, and Name still says
            // "Converted 3 Nodes".
            foreach (CADNode node in nodesToDelete)
            {
                if (node is Polyline2DNode polyline2DNode)
                {
                    CAD2DGeometryNode newNode = proj.GetNew2DGeometryNode(nodeType, polyline2DNode.Polyline.Points, project, name);
                    if (newNode != null)
                    {
                        _nodesToAdd.Add(newNode);
                    }
                }
            }
            _affects.Add(AffectTargets.Geometry);
        }

        public override bool Do()
        {
            // The single & evaluates both calls, so the adds run even if removal fails. The action
            // reports success only when both return true.
            return _database.RemoveNodes(_nodesToDelete, false) & _database.AddNodes(_nodesToAdd, false);
        }

        public override IList<CADNode> AffectedNodes => _nodesToAdd;
    }
}
