// Stand-in for devDept.Geometry.linearUnitsType (outside library not served by any registry):
// the unit lengths are given in.
namespace devDept.Geometry
{
    public enum linearUnitsType
    {
        Unitless,
        Meters,
        Feet
    }
}
