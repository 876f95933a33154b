/*
 * Abstract base carrying a magnitude distribution. Subclasses supply GetNativeType, which takes
 * and returns a native VelocityOutputIterator pointer.
 */
using std;

namespace RF3Engine
{
    public abstract class RockPathVelocityGeneratorBaseWrapper 
    {
        public StatsDistribution m_magnitude;

        public unsafe abstract std.VelocityOutputIterator* GetNativeType(std.VelocityOutputIterator* p0);

        public RockPathVelocityGeneratorBaseWrapper() {
        }
    }
}
