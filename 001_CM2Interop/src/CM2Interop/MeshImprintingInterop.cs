using System.Collections.Generic;
namespace CM2Interop {
	/// <summary>Wrapper type around the native CM2 imprinter.</summary>
	public class MeshImprintingInterop {
		private readonly CM2Native.MeshImprinting _imprinting = new CM2Native.MeshImprinting();
		/// <summary>
		/// Cuts the cutter mesh into the mesh given by its flat coordinates (x, y, z per vertex) and
		/// indices (three per triangle), which are updated in place; newToOld receives, for each
		/// triangle of the result, the triangle of the given mesh it came from. False when nothing
		/// was imprinted, the mesh then stays as it was and newToOld empty.
		/// </summary>
		public bool Imprint(List<double> vertices, List<int> triangles, List<double> cutterVertices, List<int> cutterTriangles, List<int> newToOld) {
			newToOld?.Clear();
			return _imprinting.Imprint(vertices, triangles, cutterVertices, cutterTriangles, newToOld);
		}
	}
}
