/*
 * Picks a builder for each requested data type name: material gets the material creator and every
 * other name gets the stats-having builder. Builders are yielded lazily, one per name, in input
 * order.
 */
using static BlockModel.DataTypeNameSet;
using BlockModel;
using System.Collections.Generic;



namespace Slide3BlockModel
{
    public class Slide3BlockModelDataTypeFactory : BlockModelDataTypeFactory<BlockModelDataTypeNames>
    {
        public Slide3BlockModelDataTypeFactory(Slide3BlockModelDataTypeNames nameSet) : base(nameSet)
        {
        }


        public override IEnumerable<BlockModelDataType.BlockModelDataTypeCreator> GetDataTypeBuilders(
            IEnumerable<DataTypeName> name)
        {
            // Lazy iteration means each enumeration creates new builder objects.
            foreach (var t in name)
            {
                if (t == NameSet.Material)
                    yield return new MaterialExample.creator(t);
                else
                    yield return new StatsHavingBlockModelDataTypeTest.BlockModelDataTypeTestBuilderStats(t);
            }
        }



    }

}
