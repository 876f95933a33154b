/*
 * Saves a BlockModelNew to a file and loads one back through the block model serializer. Writing
 * wraps each data type in a handler by value type, with material remapped through the given
 * name-to-id map. It copies the coordinate system's rotation, scales and offsets, then writes.
 * Reading takes meta, then coordinates, then data through a FileReaderDispatcher, and builds a new
 * model from the dispatcher's builders with a hash-based indexer.
 */
using System.Collections.Generic;
using System.Linq;
using BlockModel;
using BlockModelSerializerManaged;
using BlockModelSerializerManaged.JSONParsable;

namespace Slide3BlockModel
{
    public static class FileWriterHelper
    {
        /// <summary>
        /// materialIDRemapper maps material names to the short ids stored in the file.
        /// </summary>
        public static void WriteBlockModel(BlockModelNew  bm, string fileName, Dictionary<string,short> materialIDRemapper) {

            var DataNameSet = (Slide3BlockModelDataTypeNamesSingleton.Instance as BlockModelDataTypeNames);


            var a = new List<DimHandler>();
            foreach (var dt in bm.GetAllDataTypes()) {

                var d = dt as IValueHavingBlockModelQuery<string>;
                if (d != null) {
                    if (dt.DataName == DataNameSet.Material) {
                        // Unfilled slots keep an empty name so every later name stays at its own id.
                        var aa = new List<string>(Enumerable.Repeat(string.Empty, materialIDRemapper.Values.Where(v => v >= 0).DefaultIfEmpty((short)-1).Max() + 1));
                        // The reverse table is sized by the largest non-negative id; negative ids
                        // are left out of the reverse table.
                        foreach (var r in materialIDRemapper) if (r.Value>= 0){
                                // With {"Ore":0, "Waste":2} the list becomes ["Ore", "", "Waste"].
                                // If the map is empty or all ids are negative, Max falls back to
                                // -1 and the list is empty.
                                aa[r.Value] = r.Key;
                            }
                        a.Add(new dimensionInt16StringRemapped(d, aa, materialIDRemapper, (string)dt.DataName));
                    }
                    else
                        a.Add(new dimensionString(d, (string)dt.DataName));
                } else {
                    var d2 = dt as IValueHavingBlockModelQuery<int>;
                    if (d2 != null) {
                        a.Add(new dimensionInt(d2, (string)dt.DataName));
                    } else {
                        var d3 = dt as IValueHavingBlockModelQuery<double>;
                        if (d3 != null) {
                            a.Add(new dimensionDouble(d3, (string)dt.DataName));
                        }                    
                    } 
                }
            }

            var ii = new IndexManager(bm);
            var meta = new BlockTypeMeta();
            // Written header meta is fixed at version 1, type "Alpha".
            meta.version = 1;
            meta.type = "Alpha";

            var CS = new BlockModelSerializerManaged.BlockModelCoordinateSystem();
            CS.coordSystemMeta = new BlockTypeMeta();

            // If the coordinates are not an offset system, CS keeps its default field values.
            var coords = bm.Coordinates as BlockModelCoordinateSystemWithOffset;
            if (coords!=null) {
                // Rotation is carried in radians about the vertical axis.
                CS.rotation = coords.RadiansAroundVerticalWhenLookingDown;

                CS.xScale = coords.XSize;
                CS.yScale = coords.YSize;
                CS.zScale = coords.ZSize;

                CS.xOffset = coords.OriginOffset.Item1;
                CS.yOffset = coords.OriginOffset.Item2;
                CS.zOffset = coords.OriginOffset.Item3;

            }

            var w = new BlockModelFileWriter(meta, CS, ii, a);
            w.WriteFile(fileName);
        }

        public static BlockModelNew ReadBlockModel(string fileName, Dictionary<short,string> matMap) {
            // Meta, coordinates and data are read in that sequence, matching the file's layout.
            var r = new BlockModelFileReader(fileName);
            r.ReadMeta();
            var coordIn = r.ReadCoordinates();

            // Serialized scale and offset fields are regrouped into tuples for the model's
            // coordinate system.
            var offsetCoordinates = new BlockModelCoordinateSystemWithOffset(coordIn.rotation, (coordIn.xScale, coordIn.yScale, coordIn.zScale), (coordIn.xOffset, coordIn.yOffset, coordIn.zOffset));
            var dispatcher = new FileReaderDispatcher(new Slide3BlockModelDataTypeFactory(Slide3BlockModelDataTypeNamesSingleton.Instance), matMap);
            r.ReadFile(dispatcher);

            // Filled during ReadFile, when the reader calls the dispatcher's dispatchHandlers.
            var builders = dispatcher.Builders;
            // Each builder builds its data type from the values the handlers read.
            return new BlockModelNew(offsetCoordinates, new HashBasedIndexer(), builders.Select(x=>x.BuildDataType()));
        }


    }
}
