/*
 * Property data whose copy constructor and Clone carry over only the name, colour, property type
 * and view order.
 */
using System.Windows.Media;

namespace LORRAVIA
{
    public class TemporaryPropertyData : PropertyData
    {
        public TemporaryPropertyData(string name, Color colour, string propertyType)
            : base(name, colour, propertyType)
        {

        }

        public TemporaryPropertyData(TemporaryPropertyData other)
            : this(other.Name, other.Colour, other.PropertyType)
        {
            copyProperties(other);
        }

        /// <summary>
        /// Any other base field keeps the value the constructor gave it.
        /// </summary>
        public override void copyProperties(PropertyData other)
        {
            Name = other.Name;
            Colour = other.Colour;
            ViewOrder = other.ViewOrder;
        }

        public override object Clone()
        {
            return new TemporaryPropertyData(this);
        }
    }
}
