using System;
using System.Linq;
using LORRAVIA;
using System.ComponentModel;
using Newtonsoft.Json;
using System.Windows.Media;

namespace RS3
{
    /// <summary>
    /// A Phreatic condition that can be applied as a GW boundary condition to a group
    /// </summary>
    public class PhreaticCondition
    {
        /// <summary>
        /// Two conditions are equal when their UIDs match
        /// </summary>
        /// <param name="obj">object to compare with</param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Equality rests on UID alone; two conditions with different names, colours or types
            // but the same UID compare equal.
            if (obj == null)
            {
                return false;
            }
            PhreaticCondition other = obj as PhreaticCondition;
            // Cast to object so the check uses reference comparison and does not recurse into the
            // overloaded ==.
            if ((object)other == null)
            {
                return false;
            }
            return UID == other.UID;
        }

        /// <summary>
        /// Hash code based on the UID
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Hash must follow UID so that equal conditions land in the same bucket; a null UID
            // would throw here.
            return UID.GetHashCode();
        }

        /// <summary>
        /// Compares two conditions by UID
        /// </summary>
        public static bool operator ==(PhreaticCondition left, PhreaticCondition right)
        {
            // Both sides are cast to object so these null checks do not call this operator again.
            if ((object)left == null && (object)right == null)
            {
                return true;
            }
            if ((object)left == null || (object)right == null)
            {
                return false;
            }
            return left.UID == right.UID;
        }

        /// <summary>
        /// Compares two conditions by UID
        /// </summary>
        public static bool operator !=(PhreaticCondition left, PhreaticCondition right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Default constructor, creates the dry condition
        /// </summary>
        public PhreaticCondition()
        {
            Type = WaterType.DRY;
            Name = "Dry";
            // Every default-constructed condition shares this UID, so all of them compare equal to
            // one another.
            UID = "<RS-WaterCondition-Dry>";
            Color = Colors.White;
            UserDefinedType = ParameterType.NONE;
            UserDefinedValue = -1;
        }

        /// <summary>
        /// Constructor that sets all values of the condition
        /// </summary>
        /// <param name="type">type of the condition</param>
        /// <param name="name">name of the condition</param>
        /// <param name="uid">unique id of the condition</param>
        /// <param name="c">display color of the condition</param>
        /// <param name="ptype">user-defined parameter type</param>
        /// <param name="value">user-defined parameter value</param>
        public PhreaticCondition(WaterType type, string name, string uid, Color c, ParameterType ptype = ParameterType.NONE, double value = -1)
        {
            Type = type;
            Name = name;
            UID = uid;
            Color = c;
            // The parameter type and value only apply to user-defined conditions; for any other
            // type they are forced to NONE and -1 whatever was passed.
            UserDefinedType = type != WaterType.USER_DEFINED_VALUE ? ParameterType.NONE : ptype;
            UserDefinedValue = type != WaterType.USER_DEFINED_VALUE ? -1 : value;
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other">condition to copy</param>
        public PhreaticCondition(PhreaticCondition other)
        {
            // Copies every field, including UID, so the copy compares equal to the original.
            copyFrom(other);
        }

        /// <summary>
        /// The type of the condition
        /// </summary>
        public WaterType Type { get; protected set; }

        /// <summary>
        /// The name of the condition
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The unique id of the condition
        /// </summary>
        public string UID { get; protected set; }

        /// <summary>
        /// The display color of the condition
        /// </summary>
        public Color Color { get; protected set; }

        /// <summary>
        /// The Staged/UserDefined Value Parameter
        /// </summary>
        public ParameterType UserDefinedType { get; set; }

        /// <summary>
        /// The user-defined parameter value
        /// </summary>
        public double UserDefinedValue { get; set; }

        /// <summary>
        /// Copies the settings from the passed condition onto this condition
        /// </summary>
        /// <param name="other">condition to copy settings from</param>
        public virtual void copyFrom(PhreaticCondition other)
        {
            Type = other.Type;
            Name = other.Name;
            UID = other.UID;
            Color = other.Color;
            UserDefinedType = other.UserDefinedType;
            UserDefinedValue = other.UserDefinedValue;
        }

        /// <summary>
        /// Loads this condition from the passed XML
        /// </summary>
        /// <param name="xPC">XObject representation of the condition root node</param>
        /// <param name="xDoc">The document where the element lives</param>
        public void fromXML(XObjectElement xPC, XDocumentWithMetadata xDoc)
        {
            // A null element leaves every value unchanged.
            if (xPC != null)
            {
                // Enums are stored as integers, so reordering WaterType or ParameterType changes
                // the meaning of saved files.
                Type = (WaterType)xPC.Item("PhreaticConditionType", (int)Type);
                Name = xPC.Item("Name", Name);
                UID = xPC.Item("UID", UID);
                Color = xPC.Item("Color", Color);
                UserDefinedType = (ParameterType)xPC.Item("UserDefinedType", (int)UserDefinedType);
                UserDefinedValue = xPC.Item("UserDefinedValue", UserDefinedValue);
            }
        }

        /// <summary>
        /// Saves this condition to the passed XML
        /// </summary>
        /// <param name="xPC">XObject representation of the condition root node</param>
        /// <param name="xDoc">The document where the element lives</param>
        /// <returns></returns>
        public XObjectElement toXML(XObjectElement xPC, XDocumentWithMetadata xDoc)
        {
            xPC.Item("PhreaticConditionType", (int)Type);
            xPC.Item("Name", Name);
            xPC.Item("UID", UID);
            xPC.Item("Color", Color);
            xPC.Item("UserDefinedType", (int)UserDefinedType);
            xPC.Item("UserDefinedValue", UserDefinedValue);
            return xPC;
        }

        /// <summary>
        /// The Staged/UserDefined Value Parameter
        /// </summary>
        public enum ParameterType
        {
            [Description("Pore Water Pressure")]
            PWP,
            [Description("Ru")]
            RU,
            [Description("Not Applicable")]
            NONE
        }

        /// <summary>
        /// The possible types of a condition
        /// </summary>
        public enum WaterType
        {
            [Description("Dry")]
            DRY,
            [Description("Water Surface")]
            WATER_SURFACE,
            [Description("PWP Interpolation Surface")]
            PWP_INTERPOLATION_SURFACE,
            [Description("User-Defined Hydraulic Parameter")]
            USER_DEFINED_VALUE,
            [Description("PWP Point Set")]
            PWP_POINT_SET
        }
    }
}
