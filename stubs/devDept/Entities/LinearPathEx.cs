// Stand-in for devDept.Eyeshot.Entities.LinearPathEx (outside library not served by any registry): a polyline
// handled like a linear path; the suite only tests for the type.
namespace devDept.Eyeshot.Entities
{
    public class LinearPathEx : LinearPath
    {
    }
}
