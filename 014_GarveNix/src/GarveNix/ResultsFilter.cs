using System;
using System.Linq;

using LORRAVIA;

namespace GarveNix
{
    /// <summary>
    /// A filter to be applied to results.
    /// </summary>
    public class ResultsFilter
    {
        // Identifies this filter as an individual item
        public string ID { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Instantiates the filter with no filter string.
        /// </summary>
        public ResultsFilter() {}

        /// <summary>
        /// The name of this filter.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// A string that defines filtering results.
        /// </summary>
        public string filterString { get; set; }

        /// <summary>
        /// Is this custom or a default filter?
        /// </summary>
        public bool isUserCreated { get; set; }

        /// <summary>
        /// Does this filter contain a probabilistic result?
        /// </summary>
        public bool isProbabilistic { get; set; }

        /// <summary>
        /// Converts this class to XML.
        /// </summary>
        /// <param name="xElement">The XML element to serialize to.</param>
        /// <param name="xDoc">The XML document to serialize from.</param>
        /// <returns>The serialized XML element.</returns>
        public XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            // Each field is written under its own element name, and fromXML reads back by the same
            // names, so renaming one here drops it from files saved earlier.
            xElement.Item("ID", ID);
            xElement.Item("Name", Name);
            xElement.Item("isUserCreated", isUserCreated);
            xElement.Item("isProbabilistic", isProbabilistic);
            xElement.Item("filterString", filterString);
            return xElement;
        }

        /// <summary>
        /// Serializes this class from XML.
        /// </summary>
        /// <param name="xElement">The element to serialize from.</param>
        /// <param name="xDoc">The document to serialize to.</param>
        public void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            // Each current value is the fallback when its element is absent, so a missing ID keeps
            // the fresh Guid made at construction.
            ID = xElement.Item("ID", ID);
            Name = xElement.Item("Name", Name);
            isUserCreated = xElement.Item("isUserCreated", isUserCreated);
            isProbabilistic = xElement.Item("isProbabilistic", isProbabilistic);
            // Fields not present in the file keep whatever this instance held before the call, so
            // reuse an instance only when that is wanted.
            filterString = xElement.Item("filterString", filterString);
        }
    }
}
