/*
 * Adds nothing to the base bolt data except a Clone that keeps the clone's type and ties it to the
 * same project.
 */
using System.Windows.Media;
using LORRAVIA;

namespace JointBlock_Model
{
    /// <summary>
    /// A bolt property of the jointed block model.
    /// </summary>
    public class BlockJointBoltData : BoltData
    {
        public BlockJointBoltData(IStagedProject project, string name, Color colour) : base(project, name, colour)
        {
        }

        public BlockJointBoltData(IStagedProject project) : base(project)
        {
        }

        public BlockJointBoltData(BlockJointBoltData other, IStagedProject project) : base(other, project)
        {
        }

        public override object Clone()
        {
            // Goes through the copy constructor with this bolt's StagedProject, so the clone is a
            // BlockJointBoltData of the same project.
            return new BlockJointBoltData(this, StagedProject);
        }
    }
}
