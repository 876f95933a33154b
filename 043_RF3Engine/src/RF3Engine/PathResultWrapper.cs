using std;

namespace RF3Engine
{
    /// <summary>
    /// Common view of one rock's result; subclasses supply the starting state from their own native
    /// type.
    /// </summary>
    public abstract class PathResultWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type>
    {
        /// <summary>
        /// Subclasses declare their own nativeType field, which hides this one.
        /// </summary>
        stdWrappers.PathResultHandle nativeType;

        public readonly GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> geomFactory;

        /// <summary>
        /// The seeder the rock started from (its node's UID); set by whoever builds the result.
        /// </summary>
        public string seeder_id;

        protected PathResultWrapper(GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> _geomFactory)
        {
            geomFactory = _geomFactory;
        }

        /// <summary>
        /// The rock of the path; a rock seeded from more than one seeder has a path for each.
        /// </summary>
        public abstract int rock_id { get; }

        //gets
        public abstract double GetMass();

        public abstract double GetGravity();

        public abstract double GetDensity();

        public abstract Vector3DType GetStartPosition();

        public abstract Vector3DType GetStartVelocity();

        public abstract Vector3DType GetStartOmega();

        public abstract QuaternionType GetStartRotation();

        public abstract PathMaterialParametersWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> GetMaterialParameters();

        /// <summary>
        /// Public field behind path, which returns whatever the field holds.
        /// </summary>
        public InterpolatedPathWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> _path;

        public InterpolatedPathWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> path
        {
            get { return _path; }
        }
    }
}
