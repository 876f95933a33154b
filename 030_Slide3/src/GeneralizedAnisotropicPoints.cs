/*
 * Holds one row of generalized anisotropy data: dip, dip direction, four coefficients, and the ID
 * and name of a surface and a material. The properties are plain auto-properties, so setting them
 * raises no change notification. clone and restoreDefault touch every property. fromXML and toXML
 * use the property names as keys. ConvertToUnit changes nothing.
 */
using LORRAVIA;
using System.ComponentModel;

namespace Slide3
{
    public class GeneralizedAnisotropicPoints : PropertyChangedRaiser, IXMLConvertible
    {
        [DisplayName("Dip")]
        public double Dip { get; set; } = 0;

        [DisplayName("Dip Direction")]
        public double DipDir { get; set; } = 0;

        /// <summary>
        /// The label shown is "A", while the property and its file key are A1.
        /// </summary>
        [DisplayName("A")]
        public double A1 { get; set; } = 0;

        [DisplayName("A2")]
        public double A2 { get; set; } = 0;

        [DisplayName("B")]
        public double B1 { get; set; } = 0;

        [DisplayName("B2")]
        public double B2 { get; set; } = 0;

        public string SurfaceID { get; set; } = "";
        public string SurfaceName { get; set; } = "";
        public string MaterialID { get; set; } = "";
        public string MaterialName { get; set; } = "";

        /// <summary>
        /// Calls restoreDefault even though the initializers already set the same values.
        /// </summary>
        public GeneralizedAnisotropicPoints() : base() { restoreDefault(); }

        /// <summary>
        /// Every member is a double or an immutable string, so the copy shares nothing that can
        /// change under the original.
        /// </summary>
        public GeneralizedAnisotropicPoints clone()
        {
            GeneralizedAnisotropicPoints result = new GeneralizedAnisotropicPoints();
            result.Dip = this.Dip;
            result.DipDir = this.DipDir;
            result.A1 = this.A1;
            result.A2 = this.A2;
            result.B1 = this.B1;
            result.B2 = this.B2;
            result.SurfaceID = this.SurfaceID;
            result.SurfaceName = this.SurfaceName;
            result.MaterialID = this.MaterialID;
            result.MaterialName = this.MaterialName;
            return result;
        }

        public void restoreDefault()
        {
            this.Dip = 0;
            this.DipDir = 0;
            this.A1 = 0;
            this.A2 = 0;
            this.B1 = 0;
            this.B2 = 0;
            this.SurfaceID = "";
            this.SurfaceName = "";
            this.MaterialID = "";
            this.MaterialName = "";
        }

        /// <summary>
        /// Each read passes the current value as its fallback.
        /// </summary>
        public void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            this.Dip = xStageFactors.Item("Dip", this.Dip);
            this.DipDir = xStageFactors.Item("DipDir", this.DipDir);
            this.A1 = xStageFactors.Item("A1", this.A1);
            this.A2 = xStageFactors.Item("A2", this.A2);
            this.B1 = xStageFactors.Item("B1", this.B1);
            this.B2 = xStageFactors.Item("B2", this.B2);
            this.SurfaceID = xStageFactors.Item("SurfaceID", this.SurfaceID);
            this.SurfaceName = xStageFactors.Item("SurfaceName", this.SurfaceName);
            this.MaterialID = xStageFactors.Item("MaterialID", this.MaterialID);
            this.MaterialName = xStageFactors.Item("MaterialName", this.MaterialName);
        }

        /// <summary>
        /// Returns the same element it was given, after adding the ten values.
        /// </summary>
        public XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            xStageFactors.Item("Dip", this.Dip);
            xStageFactors.Item("DipDir", this.DipDir);
            xStageFactors.Item("A1", this.A1);
            xStageFactors.Item("A2", this.A2);
            xStageFactors.Item("B1", this.B1);
            xStageFactors.Item("B2", this.B2);
            xStageFactors.Item("SurfaceID", this.SurfaceID);
            xStageFactors.Item("SurfaceName", this.SurfaceName);
            xStageFactors.Item("MaterialID", this.MaterialID);
            xStageFactors.Item("MaterialName", this.MaterialName);

            return xStageFactors;
        }

        /// <summary>
        /// No value is converted when units change.
        /// </summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {

        }
    }
}
