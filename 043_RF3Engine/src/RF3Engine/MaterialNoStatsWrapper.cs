/*
 * Exposes one double, Rn, which is read and written by dereferencing a pointer obtained from a
 * native slope material handle, so the property needs unsafe code.
 */
using stdWrappers;

namespace RF3Engine {
	public class MaterialNoStatsWrapper<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> {
		private SlopeMaterialHandle nativeType;

		public readonly GeometryFactory<Point3DType, Vector3DType, TriangleType, QuaternionType, Matrix3x3Type> geomFactory;

		public unsafe double Rn {
			get {
				return *(double*)nativeType.op_MemberSelection();
			}

			set {
				*(double*)nativeType.op_MemberSelection() = value;
			}
		}
	}
}
