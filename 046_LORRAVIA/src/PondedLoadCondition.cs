/*
 * Describes a ponded-water load condition by type, display name, UID and colour. The parameterless
 * constructor builds the constant condition with the fixed constant_id UID and a transparent
 * colour, and the copy constructor copies all four values.
 */
using System;
using System.Windows.Media;
using System.ComponentModel;

namespace LORRAVIA
{
    public class PondedLoadCondition
    {
        public enum Type
        {
            [Description("Constant")] Constant,
            [Description("Derived From Attached Water Node")] Derived
        }

        /// <summary>
        /// Type, UID and Color can be set only in this class and its subclasses, while Name can be
        /// changed freely.
        /// </summary>
        public Type type { get; protected set; }
        public String Name { get; set; }        
        public String UID { get; protected set; }
        public Color Color { get; protected set; }

        public const String constant_id = "<RS-PondedLoadCondition-Constant>";

        public PondedLoadCondition()
        {
            this.type = PondedLoadCondition.Type.Constant;
            this.Name = "Constant";
            this.UID = constant_id;
            this.Color = Colors.Transparent;
        }

        public PondedLoadCondition(Type type_, String name, String uid, Color c)
        {
            this.type = type_;
            this.Name = name;
            this.UID = uid;
            this.Color = c;
        }

        public PondedLoadCondition(PondedLoadCondition other)
        {
            this.type = other.type;
            this.Name = other.Name;
            this.UID = other.UID;
            this.Color = other.Color;
        }
    }
}
