/*
 * Composite action that builds surface meshes from the selected faces, orients their triangles,
 * and queues one AddPrimitiveGeomAction per valid mesh as a pre-action.
 */
using LORRAVIA;
using LORRAVIA.Bolts;
using static LORRAVIA.Units;
using RFCCollections;
using EvviVik;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using Deswik.Entities;
using EntityOperators;

namespace LORRAVIA
{
	public class CreateSurfaceFromSelectedAction : MultiplePrimitiveGeomActions
	{
		public CreateSurfaceFromSelectedAction(CAD3DGraph graph, string name)
			: base(name)
		{
			// Obtain triangles and vertices from selected faces
			if (!Geometer.getSurfaceMeshFromSelectedFaces(graph?.GeometryDisplayControl?.SelectedGeometry, out List<Mesh> meshes))
				return;

			// Reached only when mesh extraction succeeded. Triangles are oriented before the
			// actions are created from the meshes.
			meshes?.ForEach(m => MeshUtility.OrientTriangles(m?.Triangles));

			List<AddPrimitiveGeomAction> actions = GetActions(graph, "Created Surface", meshes);
			if (actions != null) this.PreActions?.AddRange(actions.Cast<UndoableAction>());
		}
	}

}
