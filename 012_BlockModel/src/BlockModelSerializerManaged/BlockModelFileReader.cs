using System.Collections.Generic;
using System.IO;
using System.Linq;
using BlockModelSerializerManaged.JSONParsable;
using Newtonsoft.Json;

namespace BlockModelSerializerManaged
{
	/// <summary>
	/// Reads a block model file written by BlockModelFileWriter, in file order: ReadMeta, then
	/// ReadCoordinates, then ReadFile, which hands each block's values to the dispatcher's handlers.
	/// </summary>
	public class BlockModelFileReader
	{
		private readonly BinaryReader _reader;

		public BlockModelFileReader(string fileName)
		{
			_reader = new BinaryReader(new MemoryStream(File.ReadAllBytes(fileName)));
		}

		public BlockTypeMeta Meta { get; private set; }

		public BlockModelCoordinateSystem Coordinates { get; private set; }

		public BlockTypeMeta ReadMeta()
		{
			Meta = JsonConvert.DeserializeObject<BlockTypeMeta>(_reader.ReadString());
			return Meta;
		}

		public BlockModelCoordinateSystem ReadCoordinates()
		{
			if (Meta == null)
			{
				ReadMeta();
			}
			Coordinates = JsonConvert.DeserializeObject<BlockModelCoordinateSystem>(_reader.ReadString());
			return Coordinates;
		}

		public void ReadFile(BlockModelFileReaderDispatcher dispatcher)
		{
			if (Coordinates == null)
			{
				ReadCoordinates();
			}
			BlockModelHeader header = JsonConvert.DeserializeObject<BlockModelHeader>(_reader.ReadString());

			List<DimHandler> handlers = dispatcher.dispatchHandlers(header);
			// Handlers are matched to the dimensions by name; a dimension without one is skipped.
			DimHandler[] dimensionHandlers = header.dimensions
				.Select(dim => handlers.FirstOrDefault(h => h.DataName == dim.dimensionMeta.dataTypeName))
				.ToArray();

			while (_reader.ReadBoolean())
			{
				Index ind = new Index(_reader.ReadInt32(), _reader.ReadInt32(), _reader.ReadInt32());
				for (int d = 0; d < dimensionHandlers.Length; d++)
				{
					if (dimensionHandlers[d] != null)
					{
						dimensionHandlers[d].ReadValue(ind, _reader);
					}
					else
					{
						DimHandler.SkipValue(header.dimensions[d].dimensionMeta.valueType, _reader);
					}
				}
			}
			_reader.Close();
		}
	}
}
