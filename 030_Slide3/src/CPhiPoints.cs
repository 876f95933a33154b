/*
 * Holds one row of a C/Phi function table: a normal stress with the friction angle and cohesion
 * that apply at it. A new row starts at Normal 1, Phi 35 and Cohesion 1, and clone copies all
 * three values into a new object. XML reading and writing use the keys Normal, Phi and Cohesion,
 * and a key missing on read leaves the current value in place. Unit conversion rescales only the
 * two pressure values, and the export methods supply a fixed file name and a flat tree of the
 * three properties.
 */
#region

using System.ComponentModel;
using LORRAVIA;
using LORRAVIA.IO.CSV;

#endregion

namespace Slide3
{
    public class CPhiPoints : PropertyChangedRaiser,
                              IXMLConvertible,
                              IExportablePoint
    {
        [ImportExportProperty(null, "Normal")]
        [DisplayName("cpp : Normal (%u) : %pressure")]
        public double Normal { get; set; }

        [ImportExportProperty(null, "Phi")]
        [DisplayName("Phi (°)")]
        public double Phi { get; set; }

        [ImportExportProperty(null, "Cohesion")]
        [DisplayName("cpp : Cohesion (%u) : %pressure")]
        public double Cohesion { get; set; }

        public CPhiPoints()
        {
            restoreDefault();
        }

        public CPhiPoints clone()
        {
            CPhiPoints point = new CPhiPoints
                               {
                                   Normal   = Normal,
                                   Phi      = Phi,
                                   Cohesion = Cohesion,
                               };

            return point;
        }

        /// <summary>
        /// The constructor calls this, so these are also the values that any key missing from XML
        /// falls back to.
        /// </summary>
        public void restoreDefault()
        {
            Normal   = 1.0;
            Phi      = 35.0;
            Cohesion = 1.0;
        }

        #region IXMLConvertible Interface

        public void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            Normal   = xStageFactors.Item("Normal", Normal);
            Phi      = xStageFactors.Item("Phi", Phi);
            Cohesion = xStageFactors.Item("Cohesion", Cohesion);
        }

        public XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            xStageFactors.Item("Normal", Normal);
            xStageFactors.Item("Phi", Phi);
            xStageFactors.Item("Cohesion", Cohesion);

            return xStageFactors;
        }

        #endregion

        #region IUnitConvertable Interface

        /// <summary>
        /// Phi is an angle in degrees and is left as it is; only Normal and Cohesion are converted
        /// as pressures.
        /// </summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            Normal   = Units.SpecialConversions(Normal, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            Cohesion = Units.SpecialConversions(Cohesion, oldUnit, newUnit, Unit.UnitType.PRESSURE);
        }

        #endregion

        #region IExportablePoint Interface

        public string GetExportFileName()
        {
            return "c_phi_function_file";
        }

        public RFCPropertyTree buildTree()
        {
            // The tree is named after the class and lists the three properties as root nodes in
            // declaration order.
            RFCPropertyTree tree = new RFCPropertyTree(nameof(CPhiPoints));

            tree.AddNodeToRoot(nameof(Normal));
            tree.AddNodeToRoot(nameof(Phi));
            tree.AddNodeToRoot(nameof(Cohesion));

            return tree;
        }

        #endregion
    }
}
