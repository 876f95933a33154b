/*
 * Base for composite actions that each add several primitive geometries. It also holds an
 * UndoRedoManager extension that runs such an action inside a long node-list operation when the
 * graph asks for one. GetActions turns entities into AddPrimitiveGeomAction objects, and
 * NumberOfGeoms reports how many were queued, which the extension uses for that decision.
 */
using LORRAVIA;
using LORRAVIA.Bolts;
using static LORRAVIA.Units;
using RFCCollections;
using EvviVik;
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Graphics;

namespace LORRAVIA
{
	public abstract class MultiplePrimitiveGeomActions : MultipleUndoableActions
	{
		public MultiplePrimitiveGeomActions(string name) : base(name)
		{
		}

		public static List<AddPrimitiveGeomAction> GetActions(CAD3DGraph graph, string name, IEnumerable<Entity> ents)
		{
			// Returns null rather than an empty list, both for missing input and when no entity is
			// valid.
			if (graph == null || ents == null) return null;
			List<AddPrimitiveGeomAction> actions = new List<AddPrimitiveGeomAction>();
            int index = 0;
            foreach (Entity ent in ents)
			{
                // The index also counts invalid entities, so names can skip numbers. For example,
                // with three entities where the second is invalid, the actions are named "name 1"
                // and "name 3".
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
		public static bool DoAction(this UndoRedoManager m, MultiplePrimitiveGeomActions a, CAD3DGraph g)
		{
			if (m == null || a == null || g == null) return false;
			// Begin and end wrap DoAction only when the graph asks for it given the count. The
			// saved flag ensures end is called only if begin was.
			bool HadShouldBeginLongNodeListOperation = g.getShouldBeginLongNodeListOperation(a.NumberOfGeoms);
			if (HadShouldBeginLongNodeListOperation) g.beginLongNodeListOperation();
			bool res = m.DoAction(a);
			if (HadShouldBeginLongNodeListOperation) g.endLongNodeListOperation();

			return res;
		}
	}
}
