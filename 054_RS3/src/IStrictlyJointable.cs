namespace LORRAVIA
{
    /// <summary>
    /// A surface node that is a joint in its own right: the graph gathers its leaves of this kind
    /// (those whose HasJoint is true) to decide whether joint elements have to be generated.
    /// </summary>
    public interface IStrictlyJointable : IJointable
    {
    }
}
