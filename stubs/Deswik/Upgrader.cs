// Stand-in for Upgrader (outside library not served by any registry): what a DUF reader uses to
// bring entities of older file versions up to date.
namespace Deswik.Serialization
{
    public class Upgrader
    {
    }
}
