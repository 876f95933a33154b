/*
 * Bundles an ID string, a name string and a BlockModelWithMaterial, all set once by the
 * constructor and read-only to outside code afterwards.
 */
namespace BlockModel
{
    public class BlockModelMaterialFunctionInformation
    {
        public string ID { get; private set; }
        public string Name { get; private set; }
        public BlockModelWithMaterial Material { get; private set; }
        public BlockModelMaterialFunctionInformation(string id, string name, BlockModelWithMaterial material)
        {
            this.ID = id;
            this.Name = name;
            Material = material;
        }
    }
}
