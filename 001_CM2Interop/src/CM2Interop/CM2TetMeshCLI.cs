using System.Collections.Generic;
namespace CM2Interop {
	/// <summary>Wrapper type around the native CM2 tetrahedral mesher.</summary>
	public class CM2TetMeshCLI: CM2BaseCLI, ICM2Mesher {
		/// <summary>Scalar settings of a run.</summary>
		public enum Settings {
			FILTER,
			SUBDOMAIN_TVT_FORCING,
			OPTIMIZE_LEVEL,
			MESH_MAX_GRADATION,
			MESH_SHAPE_QUALITY_WEIGHT,
			TET_LENGTH_UPPER_BOUND
		}
		/// <summary>
		/// The arrays of a run: the surface (SURF_TRIS, three indices a triangle; MESH_VERTICES,
		/// three coordinates a point, which hold the mesh's points after the run), metrics, and the
		/// tetrahedra (four indices each), their domains and qualities and the sites the run could
		/// not mesh that it gives back.
		/// </summary>
		public enum MeshDef {
			SURF_TRIS,
			MESH_VERTICES,
			METRICS,
			METRIC_VIDS,
			MESH_TETRA,
			TET_DOMS,
			TET_QUALITY,
			PATHOLOGY_SITES,
			UNENFORCED_TRI_IDS,
			UNENFORCED_SEG_IDS,
			UNENFORCED_VERT_IDS,
			TotalVol
		}
		/// <summary>Error codes of a run (GetError).</summary>
		public static class ErrCode {
			public const int NO_ERROR = 0;
			public const int NOT_AVAILABLE = CM2Native.CM2Mesher.NOT_AVAILABLE;
		}
		/// <summary>Warning codes of a run (GetWarning).</summary>
		public static class WarnCode {
			public const int NO_WARNING = 0;
			public const int CANCELLED = -10;
		}
		private readonly CM2Native.CM2Mesher _mesher = new CM2Native.CM2Mesher();
		/// <summary>
		/// Drops every setting and array, so no tetrahedra of an earlier run are found again.
		/// </summary>
		public void Reset() {
			_mesher.Reset();
		}
		public void Set(Settings setting, bool value) {
			_mesher.SetSetting((int)setting, value ? 1 : 0);
		}
		public void Set(Settings setting, int value) {
			_mesher.SetSetting((int)setting, value);
		}
		public void Set(Settings setting, double value) {
			_mesher.SetSetting((int)setting, value);
		}
		/// <summary>
		/// Null clears the array.
		/// </summary>
		public void Set(MeshDef data, List<uint> values) {
			_mesher.SetIndices((int)data, values);
		}
		public void Set(MeshDef data, List<double> values) {
			_mesher.SetCoordinates((int)data, values);
		}
		/// <summary>
		/// Replaces the list's content with the array (empty when it is not set).
		/// </summary>
		public void Get(MeshDef data, List<uint> values) {
			_mesher.GetIndices((int)data, values);
		}
		public void Get(MeshDef data, List<double> values) {
			_mesher.GetCoordinates((int)data, values);
		}
		/// <summary>
		/// A measure of the last run's mesh, such as TotalVol.
		/// </summary>
		public void Get(MeshDef data, out double value) {
			value = _mesher.GetMeasure((int)data);
		}
		public void Run() {
			_mesher.Run();
		}
		public int GetError() {
			return _mesher.Error;
		}
		public int GetWarning() {
			return _mesher.Warning;
		}
		public static string ErrMsg(int code) {
			if (code == ErrCode.NOT_AVAILABLE) {
				return "The CM2 tetrahedral mesher is not available.";
			}
			return "CM2 tetrahedral mesher error " + code + ".";
		}
		public static string WarMsg(int code) {
			if (code == WarnCode.CANCELLED) {
				return "The tetrahedral meshing was cancelled.";
			}
			return "CM2 tetrahedral mesher warning " + code + ".";
		}
	}
}
