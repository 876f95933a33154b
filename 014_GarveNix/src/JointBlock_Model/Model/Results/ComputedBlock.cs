/*
 * ComputedBlock bundles one block's analysis outputs: its generator ID and modeler ID, a display
 * color, the kinematic results, the block definition, statistics and joint water-pressure data.
 * Each Update method replaces one of these. ClearKinematicResults drops the three analysis outputs
 * but keeps the identity, color and definition. ComputedBlockFileIO saves only the modeler ID, the
 * color and the kinematic results, in that order. Reading rebuilds a block whose BlockID comes
 * from the stored results and whose definition, statistics and water-pressure data are left unset.
 */
using System.Drawing;
using BlockGenerator;
using BlockKinematicEngine;
using KinematicEngine;
using LORRAVIA;

namespace JointBlock_Model.Model.Results
{
    public class ComputedBlock
    {
        public ComputedBlock(string blockID, int modelerBlockID)
        {
            BlockID = blockID;
            ModelerBlockID = modelerBlockID;
        }

        public ComputedBlock(string blockID, int modelerBlockID, Color randomColor, BlockResults kinematicBlockResults)
        {
            BlockID = blockID;
            ModelerBlockID = modelerBlockID;
            RandomColor = randomColor;
            KinematicBlockResults = kinematicBlockResults;
        }

        /// <summary>
        /// The kinematic results are rebuilt through the BlockResults copy constructor, while
        /// BlockDef is the same reference as in the source. StatsResults and
        /// jointsWaterPressureData are not carried over and stay null.
        /// </summary>
        public ComputedBlock(ComputedBlock other)
        {
            BlockID = other.BlockID;
            ModelerBlockID = other.ModelerBlockID;
            RandomColor = other.RandomColor.DeepCopyClone();
            KinematicBlockResults = new BlockResults(other.KinematicBlockResults);
            BlockDef = other.BlockDef;
        }

        public void UpdateKinematicBlockResults(BlockResults kinematicBlockResults)
        {
            KinematicBlockResults = kinematicBlockResults;
        }

        public void UpdateBlockDef(BlockDefinition BlockDef)
        {
            this.BlockDef = BlockDef;
        }

        public void UpdateStats(BlockKinematicEngine.Statistics.StatisticalResults StatsResults)
        {
            this.StatsResults = StatsResults;
        }

        public void UpdateWaterPressure(BlockWaterPressureContour jointsWaterPressureData)
        {
            this.jointsWaterPressureData = jointsWaterPressureData;
        }

        /// <summary>
        /// Resets the block for a fresh kinematic run while keeping its IDs, color and BlockDef.
        /// </summary>
        public void ClearKinematicResults()
        {
            KinematicBlockResults = null;
            StatsResults = null;
            jointsWaterPressureData = null;
        }

        public void UpdateRandomColor(Color randomColor)
        {
            RandomColor = randomColor;
        }

        public string BlockID { get; }

        public int ModelerBlockID { get; }

        public BlockResults KinematicBlockResults { get; private set; }

        public BlockDefinition BlockDef { get; private set; }

        public Color RandomColor { get; private set; }

        public BlockKinematicEngine.Statistics.StatisticalResults StatsResults { get; private set; }

        public BlockWaterPressureContour jointsWaterPressureData { get; private set; }
    }

    public class ComputedBlockFileIO
    {
        /// <summary>
        /// Writes only R, G and B as bytes inside a nested "RandomColor" element; alpha is not
        /// stored.
        /// </summary>
        static void WriteColor(Color color, SerialHierarchicalObjectElement _sho)
        {
            SerialHierarchicalObjectElement _shoColor = _sho.beginWriteNewObject("RandomColor");
            _shoColor.Write(color.R);
            _shoColor.Write(color.G);
            _shoColor.Write(color.B);
            _sho.endWriteNewObject();
        }

        /// <summary>
        /// Reads the three bytes back in the order WriteColor wrote them. Color.FromArgb(r, g, b)
        /// gives a fully opaque color, and a missing element falls back to Black.
        /// </summary>
        static Color ReadColor(SerialHierarchicalObjectElement sho)
        {
            SerialHierarchicalObjectElement _shocolor = sho.ReadObjectElement("RandomColor");
            if (_shocolor != null)
            {
                byte r = _shocolor.ReadByte();
                byte g = _shocolor.ReadByte();
                byte b = _shocolor.ReadByte();
                return Color.FromArgb(r,g,b);
            }
            return Color.Black;
        }

        /// <summary>
        /// Write order is modeler ID, color, then results, and ReadComputedBlock must read in the
        /// same order. BlockID is not written directly because it travels inside the block results.
        /// </summary>
        static public void WriteComputedBlock(ComputedBlock computedBlock, SerialHierarchicalObjectElement sho)
        {
            sho.Write(computedBlock.ModelerBlockID);
            WriteColor(computedBlock.RandomColor, sho);
            BlockKinematicEngine.FileIO.BlockResultsIO.WriteBlockResults(computedBlock.KinematicBlockResults, sho);
        }

        static public ComputedBlock ReadComputedBlock(SerialHierarchicalObjectElement sho)
        {
            int modelerBlockID = sho.ReadInt32();
            Color color = ReadColor(sho);
            var blockResults =
                BlockKinematicEngine.FileIO.BlockResultsIO.ReadBlockResults(sho);
            // The block ID is taken from the read results, so a null result leaves nothing to
            // build the block from and the method returns null.
            if (blockResults != null)
            {
                var computedBlock = new ComputedBlock(blockResults.BlockID, modelerBlockID,
                    color, blockResults);
                return computedBlock;
            }
            return null;
        }
    }
}
