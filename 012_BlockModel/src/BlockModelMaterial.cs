/*
 * Wraps one material property so it can appear as a single display node inside a block model's
 * property tree.
 */
using LORRAVIA;

namespace BlockModel
{
    public class BlockModelMaterial : IRFCProperty
    {
        public BlockModelMaterial(PropertyData mat)
        {
            Mat = mat;
        }

        [DisplayProperty("Material", "Mat")]
        [System.ComponentModel.DisplayName("Material")]
        [PropertyDataProperty(true)]
        public PropertyData Mat { get; set; }

        /// <summary>
        /// Adds the Mat node only when a project is given; otherwise the tree holds just its root.
        /// </summary>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);

            if (proj != null)
            {
                tree.AddNodeToRoot("Mat", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.NONE));
            }

            return tree;
        }
    }

}
