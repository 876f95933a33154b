/*
 * Turns a list of data type names into builders, one per name and in input order. The material
 * name gets a material-specific creator; every other name gets a statistics-keeping builder.
 */
using BlockModel;
using static BlockModel.DataTypeNameSet;
using System.Collections.Generic;

namespace RS3
{
    /// <summary>
    /// implementation of data set factory specifically for RS3
    /// </summary>
    public class RS3BlockModelDataTypeFactory : BlockModelDataTypeFactory<BlockModelDataTypeNames>
    {
        public RS3BlockModelDataTypeFactory(RS3BlockModelDataTypeNames nameSet):
            base(nameSet)
        {
        }

        public override IEnumerable<BlockModel.BlockModelDataType.BlockModelDataTypeCreator> GetDataTypeBuilders(IEnumerable<DataTypeName> name)
        {
            // The builders are produced lazily, so none is created until the caller enumerates the
            // result.
            foreach (var dataName in name)
            {
                if (dataName == NameSet.Material)
                {
                    yield return new MaterialExample.creator(dataName);
                    continue;
                }
                yield return new StatsHavingBlockModelDataTypeTest.BlockModelDataTypeTestBuilderStats(dataName);
            }
        }
    }
}
