/*
 * Compares sorted sets of string–int pairs position by position in sorted order, and hashes a set
 * by summing each pair's integer and string hash, so equal sets hash alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
	public class IDEqualityComparer : IEqualityComparer<SortedSet<(string, int)>>
	{
		public bool Equals(SortedSet<(string, int)> s1, SortedSet<(string, int)> s2)
		{
			if (s1 == null || s2 == null || s1.Count != s2.Count)
			{
				return false;
			}

			bool res = true;
			for (int i = 0; i < s1.Count; i++)
			{
				// One mismatch leaves res false, though the loop still visits every position.
				res &= s1.ElementAt(i).Item1 == s2.ElementAt(i).Item1 && s1.ElementAt(i).Item2 == s2.ElementAt(i).Item2;
			}

			return res;
		}

		public int GetHashCode(SortedSet<(string, int)> s)
		{
			int res = 0;

			foreach (var item in s)
			{
				res += item.Item2 + item.Item1.GetHashCode();
			}
			return res;
		}
	}
}
