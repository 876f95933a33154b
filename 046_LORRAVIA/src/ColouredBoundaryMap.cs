using System;
using System.Collections.Generic;
using System.Linq;
using CM2Util;
using static CM2Util.Domain;
using static CM2Util.Misc;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;

namespace LORRAVIA
{
	/// <summary>
	/// Class for handling multi-part meshes each with individual ColourValues on there triangles.
	/// Mesh components of conjoint meshes each have their own <see cref="IGraphGeometryNode"/>, which help for coloured purposed.
	/// </summary>
	/// <seealso cref="BoundaryMap" />
	public abstract class ColouredBoundaryMap : BoundaryMap
	{
		/// <summary>
		/// This map will not include non-coloured entity IGN's
		/// </summary>
		protected KeyedHashset<IGraphGeometryNode, int> _ign2colr;
		/// <summary>
		/// The colr to meshes
		/// </summary>
		protected Dictionary<int, Mesh> _colr2mesh;
		/// <summary>
		/// The ESN colrs
		/// </summary>
		protected HashSet<int> _esn_colrs;
		/// <summary>
		/// The spl colrs
		/// </summary>
		protected HashSet<int> _spl_colrs;

		/// <summary>
		/// Gets the colour to graph geometry node map.
		/// </summary>
		public abstract IReadOnlyDictionary<int, IGraphGeometryNode> Colr2IGN  { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="ColouredBoundaryMap"/> class.
		/// </summary>
		/// <param name="esn_igns">The ESN ign's.</param>
		/// <param name="priority">The priority.</param>
		protected ColouredBoundaryMap(IEnumerable<IGraphGeometryNode> esn_igns, IEnumerable<string> priority = null) : base(esn_igns, priority)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ColouredBoundaryMap"/> class.
		/// </summary>
		/// <param name="esn_igns">The ESN ign's.</param>
		/// <param name="spl_igns">The spl ign's.</param>
		/// <param name="priority">The priority.</param>
		protected ColouredBoundaryMap(IEnumerable<IGraphGeometryNode> esn_igns, IEnumerable<IGraphGeometryNode> spl_igns, IEnumerable<string> priority = null) : base(esn_igns, spl_igns, priority)
		{
		}

		/// <summary>
		/// Gets the colrs an ign belongsOut.
		/// </summary>
		/// <param name="uids">The ign.</param>
		/// <returns>System.Collections.Generic.HashSet&lt;System.Int32&gt;.</returns>
		protected virtual HashSet<int> get_colrs(HashSet<string> uids)
		{
			// Null means the inputs were missing. An empty set means none of the UIDs resolved to
			// a coloured node.
			if (UID2IGN == null || IGN2Colr == null || uids == null) return null;

			HashSet<int> hs = new HashSet<int>();
			foreach (var uid in uids)
			{
				if (UID2IGN.TryGetValue(uid, out var ign)&&ign!=null&& IGN2Colr.TryGetValue(ign, out var colrs))
				{
					foreach (var colr in colrs)
					{
						hs.Add(colr);
					}
				}
			}
			return hs;
		}

		/// <summary>
		/// This map will not include non-coloured entity IGN's
		/// </summary>
		public virtual KeyedHashset<IGraphGeometryNode, int> IGN2Colr
		{
			get
			{
				// The map is built once and cached. Later changes to Colr2IGN are not seen unless
				// _ign2colr is reset.
				if (_ign2colr != null) return _ign2colr;

				if (Colr2IGN == null) return null;

				_ign2colr = new KeyedHashset<IGraphGeometryNode, int>();
				// This inverts colour to node into node to its set of colours, because one node
				// can own several colours.
				foreach (var kv in Colr2IGN.Where(kv => kv.Value != null))
				{
					_ign2colr.Add(kv.Value, kv.Key);
				}
				return _ign2colr;
			}
		}

		/// <summary>
		/// Gets the colour to mesh map.
		/// </summary>
		public virtual IReadOnlyDictionary<int, Mesh> Colr2Mesh
		{
			get
			{
				// The result is cached the first time it is read. A null result is not cached, so
				// the build is tried again on the next read.
				if (_colr2mesh != null) return _colr2mesh;

				if (IGN2Colr == null||IGN2Mesh==null) return null;

				_colr2mesh = new Dictionary<int, Mesh>();
				foreach (var kv in IGN2Colr.Where(kv => kv.Key != null && kv.Value!=null))
				{
					if (IGN2Mesh.TryGetValue(kv.Key, out var m))
					{
						foreach (var colr in kv.Value)
						{
							// Dictionary.Add throws if the same colour is reached twice.
							_colr2mesh.Add(colr, m);
						}
					}
				}

				return _colr2mesh;
			}
		}

		/// <summary>
		/// Gets the ESN colrs.
		/// </summary>
		public HashSet<int> ESNColrs
		{
			get
			{
				if (_esn_colrs != null) return _esn_colrs;

				// A null result is not cached, so get_colrs runs again on the next read.
				_esn_colrs = get_colrs(ESNUID);

				return _esn_colrs;
			}
		}

		/// <summary>
		/// Gets the spl colors
		/// </summary>
		public HashSet<int> SplColrs
		{
			get
			{
				if (_spl_colrs != null) return _spl_colrs;

				_spl_colrs = get_colrs(SplUID);

				return _spl_colrs;
			}
		}

		/// <summary>
		/// Creates a region of interest.
		/// </summary>
		/// <param name="roi">The roi.</param>
		/// <param name="not_roi">Not to be included in ROI.</param>
		/// <returns><c>true</c> if the region of interest was created, <c>false</c> otherwise.</returns>
		public virtual bool CreateROI(out Shell roi, IEnumerable<IGraphGeometryNode> not_roi = null)
		{
			roi = null;
			if (ESNUID == null || VolumeIGNs == null) return false;

			// Only volume nodes whose UID is listed in ESNUID are used, minus those in not_roi.
			// Nodes that have no mesh are skipped.
			if (!CreateROIMesh(
				VolumeIGNs.Where(ign => ign != null && ESNUID.Contains(ign.UID)).Except(not_roi.GetInstanced()).Select(ign => GetMesh(ign)).Where(m => m != null)
				, out var dms)) return false;

			roi = new Shell()
			{
				Meshes = dms
				,
				Colrs = ESNColrs
			};
			
			return roi != null;
		}

		/// <summary>
		/// Creates the delta-R oi mesh.
		/// </summary>
		/// <param name="ms">The ms.</param>
		/// <param name="dms">The disjoint closed only meshes.</param>
		/// <returns>System.Boolean.</returns>
		public static bool CreateROIMesh(IEnumerable<Mesh> ms, out List<Mesh> dms)
		{
			dms = null;

			List<Mesh> dmis;
			if (!Boundary.FindDisjoint(ms, out var openm, out dmis, true)) return false;

			// Only closed disjoint meshes are kept. Open pieces are discarded, and if none are
			// closed the method returns false.
			dms = dmis.Where(m => m?.Triangles.IsClosed() == true).ToList();

			return dms.Count > 0;
		}

		/// <summary>
		/// Ordered the colours byOut role.
		/// </summary>
		/// <param name="colrs">The colrs.</param>
		/// <returns>IEnumerable&lt;System.Int32&gt;.</returns>
		public virtual IEnumerable<int> OrderedColourByRole(IEnumerable<int> colrs)
		{
			if (colrs == null || Colr2IGN == null || VolumeIGNs == null) return null;

			List<int> excavations = new List<int>();
			List<int> geologies = new List<int>();
			List<int> constructions = new List<int>();
			foreach (var colr in colrs)
			{
				if (!Colr2IGN.TryGetValue(colr, out var depe_ign)) continue;

				// Colours that are unmapped, have no role, are not volume nodes or have an
				// unlisted role are dropped.
				if (string.IsNullOrEmpty(depe_ign?.Role)) continue;

				if (!VolumeIGNs.Contains(depe_ign)) continue;

				if (depe_ign.Role.Equals(CAD3DGraph.EXCAVATION_ROLE))
				{
					excavations.Add(colr);
				}
				else if (depe_ign.Role.Equals(CAD3DGraph.GEOLOGY_ROLE) || depe_ign.Role.Equals(CAD3DGraph.GEOLOGY_ROLE_PREDIVIDED))
				{
					geologies.Add(colr);
				}
				else if (depe_ign.Role.Equals(CAD3DGraph.CONSTRUCTION_ROLE))
				{
					constructions.Add(colr);
				}
			}
			// This fixes the search order used by FindSource: excavation, then geology, then
			// construction.
			return excavations.Concat(geologies).Concat(constructions);
		}

		/// <summary>
		/// Finds the source in the ordered combination of the given colrs that an interior point of a domain 
		/// is contained by (to within epsilon). If more than 1 colr pass, one of them is passed arbitrarily. 
		/// The intended order is 'Excavation', 'Geology', and lastly 'Construction'.
		/// </summary>
		/// <param name="di">The di.</param>
		/// <param name="id">The id.</param>
		/// <param name="colrs">The colrs.</param>
		/// <param name="found">The found.</param>
		/// <param name="pcb">The progress callback.</param>
		/// <returns><c>true</c> if a source was found, <c>false</c> otherwise.</returns>
		public virtual bool FindSource(Info di, int id, IEnumerable<int> colrs, out IGraphGeometryNode found, UpdateProgressCallBack pcb = null)
		{
			found = null;
			if (di?.D2Bs == null||!di.D2Bs.TryGetValue(id, out var boundary) || colrs == null || Colr2IGN == null || Colr2Mesh == null) return false;

			var colr2mts = boundary.Colr2GlobalMTs;
			if (colr2mts == null) return false;

			var ordered = OrderedColourByRole(colrs);
			if (ordered == null) return false;

			//ign2mts
			var ign2tri = new KeyedList<IGraphGeometryNode, IndexTriangle>();

			// Triangles are grouped by source node in role order, so FindSource tests excavations
			// before the other roles.
			foreach (var colr in ordered)
			{
				if (!Colr2IGN.TryGetValue(colr, out var depe_ign)) continue;
				if (depe_ign == null) continue;

				if (!colr2mts.TryGetValue(colr, out List<IndexTriangle> _mts)) continue;
				ign2tri.AddRange(depe_ign, _mts);
			}

			foreach(var kv in ign2tri)
			{
				if (!IGN2Mesh.TryGetValue(kv.Key, out var m)) continue;
				// The first node whose mesh passes the check with a tolerance of 0.1 is returned,
				// and the remaining nodes are not tested.
				if (Boundary.InteriorExteriorPointsCheck(kv.Value, di, boundary.Mesh, m, 0.1, pcb))
				{
					found = kv.Key;
					return true;
				}
			}

			return false;
		}
	}
}
