/*
 * Holds the settings of a tension crack as a property: a water-level kind with three numeric
 * parameters, plus a switch and two angles for automatic cracks. copyProperties copies these seven
 * values from another tension crack. fromXML and toXML read and write the same values, each under
 * an item named after its property, after the base class handles its own part.
 */
using System.Windows.Media;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// A tension crack: how far it is filled with water, and, for the project's automatic tension
    /// cracks, whether they are created and the angles that decide where. The fill type is
    /// written to the compute file as its value.
    /// </summary>
    public class TensionCrackData : PropertyData
    {
        public const string TENSION_CRACK_STRING = "Tension Crack";

        /// <summary>
        /// Each member carries a display text and a file label through DescriptionWithFileLabel;
        /// DRY is pinned to 0 and the others follow as 1 to 5 in declaration order.
        /// </summary>
        public enum TensionCrackWaterLevel
        {
            [DescriptionWithFileLabel("Dry", "Dry")]
            DRY = 0,
            [DescriptionWithFileLabel("Filled", "Filled")]
            FILLED,
            [DescriptionWithFileLabel("Percent Filled", "PercentFilled")]
            PERCENT_FILLED,
            [DescriptionWithFileLabel("Filled to Depth", "FilledToDepth")]
            FILLED_TO_DEPTH,
            [DescriptionWithFileLabel("Filled below Elevation", "FilledBelowElevation")]
            FILLED_BELOW_ELEVATION,
            [DescriptionWithFileLabel("Use Water Table", "UseWaterTable")]
            USE_WATER_TABLE
        }

        /// <summary>
        /// Starts with an empty name and opaque black, under the tension-crack type string, which
        /// also becomes the file label.
        /// </summary>
        public TensionCrackData()
            : base("", Color.FromArgb(255, 0, 0, 0), TENSION_CRACK_STRING)
        {
            FileLabel = TENSION_CRACK_STRING;
        }

        /// <summary>
        /// New crack data is dry until set otherwise, and every numeric setting below starts at 0.
        /// </summary>
        public TensionCrackWaterLevel WaterLevelType { get; set; } = TensionCrackWaterLevel.DRY;
        public double PercentFilled { get; set; }
        public double Depth { get; set; }
        public double Elevation { get; set; }

        /// <summary>
        /// Tension cracks are created automatically at the top of each slip surface.
        /// </summary>
        public bool CreateAutomatically { get; set; }
        public double ToleranceAngle { get; set; }
        public double MinSlidingAngle { get; set; }

        public override void copyProperties(PropertyData other)
        {
            // Copies only when other is a TensionCrackData; any other property type leaves this
            // object unchanged.
            if (other is TensionCrackData t)
            {
                WaterLevelType = t.WaterLevelType;
                PercentFilled = t.PercentFilled;
                Depth = t.Depth;
                Elevation = t.Elevation;
                CreateAutomatically = t.CreateAutomatically;
                ToleranceAngle = t.ToleranceAngle;
                MinSlidingAngle = t.MinSlidingAngle;
            }
        }

        public override void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.fromXML(x, xDoc);
            // Each read passes the current value as its default, so an item missing from the file
            // keeps what the object already holds; for a fresh object that is DRY and zeros.
            WaterLevelType = x.Item("WaterLevelType", WaterLevelType);
            PercentFilled = x.Item("PercentFilled", PercentFilled);
            Depth = x.Item("Depth", Depth);
            Elevation = x.Item("Elevation", Elevation);
            CreateAutomatically = x.Item("CreateAutomatically", CreateAutomatically);
            ToleranceAngle = x.Item("ToleranceAngle", ToleranceAngle);
            MinSlidingAngle = x.Item("MinSlidingAngle", MinSlidingAngle);
        }

        public override XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.toXML(x, xDoc);
            // These item names must match those read in fromXML, or the saved values will not come
            // back on reload.
            x.Item("WaterLevelType", WaterLevelType);
            x.Item("PercentFilled", PercentFilled);
            x.Item("Depth", Depth);
            x.Item("Elevation", Elevation);
            x.Item("CreateAutomatically", CreateAutomatically);
            x.Item("ToleranceAngle", ToleranceAngle);
            x.Item("MinSlidingAngle", MinSlidingAngle);
            return x;
        }
    }
}
