/*
 * Index checks and subset extraction for lists. The validity tests accept an index in [0, Count)
 * and reject null collections. SubSet uses them to pick items by position and skips out-of-range
 * indices.
 */
using System.Collections.Generic;
using System.Linq;

namespace EntityOperators
{
	public static class IndexExtension
	{
		public static bool IsValidIndex<T>(this ICollection<T> array, int index)
		{
			return array != null && 0 <= index && index < array.Count;
		}

		public static bool IsValidReadOnlyCollectionIndex<T>(this IReadOnlyCollection<T> array, int index)
		{
			return array != null && 0 <= index && index < array.Count;
		}

		public static bool IsValidIndex<T>(this ICollection<T> array, params int[] indices)
		{
			return IsValidIndex(array, indices.AsEnumerable());
		}

		/// <summary>
		/// True for an empty index set; false at the first index outside the collection.
		/// </summary>
		public static bool IsValidIndex<T>(this ICollection<T> array, IEnumerable<int> indices)
		{
			if (array == null || indices == null) { return false; }
			foreach (int index in indices)
			{
				if (0 > index || index >= array.Count) { return false; }
			}
			return true;
		}

		public static bool IsValidReadOnlyCollectionIndex<T>(this IReadOnlyCollection<T> array, params int[] indices)
		{
			return IsValidReadOnlyCollectionIndex(array, indices.AsEnumerable());
		}

		public static bool IsValidReadOnlyCollectionIndex<T>(this IReadOnlyCollection<T> array, IEnumerable<int> indices)
		{
			if (array == null || indices == null) { return false; }
			foreach (int index in indices)
			{
				if (0 > index || index >= array.Count) { return false; }
			}
			return true;
		}

		public static List<T> SubSet<T>(this IList<T> l, params int[] ids)
		{
			return l.SubSet(ids.AsEnumerable());
		}

		/// <summary>
		/// Keeps the order and repeats of ids: ids 2, 2, 7 on a five-item list give item 2 twice.
		/// </summary>
		public static List<T> SubSet<T>(this IList<T> l, IEnumerable<int> ids)
		{
			if (l == null || ids == null) { return null; }
			return ids.Where(id => l.IsValidIndex(id)).Select(id => l[id]).ToList();
		}

		public static List<T> SubSet<T>(this IList<T> l, out int[] i2o, params int[] ids)
		{
			return l.SubSet(ids, out i2o);
		}

		/// <summary>
		/// i2o maps each input index to its position in the result, or -1; a repeated id keeps its
		/// last position. Example: five items and ids 3, 1, 9 give items 3 and 1 and i2o -1, 1, -1,
		/// 0, -1.
		/// </summary>
		public static List<T> SubSet<T>(this IList<T> l, IEnumerable<int> ids, out int[] i2o)
		{
			i2o = null;
			if (l == null || ids == null) { return null; }

			i2o = Enumerable.Repeat(-1, l.Count).ToArray();
			List<T> os = new List<T>();
			foreach (var id in ids)
			{
				if (l.IsValidIndex(id))
				{
					i2o[id] = os.Count;
					os.Add(l[id]);
				}
			}

			return ids.Where(id => l.IsValidIndex(id)).Select(id => l[id]).ToList();
		}
	}
}
