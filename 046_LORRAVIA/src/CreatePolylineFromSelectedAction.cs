using Deswik.Entities;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using LORRAVIA.Grpc.Imprint;
using LORRAVIA.Grpc.Imprint.Interop;
using LORRAVIA;
using LORRAVIA.Bolts;
using LORRAVIA.Grpc;
using LORRAVIA.ImprintOp;
using LORRAVIA.Theming;
using LORRAVIA.Units;
using RFCCollections;
using RFCCollections.Extensions;
using RFCCore.Extensions;
using RFCGeometryNode;
using RFCGraph;
using RFCGraph.OperationAdder.AnchorOptions;
using RFCGraph.OperationAdder.Bolts;
using RFCGraph.OperationAdder.Import;
using EvviVik;
using RFCNode;
using RFCNode.Edges;
using RFCNode.Edges.Operations;
using RFCOperation;
using RFCUtility;
using Serialization.Import;
using Serialization.Import.Condition;
using Serialization.Import.StagingModel;
using Serialization.Import.Surface;
using Serialization.Import.Surface.TexturedSurface_Related;
using Serialization.Project;
using Serialization.Project.Analysis;
using Serialization.Project.Geometry;
using Serialization.Project.Graphical.Loads;
using Serialization.Project.Graphical.Surfacing;
using Serialization.Project.ModelContext;
using Serialization.Project.ModelContext.Bolts;
using Serialization.Project.ModelContext.Mining;
using System.Collections.Generic;
using System.Linq;
namespace LORRAVIA
{
	public class CreatePolylineFromSelectedAction : MultiplePrimitiveGeomActions
	{
		public CreatePolylineFromSelectedAction(CAD3DGraph graph, string name)
			: base(name)
		{
			// Only LinearPath entities from the selection are kept; the others are dropped before
			// the split paths are joined.
			List<LinearPath> paths = Geometer.ConnectSplitLinearPaths(graph?.GeometryDisplayControl?.SelectedGeometry
				?.Select(iview => (iview as IEntityContainer)?.Entity as LinearPath)
				?.Where(ent => ent != null));

			// Each joined path becomes its own undoable add, named "Connected Polyline 1",
			// "Connected Polyline 2" and so on.
			List<AddPrimitiveGeomAction> actions = GetActions(graph, "Connected Polyline", paths);
			if (actions != null) this.PreActions?.AddRange(actions.Cast<UndoableAction>());
		}
	}
}
