/*
 * Loads and saves the results of a lumped-mass run as a binary file. The constructor reads the
 * head through the base class to get the record count. For each record it fills a natively
 * allocated LMPathResult field by field, wraps it, and lets ReadPath attach the path. Serialize
 * writes the same head and fields in the same order, so the two must change together.
 */
using System.Collections.Generic;
using System.IO;

namespace RF3Engine
{
    /// <summary>
    /// The results of a lumped-mass run: a path result for each rock, kept in memory or read from
    /// and written to a results file.
    /// </summary>
    public class LMComputeResultsWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> : ComputeResultsWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>
    {
        private const string FILE_KIND = "LumpedMass";

        /// <summary>
        /// Reads the results file. Every file version from the rigid body addition on has this
        /// layout; a file of rigid-body results is refused.
        /// </summary>
        public unsafe LMComputeResultsWrapper(string fileName, GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> _geomFactory, double fileVersion)
            : base(fileName, _geomFactory)
        {
            // The list starts empty, so a head whose count is zero gives a wrapper with no
            // results.
            results = new List<PathResultWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>>();
            using (BinaryReader reader = new BinaryReader(File.OpenRead(fileName)))
            {
                int count = ReadHead(reader, FILE_KIND);
                for (int i = 0; i < count; i++)
                {
                    // Native memory from Module1.@new: once it is passed to the wrapper below,
                    // that wrapper's handle frees it, so nothing here frees it.
                    LMPathResult* nativeResult = (LMPathResult*)Module1.@new((ulong)sizeof(LMPathResult));
                    // Each record opens with 36 bytes of scalars, in this exact order: a 4-byte
                    // int id, then four 8-byte doubles (mass, density, inertia, gravity).
                    nativeResult->rock_id = reader.ReadInt32();
                    nativeResult->mass = reader.ReadDouble();
                    nativeResult->density = reader.ReadDouble();
                    nativeResult->rock_inertia = reader.ReadDouble();
                    nativeResult->gravity = reader.ReadDouble();
                    ReadVector(reader, &nativeResult->start_rock_position);
                    ReadVector(reader, &nativeResult->start_rock_velocity);
                    ReadVector(reader, &nativeResult->start_rock_omega);
                    ReadQuaternion(reader, nativeResult->start_rock_rotation);
                    var pathResult = new LMPathResultWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>(nativeResult, geomFactory);
                    // ReadPath takes the wrapper, so it must run after construction; the path data
                    // follows the rotation in the file.
                    ReadPath(reader, pathResult);
                    results.Add(pathResult);
                }
            }
        }

        public override void Serialize(string fileName)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(fileName)))
            {
                WriteHead(writer, FILE_KIND);
                // The foreach casts every result to the lumped-mass wrapper, so the list must hold
                // only those; any other kind throws InvalidCastException.
                foreach (LMPathResultWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> pathResult in results)
                {
                    // Fields go out in the order the constructor reads them: id, mass, density,
                    // inertia, gravity, the three start vectors, the rotation, then the path.
                    writer.Write(pathResult.rock_id);
                    writer.Write(pathResult.GetMass());
                    writer.Write(pathResult.GetDensity());
                    writer.Write(pathResult.rock_inertia);
                    writer.Write(pathResult.GetGravity());
                    WriteVector(writer, pathResult.GetStartPosition());
                    WriteVector(writer, pathResult.GetStartVelocity());
                    WriteVector(writer, pathResult.GetStartOmega());
                    WriteQuaternion(writer, pathResult.GetStartRotation());
                    WritePath(writer, pathResult);
                }
            }
        }
    }
}
