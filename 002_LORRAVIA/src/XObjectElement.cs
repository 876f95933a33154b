/*
 * Lets one sequence of Item calls both load and save a format. An element built from an existing
 * XElement reads; one built from a name writes. In read mode each overload finds the child with
 * the given name and parses its text, returning the supplied default when the child is missing or
 * the text is malformed. In write mode it appends a child holding the default and returns that
 * default unchanged. Compound values such as Color, Point and StatsDistribution nest a child
 * XObjectElement with one item per field, so the same calls describe both directions.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using System.Xml.Linq;
using System.Collections.Generic;
using UnitParsingConverter;
using System.Xml.Schema;

namespace LORRAVIA
{
    //https://msdn.microsoft.com/en-us/library/bb387061.aspx
    public class XObjectElement : XElement
    {
        public static bool hadIssue = false;

        /// <summary>
        /// Set only by the constructors, and chooses the read or write branch in every Item
        /// overload.
        /// </summary>
        bool is_reading;

        /// <summary>
        /// Read mode. XElement's copy constructor copies other, so the wrappers handed out by
        /// ObjectElement and ObjectElements are copies, and writing into them leaves this element
        /// unchanged.
        /// </summary>
        public XObjectElement(XElement other) : base(other) {
            is_reading = true;
        }

        /// <summary>
        /// Write mode. The content becomes the element's text through XElement's own formatting,
        /// and contentType is not used.
        /// </summary>
        public XObjectElement(string name, Type contentType, object content) : base(name, content) {
            is_reading = false;
        }

        public XObjectElement(string name, Type containerType) : base(name) {
            is_reading = false;
        }

        /// <summary>
        /// The getter needs the attribute to exist, because Attribute returns null when it is
        /// absent. Setting null removes the attribute.
        /// </summary>
        public string ValueType {
            get { return Attribute("ValueType").Value; }
            set { SetAttributeValue("ValueType", value); }
        }

        /// <summary>
        /// Wraps every direct child in a read-mode XObjectElement, whichever mode this element is
        /// in.
        /// </summary>
        public IEnumerable<XObjectElement> ObjectElements() {
            var list = Elements();
            return getObjectElementsFromElements(list);
        }

        /// <summary>
        /// The input is enumerated twice: once to pre-size the list and once to fill it.
        /// </summary>
        protected IEnumerable<XObjectElement> getObjectElementsFromElements(IEnumerable<XElement> xElements) {
            var results = new List<XObjectElement>(xElements.Count());

            foreach (var c in xElements) {
                results.Add(new XObjectElement(c));
            }

            return results;
        }

        /// <summary>
        /// Returns null for a missing child, and the compound readers below check for that before
        /// reading fields.
        /// </summary>
        public XObjectElement ObjectElement(string name) {
            var element = Element(name);
            if (element == null) { return null; }

            return new XObjectElement(element);
        }

        /// <summary>
        /// Only checks whether the child exists; nothing is parsed. The compound readers use one
        /// field as a marker this way.
        /// </summary>
        public bool HasItem(string name) {
            return (Element(name) != null);
        }

        public double Item(string name, double default_val) {
            if (is_reading) {
                var element = Element(name);
                if (element == null) { return default_val; }

                // Parsing uses the invariant culture. Only FormatException falls back to the
                // default, so other parse failures propagate.
                try {
                    return Convert.ToDouble(element.Value, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (FormatException) {
                    return default_val;
                }
            }
            else {
                Add(new XObjectElement(name, default_val.GetType(), default_val));
                return default_val;
            }
        }

        /// <summary>
        /// Text outside the int range, such as "99999999999", raises OverflowException, which is
        /// not caught here. Only malformed text returns the default.
        /// </summary>
        public int Item(string name, int default_val) {
            if (is_reading) {
                var element = Element(name);
                if (element == null) { return default_val; }

                try {
                    return Convert.ToInt32(element.Value);
                }
                catch (FormatException) {
                    return default_val;
                }
            }
            else {
                Add(new XObjectElement(name, default_val.GetType(), default_val));
                return default_val;
            }
        }

        public Int64 Item(string name, Int64 default_val) {
            if (is_reading) {
                var element = Element(name);
                if (element == null) { return default_val; }

                try {
                    return Convert.ToInt64(element.Value);
                }
                catch (FormatException) {
                    return default_val;
                }
            }
            else {
                Add(new XObjectElement(name, default_val.GetType(), default_val));
                return default_val;
            }
        }

        /// <summary>
        /// Accepts "true" or "false" in any letter case; text such as "1" is a FormatException and
        /// returns the default.
        /// </summary>
        public bool Item(string name, bool default_val) {
            if (is_reading) {
                var element = Element(name);
                if (element == null) { return default_val; }

                try {
                    return Convert.ToBoolean(element.Value);
                }
                catch (FormatException) {
                    return default_val;
                }
            } else {
                Add(new XObjectElement(name, default_val.GetType(), default_val));
                return default_val;
            }
        }

        public bool? Item(string name, bool? default_val) {
            if (is_reading) {
                var element = Element(name);
                if (element == null) { return default_val; }

                try {
                    return Convert.ToBoolean(element.Value);
                }
                catch (FormatException) {
                    return default_val;
                }
            } else {
                // A null default writes no child at all, so a later read finds nothing and returns
                // its own default.
                if (default_val != null) { Add(new XObjectElement(name, default_val.GetType(), default_val)); }
                return default_val;
            }
        }

        public byte[] Item(string name, byte[] default_value)
        {
            if (is_reading)
            {
                var element = Element(name);
                if (element == null) { return default_value; }

                try
                {
                    // The text is expected to be base64, which is how the write branch stores the
                    // array.
                    return System.Convert.FromBase64String(element.Value);
                }
                catch (FormatException)
                {
                    return default_value;
                }
            }
            else
            {
                // Writing needs a non-null array, because both GetType and the base64 conversion
                // are called on it.
                Add(new XObjectElement(name, default_value.GetType(), Convert.ToBase64String(default_value)));
                return default_value;
            }
        }

        /// <summary>
        /// Text such as "300" is out of byte range and throws OverflowException rather than
        /// returning the default.
        /// </summary>
        public byte Item(string name, byte default_val) {
            if (is_reading) {
                var element = Element(name);
                if (element == null) { return default_val; }

                try {
                    return Convert.ToByte(element.Value);
                }
                catch (FormatException) {
                    return default_val;
                }
            }
            else {
                Add(new XObjectElement(name, default_val.GetType(), default_val));
                return default_val;
            }
        }

        /// <summary>
        /// Goes through the double overload, so 0.1f is saved in its widened double form,
        /// 0.10000000149011612, and narrowed back when read.
        /// </summary>
        public float Item(string name, float defaultValue) {
            return (float)Item(name, (double)defaultValue);
        }

        /// <summary>
        /// Casts are unchecked, so values above Int64.MaxValue are stored as negative numbers and
        /// still come back exactly: ulong.MaxValue is written as -1 and read back as
        /// ulong.MaxValue.
        /// </summary>
        public UInt64 Item(string name, UInt64 defaultValue) {
            return (ulong)Item(name, (Int64)defaultValue);
        }



        public T Item<T>(string name, T defaultValue) where T : Enum {
            if (is_reading) {
                // Stored as the enum's text label through the string overload, so a missing child
                // yields the default's label and converts back to the default.
                string label = Item(name, defaultValue.GetEnumFileLabel());
                return (T)EnumViewConverter.GetEnumValueFromFileLabel(typeof(T), label);
            }
            else {
                Item(name, defaultValue.GetEnumFileLabel());
                return defaultValue;
            }
        }

        public Color Item(string name, Color default_val)
        {
            if (is_reading)
            {
                var element = ObjectElement(name);
                if (element == null) { return default_val; }

                // The A child acts as the marker; if it is present, each of R, G and B still falls
                // back to the default's own channel when missing.
                if (element.HasItem("A"))
                {
                    return Color.FromArgb(element.Item("A", default_val.A),
                                          element.Item("R", default_val.R),
                                          element.Item("G", default_val.G),
                                          element.Item("B", default_val.B));
                }
                else
                {
                    return default_val;
                }
            }
            else
            {
                // Writes a nested element with one byte child per channel, which the read branch
                // expects.
                XObjectElement e = new XObjectElement(name, default_val.GetType());
                e.Item("A", default_val.A);
                e.Item("R", default_val.R);
                e.Item("G", default_val.G);
                e.Item("B", default_val.B);
                Add(e);

                return default_val;
            }
        }

        public Point Item(string name, Point default_val) {
            if (is_reading) {
                var element = ObjectElement(name);
                if (element == null) { return default_val; }

                // X is the marker child; a missing Y alone falls back to default_val.Y.
                if (element.HasItem("X"))
                {
                    return new Point {
                        X = element.Item("X", default_val.X),
                        Y = element.Item("Y", default_val.Y)
                    };
                }
                else { return default_val; }
            }
            else {
                var e = new XObjectElement(name, default_val.GetType());

                e.Item("X", default_val.X);
                e.Item("Y", default_val.Y);

                Add(e);
                return default_val;
            }
        }

        public StatsDistribution Item(string name, StatsDistribution default_val) {
            if (is_reading) {
                var element = ObjectElement(name);
                if (element == null) { return default_val; }

                if (element.HasItem("mean")) {
                    // When default_val is not null, that same object is filled and returned, so
                    // the caller's default instance is changed.
                    var d = default_val ?? new StatsDistribution();

                    // Both values are stored relative, as written from get_relative_min and
                    // get_relative_max below, and are passed back as rel_min_ and rel_max_.
                    double min = element.Item("min", d.min);
                    double max = element.Item("max", d.max);

                    d.set_all_values(
                        mean_: element.Item("mean", d.mean),
                        distType_: element.Item("dist", d.dist),
                        stdv_: element.Item("stdv", d.stdv),
                        rel_min_: min,
                        rel_max_: max,
                        isInUse_: element.Item("isInUse", d.isInUse)
                    );

                    return d;
                } else { return default_val; }
            }
            else {
                // A null distribution writes nothing, and a later read returns that read's
                // default.
                if (default_val != null) {
                    var e = new XObjectElement(name, default_val.GetType());

                    e.Item("mean", default_val.mean);
                    e.Item("dist", default_val.dist);
                    e.Item("stdv", default_val.stdv);
                    e.Item("min", default_val.get_relative_min());
                    e.Item("max", default_val.get_relative_max());
                    e.Item("isInUse", default_val.isInUse);

                    Add(e);
                }

                return default_val;
            }
        }

        public string Item(string name, String default_val) {
            if (is_reading) {
                var element = Element(name);
                if (element == null) { return default_val; }

                // An empty child yields an empty string, not the default; only a missing child
                // gives the default.
                return element.Value;
            }
            else {
                // Writing needs a non-null default, because GetType is called on it.
                Add(new XObjectElement(name, default_val.GetType(), default_val));
                return default_val;
            }
        }

        /// <summary>
        /// A literal null default would be ambiguous between the Item overloads that take reference
        /// or nullable types; this name selects the string overload.
        /// </summary>
        public string StringItem(string name, String default_val) {
            return Item(name, default_val);
        }

        public bool IsReading { get { return is_reading; } }
    }
}
