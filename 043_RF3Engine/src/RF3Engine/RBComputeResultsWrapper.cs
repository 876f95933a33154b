/*
 * Loads and saves the results of a rigid-body run as a binary file, with mass, volume and a full
 * inertia tensor for each rock. The constructor takes the record count from the base class's head
 * reader. For each record it fills a natively allocated RBPathResult, wraps it, and lets ReadPath
 * attach the path. Serialize writes the head and each record's fields in the order the constructor
 * reads them.
 */
using System.Collections.Generic;
using System.IO;

namespace RF3Engine
{
    /// <summary>
    /// The results of a rigid-body run: a path result for each rock, kept in memory or read from
    /// and written to a results file.
    /// </summary>
    public class RBComputeResultsWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> : ComputeResultsWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>
    {
        private const string FILE_KIND = "RigidBody";

        /// <summary>
        /// Reads the results file. Every file version from the rigid body addition on has this
        /// layout; a file of lumped-mass results is refused.
        /// </summary>
        public unsafe RBComputeResultsWrapper(string fileName, GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> _geomFactory, double fileVersion)
            : base(fileName, _geomFactory)
        {
            results = new List<PathResultWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>>();
            using (BinaryReader reader = new BinaryReader(File.OpenRead(fileName)))
            {
                int count = ReadHead(reader, FILE_KIND);
                for (int i = 0; i < count; i++)
                {
                    // The native record is handed to the wrapper below, whose handle frees it;
                    // nothing here frees it.
                    RBPathResult* nativeResult = (RBPathResult*)Module1.@new((ulong)sizeof(RBPathResult));
                    // Scalars come first: a 4-byte int id and three 8-byte doubles (mass, volume,
                    // gravity), then nine inertia doubles, 100 bytes before the start vectors.
                    nativeResult->rock_id = reader.ReadInt32();
                    nativeResult->rock_mass = reader.ReadDouble();
                    nativeResult->rock_volume = reader.ReadDouble();
                    nativeResult->gravity = reader.ReadDouble();
                    // The nine inertia values are stored in file order, which is the order in
                    // which rock_inertia passes them to the matrix builder.
                    for (int c = 0; c < 9; c++)
                    {
                        nativeResult->rock_inertia[c] = reader.ReadDouble();
                    }
                    ReadVector(reader, &nativeResult->start_rock_position);
                    ReadVector(reader, &nativeResult->start_rock_velocity);
                    ReadVector(reader, &nativeResult->start_rock_omega);
                    ReadQuaternion(reader, nativeResult->start_rock_rotation);
                    var pathResult = new RBPathResultWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>(nativeResult, geomFactory);
                    // ReadPath takes the wrapper, so it runs after construction; the path data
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
                // Every result is cast to the rigid-body wrapper, so any other kind in the list
                // throws InvalidCastException.
                foreach (RBPathResultWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> pathResult in results)
                {
                    writer.Write(pathResult.rock_id);
                    writer.Write(pathResult.rock_mass);
                    writer.Write(pathResult.rock_volume);
                    writer.Write(pathResult.GetGravity());
                    Matrix3x3Type inertia = pathResult.rock_inertia;
                    // The extracter's output order x1 to z3 must match the builder's argument
                    // order in rock_inertia, so a written matrix reads back unchanged. For
                    // example, the fifth value written (y2) is read into index 4 and passed back
                    // as the fifth builder argument.
                    geomFactory.GenericMatrix3x3DataExtracter(ref inertia, out double x1, out double x2, out double x3, out double y1, out double y2, out double y3, out double z1, out double z2, out double z3);
                    foreach (double value in new[] { x1, x2, x3, y1, y2, y3, z1, z2, z3 })
                    {
                        writer.Write(value);
                    }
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
