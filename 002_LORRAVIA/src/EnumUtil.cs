/*
 * Caches per-enum counts of names and of distinct values, which differ when names share a value,
 * and lists the enum's values.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
	public static class EnumUtil<T> where T : Enum
	{
		public static readonly int Count = Enum.GetNames(typeof(T)).Length;

		public static readonly int UniqueValueCount = ((T[])Enum.GetValues(typeof(T))).Distinct().Count();

		public static IEnumerable<T> GetEnumMembers()
		{
			return Enum.GetValues(typeof(T)).OfType<T>();
		}
	}
}
