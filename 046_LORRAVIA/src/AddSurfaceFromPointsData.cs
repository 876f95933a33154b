/*
 * Holds one X, Y, Z point for entering a surface by coordinates and moves it between CSV
 * import/export, XML project files and unit systems. The attributes tie each coordinate to an
 * import/export column and a display name, buildTree lists the same three names, and fromXML
 * passes each current value to Item as the default.
 */
using devDept.Geometry;
using LORRAVIA.IO.CSV;
using LORRAVIA.Unit;
using System.ComponentModel;

namespace LORRAVIA
{
    public class AddSurfaceFromPointsData : IXMLConvertible, IExportablePoint
    {
        #region "Properties"
        [ImportExportProperty(null, "X")]
        [DisplayName("sp : X(m) (%u) : %length")]
        public double X { get; set; }

        [ImportExportProperty(null, "Y")]
        [DisplayName("sp : Y(m) (%u) : %length")]
        public double Y { get; set; }

        [ImportExportProperty(null, "Z")]
        [DisplayName("sp : Z(m) (%u) : %length")]
        public double Z { get; set; }
        #endregion

        #region"Constructor"
        public AddSurfaceFromPointsData()
        {
            restoreDefault();
        }

        /// <summary>
        /// Resets the point to the origin; the parameterless constructor uses it.
        /// </summary>
        public void restoreDefault()
        {
            X = 0d;
            Y = 0d;
            Z = 0d;
        }

        public AddSurfaceFromPointsData(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
        #endregion

        #region "IXMLConvertible Memebers"
        public void fromXML(XObjectElement xOE, XDocumentWithMetadata xDoc)
        {
            X = xOE.Item(nameof(X), X);
            Y = xOE.Item(nameof(Y), Y);
            Z = xOE.Item(nameof(Z), Z);
        }

        public XObjectElement toXML(XObjectElement xOE, XDocumentWithMetadata xDoc)
        {
            xOE.Item(nameof(X), X);
            xOE.Item(nameof(Y), Y);
            xOE.Item(nameof(Z), Z);

            return xOE;
        }
        #endregion

        #region"Unit Changer"
        /// <summary>
        /// Each coordinate is converted as a length from oldUnit to newUnit.
        /// </summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            X = Units.SpecialConversions(X, oldUnit, newUnit, UnitType.LENGTH, 3);
            Y = Units.SpecialConversions(Y, oldUnit, newUnit, UnitType.LENGTH, 3);
            Z = Units.SpecialConversions(Z, oldUnit, newUnit, UnitType.LENGTH, 3);
        }
        #endregion

        /// <summary>
        /// Fixed base name for exported point files.
        /// </summary>
        public string GetExportFileName()
        {
            return "SurfacePoints";
        }

        public RFCPropertyTree buildTree()
        {
            RFCPropertyTree rTree = new RFCPropertyTree(nameof(AddSurfaceFromPointsData));
            rTree.AddNodeToRoot(nameof(X));
            rTree.AddNodeToRoot(nameof(Y));
            rTree.AddNodeToRoot(nameof(Z));
            return rTree;
        }
    }
}
