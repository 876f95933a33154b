/*
 * Sequence helpers for wrapping a single value or a null sequence, flattening triangles,
 * tetrahedra, edges and points into flat int, double or byte arrays, finding the index of a
 * minimum or maximum, and lazily creating instances. The flattening methods write each element's
 * fields in order, so the k-th written triangle starts at 3k and the k-th point in a byte array at
 * 24k. Elements are filtered through WhereInstanced or IsInvalid before they are written.
 */
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EntityOperators
{
	public static class IEnumerableExtension
	{
		/// <summary>
		/// Yields the value once, null included, when enumerated.
		/// </summary>
		public static IEnumerable<T> GetEnumerable<T>(this T one)
		{
			yield return one;
		}

		public static IEnumerable<T> GetInstanced<T>(this IEnumerable<T> ie)
		{
			// Lets callers enumerate a possibly null sequence without a check.
			return ie ?? Enumerable.Empty<T>();
		}

		public static IEnumerable<T> WhereInstanced<T>(this IEnumerable<T> ie) where T : class
		{
			// A null sequence stays null; only null items are removed.
			return ie?.Where(item => item != null);
		}

		public static int[] Serialize(this IEnumerable<Tuple<int, int, int, int>> tets)
		{
			if (tets == null) { return null; }

			// Four ints per non-null tetrahedron, sized from the same count that WhereInstanced
			// keeps.
			int[] output = new int[2 * 2 * tets.Count(tet => tet != null)];
			int index = 0;
			foreach (Tuple<int, int, int, int> tet in tets.WhereInstanced())
			{
				output[index++] = tet.Item1;
				output[index++] = tet.Item2;
				output[index++] = tet.Item3;
				output[index++] = tet.Item4;
			}
			return output;
		}

		public static int[] Serialize(this IEnumerable<(int, int, int, int)> tets)
		{
			if (tets == null) { return null; }

			int[] output = new int[2 * 2 * tets.Count()];
			int index = 0;
			foreach ((int a, int b, int c, int d) in tets.Where(tet => !tet.IsInvalid()))
			{
				output[index++] = a;
				output[index++] = b;
				output[index++] = c;
				output[index++] = d;
			}
			return output;
		}

		public static int[] Serialize(this IEnumerable<IndexTriangle> mts)
		{
			if (mts == null) { return null; }

			int[] output = new int[3 * mts.Count(mt => mt != null)];
			int index = 0;
			foreach (IndexTriangle mt in mts.WhereInstanced())
			{
				output[index++] = mt.V1;
				output[index++] = mt.V2;
				output[index++] = mt.V3;
			}
			return output;
		}

		public static byte[] ByteArray(this IEnumerable<IndexTriangle> mts)
		{
			// Copies the four bytes of vid at index in BitConverter's machine byte order and
			// returns the next free index.
			int to_bytes(int vid, byte[] bts, int index)
			{
				if (bts == null) { return index; }

				foreach (byte b in BitConverter.GetBytes(vid))
				{
					bts[index++] = b;

				}
				return index;
			}

			if (mts == null) { return null; }

			// Twelve bytes per non-null triangle: three indices of four bytes each.
			byte[] output = new byte[3 * mts.Count(mt => mt != null) * 4];
			int index = 0;
			foreach (IndexTriangle mt in mts.WhereInstanced())
			{
				index = to_bytes(mt.V1, output, index);
				index = to_bytes(mt.V2, output, index);
				index = to_bytes(mt.V3, output, index);
			}
			return output;
		}

		public static int[] Serialize(this IEnumerable<Tuple<int, int>> es)
		{
			if (es == null) { return null; }

			int[] output = new int[2 * es.Count()];
			int index = 0;
			foreach (Tuple<int, int> e in es.WhereInstanced())
			{
				output[index++] = e.Item1;
				output[index++] = e.Item2;
			}
			return output;
		}

		public static int[] Serialize(this IEnumerable<(int, int)> es)
		{
			if (es == null) { return null; }

			int[] output = new int[2 * es.Count()];
			int index = 0;
			foreach ((int a, int b) in es.Where(e => !e.IsInvalid()))
			{
				output[index++] = a;
				output[index++] = b;
			}
			return output;
		}

		public static double[] Serialize(this IEnumerable<Point3D> pts)
		{
			if (pts == null) { return null; }

			double[] output = new double[3 * pts.Count()];
			int index = 0;
			foreach (Point3D pt in pts.WhereInstanced())
			{
				output[index++] = pt.X;
				output[index++] = pt.Y;
				output[index++] = pt.Z;
			}
			return output;
		}

		public static byte[] ByteArray(this IEnumerable<Point3D> pts)
		{
			int to_bytes(double coord, byte[] bts, int index)
			{
				if (bts == null) { return index; }

				foreach (byte b in BitConverter.GetBytes(coord))
				{
					bts[index++] = b;
				}
				return index;
			}

			if (pts == null) { return null; }

			// Twenty-four bytes per non-null point: three eight-byte doubles.
			byte[] output = new byte[3 * pts.Count(pt => pt != null) * 8];
			int index = 0;
			foreach (Point3D pt in pts.WhereInstanced())
			{
				index = to_bytes(pt.X, output, index);
				index = to_bytes(pt.Y, output, index);
				index = to_bytes(pt.Z, output, index);
			}
			return output;
		}

		public static int IndexOfMin<T>(this IEnumerable<T> source, IComparer<T> comparer = null)
		{
			return source.IndexOfMin(out _, comparer);
		}

		public static int IndexOfMin<T>(this IEnumerable<T> source, out T found, IComparer<T> comparer = null)
		{
			Func<int, bool> handler = comparison => comparison < 0;
			return source.IndexOfExtrema(out found, handler, comparer);
		}

		public static int IndexOfMax<T>(this IEnumerable<T> source, IComparer<T> comparer = null)
		{
			return source.IndexOfMax(out _, comparer);
		}

		public static int IndexOfMax<T>(this IEnumerable<T> source, out T found, IComparer<T> comparer = null)
		{
			Func<int, bool> handler = comparison => comparison > 0;
			return source.IndexOfExtrema(out found, handler, comparer);
		}

		/// <summary>
		/// Replaces the current best only when the handler accepts the comparison, so ties keep the
		/// earlier index: IndexOfMin on 3, 1, 1, 2 returns 1. Throws ArgumentNullException on null
		/// and IndexOutOfRangeException on an empty sequence; the source is enumerated once by Any
		/// and again by the loop.
		/// </summary>
		public static int IndexOfExtrema<T>(this IEnumerable<T> source, out T found, Func<int, bool> handler, IComparer<T> comparer = null)
		{
			if (source == null)
			{
				found = default;
				throw new ArgumentNullException(nameof(source));
			}

			if (!source.Any())
			{
				found = default;
				throw new IndexOutOfRangeException(nameof(source));
			}

			if (comparer == null) { comparer = Comparer<T>.Default; }
			using (System.Collections.Generic.IEnumerator<T> enumerator = source.GetEnumerator())
			{
				int index_of_extrema = 0;
				enumerator.MoveNext();
				found = enumerator.Current;
				int idx = 0;
				while (enumerator.MoveNext())
				{
					++idx;
					if (handler(comparer.Compare(enumerator.Current, found)))
					{
						index_of_extrema = idx;
						found = enumerator.Current;
					}
				}
				return index_of_extrema;
			}
		}

		public static IEnumerable<T> CreateInstances<T>(int count) where T : new()
		{
			return CreateInstances(count, () => new T());
		}

		/// <summary>
		/// Lazy: creator runs once per item as it is enumerated, runs again on each new
		/// enumeration, and never runs when count is zero or negative.
		/// </summary>
		public static IEnumerable<T> CreateInstances<T>(int count, Func<T> creator)
		{
			int i = 0;
			while (i < count)
			{
				yield return creator();
				++i;
			}
		}
	}
}
