/*
 * Block model converter that identifies each geometry node by the ID of the property applied to it
 * in one fixed stage, which must be given when the converter is built.
 */
using System;

namespace LORRAVIA
{
    public class GeometryToBlockModelConverterByStage : GeometryToBlockModelConverterBase
    {
        public readonly Stage Stage;
        public GeometryToBlockModelConverterByStage(BlockModel.BlockModelParameters param, Stage stage) : base(param)
        {
            Stage = stage ?? throw new ArgumentNullException($"{nameof(stage)} cannot be null");
        }
        protected override string idSelector(GeometryNode node)
        {
            if (node == null)
            {
                return null;
            }
            // A null property for this stage also gives a null identifier.
            return node.AppliedProperties[Stage]?.ID;
        }
    }
}
