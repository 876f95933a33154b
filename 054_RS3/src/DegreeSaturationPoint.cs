using LORRAVIA;
using System.ComponentModel;
using LORRAVIA.IO.CSV;

namespace RS3
{
    /// <summary>
    /// A DegreeSaturationPoint is one user defined coordinate of matric suction,
    /// degree of saturation for a CustomHydraulicModel.
    /// </summary>
    public class DegreeSaturationPoint : IXMLConvertible, IExportablePoint
    {
        #region constructors
        /// <summary>
        /// Constructor. Create a degree saturation point with 
        /// default values matricSuction of 1.0 and a degreeOfSaturation of 1.0 (same as full saturation)
        /// </summary>
        public DegreeSaturationPoint()
        {
            // Defaults of 1.0 for both values; the same pair is restored in restoreDefaults.
            MatricSuction = 1.0;
            DegreeOfSaturation = 1.0;
        }
        #endregion

        #region methods
        /// <summary>
        /// Clone a DegreeSaturationPoint.
        /// </summary>
        /// <returns></returns>
        public DegreeSaturationPoint clone()
        {
            return new DegreeSaturationPoint
            {
                MatricSuction = MatricSuction,
                DegreeOfSaturation = DegreeOfSaturation
            };
        }

        /// <summary>
        /// Restore the fields to the global default variables.
        /// </summary>
        /// <param name="units">Project units</param>
        public void restoreDefaults(Units units)
        {
            MatricSuction = 1.0;
            DegreeOfSaturation = 1.0;
        }

        /// <summary>
        /// Produces an XML representation of this hydraulic model point.
        /// </summary>
        /// <returns>XObjectElement</returns>
        public XObjectElement toXML(XObjectElement xNode, XDocumentWithMetadata xDoc)
        {
            // The XML key is spelled MatrixSuction while the property is MatricSuction; files
            // depend on this key, so renaming it breaks loading.
            xNode.Item("MatrixSuction", MatricSuction);
            xNode.Item("DegreeSaturation", DegreeOfSaturation);

            return xNode;
        }

        /// <summary>
        /// Reads the XML representation of this hydraulic model point.
        /// </summary>
        /// <param name="xNode">XObjectElement</param>
        public void fromXML(XObjectElement xNode, XDocumentWithMetadata xDoc)
        {
            // A missing key keeps the current value.
            MatricSuction = xNode.Item("MatrixSuction", MatricSuction);
            DegreeOfSaturation = xNode.Item("DegreeSaturation", DegreeOfSaturation);
        }

        /// <summary>
        /// Convert Units
        /// </summary>
        /// <param name="oldUnit">The units being converted from</param>
        /// <param name="newUnit">The units being converted to</param>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Only suction is converted; degree of saturation has no unit.
            MatricSuction = Units.SpecialConversions(MatricSuction, oldUnit, newUnit,
                Unit.UnitType.PRESSURE, 3);
        }
        #endregion     
        
        #region properties
        //properties

        [DisplayName("wcp : Matric Suction (%u) : %pressure")]
        [ImportExportProperty(null, nameof(MatricSuction))]
        public double MatricSuction { get; set; }

        /// <summary>
        /// The display name carries no unit tag, unlike the suction column, since the value is
        /// dimensionless.
        /// </summary>
        [DisplayName("wcp : Degree Of Saturation")]
        [ImportExportProperty(null, nameof(DegreeOfSaturation))]
        public double DegreeOfSaturation { get; set; }
        #endregion
        #region IExportablePoint Implementation
        /// <summary>
        /// The name used for export files of this point list.
        /// </summary>
        public string GetExportFileName()
        {
            return "DegreeSaturation";
        }
        #endregion
        public RFCPropertyTree buildTree()
        {
            RFCPropertyTree result = new RFCPropertyTree("DegreeSaturationPoint");
            result.AddNodeToRoot(nameof(MatricSuction));
            result.AddNodeToRoot(nameof(DegreeOfSaturation));
            return result;
        }
    }
}
