// Stand-in for devDept.Eyeshot.Entities.textureMappingType (outside library not served by any registry): how a
// texture is laid on an entity.
namespace devDept.Eyeshot.Entities
{
    public enum textureMappingType
    {
        Cubic,
        Local,
        AxisFromBoundingBox,
        OrigamiMapping
    }
}
