/*
 * Groups the X, Y and Z axis settings of a displacement as a three-item tuple. The items are fixed
 * references to mutable DimensionDisplacement objects, so XML loading updates them in place, while
 * copying creates new axis objects through GetCopy. Each axis is stored under its own child
 * element: DX, DY or DZ.
 */
using System;

namespace LORRAVIA
{
    public class DisplacementVector : Tuple<DimensionDisplacement, DimensionDisplacement, DimensionDisplacement>, IXMLConvertible
    {
        public DisplacementVector(DimensionDisplacement dx, DimensionDisplacement dy, DimensionDisplacement dz) : base(dx, dy, dz)
        {
        }

        /// <summary>
        /// Deep copy: each axis is copied separately, so changes to the new vector do not reach
        /// other.
        /// </summary>
        public DisplacementVector(DisplacementVector other) :
            base(other.Item1.GetCopy(),
                other.Item2.GetCopy(),
                other.Item3.GetCopy())
        {
        }

        public DisplacementVector GetCopy()
        { return new DisplacementVector(this); }

        public void fromXML(XObjectElement xDisplacementVector, XDocumentWithMetadata xDoc)
        {
            Item1.fromXML(xDisplacementVector.ObjectElement("DX"), xDoc);
            Item2.fromXML(xDisplacementVector.ObjectElement("DY"), xDoc);
            Item3.fromXML(xDisplacementVector.ObjectElement("DZ"), xDoc);
        }

        public XObjectElement toXML(XObjectElement xDisplacementVector, XDocumentWithMetadata xDoc)
        {
            xDisplacementVector.Add(Item1.toXML(new XObjectElement("DX", typeof(DimensionDisplacement)), xDoc));
            xDisplacementVector.Add(Item2.toXML(new XObjectElement("DY", typeof(DimensionDisplacement)), xDoc));
            xDisplacementVector.Add(Item3.toXML(new XObjectElement("DZ", typeof(DimensionDisplacement)), xDoc));

            return xDisplacementVector;
        }

    }

}
