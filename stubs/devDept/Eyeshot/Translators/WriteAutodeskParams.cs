// Stand-in for devDept.Eyeshot.Translators.WriteAutodeskParams (outside library not served by any registry): what the DWG/DXF writer would write: entities, layers, blocks, materials, text styles, line types, unit and format.
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace devDept.Eyeshot.Translators
{

    public class WriteAutodeskParams : WriteParamsWithMaterials
    {
        public WriteAutodeskParams(IEnumerable<Entity> entities, LayerKeyedCollection layers)
            : this(entities, layers, null, null, null, null, default(linearUnitsType))
        {
        }

        public WriteAutodeskParams(IEnumerable<Entity> entities, LayerKeyedCollection layers, BlockKeyedCollection blocks, MaterialKeyedCollection materials,
            TextStyleKeyedCollection textStyles, LineTypeKeyedCollection lineTypes, linearUnitsType units)
            : base(entities, layers, blocks, materials, units)
        {
            TextStyles = textStyles;
            LineTypes = lineTypes;
        }

        /// <summary>The scene of a viewport control (only its selected entities when asked), scaled by the given factor.</summary>
        public WriteAutodeskParams(Environment environment, Environment layout, bool selectedOnly, bool explodeViews, double scale)
            : this(selectedOnly ? environment.Entities.Where(e => e.Selected) : environment.Entities, environment.Layers, environment.Blocks,
                environment.Materials, environment.TextStyles, environment.LineTypes, environment.Units)
        {
        }

        public TextStyleKeyedCollection TextStyles { get; }

        public LineTypeKeyedCollection LineTypes { get; }

        public WriteAutodesk.formatType Format { get; set; }
    }
}
