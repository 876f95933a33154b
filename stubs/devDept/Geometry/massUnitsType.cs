// Stand-in for devDept.Geometry.massUnitsType (outside library not served by any registry):
// the unit masses are given in (the suite only passes the default).
namespace devDept.Geometry
{
    public enum massUnitsType
    {
        Unitless
    }
}
