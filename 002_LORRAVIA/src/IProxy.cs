/*
 * Exposes the subject of type T that a proxy stands for.
 */
namespace LORRAVIA
{
    public interface IProxy<T>
    {
        T ProxiedSubject { get; }
    }
}
