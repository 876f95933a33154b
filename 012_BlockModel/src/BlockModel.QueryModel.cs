/*
 * Holds a block model's data types by name, the combined index bounds of those types and the
 * coordinate system, and answers which block indices belong to the model. Membership questions go
 * to a BlockModelQueryCache, which BlockModelNew fills once at the end of its constructor by
 * walking every index of every data type it holds. Lookups by name return null when the name is
 * missing or the stored type doesn't match the requested one. UpdateDataTypeKeys renames data
 * types by position and can also append extra data types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Windows;
using System.Numerics;

using LORRAVIA;
using devDept.Geometry;

namespace BlockModel
{
    //new IBlockModelQuery and its subfamily
    using Vec3 = System.ValueTuple<double, double, double>;
    using IndexVec3 = System.ValueTuple<int, int, int>;

    /// <summary>
    /// Subclasses store indices through AddIndex and answer the two query methods from that
    /// storage; this base class only drives the one-time fill from a block model.
    /// </summary>
    public abstract class BlockModelQueryCache : IBlockModelQuery, IIndexableBlockModelQuery
    {
        protected abstract void AddIndex(in IndexVec3 index);

        /// <summary>
        /// Guards InitializeToBlockModel so that a cache is filled by at most one block model.
        /// </summary>
        bool initialized = false;

        //virtual allows GPU caching

        public abstract IEnumerable<IndexVec3> IndicesInQuery();
        public abstract bool IsIndexInQuery(in IndexVec3 index);

        public virtual void InitializeToBlockModel(BlockModelNew ToUse) {
            // A second call throws before anything is added, so one cache instance can't be handed
            // to two BlockModelNew objects.
            if (initialized) { throw new System.InvalidOperationException("BlockModelQueryCache can only be intialized once"); }
            initialized = true;

            // An index held by several data types reaches AddIndex once per type, e.g. the same
            // block in two data types gives two calls.
            foreach(var bmDataType in ToUse.GetAllDataTypes()){
                foreach(var index in bmDataType.IndicesInQuery()){
                    AddIndex(index);
                }
            }
        }
    }

    public class BlockModelNew : IBlockModelQuery, IIndexableBlockModelQuery, IBoundedBlockModelQuery
    {
        Dictionary<DataTypeNameSet.DataTypeName,BlockModelDataType> DataTypes;//NOTE: Framework also extends to Secondary Properties (where we allow chemistry on a level above the intact strength)
        BlockModelQueryCache cache;
        public IBlockModelCoordinateSystemNamedWithNamedBlockPositions Coordinates { get; }

        /// <summary>
        /// Combined bounds of the data types passed at construction; no method in this class
        /// recomputes them.
        /// </summary>
        Tuple<IndexVec3,IndexVec3> minMax;

        public BlockModelNew(IBlockModelCoordinateSystemNamedWithNamedBlockPositions Coordinates, BlockModelQueryCache cache, IEnumerable<BlockModelDataType> dataTYpes){
            this.Coordinates = Coordinates;
            DataTypes = new Dictionary<DataTypeNameSet.DataTypeName,BlockModelDataType>();
            foreach(var dataType in dataTYpes){
                // Dictionary.Add throws if two data types share the same DataName.
                DataTypes.Add(dataType.DataName,dataType);
            }
            // The dataTYpes sequence is enumerated a second time here, after the dictionary is
            // filled.
            minMax = BoundingMinMaxHelper.CombineMinMaxes(dataTYpes);
            this.cache = cache;
            // Must stay last: the cache reads GetAllDataTypes, so the dictionary has to be filled
            // before this call.
            this.cache.InitializeToBlockModel(this);//NOTE: workaround to allow caches to be configured after construction time, and not be bog-slow
        }

        public IEnumerable<IndexVec3> IndicesInQuery()
        {
            // Answered entirely by the cache.
            return cache.IndicesInQuery();
        }

        public bool IsIndexInQuery(in IndexVec3 index)
        {
            return cache.IsIndexInQuery(index);
        }

        public Tuple<IndexVec3,IndexVec3> GetBoundingMinMax() { return minMax; }

        public IEnumerable<BlockModelDataType> GetAllDataTypes(){
            return DataTypes.Values;
        }

        public IEnumerable<DataTypeNameSet.DataTypeName> GetAllDataTypeNames(){
            return DataTypes.Keys;
        }

        /// <summary>
        /// Renames data types by position, in the order the values enumerate. Returns false when
        /// the number of existing types differs from the number of new keys.
        /// </summary>
        public bool UpdateDataTypeKeys(IReadOnlyList<DataTypeNameSet.DataTypeName> newKeys, Dictionary<DataTypeNameSet.DataTypeName, BlockModelDataType> extraDataTypes = null)
        {
            var templist = new List<BlockModelDataType>(DataTypes.Values);
            var tempkeyslist = new List<DataTypeNameSet.DataTypeName>(DataTypes.Keys);

            // Each existing type needs exactly one new key.
            if (templist.Count != newKeys.Count)
            {
                // Nothing has been changed yet on this path, so the model keeps its old names.
                return false;
            }
            foreach(var k in tempkeyslist){
                // The keys were copied to a list first because removing entries while enumerating
                // the live Keys collection would throw.
                this.DataTypes.Remove(k);
            }
            for (int i = 0; i < templist.Count; ++i)
            {
                var dt = templist[i];
                // The data type object is renamed as well, so its DataName keeps matching its
                // dictionary key.
                dt.DataName = newKeys[i];
                // The old keys are removed first, so a new key may equal any current key.
                this.DataTypes.Add(newKeys[i],dt);
            }
            var numExtra=0;
            // Extras are added after the renames; an extra key equal to one of newKeys makes Add
            // throw.
            if(extraDataTypes != null&&extraDataTypes.Any()){
                numExtra = extraDataTypes.Count;
                foreach(var e in extraDataTypes){
                    this.DataTypes.Add(e.Key,e.Value);
                }
            }

            // Subtracting the extras leaves the renamed count, e.g. 3 new keys plus 2 extras gives
            // 5 - 2 = 3, so the method returns true.
            if(DataTypes.Count-numExtra==newKeys.Count){
                return true;
            }
            return false;
        }

        public BlockModelDataType TryGetDataType(DataTypeNameSet.DataTypeName name)
        {
            BlockModelDataType ret;
            if (DataTypes.TryGetValue(name, out ret))
            {
                return ret;
            }
            else { return null; }
        }

        
        //NOTE: Variance Hack Causes Unchecked Cast
        public BlockModelDataType<T> TryGetDataType<T>(DataTypeNameSet.DataTypeName name)
        {
            BlockModelDataType ret;
            if (DataTypes.TryGetValue(name, out ret))
            {
                // `as` gives null when the stored type isn't a BlockModelDataType<T>, so a null
                // result means either a missing name or a different element type.
                return ret as BlockModelDataType<T>;
            }
            else { return null; }
        }

        public T TryGetExactDataType<T>(DataTypeNameSet.DataTypeName name) where T : BlockModelDataType{
            BlockModelDataType ret;
            if (DataTypes.TryGetValue(name, out ret))
            {
                // Gives the same null result for a missing name as for a stored type not
                // assignable to T.
                return ret as T;
            }
            else { return default(T); }
        }

        /// <summary>
        /// The explicit interface member forwards to the public method, so both routes reach the
        /// cache.
        /// </summary>
        bool IIndexableBlockModelQuery.IsIndexInQuery(in IndexVec3 index){
            return IsIndexInQuery(index);
        }
    }



}
