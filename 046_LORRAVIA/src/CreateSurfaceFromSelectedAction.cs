using LORRAVIA.Grpc.Geometry;
using LORRAVIA.Grpc.Geometry.Interop;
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
using devDept.Eyeshot.Entities;
using Deswik.Entities;
using EntityOperators;

namespace LORRAVIA
{
	public class CreateSurfaceFromSelectedAction : MultiplePrimitiveGeomActions
	{
		/// <summary>
		/// If no mesh can be taken from the selection, PreActions stays empty and the action does
		/// nothing.
		/// </summary>
		public CreateSurfaceFromSelectedAction(CAD3DGraph graph, string name)
			: base(name)
		{
			// Obtain triangles and vertices from selected faces
			if (!Geometer.getSurfaceMeshFromSelectedFaces(graph?.GeometryDisplayControl?.SelectedGeometry, out List<Mesh> meshes))
				return;

			// Triangle orientation is made consistent before the meshes are wrapped in add
			// actions.
			meshes?.ForEach(m => MeshUtility.OrientTriangles(m?.Triangles));

			// GetActions returns null when no mesh is valid, so the null check below is needed.
			List<AddPrimitiveGeomAction> actions = GetActions(graph, "Created Surface", meshes);
			if (actions != null) this.PreActions?.AddRange(actions.Cast<UndoableAction>());
		}
	}

}
