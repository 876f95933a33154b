// Stand-in for devDept.Eyeshot.Entities.cornerType (outside library not served by any registry): how the corners
// of an offset outline are joined.
namespace devDept.Eyeshot.Entities
{
    public enum cornerType
    {
        Sharp,
        Round,
        Chamfer
    }
}
