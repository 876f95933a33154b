// Stand-in for BlockGenerator.MegaBlockDefinition (a block merged from unit blocks, engine library
// not in this source).
namespace BlockGenerator
{
    public class MegaBlockDefinition : BlockDefinition
    {
        public MegaBlockDefinition(string blockID) : base(blockID)
        {
        }
    }
}
