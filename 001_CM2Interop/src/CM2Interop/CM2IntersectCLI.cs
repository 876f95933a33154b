using System.Collections.Generic;
namespace CM2Interop {
	/// <summary>Wrapper type around the native CM2 intersector, which resolves the intersections of a
	/// triangle surface.</summary>
	public class CM2IntersectCLI: CM2BaseCLI, ICM2Mesher {
		/// <summary>Scalar settings of a run.</summary>
		public enum Settings {
			DBL_intersection_tol,
			BOL_set_to_get_intersecting_tris
		}
		/// <summary>
		/// The arrays of a run: the surface (OpSrfPlyFaces, three indices a triangle;
		/// OpSrfPlyCoors, three coordinates a point, which hold the resolved surface after the
		/// run), the input triangle of each output triangle, the triangles left intersecting and
		/// the counts the run gives back.
		/// </summary>
		public enum MeshDef {
			OpSrfPlyFaces,
			OpSrfPlyCoors,
			OpSrfPlyFaces_cnt,
			OpSrfPlyCoors_cnt,
			IDX_OpSurf2Ipln,
			UnresIntrct_Presnts_Ixs,
			Intrsct_Tris_Ixs,
			PLCxt_rem_pts_cnt
		}
		/// <summary>Error codes of a run (GetError).</summary>
		public enum ErrorCode {
			NO_ERROR = 0,
			NOT_AVAILABLE = CM2Native.CM2Mesher.NOT_AVAILABLE
		}
		/// <summary>Warning codes of a run (GetWarning).</summary>
		public enum WarningCode {
			NO_WARNING = 0,
			UNRESOLVED_INTERSECTION_PRESENTS = 1,
			CANCEL_TRIGGERED = -10
		}
		private readonly CM2Native.CM2Mesher _mesher = new CM2Native.CM2Mesher();
		/// <summary>
		/// Drops every setting and array, so nothing of an earlier run is carried over.
		/// </summary>
		public void Reset() {
			_mesher.Reset();
		}
		public void Set(Settings setting, bool value) {
			_mesher.SetSetting((int)setting, value ? 1 : 0);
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
		/// A count the last run gives back, such as OpSrfPlyFaces_cnt.
		/// </summary>
		public void Get(MeshDef data, out int value) {
			value = (int)_mesher.GetMeasure((int)data);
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
			if (code == (int)ErrorCode.NOT_AVAILABLE) {
				return "The CM2 intersector is not available.";
			}
			return "CM2 intersector error " + code + ".";
		}
		public static string WarMsg(int code) {
			switch ((WarningCode)code) {
				case WarningCode.UNRESOLVED_INTERSECTION_PRESENTS:
					return "Unresolved intersections remain.";
				case WarningCode.CANCEL_TRIGGERED:
					return "The intersection was cancelled.";
				default:
					return "CM2 intersector warning " + code + ".";
			}
		}
	}
}
