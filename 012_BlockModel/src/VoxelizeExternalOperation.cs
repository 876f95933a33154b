/*
 * Turns precomputed voxel meshes into derived geometry nodes in a CAD graph. perform cancels when
 * no meshes were supplied. Otherwise it fetches the external pieces on the GUI thread and matches
 * each mesh to a piece by ID. For each match it creates a derived node that copies the piece's
 * name, role and properties. It then connects the new nodes under the pieces' parent nodes and
 * marks the graph as externally divided. getSpls contributes an empty sequence.
 */
using System.Collections.Generic;
using System.Linq;
using System;

using Dallatix;
using EntityOperators;
using Dallatix.RTree;

using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using devDept.Eyeshot;

using BlockModelSerializerManaged;
using LORRAVIA;
using EntityOperators.Map;
using BlockModel;
using index3 = System.ValueTuple<System.Int32, System.Int32, System.Int32>;
namespace BlockModel
{
	public class VoxelizeExternalOperation : DivideAllOperationNode
	{
		public readonly IEnumerable<VoxelizedMeshGeometry> _voxelized;
		public VoxelizeExternalOperation(String uid, String name, CAD3DGraph graph, IEnumerable<VoxelizedMeshGeometry> voxelized, GeomProcArgs gpa = null, RFCBackgroundWorker bw = null) : base(uid, name, null, null, graph, gpa, bw)
		{
			_voxelized = voxelized;
		}

		public override bool perform()
		{
			if(_voxelized == null || !_voxelized.Any())
			{
				setState(ExitState.Cancelled);
				//nothing to divide
				return false;
			}
			IEnumerable<IGraphGeometryNode> external_pieces = null;
			if (!RFCBackgroundWorker.RunOnGUIIfPossible(new Action(delegate ()
			{
				getGeoms(out external_pieces, out _);
			}), _bw))
			{
				setState(ExitState.Cancelled);
				//this is returning false if theres a user backout
				return false;
			}
			return RFCBackgroundWorker.RunOnGUIIfPossible(new Func<bool>(delegate ()
			{
				bool connected = false;
				var guidToIGGN = LORRAVIA.CAD3DGraphExtension.UID2GeometryNode(external_pieces.OfType<GeometryNode>());
				IList<GeometryNode> geometryNodes = new List<GeometryNode>();
				foreach (var voxelGeom in this._voxelized)
				{
					// Meshes whose ID matches no external piece are skipped without error.
					if(guidToIGGN.TryGetValue(voxelGeom.ID, out var part))
					{
						// Each derived node gets a fresh GUID as its ID, and its name is the
						// piece's name with " voxelized" appended.
						var newGeom = new DerivedGeometryNode(Guid.NewGuid().ToString(), part.Name + " voxelized", voxelGeom.Mesh, null, null, this.GeomGraph, true, false, null, null);
						newGeom.Role = part.Role;
						newGeom.ApplyProperties(part);
						geometryNodes.Add(newGeom);
					}
				}

				if (geometryNodes.Any())
				{
					// The new nodes are combined with this operation's own nodes before
					// connecting.
					IEnumerable<CAD3DNode> allnewnodes = (from x in geometryNodes.Cast<CAD3DNode>() select x).Concat(this.GetEnumerable<CAD3DNode>());
					connected = this.ConnectNodesToOperation(this.getParentNodes(external_pieces).OfType<GeometryNode>().Distinct(), geometryNodes, allnewnodes, new CAD3DNodeExtension.ProcessCAD3DNode(this.GeomGraph.addNodesWritable), this.GeomGraph, true);
					this.GeomGraph.SetIsExternalDivided();
				}
				// connected stays false when no mesh matched, so that case is cancelled as well.
				if(!connected)
				{
					setState(ExitState.Cancelled);
				}
				return connected;
			}), _bw);
		}

		/// <summary>
		/// Supplies an empty sequence and reports success.
		/// </summary>
		protected override bool getSpls(out IEnumerable<IGraphGeometryNode> igns)
		{
			igns = Enumerable.Empty<IGraphGeometryNode>();
			return true;
		}
	}
}
