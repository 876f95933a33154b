// Stand-in for BlockGenerator.AdjacentBlockJointID (a neighbour of a block, engine library not in
// this source): the neighbouring block and the joint the two blocks share.
using System;

namespace BlockGenerator
{
    public struct AdjacentBlockJointID : IEquatable<AdjacentBlockJointID>
    {
        public AdjacentBlockJointID(string adjacentBlockID, string jointID)
        {
            AdjacentBlockID = adjacentBlockID;
            JointID = jointID;
        }

        public string AdjacentBlockID { get; }

        public string JointID { get; }

        public bool Equals(AdjacentBlockJointID other)
        {
            return AdjacentBlockID == other.AdjacentBlockID && JointID == other.JointID;
        }

        public override bool Equals(object obj)
        {
            return obj is AdjacentBlockJointID other && Equals(other);
        }

        public override int GetHashCode()
        {
            return 17 * (AdjacentBlockID?.GetHashCode() ?? 0) + 23 * (JointID?.GetHashCode() ?? 0);
        }
    }
}
