using System;
using System.Collections.Generic;
using System.Linq;

namespace CADModelSpace2D
{
    /// <summary>
    /// Groups runs of neighbouring items.
    /// </summary>
    public static class EnumerableChunkExtension
    {
        /// <summary>
        /// Splits the sequence into runs of consecutive items with equal keys, in order: keys
        /// 1,1,2,1 give the groups [1,1], [2], [1]. Unlike GroupBy, a key that comes back later starts
        /// a new group.
        /// </summary>
        public static IEnumerable<IGrouping<TKey, TSource>> ChunkBy<TSource, TKey>(this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            var comparer = EqualityComparer<TKey>.Default;
            var chunk = new List<TSource>();
            TKey key = default(TKey);

            foreach (TSource item in source)
            {
                TKey itemKey = keySelector(item);
                if (chunk.Count > 0 && !comparer.Equals(key, itemKey))
                {
                    yield return new Chunk<TKey, TSource>(key, chunk);
                    chunk = new List<TSource>();
                }
                key = itemKey;
                chunk.Add(item);
            }

            if (chunk.Count > 0)
                yield return new Chunk<TKey, TSource>(key, chunk);
        }

        private class Chunk<TKey, TSource> : IGrouping<TKey, TSource>
        {
            private readonly List<TSource> _items;

            public Chunk(TKey key, List<TSource> items)
            {
                Key = key;
                _items = items;
            }

            public TKey Key { get; }

            public IEnumerator<TSource> GetEnumerator() => _items.GetEnumerator();

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
