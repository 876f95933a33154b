namespace JointBlock_Model
{
    /// <summary>
    /// Anything that gives a joint its shear strength: a joint property, or a measured joint that
    /// carries its own friction angle.
    /// </summary>
    public interface IJointStrength
    {
    }
}
