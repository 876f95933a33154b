/*
 * Exposes, for each block present in an index query, the faces whose neighbouring block is absent.
 * Faces are recomputed from blocksIndex on every call. The separate blocks query only supplies the
 * candidate indices that IndicesInQuery filters, and the explicit interface members forward to the
 * public ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace BlockModel
{
    public class BlockModelFaceMap : IBlockModelQuery, IValueHavingBlockModelQuery<NamedBlockFaces.NamedBlockFacesList>, IIndexableBlockModelQuery
    {
        private Dictionary<(int, int, int), NamedBlockFaces.NamedBlockFacesList> internalData = new Dictionary<(int, int, int), NamedBlockFaces.NamedBlockFacesList>();
        private readonly IIndexableBlockModelQuery blocksIndex;
        private readonly IBlockModelQuery blocks;

        public BlockModelFaceMap(IBlockModelQuery blocks, IIndexableBlockModelQuery blocksIndex)
        {
            this.blocksIndex = blocksIndex;
            this.blocks = blocks;
        }

        private NamedBlockFaces.NamedBlockFacesList GetFaceFromIndex(in (int i, int j, int k) ind)
        {
            var indInternal = ind;
            // indInternal exists because C# lambdas cannot capture an in parameter. A block
            // outside the index gets an empty face list.
            if (blocksIndex.IsIndexInQuery(in indInternal))
            {
                return new NamedBlockFaces.NamedBlockFacesList(NamedBlockFaces.Faces.Where(x => !blocksIndex.IsIndexInQuery(x.GetIndexAdjacentToFace(indInternal))));
            }
            return new NamedBlockFaces.NamedBlockFacesList(Array.Empty<NamedBlockFaces>());
        }
        public NamedBlockFaces.NamedBlockFacesList GetValue(in (int i, int j, int k) index)
        {
            return GetFaceFromIndex(in index);
        }

        public IEnumerable<(int i, int j, int k)> IndicesInQuery()
        {
            // Every candidate from blocks has its faces recomputed, so cost scales with candidates
            // times faces checked.
            return blocks.IndicesInQuery().Where(x => GetFaceFromIndex(in x).Any());
        }


        public bool TryGetValue(in (int i, int j, int k) index, out NamedBlockFaces.NamedBlockFacesList ret)
        {
            ret = GetFaceFromIndex(in index);
            // Returns true only when the block exists and has an exposed face; ret is set even
            // when empty.
            return ret.Any();
        }

        public bool IsIndexInQuery(in (int i, int j, int k) index)
        {
            var indInternal = index;
            return blocksIndex.IsIndexInQuery(in indInternal) && NamedBlockFaces.Faces.Where(x => !blocksIndex.IsIndexInQuery(x.GetIndexAdjacentToFace(indInternal))).Any();
        }

        bool IValueHavingBlockModelQuery<NamedBlockFaces.NamedBlockFacesList>.TryGetValue(in (int i, int j, int k) index, out NamedBlockFaces.NamedBlockFacesList ret)
        {
            return TryGetValue(in index, out ret);
        }

        NamedBlockFaces.NamedBlockFacesList IValueHavingBlockModelQuery<NamedBlockFaces.NamedBlockFacesList>.GetValue(in (int i, int j, int k) index)
        {
            return GetValue(in index);
        }

        bool IIndexableBlockModelQuery.IsIndexInQuery(in (int i, int j, int k) index)
        {
            return IsIndexInQuery(in index);
        }
    }
}
