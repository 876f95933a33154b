// Stand-in for devDept.Eyeshot.Translators.WriteFileParams (outside library not served by any registry): what the writer of the vendor's binary format would write.
using System.Collections.Generic;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Serialization;

namespace devDept.Eyeshot.Translators
{

    public class WriteFileParams : WriteParamsWithMaterials
    {
        public WriteFileParams(IEnumerable<Entity> entities, LayerKeyedCollection layers, BlockKeyedCollection blocks, MaterialKeyedCollection materials,
            TextStyleKeyedCollection textStyles, LineTypeKeyedCollection lineTypes, contentType content, serializationType serialization,
            linearUnitsType units = default(linearUnitsType), bool selectedOnly = false, object tag = null)
            : base(entities, layers, blocks, materials, units)
        {
            Content = content;
            Serialization = serialization;
        }

        public contentType Content { get; }

        public serializationType Serialization { get; }
    }
}
