/*
 * Describes one slope material: its weights, how pore pressure reaches it, its rapid drawdown,
 * excess pore pressure and unsaturated settings, an alternate material, its statistics, and the
 * strength model in use. A dictionary holds one strength model per MaterialStrengthType, all
 * created at construction with this material as owner, and StrengthType selects which one Strength
 * returns. copyProperties clones every model into this material. toXML writes each model under a
 * Strengths element tagged with its key, and fromXML reads each one back into the existing
 * instance with the same key. Within this class, only the StrengthType setter raises change
 * events; the other settings are plain auto-properties.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// A soil or rock material of a slope: its unit weights, how pore pressure reaches it, its
    /// rapid drawdown, excess pore pressure and unsaturated settings, and the strength model
    /// chosen for it. One instance of every strength model is kept, so switching the model keeps
    /// the parameters entered for the others.
    /// </summary>
    public class MaterialData : MaterialProperty, IRFCProperty
    {
        #region Enumerations
        /// <summary>
        /// How undrained cohesion varies: constant, or growing with depth below the top of the
        /// material or with the elevation below a datum.
        /// </summary>
        public enum CohesionType
        {
            [DescriptionWithFileLabel("Constant", "Constant")]
            CONSTANT = 0,
            [DescriptionWithFileLabel("Depth", "Depth")]
            DEPTH,
            [DescriptionWithFileLabel("Datum", "Datum")]
            DATUM
        }

        /// <summary>
        /// The cohesion types offered where a datum can't be given: constant, or growing with
        /// depth. The values match CohesionType.
        /// </summary>
        public enum CohesionTypeLimited
        {
            [DescriptionWithFileLabel("Constant", "Constant")]
            CONSTANT = CohesionType.CONSTANT,
            [DescriptionWithFileLabel("Depth", "Depth")]
            DEPTH = CohesionType.DEPTH
        }

        /// <summary>
        /// How the pore pressure below a water surface is corrected: by the factor computed from
        /// the inclination of the water surface, or by a value the user gives.
        /// </summary>
        public enum HuType
        {
            /// <summary>
            /// Auto has value 0, which is also the starting value of huType and the value
            /// restoreDefaults sets.
            /// </summary>
            [DescriptionWithFileLabel("Automatically Calculated", "Auto")]
            Auto = 0,
            [DescriptionWithFileLabel("Custom", "User")]
            User
        }

        /// <summary>
        /// The shear strength envelope of the material during rapid drawdown; the value is written
        /// to the compute file as rd_type.
        /// </summary>
        public enum RapidDrawdownShearStrengthEnvelopeType
        {
            /// <summary>
            /// The values run from 0 to 3 in declaration order, so reordering or inserting members
            /// changes the number stored for a material.
            /// </summary>
            [DescriptionWithFileLabel("Residual Strength", "ResidualStrength")]
            RESIDUAL_STRENGTH = 0,
            [DescriptionWithFileLabel("Kc Linear", "KcLinear")]
            KC_LINEAR,
            [DescriptionWithFileLabel("Total Stress Non-Linear", "TotalStressNonLinear")]
            TOTAL_STRESS_NONLINEAR,
            [DescriptionWithFileLabel("Kc Non-Linear", "KcNonLinear")]
            KC_NONLINEAR
        }
        #endregion Enumerations

        #region Fields
        /// <summary>
        /// Filled once per key by initializeStrengths. Because it is readonly, the dictionary
        /// itself is never swapped; copyProperties only replaces its entries.
        /// </summary>
        private readonly Dictionary<MaterialStrengthType, strength> _strengths = new Dictionary<MaterialStrengthType, strength>();
        /// <summary>
        /// The key into _strengths. MOHR_COULOMB is also the value restoreDefaults sets.
        /// </summary>
        private MaterialStrengthType _strengthType = MaterialStrengthType.MOHR_COULOMB;

        /// <summary>
        /// A read-only view over the five opaque colours below.
        /// </summary>
        public static IReadOnlyList<Color> DEFAULT_COLOURS => _DEFAULT_COLOURS;

        private static Color[] _DEFAULT_COLOURS = new Color[]
        {
            Color.FromArgb(255, 167, 147, 195),
            Color.FromArgb(255, 226, 234, 142),
            Color.FromArgb(255, 243, 240, 243),
            Color.FromArgb(255, 225, 145, 201),
            Color.FromArgb(255, 208, 162, 107)
        };

        public static double BLEND_MAX_FACTOR => 0.7;

        public static double BLEND_STEP_SIZE => 0.2;
        #endregion Fields

        #region Constructors
        /// <summary>
        /// Both constructors create the strength models, so Strength returns a model even before
        /// restoreDefaults or fromXML is called.
        /// </summary>
        public MaterialData(IStagedProject project, string name, Color colour)
            : base(name, colour, "Material", project)
        {
            initializeStrengths();
        }

        /// <summary>
        /// Uses an empty name and opaque black; otherwise the material is set up as in the other
        /// constructor.
        /// </summary>
        public MaterialData(IStagedProject project)
            : base("", Color.FromArgb(255, 0, 0, 0), "Material", project)
        {
            initializeStrengths();
        }

        /// <summary>
        /// One model of each kind, owned by this material.
        /// </summary>
        private void initializeStrengths()
        {
            // Eighteen models, each given this material as its owner. A MaterialStrengthType with
            // no entry here makes Strength return null, and fromXML skips its element.
            _strengths[MaterialStrengthType.MOHR_COULOMB] = new MohrCoulombStrength(this);
            _strengths[MaterialStrengthType.UNDRAINED] = new UndrainedPhi0Strength(this);
            _strengths[MaterialStrengthType.INFINITE_STRENGTH] = new InfiniteStrength(this);
            _strengths[MaterialStrengthType.ANISOTROPIC_STRENGTH] = new AnisotropicStrength(this);
            _strengths[MaterialStrengthType.SHEAR_NORMAL_FUNCTION] = new ShearNormalStrength(this);
            _strengths[MaterialStrengthType.C_PHI_FUNCTION] = new CPhiStrength(this);
            _strengths[MaterialStrengthType.SHANSEP] = new SHANSEPStrength(this);
            _strengths[MaterialStrengthType.UNDRAINED_VERTICAL_STRESS_FUNCTION] = new UndrainedVerticalStressStrength(this);
            _strengths[MaterialStrengthType.CNI] = new CNIStrength(this);
            _strengths[MaterialStrengthType.GENERALIZED_HOEK_BROWN] = new GeneralizedHoekBrownStrength(this);
            _strengths[MaterialStrengthType.VERTICAL_STRESS_RATIO] = new VerticalStressRatioStrength(this);
            _strengths[MaterialStrengthType.BARTON_BANDIS] = new BartonBandisStrength(this);
            _strengths[MaterialStrengthType.POWER_CURVE] = new PowerCurveStrength(this);
            _strengths[MaterialStrengthType.HYPERBOLIC] = new HyperbolicStrength(this);
            _strengths[MaterialStrengthType.DISCRETE_FUNCTION] = new DiscreteFunctionStrength(this);
            _strengths[MaterialStrengthType.DRAINED_UNDRAINED] = new DrainedUndrainedStrength(this);
            _strengths[MaterialStrengthType.GENERALIZED_ANISOTROPIC] = new GeneralizedAnisotropicStrength(this);
            _strengths[MaterialStrengthType.BLOCK_MODEL] = new BlockModelStrength(this);
            FileLabel = "Material Property";
        }
        #endregion Constructors

        #region Strength
        public MaterialStrengthType StrengthType
        {
            get { return _strengthType; }
            set
            {
                // Nothing is raised when the type doesn't change.
                if (_strengthType != value)
                {
                    var oldV = _strengthType;
                    _strengthType = value;
                    RaisePropertyChanged("StrengthType", oldV, value);
                    // Strength is derived from the type, so its change is announced too; otherwise
                    // bindings to Strength would keep showing the previous model.
                    RaisePropertyChanged("Strength");
                }
            }
        }

        /// <summary>
        /// The model of the chosen strength type.
        /// </summary>
        public strength Strength
        {
            get
            {
                strength s;
                // TryGetValue leaves s null for a key that isn't in the dictionary. Such a key can
                // arrive because fromXML sets _strengthType from whatever the file holds.
                _strengths.TryGetValue(_strengthType, out s);
                return s;
            }
        }

        /// <summary>
        /// True when the material's strength model takes tension, giving its tensile strength.
        /// </summary>
        public static bool IsTensileStrengthInUse(MaterialData mat, out double tensileStrength)
        {
            // Set before any return, so the out value is 0 on each false path: a null material, no
            // model, or a model that takes no tension.
            tensileStrength = 0.0;
            strength s = mat?.Strength;
            if (s == null || !s.isTensile)
                return false;
            tensileStrength = s.TensileStrength;
            return true;
        }
        #endregion Strength

        #region Weights
        /// <summary>
        /// Plain auto-properties: unlike StrengthType, setting these raises no change event.
        /// </summary>
        public double UnitWeight { get; set; }
        public bool DefineSaturatedWeight { get; set; }
        public double SaturatedWeight { get; set; }
        #endregion Weights

        #region Groundwater
        /// <summary>
        /// Starts at WATER_SURFACE, the same value restoreDefaults sets.
        /// </summary>
        public GroundwaterSettings.GroundwaterMethod groundwaterMethod { get; set; } = GroundwaterSettings.GroundwaterMethod.WATER_SURFACE;
        /// <summary>
        /// UID of the water surface node the material takes its pore pressure from.
        /// </summary>
        public string WaterSurfaceID { get; set; }
        /// <summary>
        /// UID of the pore pressure point set node the material takes its pore pressure from.
        /// </summary>
        public string WaterGridID { get; set; }
        public HuType huType { get; set; } = HuType.Auto;
        /// <summary>
        /// Starts at 1.0, the value restoreDefaults also sets.
        /// </summary>
        public double HuValue { get; set; } = 1.0;
        public double RuValue { get; set; }
        /// <summary>
        /// restoreDefaults leaves this property and every property below it unchanged; within this
        /// class, only copyProperties and fromXML set them.
        /// </summary>
        public double UnsaturatedShearStrengthPhiB { get; set; }
        public double UnsaturatedShearStrengthAirEntry { get; set; }
        public bool DefineNegativePorePressure { get; set; }
        public double NegativePorePressure { get; set; }

        public bool UseMatWeightExcessPP { get; set; } = true;
        public double BBar { get; set; } = 1.0;

        public bool rddEnabled { get; set; }
        public RapidDrawdownShearStrengthEnvelopeType rddEnvelopeType { get; set; } = RapidDrawdownShearStrengthEnvelopeType.RESIDUAL_STRENGTH;
        public double rdd_CR { get; set; }
        public double rdd_PhiR { get; set; }
        public double rdd_d { get; set; }
        public double rdd_Psi { get; set; }
        /// <summary>
        /// Starts as an empty string rather than null, as AlternateMaterialID does.
        /// </summary>
        public string rdd_ShearNormalFunctionID { get; set; } = string.Empty;
        #endregion Groundwater

        #region Alternate strength
        /// <summary>
        /// A material whose strength is used instead when this one's is higher.
        /// </summary>
        public bool DefineAlternateStrengthType { get; set; }
        public string AlternateMaterialID { get; set; } = string.Empty;
        #endregion Alternate strength

        #region Statistics
        /// <summary>
        /// Whether the strength varies through a coefficient of variation of the shear strength
        /// (ShearStrengthFactor) rather than through distributions of the parameters themselves.
        /// </summary>
        public bool DefineByCOV { get; set; }
        /// <summary>
        /// copyProperties gives the copy its own StatsDistribution, while fromXML updates this
        /// instance in place through set_all_values.
        /// </summary>
        public StatsDistribution ShearStrengthFactor { get; set; } = new StatsDistribution(1.0, false);
        #endregion Statistics

        #region Methods
        /// <summary>
        /// Mohr-Coulomb with a unit weight of 20 kN/m3 (in the project's units), dry, and every
        /// strength model at its defaults.
        /// </summary>
        public void restoreDefaults(Units units)
        {
            // The field is set directly, so neither StrengthType nor Strength raises a change
            // here.
            _strengthType = MaterialStrengthType.MOHR_COULOMB;
            foreach (KeyValuePair<MaterialStrengthType, strength> pair in _strengths)
            {
                // Every model is reset, not only the selected one, so a later switch of
                // StrengthType also lands on default parameters.
                pair.Value.restoreDefaults(units);
            }
            UnitWeight = units.convert_unit_weight(0.02, 4);
            DefineSaturatedWeight = false;
            // The saturated weight starts equal to the converted unit weight.
            SaturatedWeight = UnitWeight;
            groundwaterMethod = GroundwaterSettings.GroundwaterMethod.WATER_SURFACE;
            // With null IDs, the material has no water surface or pore pressure point set chosen.
            WaterSurfaceID = null;
            WaterGridID = null;
            huType = HuType.Auto;
            HuValue = 1.0;
            RuValue = 0.0;
        }

        /// <summary>
        /// Copies every setting and a clone of every strength model, owned by this material.
        /// </summary>
        public override void copyProperties(PropertyData other)
        {
            // Any object other than a MaterialData leaves this material as it is.
            if (other is MaterialData m)
            {
                // This goes through the setter, so StrengthType and Strength changes are raised
                // when the type differs. It happens before the models below are replaced.
                StrengthType = m.StrengthType;
                foreach (KeyValuePair<MaterialStrengthType, strength> pair in m._strengths)
                {
                    // internal_clone(this) makes each clone owned by this material, so the two
                    // materials share no model. Only keys present in m are replaced.
                    _strengths[pair.Key] = pair.Value.internal_clone(this);
                }
                UnitWeight = m.UnitWeight;
                DefineSaturatedWeight = m.DefineSaturatedWeight;
                SaturatedWeight = m.SaturatedWeight;
                groundwaterMethod = m.groundwaterMethod;
                // The IDs are copied as strings, so both materials refer to the same water surface
                // and point set nodes.
                WaterSurfaceID = m.WaterSurfaceID;
                WaterGridID = m.WaterGridID;
                huType = m.huType;
                HuValue = m.HuValue;
                RuValue = m.RuValue;
                UnsaturatedShearStrengthPhiB = m.UnsaturatedShearStrengthPhiB;
                UnsaturatedShearStrengthAirEntry = m.UnsaturatedShearStrengthAirEntry;
                DefineNegativePorePressure = m.DefineNegativePorePressure;
                NegativePorePressure = m.NegativePorePressure;
                UseMatWeightExcessPP = m.UseMatWeightExcessPP;
                BBar = m.BBar;
                rddEnabled = m.rddEnabled;
                rddEnvelopeType = m.rddEnvelopeType;
                rdd_CR = m.rdd_CR;
                rdd_PhiR = m.rdd_PhiR;
                rdd_d = m.rdd_d;
                rdd_Psi = m.rdd_Psi;
                rdd_ShearNormalFunctionID = m.rdd_ShearNormalFunctionID;
                DefineAlternateStrengthType = m.DefineAlternateStrengthType;
                AlternateMaterialID = m.AlternateMaterialID;
                DefineByCOV = m.DefineByCOV;
                // Copied with the copy constructor, so later edits to one material's distribution
                // don't reach the other.
                ShearStrengthFactor = new StatsDistribution(m.ShearStrengthFactor);
            }
        }

        /// <summary>
        /// One root node, StrengthType, with UnitWeight as its only child, whatever the project.
        /// </summary>
        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            int i = tree.AddNodeToRoot("StrengthType");
            tree.AddNodeAsChild(i, "UnitWeight");
            return tree;
        }
        #endregion Methods

        #region XML
        /// <summary>
        /// Every model is read back by its StrengthType item; items missing from older files keep
        /// their current values.
        /// </summary>
        public override void fromXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.fromXML(x, xDoc);
            // Set directly, so no change is raised. The models below are matched by their own
            // StrengthType items, not by this one.
            _strengthType = x.Item("StrengthType", _strengthType);
            XObjectElement xStrengths = x.ObjectElement("Strengths");
            // Without a Strengths element, every model keeps its current parameters.
            if (xStrengths != null)
            {
                foreach (XObjectElement xStrength in xStrengths.ObjectElements())
                {
                    // A child without a StrengthType item counts as MOHR_COULOMB, and a key with
                    // no model is skipped. When two children share a key, both are read into the
                    // same instance in file order.
                    MaterialStrengthType key = xStrength.Item("StrengthType", MaterialStrengthType.MOHR_COULOMB);
                    strength s;
                    if (_strengths.TryGetValue(key, out s))
                        s.fromXML(xStrength, xDoc);
                }
            }
            UnitWeight = x.Item("UnitWeight", UnitWeight);
            DefineSaturatedWeight = x.Item("DefineSaturatedWeight", DefineSaturatedWeight);
            SaturatedWeight = x.Item("SaturatedWeight", SaturatedWeight);
            groundwaterMethod = x.Item("groundwaterMethod", groundwaterMethod);
            WaterSurfaceID = x.Item("WaterSurfaceID", WaterSurfaceID);
            WaterGridID = x.Item("WaterGridID", WaterGridID);
            huType = x.Item("huType", huType);
            HuValue = x.Item("HuValue", HuValue);
            RuValue = x.Item("RuValue", RuValue);
            UnsaturatedShearStrengthPhiB = x.Item("UnsaturatedShearStrengthPhiB", UnsaturatedShearStrengthPhiB);
            UnsaturatedShearStrengthAirEntry = x.Item("UnsaturatedShearStrengthAirEntry", UnsaturatedShearStrengthAirEntry);
            DefineNegativePorePressure = x.Item("DefineNegativePorePressure", DefineNegativePorePressure);
            NegativePorePressure = x.Item("NegativePorePressure", NegativePorePressure);
            UseMatWeightExcessPP = x.Item("UseMatWeightExcessPP", UseMatWeightExcessPP);
            BBar = x.Item("BBar", BBar);
            rddEnabled = x.Item("rddEnabled", rddEnabled);
            rddEnvelopeType = x.Item("rddEnvelopeType", rddEnvelopeType);
            rdd_CR = x.Item("rdd_CR", rdd_CR);
            rdd_PhiR = x.Item("rdd_PhiR", rdd_PhiR);
            rdd_d = x.Item("rdd_d", rdd_d);
            rdd_Psi = x.Item("rdd_Psi", rdd_Psi);
            rdd_ShearNormalFunctionID = x.Item("rdd_ShearNormalFunctionID", rdd_ShearNormalFunctionID);
            DefineAlternateStrengthType = x.Item("DefineAlternateStrengthType", DefineAlternateStrengthType);
            AlternateMaterialID = x.Item("AlternateMaterialID", AlternateMaterialID);
            DefineByCOV = x.Item("DefineByCOV", DefineByCOV);
            // The five statistics items are read first, each falling back to the distribution's
            // current value, and then applied together by set_all_values; isInUse is read
            // separately afterwards.
            ShearStrengthFactor.set_all_values(x.Item("ShearStrengthFactorMean", ShearStrengthFactor.mean),
                x.Item("ShearStrengthFactorDist", ShearStrengthFactor.dist),
                x.Item("ShearStrengthFactorStdv", ShearStrengthFactor.stdv),
                x.Item("ShearStrengthFactorRelMin", ShearStrengthFactor.get_relative_min()),
                x.Item("ShearStrengthFactorRelMax", ShearStrengthFactor.get_relative_max()));
            ShearStrengthFactor.isInUse = x.Item("ShearStrengthFactorInUse", ShearStrengthFactor.isInUse);
        }

        public override XObjectElement toXML(XObjectElement x, XDocumentWithMetadata xDoc)
        {
            base.toXML(x, xDoc);
            // The selected type is written first. Each model follows under Strengths, in a
            // Strength element tagged with the model's runtime type.
            x.Item("StrengthType", _strengthType);
            XObjectElement xStrengths = new XObjectElement("Strengths", typeof(strength[]));
            foreach (KeyValuePair<MaterialStrengthType, strength> pair in _strengths)
            {
                XObjectElement xStrength = new XObjectElement("Strength", pair.Value.GetType());
                // The key is written before the model adds its items, and fromXML uses it to route
                // the element back to the right model. Renaming this item on one side only would
                // drop every model's parameters on reading.
                xStrength.Item("StrengthType", pair.Key);
                // The model's toXML fills the same element; the hyperbolic model, for example,
                // adds strength_type, Cohesion and Phi beside StrengthType.
                xStrengths.Add(pair.Value.toXML(xStrength, xDoc));
            }
            x.Add(xStrengths);
            // The item names here must match those fromXML reads; an item renamed on one side is
            // read back as missing and keeps the current value.
            x.Item("UnitWeight", UnitWeight);
            x.Item("DefineSaturatedWeight", DefineSaturatedWeight);
            x.Item("SaturatedWeight", SaturatedWeight);
            x.Item("groundwaterMethod", groundwaterMethod);
            x.Item("WaterSurfaceID", WaterSurfaceID);
            x.Item("WaterGridID", WaterGridID);
            x.Item("huType", huType);
            x.Item("HuValue", HuValue);
            x.Item("RuValue", RuValue);
            x.Item("UnsaturatedShearStrengthPhiB", UnsaturatedShearStrengthPhiB);
            x.Item("UnsaturatedShearStrengthAirEntry", UnsaturatedShearStrengthAirEntry);
            x.Item("DefineNegativePorePressure", DefineNegativePorePressure);
            x.Item("NegativePorePressure", NegativePorePressure);
            x.Item("UseMatWeightExcessPP", UseMatWeightExcessPP);
            x.Item("BBar", BBar);
            x.Item("rddEnabled", rddEnabled);
            x.Item("rddEnvelopeType", rddEnvelopeType);
            x.Item("rdd_CR", rdd_CR);
            x.Item("rdd_PhiR", rdd_PhiR);
            x.Item("rdd_d", rdd_d);
            x.Item("rdd_Psi", rdd_Psi);
            x.Item("rdd_ShearNormalFunctionID", rdd_ShearNormalFunctionID);
            x.Item("DefineAlternateStrengthType", DefineAlternateStrengthType);
            x.Item("AlternateMaterialID", AlternateMaterialID);
            x.Item("DefineByCOV", DefineByCOV);
            // The distribution is stored as six flat items, under the names fromXML reads back.
            x.Item("ShearStrengthFactorMean", ShearStrengthFactor.mean);
            x.Item("ShearStrengthFactorDist", ShearStrengthFactor.dist);
            x.Item("ShearStrengthFactorStdv", ShearStrengthFactor.stdv);
            x.Item("ShearStrengthFactorRelMin", ShearStrengthFactor.get_relative_min());
            x.Item("ShearStrengthFactorRelMax", ShearStrengthFactor.get_relative_max());
            x.Item("ShearStrengthFactorInUse", ShearStrengthFactor.isInUse);
            return x;
        }
        #endregion XML
    }
}
