// Stand-in for devDept.Eyeshot.Entities.regenType (outside library not served by any registry): when an entity's
// drawing data is rebuilt.
namespace devDept.Eyeshot.Entities
{
    public enum regenType
    {
        None,
        RegenOnly,
        CompileOnly,
        RegenAndCompile,
        RegenAlways,
        RegenOnModification,
        ForceRegen
    }
}
