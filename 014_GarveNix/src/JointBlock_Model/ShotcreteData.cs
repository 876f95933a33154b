/*
 * Describes a shotcrete property by a layer thickness and a shear strength, both held in the
 * project's units. restoreDefaults fills them in, converting through the given Units when there is
 * one. copyProperties takes both values from another shotcrete property, and fromXML and toXML
 * handle them after the base property data. The static colours and blend values are constants
 * shared by all shotcrete properties.
 */
using System.Collections.Generic;
using System.Windows.Media;
using LORRAVIA;

namespace JointBlock_Model
{
    /// <summary>
    /// A shotcrete property: the thickness of the layer and its shear strength.
    /// </summary>
    public class ShotcreteData : PropertyData
    {
        public const string FILELABEL = "Shotcrete Property";

        #region Static
        /// <summary>
        /// Exposes the shared palette as a read-only list, so callers cannot replace entries
        /// through this property.
        /// </summary>
        public static IReadOnlyList<Color> DEFAULT_COLOURS => _DEFAULT_COLOURS;

        private static Color[] _DEFAULT_COLOURS = new Color[]
        {
            Color.FromArgb(255, 160, 160, 160),
            Color.FromArgb(255, 120, 144, 156),
            Color.FromArgb(255, 189, 183, 107),
        };

        public static double BLEND_MAX_FACTOR => 0.7;

        public static double BLEND_STEP_SIZE => 0.2;
        #endregion

        public ShotcreteData(string name, Color colour, IStagedProject project) : base(name, colour, "Shotcrete", project)
        {
            FileLabel = FILELABEL;
        }

        public ShotcreteData(IStagedProject project) : base("Shotcrete", project)
        {
            FileLabel = FILELABEL;
        }

        /// <summary>
        /// Thickness in the project's length unit.
        /// </summary>
        public double Thickness { get; set; }

        /// <summary>
        /// Shear strength in the project's pressure unit.
        /// </summary>
        public double ShearStrength { get; set; }

        /// <summary>
        /// 0.1 m of shotcrete with a shear strength of 2 MPa, in the project's units.
        /// </summary>
        public void restoreDefaults(Units units)
        {
            // When Units is null no conversion runs and the raw numbers stand, giving a thickness
            // of 0.1 and a strength of 2 in whatever units the caller assumes.
            Thickness = units == null ? 0.1 : units.convert_length(0.1, 3);
            ShearStrength = units == null ? 2 : units.convert_pressure(2, 3);
        }

        public override void copyProperties(PropertyData other)
        {
            // Any other property type is ignored, and both values then stay as they were.
            ShotcreteData s = other as ShotcreteData;
            if (s == null)
                return;
            Thickness = s.Thickness;
            ShearStrength = s.ShearStrength;
        }

        public override void fromXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            // The base data is read first and the two values follow it, the same order toXML
            // writes them in; the current values act as defaults for missing items.
            base.fromXML(xData, xDoc);
            Thickness = xData.Item("Thickness", Thickness);
            ShearStrength = xData.Item("ShearStrength", ShearStrength);
        }

        public override XObjectElement toXML(XObjectElement xData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xData, xDoc);
            xData.Item("Thickness", Thickness);
            xData.Item("ShearStrength", ShearStrength);
            return xData;
        }
    }
}
