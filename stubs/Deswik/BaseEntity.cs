// Stand-in for BaseEntity (outside library not served by any registry): the base of the entities
// a DUF load yields.
namespace Deswik.Entities
{
    public abstract class BaseEntity
    {
    }
}
