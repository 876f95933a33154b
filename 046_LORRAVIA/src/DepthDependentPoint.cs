using System;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// DDCS Point structure
    /// </summary>
    public class DepthDependentPoint:IExportableClass,IXMLConvertible
    {
        /// <summary>
        /// Verical Stress Property
        /// </summary>
        public double VerticalStress { get; set; }

        /// <summary>
        /// Connection Strength Property
        /// </summary>
        public double ConnectionStrength { get; set; }

        /// <summary>
        /// Default constructor for DDCS point
        /// </summary>
        public DepthDependentPoint()
        {
            this.VerticalStress = 0;
            this.ConnectionStrength = 0;
        }

        /// <summary>
        /// Constructor for DDCS point
        /// </summary>
        /// <param name="stress">Verical Stress Property</param>
        /// <param name="strength">Connection Strength Property</param>
        public DepthDependentPoint(double stress, double strength)
        {
            this.VerticalStress = stress;
            this.ConnectionStrength = strength;
        }

        /// <summary>
        /// Gets the export file name
        /// </summary>
        /// <returns>
        /// string value of the export file name
        /// </returns>
        public string GetExportFileName()
        {
            return "Depth-Dependent Connection Strength";
        }

        /// <summary>
        /// Gets headers of CSV datapath
        /// </summary>
        /// <returns>
        /// string value of the CSV headers
        /// </returns>
        public string GetHeaders()
        {
            return "Vertical Stress, Connection Strength";
        }

        /// <summary>
        /// Index through the stream writer to add CSV lines
        /// </summary>
        /// <param name="sw">Stream Writter of all CSV lines</param>
        public void WriteCSVString(System.IO.StreamWriter sw)
        {
            // ToString uses the current culture; under a culture with comma decimals, each value
            // may contain commas that PrepareCSVLine has to handle.
            sw.WriteLine(CSVFileExporter.PrepareCSVLine(new string[] { VerticalStress.ToString(), ConnectionStrength.ToString() }));
        }

        /// <summary>
        /// Loads xml into the point object
        /// </summary>
        /// <param name="xElement">xml element to load the point from</param>
        /// <param name="xDoc">the xml document</param>
        public void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            // Each missing XML item keeps the value already in memory, which is 0 after the
            // default constructor.
            this.VerticalStress = xElement.Item("vertical_stress", this.VerticalStress);
            this.ConnectionStrength = xElement.Item("connection_strength", this.ConnectionStrength);
        }

        /// <summary>
        /// Puts the data from the data object into an xml element
        /// </summary>
        /// <param name="xElement">xml element to save the data to</param>
        /// <param name="xDoc">the xml document</param>
        /// <returns>the xml element</returns>
        public XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        {
            xElement.Item("vertical_stress", this.VerticalStress);
            xElement.Item("connection_strength", this.ConnectionStrength);
            return xElement;
        }
    }
}
