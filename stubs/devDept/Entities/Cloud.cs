// Stand-in for devDept.Eyeshot.Entities.Cloud (outside library not served by any registry): named by a using
// static directive of the suite, which takes none of its members; it holds nothing here.
namespace devDept.Eyeshot.Entities
{
    public static class Cloud
    {
    }
}
