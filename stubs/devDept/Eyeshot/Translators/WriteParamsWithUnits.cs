// Stand-in for devDept.Eyeshot.Translators.WriteParamsWithUnits (outside library not served by any registry): what a writer writes, with the length unit of the coordinates.
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot.Translators
{

    public class WriteParamsWithUnits : WriteParams
    {
        public WriteParamsWithUnits(IEnumerable<Entity> entities, LayerKeyedCollection layers, BlockKeyedCollection blocks, linearUnitsType units)
            : base(entities, layers, blocks)
        {
            Units = units;
        }

        public linearUnitsType Units { get; }
    }
}
