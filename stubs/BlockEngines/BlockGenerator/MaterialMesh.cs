// Stand-in for BlockGenerator.MaterialMesh (a slope or excavation surface socketed into the
// blocks by the block generator, engine library not in this source): the suite only passes these
// on, so no member is called.
namespace BlockGenerator
{
    public class MaterialMesh
    {
    }
}
