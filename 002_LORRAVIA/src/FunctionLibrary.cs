/*
 * Abstract base for libraries that derived types load from and save to XML, with change raising
 * from PropertyChangedRaiser.
 */
using System.Runtime.CompilerServices;

namespace LORRAVIA
{
    public abstract class FunctionLibrary : PropertyChangedRaiser, IXMLConvertible
    {
        protected FunctionLibrary()
        {

        }

        public abstract void fromXML(XObjectElement xFunctionLibrary, XDocumentWithMetadata xDoc);

        public abstract XObjectElement toXML(XObjectElement xFunctionLibrary, XDocumentWithMetadata xDoc);
    }
}
