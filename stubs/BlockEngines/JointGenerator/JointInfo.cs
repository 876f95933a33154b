// Stand-in for JointGenerator.JointInfo (one joint as the block engines see it, engine library not
// in this source): its engine ID, its kind and its surface mesh.
using devDept.Eyeshot.Entities;

namespace JointGenerator
{
    public class JointInfo
    {
        public JointInfo(string jointID, JointDefinition.eJointType jointType, Mesh mesh)
        {
            JointID = jointID;
            JointType = jointType;
            Mesh = mesh;
        }

        public string JointID { get; }

        public JointDefinition.eJointType JointType { get; }

        public Mesh Mesh { get; }
    }
}
