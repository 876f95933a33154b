// Stand-in for devDept.Geometry.angularUnitsType (outside library not served by any registry):
// the unit an angle is given in.
namespace devDept.Geometry
{
    public enum angularUnitsType
    {
        Degrees,
        Radians
    }
}
