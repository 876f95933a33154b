namespace Rocfall3
{
    public partial class ClearRocfallSlopeSurfaceAction
    {
        /// <summary>
        /// The slope node the action deletes.
        /// </summary>
        public RocfallSlopeNode Slope { get; private set; }
    }
}
