/*
 * Turns a block model file header into the handlers that read each dimension's values. For each
 * header dimension it resolves the data type name. For the material dimension it also builds a
 * name-to-id map and an id-to-name list, either from that dimension's JSON or from the map passed
 * in. The factory then turns the names into builders, which are kept in Builders. Each builder is
 * wrapped in a handler picked by its value type, and material gets the remapped Int16 handler.
 * Builders stays null until dispatchHandlers has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BlockModelSerializerManaged;
using BlockModelSerializerManaged.JSONParsable;
using BlockModel;
using Newtonsoft.Json.Linq;


namespace Slide3BlockModel
{
    public class FileReaderDispatcher : BlockModelFileReaderDispatcher
    {
        /// <summary>
        /// Turns the resolved data type names into builders.
        /// </summary>
        private readonly Slide3BlockModelDataTypeFactory dataTypeFactor;
        /// <summary>
        /// Caller's id-to-name material table; only used when the material dimension carries no
        /// mapping of its own.
        /// </summary>
        private readonly Dictionary<short, string> matMap;



        /// <summary>
        /// Set by dispatchHandlers and shared with the returned handlers, so the builders hold
        /// whatever those handlers read in.
        /// </summary>
        private List<BlockModelDataType.BlockModelDataTypeCreator> builders;

        public FileReaderDispatcher(Slide3BlockModelDataTypeFactory dataTypeFactor, Dictionary<short, string> matMap)
        {
            this.dataTypeFactor = dataTypeFactor;
            this.matMap = matMap;
        }

        public List<BlockModelDataType.BlockModelDataTypeCreator> Builders => builders;



        public override List<DimHandler> dispatchHandlers(BlockModelHeader bmHeader)
        {

            var DataNameSet = (Slide3BlockModelDataTypeNamesSingleton.Instance as BlockModelDataTypeNames);
            var names = new List<DataTypeNameSet.DataTypeName>();

            var materialIDMapper = new Dictionary<string, short>();
            var materialIDinvmap = new List<string>();

            foreach (BlockDimension dim in bmHeader.dimensions)
            {
                // A name that resolves to null is skipped, so that dimension gets no builder and
                // no handler.
                var name = DataNameSet.NameFromString(dim.dimensionMeta.dataTypeName);
                if (name != null)
                    names.Add(name);

                // If more than one dimension resolves to Material, the last one's maps replace the
                // earlier ones.
                if (name == Slide3BlockModelDataTypeNamesSingleton.Instance.Material)
                {

                    // Any text other than the literal "null" is parsed as a JSON object with
                    // "stringToInt" and "intToString". For example
                    // {"stringToInt":{"Rock":0},"intToString":["Rock"]} gives Rock→0 and the list
                    // ["Rock"].
                    if (dim.arbitraty != "null")
                    {
                        var an = JObject.Parse(dim.arbitraty);
                        var an0 = an["stringToInt"];
                        var an1 = an["intToString"];
                        materialIDMapper = an0.ToObject<Dictionary<string, short>>();
                        materialIDinvmap = an1.ToObject<List<string>>();

                    }
                    else
                    {
                        // Ids index straight into the list, so it is sized to hold the largest
                        // non-negative id.
                        materialIDinvmap = new List<string>(new string[matMap.Keys.Where(k => k >= 0).Select(k => k + 1).DefaultIfEmpty(0).Max()]);
                        // With matMap {0:"Ore", 2:"Waste", -1:"Air"}, the list has 3 slots [Ore,
                        // null, Waste] and the mapper holds Ore→0 and Waste→2. Air is dropped
                        // because its id is negative.
                        foreach (var kvp in matMap)
                        {
                            if (kvp.Key >= 0)
                            {
                                materialIDinvmap[kvp.Key] = kvp.Value;
                                materialIDMapper[kvp.Value] = kvp.Key;
                            }
                        }

                        // Gaps left by unused ids stay empty, so the list position always
                        // matches the id.
                    }
                }

                
            }


            // The factory yields one builder per name in the same order, so builders follow header
            // dimension order minus the skipped ones.
            var x = dataTypeFactor.GetDataTypeBuilders(names);
            // Materialised once so the handlers and Builders share the same creator objects.
            // Enumerating the factory result again would create new ones.
            builders = x.ToList();

            var handlers = new List<DimHandler>();

            foreach (var t in builders)
            {

                // Type checks run string, then int, then double. A builder of any other value type
                // gets no handler.
                var a = t as BlockModelDataType<string>.BlockModelDataTypeCreatorGeneric;
                if (a != null)
                {
                    // Material is stored as a string type, so it needs this check before falling
                    // back to the plain string handler.
                    if (t.DataName == DataNameSet.Material)
                    {
                        //material edit
                        handlers.Add(new dimensionInt16StringRemapped(a,materialIDinvmap, materialIDMapper,t.DataName.Name));
                    }
                    else
                    {
                        handlers.Add(new dimensionString(a, t.DataName.Name));
                    }
                }
                else
                {
                    var w = t as BlockModelDataType<int>.BlockModelDataTypeCreatorGeneric;
                    if (w != null)
                    {
                        handlers.Add(new dimensionInt(w, t.DataName.Name));
                    }
                    else
                    {
                        var r = t as BlockModelDataType<double>.BlockModelDataTypeCreatorGeneric;
                        if (r != null)
                        {
                            handlers.Add(new dimensionDouble(r, t.DataName.Name));
                        }
                    }
                }

                
            }


            return handlers;
        }

    }
}
