/*
 * Converts a BlockModelNew to and from the native block model file format. Writing picks one
 * dimension handler per data type by its value type and stores the material dimension as short ids
 * through the name-to-id map. It then adds coordinate metadata and hands everything to
 * BlockModelFileWriter. Reading calls the reader for metadata, then coordinates, then data through
 * FileReaderDispatcher, and rebuilds the model from the builders that the dispatcher collected
 * while reading.
 */
using BlockModel;
using BlockModelSerializerManaged;
using BlockModelSerializerManaged.JSONParsable;
using System.Collections.Generic;
using System.Linq;

namespace RS3
{
    /// <summary>
    /// Write a block model to and from file. This assumes the block model is of type BlockModel stored in native space.
    /// </summary>
    public static class FileWriterHelper
    {
        /// <summary>
        /// Write a block model to native space Will serialize all datatypes Coordinatesystem is assumed to be of type BlockModel.BlockModelCoordinateSystemWithOffset
        /// </summary>
        /// <param name="bm"></param>
        /// <param name="fileName"></param>
        public static void WriteBlockModel(BlockModel.BlockModelNew bm, string fileName, Dictionary<string, short> materialIdRemapper)
        {
            var dimHandlers = new List<DimHandler>();
            var datatypes = bm.GetAllDataTypes();

            // Each data type is tested as string, then int, then double; a data type matching none
            // of these gets no handler and is not written.
            foreach (var datatype in datatypes)
            {
                var strType = datatype as IValueHavingBlockModelQuery<string>;
                if (strType != null)
                {
                    if(datatype.DataName == RS3BlockModelDataTypeNamesSingleton.Instance.Material)
                    {
                        // Builds the reverse lookup list indexed by id, sized by the largest id.
                        // Example: the map {A:0, C:2} gives a list of length 3 holding A, null, C.
                        var intToStr = new List<string>(new string[materialIdRemapper.Values.Max() + 1]);
                        foreach(var kvp in materialIdRemapper)
                        {
                            intToStr[kvp.Value] = kvp.Key;
                        }
                        // Gaps left by unused ids become empty strings, so the example list ends
                        // as A, empty, C.
                        for (int i = 0; i < intToStr.Count; i++)
                        {
                            intToStr[i] = intToStr[i] ?? string.Empty;
                        }
                        dimHandlers.Add(new dimensionInt16StringRemapped(strType, intToStr, materialIdRemapper, datatype.DataName));
                    }
                    else
                    {
                        dimHandlers.Add(new dimensionString(strType, datatype.DataName));
                    }
                    continue;
                }
                var intType = datatype as IValueHavingBlockModelQuery<int>;
                if (intType != null)
                {
                    dimHandlers.Add(new dimensionInt(intType, datatype.DataName));
                    continue;
                }
                var doubleType = datatype as IValueHavingBlockModelQuery<double>;
                if (doubleType != null)
                {
                    dimHandlers.Add(new dimensionDouble(doubleType, datatype.DataName));
                    continue;
                }
            }

            var isCompressed = new IndexManager(bm);

            var metadata = new BlockModelSerializerManaged.JSONParsable.BlockTypeMeta()
            {
                version = 1,
                type = "Alpha",
            };
            var coord = new BlockModelSerializerManaged.BlockModelCoordinateSystem()
            {
                coordSystemMeta = new BlockTypeMeta()
            };
            // When the coordinates are not of the offset type, the file coordinate system keeps
            // its default field values.
            var coordWithOffset = bm.Coordinates as BlockModelCoordinateSystemWithOffset;
            if (coordWithOffset != null)
            {
                coord.rotation = coordWithOffset.RadiansAroundVerticalWhenLookingDown;
                coord.xScale = coordWithOffset.XSize;
                coord.yScale = coordWithOffset.YSize;
                coord.zScale = coordWithOffset.ZSize;

                coord.xOffset = coordWithOffset.OriginOffset.Item1;
                coord.yOffset = coordWithOffset.OriginOffset.Item2;
                coord.zOffset = coordWithOffset.OriginOffset.Item3;
            }



            var writer = new BlockModelFileWriter(metadata, coord, isCompressed, dimHandlers);

            writer.WriteFile(fileName);
        }
        /// <summary>
        /// Read a block model from file when stored in native space.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns>Returns a BlockModel </returns>
        public static BlockModel.BlockModelNew ReadBlockModel(string fileName, Dictionary<short, string> matMap)
        {
            var blockModelFileReader = new BlockModelSerializerManaged.BlockModelFileReader(fileName);
            blockModelFileReader.ReadMeta();

            var coord = blockModelFileReader.ReadCoordinates();

            var coord_blockModel = new BlockModelCoordinateSystemWithOffset(
                coord.rotation,
                (coord.xScale, coord.yScale, coord.zScale),
                (coord.xOffset, coord.yOffset, coord.zOffset)
            );

            // matMap is passed so that when the file's material dimension has no stored mapping,
            // the dispatcher builds the id-to-name list from the project's map instead.
            var niceDispatch = new FileReaderDispatcher(new RS3BlockModelDataTypeFactory(RS3BlockModelDataTypeNamesSingleton.Instance), matMap);

            blockModelFileReader.ReadFile(niceDispatch);

            // Builders is filled by dispatchHandlers during ReadFile, so it is read only after
            // that call.
            var builders = niceDispatch.Builders;

            // The model gets a new hash-based indexer and one data type built from each collected
            // builder, in builder order.
            return new BlockModel.BlockModelNew(coord_blockModel, new BlockModel.HashBasedIndexer(), builders.Select(x => x.BuildDataType()));
        }
    }
}
