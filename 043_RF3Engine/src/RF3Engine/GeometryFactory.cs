/*
 * Holds caller-supplied delegates that convert between plain numeric components and caller-chosen
 * types for points, vectors, triangles, quaternions and 3x3 matrices. Each kind has a builder that
 * makes a value from its components and an extracter that reads the components back out. Other
 * code can therefore work with any geometry library through this one object. All ten delegates are
 * set once in the constructor and cannot be replaced afterwards.
 */
namespace RF3Engine {
	/// <summary>
	/// The five type parameters are unconstrained; the factory never inspects their values and only
	/// passes them to and from the delegates.
	/// </summary>
	public class GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> {
		public readonly BuildPoint3D GenericPoint3DBuilder;
		public readonly ExtractDataPoint3D GenericPoint3DDataExtracter;

		public readonly BuildVector3D GenericVector3DBuilder;
		public readonly ExtractDataVector3D GenericVector3DDataExtracter;

		public readonly BuildTriangle GenericTriangleBuilder;
		public readonly ExtractDataTriangle GenericTriangleDataExtracter;

		public readonly BuildQuaternion GenericQuaternionBuilder;
		public readonly ExtractDataQuaternion GenericQuaternionDataExtracter;

		public readonly BuildMatrix3x3 GenericMatrix3x3Builder;
		public readonly ExtractDataMatrix3x3 GenericMatrix3x3DataExtracter;

		/// <summary>
		/// No argument is checked, so a null delegate is stored as is and throws only when it is
		/// invoked.
		/// </summary>
		public GeometryFactory(
			BuildPoint3D GenericPoint3DBuilder,
			ExtractDataPoint3D GenericPoint3DDataExtracter,

			BuildVector3D GenericVector3DBuilder,
			ExtractDataVector3D GenericVector3DDataExtracter,

			BuildTriangle GenericTriangleBuilder,
			ExtractDataTriangle GenericTriangleDataExtracter,

			BuildQuaternion GenericQuaternionBuilder,
			ExtractDataQuaternion GenericQuaternionDataExtracter,

			BuildMatrix3x3 GenericMatrix3x3Builder,
			ExtractDataMatrix3x3 GenericMatrix3x3DataExtracter
		) {
			this.GenericPoint3DBuilder = GenericPoint3DBuilder;
			this.GenericPoint3DDataExtracter = GenericPoint3DDataExtracter;

			this.GenericVector3DBuilder = GenericVector3DBuilder;
			this.GenericVector3DDataExtracter = GenericVector3DDataExtracter;

			this.GenericTriangleBuilder = GenericTriangleBuilder;
			this.GenericTriangleDataExtracter = GenericTriangleDataExtracter;

			this.GenericQuaternionBuilder = GenericQuaternionBuilder;
			this.GenericQuaternionDataExtracter = GenericQuaternionDataExtracter;

			this.GenericMatrix3x3Builder = GenericMatrix3x3Builder;
			this.GenericMatrix3x3DataExtracter = GenericMatrix3x3DataExtracter;
		}

		public delegate Matrix3x3Type BuildMatrix3x3(double x1, double x2, double x3, double y1, double y2, double y3, double z1, double z2, double z3);
		public delegate Point3DType BuildPoint3D(double x, double y, double z);
		public delegate QuaternionType BuildQuaternion(double x, double y, double z, double w);
		/// <summary>
		/// Unlike the other builders, a triangle is built from three integers rather than from
		/// coordinates.
		/// </summary>
		public delegate TriangleType BuildTriangle(int v1, int v2, int v3);
		public delegate Vector3DType BuildVector3D(double x, double y, double z);

		/// <summary>
		/// Extracters take the value by ref, so a struct is read in place, and return each
		/// component through an out parameter.
		/// </summary>
		public delegate void ExtractDataMatrix3x3(ref Matrix3x3Type matrix, out double x1, out double x2, out double x3, out double y1, out double y2, out double y3, out double z1, out double z2, out double z3);
		public delegate void ExtractDataPoint3D(ref Point3DType point, out double x, out double y, out double z);
		public delegate void ExtractDataQuaternion(ref QuaternionType quaternion, out double x, out double y, out double z, out double w);
		public delegate void ExtractDataTriangle(ref TriangleType triangle, out int v1, out int v2, out int v3);
		public delegate void ExtractDataVector3D(ref Vector3DType vector, out double x, out double y, out double z);
	}
}
