// Stand-in for JointGenerator.JointDefinition (the joint generator's input for one joint, engine
// library not in this source): the joint's ID and the kind of joint it is.
namespace JointGenerator
{
    public class JointDefinition
    {
        /// <summary>
        /// Where a joint comes from: a joint surface the user drew, a joint of a synthetic joint
        /// set, or a measured joint.
        /// </summary>
        public enum eJointType
        {
            UserJoint,
            SyntheticJoint,
            NormalJoint
        }

        public JointDefinition(string id, eJointType jointType)
        {
            ID = id;
            JointType = jointType;
        }

        public string ID { get; }

        public eJointType JointType { get; }
    }
}
