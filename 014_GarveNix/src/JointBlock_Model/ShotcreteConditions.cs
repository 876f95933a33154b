using System.Linq;
using LORRAVIA;

namespace JointBlock_Model
{
    /// <summary>
    /// The shotcrete applied to a surface: which shotcrete property it is.
    /// </summary>
    public class ShotcreteConditions : PropertyData
    {
        public const string FILELABEL = "Shotcrete Conditions Property";

        public ShotcreteConditions(IStagedProject project) : base("Shotcrete Conditions", project)
        {
            FileLabel = FILELABEL;
        }

        /// <summary>
        /// The ID of the shotcrete property applied.
        /// </summary>
        public string ShotcretePropertyID { get; set; } = string.Empty;

        /// <summary>
        /// The conditions take the first shotcrete property of the project.
        /// </summary>
        public void restoreDefaults(Units units)
        {
            ShotcretePropertyID = (StagedProject as CAD3DProject)?.PropertyLibrary.OfType<ShotcreteData>().FirstOrDefault()?.ID ?? string.Empty;
        }

        public override void copyProperties(PropertyData other)
        {
            ShotcreteConditions s = other as ShotcreteConditions;
            if (s == null)
                return;
            ShotcretePropertyID = s.ShotcretePropertyID;
        }

        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);
            ShotcretePropertyID = xData.Item("ShotcretePropertyID", ShotcretePropertyID);
        }

        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);
            xData.Item("ShotcretePropertyID", ShotcretePropertyID ?? string.Empty);
            return xData;
        }
    }
}
