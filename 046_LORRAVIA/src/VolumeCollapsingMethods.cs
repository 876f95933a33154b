using System.Collections.Generic;
using System.Linq;
using static CM2Util.Domain;
using devDept.Geometry;
using EntityOperators;
using static EntityOperators.MeshUtility;

namespace LORRAVIA
{
	/// <summary>
	/// Static set of methods for computing pivots for graph element collapsing using stored <see cref="Info.D2Vol"/> volumes. These methods are all of the form <see cref="GetPivotDelegate"/>.
	/// </summary>
	public class VolumeCollapsingMethods
	{
		/// <summary>
		/// Delegate method for computing pivots for graph element collapsing. These methods use GetVolume method functions as their criteria for collapsing, i.e. uses stored <see cref="Info.D2Vol"/> volumes, including 'GetVolume' in their names.
		/// </summary>
		/// <param name="dinfo">The domain info</param>
		/// <param name="param">The parameter</param>
		/// <returns></returns>
		public delegate HashSet<int> GetPivotDelegate(Info dinfo, object param);


		/// <summary>
		/// Keeps those domains with volumes above the given threshold.
		/// </summary>
		/// <param name="dinfo">The dinfo.</param>
		/// <param name="param">The parameter.</param>
		/// <returns>System.Collections.Generic.HashSet&lt;System.Int32&gt;.</returns>
		public static HashSet<int> PivotsByVolumeThreshold(Info dinfo, object param)
		{
			// A null map or a param that is not a boxed double yields null rather than an empty
			// set, so callers can tell "not applicable" from "nothing kept".
			var dct = dinfo.D2Vol;
			if (dct == null || (!(param is double))) return null;

			// The comparison is strict, so a domain whose volume equals the threshold is dropped.
			// The descending sort has no lasting effect, because a HashSet does not keep order.
			return new HashSet<int>(dct.Where(kv => kv.Value > (double)param).OrderByDescending(kv => kv.Value).Select(kv => kv.Key));
		}

		/// <summary>
		/// Keeps those domains with normalized volumes above the given threshold.
		/// </summary>
		/// <param name="dinfo">The dinfo.</param>
		/// <param name="param">The parameter.</param>
		/// <returns>System.Collections.Generic.HashSet&lt;System.Int32&gt;.</returns>
		public static HashSet<int> PivotsByNormalizedVolumeThreshold(Info dinfo, object param)
		{
			var dct = dinfo.D2Vol;
			if (dct == null || (!(param is double))) return null;

			double tol = (double)param;
			// The fraction is clamped to [1e-9, 1]. For example, 0 becomes 1e-9 and 2.5 becomes
			// 1.0, so a threshold of 1 can keep no domain.
			tol = tol < 1.0E-9 ? 1.0E-9 : tol;
			tol = tol > 1.0 ? 1.0 : tol;

			double total = 0.0;
			foreach (var kv in dct)
			{
				total += kv.Value;
			}
			// If all volumes are zero, total is 0 and each ratio divides by zero. A zero volume
			// then gives NaN and a positive one gives +Infinity, so only the positive ones pass
			// the comparison.
			total = System.Math.Abs(total);

			return new HashSet<int>(dct.Where(kv => (kv.Value / total) > tol).OrderByDescending(kv => kv.Value).Select(kv => kv.Key));
		}

		/// <summary>
		/// Keeps those domains with the highest volumes until the given threshold of the cumulative volume is reached.
		/// </summary>
		/// <param name="dinfo">The dinfo.</param>
		/// <param name="param">The parameter.</param>
		/// <returns>System.Collections.Generic.HashSet&lt;System.Int32&gt;.</returns>
		public static HashSet<int> PivotsByCumulativeVolumeThreshold(Info dinfo, object param)
		{
			var d2v = dinfo.D2Vol;
			if (d2v == null || (!(param is double))) return null;

			// Largest volumes are taken first, so the kept set is the fewest domains whose running
			// sum passes the threshold.
			var orderedList = d2v.OrderByDescending(kv => kv.Value);
			var tol = (double)param;
			double cumulative = 0.0;

			HashSet<int> hs = new HashSet<int>();
			foreach (var kv in orderedList)
			{
				// The key is added before the test, so the domain that pushes the sum over tol is
				// kept. With volumes 5, 3, 1 and tol 6, domains 5 and 3 are kept.
				hs.Add(kv.Key);
				cumulative += kv.Value;
				if (cumulative > tol)
				{
					break;
				}
			}
			return hs;
		}

		/// <summary>
		/// Keeps those domains with the highest volumes until the given threshold of the cumulative volume is reached.
		/// </summary>
		/// <param name="dinfo">The dinfo.</param>
		/// <param name="param">The parameter.</param>
		/// <returns>System.Collections.Generic.HashSet&lt;System.Int32&gt;.</returns>
		public static HashSet<int> PivotsByNormalizedCumulativeVolumeThreshold(Info dinfo, object param)
		{
			var d2v = dinfo.D2Vol;
			if (d2v == null || (!(param is double))) return null;

			var orderedList = d2v.OrderByDescending(kv => kv.Value);
			var tol = (double)param;
			// The threshold is a fraction of the absolute total, clamped to [1e-9, 1]. With
			// volumes 6, 3, 1 and tol 0.5, the first ratio is 0.6 and only that domain is kept.
			tol = tol < 1.0E-9 ? 1.0E-9 : tol;
			tol = tol > 1.0 ? 1.0 : tol;
			double total = System.Math.Abs(d2v.Sum(kv => kv.Value));
			double normalized_cumulative = 0.0;

			HashSet<int> hs = new HashSet<int>();
			foreach (var kv in orderedList)
			{
				hs.Add(kv.Key);
				normalized_cumulative += kv.Value / total;
				// If the ratios never exceed tol, for example when tol is 1, every domain is kept.
				if (normalized_cumulative > tol)
				{
					break;
				}
			}
			return hs;
		}

		/// <summary>
		/// Keeps those domains with normalized volumes above the given threshold.
		/// </summary>
		/// <param name="dinfo">The dinfo.</param>
		/// <param name="param">The parameter.</param>
		/// <returns>System.Collections.Generic.HashSet&lt;System.Int32&gt;.</returns>
		public static HashSet<int> PivotsByAreaThreshold(Info dinfo, object param)
		{
			var dct = dinfo.D2Vol;
			if (dct == null || (!(param is double))) return null;

			double tol = (double)param;
			// This does the same as PivotsByNormalizedVolumeThreshold: the ratio to the absolute
			// total of D2Vol must exceed the clamped fraction.
			tol = tol < 1.0E-9 ? 1.0E-9 : tol;
			tol = tol > 1.0 ? 1.0 : tol;
			double total = System.Math.Abs(dct.Sum(kv => kv.Value));

			return new HashSet<int>(dct.Where(kv => (kv.Value / total) > tol).OrderByDescending(kv => kv.Value).Select(kv => kv.Key));
		}

		/// <summary>
		/// Keeps those domains with the highest volumes.
		/// </summary>
		/// <param name="dinfo">The dinfo.</param>
		/// <param name="param">The parameter.</param>
		/// <returns>System.Collections.Generic.HashSet&lt;System.Int32&gt;.</returns>
		public static HashSet<int> PivotsByTopVolumes(Info dinfo, object param)
		{
			var d2v = dinfo.D2Vol;
			// The param must be a boxed int; a double such as 3.0 returns null. Take with a count
			// of zero or less gives an empty set.
			if (d2v == null || (!(param is int))) return null;

			var orderedList = d2v.OrderByDescending(kv => kv.Value).Select(kv => kv.Key);
			return new HashSet<int>(orderedList.Take((int)param));//domains with top most volume
		}

		/// <summary>
		/// Pivots by average tet quality.
		/// </summary>
		/// <param name="dinfo">The dinfo.</param>
		/// <param name="param">The parameter.</param>
		/// <returns>System.Collections.Generic.HashSet&lt;System.Int32&gt;.</returns>
		public static HashSet<int> PivotsByAverageTetQuality(Info dinfo, object param)
		{
			var t2q = dinfo.Tet2Q;
			// The quality map is checked for null, but DomToTets is not.
			if (t2q == null || (!(param is double))) return null;

			double tol = (double)param;

			HashSet<int> newKeys = new HashSet<int>();
			foreach (var kvpDom in dinfo.DomToTets)
			{
				List<(int, int, int, int)> tets = kvpDom.Value;
				if (tets == null || tets.Count == 0) continue;

				double volTotal = 0, weightedQ = 0;

				double _q = 0;
				double _vol = 0;
				foreach (var tet in tets)
				{
					// Tets that are invalid, have no stored quality or have a NaN volume are left
					// out of both the weighted sum and the volume total.
					if (tet.IsInvalid())
						continue;

					if (!t2q.TryGetValue(tet, out _q))
						continue;

					_vol = MeshUtility.Tet.GetVolume(tet, dinfo.Pts);
					if (double.IsNaN(_vol))
						continue;

					volTotal += _vol;
					// This is a volume-weighted mean. Qualities 0.8 and 0.4 with volumes 3 and 1
					// give (2.4 + 0.4) / 4 = 0.7.
					weightedQ += _q * _vol;

				}
				// A domain with no usable volume is never kept.
				if (volTotal < 1e-12)
					continue;
				// The test is written as not less than, so a mean equal to tol is kept.
				if (!((weightedQ / volTotal) < tol))
					newKeys.Add(kvpDom.Key);
			}

			return newKeys;
		}
	}
}
