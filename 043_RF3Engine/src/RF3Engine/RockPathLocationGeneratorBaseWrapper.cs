namespace RF3Engine
{
    /// <summary>
    /// Base for the generators of the rocks' start positions (a point, a line or a plane seeder).
    /// </summary>
    public abstract class RockPathLocationGeneratorBaseWrapper
    {
        public RockPathLocationGeneratorBaseWrapper() {
        }
    }
}
