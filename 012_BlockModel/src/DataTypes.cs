/*
 * Defines the block model data type, which answers index membership, index enumeration and
 * bounding box queries, and its generic form, which holds a value of type T per index. Each data
 * type is filled through a nested creator: callers pass values with their indices to AddData, and
 * BuildDataType returns the instance that was filled. A value query wrapper retries a missed index
 * at a corrected index, and a corrector picks the nearest filled block among the immediate
 * neighbours.
 */
using System;
using System.Collections.Generic;

namespace BlockModel
{
    public abstract class BlockModelDataType<T>: BlockModelDataType, IValueHavingBlockModelQuery<T>
    {
        /// <summary>
        /// This is protected, so values are written through the nested creator or subclasses rather
        /// than by outside callers.
        /// </summary>
        protected abstract void AddData(in (int i, int j, int k) index, in T dataIn);
        public abstract bool TryGetValue(in (int i, int j, int k) index, out T ret);
        public abstract T GetValue(in (int i, int j, int k) index);
        protected BlockModelDataType(DataTypeNameSet.DataTypeName DataName) : base(DataName)
        {

        }
        
        public abstract class BlockModelDataTypeCreatorGeneric : BlockModelDataTypeCreator
        {
            public BlockModelDataTypeCreatorGeneric(DataTypeNameSet.DataTypeName DataName) : base(DataName) 
            { 
            }

            /// <summary>
            /// Values already of type T are stored as they are; others go through
            /// Convert.ChangeType. With T as double, an int 3 is stored as 3.0, and a value that
            /// cannot be converted makes ChangeType throw.
            /// </summary>
            public override void AddData(in object data, in (int i, int j, int k) index)
            {
                if (data is T value2)
                    DataTypeToBuildGeneric.AddData(index, value2);
                else
                    DataTypeToBuildGeneric.AddData(in index, (T)Convert.ChangeType(data, typeof(T)));
            }

            public virtual void AddDataGeneric(in T data, in (int i, int j , int k) index)
            {
                DataTypeToBuildGeneric.AddData(index, data);
            }

            /// <summary>
            /// The as cast yields null when DataTypeToBuild is unset or is not a
            /// BlockModelDataType&lt;T&gt;, and the AddData calls then fail with a null reference.
            /// </summary>
            protected BlockModelDataType<T> DataTypeToBuildGeneric
            {
                get 
                { 
                    return DataTypeToBuild as BlockModelDataType<T>; 
                }
            }

        }
    }

    public abstract class BlockModelDataType : IBlockModelQuery, IIndexableBlockModelQuery, IBoundedBlockModelQuery
    {
        public DataTypeNameSet.DataTypeName DataName { get; set; }

        public abstract class BlockModelDataTypeCreator
        {
            public BlockModelDataTypeCreator(DataTypeNameSet.DataTypeName DataName)
            {
                this.DataName = DataName;
            }

            public DataTypeNameSet.DataTypeName DataName { get; }
            protected BlockModelDataType DataTypeToBuild;

            public abstract void AddData(in object data, in (int i, int j, int k) index );

            /// <summary>
            /// Returns the same instance that the AddData calls filled, not a copy.
            /// </summary>
            public virtual BlockModelDataType BuildDataType()
            {
                return DataTypeToBuild;
            }
        }

        public abstract IEnumerable<(int i, int j, int k)> IndicesInQuery();

        public abstract bool IsIndexInQuery(in (int i, int j, int k) index);

        public abstract Tuple<(int i, int j, int k), (int i, int j, int k)> GetBoundingMinMax();

        protected BlockModelDataType(DataTypeNameSet.DataTypeName DataName)
        {
            this.DataName = DataName;
        }
    }

    
    /// <summary>
    /// Looks an index up directly. Only on a miss with a fixer present does it ask the fixer for a
    /// replacement index and return the lookup there.
    /// </summary>
    public class NearMissCorrectedValueHavingQuery<T>: IValueHavingBlockModelQuery<T>
    {
        private readonly IInvalidBlockQueryIndexFixable<T> _fixer;
        private readonly IValueHavingBlockModelQuery<T> valueHaving;

        public NearMissCorrectedValueHavingQuery(IValueHavingBlockModelQuery<T> valueHaving, IInvalidBlockQueryIndexFixable<T> _fixer)
        {
            this._fixer = _fixer;
            this.valueHaving = valueHaving;
        }

        /// <summary>
        /// Throws InvalidOperationException when neither the index nor its corrected index has a
        /// value.
        /// </summary>
        public T GetValue(in (int i, int j, int k) index)
        {
            if (TryGetValue(in index, out T value))
                return value;
            throw new InvalidOperationException();
        }

        public bool TryGetValue(in (int i, int j, int k) index, out T ret)
        {
            if (valueHaving.TryGetValue(index, out ret))
                return true;
            else
            {
                // A null fixer turns correction off and leaves a plain miss.
                if (_fixer != null)
                {
                    if (_fixer.TryFixInvalidBlockQueryIndex(valueHaving, index, out var fixedIndex))
                    {
                        return valueHaving.TryGetValue(fixedIndex, out ret);
                    }
                }
                return false;
            }
        }

        bool IValueHavingBlockModelQuery<T>.TryGetValue(in (int i, int j, int k) index, out T ret)
        {
            return TryGetValue(in index, out ret);
        }

        T IValueHavingBlockModelQuery<T>.GetValue(in (int i, int j, int k) index)
        {
            return GetValue(in index);
        }
    }

    /// <summary>
    /// Searches the 3x3x3 cube around the index, the index itself included, for the filled block at
    /// the smallest weighted squared distance.
    /// </summary>
    public class AdjoiningNeighborBlockIndexFixer<T>: IInvalidBlockQueryIndexFixable<T>
    {
        private const int SearchRange = 1;
        private static readonly (int x, int y, int z) WEIGHTS = (1, 1, 1);

        public bool TryFixInvalidBlockQueryIndex(IValueHavingBlockModelQuery<T> idMap, (int i, int j, int k) index, out (int i, int j, int k) fixedIndex)
        {
            // When no neighbour has a value, FindClosestBlock returns (int.MaxValue, int.MaxValue,
            // int.MaxValue), and the result is whatever the query reports for that index.
            fixedIndex = FindClosestBlock(index, idMap);

            return idMap.TryGetValue(fixedIndex, out T _);
        }

        private (int i, int j, int k) FindClosestBlock((int i, int j, int k) index, IValueHavingBlockModelQuery<T> idMap)
        {
            var min = (index.i - SearchRange, index.j - SearchRange, index.k - SearchRange);
            var max = (index.i + SearchRange, index.j + SearchRange, index.k + SearchRange);
            
            var minDistance = int.MaxValue;
            (int i, int j, int k) closestIndex = (int.MaxValue, int.MaxValue, int.MaxValue);

            for (int i = min.Item1; i <= max.Item1; i++)
            {
                for (int j = min.Item2; j <= max.Item2; j++)
                {
                    for (int k = min.Item3; k <= max.Item3; k++)
                    {
                        if (idMap.TryGetValue((i, j, k), out var _))
                        {
                            int distance = CalculateWeightedDistance(index, (i, j, k), WEIGHTS);
                            // The strict less-than keeps the first of equal distances in ascending
                            // i, then j, then k order. Around (5,5,5), filled blocks (4,5,5) and
                            // (6,5,5) both score 1 and (4,5,5) wins, while (6,6,5) would score 2.
                            if (distance < minDistance)
                            {
                                minDistance = distance;
                                closestIndex = (i, j, k);
                            }
                        }
                    }
                }
            }

            return closestIndex;
        }

        /// <summary>
        /// Computes a squared distance with per-axis weights. With weights (1,1,1), face neighbours
        /// score 1, edge neighbours 2 and corner neighbours 3.
        /// </summary>
        private int CalculateWeightedDistance((int i, int j, int k) index1, (int i, int j, int k) index2, (int x, int y, int z) weights)
        {
            int di = index1.i - index2.i;
            int dj = index1.j - index2.j;
            int dk = index1.k - index2.k;
            return di * di * weights.x + dj * dj * weights.y + dk * dk * weights.z;
        }
    }
}
