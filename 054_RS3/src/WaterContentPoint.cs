using System.ComponentModel;
using Newtonsoft.Json;
using LORRAVIA;
using LORRAVIA.IO.CSV;
namespace RS3
{
    /// <summary>
    /// Class for storing water content
    /// </summary>
    public class WaterContentPoint : IXMLConvertible, IExportablePoint
	{
        /// <summary>
        /// Constructor
        /// </summary>
		public WaterContentPoint()
		{
            // Both values start at 1; restoreDefaults sets the same values and ignores the units
            // it is given.
            MatricSuction = 1;
            WaterContent = 1;
		}
        /// <summary>
        /// Returns a copy of this WaterContentPoint
        /// </summary>
        /// <returns></returns>
        public WaterContentPoint clone()
        {
            WaterContentPoint temp = new WaterContentPoint();
            temp.MatricSuction = MatricSuction;
            temp.WaterContent = WaterContent;
            return temp;
        }

        /// <summary>
        /// restore the default values for this point's properties
        /// </summary>
        /// <param name="units">units to use for the default values</param>
        public void restoreDefaults(Units units)
        {
            MatricSuction = 1;
            WaterContent = 1;
        }

        /// <summary>
        /// Saves this waterContentPoint to xml under the given node
        /// </summary>
        /// <param name="xNode">XObject representation of the WaterContentPoint root node</param>
        /// <param name="xDoc">the document where the element lives</param>
        /// <returns></returns>
        public XObjectElement toXML(XObjectElement xNode, XDocumentWithMetadata xDoc)
        {
            // The XML key is spelled "MatrixSuction" while the property is MatricSuction; saved
            // files depend on this key, so it must stay as written in both methods.
            xNode.Item("MatrixSuction", MatricSuction);
            xNode.Item("WaterContent", WaterContent);
            return xNode;
        }

        /// <summary>
        /// Loads this WaterContentPoint object using the passed XML
        /// </summary>
        /// <param name="xNode">XObject representation of the WaterContentPoint root node</param>
        /// <param name="xDoc">the document where the element lives</param>
        public void fromXML(XObjectElement xNode, XDocumentWithMetadata xDoc)
        {
            // Missing keys keep the current values as the fallback.
            MatricSuction = xNode.Item("MatrixSuction", MatricSuction);
            WaterContent = xNode.Item("WaterContent", WaterContent);
        }

        /// <summary>
        /// Convert matric suction units from one system to another
        /// </summary>
        /// <param name="oldUnit"></param>
        /// <param name="newUnit"></param>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Only suction is converted; water content is a volume ratio and keeps its value
            // across unit systems.
            MatricSuction = Units.SpecialConversions(MatricSuction, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);            
		}

        /// <summary>
        /// Gets or sets the value of the matric suction
        /// </summary>
        [DisplayName("wcp : Matric Suction (%u) : %pressure")]
        [ImportExportProperty(null, "MatricSuction")]
        public double MatricSuction
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the value of the water content
        /// </summary>
        [DisplayName("wcp : Water Content (%u3/%u3) : %length")]
        [ImportExportProperty(null, "WaterContent")]
        public double WaterContent
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the name of the exportable file
        /// </summary>
        /// <returns></returns>
        public string GetExportFileName()
        {
            // Used as the export file name for the whole set of points, so it is shared by every
            // instance.
            return "WaterContent";
        }

        /// <summary>
        /// Gets the <see cref="RFCPropertyTree"/> representation.
        /// </summary>
        /// <returns></returns>
        public RFCPropertyTree buildTree()
        {
            var tree = new RFCPropertyTree("WaterContentPoint");
            tree.AddNodeToRoot("MatricSuction");
            tree.AddNodeToRoot("WaterContent");
            return tree;
        }
    }
}
