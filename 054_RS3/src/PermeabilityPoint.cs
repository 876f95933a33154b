using System.ComponentModel;
using Newtonsoft.Json;
using LORRAVIA;
using LORRAVIA.IO.CSV;
namespace RS3
{
    /// <summary>
    /// A point on a material's permeability function
    /// </summary>
    public class PermeabilityPoint : IXMLConvertible, IExportablePoint
    {
        /// <summary>
        /// default constructor
        /// </summary>
        public PermeabilityPoint()
		{
            // Both values start at 1; restoreDefaults sets the same values and ignores the units
            // it is given.
            MatricSuction = 1;
            Permeability = 1;
        }

        /// <summary>
        /// restore the default values for this point's properties
        /// </summary>
        /// <param name="units">units to use for the default values</param>
        public void restoreDefaults(Units units)
        {
            MatricSuction = 1;
            Permeability = 1;
        }

        /// <summary>
        /// returns a clone of this object
        /// </summary>
        /// <returns>duplicate object of this object</returns>
        public PermeabilityPoint clone()
        {
            PermeabilityPoint temp = new PermeabilityPoint();
            temp.MatricSuction = MatricSuction;
            temp.Permeability = Permeability;
            return temp;
        }

        /// <summary>
        /// Saves this PermeabilityPoint object to the passed XML
        /// </summary>
        /// <param name="xNode">XObject representation of the PermeabilityPoint root node</param>
        /// <param name="xDoc">That document where the element lives</param>
        public XObjectElement toXML(XObjectElement xNode, XDocumentWithMetadata xDoc)
        {
            // The XML key is spelled "MatrixSuction" while the property is MatricSuction; files
            // depend on this key, so it must stay as written in both methods.
            xNode.Item("MatrixSuction", MatricSuction);
            xNode.Item("Permeability", Permeability);
            return xNode;
        }

        /// <summary>
        /// Loads this PermeabilityPoint object from the passed XML
        /// </summary>
        /// <param name="xNode">XObject representation of the PermeabilityPoint root node</param>
        /// <param name="xDoc">The document where the element lives</param>
        public void fromXML(XObjectElement xNode, XDocumentWithMetadata xDoc)
        {
            // Missing keys keep the current values as the fallback.
            MatricSuction = xNode.Item("MatrixSuction", MatricSuction);
            Permeability = xNode.Item("Permeability", Permeability);
        }

        /// <summary>
        /// Convert units
        /// </summary>
        /// <param name="oldUnit"></param>
        /// <param name="newUnit"></param>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Suction converts as a pressure and permeability as a permeability, each through the
            // same three-argument conversion with precision 3.
            MatricSuction = Units.SpecialConversions(MatricSuction, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            Permeability = Units.SpecialConversions(Permeability, oldUnit, newUnit, Unit.UnitType.PERMEABILITY, 3);
        }

        /// <summary>
        /// Gets or sets the matric suction of this point
        /// NOTE: This is negative of pore water pressure
        /// </summary>
        [DisplayName("pp : Matric Suction (%u) : %pressure")]
        [ImportExportProperty("Matric Suction", "MatricSuction")]
        public double MatricSuction { get; set; }

        /// <summary>
        /// Gets or sets the permeability of this point
        /// </summary>
        [DisplayName("pp : Permeability (%u) : %permeability")]
        [ImportExportProperty(null, "Permeability")]
        public double Permeability { get; set; }

        /// <summary>
        /// Gets the name of the exportable file
        /// </summary>
        /// <returns></returns>
        public string GetExportFileName()
        {
            // Used as the export file name for the whole set of points, so it is shared by every
            // instance.
            return "PermeabilityPoints";
        }

        /// <summary>
        /// Gets the <see cref="RFCPropertyTree"/> representation.
        /// </summary>
        /// <returns></returns>
        public RFCPropertyTree buildTree()
        {
            var tree = new RFCPropertyTree("PermeabilityPoint");
            tree.AddNodeToRoot("MatricSuction");
            tree.AddNodeToRoot("Permeability");
            return tree;
        }
    }
}
