using devDept.Eyeshot.Entities;
using LORRAVIA;

namespace BlockModel
{
    internal interface IEntityBuilder
    {
        /// <summary>
        /// "BuildEntityByProeprtyData" builds [the block model] with its coordinates.
        /// </summary>
        /// <param name="stringIndexable">:
        ///    "Item1" is property name.
        ///    "Item2" is IIndexableBlockModelQuery.
        /// </param>
        Entity BuildEntityByProeprtyData(IBlockModelQuery allBlocks,
            (string, IIndexableBlockModelQuery) stringIndexable,
            IBlockModelCoordinateSystemNamedWithNamedBlockPositions coords);
    }
}
