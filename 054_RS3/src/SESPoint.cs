/*
 * Holds a two-dimensional point that starts at (1, 1) and returns there on reset. It can be
 * cloned, saved to and loaded from an XML element under the item names X and Y, and listed as two
 * root nodes in a property tree. For export it reports a fixed file name.
 */
using System.Windows;
using System.Xml.Linq;

using LORRAVIA;
using LORRAVIA.IO.CSV;
using System.ComponentModel;

using devDept.Geometry;

namespace RS3
{
    public class SESPoint : IXMLConvertible, IExportablePoint
    {
        /// <summary>
        /// Starts at (1, 1), the same values restoreDefaults sets, so a new point and a reset point
        /// agree.
        /// </summary>
        public SESPoint()
        {

            X = 1.0;
            Y = 1.0;
        }
        #region Geometry

        [DisplayName("ses : X")]
        [ImportExportProperty(null, "X")]
        public double X { get; set; }

        [DisplayName("ses : Y")]
        [ImportExportProperty(null, "Y")]
        public double Y { get; set; }

        /// <summary>
        /// Returns an independent copy; X and Y are doubles, so the copy and this point share no
        /// state.
        /// </summary>
        public SESPoint clone()
        {
            var s = new SESPoint();
            s.Y = Y;
            s.X = X;
            return s;
        }

        #endregion Geometry
        /// <summary>
        /// Restore Default Values to the referenced parameters
        /// This function restores defaults to the following properties
        /// X
        /// Y
        /// </summary>
        /// <param name="units"></param>
        public void restoreDefaults(Units units)
        {
            X = 1.0;
            Y = 1.0;
        }

        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            
        }

        #region Persistence

        /// <summary>
        /// Each item read falls back to the current value when absent, so an element missing X or Y
        /// keeps that coordinate unchanged.
        /// </summary>
        public void fromXML(XObjectElement xNode, XDocumentWithMetadata xDoc)
        {
            X = xNode.Item("X", X);
            Y = xNode.Item("Y", Y);
        }

        /// <summary>
        /// Writes under the same item names fromXML reads, and returns the element it was given.
        /// </summary>
        public XObjectElement toXML(XObjectElement xNode, XDocumentWithMetadata xDoc)
        {
            xNode.Item("X", X);
            xNode.Item("Y", Y);
            return xNode;
        }

        #endregion Persistence

        #region Property Tree

        /// <summary>
        /// The nodes refer to the properties by name, so renaming X or Y means updating these
        /// strings.
        /// </summary>
        public RFCPropertyTree buildTree()
        {
            RFCPropertyTree result = new RFCPropertyTree("SESPoint");
            result.AddNodeToRoot("X");
            result.AddNodeToRoot("Y");
            return result;
        }

        #endregion Property Tree

        #region Exportable Point

        /// <summary>
        /// The export name is the same constant for every instance.
        /// </summary>
        public string GetExportFileName()
        {
            return "SESPoint";
        }

        #endregion
    }
}
