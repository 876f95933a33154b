using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace RF3Engine
{
    /// <summary> container class around the eSimulationMode enum</summary>
    public enum eSimulationModeWrapper
    {
        /// <summary>
        /// Values are passed as plain integers to the native side, so each number must stay equal
        /// to its native counterpart; reordering members would silently change meaning.
        /// </summary>
        LumpedMass = 0,
        RigidBody = 1,
    }

    /// <summary>container class around the ePathEndReason enum</summary>
    public enum PathEndReasonWrapper
    {
        /// <summary>
        /// Numbering must match the native end reason codes; a path result read back from native
        /// code is cast straight to this enum.
        /// </summary>
        stopped = 0,
        edgeModel = 1,
        timeLimitReached = 2,
        error = 3,
        barrier = 4,
    }


    /// <summary>container class around the ePathTracingState enum</summary>
    public enum PathTracingStateWrapper
    {
        /// <summary>
        /// Numbering must match the native tracing state codes, including the order from START to
        /// OUTOFBOUNDS.
        /// </summary>
        START = 0,
        END = 1,
        AIR = 2,
        CONTACT = 3,
        IMPACT = 4,
        BARRIER = 5,
        OUTOFBOUNDS = 6,
    }

    /// <summary>container class around the eDistributionType enum</summary>
    public enum eDistributionType
    {
        /// <summary>
        /// Numbering starts at 1, not 0, so default(eDistributionType) is 0 and names no
        /// distribution.
        /// </summary>
        CSTATISTICS_NONE = 1,
        CSTATISTICS_NORMAL = 2,
        CSTATISTICS_UNIFORM = 3,
        CSTATISTICS_TRIANGULAR = 4,
        CSTATISTICS_BETA = 5,
        CSTATISTICS_EXPONENTIAL = 6,
        CSTATISTICS_LOGNORMAL = 7,
        CSTATISTICS_GAMMA = 8,
        CSTATISTICS_FISHER = 9,
        CSTATISTICS_POISSON = 10,
    }

    /// <summary>container class around the eResultStatus enum</summary>
    public enum eResultStatus
    {
        /// <summary>
        /// Success is 0, so a zero returned by the native side maps to success.
        /// </summary>
        Success = 0,
        Failed = 1,
        Terminated = 2,
    }

    /// <summary> Delegate for progress bar</summary>
    /// <param name="precentProgress">Progress in percent</param>
    public delegate void ReportProgress(int precentProgress);

    /// <summary> delegate indicating, if running function is cancelled.</summary>
    /// <returns>true, if the running function was cancelled.</returns>
    [return: MarshalAs(UnmanagedType.U1)]
    public delegate bool IsCancelled();
}

/// <summary>Native mesh triangle.</summary>
[StructLayout(LayoutKind.Sequential, Size = 144)]
internal unsafe struct RF3Triangle
{
    /// <summary>
    /// The Size on StructLayout fixes the managed size to match the native block; the single field
    /// only gives the struct a body, so changing Size, not the field, changes interop.
    /// </summary>
    private unsafe long unused0;
}

/// <summary>Native sphere.</summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
internal unsafe struct RF3Sphere
{
    private unsafe long unused0;
}

/// <summary>Native mesh.</summary>
[StructLayout(LayoutKind.Sequential, Size = 208)]
public unsafe struct RF3Mesh
{
    /// <summary>
    /// Size must equal the native object's size, since arrays and pointers of this type are stepped
    /// by it; a wrong value shifts every element after the first. The triangles are three vertex
    /// indices each, triangle after triangle.
    /// </summary>
    public ulong triangle_count;
    public int* triangles;
}

/// <summary>Native 2D polygon.</summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct RF3Polygon2D
{
    private long nativeType;
}

/// <summary>Struct that stores barrier impact data.</summary>
[StructLayout(LayoutKind.Sequential, Size = 40)]
public unsafe struct BarrierImpactData
{
    /// <summary>
    /// The index of the path point at which the rock met the barrier.
    /// </summary>
    public ulong path_point_index;
}

/// <summary> Native rigid body impactor rock.</summary>
[StructLayout(LayoutKind.Sequential, Size = 96)]
public unsafe struct RBMeshRock
{
    unsafe long nativeType;
}

/// <summary>Native rigid body rock.</summary>
[StructLayout(LayoutKind.Sequential, Size = 80)]
public unsafe struct RBRock
{
    private long nativeType;
}

/// <summary>Native rigid body sphere rock.</summary>
[StructLayout(LayoutKind.Sequential, Size = 88)]
internal unsafe struct RBSphereRock
{
    private long nativeType;
}

/// <summary>Native rigid body.</summary>
[StructLayout(LayoutKind.Sequential, Size = 608)]
public unsafe struct RigidBody
{
    private long nativeType;
}

/// <summary>Struct that contains result information on a rigid body rock path.</summary>
[StructLayout(LayoutKind.Sequential, Size = 344)]
public unsafe struct RBPathResult
{
    /// <summary>
    /// The rock, its mass and volume, the gravity it fell under, its inertia tensor (row by row)
    /// and its state at the start of the path (rotation as x, y, z, w).
    /// </summary>
    public int rock_id;
    public double rock_mass;
    public double rock_volume;
    public double gravity;
    public fixed double rock_inertia[9];
    public DPoint3D start_rock_position;
    public DPoint3D start_rock_velocity;
    public DPoint3D start_rock_omega;
    public fixed double start_rock_rotation[4];
}

/// <summary> Wrapper for LM data</summary>
[StructLayout(LayoutKind.Sequential, Size = 488)]
public unsafe struct LMPathResult
{
    /// <summary>
    /// The rock, its mass, density and moment of inertia, the gravity it fell under and its state
    /// at the start of the path (rotation as x, y, z, w).
    /// </summary>
    public int rock_id;
    public double mass;
    public double density;
    public double rock_inertia;
    public double gravity;
    public DPoint3D start_rock_position;
    public DPoint3D start_rock_velocity;
    public DPoint3D start_rock_omega;
    public fixed double start_rock_rotation[4];
}

/// <summary> Represents a point of a path.</summary>
[StructLayout(LayoutKind.Sequential, Size = 128)]
public unsafe struct PathPoint
{
    /// <summary>
    /// The time of the point, the rock's position x, velocity v and angular velocity w, its
    /// rotation q (x, y, z, w) and the tracing state there.
    /// </summary>
    public double time;
    public DPoint3D x;
    public DPoint3D v;
    public DPoint3D w;
    public fixed double q[4];
    public RF3PathTracing.RB.PathTracingState state;
}

/// <summary>Native interpolated path.</summary>
[StructLayout(LayoutKind.Sequential, Size = 72)]
public struct InterpolatedPath
{
    /// <summary>
    /// Why the path ended.
    /// </summary>
    public RF3Engine.PathEndReason end_reason;
}

/// <summary>Native 3D point.</summary>
[StructLayout(LayoutKind.Sequential, Size = 24)]
public unsafe struct DPoint3D
{
    /// <summary>
    /// The one declared double holds x; the Size of 24 leaves room for three doubles.
    /// </summary>
    private double x;
}

/// <summary>Native 2D point.</summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct DPoint
{
    /// <summary>
    /// The one declared double holds x; the Size of 16 leaves room for two doubles.
    /// </summary>
    private double x;
}

/// <summary>Native statistics helper.</summary>
[StructLayout(LayoutKind.Sequential, Size = 384)]
internal unsafe struct CStatsHelper
{
    private long time;
}

/// <summary> Struct that contains user-specified distribution parameters.</summary>
[StructLayout(LayoutKind.Sequential, Size = 128)]
public unsafe struct CStatsDistribution
{
    private long nativeType;
}

/// <summary>Native path result.</summary>
[StructLayout(LayoutKind.Sequential, Size = 88)]
public unsafe struct PathResult
{
    private long time;
}

/// <summary>Native SSP structure.</summary>
[StructLayout(LayoutKind.Sequential, Size = 192)]
public unsafe struct SSP
{
    /// <summary>
    /// The one declared field is named SSP_Material, but only the Size of 192 decides the native
    /// layout.
    /// </summary>
    private long SSP_Material;
}

/// <summary>Stores state data for a rock.</summary>
[StructLayout(LayoutKind.Sequential, Size = 144)]
internal struct RockState
{
    private long nativeType;
}

/// <summary>Native auto-assigned materials.</summary>
[StructLayout(LayoutKind.Sequential, Size = 40)]
public unsafe struct RF3AutoAssignedMaterials
{
    private long nativeType;
}

/// <summary>Native slope material.</summary>
[StructLayout(LayoutKind.Sequential, Size = 56)]
public unsafe struct RF3SlopeMaterial
{
    private long nativeType;
}

/// <summary>Native material region.</summary>
[StructLayout(LayoutKind.Sequential, Size = 40)]
public unsafe struct RF3MaterialRegion
{
    private long nativeType;
}

namespace RF3Engine
{
    /// <summary>
    /// <code>MaterialRegionWrapper</code>
    /// Wrapper around a native material region and its slope material.</summary>
    public unsafe class MaterialRegionWrapper
    {
        /// <summary>
        /// Public and settable, so the slope material can be swapped independently of the native
        /// region handle.
        /// </summary>
        public RF3SlopeMaterialWrapper material;
        /// <summary>
        /// The handle is kept with no access modifier, so it is private to this wrapper.
        /// </summary>
        stdWrappers.MaterialRegionHandle nativeType;
    }

    /// <summary>Wrapper around native path material parameters.</summary>
    public class PathMaterialParametersWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>
    {
        private stdWrappers.MaterialParametersHandle nativeType;
        /// <summary>
        /// Readonly, so the geometry factory chosen at construction stays the same for the
        /// wrapper's lifetime.
        /// </summary>
        public readonly GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> geomFactory;
    }

    /// <summary>Wrapper around a native SSP structure.</summary>
    public class SSPWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>
    {
        private stdWrappers.SspHandle nativeType;
        private readonly GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> geomFactory;
    }
}

namespace RF3Impact
{
    /// <summary>Options for an impact.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct ImpactOptions
    {
        private long nativeType;
    }
}

namespace RF3PathSeeding
{
    /// <summary>Native group of rocks.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 320)]
    public unsafe struct RockGroup { long nativeType; }

    /// <summary>Native lumped mass path seeder.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 256)]
    internal struct LMRockPathSeeder { long nativeType; }

    /// <summary>
    /// Only 8 bytes, one pointer width on a 64-bit process, so this base holds a single
    /// pointer-sized field and nothing else.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct RockPathLocationGeneratorBase { long nativeType; }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct PointSeeder { long nativeType; }

    /// <summary>
    /// Also 8 bytes, the same single pointer-sized field as the generator base.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct RandomOrientation3D { long nativeType; }

    [StructLayout(LayoutKind.Sequential, Size = 136)]
    internal struct RandomOrientation2D { long nativeType; }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct LineSeeder { long nativeType; }

    [StructLayout(LayoutKind.Sequential, Size = 32)]
    internal struct PlaneSeeder { long nativeType; }

    [StructLayout(LayoutKind.Sequential, Size = 232)]
    internal struct RBRockPathSeeder { long nativeType; }

    [StructLayout(LayoutKind.Sequential, Size = 112)]
    internal struct RockPathSeeder { long nativeType; }
}

namespace RF3Impact.LumpedMass
{
    /// <summary>Native lumped mass rock geometry.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct RockGeo
    {
        double A1;
    }
}

namespace RF3Engine
{
    /// <summary>A location generator which generates starting positions sampled on a line.</summary>
    public class LineSeederLocationGenerator<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> : RockPathLocationGeneratorBaseWrapper
    {
        private readonly GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> geomFactory = default;
        /// <summary>
        /// Public list of line points; an empty or one-point list gives no segment to sample on.
        /// </summary>
        public List<Point3DType> pline;
    }

    /// <summary>A rotation generator which realizes no rotation.</summary>
    public class Rotation0Generator<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> : RockPathRotationGeneratorBaseWrapper
    {
        private readonly GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> geomFactory = default;
    }

    /// <summary> A velocity generator which samples compass directions from a trend and a plunge distribution.</summary>
    /// <remarks>
    /// Abstract: its GetNativeType, which fills the engine's native velocity iterator, is not in
    /// the source.
    /// </remarks>
    public abstract class CompassSeederVelocityGenerator<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> : RockPathVelocityGeneratorBaseWrapper
    {
        private readonly GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> geomFactory = default;
        /// <summary>
        /// The trend distribution gives the horizontal compass direction, and the plunge
        /// distribution below it gives the downward angle.
        /// </summary>
        public StatsDistribution m_trend;
        public StatsDistribution m_plunge;
    }

    /// <summary> A rotation generator which implements a 2D rotation with a distributed angle.</summary>
    public class Rotation2DGenerator<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> : RockPathRotationGeneratorBaseWrapper
    {
        private readonly GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> geomFactory = default;
        /// <summary>
        /// One distribution supplies the 2D rotation angle for each seeded rock.
        /// </summary>
        public StatsDistribution m_rotation2d;
    }

    /// <summary>A rotation generator which implements a 3D rotation.</summary>
    public class Rotation3DGenerator<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> : RockPathRotationGeneratorBaseWrapper
    {
        private readonly GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> geomFactory = default;
    }

    /// <summary>A location generator which generates start points seeded on a triangulated plane.</summary>
    public class PlaneSeederLocationGenerator<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> : RockPathLocationGeneratorBaseWrapper
    {
        private readonly GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> geomFactory = default;
        /// <summary>
        /// These counts sit beside the vertex and triangle lists; keep numVert and numTri equal to
        /// the list lengths when filling the lists.
        /// </summary>
        public int numVert;
        public int numTri;
        public List<Point3DType> verts;
        public List<TriangleType> tris;
    }

    /// <summary> A velocity generator which generates a vector with the user-specified direction.</summary>
    /// <remarks>
    /// Abstract: its GetNativeType, which fills the engine's native velocity iterator, is not in
    /// the source.
    /// </remarks>
    public abstract class VectorSeederVelocityGenerator<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> : RockPathVelocityGeneratorBaseWrapper
    {
        private readonly GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> geomFactory = default;
        /// <summary>
        /// The direction is held in the point type, not the vector type.
        /// </summary>
        public Point3DType vector;
    }

    /// <summary> A location generator which seeds from a single point position.</summary>
    public class PointSeederLocationGenerator<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> : RockPathLocationGeneratorBaseWrapper
    {
        private readonly GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> geomFactory = default;
        /// <summary>
        /// Every rock seeded by this generator starts at this one point.
        /// </summary>
        public Point3DType point;
    }
}
