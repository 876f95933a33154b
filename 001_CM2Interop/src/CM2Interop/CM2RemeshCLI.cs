using System.Collections.Generic;
namespace CM2Interop {
	/// <summary>Wrapper type around the native CM2 surface remesher.</summary>
	public class CM2RemeshCLI: CM2BaseCLI, ICM2Mesher {
		/// <summary>Scalar settings of a run: lengths, tolerances, flags and levels.</summary>
		public enum Settings {
			ESFR_PRESERVE_BIT,
			ESFR_PATCH_DEGREES,
			MIN_LENGTH_D,
			MAX_LENGTH_D,
			GRADATION_MESH_1D_SMOOTHING,
			GRADATION_MESH_2D_SMOOTHING,
			OPTIMIZATION_LEVEL,
			SHAPE_QUALITY_THRESHOLD,
			MIN_H,
			MIN_RESOLUTION,
			MAX_RESOLUTION,
			ANGLE,
			MIN,
			MAX,
			TRGT,
			MAX_GDT_1D,
			MAX_GDT_2D,
			MAX_CHRD_ERR,
			FIX_TOL,
			OPTIM_TOL,
			STRAIN_TOL,
			SHAPE_W,
			LU_B,
			REMESH,
			INIT_CLEAN,
			INIT_NCHL_S,
			CLSD_CNDT,
			FORCE_EVEN,
			N_SMTH,
			N_RMV,
			N_INST,
			S_RM,
			F_OPTM,
			N_LIM,
			OPTIM_LEVEL
		}
		/// <summary>
		/// The arrays of a run: the mesh (IN_SCELL, three indices a triangle; IN_PTLIST, three
		/// coordinates a point, which hold the remeshed mesh after the run), constraints and the
		/// colour and edge maps the run gives back.
		/// </summary>
		public enum MeshDef {
			IN_SCELL,
			IN_PTLIST,
			IN_FCID,
			IN_SE,
			IN_HE,
			IN_EXS,
			IN_CLID,
			IN_METRIC,
			OUT_R2MC,
			OUT_RMC,
			OUT_E2RC,
			OUT_RE2C,
			OUT_SE,
			MT_IDXS,
			INC_MT_IDXS,
			SK_INC_FCS,
			SK_EXC_FCS,
			INC_EDGES,
			SK_ON_EDGES,
			SK_OFF_EDGES,
			EXC_EDGES,
			SK_ON_EDGE_CONS,
			SK_OFF_EDGE_CONS,
			VERTS,
			INC_VERTS,
			EXC_VERTS,
			failcell,
			pedge,
			suppressed_edge_constraints,
			POLY_PTS,
			SOFT_EDGEC,
			HARD_EDGEC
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
		public void Set(Settings setting, int value) {
			_mesher.SetSetting((int)setting, value);
		}
		public void Set(Settings setting, double value) {
			_mesher.SetSetting((int)setting, value);
		}
		/// <summary>
		/// A setting that was never set leaves value as it is.
		/// </summary>
		public void Get(Settings setting, ref bool value) {
			if (_mesher.GetSetting((int)setting, out double held)) {
				value = held != 0;
			}
		}
		public void Get(Settings setting, ref int value) {
			if (_mesher.GetSetting((int)setting, out double held)) {
				value = (int)held;
			}
		}
		public void Get(Settings setting, ref double value) {
			if (_mesher.GetSetting((int)setting, out double held)) {
				value = held;
			}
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
		public void Run() {
			_mesher.Remesh((int)MeshDef.IN_SCELL, (int)MeshDef.OUT_R2MC, (int)MeshDef.OUT_RMC);
		}
		/// <summary>
		/// The error code of the last run; 0 when there was none.
		/// </summary>
		public int GetError() {
			return _mesher.Error;
		}
		/// <summary>
		/// The warning code of the last run; 0 when there was none, -10 when the run was cancelled.
		/// </summary>
		public int GetWarning() {
			return _mesher.Warning;
		}
		public static string ErrMsg(int code) {
			if (code == CM2Native.CM2Mesher.NOT_AVAILABLE) {
				return "The CM2 remesher is not available.";
			}
			return "CM2 remesher error " + code + ".";
		}
		public static string WarMsg(int code) {
			if (code == -10) {
				return "The remeshing was cancelled.";
			}
			return "CM2 remesher warning " + code + ".";
		}
	}
}
