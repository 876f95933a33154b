using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using LORRAVIA;

namespace JointBlock_Model
{
    /// <summary>
    /// A synthetic joint set's property: the joint property that gives its joints their strength.
    /// </summary>
    public class SyntheticJointData : PropertyData
    {
        public const string PROPERTY_TYPE_STRING = "Synthetic Joint Data";

        #region Static
        public static IReadOnlyList<Color> DEFAULT_COLOURS => _DEFAULT_COLOURS;

        private static Color[] _DEFAULT_COLOURS = new Color[]
        {
            Color.FromArgb(255, 0, 128, 255),
            Color.FromArgb(255, 0, 192, 128),
            Color.FromArgb(255, 192, 64, 64),
            Color.FromArgb(255, 128, 64, 192),
            Color.FromArgb(255, 255, 128, 192),
        };

        public static double BLEND_MAX_FACTOR => 0.7;

        public static double BLEND_STEP_SIZE => 0.2;
        #endregion

        public SyntheticJointData(IStagedProject project, string name, Color colour) : base(name, colour, PROPERTY_TYPE_STRING, project)
        {
            FileLabel = PROPERTY_TYPE_STRING;
        }

        public SyntheticJointData(IStagedProject project) : base(PROPERTY_TYPE_STRING, project)
        {
            FileLabel = PROPERTY_TYPE_STRING;
        }

        /// <summary>
        /// The ID of the joint property the set's joints take.
        /// </summary>
        public string JointPropertyID { get; set; } = string.Empty;

        /// <summary>
        /// The joint property named by JointPropertyID in the project's library, or null.
        /// </summary>
        public JointData JointProperty
        {
            get
            {
                return (StagedProject as CAD3DProject)?.PropertyLibrary.OfType<JointData>().FirstOrDefault(j => j.ID == JointPropertyID);
            }
        }

        /// <summary>
        /// The set takes the first joint property of the project.
        /// </summary>
        public void restoreDefaults(Units units)
        {
            JointPropertyID = (StagedProject as CAD3DProject)?.PropertyLibrary.OfType<JointData>().FirstOrDefault()?.ID ?? string.Empty;
        }

        public override void copyProperties(PropertyData other)
        {
            SyntheticJointData s = other as SyntheticJointData;
            if (s == null)
                return;
            JointPropertyID = s.JointPropertyID;
        }

        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xData, xDoc);
            JointPropertyID = xData.Item("JointPropertyID", JointPropertyID);
        }

        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);
            xData.Item("JointPropertyID", JointPropertyID ?? string.Empty);
            return xData;
        }
    }
}
