/*
 * Contract for comparing two values of T for near, not exact, equality.
 */
namespace GeneralLib
{
    public interface INearEqualityComparer<T>
    {
        bool NearlyEquals(T x, T y);
    }
}
