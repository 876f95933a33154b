using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// The groundwater settings of a slope: the unit weight of the pore fluid and the advanced
    /// groundwater analysis (excess pore pressure or rapid drawdown) with its method. The enum
    /// values are the type codes written to the compute file.
    /// </summary>
    public class GroundwaterSettings : PropertyChangedRaiser, IXMLConvertible
    {
        /// <summary>
        /// How a material takes its pore pressure.
        /// </summary>
        public enum GroundwaterMethod
        {
            [DescriptionWithFileLabel("None", "None")]
            NONE = 0,
            [DescriptionWithFileLabel("Water Surface", "WaterSurface")]
            WATER_SURFACE,
            [DescriptionWithFileLabel("Grid", "Grids")]
            GRIDS,
            [DescriptionWithFileLabel("Ru Coefficient", "RuCoefficient")]
            RU_COEFFICIENT,
            [DescriptionWithFileLabel("Piezometric Line", "PiezometricLine")]
            PIEZOMETRIC_LINE,
            [DescriptionWithFileLabel("Water Table and Material Properties", "WTMaterialProperties")]
            WT_MATERIAL_PROPERTIES
        }

        public enum AdvancedGWOption
        {
            [DescriptionWithFileLabel("Excess Pore Pressure", "ExcessPorePressure")]
            EXCESS_PORE_PRESSURE = 0,
            [DescriptionWithFileLabel("Rapid Drawdown", "RapidDrawdown")]
            RAPID_DRAWDOWN_METHOD
        }

        public enum RapidDrawdownMethodOption
        {
            [DescriptionWithFileLabel("Duncan Wright Wong", "DuncanWrightWong")]
            DUNCAN_WRIGHT_WONG = 0,
            [DescriptionWithFileLabel("Army Corps of Engineers", "ArmyCorpEng")]
            ARMY_CORP_ENG,
            [DescriptionWithFileLabel("Lowe-Karafiath", "LoweKarafiath")]
            LOWE_KARAFIATH,
            [DescriptionWithFileLabel("Effective Stress", "EffectiveStress")]
            EFFECTIVE_STRESS
        }

        /// <summary>
        /// How the undrained strength during rapid drawdown is interpolated between the drained
        /// and undrained envelopes.
        /// </summary>
        public enum UndrainedStrengthInterpolation
        {
            [DescriptionWithFileLabel("Duncan Wright Wong", "DuncanWrightWong")]
            DUNCAN_WRIGHT_WONG = 0,
            [DescriptionWithFileLabel("Vandenberge Wright", "VandenbergeWright")]
            VANDENBERGE_WRIGHT
        }

        /// <summary>
        /// The pore fluid is water (9.81 kN/m3, in the project's units) and no advanced analysis
        /// is on.
        /// </summary>
        public GroundwaterSettings(Units units)
        {
            PoreFluidWeight = units.convert_unit_weight(0.00981, 5);
        }

        public double PoreFluidWeight { get; set; }

        public bool IsAdvancedGW { get; set; }
        public AdvancedGWOption AdvancedGWMethod { get; set; } = AdvancedGWOption.EXCESS_PORE_PRESSURE;
        public RapidDrawdownMethodOption RapidDrawdownMethod { get; set; } = RapidDrawdownMethodOption.DUNCAN_WRIGHT_WONG;
        public UndrainedStrengthInterpolation UndrainedStrengthInterpolationMethod { get; set; } = UndrainedStrengthInterpolation.DUNCAN_WRIGHT_WONG;

        public bool IsExcessPPOn
        {
            get { return IsAdvancedGW && AdvancedGWMethod == AdvancedGWOption.EXCESS_PORE_PRESSURE; }
        }

        public bool IsRapidDrawdownOn
        {
            get { return IsAdvancedGW && AdvancedGWMethod == AdvancedGWOption.RAPID_DRAWDOWN_METHOD; }
        }

        public void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            PoreFluidWeight = x.Item("PoreFluidWeight", PoreFluidWeight);
            IsAdvancedGW = x.Item("IsAdvancedGW", IsAdvancedGW);
            AdvancedGWMethod = x.Item("AdvancedGWMethod", AdvancedGWMethod);
            RapidDrawdownMethod = x.Item("RapidDrawdownMethod", RapidDrawdownMethod);
            UndrainedStrengthInterpolationMethod = x.Item("UndrainedStrengthInterpolationMethod", UndrainedStrengthInterpolationMethod);
        }

        public XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            x.Item("PoreFluidWeight", PoreFluidWeight);
            x.Item("IsAdvancedGW", IsAdvancedGW);
            x.Item("AdvancedGWMethod", AdvancedGWMethod);
            x.Item("RapidDrawdownMethod", RapidDrawdownMethod);
            x.Item("UndrainedStrengthInterpolationMethod", UndrainedStrengthInterpolationMethod);
            return x;
        }
    }
}
