// Stand-in for KinematicEngine.WaterPressureResults (the water pressure results of a kinematic
// engine run, engine library not in this source): one contour per block, keyed by block ID.
using System.Collections.Generic;

namespace KinematicEngine
{
    public class WaterPressureResults
    {
        private readonly Dictionary<string, BlockWaterPressureContour> _blockID2WaterPressureData = new Dictionary<string, BlockWaterPressureContour>();

        public IReadOnlyDictionary<string, BlockWaterPressureContour> BlockID2WaterPressureData => _blockID2WaterPressureData;

        /// <summary>
        /// A block already present gets the new contour in place of its old one.
        /// </summary>
        public void AddFaceWaterPressureData(BlockWaterPressureContour blockWaterPressureContour)
        {
            _blockID2WaterPressureData[blockWaterPressureContour.BlockID] = blockWaterPressureContour;
        }

        /// <summary>
        /// Leaves the contour as it was when the block has none.
        /// </summary>
        public bool TryGetBlockWaterPressureData(string blockID, ref BlockWaterPressureContour blockWaterPressureContour)
        {
            if (_blockID2WaterPressureData.TryGetValue(blockID, out BlockWaterPressureContour found))
            {
                blockWaterPressureContour = found;
                return true;
            }
            return false;
        }
    }
}
