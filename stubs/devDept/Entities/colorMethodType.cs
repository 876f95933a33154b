// Stand-in for devDept.Eyeshot.Entities.colorMethodType (outside library not served by any registry): whether an
// entity attribute (colour, line weight, line type) comes from its layer, from the entity itself or from its parent.
namespace devDept.Eyeshot.Entities
{
    public enum colorMethodType
    {
        byLayer,
        byEntity,
        byParent
    }
}
