// Stand-in for devDept.Eyeshot.Translators.WriteParamsWithMaterials (outside library not served by any registry): what a writer writes, with the length unit and the materials the entities use.
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot.Translators
{

    public class WriteParamsWithMaterials : WriteParamsWithUnits
    {
        public WriteParamsWithMaterials(IEnumerable<Entity> entities, LayerKeyedCollection layers, BlockKeyedCollection blocks, MaterialKeyedCollection materials, linearUnitsType units)
            : base(entities, layers, blocks, units)
        {
            Materials = materials;
        }

        public MaterialKeyedCollection Materials { get; }
    }
}
