/*
 * Undoable action that collapses the given volume geometry nodes into one fast collapse operation
 * node. It hides the source nodes while that node exists and refreshes the graph's
 * external-divided state. The first Do checks conformity of external pieces, builds the operation
 * with the worker and tries to detach properties. Later Do calls add the stored node back. Graph
 * changes in Do go through RFCBackgroundWorker.RunOnGUIIfPossible, and Undo removes the node and
 * shows its parents again.
 */
using Deswik.Entities;
using Deswik.Entities.Cad;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using LORRAVIA;
using LORRAVIA.Bolts;
using static LORRAVIA.Units;
using RFCCollections;
using EvviVik;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
	public class FastCollapseVolumeAction : OptionalConformityAction
	{
		private IReadOnlyCollection<GeometryNode> _gns;

		/// <summary>
		/// Typed view of the stored operation. It is null if _op holds some other type.
		/// </summary>
		public FastCollapseVolumesOperationNode Operation => _op as FastCollapseVolumesOperationNode;

		public FastCollapseVolumeAction(CAD3DGraph graph, IReadOnlyCollection<GeometryNode> gns) : base("Collapse Volumes", graph)
		{
			_gns = gns;
			_graph?.SetAffectsFlagsForCommonActions(this, gns);
		}
		public override bool Do()
		{
			if (_graph == null)
			{
				Log = "Unable to find graph";
				return false;
			}
			bool Ok = false;
			if (_op == null)
			{
				if (validate())
				{
					_op = _graph.addFastCollapseVolumesOperation(_gns, Worker);
					Ok = _op != null;
				}
				if (Ok)
					TryDetachProps();
			}
			else
			{
				// On redo, the same node is added back rather than a new collapse being built.
				Ok = RFCBackgroundWorker.RunOnGUIIfPossible(new Func<bool>(() => _graph.addExistingNode(_op)), Worker);
			}
			Log = "";
			if (Ok)
			{
				RFCBackgroundWorker.RunOnGUIIfPossible(new Action(() =>
				{
					// Parents that are not GeometryNode become null after the cast and are
					// skipped.
					foreach (GeometryNode gn in _op.Parents.Select(gn => gn as GeometryNode))
					{
						if (gn != null) gn.IsVisibleOverride = false;
					}
					_graph.SetIsExternalDivided();
				}), Worker);
			}
			else
				Log = "Failed to collapse volumes";

			return Ok;
		}

		public override bool Undo()
		{
			if (_op == null)
			{
				Log = "Unable to find operation";
				return false;
			}
			if (_graph == null || !_graph.removeSubTreeFromGraph(_op))
			{
				Log = $"Failed to remove {Operation.Name}";
				return false;
			}
			Log = "";


			foreach (GeometryNode gn in Operation.Parents.Select(gn => gn as GeometryNode))
			{
				if (gn != null) gn.IsVisibleOverride = true;
			}
			_graph.SetIsExternalDivided();

			return true;
		}

		protected override bool validate() => check_conformity_of_external_pieces();
	}
}
