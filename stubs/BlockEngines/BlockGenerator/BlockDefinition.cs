// Stand-in for BlockGenerator.BlockDefinition (one block the block generator cut from the rock
// mass, engine library not in this source): its ID, the error the generator met on it, and its
// joint faces keyed by joint ID.
using System.Collections.Generic;
using System.ComponentModel;
using devDept.Eyeshot.Entities;

namespace BlockGenerator
{
    public class BlockDefinition
    {
        public enum eError
        {
            [Description("No error")]
            NoError,
            [Description("The block could not be closed")]
            OpenBlock,
            [Description("The block faces could not be generated")]
            FaceGenerationFailed
        }

        public BlockDefinition(string blockID)
        {
            BlockID = blockID;
            Error = eError.NoError;
            JointFaceID2Meshes = new Dictionary<string, List<Mesh>>();
        }

        public string BlockID { get; }

        public eError Error { get; set; }

        public Dictionary<string, List<Mesh>> JointFaceID2Meshes { get; set; }
    }
}
