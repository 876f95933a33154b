// Stand-in for GuidReferences (outside library not served by any registry): the table of entity
// ids that a DUF load fills as it resolves references between entities.
namespace Deswik.Serialization
{
    public class GuidReferences
    {
    }
}
