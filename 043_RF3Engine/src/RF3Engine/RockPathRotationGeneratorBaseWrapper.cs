namespace RF3Engine
{
    /// <summary>
    /// Base for the generators of the rocks' start rotations (none, a 2D or a 3D rotation).
    /// </summary>
    public abstract class RockPathRotationGeneratorBaseWrapper
    {
        public RockPathRotationGeneratorBaseWrapper() {
        }
    }
}
