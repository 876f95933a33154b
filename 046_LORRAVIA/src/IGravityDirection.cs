using devDept.Geometry;

namespace LORRAVIA
{
    /// <summary>
    /// Interface for nodes exposing the gravity direction.
    /// </summary>
    public interface IGravityDirection
    {
        /// <summary>
        /// Gravity direction as a vector, in the model's world frame.
        /// </summary>
        Vector3D GravityDirection { get; }
    }
}
