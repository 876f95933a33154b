// Stand-in for devDept.Eyeshot.Entities.entityNatureType (outside library not served by any registry): what kind of
// geometry an entity is and how it takes part in shadows.
namespace devDept.Eyeshot.Entities
{
    public enum entityNatureType
    {
        Linear,
        Curve,
        Surface,
        CastsShadows,
        NotCastShadows
    }
}
