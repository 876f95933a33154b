/*
 * Presents the mean, minimum and maximum of one statistics-bearing data type as display
 * properties, and builds a flat tree of those three nodes that BlockModelFunctionData hangs under
 * the node named after that data type.
 */
using LORRAVIA;
using System;

namespace BlockModel
{
    public class BlockModelDimensionRFCProp : IRFCProperty
    {
        /// <summary>
        /// Each property read calls through to this object, so the shown statistics follow its
        /// current state.
        /// </summary>
        private StatsHavingBlockModelDataTypeTest data;

        [DisplayProperty("Mean", "Mean")]
        public Double Mean => data.mean();
        [DisplayProperty("Min", "Min")]
        public Double Min => data.min();
        [DisplayProperty("Max", "Max")]
        public Double Max => data.max();


        public BlockModelDimensionRFCProp(StatsHavingBlockModelDataTypeTest data)
        {
            this.data = data;
        }

        /// <summary>
        /// With a null project the tree holds only its root, without the three statistic nodes.
        /// </summary>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);

            if (proj != null)
            {
                tree.AddNodeToRoot("Mean", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.NONE));
                tree.AddNodeToRoot("Min", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.NONE));
                tree.AddNodeToRoot("Max", new RFCPropertyNotFilter(eRFCPropertyTreeFilters.NONE));
            }

            return tree;
        }
    }
}
