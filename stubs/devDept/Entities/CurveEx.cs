// Stand-in for devDept.Eyeshot.Entities.CurveEx (outside library not served by any registry): a curve made of
// pieces, handled like a composite curve; the suite only tests for the type.
namespace devDept.Eyeshot.Entities
{
    public class CurveEx : CompositeCurve
    {
    }
}
