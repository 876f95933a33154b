// Stand-in for Deswik.Entities.Cad.Activator (outside library not served by any registry): the
// entity factory handed to a DUF reader.
namespace Deswik.Entities.Cad
{
    public class Activator
    {
    }
}
