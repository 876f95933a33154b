namespace Rocfall3
{
    public partial class RocfallSlopeNode
    {
        /// <summary>
        /// The label the slope node is saved under (the node reader's case for it).
        /// </summary>
        public const string NodeFileLabel = "RocfallSlopeNode";

        public const string SlopeNodeNonDeletableMessage = "Cannot delete the Slope node; use Clear Slope Surface to remove the slope";
    }
}
