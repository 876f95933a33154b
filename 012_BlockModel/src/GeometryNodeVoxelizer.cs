/*
 * Turns a set of geometry nodes into voxelized meshes. The caller sets partitions and an XY
 * rotation first, because Partitions is read without a null check. GetVoxelizedGeometries then
 * gathers each node's mesh tagged with its UID, derives block parameters, builds one block model,
 * and rebuilds a mesh for each material key that matches a node UID.
 */
using BlockModel.Interface;
using devDept.Eyeshot.Entities;
using LORRAVIA;
using LORRAVIA.Vector.XYZ;
using System;
using System.Collections.Generic;
using System.Linq;
using static LORRAVIA.GeometryToBlockModelConverter;

namespace BlockModel
{
	public class GeometryNodeVoxelizer : IVoxelizer<VoxelizedMeshGeometry>
	{
		public double RotationInDegree { get; private set; }
		public IVecXYZ<int> Partitions { get; private set; }

		private readonly IEnumerable<GeometryNode> _geometry_nodes;

		public static GeometryNodeVoxelizer Create(IEnumerable<GeometryNode> geometry_nodes)
		{
			if (geometry_nodes == null) throw new ArgumentNullException("geometry_nodes cannot be null");
			if (!geometry_nodes.Any()) throw new ArgumentException("geometry_nodes cannot be empty");

			return new GeometryNodeVoxelizer(geometry_nodes);
		}

		private GeometryNodeVoxelizer(IEnumerable<GeometryNode> geometry_nodes)
		{
			_geometry_nodes = geometry_nodes;
		}

		public IEnumerable<VoxelizedMeshGeometry> GetVoxelizedGeometries()
		{
			var meshes = new List<MeshDataForBlockConversion>();

			foreach (var it in _geometry_nodes)
			{
				// Nodes whose clean entity is not a Mesh are skipped and never appear in the
				// result.
				if (it.CleanEntity is Mesh mesh)
				{
					meshes.Add(MeshDataForBlockConversion.Create(mesh, it.UID));
				}
			}

			// Converts degrees to radians, so 90 becomes about 1.5708.
			var rotation_in_rad = RotationInDegree * Math.PI / 180.0;
			GetBlockParameters((Partitions.X, Partitions.Y, Partitions.Z), rotation_in_rad, meshes.Select(item => item.Mesh).ToArray(), out var parameters);
			var success = GeometryToBlockModelConverter.Create(parameters).CreateBlockModel(meshes, out var bm, out _);
			if (!success)
			{
				throw new InvalidOperationException();
			}

			var uid2geom = CAD3DGraphExtension.UID2GeometryNode(_geometry_nodes);

			var list = new List<VoxelizedMeshGeometry>();
			foreach (var pair in bm.MaterialToBlocks)
			{
				// A material is dropped if its key has no matching node UID or its mesh cannot be
				// constructed.
				if (uid2geom.TryGetValue(pair.Key, out var geom) && BlockUtility.ConstructMesh(pair.Value, bm.Parameters as BlockModelParameters, out var mesh))
					list.Add(new VoxelizedMeshGeometry(mesh, pair.Key));
			}

			return list;
		}

		public void SetRotationDegreeInXYPlane(double rotation_in_degree) => RotationInDegree = rotation_in_degree;
		public void SetPartitions(IVecXYZ<int> partitions) => Partitions = partitions;
	}
}
