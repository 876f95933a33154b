using LORRAVIA;

namespace JointBlock_Model.Model
{
    /// <summary>
    /// The property of a set of joint traces for a stage.
    /// </summary>
    public class JointTraceData : PropertyData
    {
        public JointTraceData(IStagedProject project) : base("Joint Trace", project)
        {
            FileLabel = "Joint Trace Data";
        }

        public override void copyProperties(PropertyData other)
        {
        }
    }
}
