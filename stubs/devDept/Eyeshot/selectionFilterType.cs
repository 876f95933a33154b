// Stand-in for devDept.Eyeshot.selectionFilterType (outside library not served by any registry): which entities a selection takes.

namespace devDept.Eyeshot
{
    public enum selectionFilterType
    {
        NotSet,
        Everything,
        FullyEnclosed,
    }
}
