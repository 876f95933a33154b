using System.Collections.Generic;
using System.IO;
using System.Linq;
using BlockModelSerializerManaged.JSONParsable;
using Newtonsoft.Json;

namespace BlockModelSerializerManaged
{
	/// <summary>
	/// Writes a block model file: the meta data, the coordinate system and the header (as JSON
	/// texts), then each block given by the index manager, with one value per dimension.
	/// </summary>
	public class BlockModelFileWriter
	{
		private readonly BlockTypeMeta _meta;
		private readonly BlockModelCoordinateSystem _coordinates;
		private readonly BlockModelGlobalIndexSetMan _indices;
		private readonly List<DimHandler> _dimensions;

		public BlockModelFileWriter(BlockTypeMeta meta, BlockModelCoordinateSystem coordinates, BlockModelGlobalIndexSetMan indices, List<DimHandler> dimensions)
		{
			_meta = meta;
			_coordinates = coordinates;
			_indices = indices;
			_dimensions = dimensions;
		}

		public void WriteFile(string fileName)
		{
			var header = new BlockModelHeader();
			header.dimensions = _dimensions.Select(d => new BlockDimension()
			{
				dimensionMeta = new DimensionMeta() { dataTypeName = d.DataName, valueType = d.ValueType },
				arbitraty = d.Arbitrary
			}).ToList();

			using (var writer = new BinaryWriter(File.Create(fileName)))
			{
				writer.Write(JsonConvert.SerializeObject(_meta));
				writer.Write(JsonConvert.SerializeObject(_coordinates));
				writer.Write(JsonConvert.SerializeObject(header));

				// Each block is announced by a true flag; a false flag ends the blocks.
				while (_indices.TestNextIndex())
				{
					Index ind = _indices.GetNextIndex();
					writer.Write(true);
					writer.Write(ind.i);
					writer.Write(ind.j);
					writer.Write(ind.k);
					foreach (DimHandler dimension in _dimensions)
					{
						dimension.WriteValue(ind, writer);
					}
				}
				writer.Write(false);
			}
		}
	}
}
