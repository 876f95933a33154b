/*
 * Holds one generalized anisotropic data point: dip, dip direction, four coefficient values, and
 * the id and name of a surface and of a material. The point can be cloned, reset to defaults, and
 * read from or written to an XObjectElement under keys that match the property names. The
 * constructor calls restoreDefault, so a new point and a reset point look the same. fromXML passes
 * each field's current value along with its key, so a freshly made point supplies the defaults to
 * those reads.
 */
using LORRAVIA;
using System.ComponentModel;

namespace RS3
{
    public class GeneralizedAnisotropicPoint : PropertyChangedRaiser, IXMLConvertible
    {
        [DisplayName("Dip")]            public double Dip { get; set; }
        [DisplayName("Dip Direction")]  public double DipDir { get; set; }
        /// <summary>
        /// A1 and B1 are labelled A and B for display, while A2 and B2 keep their own names; the
        /// XML keys always use the property names.
        /// </summary>
        [DisplayName("A"),]              public double A1 { get; set; }
        [DisplayName("A2")]             public double A2 { get; set; }
        [DisplayName("B")]              public double B1 { get; set; }
        [DisplayName("B2")]             public double B2 { get; set; }

        /// <summary>
        /// Surface and material are each kept by id and by name. clone, restoreDefault and both XML
        /// methods all cover these four fields.
        /// </summary>
        public string SurfaceID { get; set; }
        public string SurfaceName { get; set; }
        public string MaterialID { get; set; }
        public string MaterialName { get; set; }

        public GeneralizedAnisotropicPoint()
        {
            restoreDefault();
        }

        /// <summary>
        /// Copies all ten properties into a new instance. The string fields share references, which
        /// does not matter because strings are immutable.
        /// </summary>
        public GeneralizedAnisotropicPoint clone()
        {
            return new GeneralizedAnisotropicPoint
            {
                Dip = Dip,
                DipDir = DipDir,
                A1 = A1,
                A2 = A2,
                B1 = B1,
                B2 = B2,
                SurfaceID = SurfaceID,
                SurfaceName = SurfaceName,
                MaterialID = MaterialID,
                MaterialName = MaterialName
            };
        }

        /// <summary>
        /// The defaults are 0 for the six numeric values and empty strings, not null, for the four
        /// text fields.
        /// </summary>
        public void restoreDefault()
        {
            Dip = 0;
            DipDir = 0;
            A1 = 0;
            A2 = 0;
            B1 = 0;
            B2 = 0;
            SurfaceID = "";
            SurfaceName = "";
            MaterialID = "";
            MaterialName = "";
        }

        public void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            Dip = xStageFactors.Item("Dip", Dip);
            DipDir = xStageFactors.Item("DipDir", DipDir);
            A1 = xStageFactors.Item("A1", A1);
            A2 = xStageFactors.Item("A2", A2);
            B1 = xStageFactors.Item("B1", B1);
            B2 = xStageFactors.Item("B2", B2);
            SurfaceID = xStageFactors.Item("SurfaceID", SurfaceID);
            SurfaceName = xStageFactors.Item("SurfaceName", SurfaceName);
            MaterialID = xStageFactors.Item("MaterialID", MaterialID);
            MaterialName = xStageFactors.Item("MaterialName", MaterialName);
        }

        /// <summary>
        /// Writes the same ten keys that fromXML reads, and returns the element it was given.
        /// </summary>
        public XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            xStageFactors.Item("Dip", Dip);
            xStageFactors.Item("DipDir", DipDir);
            xStageFactors.Item("A1", A1);
            xStageFactors.Item("A2", A2);
            xStageFactors.Item("B1", B1);
            xStageFactors.Item("B2", B2);
            xStageFactors.Item("SurfaceID", SurfaceID);
            xStageFactors.Item("SurfaceName", SurfaceName);
            xStageFactors.Item("MaterialID", MaterialID);
            xStageFactors.Item("MaterialName", MaterialName);
            return xStageFactors;
        }

        /// <summary>
        /// This method is empty, so no value in this point changes when units change. ShansepPoint,
        /// by contrast, converts its length and pressure values.
        /// </summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // This class does not contain fields with special units (eg. pressure or strain).
            // If these fields are of a special unit type, put a conversion call to SpecialConversions here.
        }
    }
}
