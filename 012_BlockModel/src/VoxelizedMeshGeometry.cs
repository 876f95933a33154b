/*
 * Pairs a voxelized mesh with the string ID it was built for.
 */
using devDept.Eyeshot.Entities;

namespace BlockModel
{
    public struct VoxelizedMeshGeometry
    {
        public readonly Mesh Mesh;
        public readonly string ID;

        public VoxelizedMeshGeometry(Mesh mesh, string id)
        {
            Mesh = mesh;
            ID = id;
        }

        /// <summary>
        /// Equality and hashing use only ID, so two values with the same ID but different meshes
        /// count as equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is VoxelizedMeshGeometry))
                return false;

            var vmg = (VoxelizedMeshGeometry)obj;
            return ID.Equals(vmg.ID);
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }
    }
}
