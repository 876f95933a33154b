/*
 * Holds one point of a discrete function: a location plus strength and stiffness values.
 * Attributes on each property give its name for CSV import and export and its display label.
 * restoreDefault sets the starting values, toXML and fromXML store every property under its own
 * name, ConvertToUnit rescales the ones with units, and buildTree lists the same eleven names.
 * Adding a property means touching clone, restoreDefault, both XML methods, buildTree and, if it
 * has a unit, ConvertToUnit.
 */
using System.ComponentModel;

using LORRAVIA.IO.CSV;
using LORRAVIA;
using devDept.Geometry;

namespace LORRAVIA
{
    public class DiscreteFunctionPoints : PropertyChangedRaiser, IXMLConvertible, IExportablePoint
    {
        #region DFP Fields
        /// <summary>
        /// Labels ending in %length mark the values ConvertToUnit converts as LENGTH, and labels
        /// ending in %pressure mark those it converts as PRESSURE; Phi, Gsi, Mi and D have no unit
        /// placeholder and are left unchanged by conversion.
        /// </summary>
        [ImportExportProperty(null, "X"), DisplayName("dfp : X (%u) : %length")]
        public double X { get; set; }
        [ImportExportProperty(null, "Y"), DisplayName("dfp : Y (%u) : %length")]
        public double Y { get; set; }
        [ImportExportProperty(null, "Z"), DisplayName("dfp : Z (%u) : %length")]
        public double Z { get; set; }
        [ImportExportProperty(null, "C"), DisplayName("dfp : C (%u) : %pressure")]
        public double C { get; set; }
        [ImportExportProperty(null, "Cu"), DisplayName("dfp : Cu (%u) : %pressure")]
        public double Cu { get; set; }
        [ImportExportProperty(null, "Phi"), DisplayName("Phi (°)")]
        public double Phi { get; set; }
        [ImportExportProperty(null, "Gsi"), DisplayName("GSI")]
        public double Gsi { get; set; }
        [ImportExportProperty(null, "Mi"), DisplayName("mi")]
        public double Mi { get; set; }
        [ImportExportProperty(null, "D"), DisplayName("D")]
        public double D { get; set; }

        [ImportExportProperty(null, "UCS"), DisplayName("dfp : UCS (%u) : %pressure")]
        public double UCS { get; set; }
        [ImportExportProperty(null, "Modulus"), DisplayName("dfp : Modulus (%u) : %pressure")]
        public double Modulus { get; set; }
        #endregion

        #region construction

        /// <summary>
        /// Only the location is kept; the material values are dropped.
        /// </summary>
        public Point3D GetAsPoint() { return new Point3D(X, Y, Z); }

        /// <summary>
        /// Starts from restoreDefault, so every property begins at its default rather than zero,
        /// for example Gsi 50 and Mi 10.
        /// </summary>
        public DiscreteFunctionPoints()
        {
            restoreDefault();
        }

        /// <summary>
        /// Copies all eleven properties into a new instance; the constructor first sets defaults,
        /// which the initializer then overwrites.
        /// </summary>
        public DiscreteFunctionPoints clone()
        {
            return new DiscreteFunctionPoints
            {
                X = this.X,
                Y = this.Y,
                Z = this.Z,
                C = this.C,
                Cu = this.Cu,
                Phi = this.Phi,
                Gsi = this.Gsi,
                Mi = this.Mi,
                D = this.D,
                UCS = this.UCS,
                Modulus = this.Modulus
            };
        }

        public void restoreDefault()
        {
            X = 1;
            Y = 1;
            Z = 1;
            C = 1;
            Cu = 1;
            Phi = 1;
            Gsi = 50;
            Mi = 10;
            D = 0;
            UCS = 50000;
            Modulus = 1;
        }

        #endregion

        #region XML I/O

        /// <summary>
        /// Reads the same eleven keys that toXML writes, passing each property's current value with
        /// its key, so the key names must stay matched between the two methods.
        /// </summary>
        public void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            X = xStageFactors.Item("X", X);
            Y = xStageFactors.Item("Y", Y);
            Z = xStageFactors.Item("Z", Z);
            C = xStageFactors.Item("C", C);
            Cu = xStageFactors.Item("Cu", Cu);
            Phi = xStageFactors.Item("Phi", Phi);
            Gsi = xStageFactors.Item("Gsi", Gsi);
            Mi = xStageFactors.Item("Mi", Mi);
            D = xStageFactors.Item("D", D);
            UCS = xStageFactors.Item("UCS", UCS);
            Modulus = xStageFactors.Item("Modulus", Modulus);
        }

        /// <summary>
        /// Returns the element it was given after writing all eleven values into it.
        /// </summary>
        public XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            xStageFactors.Item("X", X);
            xStageFactors.Item("Y", Y);
            xStageFactors.Item("Z", Z);
            xStageFactors.Item("C", C);
            xStageFactors.Item("Cu", Cu);
            xStageFactors.Item("Phi", Phi);
            xStageFactors.Item("Gsi", Gsi);
            xStageFactors.Item("Mi", Mi);
            xStageFactors.Item("D", D);
            xStageFactors.Item("UCS", UCS);
            xStageFactors.Item("Modulus", Modulus);
            return xStageFactors;
        }
        #endregion

        #region unit conversion
        /// <summary>
        /// Each property is converted on its own, so the order of these calls does not change the
        /// result.
        /// </summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            C = Units.SpecialConversions(C, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            Cu = Units.SpecialConversions(Cu, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            UCS = Units.SpecialConversions(UCS, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            Modulus = Units.SpecialConversions(Modulus, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            X = Units.SpecialConversions(X, oldUnit, newUnit, Unit.UnitType.LENGTH, 3);
            Y = Units.SpecialConversions(Y, oldUnit, newUnit, Unit.UnitType.LENGTH, 3);
            Z = Units.SpecialConversions(Z, oldUnit, newUnit, Unit.UnitType.LENGTH, 3);
        }
        #endregion

        #region export header info
        public string GetExportFileName()
        {
            return "discrete_function_file";
        }
        #endregion

        /// <summary>
        /// Adds the names in declaration order, which matches the order used in the XML methods.
        /// </summary>
        public RFCPropertyTree buildTree()
        {
            RFCPropertyTree tree = new RFCPropertyTree("DiscreteFunctionPoints");

            tree.AddNodeToRoot("X");
            tree.AddNodeToRoot("Y");
            tree.AddNodeToRoot("Z");
            tree.AddNodeToRoot("C");
            tree.AddNodeToRoot("Cu");
            tree.AddNodeToRoot("Phi");
            tree.AddNodeToRoot("Gsi");
            tree.AddNodeToRoot("Mi");
            tree.AddNodeToRoot("D");
            tree.AddNodeToRoot("UCS");
            tree.AddNodeToRoot("Modulus");
            return tree;
        }
    }
}
