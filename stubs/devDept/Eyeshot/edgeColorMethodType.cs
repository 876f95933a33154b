// Stand-in for devDept.Eyeshot.edgeColorMethodType (outside library not served by any registry): how edges are coloured.

namespace devDept.Eyeshot
{
    public enum edgeColorMethodType
    {
        SingleColor,
        EntityColor,
    }
}
