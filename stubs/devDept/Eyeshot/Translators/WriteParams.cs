// Stand-in for devDept.Eyeshot.Translators.WriteParams (outside library not served by any registry): what a writer writes: the entities with their layers and blocks.
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;

namespace devDept.Eyeshot.Translators
{

    public class WriteParams
    {
        public WriteParams(IEnumerable<Entity> entities, LayerKeyedCollection layers, BlockKeyedCollection blocks)
        {
            Entities = entities?.ToArray() ?? new Entity[0];
            Layers = layers;
            Blocks = blocks;
        }

        public Entity[] Entities { get; }

        public LayerKeyedCollection Layers { get; }

        public BlockKeyedCollection Blocks { get; }
    }
}
