/*
 * Serialises rock path results to a binary stream and reads them back into newly allocated native
 * objects. A file starts with a head (kind string, status, path count). Each path then holds the
 * seeder id, the end reason, the points (time, three vectors, a four-part rotation and a state),
 * and for each barrier its id with the point indices of its impacts. The write and read methods
 * must keep the same field order and types, because the stream holds bare values with no field
 * names. Native storage for paths read back comes from Module1.@new, so fields the file does not
 * carry stay zero.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace RF3Engine
{
    /// <summary>
    /// The results file's common parts: its head (which kind of results, the status, how many
    /// paths) and each rock's path (end reason, points, barrier impacts).
    /// </summary>
    public abstract partial class ComputeResultsWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>
    {
        /// <summary>
        /// Writes the head: the kind of results, the status and the number of paths.
        /// </summary>
        protected void WriteHead(BinaryWriter writer, string kind)
        {
            writer.Write(kind);
            writer.Write((int)resultsStatus);
            // A null results list is written as zero paths.
            writer.Write(results?.Count ?? 0);
        }

        /// <summary>
        /// Reads the head and gives the number of paths that follow; a file of another kind of
        /// results is refused.
        /// </summary>
        protected int ReadHead(BinaryReader reader, string kind)
        {
            string fileKind = reader.ReadString();
            if (fileKind != kind)
            {
                throw new InvalidDataException($"The results file holds {fileKind} results, not {kind} results.");
            }
            resultsStatus = (eResultStatus)reader.ReadInt32();
            // The path count comes last in the head and is given back rather than used here.
            return reader.ReadInt32();
        }

        protected void WritePath(BinaryWriter writer, PathResultWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> pathResult)
        {
            // A null seeder id is written as an empty string, so it reads back as "" rather than
            // null.
            writer.Write(pathResult.seeder_id ?? string.Empty);
            InterpolatedPathWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> path = pathResult.path;
            writer.Write((int)path.end_reason);
            writer.Write(path.pathPoints.Count);
            foreach (var point in path.pathPoints)
            {
                writer.Write(point.time);
                WriteVector(writer, point.x);
                WriteVector(writer, point.v);
                WriteVector(writer, point.w);
                WriteQuaternion(writer, point.q);
                writer.Write((int)point.state);
            }
            // Only each impact's path point index is stored; ReadPath rebuilds every impact from
            // that index alone, so the other impact fields read back as zero.
            writer.Write(path.barrier_id_str_to_events_map.Count);
            foreach (var barrierEvents in path.barrier_id_str_to_events_map)
            {
                writer.Write(barrierEvents.Key);
                writer.Write(barrierEvents.Value.Count);
                foreach (var impact in barrierEvents.Value)
                {
                    writer.Write(impact.path_point_index);
                }
            }
        }

        /// <summary>
        /// Reads a rock's seeder and path into the path result.
        /// </summary>
        protected unsafe void ReadPath(BinaryReader reader, PathResultWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> pathResult)
        {
            pathResult.seeder_id = reader.ReadString();
            // Module1.@new gives zeroed storage, so every field of the native path other than
            // end_reason starts at zero.
            InterpolatedPath* nativePath = (InterpolatedPath*)Module1.@new((ulong)sizeof(InterpolatedPath));
            nativePath->end_reason = (PathEndReason)reader.ReadInt32();
            var path = new InterpolatedPathWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>(nativePath, geomFactory);
            int pointCount = reader.ReadInt32();
            for (int i = 0; i < pointCount; i++)
            {
                PathPoint* nativePoint = (PathPoint*)Module1.@new((ulong)sizeof(PathPoint));
                nativePoint->time = reader.ReadDouble();
                ReadVector(reader, &nativePoint->x);
                ReadVector(reader, &nativePoint->v);
                ReadVector(reader, &nativePoint->w);
                // The rotation is read as four doubles straight into the point's q, in the x, y,
                // z, w order that WriteQuaternion used.
                ReadQuaternion(reader, nativePoint->q);
                nativePoint->state = (RF3PathTracing.RB.PathTracingState)reader.ReadInt32();
                path._pathPoints.Add(new PathPointWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>(nativePoint, geomFactory));
            }
            int barrierCount = reader.ReadInt32();
            for (int b = 0; b < barrierCount; b++)
            {
                string barrierId = reader.ReadString();
                int eventCount = reader.ReadInt32();
                var events = new List<BarrierImpactDataWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>>(eventCount);
                for (int e = 0; e < eventCount; e++)
                {
                    BarrierImpactData* nativeImpact = (BarrierImpactData*)Module1.@new((ulong)sizeof(BarrierImpactData));
                    nativeImpact->path_point_index = reader.ReadUInt64();
                    events.Add(new BarrierImpactDataWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>(nativeImpact, geomFactory));
                }
                // Assigning by key means that a barrier id appearing twice keeps only its last
                // event list.
                path.barrier_id_str_to_events_map[barrierId] = events;
            }
            pathResult._path = path;
        }

        protected void WriteVector(BinaryWriter writer, Vector3DType vector)
        {
            // The factory extracts x, y and z from whatever vector type the wrapper is built for,
            // so the file holds three plain doubles per vector regardless of that type.
            geomFactory.GenericVector3DDataExtracter(ref vector, out double x, out double y, out double z);
            writer.Write(x);
            writer.Write(y);
            writer.Write(z);
        }

        protected static unsafe void ReadVector(BinaryReader reader, DPoint3D* nativeVector)
        {
            DPoint3DValueWrapper value = new DPoint3DValueWrapper();
            value.x = reader.ReadDouble();
            value.y = reader.ReadDouble();
            value.z = reader.ReadDouble();
            DPoint3DValueWrapper.fromManagedMarshalCopy(nativeVector, ref value);
        }

        protected void WriteQuaternion(BinaryWriter writer, QuaternionType quaternion)
        {
            geomFactory.GenericQuaternionDataExtracter(ref quaternion, out double x, out double y, out double z, out double w);
            writer.Write(x);
            writer.Write(y);
            writer.Write(z);
            writer.Write(w);
        }

        protected static unsafe void ReadQuaternion(BinaryReader reader, double* nativeRotation)
        {
            for (int c = 0; c < 4; c++)
            {
                nativeRotation[c] = reader.ReadDouble();
            }
        }
    }
}
