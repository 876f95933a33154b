using LORRAVIA;
using Dallatix;
using RFCCollections;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using BlockModel;

namespace RS3
{
    /// <summary>
    /// Extends File Reader Dispatcher to deal with json parsing and returning
    /// appropriate handlers for all the data
    /// </summary>
    public class FileReaderDispatcher : BlockModelSerializerManaged.BlockModelFileReaderDispatcher
    {
        public FileReaderDispatcher(RS3BlockModelDataTypeFactory dataTypeFactor, Dictionary<short, string> matMap)
        {
            _dataTypeFactor = dataTypeFactor;
            _matMap = matMap;
        }
        /// <summary>
        /// Returns the created datatypes BlockModelDataTypeCreator associated with datanames in file
        /// Stored here so handlers can be put back together for BlockModelNew object
        /// </summary>
        public List<BlockModel.BlockModelDataType.BlockModelDataTypeCreator> Builders { get; private set; }


        readonly RS3BlockModelDataTypeFactory _dataTypeFactor;
        readonly Dictionary<short, string> _matMap;

        /// <summary>
        /// Takes the block model header for parsing
        /// </summary>
        /// <param name="bmHeader">Header of the block model file</param>
        /// <returns>The correct datahandlers for the file</returns>
        public override List<BlockModelSerializerManaged.DimHandler> dispatchHandlers(BlockModelSerializerManaged.BlockModelHeader bmHeader)
        {
            // Collects only names the RS3 name set recognises; unknown dimensions get no builder
            // and so no handler.
            var dataTypeNames = new List<BlockModel.DataTypeNameSet.DataTypeName>();

            //Material string handling
            var matReMap = new Dictionary<string, short>();
            var intToString = new List<string>();

            foreach (var dim in bmHeader.dimensions)
            {
                var dataName = RS3BlockModelDataTypeNamesSingleton.Instance.NameFromString(dim.dimensionMeta.dataTypeName);
                if (dataName != null)
                {
                    dataTypeNames.Add(dataName);
                }
                // The material dimension also needs a mapping between stored short ids and
                // material names.
                if (dataName == RS3BlockModelDataTypeNamesSingleton.Instance.Material)
                {
                    // The literal text "null" marks a file with no stored material mapping;
                    // anything else must be JSON with stringToInt and intToString.
                    if (dim.arbitraty != "null")
                    {
                        var jsnobj = JObject.Parse(dim.arbitraty);

                        var sti = jsnobj["stringToInt"];
                        var its = jsnobj["intToString"];

                        matReMap = sti.ToObject<Dictionary<string, short>>();
                        intToString = its.ToObject<List<string>>();
                    }
                    else
                    {
                        // Sized to the project map so each non-negative id can be its index, including
                        // ids at or above the count.
                        intToString = new List<string>(new string[Math.Max(_matMap.Count, _matMap.Keys.DefaultIfEmpty((short)-1).Max() + 1)]);

                        foreach (var material in _matMap)
                        {
                            // Negative ids are skipped and never enter either direction of the
                            // mapping.
                            if(material.Key >= 0)
                            {
                                intToString[material.Key] = material.Value;
                                matReMap[material.Value] = material.Key;
                            }
                        }

                        // Removes unfilled slots at the end only, so every name stays at the index
                        // of its id.
                        while (intToString.Count > 0 && intToString[intToString.Count - 1] == null) intToString.RemoveAt(intToString.Count - 1);
                    }
                }
            }

            var builders = _dataTypeFactor.GetDataTypeBuilders(dataTypeNames).ToList();
            // Kept on the dispatcher because the reader fills these builders and the caller then
            // builds the data types from them.
            Builders = builders.ToList();

            var handlers = new List<BlockModelSerializerManaged.DimHandler>();
            foreach (var builder in Builders)
            {
                // The type test order decides the handler: string first, then int, then double; a
                // builder of any other type gets no handler.
                var stringBuilder = builder as BlockModel.BlockModelDataType<string>.BlockModelDataTypeCreatorGeneric;
                if (stringBuilder != null)
                {
                    // Material strings are stored as 16-bit ids through the mapping; other strings
                    // are stored as text.
                    if (builder.DataName == RS3BlockModelDataTypeNamesSingleton.Instance.Material)
                    {
                        handlers.Add(new BlockModel.dimensionInt16StringRemapped(stringBuilder, intToString, matReMap, builder.DataName.Name));
                    }
                    else
                    {
                        handlers.Add(new BlockModel.dimensionString(stringBuilder, builder.DataName.Name));
                    }
                    continue;
                }
                var intBuilder = builder as BlockModel.BlockModelDataType<Int32>.BlockModelDataTypeCreatorGeneric;
                if (intBuilder != null)
                {
                    handlers.Add(new BlockModel.dimensionInt(intBuilder, builder.DataName.Name));
                    continue;
                }
                var doubleBuilder = builder as BlockModel.BlockModelDataType<Double>.BlockModelDataTypeCreatorGeneric;
                if (doubleBuilder != null)
                {
                    handlers.Add(new BlockModel.dimensionDouble(doubleBuilder, builder.DataName.Name));
                    continue;
                }
            }

            return handlers;
        }
    }
}
