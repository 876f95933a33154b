using System.ComponentModel;

namespace GarveNix
{
    /// <summary>
    /// Which blocks a chart takes its samples from.
    /// </summary>
    public class BlockPickerModel
    {
        public enum BlockPickerOption
        {
            [Description("All Blocks")]
            AllBlocks,
            [Description("All Visible Blocks")]
            AllVisibleBlocks,
            [Description("Current Result Set")]
            CurrentResultSet,
            [Description("Visible Blocks")]
            VisibleBlocks,
            [Description("Single Block")]
            SingleBlock
        }

        public BlockPickerOption blockPickerOption { get; set; } = BlockPickerOption.AllBlocks;

        /// <summary>
        /// The modeler ID of the block picked with SingleBlock.
        /// </summary>
        public int BlockID { get; set; }
    }
}
