/*
 * Describes how a material's elastic stiffness is stored, edited and saved, and ties it to a
 * Generalized Hoek-Brown strength when the material has one. MaterialStiffness holds the owning
 * MaterialData and exposes the GSI rock-mass modulus inputs (compute flag, method, EI, MR, use
 * type) by reading and writing the strength's GsiParameters. Except for the method, these ignore
 * writes and return false or NaN when the strength is another type. Editing EI, MR or the use type
 * feeds updateERM, which recomputes the rock-mass modulus. IsotropicStiffness adds Poisson's ratio
 * and Young's modulus and overrides updateERM so the computed modulus replaces its stored Young's
 * modulus. Its buildTree chooses which of these properties the editor shows.
 */
using LORRAVIA;
using System;
using System.ComponentModel;

namespace Examine3 {
    [SubSectionProperty("Stiffness Properties")]
    public abstract class MaterialStiffness : PropertyChangedRaiser, IXMLConvertible, IRFCProperty {
        public MaterialStiffness(MaterialData m) {
            material = m;
        }

        /// <summary>
        /// Makes a copy owned by the given material; each subclass decides which values are carried
        /// over.
        /// </summary>
        public abstract MaterialStiffness clone(MaterialData m);
        /// <summary>
        /// Do not check to ensure type correctness. Calling agent takes responsibility that it is the same type</summary>
        public virtual void copyFrom(MaterialStiffness temp) {
        }

        /// <summary>
        /// Resets values to defaults expressed in the given unit system.
        /// </summary>
        public abstract void restoreDefaults(Units units);

        public virtual XObjectElement toXML(XObjectElement xStiffness, XDocumentWithMetadata xDoc) {
            return xStiffness;
        }

        public virtual void fromXML(XObjectElement xStiffness, XDocumentWithMetadata xDoc) {
        }

        public abstract RFCPropertyTree buildTree(IStagedProject proj);

        public virtual void ConvertToUnit(Units oldUnit, Units newUnit) {
        }

        public abstract bool IsEqualTo(MaterialStiffness other);

        public MaterialData material { get; protected set; }

        public bool StrengthIsGHB => material.Strength is GeneralizedHoekBrownStrength;

        /// <summary>
        /// Null when the strength isn't Generalized Hoek-Brown, otherwise that strength's
        /// UsingGSI_MI_D_Calc flag; callers read .Value only after StrengthIsGHB is true.
        /// </summary>
        public bool? GHBUisngGSICalc => StrengthIsGHB ? (material.Strength as GeneralizedHoekBrownStrength).UsingGSI_MI_D_Calc : null;

        /// <summary>
        /// Recomputes the strength's rock-mass modulus (ERM) in the project's units. It uses the
        /// strength's method, GSI, D factor and EI/MR choice, plus the current EI, MR and intact
        /// compressive strength. It does nothing for other strength types. The material's project
        /// has to be an Examine3Project for the units lookup.
        /// </summary>
        protected virtual void updateERM() {
            if(material.Strength is GeneralizedHoekBrownStrength ghb) {
                ghb.GsiParameters.ERM = ghb.GsiParameters.computeERM(ghb.GsiParameters.ERMMethod, ghb.GSI, ghb.D_FACTOR, ghb.GsiParameters.GHD_UseEiNotMR, EI, MR, ghb.IntactCompressiveStrength, (ghb.material.StagedProject as Examine3Project).Units);
            }
        }

        [DisplayProperty("Compute Rock Mass Elastic Modulus", nameof(UseRockElasticMethod))]
        [ResettingProperty]
        public bool UseRockElasticMethod {
            get {
                return StrengthIsGHB && (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.ComputeRockMassElasticModulus;
            }
            set {
                if(StrengthIsGHB)
                    (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.ComputeRockMassElasticModulus = value;
            }
        }

        [DisplayProperty("Estimation Method", nameof(GHBMethod))]
        [ComboProperty(typeof(GeneralizedHoekBrownStrength.GSIParameters.RockMassElasticModulusMethod))]
        [ResettingProperty]
        public GeneralizedHoekBrownStrength.GSIParameters.RockMassElasticModulusMethod GHBMethod {
            get {
                return (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.ERMMethod;
            }
            set {
                (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.ERMMethod = value;
            }
        }

        [DisplayProperty("EI", "(0,inf)", Unit.UnitType.PRESSURE, nameof(EI))]
        [ResettingProperty]
        public double EI {
            get {
                if(StrengthIsGHB) {
                    return (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.GHD_Ei;
                }
                return double.NaN;
            }
            set {
                if(StrengthIsGHB) {
                    var ghb = material.Strength as GeneralizedHoekBrownStrength;
                    if(ghb.GsiParameters.GHD_Ei != value) {
                        ghb.GsiParameters.GHD_Ei = value;
                        updateERM();
                    }
                }
            }
        }

        [DisplayProperty("MR", "(0,inf)", Unit.UnitType.UNITLESS, nameof(MR))]
        [SubDialogProperty]
        public double MR {
            get {
                if(StrengthIsGHB) {
                    return (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.GHD_MR;
                }
                return double.NaN;
            }
            set {
                if(StrengthIsGHB) {
                    (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.GHD_MR = value;
                    EI = value * (material.Strength as GeneralizedHoekBrownStrength).IntactCompressiveStrength;
                }
            }
        }

        [DisplayProperty("Use Type", nameof(UsingEI))]
        [ComboProperty(typeof(UseType))]
        [ResettingProperty]
        public bool UsingEI {
            get {
                return StrengthIsGHB && (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.GHD_UseEiNotMR;
            }
            set {
                if(StrengthIsGHB) {
                    (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.GHD_UseEiNotMR = value;
                    if(!value) {
                        EI = MR * (material.Strength as GeneralizedHoekBrownStrength).IntactCompressiveStrength;
                    }
                }
            }
        }

        /// <summary>
        /// Choices listed by the combo for UsingEI, with MR as 0 and EI as 1.
        /// </summary>
        public enum UseType {
            [DescriptionWithFileLabel("MR", "MR")]
            MR = 0,

            [DescriptionWithFileLabel("EI", "EI")]
            EI = 1
        }
    }

    /// <summary>
    /// Stiffness given by one Young's modulus and one Poisson's ratio. With a Generalized
    /// Hoek-Brown strength that uses the GSI calculation and has the compute flag on, Young's
    /// modulus is taken from the computed rock-mass modulus instead of the stored value.
    /// </summary>
    public class IsotropicStiffness : MaterialStiffness {
        public IsotropicStiffness(MaterialData m) : base(m) {
        }

        /// <summary>
        /// Copies through the source's getters, so the source's Young's modulus may be recomputed
        /// from ERM before it is copied.
        /// </summary>
        public override MaterialStiffness clone(MaterialData m) {
            return new IsotropicStiffness(m) {
                YoungsModulus = YoungsModulus,
                PoissonsRatio = PoissonsRatio
            };
        }

        /// <summary>
        /// Young's modulus 2000 goes through convert_pressure for the given units; Poisson's ratio
        /// is unitless and set as is.
        /// </summary>
        public override void restoreDefaults(Units units) {
            YoungsModulus = units.convert_pressure(2000, 1);
            PoissonsRatio = 0.3;
        }

        public override XObjectElement toXML(XObjectElement xStiffness, XDocumentWithMetadata xDoc) {
            base.toXML(xStiffness, xDoc);
            xStiffness.Item("PoissonsRatio", PoissonsRatio);
            xStiffness.Item("YoungsModulus", YoungsModulus);
            return xStiffness;
        }

        /// <summary>
        /// Each value is read with its current value as the fallback, so a missing item leaves that
        /// property unchanged. The setters run, so real changes raise PropertyChanged.
        /// </summary>
        public override void fromXML(XObjectElement xStiffness, XDocumentWithMetadata xDoc) {
            base.fromXML(xStiffness, xDoc);
            PoissonsRatio = xStiffness.Item("PoissonsRatio", PoissonsRatio);
            YoungsModulus = xStiffness.Item("YoungsModulus", YoungsModulus);
        }

        /// <summary>
        /// Poisson's ratio has no unit, so only the modulus is converted.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit) {
            YoungsModulus = Units.SpecialConversions(YoungsModulus, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }

        [DisplayProperty("Poisson's Ratio", "[0,0.5)", Unit.UnitType.UNITLESS, nameof(PoissonsRatio))]
        public double PoissonsRatio {
            get {
                return _poissonsRatio;
            }
            set {
                if(_poissonsRatio != value) {
                    var old = _poissonsRatio;
                    _poissonsRatio = value;
                    RaisePropertyChanged(nameof(PoissonsRatio), old, value);
                }
            }
        }

        [DisplayProperty("Young's Modulus", "[0,inf)", Unit.UnitType.PRESSURE, nameof(YoungsModulus))]
        public double YoungsModulus {
            // Reading may recompute the value. When the GHB strength uses the GSI calculation and
            // the compute flag is on, updateERM overwrites the stored value before it is returned.
            // GHBUisngGSICalc.Value is safe here because StrengthIsGHB was checked first.
            get {
                if(StrengthIsGHB) {
                    if(GHBUisngGSICalc.Value && UseRockElasticMethod) {
                        updateERM();
                    }
                }
                return _youngsModulus;
            }
            set {
                if(_youngsModulus != value) {
                    var old = _youngsModulus;
                    _youngsModulus = value;
                    RaisePropertyChanged(nameof(YoungsModulus), old, value);
                }
            }
        }
        /// <summary>
        /// Writes ERM straight into the backing field, so no PropertyChanged is raised and the
        /// setter's comparison is skipped.
        /// </summary>
        protected override void updateERM() {
            if(StrengthIsGHB) {
                base.updateERM();
                _youngsModulus = (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.ERM;
            }
        }

        [DisplayProperty("Young's Modulus", "[0,inf)", Unit.UnitType.PRESSURE, nameof(ReadOnlyYoungsModulus))]
        [ReadOnly(true)]
        public double ReadOnlyYoungsModulus {
            get {
                updateERM();
                return _youngsModulus;
            }
        }

        /// <summary>
        /// Poisson's ratio is always listed, and Young's modulus appears once. It is the editable
        /// YoungsModulus unless the GSI calculation and compute flag are both on. In that case it
        /// is ReadOnlyYoungsModulus, beside a group holding the flag and the method, plus the use
        /// type with EI or MR for the Generalized Hoek-Diederichs method only. For example, GHB
        /// with GSI on and compute off gives Poisson's ratio, then the group with just the flag,
        /// then YoungsModulus.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj) {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            tree.AddNodeToRoot(nameof(PoissonsRatio));
            if(StrengthIsGHB) {
                if(GHBUisngGSICalc.Value) {
                    var root = tree.AddNodeToRoot("Generalized Hoek-Brown Estimation");
                    tree.AddNodeAsChild(root, nameof(UseRockElasticMethod));
                    if(UseRockElasticMethod) {
                        tree.AddNodeToRoot(nameof(ReadOnlyYoungsModulus));
                        tree.AddNodeAsChild(root, nameof(GHBMethod));
                        if(GHBMethod == GeneralizedHoekBrownStrength.GSIParameters.RockMassElasticModulusMethod.GENERALIZED_HOEK_DIEDERICHS) {
                            tree.AddNodeAsChild(root, nameof(UsingEI));
                            if(UsingEI) {
                                tree.AddNodeAsChild(root, nameof(EI));
                            }
                            else {
                                tree.AddNodeAsChild(root, nameof(MR));
                            }
                        }
                    }
                    else {
                        tree.AddNodeToRoot(nameof(YoungsModulus));
                    }
                }
                else {
                    tree.AddNodeToRoot(nameof(YoungsModulus));
                }
            }
            else {
                tree.AddNodeToRoot(nameof(YoungsModulus));
            }
            return tree;
        }

        /// <summary>
        /// Exact double comparison; reading YoungsModulus on either side may first recompute it
        /// from ERM.
        /// </summary>
        public override bool IsEqualTo(MaterialStiffness other) {
            return other is IsotropicStiffness iso && PoissonsRatio == iso.PoissonsRatio && YoungsModulus == iso.YoungsModulus;
        }
        #region private data
        double _poissonsRatio;
        double _youngsModulus;
        #endregion
    }
}
