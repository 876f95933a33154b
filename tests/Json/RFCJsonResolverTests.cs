/*
 * Declares a small model marked with RFCJson attributes and round-trips it through
 * StandardResolver.Default. Write serialises with the formatter for the static type T, and Read
 * parses UTF-8 bytes with the formatter for T. The tests expect a subtype under a [RuntimeType]
 * base to be written with a "<" label holding its assembly-qualified name. They also expect only
 * marked members to be written and enums to be written by name and read by name or number. A wrong
 * label, a label without its ">" inner object, or cut-off text raises JsonParsingException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RFCJson;
using RFCJson.Resolvers;
using Xunit;

namespace Tests.Json
{
    /// <summary>
    /// A model marked the way the 2D model marks its members: a [RuntimeType] base whose subtypes
    /// are written with their type name, private fields and properties marked [Serializable].
    /// </summary>
    public enum LoadOrientation { NormalToBoundary, Vertical, Horizontal }

    /// <summary>
    /// TestLoad is abstract, so reading a List&lt;TestLoad&gt; back needs each element's concrete
    /// type from its label.
    /// </summary>
    [RuntimeType]
    public abstract class TestLoad
    {
        [RFCJson.Serializable]
        public LoadOrientation Orientation { get; set; }

        [RFCJson.Serializable]
        public double Angle { get; set; }
    }

    public class TestPointLoad : TestLoad
    {
        /// <summary>
        /// The marked private field is what gets written, and the unmarked Magnitude property reads
        /// it back.
        /// </summary>
        [RFCJson.Serializable]
        private double _magnitude;

        public double Magnitude { get => _magnitude; set => _magnitude = value; }
    }

    public class TestLineLoad : TestLoad
    {
        [RFCJson.Serializable]
        public List<double> Magnitudes { get; set; }
    }

    public class TestModel
    {
        [RFCJson.Serializable]
        private string _name;

        [RFCJson.Serializable]
        private List<TestLoad> _loads = new List<TestLoad>();

        [RFCJson.Serializable]
        private Dictionary<int, List<Tuple<double, string>>> _intersections = new Dictionary<int, List<Tuple<double, string>>>();

        /// <summary>
        /// The test expects this field to stay out of the JSON and to keep its initial value after
        /// reading.
        /// </summary>
        public string Unmarked = "not written";

        public string Name { get => _name; set => _name = value; }
        public List<TestLoad> Loads => _loads;
        public Dictionary<int, List<Tuple<double, string>>> Intersections => _intersections;
    }

    /// <summary>
    /// A [RuntimeType] base under another one: a square is written through either base.
    /// </summary>
    [RuntimeType]
    public abstract class TestShape
    {
        [RFCJson.Serializable]
        public double Area { get; set; }
    }

    /// <summary>
    /// TestPolygon is a [RuntimeType] base and also a subtype of TestShape, so TestSquare sits
    /// under two labelled bases.
    /// </summary>
    [RuntimeType]
    public class TestPolygon : TestShape
    {
        [RFCJson.Serializable]
        public int Corners { get; set; }
    }

    public class TestSquare : TestPolygon
    {
        [RFCJson.Serializable]
        public double Side { get; set; }
    }

    public class RFCJsonResolverTests
    {
        private static string Write<T>(T value)
        {
            var writer = new JsonWriter();
            // The formatter is picked by T, not by the value's runtime type, so the same square
            // can be written through TestShape or TestPolygon.
            StandardResolver.Default.GetFormatterWithVerify<T>().Serialize(ref writer, value, StandardResolver.Default);
            return writer.ToString();
        }

        private static T Read<T>(string json)
        {
            var reader = new JsonReader(Encoding.UTF8.GetBytes(json));
            return StandardResolver.Default.GetFormatterWithVerify<T>().Deserialize(ref reader, StandardResolver.Default);
        }

        [Fact]
        public void Model_RoundTripsWithTheSubtypesOfItsLoads()
        {
            // The quote and newline in the name check that escaping survives the round trip.
            var model = new TestModel { Name = "Slope \"A\"\n", Unmarked = "changed" };
            model.Loads.Add(new TestPointLoad { Orientation = LoadOrientation.Vertical, Angle = 12.5, Magnitude = -3.25 });
            model.Loads.Add(new TestLineLoad { Orientation = LoadOrientation.Horizontal, Magnitudes = new List<double> { 1, 2.5 } });
            // A null element is read back as null, so the list still has three entries.
            model.Loads.Add(null);
            model.Intersections[3] = new List<Tuple<double, string>> { Tuple.Create(0.5, "uid-1") };

            string json = Write(model);
            var read = Read<TestModel>(json);

            Assert.Contains("\"<\":\"" + typeof(TestPointLoad).AssemblyQualifiedName + "\"", json);
            Assert.Contains("\"Orientation\":\"Vertical\"", json);
            Assert.DoesNotContain("Unmarked", json);

            Assert.Equal("Slope \"A\"\n", read.Name);
            Assert.Equal("not written", read.Unmarked);
            Assert.Equal(3, read.Loads.Count);
            var point = Assert.IsType<TestPointLoad>(read.Loads[0]);
            Assert.Equal(LoadOrientation.Vertical, point.Orientation);
            Assert.Equal(12.5, point.Angle);
            Assert.Equal(-3.25, point.Magnitude);
            var line = Assert.IsType<TestLineLoad>(read.Loads[1]);
            Assert.Equal(LoadOrientation.Horizontal, line.Orientation);
            Assert.Equal(new List<double> { 1, 2.5 }, line.Magnitudes);
            Assert.Null(read.Loads[2]);
            Assert.Equal(0.5, read.Intersections[3][0].Item1);
            Assert.Equal("uid-1", read.Intersections[3][0].Item2);
        }

        [Fact]
        public void SubtypeOfTwoRuntimeBases_IsWrittenThroughEither()
        {
            // The result is discarded: this call only has to succeed through the outer base.
            Write<TestShape>(new TestSquare { Side = 2, Corners = 4, Area = 4 });
            string json = Write<TestPolygon>(new TestSquare { Side = 3, Corners = 4, Area = 9 });

            var square = Assert.IsType<TestSquare>(Read<TestPolygon>(json));
            Assert.Equal(3, square.Side);
            Assert.Equal(9, square.Area);
        }

        [Fact]
        public void EnumByNumber_ReadsBackThroughTheNameResolver()
        {
            var writer = new JsonWriter();
            // UnderlyingValue writes the enum as its number, and Horizontal is the third member,
            // so it writes 2.
            EnumResolver.UnderlyingValue.GetFormatter<LoadOrientation>().Serialize(ref writer, LoadOrientation.Horizontal, EnumResolver.UnderlyingValue);
            Assert.Equal("2", writer.ToString());

            // StandardResolver reads the number 2 back as well as names, and a nullable enum also
            // accepts JSON null.
            Assert.Equal(LoadOrientation.Horizontal, Read<LoadOrientation>(writer.ToString()));
            Assert.Equal(LoadOrientation.Vertical, Read<LoadOrientation?>("\"Vertical\""));
            Assert.Null(Read<LoadOrientation?>("null"));
        }

        [Fact]
        public void TypeLabelOfAnUnrelatedType_IsRefused()
        {
            // The label names TestModel, which is not a TestLoad, even though it wraps an empty
            // ">" object.
            string json = "[{\"<\":\"" + typeof(TestModel).AssemblyQualifiedName + "\",\">\":{}}]";

            var error = Assert.Throws<JsonParsingException>(() => Read<List<TestLoad>>(json));

            Assert.Contains("Type annotation does not match the expected type", error.Message);
        }

        [Fact]
        public void LabelledValueWithoutItsInnerObject_IsRefused()
        {
            // The label is there, but the fields sit beside it instead of inside a ">" object.
            string json = "{\"<\":\"" + typeof(TestPointLoad).AssemblyQualifiedName + "\",\"Angle\":1}";

            var error = Assert.Throws<JsonParsingException>(() => Read<TestLoad>(json));

            Assert.Contains("Inner object annotation missing", error.Message);
        }

        [Fact]
        public void CutOffText_ReportsWhereReadingStopped()
        {
            string json = Write(new TestModel { Name = "cut" });

            // Cutting at IndexOf("cut") + 2 keeps "cu" and ends the text inside an open string.
            // For example, if "cut" starts at 10, the text is 12 long and Offset is 12.
            var error = Assert.Throws<JsonParsingException>(() => Read<TestModel>(json.Substring(0, json.IndexOf("cut") + 2)));

            Assert.Equal(json.IndexOf("cut") + 2, error.Offset);
        }
    }
}
