/*
 * Holds the metadata attached to an input or output and finds entries by type. Each constructor
 * copies the given entries into a private list, so later changes to the caller's collection do not
 * reach the set.
 */
using System.Collections.Generic;
using System.Linq;

namespace OperationFramework.MetaData
{
    public class MetaDataSet
    {


        private readonly List<IMetaData> metaData;

        public MetaDataSet(IEnumerable<IMetaData> datas)
        {
            this.metaData=new List<IMetaData>(datas);
        }

        public MetaDataSet(params IMetaData[] datas)
        {
            this.metaData=new List<IMetaData>(datas);
        }

        public IEnumerable<IMetaData> AllMetaData => metaData;

        public IEnumerable<T> AllMetaDataByType<T>() where T:IMetaData => metaData.OfType<T>();



        /// <summary>
        /// Throws InvalidOperationException when no entry of type T exists; use
        /// TryGetMetaDataByType when absence is expected.
        /// </summary>
        public T MetaDataByType<T>() where T:IMetaData => metaData.OfType<T>().First();

        /// <summary>
        /// Returns false and default(T) when nothing matches, and the first match when several do.
        /// </summary>
        public bool TryGetMetaDataByType<T>(out T metaDataOut)where T:IMetaData { 
            var found = metaData.OfType<T>();
            metaDataOut = found.FirstOrDefault();
            return found.Any();
        }

    }
}
