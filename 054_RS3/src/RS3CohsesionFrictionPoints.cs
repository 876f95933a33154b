using LORRAVIA;
using EvviVik;
using System.ComponentModel;

namespace RS3
{
    /// <summary>
    /// This class defines a single normal stress/cohesion/friction angle point
    /// </summary>
    public class RS3CohsesionFrictionPoints : PropertyChangedRaiser, IXMLConvertible, LORRAVIA.IExportablePoint
    {
        #region properties

        /// <summary>
        /// <para>The normal stress (pressure units)</para>
        /// </summary>
        [ImportExportProperty(null, "Normal")]
        [DisplayName("snp : Normal Stress (%u) : %pressure")]
        public double Normal { get; set; }

        /// <summary>
        /// <para>The cohesion level corresponding to the normal stress in the line 
        /// (this is the peak cohesion if the cuttoff value is not hit (pressure units)</para>
        /// </summary>
        [ImportExportProperty(null, "Cohesion")]
        [DisplayName("snp : Cohesion (%u) : %pressure")]
        public double Cohesion { get; set; }

        /// <summary>
        /// <para> The residual cohesion level (for post cuttoff behviour - pressure units)</para>
        ///</summary>
        [ImportExportProperty("Residual Cohesion", "ResidualCohesion")]
        [DisplayName("snp : Residual Cohesion (%u) : %pressure")]
        public double ResidualCohesion
        {
            get; set;
        }

        /// <summary>
        /// <para>The friction angle corresponding to the normal stress on the line. 
        /// (this is the peak friction angle if the cutoff value is not yet reached)</para>
        /// </summary>
        [ImportExportProperty("Friction Angle", "FrictionAngle")]
        [DisplayName("snp : Friction Angle (%u) : %angle")]
        public double FrictionAngle { get; set; }

        /// <summary>
        /// <para> The residual friction angle level (for post cutoff behaviour)</para>
        /// </summary>
        [ImportExportProperty("Residual Friction Angle", "ResidualFrictionAngle")]
        [DisplayName("snp : Residual Friction Angle (%u) : %angle")]
        public double ResidualFrictionAngle { get; set; }

        #endregion

        #region constructors
        /// <summary>
        /// Every value starts at zero. A newly created point has no strength until it is filled in.
        /// </summary>
        public RS3CohsesionFrictionPoints()
        {
            restoreDefault();
        }
        #endregion

        #region interface implementations

        /// <summary>
        /// The clone method for a given point
        /// </summary>
        /// <returns>A duplicate point with the same values as the class instance</returns>
        public virtual RS3CohsesionFrictionPoints clone()
        {
            // All five fields are value types, so this copy shares no state with the source point.
            RS3CohsesionFrictionPoints point = new RS3CohsesionFrictionPoints
            {
                Normal = this.Normal,
                Cohesion = this.Cohesion,
                ResidualCohesion = this.ResidualCohesion,
                FrictionAngle = this.FrictionAngle,
                ResidualFrictionAngle = this.ResidualFrictionAngle
            };
            return point;
        }

        /// <summary>
        /// Method to restore the point to default values
        /// </summary>
        public void restoreDefault()
        {
            Normal = 0.0;
            Cohesion = 0.0;
            ResidualCohesion = 0.0;
            FrictionAngle = 0.0;
            ResidualFrictionAngle = 0.0;
        }

        /// <summary>
        /// Each missing key keeps the current value. Because the constructor zeroes everything, a
        /// missing key loads as zero.
        /// </summary>
        public void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            // These property setters raise no change events, so loading or converting a point does
            // not notify listeners.
            Normal = xStageFactors.Item("Normal", Normal);
            Cohesion = xStageFactors.Item("Cohesion", Cohesion);
            ResidualCohesion = xStageFactors.Item("ResidualCohesion", ResidualCohesion);
            FrictionAngle = xStageFactors.Item("FrictionAngle", FrictionAngle);
            ResidualFrictionAngle = xStageFactors.Item("ResidualFrictionAngle", ResidualFrictionAngle);
        }

        public XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {

            xStageFactors.Item("Normal", Normal);
            xStageFactors.Item("Cohesion", Cohesion);
            xStageFactors.Item("ResidualCohesion", ResidualCohesion);
            xStageFactors.Item("FrictionAngle", FrictionAngle);
            xStageFactors.Item("ResidualFrictionAngle", ResidualFrictionAngle);

            return xStageFactors;
        }

        /// <summary>
        /// Normal and both cohesions are pressures, and the two friction angles are angles. All
        /// five must be converted together so the point stays consistent.
        /// </summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            Normal = Units.SpecialConversions(Normal, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            Cohesion = Units.SpecialConversions(Cohesion, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            ResidualCohesion = Units.SpecialConversions(ResidualCohesion, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            FrictionAngle = Units.SpecialConversions(FrictionAngle, oldUnit, newUnit, Unit.UnitType.ANGLE);
            ResidualFrictionAngle = Units.SpecialConversions(ResidualFrictionAngle, oldUnit, newUnit, Unit.UnitType.ANGLE);
        }

        public string GetExportFileName()
        {
            // This name is used as the export file name for points of this type.
            return "CohesionFrictionPoints";
        }

        public RFCPropertyTree buildTree()
        {
            // The node names must match the property names exactly, because the tree looks
            // properties up by name.
            RFCPropertyTree tree = new RFCPropertyTree("RS3CohsesionFrictionPoints");
            tree.AddNodeToRoot("Normal");
            tree.AddNodeToRoot("Cohesion");
            tree.AddNodeToRoot("ResidualCohesion");
            tree.AddNodeToRoot("FrictionAngle");
            tree.AddNodeToRoot("ResidualFrictionAngle");
            return tree;
        }

        #endregion
    }
}
