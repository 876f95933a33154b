/*
 * Composite action that joins the selected linear paths into connected polylines. For each valid
 * result it queues one AddPrimitiveGeomAction as a pre-action, named "Connected Polyline" followed
 * by its index.
 */
using Deswik.Entities;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using LORRAVIA;
using LORRAVIA.Bolts;
using static LORRAVIA.Units;
using RFCCollections;
using EvviVik;
using System.Collections.Generic;
using System.Linq;
namespace LORRAVIA
{
	public class CreatePolylineFromSelectedAction : MultiplePrimitiveGeomActions
	{
		public CreatePolylineFromSelectedAction(CAD3DGraph graph, string name)
			: base(name)
		{
			// The null-conditional chain yields null input when the graph, display control or
			// selection is missing. Selected items that are not LinearPath are dropped before
			// connecting.
			List<LinearPath> paths = Geometer.ConnectSplitLinearPaths(graph?.GeometryDisplayControl?.SelectedGeometry
				?.Select(iview => (iview as IEntityContainer)?.Entity as LinearPath)
				?.Where(ent => ent != null));

			List<AddPrimitiveGeomAction> actions = GetActions(graph, "Connected Polyline", paths);
			if (actions != null) this.PreActions?.AddRange(actions.Cast<UndoableAction>());
		}
	}
}
