/*
 * Holds the parameters of the Cam-Clay critical state soil model, plus an IsModifiedCamClay flag
 * that is set by a constructor, cloned and saved, and exposes them to the property editor, project
 * files, unit changes and staged analysis. Two selectors each choose which member of a pair is
 * active: SpecificVolumeAtUnitPressure picks N or Gamma, and InitialStateOfConsolidation picks the
 * overconsolidation ratio or the preconsolidation stress. Both members of each pair are always
 * stored, cloned and saved, but the getter of the inactive one returns 0 and buildTree lists only
 * the active one. The AtStage methods read the stored fields directly and, for a staged stage,
 * multiply them by that stage's factor from the material.
 */
using System;
using System.ComponentModel;
using LORRAVIA;


namespace RS3
{
    // Modified Cam Clay is a subclass of Critical State Soil model
    public class CamClayStrength : MaterialStrength, IPlasticStrengthOnly
    {
        /// <summary>
        /// Type of value used to set a Cam-Clay material's Specific Volume Parameter
        /// </summary>
        public enum SpecificVolumeAtUnitPressureType
        {
            /// <summary>
            /// Set Specific Volume at Unit Pressure using the normal compression line
            /// </summary>
            [Description("Normal Compression Line (N)")]
            NORMAL_COMPRESSION_LINE_N = 0,

            /// <summary>
            /// Set Specific Volume at Unit Pressure using the critical state line's intercept
            /// </summary>
            [Description("Critical State Line (Gamma)")]
            CRITICAL_STATE_LINE_GAMMA = 1
        };

        /// <summary>
        /// Type of initial state of consolidation value used to set a Cam-Clay/Modified Cam-Clay material
        /// </summary>
        public enum InitialStateOfConsolidationType
        {
            /// <summary>
            /// Set the initial state of consolidation using the Overconsolidation Ratio (OCR)
            /// </summary>
            [DescriptionWithFileLabel("Overconsolidation Ratio (OCR)", "OverConsolidationRatio")]
            OVERCONSOLIDATION_RATIO_OCR = 0,

            /// <summary>
            /// Set the initial state of consolidation using the Preconsolidation Pressure (Po)
            /// </summary>
            [DescriptionWithFileLabel("Preconsolidation Pressure (Po)", "PreConsolidationPressure")]
            PRECONSOLIDATION_PRESSURE_PO = 1
        }

        /// <summary>
        /// Backing fields. The N/Gamma and OCR/preconsolidation pairs keep their values while
        /// inactive, so switching a selector back brings the earlier value back into view.
        /// </summary>
        private double _criticalStateLineSlopeM;

        private double _lambda;

        private double _kappa;

        private SpecificVolumeAtUnitPressureType _specificVolumeAtUnitPressure;

        private double _normalCompressionLineN;

        private double _criticalStateLineGamma;

        private InitialStateOfConsolidationType _initialStateOfConsolidation;
        
        private double _overconsolidationRatio;
        
        private double _preconsolidationStress;

        /// <summary>
        /// A plain auto-property that raises no change event. It is set by the constructors, copied
        /// by internal_clone, and written and read in the XML methods.
        /// </summary>
        public bool IsModifiedCamClay { get; set; }


        /// <summary>
        /// Always reports plastic. Assignments are ignored, so code that sets IsPlastic to false
        /// has no effect on this model.
        /// </summary>
        public override bool IsPlastic
        {
            get => true;
            set
            {
            }
        }

        #region Cam-Clay Properties

        [DisplayProperty("Critical State Slope", "(0,inf)", Unit.UnitType.UNITLESS, "CriticalStateLineSlopeM")]
        public double CriticalStateLineSlopeM
        {
            get => _criticalStateLineSlopeM;
            set
            {
                if (_criticalStateLineSlopeM != value)
                {
                    double temp = _criticalStateLineSlopeM;
                    _criticalStateLineSlopeM = value;
                    RaisePropertyChanged("CriticalStateLineSlopeM", temp, value);
                }
            }
        }

        /// <summary>
        /// When IsStaged(s) is true, the base slope is scaled by the stage factor; for example, M =
        /// 1.3 with a factor of 0.5 gives 0.65. Otherwise the unscaled value is returned.
        /// </summary>
        public double CriticalStateLineSlopeMAtStage(Stage s)
        {
            return IsStaged(s)
                ? _criticalStateLineSlopeM *
                  material.StageFactors[s].CamClay_CriticalStateLineSlope
                : _criticalStateLineSlopeM;
        }

        [DisplayProperty("Lambda", "(0,inf)", Unit.UnitType.UNITLESS, "Lambda")]
        public double Lambda
        {
            get => _lambda;
            set
            {
                if (_lambda != value)
                {
                    double temp = _lambda;
                    _lambda = value;
                    RaisePropertyChanged("Lambda", temp, value);
                }
            }
        }

        /// <summary>
        /// Same staging rule as the slope: for example, Lambda 0.15 with a factor of 2 gives 0.30
        /// for that stage.
        /// </summary>
        public double LambdaAtStage(Stage s)
        {
            return IsStaged(s) ? _lambda * material.StageFactors[s].CamClay_Lambda : _lambda;
        }

        [DisplayProperty("Kappa", "(-inf,inf)", Unit.UnitType.UNITLESS, "Kappa")]
        public double Kappa
        {
            get => _kappa;
            set
            {
                if (_kappa != value)
                {
                    double temp = _kappa;
                    _kappa = value;
                    RaisePropertyChanged("Kappa", temp, value);
                }
            }
        }

        /// <summary>
        /// Same staging rule, using the stage's Kappa factor.
        /// </summary>
        public double KappaAtStage(Stage s)
        {
            return IsStaged(s) ? _kappa * material.StageFactors[s].CamClay_Kappa : _kappa;
        }

        /// <summary>
        /// After its own change event, the setter raises argument-less events for N and Gamma.
        /// Their getters switch between the stored value and 0 depending on this selector, so both
        /// displayed values change.
        /// </summary>
        [DisplayProperty("Specific Volume at Unit Pressure", "SpecificVolumeAtUnitPressure")]
        [ComboProperty(typeof(SpecificVolumeAtUnitPressureType))]
        [ResettingProperty]
        public SpecificVolumeAtUnitPressureType SpecificVolumeAtUnitPressure
        {
            get => _specificVolumeAtUnitPressure;
            set
            {
                if (_specificVolumeAtUnitPressure != value)
                {
                    SpecificVolumeAtUnitPressureType temp = _specificVolumeAtUnitPressure;
                    _specificVolumeAtUnitPressure = value;
                    RaisePropertyChanged("SpecificVolumeAtUnitPressure", temp, value);
                    RaisePropertyChanged("NormalCompressionLineN");
                    RaisePropertyChanged("CriticalStateLineGamma");
                }
            }
        }

        [DisplayProperty("N Parameter", "[1,inf)", Unit.UnitType.UNITLESS, "NormalCompressionLineN")]
        public double NormalCompressionLineN
        {
            // Returns 0 unless N is the selected type. For example, with Gamma selected and 2.61
            // stored, the editor reads 0 while 2.61 stays in the field.
            get
            {
                double retDoubleValue = 0.0;
                if (SpecificVolumeAtUnitPressure == SpecificVolumeAtUnitPressureType.NORMAL_COMPRESSION_LINE_N)
                {
                    retDoubleValue = _normalCompressionLineN;
                }

                return retDoubleValue;
            }
            set
            {
                // Compares against the stored field rather than the getter, so assigning while
                // Gamma is selected still updates the stored N.
                if (value != _normalCompressionLineN)
                {
                    double temp = _normalCompressionLineN;
                    _normalCompressionLineN = value;
                    RaisePropertyChanged("NormalCompressionLineN", temp, value);
                }
            }
        }
        
        /// <summary>
        /// Reads the field, not the getter, so it returns the stored N, scaled for staged stages,
        /// even when Gamma is the selected type.
        /// </summary>
        public double NormalCompressionLineNAtStage(Stage s)
        {
            return IsStaged(s) ? _normalCompressionLineN * material.StageFactors[s].CamClay_N : _normalCompressionLineN;
        }

        [DisplayProperty("Gamma", "(-inf,inf)", Unit.UnitType.UNITLESS, "CriticalStateLineGamma")]
        public double CriticalStateLineGamma
        {
            // Returns 0 unless Gamma is the selected type, mirroring the N getter.
            get
            {
                double retDoubleValue = 0.0;
                if (SpecificVolumeAtUnitPressure == SpecificVolumeAtUnitPressureType.CRITICAL_STATE_LINE_GAMMA)
                {
                    retDoubleValue = _criticalStateLineGamma;
                }

                return retDoubleValue;
            }
            set
            {
                if (value != _criticalStateLineGamma)
                {
                    double temp = _criticalStateLineGamma;
                    _criticalStateLineGamma = value;
                    RaisePropertyChanged("CriticalStateLineGamma", temp, value);
                }
            }
        }

        /// <summary>
        /// Like the N version, reads the stored field regardless of which type is selected.
        /// </summary>
        public double CriticalStateLineGammaAtStage(Stage s)
        {
            return IsStaged(s) ? _criticalStateLineGamma * material.StageFactors[s].CamClay_Gamma : _criticalStateLineGamma;
        }

        /// <summary>
        /// As with the specific-volume selector, it also raises events for both dependent values,
        /// because their getters switch between the stored value and 0.
        /// </summary>
        [DisplayProperty("Initial State of Consolidation", "InitialStateOfConsolidation")]
        [ComboProperty(typeof(InitialStateOfConsolidationType))]
        [ResettingProperty]
        public InitialStateOfConsolidationType InitialStateOfConsolidation
        {
            get => _initialStateOfConsolidation;
            set
            {
                if (_initialStateOfConsolidation != value)
                {
                    InitialStateOfConsolidationType temp = _initialStateOfConsolidation;
                    _initialStateOfConsolidation = value;
                    RaisePropertyChanged("InitialStateOfConsolidation", temp, value);
                    RaisePropertyChanged("OverconsolidationRatio");
                    RaisePropertyChanged("PreconsolidationStress");
                }
            }
        }

        [DisplayProperty("Overconsolidation Ratio", "[1,inf)", Unit.UnitType.UNITLESS, "OverconsolidationRatio")]
        public double OverconsolidationRatio
        {
            // Returns 0 unless OCR is the selected consolidation type; the setter still writes the
            // field either way.
            get
            {
                double retDoubleValue = 0.0;
                if (InitialStateOfConsolidation == InitialStateOfConsolidationType.OVERCONSOLIDATION_RATIO_OCR)
                {
                    retDoubleValue = _overconsolidationRatio;
                }

                return retDoubleValue;
            }
            set
            {
                if (value != _overconsolidationRatio)
                {
                    double temp = _overconsolidationRatio;
                    _overconsolidationRatio = value;
                    RaisePropertyChanged("OverconsolidationRatio", temp, value);
                }
            }
        }
        
        /// <summary>
        /// Reads the stored ratio even when preconsolidation stress is the selected type.
        /// </summary>
        public double OverconsolidationRatioAtStage(Stage s)
        {
            return IsStaged(s) ? _overconsolidationRatio * material.StageFactors[s].CamClay_OCR : _overconsolidationRatio;
        }

        [DisplayProperty("Preconsolidation Stress", "(-inf,inf)", Unit.UnitType.PRESSURE, "PreconsolidationStress")]
        public double PreconsolidationStress
        {
            // Returns 0 unless preconsolidation pressure is the selected type.
            get
            {
                double retDoubleValue = 0.0;
                if (InitialStateOfConsolidation ==
                    InitialStateOfConsolidationType.PRECONSOLIDATION_PRESSURE_PO)
                {
                    retDoubleValue = _preconsolidationStress;
                }

                return retDoubleValue;
            }
            set
            {
                if (value != _preconsolidationStress)
                {
                    double temp = _preconsolidationStress;
                    _preconsolidationStress = value;
                    RaisePropertyChanged("PreconsolidationStress", temp, value);
                }
            }
        }

        /// <summary>
        /// Scaled by the stage's Po factor. The field is a pressure already in project units, so
        /// the result is in the same units.
        /// </summary>
        public double PreconsolidationStressAtStage(Stage s)
        {
            return IsStaged(s) ? _preconsolidationStress * material.StageFactors[s].CamClay_Po : _preconsolidationStress;
        }

        #endregion

        /// <summary>
        /// Leaves the model flagged as non-modified; the two-argument constructor lets the caller
        /// choose.
        /// </summary>
        public CamClayStrength(MaterialData m) : base(m)
        {
            IsModifiedCamClay = false;
        }

        public CamClayStrength(MaterialData m, bool modified) : base(m)
        {
            IsModifiedCamClay = modified;
        }

        /// <summary>
        /// The selectors and the always-visible values go through setters. N, Gamma, OCR and
        /// preconsolidation stress are copied field-to-field because their getters return 0 for
        /// whichever member is inactive; copying through the properties would lose the inactive
        /// stored value. The unsaturated-soil settings are copied after construction.
        /// </summary>
        public override MaterialStrength internal_clone(MaterialData m)
        {
            var dolly =
                new CamClayStrength(m)
                {
                    IsModifiedCamClay = IsModifiedCamClay,

                    SpecificVolumeAtUnitPressure = SpecificVolumeAtUnitPressure,
                    InitialStateOfConsolidation = InitialStateOfConsolidation,

                    CriticalStateLineSlopeM = CriticalStateLineSlopeM,
                    Lambda = Lambda,
                    Kappa = Kappa,
                    _normalCompressionLineN = _normalCompressionLineN,
                    _criticalStateLineGamma = _criticalStateLineGamma,
                    _overconsolidationRatio = _overconsolidationRatio,
                    _preconsolidationStress = _preconsolidationStress
                };
            dolly.UnsaturatedSoil.clone(UnsaturatedSoil);
            return dolly;
        }

        /// <summary>
        /// Mixes setter calls, which raise change events, with direct field writes, which do not.
        /// The selectors are set to N and OCR, so the defaults N = 2.61 and OCR = 2.0 are active,
        /// while Gamma = 2.5 and the preconsolidation stress stay stored but inactive. The
        /// preconsolidation stress default goes through units.convert_pressure so it is in project
        /// pressure units. IsModifiedCamClay is not touched.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            CriticalStateLineSlopeM = 1.3;
            Lambda = 0.15;
            Kappa = 0.025;
            SpecificVolumeAtUnitPressure = SpecificVolumeAtUnitPressureType.NORMAL_COMPRESSION_LINE_N;
            _criticalStateLineGamma = 2.5;
            _normalCompressionLineN = 2.61;
            InitialStateOfConsolidation = InitialStateOfConsolidationType.OVERCONSOLIDATION_RATIO_OCR;
            _overconsolidationRatio = 2.0;
            _preconsolidationStress = units.convert_pressure(0.2, 4);
            UnsaturatedSoil.restoreDefaults(units);
        }

        /// <summary>
        /// Both selectors are written as their integer enum values, and both members of each pair
        /// are saved whichever one is active. Element names must match fromXML exactly.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            xStrength.Item("IsModifiedCamClay", IsModifiedCamClay);
            xStrength.Item("CriticalStateLineSlopeM", _criticalStateLineSlopeM);
            xStrength.Item("Lambda", _lambda);
            xStrength.Item("Kappa", _kappa);
            xStrength.Item("SpecificVolumeAtUnitPressure", (int) _specificVolumeAtUnitPressure);
            xStrength.Item("NormalCompressionLineN", _normalCompressionLineN);
            xStrength.Item("CriticalStateLineGamma", _criticalStateLineGamma);
            xStrength.Item("InitialStateOfConsolidation", (int) _initialStateOfConsolidation);
            xStrength.Item("PreconsolidationStress", _preconsolidationStress);
            xStrength.Item("OverConsolidationRatio", _overconsolidationRatio);
            return xStrength;
        }

        /// <summary>
        /// The selectors are read as integers and cast back to their enums. Their fallback is a
        /// fixed member rather than the current field: Gamma for specific volume and OCR for
        /// consolidation. Every other value falls back to its current field, and all values are
        /// written directly without change events.
        /// </summary>
        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            IsModifiedCamClay = xStrength.Item("IsModifiedCamClay", IsModifiedCamClay);
            _criticalStateLineSlopeM = xStrength.Item("CriticalStateLineSlopeM", _criticalStateLineSlopeM);
            _lambda = xStrength.Item("Lambda", _lambda);
            _kappa = xStrength.Item("Kappa", _kappa);
            _specificVolumeAtUnitPressure = (SpecificVolumeAtUnitPressureType) xStrength.Item(
                "SpecificVolumeAtUnitPressure",
                (int) SpecificVolumeAtUnitPressureType.CRITICAL_STATE_LINE_GAMMA);
            _normalCompressionLineN = xStrength.Item("NormalCompressionLineN", _normalCompressionLineN);
            _criticalStateLineGamma = xStrength.Item("CriticalStateLineGamma", _criticalStateLineGamma);
            _initialStateOfConsolidation = (InitialStateOfConsolidationType) xStrength.Item(
                "InitialStateOfConsolidation", (int) InitialStateOfConsolidationType.OVERCONSOLIDATION_RATIO_OCR);
            _preconsolidationStress = xStrength.Item("PreconsolidationStress", _preconsolidationStress);
            _overconsolidationRatio = xStrength.Item("OverConsolidationRatio", _overconsolidationRatio);
        }

        /// <summary>
        /// The base conversion runs first. The only field converted here is the preconsolidation
        /// stress, as PRESSURE; the other parameters are unitless.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            _preconsolidationStress = Units.SpecialConversions(_preconsolidationStress, oldUnit,
                newUnit, Unit.UnitType.PRESSURE);
        }

        /// <summary>
        /// Unlike a project-type check, every node is added regardless of the project passed in.
        /// Each selector is followed by only its active member, and the unsaturated-soil subtree is
        /// appended last.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            var tree = new RFCPropertyTree(this);

            tree.AddNodeToRoot("CriticalStateLineSlopeM", eRFCPropertyTreeFilters.NONE);
            tree.AddNodeToRoot("SpecificVolumeAtUnitPressure", eRFCPropertyTreeFilters.NONE);
            if (SpecificVolumeAtUnitPressure == SpecificVolumeAtUnitPressureType.NORMAL_COMPRESSION_LINE_N)
            {
                tree.AddNodeToRoot("NormalCompressionLineN", eRFCPropertyTreeFilters.NONE);
            }
            else
            {
                tree.AddNodeToRoot("CriticalStateLineGamma", eRFCPropertyTreeFilters.NONE);
            }

            tree.AddNodeToRoot("Kappa", eRFCPropertyTreeFilters.NONE);
            tree.AddNodeToRoot("InitialStateOfConsolidation", eRFCPropertyTreeFilters.NONE);
            if (InitialStateOfConsolidation == InitialStateOfConsolidationType.OVERCONSOLIDATION_RATIO_OCR)
            {
                tree.AddNodeToRoot("OverconsolidationRatio", eRFCPropertyTreeFilters.NONE);
            }
            else
            {
                tree.AddNodeToRoot("PreconsolidationStress", eRFCPropertyTreeFilters.NONE);
            }

            tree.AddNodeToRoot("Lambda", eRFCPropertyTreeFilters.NONE);
            tree.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));

            return tree;
        }
    }
}
