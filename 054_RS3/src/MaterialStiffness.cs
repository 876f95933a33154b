/*
 * Abstract base for a material's stiffness. It stores the unloading toggle and unloading type, and
 * exposes the generalized Hoek-Brown rock-mass modulus settings (compute toggle, estimation
 * method, EI, MR, EI-or-MR choice) as properties that forward to the GsiParameters of the
 * material's strength. Subclasses supply cloning, defaults, loading-to-unloading copy and the
 * property tree; XML and unit conversion default to doing nothing. IsStaged and the ERM recompute
 * methods are what the stiffness data classes call to scale values per stage and refresh computed
 * moduli. Every member reaches state through material, which must be non-null except in IsStaged.
 */
using System;

namespace RS3
{
    [LORRAVIA.SubSectionPropertyAttribute("Stiffness Properties", LORRAVIA.SubSectionPropertyAttribute.SectionType.OUTER)]
    public abstract class MaterialStiffness : LORRAVIA.PropertyChangedRaiser, LORRAVIA.IXMLConvertible, LORRAVIA.IRFCProperty
    {
        /// <summary>
        /// Only these two fields are stored here; every other property forwards to the material's
        /// strength.
        /// </summary>
        private bool _useUnloading;
        private UnloadingStiffnessType _unloadingStiffness;
        /// <summary>
        /// Subclasses implement these; the material argument to clone lets a copy attach to another
        /// material.
        /// </summary>
        public abstract MaterialStiffness clone(MaterialData m);
        public abstract void restoreDefaults(LORRAVIA.Units units);
        public abstract void CopyLoadingToUnloading(MaterialStiffness fileStiff);
        public abstract LORRAVIA.RFCPropertyTree buildTree(LORRAVIA.IStagedProject proj);

        [LORRAVIA.DisplayPropertyAttribute("Use Unloading Condition", "UseUnloading")]
        [LORRAVIA.ResettingPropertyAttribute]
        public bool UseUnloading
        {
            get
            {
                return _useUnloading;
            }
            set
            {
                if (_useUnloading != value)
                {
                    bool oldVal = _useUnloading;
                    _useUnloading = value;
                    RaisePropertyChanged("UseUnloading", oldVal, value);
                    // Tells the material to refresh its DatumDependencyListShort once the toggle
                    // actually changes.
                    material.NotifyOfChange("DatumDependencyListShort");
                }
            }
        }

        [LORRAVIA.DisplayPropertyAttribute("Unloading Condition", "UnloadingStiffness")]
        [LORRAVIA.ComboPropertyAttribute(typeof(UnloadingStiffnessType))]
        public UnloadingStiffnessType UnloadingStiffness
        {
            get { return _unloadingStiffness; }
            set
            {
                if (_unloadingStiffness != value)
                {
                    UnloadingStiffnessType oldVal = _unloadingStiffness;
                    _unloadingStiffness = value;
                    RaisePropertyChanged("UnloadingStiffness", oldVal, value);
                }
            }
        }

        //Converts the Menu option for EI/MR to a boolean
        public enum UseType
        {
            [LORRAVIA.DescriptionWithFileLabelAttribute("MR", "MR")] MR,
            [LORRAVIA.DescriptionWithFileLabelAttribute("EI", "EI")] EI
        }

        public MaterialStiffness(MaterialData m)
        {
            material = m;
        }

        public bool StrengthIsGHB
        {
            get { return material.Strength is GeneralizedHoekBrownStrength; }
        }

        [LORRAVIA.DisplayPropertyAttribute("Compute Rock Mass Elastic Modulus", "UseRockElasticMethod")]
        [LORRAVIA.ResettingPropertyAttribute]
        [LORRAVIA.ToggleEnableAttribute("ProjectDoesNotContainBlockModel")]
        public bool UseRockElasticMethod
        {
            // Reads false for any non-Hoek-Brown strength, and the setter ignores assignments in
            // that case.
            get { return (material.Strength is GeneralizedHoekBrownStrength) && (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.ComputeRockMassElasticModulus; }
            set
            {
                if (material.Strength is GeneralizedHoekBrownStrength)
                {
                    (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.ComputeRockMassElasticModulus = value;
                }
            }
        }

        [LORRAVIA.DisplayPropertyAttribute("Estimation Method", "GHBMethod")]
        [LORRAVIA.ComboPropertyAttribute(typeof(GeneralizedHoekBrownStrength.GSIParameters.RockMassElasticModulusMethod))]
        [LORRAVIA.ResettingPropertyAttribute]
        public GeneralizedHoekBrownStrength.GSIParameters.RockMassElasticModulusMethod GHBMethod
        {
            // Assumes the strength is generalized Hoek-Brown. With any other strength the as cast
            // yields null and the access throws.
            get { return (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.ERMMethod; }
            set { (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.ERMMethod = value; }
        }

        [LORRAVIA.DisplayPropertyAttribute("EI", "(0,inf)", LORRAVIA.Unit.UnitType.PRESSURE, "EI")]
        public double EI
        {
            get
            {
                // Returns NaN rather than 0 when the strength is not generalized Hoek-Brown, and
                // the setter then ignores writes. MR below follows the same rule.
                if (StrengthIsGHB)
                    return (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.GHD_Ei;
                else
                    return double.NaN;
            }
            set
            {
                if (StrengthIsGHB)
                    (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.GHD_Ei = value;
            }
        }

        [LORRAVIA.DisplayPropertyAttribute("MR", "(0,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "MR")]
        [LORRAVIA.SubDialogPropertyAttribute]
        public double MR
        {
            get
            {
                if (StrengthIsGHB)
                    return (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.GHD_MR;
                else return double.NaN;
            }
            set
            {
                if (StrengthIsGHB)
                    (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.GHD_MR = value;
            }
        }

        [LORRAVIA.DisplayPropertyAttribute("Use Type", "UsingEI")]
        [LORRAVIA.ComboPropertyAttribute(typeof(UseType))]
        [LORRAVIA.ResettingPropertyAttribute]
        public bool UsingEI
        {
            get
            {
                // Maps to the Use Type combo; false means MR is in use, and it is always false for
                // other strengths.
                return StrengthIsGHB && (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.GHD_UseEiNotMR;
            }

            set
            {
                if (StrengthIsGHB)
                {
                    (material.Strength as GeneralizedHoekBrownStrength).GsiParameters.GHD_UseEiNotMR = value;
                    // Switching to MR overwrites EI with MR times intact compressive strength. For
                    // example, MR 300 with strength 100 gives an EI of 30000.
                    if (!value)
                    {
                        EI = MR * (material.Strength as GeneralizedHoekBrownStrength).IntactCompressiveStrengthValue;
                    }
                }
            }
        }

        /// <summary>
        /// Empty by default; subclasses override it when they carry state of their own.
        /// </summary>
        public virtual void copyFrom(MaterialStiffness temp)
        {
        }

        /// <summary>
        /// Goes through the setters, so copying can raise notifications and trigger the material's
        /// dependency refresh.
        /// </summary>
        public void copyBasePropertiesForClone(MaterialStiffness temp)
        {
            UseUnloading = temp.UseUnloading;
            UnloadingStiffness = temp.UnloadingStiffness;
        }

        public virtual LORRAVIA.XObjectElement toXML(LORRAVIA.XObjectElement xStiffness, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            return xStiffness;
        }

        public virtual void fromXML(LORRAVIA.XObjectElement xStiffness, LORRAVIA.XDocumentWithMetadata xDoc)
        {
        }

        public virtual void ConvertToUnit(LORRAVIA.Units oldUnit, LORRAVIA.Units newUnit)
        {
        }

        /// <summary>
        /// Assigned in the constructor; only subclasses may reassign it.
        /// </summary>
        public MaterialData material { get; protected set; }

        /// <summary>
        /// Staged only when the stage is non-null, a material exists, stage factors are enabled and
        /// the project contains that stage. Otherwise the data classes return unscaled values.
        /// </summary>
        public bool IsStaged(LORRAVIA.Stage s)
        {
            return s != null && material != null && material.ApplyStageFactors && material.StageFactors.ProjectContainsStage(s);
        }

        /// <summary>
        /// Recomputes the rock-mass modulus from the estimation method, GSI, disturbance factor,
        /// the EI-or-MR choice, EI, MR, intact strength and the project's units. The project must
        /// be an RS3Project, since its Units are read after an as cast. It does nothing for other
        /// strengths.
        /// </summary>
        public virtual void updateERM()
        {
            if (material.Strength is GeneralizedHoekBrownStrength)
            {
                GeneralizedHoekBrownStrength ghb = material.Strength as GeneralizedHoekBrownStrength;
                ghb.GsiParameters.ERM = ghb.GsiParameters.computeERM(ghb.GsiParameters.ERMMethod, ghb.GSIValue, ghb.D_FACTOR_Value,
                    ghb.GsiParameters.GHD_UseEiNotMR, EI, MR, ghb.IntactCompressiveStrengthValue,
 (ghb.material.StagedProject as RS3Project).Units);
            }
        }

        /// <summary>
        /// Same computation as updateERM, but with the residual GSI and residual disturbance
        /// factor, and the result goes into ERMResidual.
        /// </summary>
        public virtual void updateERMResidual()
        {
            if (material.Strength is GeneralizedHoekBrownStrength)
            {
                GeneralizedHoekBrownStrength ghb = material.Strength as GeneralizedHoekBrownStrength;
                ghb.GsiParameters.ERMResidual = ghb.GsiParameters.computeERM(ghb.GsiParameters.ERMMethod, ghb.GSIResidualValue, ghb.D_FACTORResidual_Value,
                    ghb.GsiParameters.GHD_UseEiNotMR, EI, MR, ghb.IntactCompressiveStrengthValue,
                    (ghb.material.StagedProject as RS3Project).Units);
            }
        }

        /// <summary>
        /// True when the project's block model function has no BlockModelNew.
        /// UseRockElasticMethod's ToggleEnable attribute refers to this property by name.
        /// </summary>
        public bool ProjectDoesNotContainBlockModel
        {
            get { return (material.StagedProject as RS3Project).PropertyFunctions.BlockModelFunction.BlockModelNew == null; }
        }
    }
}
