/*
 * An abstract base that keeps a data type name set and leaves it to subclasses to turn a
 * collection of data type names into data type creators.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace BlockModel
{
    public abstract class BlockModelDataTypeFactory<NameSetType>  where NameSetType : DataTypeNameSet
    {
        public abstract IEnumerable<BlockModelDataType.BlockModelDataTypeCreator> GetDataTypeBuilders( IEnumerable<DataTypeNameSet.DataTypeName> name );
        public BlockModelDataTypeFactory(NameSetType nameSet)
        {
            NameSet = nameSet;
        }
        public NameSetType NameSet { get; }
    }

    

}
