/*
 * Holds a material's water condition: its type, a display name, the UID of the water node it
 * refers to, a colour and a user-defined parameter. After construction only fromXML changes these
 * values. The parameterless constructor builds the no-water condition under a fixed UID, and the
 * copy constructor duplicates every field. fromXML and toXML read and write the same six items
 * under the same keys.
 */
using System.ComponentModel;
using System.Windows.Media;
using LORRAVIA;

namespace JointBlock_Model
{
    /// <summary>
    /// A water condition a material can take: the default water, no water, or one of the model's
    /// water surfaces or pore water pressure grids, which it names by the node's UID.
    /// </summary>
    public class PhreaticCondition
    {
        /// <summary>
        /// A fixed UID shared by every no-water condition, so comparing UIDs identifies it without
        /// a water node to look up.
        /// </summary>
        public const string NO_WATER_UID = "<GarveNix-WaterCondition-NoWater>";

        /// <summary>
        /// This enum is stored in files as its integer value, so reordering or inserting members
        /// changes what saved files read back as.
        /// </summary>
        public enum WaterType
        {
            [Description("Default Water")]
            DefaultWater,
            [Description("No Water")]
            NoWater,
            [Description("Water Surface")]
            WaterSurface,
            [Description("Pore Water Pressures")]
            PoreWaterPressures
        }

        /// <summary>
        /// This enum is also saved as an int and has only Default, at 0.
        /// </summary>
        public enum ParameterType
        {
            [Description("Default")]
            Default
        }

        /// <summary>
        /// The no water condition.
        /// </summary>
        public PhreaticCondition()
        {
            Type = WaterType.NoWater;
            Name = "No Water";
            UID = NO_WATER_UID;
            Color = Colors.White;
            UserDefinedType = ParameterType.Default;
            UserDefinedValue = -1;
        }

        public PhreaticCondition(WaterType type, string name, string uid, Color c, ParameterType ptype, double value)
        {
            Type = type;
            Name = name;
            UID = uid;
            Color = c;
            UserDefinedType = ptype;
            UserDefinedValue = value;
        }

        /// <summary>
        /// Copies field by field, and Color is a struct while the strings cannot change, so the
        /// copy shares nothing mutable with the source.
        /// </summary>
        public PhreaticCondition(PhreaticCondition other)
        {
            Type = other.Type;
            Name = other.Name;
            UID = other.UID;
            Color = other.Color;
            UserDefinedType = other.UserDefinedType;
            UserDefinedValue = other.UserDefinedValue;
        }

        public WaterType Type { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// The UID of the water node the condition names.
        /// </summary>
        public string UID { get; private set; }

        public Color Color { get; private set; }

        public ParameterType UserDefinedType { get; private set; }

        public double UserDefinedValue { get; private set; }

        public void fromXML(XObjectElement xPC, XDocumentWithMetadata xDoc)
        {
            // Each read passes the current value as the default, so on a condition built by the
            // parameterless constructor an item missing from the file keeps its no-water value.
            Type = (WaterType)xPC.Item("PhreaticConditionType", (int)Type);
            Name = xPC.Item("Name", Name);
            UID = xPC.Item("UID", UID);
            Color = xPC.Item("Color", Color);
            UserDefinedType = (ParameterType)xPC.Item("UserDefinedType", (int)UserDefinedType);
            UserDefinedValue = xPC.Item("UserDefinedValue", UserDefinedValue);
        }

        public XObjectElement toXML(XObjectElement xPC, XDocumentWithMetadata xDoc)
        {
            // The enums are written as ints to match the casts in fromXML, and the item keys must
            // stay identical in both methods.
            xPC.Item("PhreaticConditionType", (int)Type);
            xPC.Item("Name", Name);
            xPC.Item("UID", UID);
            xPC.Item("Color", Color);
            xPC.Item("UserDefinedType", (int)UserDefinedType);
            xPC.Item("UserDefinedValue", UserDefinedValue);
            return xPC;
        }
    }
}
