/*
 * Replaces a polyline node's coordinates as an action that touches geometry. Do hands the new
 * point list to the node's Polyline in a single SetNewPolyline call, and AffectedNodes reports
 * just that node.
 */
using System.Collections.Generic;
using LORRAVIA.AppActions;
using LORRAVIA.AppActions.Affect;

namespace LORRAVIA
{
    public class EditCoordinatesAction : CAD2DDatabaseAction
    {
        private readonly Polyline2DNode _node;
        private readonly IList<LORRAVIA2DPoint> _oldCoordinates;
        private readonly IList<LORRAVIA2DPoint> _newCoordinates;

        public override string Name
        {
            get { return "Edit " + _node.Name + " Coordinates"; }
        }

        public EditCoordinatesAction(ICAD2DStagedProject project, Polyline2DNode node, IList<LORRAVIA2DPoint> oldCoordinates, IList<LORRAVIA2DPoint> newCoordinates) : base(project)
        {
            _node = node;
            _oldCoordinates = oldCoordinates;
            _newCoordinates = newCoordinates;
            _affects.Add(AffectTargets.Geometry);
        }

        public override bool Do()
        {
            // The whole point list is swapped in one call rather than editing points one by one.
            _node.Polyline.SetNewPolyline(_newCoordinates);
            return true;
        }

        public override IList<CADNode> AffectedNodes => new[] { _node };
    }
}
