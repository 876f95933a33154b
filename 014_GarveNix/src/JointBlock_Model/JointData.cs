/*
 * Stores a joint's cohesion and friction angle as a named, coloured property. It also gives a set
 * of default colours, default strengths, copying between joints, and saving under the file label.
 */
using System.Collections.Generic;
using System.Windows.Media;
using LORRAVIA;

namespace JointBlock_Model
{
    /// <summary>
    /// The shear strength of a joint: cohesion and friction angle.
    /// </summary>
    public class JointData : PropertyData, IJointStrength
    {
        /// <summary>
        /// The constructors set this label as FileLabel, so every joint property is written under
        /// it.
        /// </summary>
        public const string FILELABEL = "Joint Property";

        #region Static
        /// <summary>
        /// A read-only view of the private array, so callers can read the colours but not replace
        /// them.
        /// </summary>
        public static IReadOnlyList<Color> DEFAULT_COLOURS => _DEFAULT_COLOURS;

        private static Color[] _DEFAULT_COLOURS = new Color[]
        {
            Color.FromArgb(255, 255, 157, 0),
            Color.FromArgb(255, 128, 128, 0),
            Color.FromArgb(255, 171, 53, 192),
            Color.FromArgb(255, 255, 255, 0),
            Color.FromArgb(255, 0, 251, 255),
        };
        #endregion

        public JointData(IStagedProject project, string name, Color colour) : base(name, colour, "Joint", project)
        {
            FileLabel = FILELABEL;
        }

        public JointData(IStagedProject project) : base("Joint", project)
        {
            FileLabel = FILELABEL;
        }

        /// <summary>
        /// Cohesion in the project's pressure unit.
        /// </summary>
        public double Cohesion { get; set; }

        /// <summary>
        /// Friction angle in degrees.
        /// </summary>
        public double FrictionAngle { get; set; }

        /// <summary>
        /// A cohesionless joint with a 35 degree friction angle.
        /// </summary>
        public void restoreDefaults(Units units)
        {
            // With no units the cohesion is 0; otherwise the value comes from the units' pressure
            // conversion.
            Cohesion = units == null ? 0 : units.convert_pressure(0, 4);
            FrictionAngle = 35;
        }

        public override void copyProperties(PropertyData other)
        {
            // A source of any other type is ignored and nothing changes. Only the two strengths
            // are copied here.
            JointData j = other as JointData;
            if (j == null)
                return;
            Cohesion = j.Cohesion;
            FrictionAngle = j.FrictionAngle;
        }

        public override void fromXML(XObjectElement xJointData, XDocumentWithMetadata xDoc)
        {
            // The base fields are read first, then the two strengths under the names toXML writes
            // them with.
            base.fromXML(xJointData, xDoc);
            Cohesion = xJointData.Item("Cohesion", Cohesion);
            FrictionAngle = xJointData.Item("FrictionAngle", FrictionAngle);
        }

        public override XObjectElement toXML(XObjectElement xJointData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xJointData, xDoc);
            // These names must match the ones fromXML reads.
            xJointData.Item("Cohesion", Cohesion);
            xJointData.Item("FrictionAngle", FrictionAngle);
            return xJointData;
        }
    }
}
