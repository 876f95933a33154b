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
using devDept.Eyeshot.Entities;
using devDept.Graphics;

namespace LORRAVIA
{
	/// <summary>
	/// Composite action that adds one primitive geometry per entity through its PreActions.
	/// </summary>
	public abstract class MultiplePrimitiveGeomActions : MultipleUndoableActions
	{
		public MultiplePrimitiveGeomActions(string name) : base(name)
		{
		}

		/// <summary>
		/// Returns null, never an empty list, when the graph or the input is missing or when no
		/// entity is valid.
		/// </summary>
		public static List<AddPrimitiveGeomAction> GetActions(CAD3DGraph graph, string name, IEnumerable<Entity> ents)
		{
			if (graph == null || ents == null) return null;
			List<AddPrimitiveGeomAction> actions = new List<AddPrimitiveGeomAction>();
            int index = 0;
            foreach (Entity ent in ents)
			{
                // The index counts every entity, including skipped ones, so names can have gaps:
                // with an invalid second entity the names are "X 1" and "X 3".
                index++;
				if (ent?.IsValid() == true)
				{
					AddPrimitiveGeomAction action = new AddPrimitiveGeomAction(
						graph,
                        name + " " + index.ToString(),
						graph.GetCurrentDefaultProperty(),
						null,
						ent,
						CAD3DGraph.CONSTRUCTION_ROLE);
					actions.Add(action);
				}
			}

			if (actions.Count == 0) return null;

			return actions;
		}

        public virtual int NumberOfGeoms
		{
			get
			{
				if (PreActions == null)
					return 0;
				return PreActions.Count;
			}
		}
	}

	public static class UndoRedoExtension
	{
		/// <summary>
		/// Wraps the do in a long node-list operation when the graph judges the count large, so the
		/// graph can batch the many insertions.
		/// </summary>
		public static bool DoAction(this UndoRedoManager m, MultiplePrimitiveGeomActions a, CAD3DGraph g)
		{
			if (m == null || a == null || g == null) return false;
			bool HadShouldBeginLongNodeListOperation = g.getShouldBeginLongNodeListOperation(a.NumberOfGeoms);
			if (HadShouldBeginLongNodeListOperation) g.beginLongNodeListOperation();
			bool res = m.DoAction(a);
			// The end call depends on the same flag as the begin call, so the two stay paired even
			// if DoAction returns false.
			if (HadShouldBeginLongNodeListOperation) g.endLongNodeListOperation();

			return res;
		}
	}
}
