/*
 * Block model converter that identifies each geometry node by its UID; a null node gives a null
 * identifier.
 */
namespace LORRAVIA
{
    public class GeometryToBlockModelConverter : GeometryToBlockModelConverterBase
    {
        public GeometryToBlockModelConverter(BlockModel.BlockModelParameters param) : base(param)
        { }
        
        protected override string idSelector(GeometryNode node)
        {
            return node?.UID;
        }
    }
}
