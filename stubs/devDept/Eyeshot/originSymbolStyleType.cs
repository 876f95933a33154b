// Stand-in for devDept.Eyeshot.originSymbolStyleType (outside library not served by any registry): the origin symbol styles.

namespace devDept.Eyeshot
{
    public enum originSymbolStyleType
    {
        Ball,
        Arrow,
    }
}
