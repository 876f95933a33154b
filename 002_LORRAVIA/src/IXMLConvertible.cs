
/*
 * XML round trip: fromXML reads an element, and toXML returns one.
 */
namespace LORRAVIA
{
    public interface IXMLConvertible
    {
        void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc);
        XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc);
    }
}
