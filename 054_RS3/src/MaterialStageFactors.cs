/*
 * Holds one set of material parameter values tied to a stage through the inherited _stage field:
 * one private field per parameter of each material model group (Mohr-Coulomb, Hoek-Brown,
 * Drucker-Prager, Cam-Clay, the groundwater group and others), plus a behavior type and a
 * PhreaticCondition. Property setters raise a change event only when the new value differs, while
 * restoreDefault, CopyFrom, fromOtherProject and fromXML write the fields directly and raise none.
 * Every constructor runs restoreDefault first, which sets each double to 1.0, each flag to false,
 * the behavior to DRAINED and the stage to BEFORE_FIRST. toXML and fromXML write and read each
 * field under a fixed key, so both methods must list the same keys. A new parameter needs a field,
 * a property, and lines in restoreDefault, CopyFrom, fromOtherProject, fromXML and toXML.
 */
using System;
using System.Collections.Concurrent;
using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// Field values can be set one at a time through properties, in bulk through CopyFrom or
    /// fromOtherProject, or from XML. ICopyableObject is met through the virtual CopyFrom.
    /// </summary>
    public class MaterialStageFactors :StageableValues, ICopyableObject
    {
        #region Private variables
        
        /// <summary>
        /// Behavior type of the material. restoreDefault sets it to DRAINED. It is saved as an int
        /// under the key MaterialBehavior, not the property name, and cast back on load; a C# enum
        /// cast accepts any int, including one that no member has.
        /// </summary>
        MaterialData.MaterialBehaviorTypes _materialBehaviorType;
        /// <summary>
        /// Peak Mohr-Coulomb values. Each field in this group and in the groups below has a
        /// matching public property, starts at 1.0 in restoreDefault, and is copied and serialized
        /// on its own; nothing in this class links peak and residual values.
        /// </summary>
        double _mohrCoulomb_TensileStrength;
        double _mohrCoulomb_FrictionAngle;
        double _mohrCoulomb_Cohesion;
        /// <summary>
        /// Residual counterparts of the three peak Mohr-Coulomb values above. Each has its own
        /// property, its own XML key, and its own line in each copy method.
        /// </summary>
        double _mohrCoulomb_TensileStrengthResidual;
        double _mohrCoulomb_FrictionAngleResidual;
        double _mohrCoulomb_CohesionResidual;
        /// <summary>
        /// A single dilation angle for this group, with no residual counterpart.
        /// </summary>
        double _mohrCoulomb_DilationAngle;
        /// <summary>
        /// Reset-yield flag for the Mohr-Coulomb group. It is false after restoreDefault and is
        /// separate from the flags of the same name in the Transverse, Orthotropic, DuncanChang and
        /// NonLinear groups.
        /// </summary>
        bool _mohrCoulomb_ResetYield;
        
        /// <summary>
        /// The two unsaturated Mohr-Coulomb values. Their display labels drop the word Unsaturated,
        /// but the properties and the XML keys keep it.
        /// </summary>
        double _mohrCoulomb_UnsaturatedPhiB;
        double _mohrCoulomb_UnsaturatedAirEntry;
        
        
        /// <summary>
        /// Hoek-Brown values. mb and s each have a peak and a residual field, while the intact
        /// compressive strength and the dilation parameter are single values.
        /// </summary>
        double _hoekBrown_IntactCompressiveStrength;
        double _hoekBrown_mbParameterPeak;
        double _hoekBrown_sParameterPeak;
        double _hoekBrown_DilationParameter;
        double _hoekBrown_mbParameterResidual;
        double _hoekBrown_sParameterResidual;
        
        /// <summary>
        /// Drucker-Prager values. Tensile strength, q and k each come as a peak and a residual
        /// field, and one dilation parameter serves both. The peak tensile strength field has no
        /// Peak suffix in its name.
        /// </summary>
        double _druckerPrager_TensileStrength;
        double _druckerPrager_qParameterPeak;
        double _druckerPrager_kParameterPeak;
        double _druckerPrager_TensileStrengthResidual;
        double _druckerPrager_qParameterResidual;
        double _druckerPrager_kParameterResidual;
        double _druckerPrager_DilationParameter;
        
        /// <summary>
        /// Generalized Hoek-Brown values. This group adds an a parameter, with peak and residual
        /// fields, to the mb and s pairs. It is kept apart from the Hoek-Brown group above, and no
        /// method copies values between the two groups.
        /// </summary>
        double _genHoekBrown_IntactCompressiveStrength;
        double _genHoekBrown_mbParameterPeak;
        double _genHoekBrown_aParameterPeak;
        double _genHoekBrown_sParameterPeak;
        double _genHoekBrown_DilationParameter;
        double _genHoekBrown_mbParameterResidual;
        double _genHoekBrown_aParameterResidual;
        double _genHoekBrown_sParameterResidual;

        /// <summary>
        /// Cam-Clay values: seven single fields with no peak or residual split.
        /// </summary>
        double _camClay_CriticalStateLineSlope;
        double _camClay_Lambda;
        double _camClay_Kappa;
        double _camClay_Gamma;
        double _camClay_N;
        double _camClay_OCR;
        double _camClay_Po;

        /// <summary>
        /// Mohr-Coulomb-with-cap values: four peak-only fields, separate from the plain
        /// Mohr-Coulomb group.
        /// </summary>
        double _mohrCoulombWithCap_TensileStrength;
        double _mohrCoulombWithCap_FrictionAngle;
        double _mohrCoulombWithCap_Cohesion;
        double _mohrCoulombWithCap_DilationAngle;

        /// <summary>
        /// Softening-hardening values: four strength and dilation fields plus one hardening
        /// property, all single values.
        /// </summary>
        double _softeningHardeningModel_TensileStrength;
        double _softeningHardeningModel_FrictionAngle;
        double _softeningHardeningModel_Cohesion;
        double _softeningHardeningModel_DilationAngle;
        double _softeningHardeningModel_HardeningProperty;

        /// <summary>
        /// Barton Bandis values. JCS and JRC are used by their names as they stand.
        /// </summary>
        double _bartonBandis_FrictionAngle;
        double _bartonBandis_JCS;
        double _bartonBandis_JRC;
        double _bartonBandis_DilationAngle;

        /// <summary>
        /// Hyperbolic values. _hyperbolic_DilationRatio is saved and loaded under the key
        /// Hyperbolic_DilationAngle, not a key built from its own name.
        /// </summary>
        double _hyperbolic_AdhesionPeak;
        double _hyperbolic_AdhesionResidual;
        double _hyperbolic_FrictionAnglePeak;
        double _hyperbolic_FrictionAngleResidual;
        double _hyperbolic_DilationRatio;

        /// <summary>
        /// Isotropic values: a modulus, a residual modulus and a Poisson's ratio.
        /// </summary>
        double _isotropic_YoungsModulus;
        double _isotropic_PoissonsRatio;
        double _isotropic_YoungsModulusResidual;

        /// <summary>
        /// Transverse values. The display labels differ from the names: the single shear modulus is
        /// shown as G12, _transverse_E1Ez as E1 = E3, and _transverse_v1z as v=v13.
        /// </summary>
        double _transverse_ShearModulus;
        double _transverse_Angle;
        double _transverse_E1Ez;
        double _transverse_E2;
        double _transverse_v12;
        double _transverse_v1z;
        /// <summary>
        /// Reset-yield flag of the Transverse group, false by default.
        /// </summary>
        bool _transverse_ResetYield;

        /// <summary>
        /// Orthotropic values. The three G fields are exposed as Orthotropic_ShearModulus12, 13 and
        /// 23, and are saved under those property names rather than the field names.
        /// </summary>
        double _orthotropic_ShearModulusG12;
        double _orthotropic_ShearModulusG13;
        double _orthotropic_ShearModulusG23;
        double _orthotropic_Angle;
        /// <summary>
        /// The moduli and ratios use z in their names where the labels show 3: _orthotropic_Ez is
        /// shown as E3, _orthotropic_v1z as v13 and _orthotropic_v2z as v23.
        /// </summary>
        double _orthotropic_E1;
        double _orthotropic_E2;
        double _orthotropic_Ez;
        double _orthotropic_v12;
        double _orthotropic_v1z;
        double _orthotropic_v2z;
        /// <summary>
        /// Reset-yield flag of the Orthotropic group, false by default.
        /// </summary>
        bool _orthotropic_ResetYield;

        /// <summary>
        /// Duncan Chang values: modulus and bulk modulus numbers with their exponents, an unloading
        /// modulus number, a failure ratio, an atmospheric pressure, a Poisson's ratio and a
        /// reset-yield flag.
        /// </summary>
        double _duncanChang_ModulusNumber;
        double _duncanChang_ModulusExp;
        double _duncanChang_UnloadingModulusNumber;
        double _duncanChang_FailureRatio;
        double _duncanChang_AtmosphericPressure;
        double _duncanChang_PoissonsRatio;
        double _duncanChang_BulkModulusNumber;
        double _duncanChang_BulkModulusExp;
        bool _duncanChang_ResetYield;

        /// <summary>
        /// NonLinear values: only a residual modulus, a Poisson's ratio and a reset-yield flag.
        /// </summary>
        double _nonLinear_YoungsModulusResidual;
        double _nonLinear_PoissonsRatio;
        bool _nonLinear_ResetYield;

        /// <summary>
        /// Formula1 values, listed in the region titled Nalbantoglu together with Formula2 and
        /// Formula3.
        /// </summary>
        double _formula1_InitialE;
        double _formula1_Alpha;
        double _formula1_Pref;

        /// <summary>
        /// Formula2 values. These repeat the three Formula1 names and add a, b and m. Each set is
        /// stored separately, so a Formula1 value never changes the matching Formula2 value.
        /// </summary>
        double _formula2_InitialE;
        double _formula2_Alpha;
        double _formula2_Pref;
        double _formula2_a;
        double _formula2_b;
        double _formula2_m;

        /// <summary>
        /// Formula3 values. _formula3_TaoY is labelled Tao YFactor.
        /// </summary>
        double _formula3_a;
        double _formula3_r;
        double _formula3_TaoY;
        double _formula3_GMax;

        /// <summary>
        /// Datum-dependent values. The field names use datumdependent in lower case, while the
        /// properties and XML keys use DatumDependent.
        /// </summary>
        double _datumdependent_YoungsModulus;
        double _datumdependent_PoissonsRatio;
        double _datumdependent_YoungsModulusResidual;

        /// <summary>
        /// Phreatic condition object. Every constructor and restoreDefault leave it non-null, and
        /// its setter cannot store null, so fromXML and fromOtherProject call into it without a
        /// check.
        /// </summary>
        PhreaticCondition _phreaticCondition;

        /// <summary>
        /// Groundwater values. The properties are named GW_ with their own capitalization, for
        /// example GW_WCSat for _gw_wcSat. Each setter tests with != rather than Equals.
        /// </summary>
        double _gw_permeability;
        double _gw_wcSat;
        double _gw_wcRes;
        double _gw_mv;
        double _gw_k2k1Ratio;
        double _gw_k3k1Ratio;
        double _gw_k1Angle;
        /// <summary>
        /// The groundwater flags start false. Nothing in this class reads them to ignore
        /// GW_AirEntryPressure or GW_VanGnuM; those values are stored, copied and saved whatever
        /// the flag is.
        /// </summary>
        bool _gw_useAirEntryPressure;
        double _gw_airEntryPressure;
        /// <summary>
        /// Values labelled GWBrooksCorey in the display names.
        /// </summary>
        double _gw_poreSizeIndex;
        double _gw_bubblingPressure;
        /// <summary>
        /// Values labelled GWFredXing; the names are used as they stand.
        /// </summary>
        double _gw_fredXingA;
        double _gw_fredXingB;
        double _gw_fredXingC;
        /// <summary>
        /// Values labelled GWGardner.
        /// </summary>
        double _gw_gardnerA;
        double _gw_gardnerN;
        /// <summary>
        /// Values labelled GWVanGnu. _gw_useCustomM sits between the n and m values it goes with.
        /// </summary>
        double _gw_vanGnuAlpha;
        double _gw_vanGnuN;
        bool _gw_useCustomM;
        double _gw_vanGnuM;
        #endregion

        #region Public properties
        /// <summary>
        /// The setter compares with != on the enum and raises the MaterialBehaviorType event only
        /// on a real change. The value is saved under the key MaterialBehavior, which differs from
        /// the property name.
        /// </summary>
        [System.ComponentModel.DisplayName("Material Behavior")]
        public MaterialData.MaterialBehaviorTypes MaterialBehaviorType
        {
            get { return _materialBehaviorType; }
            set
            {
                if (_materialBehaviorType != value)
                {
                    _materialBehaviorType = value;
                    RaisePropertyChanged("MaterialBehaviorType");
                }
            }
        }
        
        #region Mohr-Coulomb

        /// <summary>
        /// Like the other double properties of the model groups, the setter tests with
        /// double.Equals, so assigning NaN over NaN counts as no change and raises nothing. The
        /// event string matches the property name, and so does the XML key.
        /// </summary>
        [System.ComponentModel.DisplayName("MohrCoulomb : Tensile Strength (peak)")]
        public double MohrCoulomb_TensileStrength
        {
            get { return _mohrCoulomb_TensileStrength; }
            set
            {
                if (!value.Equals(_mohrCoulomb_TensileStrength))
                {
                    _mohrCoulomb_TensileStrength = value;
                    RaisePropertyChanged("MohrCoulomb_TensileStrength");
                }
            }
        }

        /// <summary>
        /// Peak friction angle. Its residual partner is MohrCoulomb_FrictionAngleResidual, and
        /// setting one never updates the other.
        /// </summary>
        [System.ComponentModel.DisplayName("MohrCoulomb : Friction Angle (peak)")]
        public double MohrCoulomb_FrictionAngle
        {
            get { return _mohrCoulomb_FrictionAngle; }
            set
            {
                if (!value.Equals(_mohrCoulomb_FrictionAngle))
                {
                    _mohrCoulomb_FrictionAngle = value;
                    RaisePropertyChanged("MohrCoulomb_FrictionAngle");
                }
            }
        }

        /// <summary>
        /// Peak cohesion, 1.0 by default. Listeners hear of a change only when this setter runs;
        /// bulk copies and XML loads change the field silently.
        /// </summary>
        [System.ComponentModel.DisplayName("MohrCoulomb : Cohesion (peak)")]
        public double MohrCoulomb_Cohesion
        {
            get { return _mohrCoulomb_Cohesion; }
            set
            {
                if (!value.Equals(_mohrCoulomb_Cohesion))
                {
                    _mohrCoulomb_Cohesion = value;
                    RaisePropertyChanged("MohrCoulomb_Cohesion");
                }
            }
        }

        /// <summary>
        /// Residual tensile strength. The label ends in (Res), while the property, the event and
        /// the XML key end in Residual.
        /// </summary>
        [System.ComponentModel.DisplayName("MohrCoulomb : Tensile Strength (Res)")]
        public double MohrCoulomb_TensileStrengthResidual
        {
            get { return _mohrCoulomb_TensileStrengthResidual; }
            set
            {
                if (!value.Equals(_mohrCoulomb_TensileStrengthResidual))
                {
                    _mohrCoulomb_TensileStrengthResidual = value;
                    RaisePropertyChanged("MohrCoulomb_TensileStrengthResidual");
                }
            }
        }

        /// <summary>
        /// Residual friction angle. Assigning the value already held leaves the field alone and
        /// raises no event.
        /// </summary>
        [System.ComponentModel.DisplayName("MohrCoulomb : Friction Angle (Res)")]
        public double MohrCoulomb_FrictionAngleResidual
        {
            get { return _mohrCoulomb_FrictionAngleResidual; }
            set
            {
                if (!value.Equals(_mohrCoulomb_FrictionAngleResidual))
                {
                    _mohrCoulomb_FrictionAngleResidual = value;
                    RaisePropertyChanged("MohrCoulomb_FrictionAngleResidual");
                }
            }
        }

        /// <summary>
        /// Residual cohesion, paired with MohrCoulomb_Cohesion. It is copied and saved under its
        /// own key, MohrCoulomb_CohesionResidual.
        /// </summary>
        [System.ComponentModel.DisplayName("MohrCoulomb : Cohesion (Res)")]
        public double MohrCoulomb_CohesionResidual
        {
            get { return _mohrCoulomb_CohesionResidual; }
            set
            {
                if (!value.Equals(_mohrCoulomb_CohesionResidual))
                {
                    _mohrCoulomb_CohesionResidual = value;
                    RaisePropertyChanged("MohrCoulomb_CohesionResidual");
                }
            }
        }

        /// <summary>
        /// The only dilation angle of the plain Mohr-Coulomb group; no residual dilation value
        /// exists here.
        /// </summary>
        [System.ComponentModel.DisplayName("MohrCoulomb : Dilation Angle")]
        public double MohrCoulomb_DilationAngle
        {
            get { return _mohrCoulomb_DilationAngle; }
            set
            {
                if (!value.Equals(_mohrCoulomb_DilationAngle))
                {
                    _mohrCoulomb_DilationAngle = value;
                    RaisePropertyChanged("MohrCoulomb_DilationAngle");
                }
            }
        }

        /// <summary>
        /// For a bool, value.Equals is plain equality. The flag is false after restoreDefault and
        /// is saved as a bool under MohrCoulomb_ResetYield.
        /// </summary>
        [System.ComponentModel.DisplayName("MohrCoulomb : Reset Yield")]
        public bool MohrCoulomb_ResetYield
        {
            get { return _mohrCoulomb_ResetYield; }
            set
            {
                if (!value.Equals(_mohrCoulomb_ResetYield))
                {
                    _mohrCoulomb_ResetYield = value;
                    RaisePropertyChanged("MohrCoulomb_ResetYield");
                }
            }
        }

        /// <summary>
        /// Labelled Phi B. If the property is renamed, the event string and the key
        /// MohrCoulomb_UnsaturatedPhiB in both serializer methods must change together.
        /// </summary>
        [System.ComponentModel.DisplayName("MohrCoulomb : Phi B")]
        public double MohrCoulomb_UnsaturatedPhiB
        {
            get { return _mohrCoulomb_UnsaturatedPhiB; }
            set
            {
                if (!value.Equals(_mohrCoulomb_UnsaturatedPhiB))
                {
                    _mohrCoulomb_UnsaturatedPhiB = value;
                    RaisePropertyChanged("MohrCoulomb_UnsaturatedPhiB");
                }
            }
        }

        /// <summary>
        /// Labelled Air Entry. It is a different field from GW_AirEntryPressure, and no method
        /// keeps the two equal.
        /// </summary>
        [System.ComponentModel.DisplayName("MohrCoulomb : Air Entry")]
        public double MohrCoulomb_UnsaturatedAirEntry
        {
            get { return _mohrCoulomb_UnsaturatedAirEntry; }
            set
            {
                if (!value.Equals(_mohrCoulomb_UnsaturatedAirEntry))
                {
                    _mohrCoulomb_UnsaturatedAirEntry = value;
                    RaisePropertyChanged("MohrCoulomb_UnsaturatedAirEntry");
                }
            }
        }

        #endregion

        #region Hoek-Brown

        /// <summary>
        /// Hoek-Brown intact compressive strength: one value with no residual counterpart. It is
        /// independent of GenHoekBrown_IntactCompressiveStrength.
        /// </summary>
        [System.ComponentModel.DisplayName("HoekBrown : Intact Comp. Strength")]
        public double HoekBrown_IntactCompressiveStrength
        {
            get { return _hoekBrown_IntactCompressiveStrength; }
            set
            {
                if (!value.Equals(_hoekBrown_IntactCompressiveStrength))
                {
                    _hoekBrown_IntactCompressiveStrength = value;
                    RaisePropertyChanged("HoekBrown_IntactCompressiveStrength");
                }
            }
        }

        /// <summary>
        /// Peak mb. Its residual partner is HoekBrown_mbParameterResidual, saved under its own key.
        /// </summary>
        [System.ComponentModel.DisplayName("HoekBrown : mb Parameter (peak)")]
        public double HoekBrown_mbParameterPeak
        {
            get { return _hoekBrown_mbParameterPeak; }
            set
            {
                if (!value.Equals(_hoekBrown_mbParameterPeak))
                {
                    _hoekBrown_mbParameterPeak = value;
                    RaisePropertyChanged("HoekBrown_mbParameterPeak");
                }
            }
        }

        /// <summary>
        /// Peak s, 1.0 after restoreDefault like every other double here.
        /// </summary>
        [System.ComponentModel.DisplayName("HoekBrown : s Parameter (peak)")]
        public double HoekBrown_sParameterPeak
        {
            get { return _hoekBrown_sParameterPeak; }
            set
            {
                if (!value.Equals(_hoekBrown_sParameterPeak))
                {
                    _hoekBrown_sParameterPeak = value;
                    RaisePropertyChanged("HoekBrown_sParameterPeak");
                }
            }
        }

        /// <summary>
        /// The single Hoek-Brown dilation parameter, which serves both peak and residual sets.
        /// </summary>
        [System.ComponentModel.DisplayName("HoekBrown : Dilation Parameter")]
        public double HoekBrown_DilationParameter
        {
            get { return _hoekBrown_DilationParameter; }
            set
            {
                if (!value.Equals(_hoekBrown_DilationParameter))
                {
                    _hoekBrown_DilationParameter = value;
                    RaisePropertyChanged("HoekBrown_DilationParameter");
                }
            }
        }

        /// <summary>
        /// Residual mb. Its value is copied by CopyFrom and fromOtherProject along with the peak
        /// mb.
        /// </summary>
        [System.ComponentModel.DisplayName("HoekBrown : mb Parameter (Res)")]
        public double HoekBrown_mbParameterResidual
        {
            get { return _hoekBrown_mbParameterResidual; }
            set
            {
                if (!value.Equals(_hoekBrown_mbParameterResidual))
                {
                    _hoekBrown_mbParameterResidual = value;
                    RaisePropertyChanged("HoekBrown_mbParameterResidual");
                }
            }
        }

        /// <summary>
        /// Residual s, the last Hoek-Brown value. Its key is HoekBrown_sParameterResidual.
        /// </summary>
        [System.ComponentModel.DisplayName("HoekBrown : s Parameter (Res)")]
        public double HoekBrown_sParameterResidual
        {
            get { return _hoekBrown_sParameterResidual; }
            set
            {
                if (!value.Equals(_hoekBrown_sParameterResidual))
                {
                    _hoekBrown_sParameterResidual = value;
                    RaisePropertyChanged("HoekBrown_sParameterResidual");
                }
            }
        }

        #endregion

        #region Drucker-Prager

        /// <summary>
        /// Peak tensile strength. The label says (peak) but the property name has no Peak suffix,
        /// unlike the q and k properties beside it.
        /// </summary>
        [System.ComponentModel.DisplayName("DruckerPrager : Tensile Strength (peak)")]
        public double DruckerPrager_TensileStrength
        {
            get { return _druckerPrager_TensileStrength; }
            set
            {
                if (!value.Equals(_druckerPrager_TensileStrength))
                {
                    _druckerPrager_TensileStrength = value;
                    RaisePropertyChanged("DruckerPrager_TensileStrength");
                }
            }
        }

        /// <summary>
        /// Peak q. The event string and the XML key both read DruckerPrager_qParameterPeak.
        /// </summary>
        [System.ComponentModel.DisplayName("DruckerPrager : q Parameter (peak)")]
        public double DruckerPrager_qParameterPeak
        {
            get { return _druckerPrager_qParameterPeak; }
            set
            {
                if (!value.Equals(_druckerPrager_qParameterPeak))
                {
                    _druckerPrager_qParameterPeak = value;
                    RaisePropertyChanged("DruckerPrager_qParameterPeak");
                }
            }
        }

        /// <summary>
        /// Peak k, with a lower-case k in the property name and key.
        /// </summary>
        [System.ComponentModel.DisplayName("DruckerPrager : k Parameter (peak)")]
        public double DruckerPrager_kParameterPeak
        {
            get { return _druckerPrager_kParameterPeak; }
            set
            {
                if (!value.Equals(_druckerPrager_kParameterPeak))
                {
                    _druckerPrager_kParameterPeak = value;
                    RaisePropertyChanged("DruckerPrager_kParameterPeak");
                }
            }
        }

        /// <summary>
        /// Residual tensile strength, paired with DruckerPrager_TensileStrength.
        /// </summary>
        [System.ComponentModel.DisplayName("DruckerPrager : Tensile Strength (Res)")]
        public double DruckerPrager_TensileStrengthResidual
        {
            get { return _druckerPrager_TensileStrengthResidual; }
            set
            {
                if (!value.Equals(_druckerPrager_TensileStrengthResidual))
                {
                    _druckerPrager_TensileStrengthResidual = value;
                    RaisePropertyChanged("DruckerPrager_TensileStrengthResidual");
                }
            }
        }

        /// <summary>
        /// Residual q. It is set independently of the peak q.
        /// </summary>
        [System.ComponentModel.DisplayName("DruckerPrager : q Parameter (Res)")]
        public double DruckerPrager_qParameterResidual
        {
            get { return _druckerPrager_qParameterResidual; }
            set
            {
                if (!value.Equals(_druckerPrager_qParameterResidual))
                {
                    _druckerPrager_qParameterResidual = value;
                    RaisePropertyChanged("DruckerPrager_qParameterResidual");
                }
            }
        }

        /// <summary>
        /// Residual k. Its residual counterpart above is the peak k.
        /// </summary>
        [System.ComponentModel.DisplayName("DruckerPrager : k Parameter (Res)")]
        public double DruckerPrager_kParameterResidual
        {
            get { return _druckerPrager_kParameterResidual; }
            set
            {
                if (!value.Equals(_druckerPrager_kParameterResidual))
                {
                    _druckerPrager_kParameterResidual = value;
                    RaisePropertyChanged("DruckerPrager_kParameterResidual");
                }
            }
        }

        /// <summary>
        /// The only Drucker-Prager dilation parameter, with no peak or residual split.
        /// </summary>
        [System.ComponentModel.DisplayName("DruckerPrager : Dilation Parameter")]
        public double DruckerPrager_DilationParameter
        {
            get { return _druckerPrager_DilationParameter; }
            set
            {
                if (!value.Equals(_druckerPrager_DilationParameter))
                {
                    _druckerPrager_DilationParameter = value;
                    RaisePropertyChanged("DruckerPrager_DilationParameter");
                }
            }
        }

        #endregion

        #region Gen Hoek-Brown

        /// <summary>
        /// Intact strength for the generalized group. It is stored apart from
        /// HoekBrown_IntactCompressiveStrength, so editing one leaves the other as it was.
        /// </summary>
        [System.ComponentModel.DisplayName("GenHoekBrown : Intact Comp. Strength")]
        public double GenHoekBrown_IntactCompressiveStrength
        {
            get { return _genHoekBrown_IntactCompressiveStrength; }
            set
            {
                if (!value.Equals(_genHoekBrown_IntactCompressiveStrength))
                {
                    _genHoekBrown_IntactCompressiveStrength = value;
                    RaisePropertyChanged("GenHoekBrown_IntactCompressiveStrength");
                }
            }
        }

        /// <summary>
        /// Peak mb of the generalized group. Its key starts with GenHoekBrown, which keeps it
        /// distinct from HoekBrown_mbParameterPeak in the XML.
        /// </summary>
        [System.ComponentModel.DisplayName("GenHoekBrown : mb Parameter (peak)")]
        public double GenHoekBrown_mbParameterPeak
        {
            get { return _genHoekBrown_mbParameterPeak; }
            set
            {
                if (!value.Equals(_genHoekBrown_mbParameterPeak))
                {
                    _genHoekBrown_mbParameterPeak = value;
                    RaisePropertyChanged("GenHoekBrown_mbParameterPeak");
                }
            }
        }

        /// <summary>
        /// Peak a, a parameter present only in the generalized group.
        /// </summary>
        [System.ComponentModel.DisplayName("GenHoekBrown : a Parameter (peak)")]
        public double GenHoekBrown_aParameterPeak
        {
            get { return _genHoekBrown_aParameterPeak; }
            set
            {
                if (!value.Equals(_genHoekBrown_aParameterPeak))
                {
                    _genHoekBrown_aParameterPeak = value;
                    RaisePropertyChanged("GenHoekBrown_aParameterPeak");
                }
            }
        }

        /// <summary>
        /// Peak s of the generalized group.
        /// </summary>
        [System.ComponentModel.DisplayName("GenHoekBrown : s Parameter (peak)")]
        public double GenHoekBrown_sParameterPeak
        {
            get { return _genHoekBrown_sParameterPeak; }
            set
            {
                if (!value.Equals(_genHoekBrown_sParameterPeak))
                {
                    _genHoekBrown_sParameterPeak = value;
                    RaisePropertyChanged("GenHoekBrown_sParameterPeak");
                }
            }
        }

        /// <summary>
        /// The single dilation parameter of the generalized group.
        /// </summary>
        [System.ComponentModel.DisplayName("GenHoekBrown : Dilation Parameter")]
        public double GenHoekBrown_DilationParameter
        {
            get { return _genHoekBrown_DilationParameter; }
            set
            {
                if (!value.Equals(_genHoekBrown_DilationParameter))
                {
                    _genHoekBrown_DilationParameter = value;
                    RaisePropertyChanged("GenHoekBrown_DilationParameter");
                }
            }
        }

        /// <summary>
        /// Residual mb of the generalized group.
        /// </summary>
        [System.ComponentModel.DisplayName("GenHoekBrown : mb Parameter (Res)")]
        public double GenHoekBrown_mbParameterResidual
        {
            get { return _genHoekBrown_mbParameterResidual; }
            set
            {
                if (!value.Equals(_genHoekBrown_mbParameterResidual))
                {
                    _genHoekBrown_mbParameterResidual = value;
                    RaisePropertyChanged("GenHoekBrown_mbParameterResidual");
                }
            }
        }

        /// <summary>
        /// Residual a, the residual partner of GenHoekBrown_aParameterPeak.
        /// </summary>
        [System.ComponentModel.DisplayName("GenHoekBrown : a Parameter (Res)")]
        public double GenHoekBrown_aParameterResidual
        {
            get { return _genHoekBrown_aParameterResidual; }
            set
            {
                if (!value.Equals(_genHoekBrown_aParameterResidual))
                {
                    _genHoekBrown_aParameterResidual = value;
                    RaisePropertyChanged("GenHoekBrown_aParameterResidual");
                }
            }
        }

        /// <summary>
        /// Residual s, the last field of the generalized group in every copy and serializer method.
        /// </summary>
        [System.ComponentModel.DisplayName("GenHoekBrown : s Parameter (Res)")]        
        public double GenHoekBrown_sParameterResidual
        {
            get { return _genHoekBrown_sParameterResidual; }
            set
            {
                if (!value.Equals(_genHoekBrown_sParameterResidual))
                {
                    _genHoekBrown_sParameterResidual = value;
                    RaisePropertyChanged("GenHoekBrown_sParameterResidual");
                }
            }
        }

        #endregion
        #region Cam-Clay

        /// <summary>
        /// Slope of the critical state line, one of seven Cam-Clay values, none of which has a
        /// residual form.
        /// </summary>
        [System.ComponentModel.DisplayName("CamClay : Critical State Line Slope")]
        public double CamClay_CriticalStateLineSlope
        {
            get { return _camClay_CriticalStateLineSlope; }
            set
            {
                if (!value.Equals(_camClay_CriticalStateLineSlope))
                {
                    _camClay_CriticalStateLineSlope = value;
                    RaisePropertyChanged("CamClay_CriticalStateLineSlope");
                }
            }
        }

        /// <summary>
        /// Cam-Clay Lambda. Its event string and key are CamClay_Lambda.
        /// </summary>
        [System.ComponentModel.DisplayName("CamClay : Lambda")]
        public double CamClay_Lambda
        {
            get { return _camClay_Lambda; }
            set
            {
                if (!value.Equals(_camClay_Lambda))
                {
                    _camClay_Lambda = value;
                    RaisePropertyChanged("CamClay_Lambda");
                }
            }
        }

        /// <summary>
        /// Cam-Clay Kappa, 1.0 after restoreDefault.
        /// </summary>
        [System.ComponentModel.DisplayName("CamClay : Kappa")]
        public double CamClay_Kappa
        {
            get { return _camClay_Kappa; }
            set
            {
                if (!value.Equals(_camClay_Kappa))
                {
                    _camClay_Kappa = value;
                    RaisePropertyChanged("CamClay_Kappa");
                }
            }
        }

        /// <summary>
        /// Cam-Clay Gamma, set independently of N and Lambda.
        /// </summary>
        [System.ComponentModel.DisplayName("CamClay : Gamma")]
        public double CamClay_Gamma
        {
            get { return _camClay_Gamma; }
            set
            {
                if (!value.Equals(_camClay_Gamma))
                {
                    _camClay_Gamma = value;
                    RaisePropertyChanged("CamClay_Gamma");
                }
            }
        }

        /// <summary>
        /// Cam-Clay N. The single-letter name is kept as it stands in the property, the event and
        /// the key.
        /// </summary>
        [System.ComponentModel.DisplayName("CamClay : N")]
        public double CamClay_N
        {
            get { return _camClay_N; }
            set
            {
                if (!value.Equals(_camClay_N))
                {
                    _camClay_N = value;
                    RaisePropertyChanged("CamClay_N");
                }
            }
        }

        /// <summary>
        /// Cam-Clay OCR, saved under CamClay_OCR.
        /// </summary>
        [System.ComponentModel.DisplayName("CamClay : OCR")]
        public double CamClay_OCR
        {
            get { return _camClay_OCR; }
            set
            {
                if (!value.Equals(_camClay_OCR))
                {
                    _camClay_OCR = value;
                    RaisePropertyChanged("CamClay_OCR");
                }
            }
        }

        /// <summary>
        /// Cam-Clay Po, the last Cam-Clay field in each copy and serializer method.
        /// </summary>
        [System.ComponentModel.DisplayName("CamClay : Po")]
        public double CamClay_Po
        {
            get { return _camClay_Po; }
            set
            {
                if (!value.Equals(_camClay_Po))
                {
                    _camClay_Po = value;
                    RaisePropertyChanged("CamClay_Po");
                }
            }
        }

        #endregion
        #region Mohr-Coulomb With Cap

        /// <summary>
        /// Tensile strength of the cap variant. It is a separate field from
        /// MohrCoulomb_TensileStrength.
        /// </summary>
        [System.ComponentModel.DisplayName("MohrCoulombWithCap : Tensile Strength (peak)")]
        public double MohrCoulombWithCap_TensileStrength
        {
            get { return _mohrCoulombWithCap_TensileStrength; }
            set
            {
                if (!value.Equals(_mohrCoulombWithCap_TensileStrength))
                {
                    _mohrCoulombWithCap_TensileStrength = value;
                    RaisePropertyChanged("MohrCoulombWithCap_TensileStrength");
                }
            }
        }
        /// <summary>
        /// Friction angle of the cap variant. This group keeps no residual values.
        /// </summary>
        [System.ComponentModel.DisplayName("MohrCoulombWithCap : Friction Angle (peak)")]
        public double MohrCoulombWithCap_FrictionAngle
        {
            get { return _mohrCoulombWithCap_FrictionAngle; }
            set
            {
                if (!value.Equals(_mohrCoulombWithCap_FrictionAngle))
                {
                    _mohrCoulombWithCap_FrictionAngle = value;
                    RaisePropertyChanged("MohrCoulombWithCap_FrictionAngle");
                }
            }
        }
        /// <summary>
        /// Cohesion of the cap variant, saved under MohrCoulombWithCap_Cohesion.
        /// </summary>
        [System.ComponentModel.DisplayName("MohrCoulombWithCap : Cohesion (peak)")]
        public double MohrCoulombWithCap_Cohesion
        {
            get { return _mohrCoulombWithCap_Cohesion; }
            set
            {
                if (!value.Equals(_mohrCoulombWithCap_Cohesion))
                {
                    _mohrCoulombWithCap_Cohesion = value;
                    RaisePropertyChanged("MohrCoulombWithCap_Cohesion");
                }
            }
        }

        /// <summary>
        /// Dilation angle of the cap variant.
        /// </summary>
        [System.ComponentModel.DisplayName("MohrCoulombWithCap : Dilation Angle")]
        public double MohrCoulombWithCap_DilationAngle
        {
            get { return _mohrCoulombWithCap_DilationAngle; }
            set
            {
                if (!value.Equals(_mohrCoulombWithCap_DilationAngle))
                {
                    _mohrCoulombWithCap_DilationAngle = value;
                    RaisePropertyChanged("MohrCoulombWithCap_DilationAngle");
                }
            }
        }

        #endregion
        #region Softening Hardening Model

        /// <summary>
        /// Tensile strength of the softening-hardening group. The label says (peak), but no
        /// residual partner exists.
        /// </summary>
        [System.ComponentModel.DisplayName("SofteningHardeningModel : Tensile Strength (peak)")]
        public double SofteningHardeningModel_TensileStrength
        {
            get { return _softeningHardeningModel_TensileStrength; }
            set
            {
                if (!value.Equals(_softeningHardeningModel_TensileStrength))
                {
                    _softeningHardeningModel_TensileStrength = value;
                    RaisePropertyChanged("SofteningHardeningModel_TensileStrength");
                }
            }
        }

        /// <summary>
        /// Friction angle of the softening-hardening group.
        /// </summary>
        [System.ComponentModel.DisplayName("SofteningHardeningModel : Friction Angle (peak)")]
        public double SofteningHardeningModel_FrictionAngle
        {
            get { return _softeningHardeningModel_FrictionAngle; }
            set
            {
                if (!value.Equals(_softeningHardeningModel_FrictionAngle))
                {
                    _softeningHardeningModel_FrictionAngle = value;
                    RaisePropertyChanged("SofteningHardeningModel_FrictionAngle");
                }
            }
        }

        /// <summary>
        /// Cohesion of the softening-hardening group.
        /// </summary>
        [System.ComponentModel.DisplayName("SofteningHardeningModel : Cohesion (peak)")]
        public double SofteningHardeningModel_Cohesion
        {
            get { return _softeningHardeningModel_Cohesion; }
            set
            {
                if (!value.Equals(_softeningHardeningModel_Cohesion))
                {
                    _softeningHardeningModel_Cohesion = value;
                    RaisePropertyChanged("SofteningHardeningModel_Cohesion");
                }
            }
        }

        /// <summary>
        /// Dilation angle of the softening-hardening group.
        /// </summary>
        [System.ComponentModel.DisplayName("SofteningHardeningModel : Dilation Angle")]
        public double SofteningHardeningModel_DilationAngle
        {
            get { return _softeningHardeningModel_DilationAngle; }
            set
            {
                if (!value.Equals(_softeningHardeningModel_DilationAngle))
                {
                    _softeningHardeningModel_DilationAngle = value;
                    RaisePropertyChanged("SofteningHardeningModel_DilationAngle");
                }
            }
        }

        /// <summary>
        /// The fifth softening-hardening value. It appears in no other group.
        /// </summary>
        [System.ComponentModel.DisplayName("SofteningHardeningModel : Hardening Property")]
        public double SofteningHardeningModel_HardeningProperty
        {
            get { return _softeningHardeningModel_HardeningProperty; }
            set
            {
                if (!value.Equals(_softeningHardeningModel_HardeningProperty))
                {
                    _softeningHardeningModel_HardeningProperty = value;
                    RaisePropertyChanged("SofteningHardeningModel_HardeningProperty");
                }
            }
        }

        #endregion
        #region Barton Bandis

        /// <summary>
        /// Barton Bandis friction angle, independent of the friction angles of the other groups.
        /// </summary>
        [System.ComponentModel.DisplayName("BartonBandis : Friction Angle")]
        public double BartonBandis_FrictionAngle
        {
            get { return _bartonBandis_FrictionAngle; }
            set
            {
                if (!value.Equals(_bartonBandis_FrictionAngle))
                {
                    _bartonBandis_FrictionAngle = value;
                    RaisePropertyChanged("BartonBandis_FrictionAngle");
                }
            }
        }

        /// <summary>
        /// JCS, used by its name as it stands. The key is BartonBandis_JCS.
        /// </summary>
        [System.ComponentModel.DisplayName("BartonBandis : JCS")]
        public double BartonBandis_JCS
        {
            get { return _bartonBandis_JCS; }
            set
            {
                if (!value.Equals(_bartonBandis_JCS))
                {
                    _bartonBandis_JCS = value;
                    RaisePropertyChanged("BartonBandis_JCS");
                }
            }
        }

        /// <summary>
        /// JRC, used by its name as it stands. The key is BartonBandis_JRC.
        /// </summary>
        [System.ComponentModel.DisplayName("BartonBandis : JRC")]
        public double BartonBandis_JRC
        {
            get { return _bartonBandis_JRC; }
            set
            {
                if (!value.Equals(_bartonBandis_JRC))
                {
                    _bartonBandis_JRC = value;
                    RaisePropertyChanged("BartonBandis_JRC");
                }
            }
        }

        /// <summary>
        /// The label runs DilationAngle together without a space, while the property and the key
        /// match the field.
        /// </summary>
        [System.ComponentModel.DisplayName("BartonBandis : DilationAngle")]
        public double BartonBandis_DilationAngle
        {
            get { return _bartonBandis_DilationAngle; }
            set
            {
                if (!value.Equals(_bartonBandis_DilationAngle))
                {
                    _bartonBandis_DilationAngle = value;
                    RaisePropertyChanged("BartonBandis_DilationAngle");
                }
            }
        }
        #endregion
        #region Hyperbolic
        /// <summary>
        /// Peak adhesion of the hyperbolic group, paired with Hyperbolic_AdhesionResidual.
        /// </summary>
        [System.ComponentModel.DisplayName("Hyperbolic : AdhesionPeak")]
        public double Hyperbolic_AdhesionPeak
        {
            get { return _hyperbolic_AdhesionPeak; }
            set
            {
                if (!value.Equals(_hyperbolic_AdhesionPeak))
                {
                    _hyperbolic_AdhesionPeak = value;
                    RaisePropertyChanged("Hyperbolic_AdhesionPeak");
                }
            }
        }

        /// <summary>
        /// Residual adhesion. It is written under Hyperbolic_AdhesionResidual and read back under
        /// the same key.
        /// </summary>
        [System.ComponentModel.DisplayName("Hyperbolic : AdhesionResidual")]
        public double Hyperbolic_AdhesionResidual
        {
            get { return _hyperbolic_AdhesionResidual; }
            set
            {
                if (!value.Equals(_hyperbolic_AdhesionResidual))
                {
                    _hyperbolic_AdhesionResidual = value;
                    RaisePropertyChanged("Hyperbolic_AdhesionResidual");
                }
            }
        }

        /// <summary>
        /// Peak friction angle of the hyperbolic group.
        /// </summary>
        [System.ComponentModel.DisplayName("Hyperbolic : FrictionAnglePeak")]
        public double Hyperbolic_FrictionAnglePeak
        {
            get { return _hyperbolic_FrictionAnglePeak; }
            set
            {
                if (!value.Equals(_hyperbolic_FrictionAnglePeak))
                {
                    _hyperbolic_FrictionAnglePeak = value;
                    RaisePropertyChanged("Hyperbolic_FrictionAnglePeak");
                }
            }
        }

        /// <summary>
        /// Residual friction angle of the hyperbolic group.
        /// </summary>
        [System.ComponentModel.DisplayName("Hyperbolic : FrictionAngleResidual")]
        public double Hyperbolic_FrictionAngleResidual
        {
            get { return _hyperbolic_FrictionAngleResidual; }
            set
            {
                if (!value.Equals(_hyperbolic_FrictionAngleResidual))
                {
                    _hyperbolic_FrictionAngleResidual = value;
                    RaisePropertyChanged("Hyperbolic_FrictionAngleResidual");
                }
            }
        }

        /// <summary>
        /// The property is a ratio, but its XML key is Hyperbolic_DilationAngle in both fromXML and
        /// toXML. A rename of the key must change both, or values saved under the old key would not
        /// be read.
        /// </summary>
        [System.ComponentModel.DisplayName("Hyperbolic : DilationRatio")]
        public double Hyperbolic_DilationRatio
        {
            get { return _hyperbolic_DilationRatio; }
            set
            {
                if (!value.Equals(_hyperbolic_DilationRatio))
                {
                    _hyperbolic_DilationRatio = value;
                    RaisePropertyChanged("Hyperbolic_DilationRatio");
                }
            }
        }
        #endregion
        #region Isotropic
        /// <summary>
        /// Isotropic modulus, paired with its residual value below.
        /// </summary>
        [System.ComponentModel.DisplayName("Isotropic : Young's Modulus")]
        public double Isotropic_YoungsModulus
        {
            get { return _isotropic_YoungsModulus; }
            set
            {
                if (!value.Equals(_isotropic_YoungsModulus))
                {
                    _isotropic_YoungsModulus = value;
                    RaisePropertyChanged("Isotropic_YoungsModulus");
                }
            }
        }

        /// <summary>
        /// Isotropic Poisson's ratio. It is separate from the Poisson's ratios of the NonLinear,
        /// DuncanChang and DatumDependent groups.
        /// </summary>
        [System.ComponentModel.DisplayName("Isotropic : Poisson's Ratio")]
        public double Isotropic_PoissonsRatio
        {
            get { return _isotropic_PoissonsRatio; }
            set
            {
                if (!value.Equals(_isotropic_PoissonsRatio))
                {
                    _isotropic_PoissonsRatio = value;
                    RaisePropertyChanged("Isotropic_PoissonsRatio");
                }
            }
        }
        /// <summary>
        /// Residual isotropic modulus, saved under Isotropic_YoungsModulusResidual.
        /// </summary>
        [System.ComponentModel.DisplayName("Isotropic : Young's Modulus (Res)")]
        public double Isotropic_YoungsModulusResidual
        {
            get { return _isotropic_YoungsModulusResidual; }
            set
            {
                if (!value.Equals(_isotropic_YoungsModulusResidual))
                {
                    _isotropic_YoungsModulusResidual = value;
                    RaisePropertyChanged("Isotropic_YoungsModulusResidual");
                }
            }
        }
        #endregion
        #region Transverse

        /// <summary>
        /// The single transverse shear modulus, labelled G12 although the property name carries no
        /// index.
        /// </summary>
        [System.ComponentModel.DisplayName("Transverse : Shear Modulus G12")]
        public double Transverse_ShearModulus
        {
            get { return _transverse_ShearModulus; }
            set
            {
                if (!value.Equals(_transverse_ShearModulus))
                {
                    _transverse_ShearModulus = value;
                    RaisePropertyChanged("Transverse_ShearModulus");
                }
            }
        }

        /// <summary>
        /// The angle labelled x to E1. Its key is Transverse_Angle.
        /// </summary>
        [System.ComponentModel.DisplayName("Transverse : Angle x to E1")]
        public double Transverse_Angle
        {
            get { return _transverse_Angle; }
            set
            {
                if (!value.Equals(_transverse_Angle))
                {
                    _transverse_Angle = value;
                    RaisePropertyChanged("Transverse_Angle");
                }
            }
        }

        /// <summary>
        /// Labelled E1 = E3. One field holds both, which is why the property is named E1Ez.
        /// </summary>
        [System.ComponentModel.DisplayName("Transverse : E1 = E3")]
        public double Transverse_E1Ez
        {
            get { return _transverse_E1Ez; }
            set
            {
                if (!value.Equals(_transverse_E1Ez))
                {
                    _transverse_E1Ez = value;
                    RaisePropertyChanged("Transverse_E1Ez");
                }
            }
        }

        /// <summary>
        /// Transverse E2, stored apart from the shared E1 and E3 value.
        /// </summary>
        [System.ComponentModel.DisplayName("Transverse : E2")]
        public double Transverse_E2
        {
            get { return _transverse_E2; }
            set
            {
                if (!value.Equals(_transverse_E2))
                {
                    _transverse_E2 = value;
                    RaisePropertyChanged("Transverse_E2");
                }
            }
        }

        /// <summary>
        /// Transverse v12.
        /// </summary>
        [System.ComponentModel.DisplayName("Transverse : v12")]
        public double Transverse_v12
        {
            get { return _transverse_v12; }
            set
            {
                if (!value.Equals(_transverse_v12))
                {
                    _transverse_v12 = value;
                    RaisePropertyChanged("Transverse_v12");
                }
            }
        }
        /// <summary>
        /// Labelled v=v13, while the property and the key use v1z.
        /// </summary>
        [System.ComponentModel.DisplayName("Transverse : v=v13")]
        public double Transverse_v1z
        {
            get { return _transverse_v1z; }
            set
            {
                if (!value.Equals(_transverse_v1z))
                {
                    _transverse_v1z = value;
                    RaisePropertyChanged("Transverse_v1z");
                }
            }
        }
        /// <summary>
        /// Reset-yield flag of the Transverse group, false by default and saved under
        /// Transverse_ResetYield.
        /// </summary>
        [System.ComponentModel.DisplayName("Transverse : Reset Yield")]
        public bool Transverse_ResetYield
        {
            get { return _transverse_ResetYield; }
            set
            {
                if (!value.Equals(_transverse_ResetYield))
                {
                    _transverse_ResetYield = value;
                    RaisePropertyChanged("Transverse_ResetYield");
                }
            }
        }

        #endregion
        #region Orthotropic

        /// <summary>
        /// Backed by _orthotropic_ShearModulusG12, but the event and the XML key use the property
        /// name Orthotropic_ShearModulus12, without the G.
        /// </summary>
        [System.ComponentModel.DisplayName("Orthotropic : Shear Modulus G12")]
        public double Orthotropic_ShearModulus12
        {
            get { return _orthotropic_ShearModulusG12; }
            set
            {
                if (!value.Equals(_orthotropic_ShearModulusG12))
                {
                    _orthotropic_ShearModulusG12 = value;
                    RaisePropertyChanged("Orthotropic_ShearModulus12");
                }
            }
        }
        /// <summary>
        /// Backed by _orthotropic_ShearModulusG13. Its key is Orthotropic_ShearModulus13.
        /// </summary>
        [System.ComponentModel.DisplayName("Orthotropic : Shear Modulus G13")]
        public double Orthotropic_ShearModulus13
        {
            get { return _orthotropic_ShearModulusG13; }
            set
            {
                if (!value.Equals(_orthotropic_ShearModulusG13))
                {
                    _orthotropic_ShearModulusG13 = value;
                    RaisePropertyChanged("Orthotropic_ShearModulus13");
                }
            }
        }
        /// <summary>
        /// Backed by _orthotropic_ShearModulusG23. Its key is Orthotropic_ShearModulus23.
        /// </summary>
        [System.ComponentModel.DisplayName("Orthotropic : Shear Modulus G23")]
        public double Orthotropic_ShearModulus23
        {
            get { return _orthotropic_ShearModulusG23; }
            set
            {
                if (!value.Equals(_orthotropic_ShearModulusG23))
                {
                    _orthotropic_ShearModulusG23 = value;
                    RaisePropertyChanged("Orthotropic_ShearModulus23");
                }
            }
        }

        /// <summary>
        /// Orthotropic angle, labelled x to E1 like the transverse angle but stored separately.
        /// </summary>
        [System.ComponentModel.DisplayName("Orthotropic : Angle x to E1")]
        public double Orthotropic_Angle
        {
            get { return _orthotropic_Angle; }
            set
            {
                if (!value.Equals(_orthotropic_Angle))
                {
                    _orthotropic_Angle = value;
                    RaisePropertyChanged("Orthotropic_Angle");
                }
            }
        }

        /// <summary>
        /// Orthotropic E1. Unlike the transverse group, E1 and E3 are separate fields here.
        /// </summary>
        [System.ComponentModel.DisplayName("Orthotropic : E1")]
        public double Orthotropic_E1
        {
            get { return _orthotropic_E1; }
            set
            {
                if (!value.Equals(_orthotropic_E1))
                {
                    _orthotropic_E1 = value;
                    RaisePropertyChanged("Orthotropic_E1");
                }
            }
        }

        /// <summary>
        /// Orthotropic E2.
        /// </summary>
        [System.ComponentModel.DisplayName("Orthotropic : E2")]
        public double Orthotropic_E2
        {
            get { return _orthotropic_E2; }
            set
            {
                if (!value.Equals(_orthotropic_E2))
                {
                    _orthotropic_E2 = value;
                    RaisePropertyChanged("Orthotropic_E2");
                }
            }
        }
        /// <summary>
        /// Labelled E3. The property, the event and the key use Ez.
        /// </summary>
        [System.ComponentModel.DisplayName("Orthotropic : E3")]
        public double Orthotropic_Ez
        {
            get { return _orthotropic_Ez; }
            set
            {
                if (!value.Equals(_orthotropic_Ez))
                {
                    _orthotropic_Ez = value;
                    RaisePropertyChanged("Orthotropic_Ez");
                }
            }
        }
        /// <summary>
        /// Orthotropic v12.
        /// </summary>
        [System.ComponentModel.DisplayName("Orthotropic : v12")]        
        public double Orthotropic_v12
        {
            get { return _orthotropic_v12; }
            set
            {
                if (!value.Equals(_orthotropic_v12))
                {
                    _orthotropic_v12 = value;
                    RaisePropertyChanged("Orthotropic_v12");
                }
            }
        }
        /// <summary>
        /// Labelled v13. The property and the key use v1z.
        /// </summary>
        [System.ComponentModel.DisplayName("Orthotropic : v13")]
        public double Orthotropic_v1z
        {
            get { return _orthotropic_v1z; }
            set
            {
                if (!value.Equals(_orthotropic_v1z))
                {
                    _orthotropic_v1z = value;
                    RaisePropertyChanged("Orthotropic_v1z");
                }
            }
        }
        /// <summary>
        /// Labelled v23. The property and the key use v2z.
        /// </summary>
        [System.ComponentModel.DisplayName("Orthotropic : v23")]
        public double Orthotropic_v2z
        {
            get { return _orthotropic_v2z; }
            set
            {
                if (!value.Equals(_orthotropic_v2z))
                {
                    _orthotropic_v2z = value;
                    RaisePropertyChanged("Orthotropic_v2z");
                }
            }
        }

        /// <summary>
        /// Reset-yield flag of the Orthotropic group.
        /// </summary>
        [System.ComponentModel.DisplayName("Orthotropic : Reset Yield")]
        public bool Orthotropic_ResetYield
        {
            get { return _orthotropic_ResetYield; }
            set
            {
                if (!value.Equals(_orthotropic_ResetYield))
                {
                    _orthotropic_ResetYield = value;
                    RaisePropertyChanged("Orthotropic_ResetYield");
                }
            }
        }

        #endregion
        #region Duncan Chang

        /// <summary>
        /// Duncan Chang modulus number, paired with the exponent below.
        /// </summary>
        [System.ComponentModel.DisplayName("DuncanChang : Modulus Number")]
        public double DuncanChang_ModulusNumber
        {
            get { return _duncanChang_ModulusNumber; }
            set
            {
                if (!value.Equals(_duncanChang_ModulusNumber))
                {
                    _duncanChang_ModulusNumber = value;
                    RaisePropertyChanged("DuncanChang_ModulusNumber");
                }
            }
        }
        /// <summary>
        /// Modulus exponent, labelled (n). The property and the key say ModulusExp.
        /// </summary>
        [System.ComponentModel.DisplayName("DuncanChang : Modulus exp (n)")]
        public double DuncanChang_ModulusExp
        {
            get { return _duncanChang_ModulusExp; }
            set
            {
                if (!value.Equals(_duncanChang_ModulusExp))
                {
                    _duncanChang_ModulusExp = value;
                    RaisePropertyChanged("DuncanChang_ModulusExp");
                }
            }
        }

        /// <summary>
        /// Unloading modulus number, a separate value from the loading modulus number.
        /// </summary>
        [System.ComponentModel.DisplayName("DuncanChang : Unloading Modulus Number")]
        public double DuncanChang_UnloadingModulusNumber
        {
            get { return _duncanChang_UnloadingModulusNumber; }
            set
            {
                if (!value.Equals(_duncanChang_UnloadingModulusNumber))
                {
                    _duncanChang_UnloadingModulusNumber = value;
                    RaisePropertyChanged("DuncanChang_UnloadingModulusNumber");
                }
            }
        }
        /// <summary>
        /// Duncan Chang failure ratio.
        /// </summary>
        [System.ComponentModel.DisplayName("DuncanChang : Failure Ratio")]
        public double DuncanChang_FailureRatio
        {
            get { return _duncanChang_FailureRatio; }
            set
            {
                if (!value.Equals(_duncanChang_FailureRatio))
                {
                    _duncanChang_FailureRatio = value;
                    RaisePropertyChanged("DuncanChang_FailureRatio");
                }
            }
        }
        /// <summary>
        /// Atmospheric pressure value of this group, 1.0 by default like the rest.
        /// </summary>
        [System.ComponentModel.DisplayName("DuncanChang : Atmospheric Pressure")]
        public double DuncanChang_AtmosphericPressure
        {
            get { return _duncanChang_AtmosphericPressure; }
            set
            {
                if (!value.Equals(_duncanChang_AtmosphericPressure))
                {
                    _duncanChang_AtmosphericPressure = value;
                    RaisePropertyChanged("DuncanChang_AtmosphericPressure");
                }
            }
        }
        /// <summary>
        /// Duncan Chang Poisson's ratio, independent of the other groups' ratios.
        /// </summary>
        [System.ComponentModel.DisplayName("DuncanChang : Poisson's Ratio")]
        public double DuncanChang_PoissonsRatio
        {
            get { return _duncanChang_PoissonsRatio; }
            set
            {
                if (!value.Equals(_duncanChang_PoissonsRatio))
                {
                    _duncanChang_PoissonsRatio = value;
                    RaisePropertyChanged("DuncanChang_PoissonsRatio");
                }
            }
        }
        /// <summary>
        /// Bulk modulus number, paired with its exponent below.
        /// </summary>
        [System.ComponentModel.DisplayName("DuncanChang : Bulk Modulus Number")]
        public double DuncanChang_BulkModulusNumber
        {
            get { return _duncanChang_BulkModulusNumber; }
            set
            {
                if (!value.Equals(_duncanChang_BulkModulusNumber))
                {
                    _duncanChang_BulkModulusNumber = value;
                    RaisePropertyChanged("DuncanChang_BulkModulusNumber");
                }
            }
        }

        /// <summary>
        /// Bulk modulus exponent, labelled (m). The key is DuncanChang_BulkModulusExp.
        /// </summary>
        [System.ComponentModel.DisplayName("DuncanChang : Bulk Modulus exp (m)")]
        public double DuncanChang_BulkModulusExp
        {
            get { return _duncanChang_BulkModulusExp; }
            set
            {
                if (!value.Equals(_duncanChang_BulkModulusExp))
                {
                    _duncanChang_BulkModulusExp = value;
                    RaisePropertyChanged("DuncanChang_BulkModulusExp");
                }
            }
        }

        /// <summary>
        /// Reset-yield flag of the Duncan Chang group.
        /// </summary>
        [System.ComponentModel.DisplayName("DuncanChang : Reset Yield")]
        public bool DuncanChang_ResetYield
        {
            get { return _duncanChang_ResetYield; }
            set
            {
                if (!value.Equals(_duncanChang_ResetYield))
                {
                    _duncanChang_ResetYield = value;
                    RaisePropertyChanged("DuncanChang_ResetYield");
                }
            }
        }

        #endregion
        #region Nonlinear

        /// <summary>
        /// Residual modulus of the NonLinear group. This group holds no peak modulus.
        /// </summary>
        [System.ComponentModel.DisplayName("NonLinear : Young's Modulus (Res)")]
        public double NonLinear_YoungsModulusResidual
        {
            get { return _nonLinear_YoungsModulusResidual; }
            set
            {
                if (!value.Equals(_nonLinear_YoungsModulusResidual))
                {
                    _nonLinear_YoungsModulusResidual = value;
                    RaisePropertyChanged("NonLinear_YoungsModulusResidual");
                }
            }
        }

        /// <summary>
        /// NonLinear Poisson's ratio.
        /// </summary>
        [System.ComponentModel.DisplayName("NonLinear : Poisson's Ratio")]
        public double NonLinear_PoissonsRatio
        {
            get { return _nonLinear_PoissonsRatio; }
            set
            {
                if (!value.Equals(_nonLinear_PoissonsRatio))
                {
                    _nonLinear_PoissonsRatio = value;
                    RaisePropertyChanged("NonLinear_PoissonsRatio");
                }
            }
        }

        /// <summary>
        /// Reset-yield flag of the NonLinear group, the last of the five reset flags in this class.
        /// </summary>
        [System.ComponentModel.DisplayName("NonLinear : Reset Yield")]
        public bool NonLinear_ResetYield
        {
            get { return _nonLinear_ResetYield; }
            set
            {
                if (!value.Equals(_nonLinear_ResetYield))
                {
                    _nonLinear_ResetYield = value;
                    RaisePropertyChanged("NonLinear_ResetYield");
                }
            }
        }

        #endregion
        #region Nalbantoglu (Formula 1 ,2 ,3)

        /// <summary>
        /// Formula1 initial E, independent of Formula2_InitialE.
        /// </summary>
        [System.ComponentModel.DisplayName("Formula1 : Initial E")]
        public double Formula1_InitialE
        {
            get { return _formula1_InitialE; }
            set
            {
                if (!value.Equals(_formula1_InitialE))
                {
                    _formula1_InitialE = value;
                    RaisePropertyChanged("Formula1_InitialE");
                }
            }
        }
        /// <summary>
        /// Formula1 Alpha.
        /// </summary>
        [System.ComponentModel.DisplayName("Formula1 : Alpha")]
        public double Formula1_Alpha
        {
            get { return _formula1_Alpha; }
            set
            {
                if (!value.Equals(_formula1_Alpha))
                {
                    _formula1_Alpha = value;
                    RaisePropertyChanged("Formula1_Alpha");
                }
            }
        }
        /// <summary>
        /// Formula1 Pref.
        /// </summary>
        [System.ComponentModel.DisplayName("Formula1 : Pref")]
        public double Formula1_Pref
        {
            get { return _formula1_Pref; }
            set
            {
                if (!value.Equals(_formula1_Pref))
                {
                    _formula1_Pref = value;
                    RaisePropertyChanged("Formula1_Pref");
                }
            }
        }
        /// <summary>
        /// Formula2 initial E. Formula2 repeats the three Formula1 values in its own fields.
        /// </summary>
        [System.ComponentModel.DisplayName("Formula2 : Initial E")]
        public double Formula2_InitialE
        {
            get { return _formula2_InitialE; }
            set
            {
                if (!value.Equals(_formula2_InitialE))
                {
                    _formula2_InitialE = value;
                    RaisePropertyChanged("Formula2_InitialE");
                }
            }
        }
        /// <summary>
        /// Formula2 Alpha.
        /// </summary>
        [System.ComponentModel.DisplayName("Formula2 : Alpha")]
        public double Formula2_Alpha
        {
            get { return _formula2_Alpha; }
            set
            {
                if (!value.Equals(_formula2_Alpha))
                {
                    _formula2_Alpha = value;
                    RaisePropertyChanged("Formula2_Alpha");
                }
            }
        }
        /// <summary>
        /// Formula2 Pref.
        /// </summary>
        [System.ComponentModel.DisplayName("Formula2 : Pref")]
        public double Formula2_Pref
        {
            get { return _formula2_Pref; }
            set
            {
                if (!value.Equals(_formula2_Pref))
                {
                    _formula2_Pref = value;
                    RaisePropertyChanged("Formula2_Pref");
                }
            }
        }
        /// <summary>
        /// Formula2 a. The lower-case letter is kept in the property, the event and the key.
        /// </summary>
        [System.ComponentModel.DisplayName("Formula2 : a")]
        public double Formula2_a
        {
            get { return _formula2_a; }
            set
            {
                if (!value.Equals(_formula2_a))
                {
                    _formula2_a = value;
                    RaisePropertyChanged("Formula2_a");
                }
            }
        }
        /// <summary>
        /// Formula2 b.
        /// </summary>
        [System.ComponentModel.DisplayName("Formula2 : b")]
        public double Formula2_b
        {
            get { return _formula2_b; }
            set
            {
                if (!value.Equals(_formula2_b))
                {
                    _formula2_b = value;
                    RaisePropertyChanged("Formula2_b");
                }
            }
        }
        /// <summary>
        /// Formula2 m. It is separate from GW_VanGnuM.
        /// </summary>
        [System.ComponentModel.DisplayName("Formula2 : m")]
        public double Formula2_m
        {
            get { return _formula2_m; }
            set
            {
                if (!value.Equals(_formula2_m))
                {
                    _formula2_m = value;
                    RaisePropertyChanged("Formula2_m");
                }
            }
        }
        /// <summary>
        /// Formula3 a, a different field from Formula2_a.
        /// </summary>
        [System.ComponentModel.DisplayName("Formula3 : a")]
        public double Formula3_a
        {
            get { return _formula3_a; }
            set
            {
                if (!value.Equals(_formula3_a))
                {
                    _formula3_a = value;
                    RaisePropertyChanged("Formula3_a");
                }
            }
        }
        /// <summary>
        /// Formula3 r.
        /// </summary>
        [System.ComponentModel.DisplayName("Formula3 : r")]
        public double Formula3_r
        {
            get { return _formula3_r; }
            set
            {
                if (!value.Equals(_formula3_r))
                {
                    _formula3_r = value;
                    RaisePropertyChanged("Formula3_r");
                }
            }
        }
        /// <summary>
        /// Labelled Tao YFactor, while the property and the key read Formula3_TaoY.
        /// </summary>
        [System.ComponentModel.DisplayName("Formula3 : Tao YFactor")]
        public double Formula3_TaoY
        {
            get { return _formula3_TaoY; }
            set
            {
                if (!value.Equals(_formula3_TaoY))
                {
                    _formula3_TaoY = value;
                    RaisePropertyChanged("Formula3_TaoY");
                }
            }
        }
        /// <summary>
        /// Formula3 G Max. The key is Formula3_GMax.
        /// </summary>
        [System.ComponentModel.DisplayName("Formula3 : G Max")]
        public double Formula3_GMax
        {
            get { return _formula3_GMax; }
            set
            {
                if (!value.Equals(_formula3_GMax))
                {
                    _formula3_GMax = value;
                    RaisePropertyChanged("Formula3_GMax");
                }
            }
        }

        #endregion
        #region Datum Dependent

        /// <summary>
        /// Datum-dependent modulus. The field is spelled _datumdependent, while the property and
        /// the key use DatumDependent.
        /// </summary>
        [System.ComponentModel.DisplayName("DatumDependent : Young's Modulus")]
        public double DatumDependent_YoungsModulus
        {
            get { return _datumdependent_YoungsModulus; }
            set
            {
                if (!value.Equals(_datumdependent_YoungsModulus))
                {
                    _datumdependent_YoungsModulus = value;
                    RaisePropertyChanged("DatumDependent_YoungsModulus");
                }
            }
        }

        /// <summary>
        /// Datum-dependent Poisson's ratio.
        /// </summary>
        [System.ComponentModel.DisplayName("DatumDependent : Poisson's Ratio")]
        public double DatumDependent_PoissonsRatio
        {
            get { return _datumdependent_PoissonsRatio; }
            set
            {
                if (!value.Equals(_datumdependent_PoissonsRatio))
                {
                    _datumdependent_PoissonsRatio = value;
                    RaisePropertyChanged("DatumDependent_PoissonsRatio");
                }
            }
        }

        /// <summary>
        /// Datum-dependent residual modulus.
        /// </summary>
        [System.ComponentModel.DisplayName("DatumDependent : Young's Modulus (Res)")]
        public double DatumDependent_YoungsModulusResidual
        {
            get { return _datumdependent_YoungsModulusResidual; }
            set
            {
                if (!value.Equals(_datumdependent_YoungsModulusResidual))
                {
                    _datumdependent_YoungsModulusResidual = value;
                    RaisePropertyChanged("DatumDependent_YoungsModulusResidual");
                }
            }
        }

        #endregion
        #region Groundwater
        /// <summary>
        /// Stores the given object itself, not a copy. value must not be null, because Equals is
        /// called on it and a null value throws NullReferenceException. The change test uses
        /// whatever Equals PhreaticCondition defines, which is reference equality unless that class
        /// overrides it.
        /// </summary>
        [System.ComponentModel.DisplayName("GW : Water Condition")]
        public PhreaticCondition PhreaticCondition
        {
            get { return _phreaticCondition; }
            set
            {
                if (!value.Equals(_phreaticCondition))
                {
                    _phreaticCondition = value;
                    RaisePropertyChanged("PhreaticCondition");
                }
            }
        }

        /// <summary>
        /// The groundwater setters test with != instead of Equals. Assigning NaN over NaN therefore
        /// counts as a change and raises GW_Permeability every time; for any other value the two
        /// styles agree.
        /// </summary>
        [System.ComponentModel.DisplayName("GW : K (%u) : %permeability")]
        public double GW_Permeability
        {
            get { return _gw_permeability; }
            set
            {
                if (_gw_permeability != value)
                {
                    _gw_permeability = value;
                    RaisePropertyChanged("GW_Permeability");
                }
            }
        }

        /// <summary>
        /// Saturated water content, paired with GW_WCRes. Nothing here checks how the two relate.
        /// </summary>
        [System.ComponentModel.DisplayName("GW : WC sat (%u3/%u3) : %length")]
        public double GW_WCSat
        {
            get { return _gw_wcSat; }
            set
            {
                if (_gw_wcSat != value)
                {
                    _gw_wcSat = value;
                    RaisePropertyChanged("GW_WCSat");
                }
            }
        }

        /// <summary>
        /// Residual water content. Its key is GW_WCRes.
        /// </summary>
        [System.ComponentModel.DisplayName("GW : WC res (%u3/%u3) : %length")]
        public double GW_WCRes
        {
            get { return _gw_wcRes; }
            set
            {
                if (_gw_wcRes != value)
                {
                    _gw_wcRes = value;
                    RaisePropertyChanged("GW_WCRes");
                }
            }
        }

        /// <summary>
        /// The mv value, saved under GW_MV, with both letters upper case in the property.
        /// </summary>
        [System.ComponentModel.DisplayName("GW : mv (1/%u) : %pressure")]
        public double GW_MV
        {
            get { return _gw_mv; }
            set
            {
                if (_gw_mv != value)
                {
                    _gw_mv = value;
                    RaisePropertyChanged("GW_MV");
                }
            }
        }

        /// <summary>
        /// The K2/K1 ratio.
        /// </summary>
        [System.ComponentModel.DisplayName("GW : K2/K1")]
        public double GW_K2K1Ratio
        {
            get { return _gw_k2k1Ratio; }
            set
            {
                if (_gw_k2k1Ratio != value)
                {
                    _gw_k2k1Ratio = value;
                    RaisePropertyChanged("GW_K2K1Ratio");
                }
            }
        }

        /// <summary>
        /// The K3/K1 ratio.
        /// </summary>
        [System.ComponentModel.DisplayName("GW : K3/K1")]
        public double GW_K3K1Ratio
        {
            get { return _gw_k3k1Ratio; }
            set
            {
                if (_gw_k3k1Ratio != value)
                {
                    _gw_k3k1Ratio = value;
                    RaisePropertyChanged("GW_K3K1Ratio");
                }
            }
        }

        /// <summary>
        /// The K1 angle. Its key is GW_K1Angle.
        /// </summary>
        [System.ComponentModel.DisplayName("GW : K1 Angle")]
        public double GW_K1Angle
        {
            get { return _gw_k1Angle; }
            set
            {
                if (_gw_k1Angle != value)
                {
                    _gw_k1Angle = value;
                    RaisePropertyChanged("GW_K1Angle");
                }
            }
        }

        /// <summary>
        /// Flag labelled Use AEP, false by default. Changing it does not touch GW_AirEntryPressure.
        /// </summary>
        [System.ComponentModel.DisplayName("GW : Use AEP")]
        public bool GW_UseAirEntryPressure
        {
            get { return _gw_useAirEntryPressure; }
            set
            {
                if (_gw_useAirEntryPressure != value)
                {
                    _gw_useAirEntryPressure = value;
                    RaisePropertyChanged("GW_UseAirEntryPressure");
                }
            }
        }

        /// <summary>
        /// Kept and saved whether or not GW_UseAirEntryPressure is set.
        /// </summary>
        [System.ComponentModel.DisplayName("GW : Air Entry Pressure")]
        public double GW_AirEntryPressure
        {
            get { return _gw_airEntryPressure; }
            set
            {
                if (_gw_airEntryPressure != value)
                {
                    _gw_airEntryPressure = value;
                    RaisePropertyChanged("GW_AirEntryPressure");
                }
            }
        }

        /// <summary>
        /// Pore size index, labelled under GWBrooksCorey.
        /// </summary>
        [System.ComponentModel.DisplayName("GWBrooksCorey : Pore Size Index")]
        public double GW_PoreSizeIndex
        {
            get { return _gw_poreSizeIndex; }
            set
            {
                if (_gw_poreSizeIndex != value)
                {
                    _gw_poreSizeIndex = value;
                    RaisePropertyChanged("GW_PoreSizeIndex");
                }
            }
        }

        /// <summary>
        /// Bubbling pressure, labelled under GWBrooksCorey.
        /// </summary>
        [System.ComponentModel.DisplayName("GWBrooksCorey : Bubbling Pressure (%u) : %pressure")]
        public double GW_BubblingPressure
        {
            get { return _gw_bubblingPressure; }
            set
            {
                if (_gw_bubblingPressure != value)
                {
                    _gw_bubblingPressure = value;
                    RaisePropertyChanged("GW_BubblingPressure");
                }
            }
        }

        /// <summary>
        /// FredXing A.
        /// </summary>
        [System.ComponentModel.DisplayName("GWFredXing : A (%u) : %pressure")]
        public double GW_FredXingA
        {
            get { return _gw_fredXingA; }
            set
            {
                if (_gw_fredXingA != value)
                {
                    _gw_fredXingA = value;
                    RaisePropertyChanged("GW_FredXingA");
                }
            }
        }

        /// <summary>
        /// FredXing B.
        /// </summary>
        [System.ComponentModel.DisplayName("GWFredXing : B")]
        public double GW_FredXingB
        {
            get { return _gw_fredXingB; }
            set
            {
                if (_gw_fredXingB != value)
                {
                    _gw_fredXingB = value;
                    RaisePropertyChanged("GW_FredXingB");
                }
            }
        }

        /// <summary>
        /// FredXing C.
        /// </summary>
        [System.ComponentModel.DisplayName("GWFredXing : C")]
        public double GW_FredXingC
        {
            get { return _gw_fredXingC; }
            set
            {
                if (_gw_fredXingC != value)
                {
                    _gw_fredXingC = value;
                    RaisePropertyChanged("GW_FredXingC");
                }
            }
        }

        /// <summary>
        /// Gardner a. The property capitalizes it as GardnerA.
        /// </summary>
        [System.ComponentModel.DisplayName("GWGardner : a")]
        public double GW_GardnerA
        {
            get { return _gw_gardnerA; }
            set
            {
                if (_gw_gardnerA != value)
                {
                    _gw_gardnerA = value;
                    RaisePropertyChanged("GW_GardnerA");
                }
            }
        }

        /// <summary>
        /// Gardner n.
        /// </summary>
        [System.ComponentModel.DisplayName("GWGardner : n")]
        public double GW_GardnerN
        {
            get { return _gw_gardnerN; }
            set
            {
                if (_gw_gardnerN != value)
                {
                    _gw_gardnerN = value;
                    RaisePropertyChanged("GW_GardnerN");
                }
            }
        }

        /// <summary>
        /// VanGnu Alpha.
        /// </summary>
        [System.ComponentModel.DisplayName("GWVanGnu : Alpha (1/%u) : %length")]
        public double GW_VanGnuAlpha
        {
            get { return _gw_vanGnuAlpha; }
            set
            {
                if (_gw_vanGnuAlpha != value)
                {
                    _gw_vanGnuAlpha = value;
                    RaisePropertyChanged("GW_VanGnuAlpha");
                }
            }
        }

        /// <summary>
        /// VanGnu n, separate from GW_GardnerN.
        /// </summary>
        [System.ComponentModel.DisplayName("GWVanGnu : n")]
        public double GW_VanGnuN
        {
            get { return _gw_vanGnuN; }
            set
            {
                if (_gw_vanGnuN != value)
                {
                    _gw_vanGnuN = value;
                    RaisePropertyChanged("GW_VanGnuN");
                }
            }
        }

        /// <summary>
        /// Flag labelled Use m, false by default. GW_VanGnuM keeps its value either way.
        /// </summary>
        [System.ComponentModel.DisplayName("GWVanGnu : Use m")]
        public bool GW_UseCustomM
        {
            get { return _gw_useCustomM; }
            set
            {
                if (_gw_useCustomM != value)
                {
                    _gw_useCustomM = value;
                    RaisePropertyChanged("GW_UseCustomM");
                }
            }
        }

        /// <summary>
        /// VanGnu m, the last groundwater field in every copy and serializer method.
        /// </summary>
        [System.ComponentModel.DisplayName("GWVanGnu : m")]
        public double GW_VanGnuM
        {
            get { return _gw_vanGnuM; }
            set
            {
                if (_gw_vanGnuM != value)
                {
                    _gw_vanGnuM = value;
                    RaisePropertyChanged("GW_VanGnuM");
                }
            }
        }
        #endregion

        #endregion
        #region Public methods

        #region Constructor
        /// <summary>
        /// Builds an object holding the restoreDefault values, with a PhreaticCondition that no
        /// other object holds.
        /// </summary>
        public MaterialStageFactors()
            : base()
        {
            restoreDefault();
            // restoreDefault has already created a condition; this line swaps in another new one,
            // so the result is the same fresh, unshared instance.
            _phreaticCondition = new PhreaticCondition();
        }

        /// <summary>
        /// A non-null pc is stored as given, not copied, so changes made through the caller's
        /// reference show in this object. A null pc gives a new condition.
        /// </summary>
        public MaterialStageFactors(PhreaticCondition pc)
            : base()
        {
            restoreDefault();
            // This must run after restoreDefault, because restoreDefault replaces the condition
            // with a new one and would drop pc.
            _phreaticCondition = pc == null ? new PhreaticCondition() : pc;
        }

        /// <summary>
        /// Builds a copy of other. The defaults from restoreDefault stay in place when other is
        /// null or not a MaterialStageFactors, since CopyFrom then writes nothing.
        /// </summary>
        public MaterialStageFactors(MaterialStageFactors other, PhreaticCondition pc)
            : base()
        {
            restoreDefault();
            _phreaticCondition = pc == null ? new PhreaticCondition() : pc;
            // CopyFrom replaces the phreatic condition just set from pc with a copy of the one held
            // by other. pc is only kept when other is not a MaterialStageFactors, for example when it
            // is null.
            CopyFrom(other);
        }
        #endregion
        /// <summary>
        /// Copies every field of another MaterialStageFactors by direct assignment, so no property
        /// event is raised. Any other object, or null, leaves this one unchanged without an error.
        /// Being virtual, a subclass can override it to copy its own fields.
        /// </summary>
        public virtual void CopyFrom(object obj)
        {
            // as yields null for null or for any object that is not a MaterialStageFactors, and
            // the whole copy is then skipped.
            MaterialStageFactors stageFactors = obj as MaterialStageFactors;
            if (stageFactors != null)
            {
                // The stage reference is copied, so both objects point at the same stage object.
                _stage = stageFactors._stage;

                // From here on each group is copied in the order the fields are declared. Any
                // field added to the class needs a line here too, or copies would keep their own
                // value for it.
                _mohrCoulomb_TensileStrength = stageFactors._mohrCoulomb_TensileStrength;
                _mohrCoulomb_FrictionAngle = stageFactors._mohrCoulomb_FrictionAngle;
                _mohrCoulomb_Cohesion = stageFactors._mohrCoulomb_Cohesion;
                _mohrCoulomb_TensileStrengthResidual = stageFactors._mohrCoulomb_TensileStrengthResidual;
                _mohrCoulomb_FrictionAngleResidual = stageFactors._mohrCoulomb_FrictionAngleResidual;
                _mohrCoulomb_CohesionResidual = stageFactors._mohrCoulomb_CohesionResidual;
                _mohrCoulomb_DilationAngle = stageFactors._mohrCoulomb_DilationAngle;
                _mohrCoulomb_ResetYield = stageFactors._mohrCoulomb_ResetYield;
                _mohrCoulomb_UnsaturatedAirEntry = stageFactors._mohrCoulomb_UnsaturatedAirEntry;
                _mohrCoulomb_UnsaturatedPhiB = stageFactors._mohrCoulomb_UnsaturatedPhiB;

                // Hoek-Brown group: six plain doubles.
                _hoekBrown_IntactCompressiveStrength = stageFactors._hoekBrown_IntactCompressiveStrength;
                _hoekBrown_mbParameterPeak = stageFactors._hoekBrown_mbParameterPeak;
                _hoekBrown_sParameterPeak = stageFactors._hoekBrown_sParameterPeak;
                _hoekBrown_DilationParameter = stageFactors._hoekBrown_DilationParameter;
                _hoekBrown_mbParameterResidual = stageFactors._hoekBrown_mbParameterResidual;
                _hoekBrown_sParameterResidual = stageFactors._hoekBrown_sParameterResidual;

                // Drucker-Prager group: seven doubles, peak values before residual ones.
                _druckerPrager_TensileStrength = stageFactors._druckerPrager_TensileStrength;
                _druckerPrager_qParameterPeak = stageFactors._druckerPrager_qParameterPeak;
                _druckerPrager_kParameterPeak = stageFactors._druckerPrager_kParameterPeak;
                _druckerPrager_TensileStrengthResidual = stageFactors._druckerPrager_TensileStrengthResidual;
                _druckerPrager_qParameterResidual = stageFactors._druckerPrager_qParameterResidual;
                _druckerPrager_kParameterResidual = stageFactors._druckerPrager_kParameterResidual;
                _druckerPrager_DilationParameter = stageFactors._druckerPrager_DilationParameter;

                // Generalized Hoek-Brown group: eight doubles, copied apart from the Hoek-Brown
                // group above.
                _genHoekBrown_IntactCompressiveStrength = stageFactors._genHoekBrown_IntactCompressiveStrength;
                _genHoekBrown_mbParameterPeak = stageFactors._genHoekBrown_mbParameterPeak;
                _genHoekBrown_aParameterPeak = stageFactors._genHoekBrown_aParameterPeak;
                _genHoekBrown_sParameterPeak = stageFactors._genHoekBrown_sParameterPeak;
                _genHoekBrown_DilationParameter = stageFactors._genHoekBrown_DilationParameter;
                _genHoekBrown_mbParameterResidual = stageFactors._genHoekBrown_mbParameterResidual;
                _genHoekBrown_aParameterResidual = stageFactors._genHoekBrown_aParameterResidual;
                _genHoekBrown_sParameterResidual = stageFactors._genHoekBrown_sParameterResidual;

                // Cam-Clay group: seven doubles.
                _camClay_CriticalStateLineSlope = stageFactors._camClay_CriticalStateLineSlope;
                _camClay_Lambda = stageFactors._camClay_Lambda;
                _camClay_Kappa = stageFactors._camClay_Kappa;
                _camClay_Gamma = stageFactors._camClay_Gamma;
                _camClay_N = stageFactors._camClay_N;
                _camClay_OCR = stageFactors._camClay_OCR;
                _camClay_Po = stageFactors._camClay_Po;

                // Mohr-Coulomb-with-cap group: four doubles.
                _mohrCoulombWithCap_TensileStrength = stageFactors._mohrCoulombWithCap_TensileStrength;
                _mohrCoulombWithCap_FrictionAngle = stageFactors._mohrCoulombWithCap_FrictionAngle;
                _mohrCoulombWithCap_Cohesion = stageFactors._mohrCoulombWithCap_Cohesion;
                _mohrCoulombWithCap_DilationAngle = stageFactors._mohrCoulombWithCap_DilationAngle;

                // Softening-hardening group: five doubles.
                _softeningHardeningModel_TensileStrength = stageFactors._softeningHardeningModel_TensileStrength;
                _softeningHardeningModel_FrictionAngle = stageFactors._softeningHardeningModel_FrictionAngle;
                _softeningHardeningModel_Cohesion = stageFactors._softeningHardeningModel_Cohesion;
                _softeningHardeningModel_DilationAngle = stageFactors._softeningHardeningModel_DilationAngle;
                _softeningHardeningModel_HardeningProperty = stageFactors._softeningHardeningModel_HardeningProperty;

                // Barton Bandis group: four doubles.
                _bartonBandis_FrictionAngle = stageFactors._bartonBandis_FrictionAngle;
                _bartonBandis_JCS = stageFactors._bartonBandis_JCS;
                _bartonBandis_JRC = stageFactors._bartonBandis_JRC;
                _bartonBandis_DilationAngle = stageFactors._bartonBandis_DilationAngle;

                // Hyperbolic group: five doubles, copied field to field with no key names
                // involved.
                _hyperbolic_AdhesionPeak = stageFactors._hyperbolic_AdhesionPeak;
                _hyperbolic_AdhesionResidual = stageFactors._hyperbolic_AdhesionResidual;
                _hyperbolic_FrictionAnglePeak = stageFactors._hyperbolic_FrictionAnglePeak;
                _hyperbolic_FrictionAngleResidual = stageFactors._hyperbolic_FrictionAngleResidual;
                _hyperbolic_DilationRatio = stageFactors._hyperbolic_DilationRatio;

                // Isotropic group: three doubles.
                _isotropic_YoungsModulus = stageFactors._isotropic_YoungsModulus;
                _isotropic_PoissonsRatio = stageFactors._isotropic_PoissonsRatio;
                _isotropic_YoungsModulusResidual = stageFactors._isotropic_YoungsModulusResidual;

                // Transverse group: six doubles and a reset flag.
                _transverse_ShearModulus = stageFactors._transverse_ShearModulus;
                _transverse_Angle = stageFactors._transverse_Angle;
                _transverse_E1Ez = stageFactors._transverse_E1Ez;
                _transverse_E2 = stageFactors._transverse_E2;
                _transverse_v12 = stageFactors._transverse_v12;
                _transverse_v1z = stageFactors._transverse_v1z;
                _transverse_ResetYield = stageFactors._transverse_ResetYield;

                // Orthotropic group: ten doubles and a reset flag.
                _orthotropic_ShearModulusG12 = stageFactors._orthotropic_ShearModulusG12;
                _orthotropic_ShearModulusG13 = stageFactors._orthotropic_ShearModulusG13;
                _orthotropic_ShearModulusG23 = stageFactors._orthotropic_ShearModulusG23;
                _orthotropic_Angle = stageFactors._orthotropic_Angle;
                _orthotropic_E1 = stageFactors._orthotropic_E1;
                _orthotropic_E2 = stageFactors._orthotropic_E2;
                _orthotropic_Ez = stageFactors._orthotropic_Ez;
                _orthotropic_v12 = stageFactors._orthotropic_v12;
                _orthotropic_v1z = stageFactors._orthotropic_v1z;
                _orthotropic_v2z = stageFactors._orthotropic_v2z;
                _orthotropic_ResetYield = stageFactors._orthotropic_ResetYield;

                // Duncan Chang group: eight doubles and a reset flag.
                _duncanChang_ModulusNumber = stageFactors._duncanChang_ModulusNumber;
                _duncanChang_ModulusExp = stageFactors._duncanChang_ModulusExp;
                _duncanChang_UnloadingModulusNumber = stageFactors._duncanChang_UnloadingModulusNumber;
                _duncanChang_FailureRatio = stageFactors._duncanChang_FailureRatio;
                _duncanChang_AtmosphericPressure = stageFactors._duncanChang_AtmosphericPressure;
                _duncanChang_PoissonsRatio = stageFactors._duncanChang_PoissonsRatio;
                _duncanChang_BulkModulusNumber = stageFactors._duncanChang_BulkModulusNumber;
                _duncanChang_BulkModulusExp = stageFactors._duncanChang_BulkModulusExp;
                _duncanChang_ResetYield = stageFactors._duncanChang_ResetYield;

                // NonLinear group: two doubles and a reset flag.
                _nonLinear_YoungsModulusResidual = stageFactors._nonLinear_YoungsModulusResidual;
                _nonLinear_PoissonsRatio = stageFactors._nonLinear_PoissonsRatio;
                _nonLinear_ResetYield = stageFactors._nonLinear_ResetYield;

                // The three Formula groups, copied one after another.
                _formula1_InitialE = stageFactors._formula1_InitialE;
                _formula1_Alpha = stageFactors._formula1_Alpha;
                _formula1_Pref = stageFactors._formula1_Pref;

                _formula2_InitialE = stageFactors._formula2_InitialE;
                _formula2_Alpha = stageFactors._formula2_Alpha;
                _formula2_Pref = stageFactors._formula2_Pref;
                _formula2_a = stageFactors._formula2_a;
                _formula2_b = stageFactors._formula2_b;
                _formula2_m = stageFactors._formula2_m;

                _formula3_a = stageFactors._formula3_a;
                _formula3_r = stageFactors._formula3_r;
                _formula3_TaoY = stageFactors._formula3_TaoY;
                _formula3_GMax = stageFactors._formula3_GMax;

                // Datum-dependent group.
                _datumdependent_YoungsModulus = stageFactors._datumdependent_YoungsModulus;
                _datumdependent_PoissonsRatio = stageFactors._datumdependent_PoissonsRatio;
                _datumdependent_YoungsModulusResidual = stageFactors._datumdependent_YoungsModulusResidual;

                // The condition is copied into a new instance, so the two objects never share one
                // PhreaticCondition.
                _phreaticCondition = new PhreaticCondition(stageFactors._phreaticCondition);

                // Groundwater group, including both flags and the values they go with.
                _gw_permeability = stageFactors._gw_permeability;
                _gw_wcSat = stageFactors._gw_wcSat;
                _gw_wcRes = stageFactors._gw_wcRes;
                _gw_mv = stageFactors._gw_mv;
                _gw_k2k1Ratio = stageFactors._gw_k2k1Ratio;
                _gw_k3k1Ratio = stageFactors._gw_k3k1Ratio;
                _gw_k1Angle = stageFactors._gw_k1Angle;
                _gw_useAirEntryPressure = stageFactors._gw_useAirEntryPressure;
                _gw_airEntryPressure = stageFactors._gw_airEntryPressure;
                _gw_poreSizeIndex = stageFactors._gw_poreSizeIndex;
                _gw_bubblingPressure = stageFactors._gw_bubblingPressure;
                _gw_fredXingA = stageFactors._gw_fredXingA;
                _gw_fredXingB = stageFactors._gw_fredXingB;
                _gw_fredXingC = stageFactors._gw_fredXingC;
                _gw_gardnerA = stageFactors._gw_gardnerA;
                _gw_gardnerN = stageFactors._gw_gardnerN;
                _gw_vanGnuAlpha = stageFactors._gw_vanGnuAlpha;
                _gw_vanGnuN = stageFactors._gw_vanGnuN;
                _gw_useCustomM = stageFactors._gw_useCustomM;
                _gw_vanGnuM = stageFactors._gw_vanGnuM;

                // The behavior type is copied last. The order does not matter, since no assignment
                // here reads a field already written.
                _materialBehaviorType = stageFactors._materialBehaviorType;
            }
        }

        /// <summary>
        /// The clone has its own PhreaticCondition but shares this object's stage object, because
        /// CopyFrom copies the _stage reference. All other values are doubles, bools and an enum,
        /// so later edits to one object do not reach the other.
        /// </summary>
        public MaterialStageFactors clone()
        {
            // Passing null gives a fresh PhreaticCondition; CopyFrom then gives the clone its own
            // copy of this object's condition.
            return new MaterialStageFactors(this, null);
        }

        /// <summary>
        /// Resets every field without raising property events. Each double becomes 1.0, each flag
        /// false, the behavior DRAINED and the stage BEFORE_FIRST. It also replaces the phreatic
        /// condition with a new instance, so a condition passed in earlier stops being shared.
        /// </summary>
        public void restoreDefault()
        {
            // BEFORE_FIRST is also the stage fromXML falls back on when the saved stage key cannot
            // be found.
            _stage = RS3Stage.BEFORE_FIRST;

            // The Mohr-Coulomb doubles start at 1.0 and its reset flag at false, the same pattern
            // every model group follows below.
            _mohrCoulomb_TensileStrength = 1.0;
            _mohrCoulomb_FrictionAngle = 1.0;
            _mohrCoulomb_Cohesion = 1.0;
            _mohrCoulomb_TensileStrengthResidual = 1.0;
            _mohrCoulomb_FrictionAngleResidual = 1.0;
            _mohrCoulomb_CohesionResidual = 1.0;
            _mohrCoulomb_DilationAngle = 1.0;
            _mohrCoulomb_ResetYield = false;
            _mohrCoulomb_UnsaturatedPhiB = 1.0;
            _mohrCoulomb_UnsaturatedAirEntry = 1.0;
            
            // Hoek-Brown defaults.
            _hoekBrown_IntactCompressiveStrength = 1.0;
            _hoekBrown_mbParameterPeak = 1.0;
            _hoekBrown_sParameterPeak = 1.0;
            _hoekBrown_DilationParameter = 1.0;
            _hoekBrown_mbParameterResidual = 1.0;
            _hoekBrown_sParameterResidual = 1.0;

            // Drucker-Prager defaults.
            _druckerPrager_TensileStrength = 1.0;
            _druckerPrager_qParameterPeak = 1.0;
            _druckerPrager_kParameterPeak = 1.0;
            _druckerPrager_TensileStrengthResidual = 1.0;
            _druckerPrager_qParameterResidual = 1.0;
            _druckerPrager_kParameterResidual = 1.0;
            _druckerPrager_DilationParameter = 1.0;

            // Generalized Hoek-Brown defaults.
            _genHoekBrown_IntactCompressiveStrength = 1.0;
            _genHoekBrown_mbParameterPeak = 1.0;
            _genHoekBrown_aParameterPeak = 1.0;
            _genHoekBrown_sParameterPeak = 1.0;
            _genHoekBrown_DilationParameter = 1.0;
            _genHoekBrown_mbParameterResidual = 1.0;
            _genHoekBrown_aParameterResidual = 1.0;
            _genHoekBrown_sParameterResidual = 1.0;

            // Cam-Clay defaults, including OCR and Po at 1.0.
            _camClay_CriticalStateLineSlope = 1.0;
            _camClay_Lambda = 1.0;
            _camClay_Kappa = 1.0;
            _camClay_Gamma = 1.0;
            _camClay_N = 1.0;
            _camClay_OCR = 1.0;
            _camClay_Po = 1.0;

            // Mohr-Coulomb-with-cap defaults.
            _mohrCoulombWithCap_TensileStrength = 1.0;
            _mohrCoulombWithCap_FrictionAngle = 1.0;
            _mohrCoulombWithCap_Cohesion = 1.0;
            _mohrCoulombWithCap_DilationAngle = 1.0;

            // Softening-hardening defaults.
            _softeningHardeningModel_TensileStrength = 1.0;
            _softeningHardeningModel_FrictionAngle = 1.0;
            _softeningHardeningModel_Cohesion = 1.0;
            _softeningHardeningModel_DilationAngle = 1.0;
            _softeningHardeningModel_HardeningProperty = 1.0;

            // Barton Bandis defaults.
            _bartonBandis_FrictionAngle = 1.0;
            _bartonBandis_JCS = 1.0;
            _bartonBandis_JRC = 1.0;
            _bartonBandis_DilationAngle = 1.0;
            
            // Hyperbolic defaults, residual adhesion included.
            _hyperbolic_AdhesionPeak = 1.0;
            _hyperbolic_AdhesionResidual = 1.0;
            _hyperbolic_FrictionAnglePeak = 1.0;
            _hyperbolic_FrictionAngleResidual = 1.0;
            _hyperbolic_DilationRatio = 1.0;

            // Isotropic defaults.
            _isotropic_YoungsModulus = 1.0;
            _isotropic_PoissonsRatio = 1.0;
            _isotropic_YoungsModulusResidual = 1.0;

            // Transverse defaults, with the reset flag false.
            _transverse_ShearModulus = 1.0;
            _transverse_Angle = 1.0;
            _transverse_E1Ez = 1.0;
            _transverse_E2 = 1.0;
            _transverse_v12 = 1.0;
            _transverse_v1z = 1.0;
            _transverse_ResetYield = false;

            // Orthotropic defaults, with the reset flag false.
            _orthotropic_ShearModulusG12 = 1.0;
            _orthotropic_ShearModulusG13 = 1.0;
            _orthotropic_ShearModulusG23 = 1.0;
            _orthotropic_Angle = 1.0;
            _orthotropic_E1 = 1.0;
            _orthotropic_E2 = 1.0;
            _orthotropic_Ez = 1.0;
            _orthotropic_v12 = 1.0;
            _orthotropic_v1z = 1.0;
            _orthotropic_v2z = 1.0;
            _orthotropic_ResetYield = false;

            // Duncan Chang defaults, with the reset flag false.
            _duncanChang_ModulusNumber = 1.0;
            _duncanChang_ModulusExp = 1.0;
            _duncanChang_UnloadingModulusNumber = 1.0;
            _duncanChang_FailureRatio = 1.0;
            _duncanChang_AtmosphericPressure = 1.0;
            _duncanChang_PoissonsRatio = 1.0;
            _duncanChang_BulkModulusNumber = 1.0;
            _duncanChang_BulkModulusExp = 1.0;
            _duncanChang_ResetYield = false;

            // NonLinear defaults, with the reset flag false.
            _nonLinear_YoungsModulusResidual = 1.0;
            _nonLinear_PoissonsRatio = 1.0;
            _nonLinear_ResetYield = false;

            // Formula1, Formula2 and Formula3 defaults.
            _formula1_InitialE = 1.0;
            _formula1_Alpha = 1.0;
            _formula1_Pref = 1.0;

            _formula2_InitialE = 1.0;
            _formula2_Alpha = 1.0;
            _formula2_Pref = 1.0;
            _formula2_a = 1.0;
            _formula2_b = 1.0;
            _formula2_m = 1.0;

            _formula3_a = 1.0;
            _formula3_r = 1.0;
            _formula3_TaoY = 1.0;
            _formula3_GMax = 1.0;

            // Datum-dependent defaults.
            _datumdependent_YoungsModulus = 1.0;
            _datumdependent_PoissonsRatio = 1.0;
            _datumdependent_YoungsModulusResidual = 1.0;

            // A new condition replaces the old one instead of resetting it in place, so any
            // outside holder of the old one keeps it unchanged.
            _phreaticCondition = new PhreaticCondition();
            _gw_permeability = 1.0;
            _gw_wcSat = 1.0;
            _gw_wcRes = 1.0;
            _gw_mv = 1.0;
            _gw_k2k1Ratio = 1.0;
            _gw_k3k1Ratio = 1.0;
            _gw_k1Angle = 1.0;
            // Both groundwater flags start false, while their companion values still get 1.0.
            _gw_useAirEntryPressure = false;
            _gw_airEntryPressure = 1.0;
            _gw_poreSizeIndex = 1.0;
            _gw_bubblingPressure = 1.0;
            _gw_fredXingA = 1.0;
            _gw_fredXingB = 1.0;
            _gw_fredXingC = 1.0;
            _gw_gardnerA = 1.0;
            _gw_gardnerN = 1.0;
            _gw_vanGnuAlpha = 1.0;
            _gw_vanGnuN = 1.0;
            _gw_useCustomM = false;
            _gw_vanGnuM = 1.0;
            // DRAINED is the starting behavior. fromXML keeps it when the file has no
            // MaterialBehavior key.
            _materialBehaviorType = MaterialData.MaterialBehaviorTypes.DRAINED;
        }

        /// <summary>
        /// Copies all values from another object like CopyFrom, but takes the stage from newstage
        /// and fills the existing PhreaticCondition in place. otherStageFactorValues must not be
        /// null: there is no type test or null check, so the first read of its fields throws
        /// NullReferenceException after _stage has already been set.
        /// </summary>
        public void fromOtherProject(MaterialStageFactors otherStageFactorValues, Stage newstage)
        {
            // The new stage comes from the argument, so the result refers to the caller's stage
            // and not to the source's.
            _stage = newstage;
            _materialBehaviorType = otherStageFactorValues._materialBehaviorType;
            // Unlike CopyFrom, this keeps the same PhreaticCondition instance and changes its
            // contents. Anyone holding this object's condition sees the copied values.
            _phreaticCondition.copyFrom(otherStageFactorValues._phreaticCondition);

            // From here the fields are copied in the same groups and order as CopyFrom. A new
            // field needs a line here as well.
            _mohrCoulomb_TensileStrength = otherStageFactorValues._mohrCoulomb_TensileStrength;
            _mohrCoulomb_FrictionAngle = otherStageFactorValues._mohrCoulomb_FrictionAngle;
            _mohrCoulomb_Cohesion = otherStageFactorValues._mohrCoulomb_Cohesion;
            _mohrCoulomb_TensileStrengthResidual = otherStageFactorValues._mohrCoulomb_TensileStrengthResidual;
            _mohrCoulomb_FrictionAngleResidual = otherStageFactorValues._mohrCoulomb_FrictionAngleResidual;
            _mohrCoulomb_CohesionResidual = otherStageFactorValues._mohrCoulomb_CohesionResidual;
            _mohrCoulomb_DilationAngle = otherStageFactorValues._mohrCoulomb_DilationAngle;
            _mohrCoulomb_ResetYield = otherStageFactorValues._mohrCoulomb_ResetYield;
            _mohrCoulomb_UnsaturatedPhiB = otherStageFactorValues._mohrCoulomb_UnsaturatedPhiB;
            _mohrCoulomb_UnsaturatedAirEntry = otherStageFactorValues._mohrCoulomb_UnsaturatedAirEntry;
            
            // Hoek-Brown group.
            _hoekBrown_IntactCompressiveStrength = otherStageFactorValues._hoekBrown_IntactCompressiveStrength;
            _hoekBrown_mbParameterPeak = otherStageFactorValues._hoekBrown_mbParameterPeak;
            _hoekBrown_sParameterPeak = otherStageFactorValues._hoekBrown_sParameterPeak;
            _hoekBrown_DilationParameter = otherStageFactorValues._hoekBrown_DilationParameter;
            _hoekBrown_mbParameterResidual = otherStageFactorValues._hoekBrown_mbParameterResidual;
            _hoekBrown_sParameterResidual = otherStageFactorValues._hoekBrown_sParameterResidual;

            // Drucker-Prager group.
            _druckerPrager_TensileStrength = otherStageFactorValues._druckerPrager_TensileStrength;
            _druckerPrager_qParameterPeak = otherStageFactorValues._druckerPrager_qParameterPeak;
            _druckerPrager_kParameterPeak = otherStageFactorValues._druckerPrager_kParameterPeak;
            _druckerPrager_TensileStrengthResidual = otherStageFactorValues._druckerPrager_TensileStrengthResidual;
            _druckerPrager_qParameterResidual = otherStageFactorValues._druckerPrager_qParameterResidual;
            _druckerPrager_kParameterResidual = otherStageFactorValues._druckerPrager_kParameterResidual;
            _druckerPrager_DilationParameter = otherStageFactorValues._druckerPrager_DilationParameter;

            // Generalized Hoek-Brown group.
            _genHoekBrown_IntactCompressiveStrength = otherStageFactorValues._genHoekBrown_IntactCompressiveStrength;
            _genHoekBrown_mbParameterPeak = otherStageFactorValues._genHoekBrown_mbParameterPeak;
            _genHoekBrown_aParameterPeak = otherStageFactorValues._genHoekBrown_aParameterPeak;
            _genHoekBrown_sParameterPeak = otherStageFactorValues._genHoekBrown_sParameterPeak;
            _genHoekBrown_DilationParameter = otherStageFactorValues._genHoekBrown_DilationParameter;
            _genHoekBrown_mbParameterResidual = otherStageFactorValues._genHoekBrown_mbParameterResidual;
            _genHoekBrown_aParameterResidual = otherStageFactorValues._genHoekBrown_aParameterResidual;
            _genHoekBrown_sParameterResidual = otherStageFactorValues._genHoekBrown_sParameterResidual;

            // Cam-Clay group.
            _camClay_CriticalStateLineSlope = otherStageFactorValues._camClay_CriticalStateLineSlope;
            _camClay_Lambda = otherStageFactorValues._camClay_Lambda;
            _camClay_Kappa = otherStageFactorValues._camClay_Kappa;
            _camClay_Gamma = otherStageFactorValues._camClay_Gamma;
            _camClay_N = otherStageFactorValues._camClay_N;
            _camClay_OCR = otherStageFactorValues._camClay_OCR;
            _camClay_Po = otherStageFactorValues._camClay_Po;

            // Mohr-Coulomb-with-cap group.
            _mohrCoulombWithCap_TensileStrength = otherStageFactorValues._mohrCoulombWithCap_TensileStrength;
            _mohrCoulombWithCap_FrictionAngle = otherStageFactorValues._mohrCoulombWithCap_FrictionAngle;
            _mohrCoulombWithCap_Cohesion = otherStageFactorValues._mohrCoulombWithCap_Cohesion;
            _mohrCoulombWithCap_DilationAngle = otherStageFactorValues._mohrCoulombWithCap_DilationAngle;

            // Softening-hardening group.
            _softeningHardeningModel_TensileStrength = otherStageFactorValues._softeningHardeningModel_TensileStrength;
            _softeningHardeningModel_FrictionAngle = otherStageFactorValues._softeningHardeningModel_FrictionAngle;
            _softeningHardeningModel_Cohesion = otherStageFactorValues._softeningHardeningModel_Cohesion;
            _softeningHardeningModel_DilationAngle = otherStageFactorValues._softeningHardeningModel_DilationAngle;
            _softeningHardeningModel_HardeningProperty = otherStageFactorValues._softeningHardeningModel_HardeningProperty;

            // Barton Bandis group.
            _bartonBandis_FrictionAngle = otherStageFactorValues._bartonBandis_FrictionAngle;
            _bartonBandis_JCS = otherStageFactorValues._bartonBandis_JCS;
            _bartonBandis_JRC = otherStageFactorValues._bartonBandis_JRC;
            _bartonBandis_DilationAngle = otherStageFactorValues._bartonBandis_DilationAngle;

            // Hyperbolic group.
            _hyperbolic_AdhesionPeak = otherStageFactorValues._hyperbolic_AdhesionPeak;
            _hyperbolic_AdhesionResidual = otherStageFactorValues._hyperbolic_AdhesionResidual;
            _hyperbolic_FrictionAnglePeak = otherStageFactorValues._hyperbolic_FrictionAnglePeak;
            _hyperbolic_FrictionAngleResidual = otherStageFactorValues._hyperbolic_FrictionAngleResidual;
            _hyperbolic_DilationRatio = otherStageFactorValues._hyperbolic_DilationRatio;

            // Isotropic group.
            _isotropic_YoungsModulus = otherStageFactorValues._isotropic_YoungsModulus;
            _isotropic_PoissonsRatio = otherStageFactorValues._isotropic_PoissonsRatio;
            _isotropic_YoungsModulusResidual = otherStageFactorValues._isotropic_YoungsModulusResidual;

            // Transverse group, with its reset flag.
            _transverse_ShearModulus = otherStageFactorValues._transverse_ShearModulus;
            _transverse_Angle = otherStageFactorValues._transverse_Angle;
            _transverse_E1Ez = otherStageFactorValues._transverse_E1Ez;
            _transverse_E2 = otherStageFactorValues._transverse_E2;
            _transverse_v12 = otherStageFactorValues._transverse_v12;
            _transverse_v1z = otherStageFactorValues._transverse_v1z;
            _transverse_ResetYield = otherStageFactorValues._transverse_ResetYield;

            // Orthotropic group, with its reset flag.
            _orthotropic_ShearModulusG12 = otherStageFactorValues._orthotropic_ShearModulusG12;
            _orthotropic_ShearModulusG13 = otherStageFactorValues._orthotropic_ShearModulusG13;
            _orthotropic_ShearModulusG23 = otherStageFactorValues._orthotropic_ShearModulusG23;
            _orthotropic_Angle = otherStageFactorValues._orthotropic_Angle;
            _orthotropic_E1 = otherStageFactorValues._orthotropic_E1;
            _orthotropic_E2 = otherStageFactorValues._orthotropic_E2;
            _orthotropic_Ez = otherStageFactorValues._orthotropic_Ez;
            _orthotropic_v12 = otherStageFactorValues._orthotropic_v12;
            _orthotropic_v1z = otherStageFactorValues._orthotropic_v1z;
            _orthotropic_v2z = otherStageFactorValues._orthotropic_v2z;
            _orthotropic_ResetYield = otherStageFactorValues._orthotropic_ResetYield;

            // Duncan Chang group, with its reset flag.
            _duncanChang_ModulusNumber = otherStageFactorValues._duncanChang_ModulusNumber;
            _duncanChang_ModulusExp = otherStageFactorValues._duncanChang_ModulusExp;
            _duncanChang_UnloadingModulusNumber = otherStageFactorValues._duncanChang_UnloadingModulusNumber;
            _duncanChang_FailureRatio = otherStageFactorValues._duncanChang_FailureRatio;
            _duncanChang_AtmosphericPressure = otherStageFactorValues._duncanChang_AtmosphericPressure;
            _duncanChang_PoissonsRatio = otherStageFactorValues._duncanChang_PoissonsRatio;
            _duncanChang_BulkModulusNumber = otherStageFactorValues._duncanChang_BulkModulusNumber;
            _duncanChang_BulkModulusExp = otherStageFactorValues._duncanChang_BulkModulusExp;
            _duncanChang_ResetYield = otherStageFactorValues._duncanChang_ResetYield;

            // NonLinear group, with its reset flag.
            _nonLinear_YoungsModulusResidual = otherStageFactorValues._nonLinear_YoungsModulusResidual;
            _nonLinear_PoissonsRatio = otherStageFactorValues._nonLinear_PoissonsRatio;
            _nonLinear_ResetYield = otherStageFactorValues._nonLinear_ResetYield;

            // Formula groups.
            _formula1_InitialE = otherStageFactorValues._formula1_InitialE;
            _formula1_Alpha = otherStageFactorValues._formula1_Alpha;
            _formula1_Pref = otherStageFactorValues._formula1_Pref;

            _formula2_InitialE = otherStageFactorValues._formula2_InitialE;
            _formula2_Alpha = otherStageFactorValues._formula2_Alpha;
            _formula2_Pref = otherStageFactorValues._formula2_Pref;
            _formula2_a = otherStageFactorValues._formula2_a;
            _formula2_b = otherStageFactorValues._formula2_b;
            _formula2_m = otherStageFactorValues._formula2_m;

            _formula3_a = otherStageFactorValues._formula3_a;
            _formula3_r = otherStageFactorValues._formula3_r;
            _formula3_TaoY = otherStageFactorValues._formula3_TaoY;
            _formula3_GMax = otherStageFactorValues._formula3_GMax;

            // Datum-dependent group.
            _datumdependent_YoungsModulus = otherStageFactorValues._datumdependent_YoungsModulus;
            _datumdependent_PoissonsRatio = otherStageFactorValues._datumdependent_PoissonsRatio;
            _datumdependent_YoungsModulusResidual = otherStageFactorValues._datumdependent_YoungsModulusResidual;

            // Groundwater group. The behavior type was already copied at the top of the method.
            _gw_permeability = otherStageFactorValues._gw_permeability;
            _gw_wcSat = otherStageFactorValues._gw_wcSat;
            _gw_wcRes = otherStageFactorValues._gw_wcRes;
            _gw_mv = otherStageFactorValues._gw_mv;
            _gw_k2k1Ratio = otherStageFactorValues._gw_k2k1Ratio;
            _gw_k3k1Ratio = otherStageFactorValues._gw_k3k1Ratio;
            _gw_k1Angle = otherStageFactorValues._gw_k1Angle;
            _gw_useAirEntryPressure = otherStageFactorValues._gw_useAirEntryPressure;
            _gw_airEntryPressure = otherStageFactorValues._gw_airEntryPressure;
            _gw_poreSizeIndex = otherStageFactorValues._gw_poreSizeIndex;
            _gw_bubblingPressure = otherStageFactorValues._gw_bubblingPressure;
            _gw_fredXingA = otherStageFactorValues._gw_fredXingA;
            _gw_fredXingB = otherStageFactorValues._gw_fredXingB;
            _gw_fredXingC = otherStageFactorValues._gw_fredXingC;
            _gw_gardnerA = otherStageFactorValues._gw_gardnerA;
            _gw_gardnerN = otherStageFactorValues._gw_gardnerN;
            _gw_vanGnuAlpha = otherStageFactorValues._gw_vanGnuAlpha;
            _gw_vanGnuN = otherStageFactorValues._gw_vanGnuN;
            _gw_useCustomM = otherStageFactorValues._gw_useCustomM;
            _gw_vanGnuM = otherStageFactorValues._gw_vanGnuM;
        }

        #region XML Serializer
        /// <summary>
        /// Loads the stage and each field from xStageFactors. Each Item call gets the field's
        /// current value as its fallback argument, so a key missing from the file leaves the value
        /// the object already had: 1.0 on a fresh object, or whatever an earlier load or edit left.
        /// No property events are raised.
        /// </summary>
        public override void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            // Reads the stage key that toXML wrote from Stage.UID.
            string stageKey = xStageFactors.Item("Stage", "");
            // Checking ContainsKey first keeps the indexer from being used with a key
            // ArbitraryData does not hold.
            if (xDoc.ArbitraryData.ContainsKey(stageKey))
            {
                // as gives null when the stored object is not a Stage, and _stage is then null.
                _stage = xDoc.ArbitraryData[stageKey] as Stage;
            }
            else
            {
                // An unknown stage key sends the values to BEFORE_FIRST, the same stage
                // restoreDefault uses.
                _stage = RS3Stage.BEFORE_FIRST;
            }

            // Each key here equals the property name, and toXML writes the same keys.
            _mohrCoulomb_TensileStrength = xStageFactors.Item("MohrCoulomb_TensileStrength", _mohrCoulomb_TensileStrength);
            _mohrCoulomb_FrictionAngle = xStageFactors.Item("MohrCoulomb_FrictionAngle", _mohrCoulomb_FrictionAngle);
            _mohrCoulomb_Cohesion = xStageFactors.Item("MohrCoulomb_Cohesion", _mohrCoulomb_Cohesion);
            _mohrCoulomb_TensileStrengthResidual = xStageFactors.Item("MohrCoulomb_TensileStrengthResidual", _mohrCoulomb_TensileStrengthResidual);
            _mohrCoulomb_FrictionAngleResidual = xStageFactors.Item("MohrCoulomb_FrictionAngleResidual", _mohrCoulomb_FrictionAngleResidual);
            _mohrCoulomb_CohesionResidual = xStageFactors.Item("MohrCoulomb_CohesionResidual", _mohrCoulomb_CohesionResidual);
            _mohrCoulomb_DilationAngle = xStageFactors.Item("MohrCoulomb_DilationAngle", _mohrCoulomb_DilationAngle);
            _mohrCoulomb_ResetYield = xStageFactors.Item("MohrCoulomb_ResetYield", _mohrCoulomb_ResetYield);
            _mohrCoulomb_UnsaturatedPhiB = xStageFactors.Item("MohrCoulomb_UnsaturatedPhiB", _mohrCoulomb_UnsaturatedPhiB);
            _mohrCoulomb_UnsaturatedAirEntry = xStageFactors.Item("MohrCoulomb_UnsaturatedAirEntry", _mohrCoulomb_UnsaturatedAirEntry);

            // Hoek-Brown keys.
            _hoekBrown_IntactCompressiveStrength = xStageFactors.Item("HoekBrown_IntactCompressiveStrength", _hoekBrown_IntactCompressiveStrength);
            _hoekBrown_mbParameterPeak = xStageFactors.Item("HoekBrown_mbParameterPeak", _hoekBrown_mbParameterPeak);
            _hoekBrown_sParameterPeak = xStageFactors.Item("HoekBrown_sParameterPeak", _hoekBrown_sParameterPeak);
            _hoekBrown_DilationParameter = xStageFactors.Item("HoekBrown_DilationParameter", _hoekBrown_DilationParameter);
            _hoekBrown_mbParameterResidual = xStageFactors.Item("HoekBrown_mbParameterResidual", _hoekBrown_mbParameterResidual);
            _hoekBrown_sParameterResidual = xStageFactors.Item("HoekBrown_sParameterResidual", _hoekBrown_sParameterResidual);

            // Drucker-Prager keys.
            _druckerPrager_TensileStrength = xStageFactors.Item("DruckerPrager_TensileStrength", _druckerPrager_TensileStrength);
            _druckerPrager_qParameterPeak = xStageFactors.Item("DruckerPrager_qParameterPeak", _druckerPrager_qParameterPeak);
            _druckerPrager_kParameterPeak = xStageFactors.Item("DruckerPrager_kParameterPeak", _druckerPrager_kParameterPeak);
            _druckerPrager_TensileStrengthResidual = xStageFactors.Item("DruckerPrager_TensileStrengthResidual", _druckerPrager_TensileStrengthResidual);
            _druckerPrager_qParameterResidual = xStageFactors.Item("DruckerPrager_qParameterResidual", _druckerPrager_qParameterResidual);
            _druckerPrager_kParameterResidual = xStageFactors.Item("DruckerPrager_kParameterResidual", _druckerPrager_kParameterResidual);
            _druckerPrager_DilationParameter = xStageFactors.Item("DruckerPrager_DilationParameter", _druckerPrager_DilationParameter);

            // Generalized Hoek-Brown keys, each starting with GenHoekBrown.
            _genHoekBrown_IntactCompressiveStrength = xStageFactors.Item("GenHoekBrown_IntactCompressiveStrength", _genHoekBrown_IntactCompressiveStrength);
            _genHoekBrown_mbParameterPeak = xStageFactors.Item("GenHoekBrown_mbParameterPeak", _genHoekBrown_mbParameterPeak);
            _genHoekBrown_aParameterPeak = xStageFactors.Item("GenHoekBrown_aParameterPeak", _genHoekBrown_aParameterPeak);
            _genHoekBrown_sParameterPeak = xStageFactors.Item("GenHoekBrown_sParameterPeak", _genHoekBrown_sParameterPeak);
            _genHoekBrown_DilationParameter = xStageFactors.Item("GenHoekBrown_DilationParameter", _genHoekBrown_DilationParameter);
            _genHoekBrown_mbParameterResidual = xStageFactors.Item("GenHoekBrown_mbParameterResidual", _genHoekBrown_mbParameterResidual);
            _genHoekBrown_aParameterResidual = xStageFactors.Item("GenHoekBrown_aParameterResidual", _genHoekBrown_aParameterResidual);
            _genHoekBrown_sParameterResidual = xStageFactors.Item("GenHoekBrown_sParameterResidual", _genHoekBrown_sParameterResidual);

            // Cam-Clay keys.
            _camClay_CriticalStateLineSlope = xStageFactors.Item("CamClay_CriticalStateLineSlope", _camClay_CriticalStateLineSlope);
            _camClay_Lambda = xStageFactors.Item("CamClay_Lambda", _camClay_Lambda);
            _camClay_Kappa = xStageFactors.Item("CamClay_Kappa", _camClay_Kappa);
            _camClay_Gamma = xStageFactors.Item("CamClay_Gamma", _camClay_Gamma);
            _camClay_N = xStageFactors.Item("CamClay_N", _camClay_N);
            _camClay_OCR = xStageFactors.Item("CamClay_OCR", _camClay_OCR);
            _camClay_Po = xStageFactors.Item("CamClay_Po", _camClay_Po);

            // Mohr-Coulomb-with-cap keys.
            _mohrCoulombWithCap_TensileStrength = xStageFactors.Item("MohrCoulombWithCap_TensileStrength", _mohrCoulombWithCap_TensileStrength);
            _mohrCoulombWithCap_FrictionAngle = xStageFactors.Item("MohrCoulombWithCap_FrictionAngle", _mohrCoulombWithCap_FrictionAngle);
            _mohrCoulombWithCap_Cohesion = xStageFactors.Item("MohrCoulombWithCap_Cohesion", _mohrCoulombWithCap_Cohesion);
            _mohrCoulombWithCap_DilationAngle = xStageFactors.Item("MohrCoulombWithCap_DilationAngle", _mohrCoulombWithCap_DilationAngle);

            // Softening-hardening keys.
            _softeningHardeningModel_TensileStrength = xStageFactors.Item("SofteningHardeningModel_TensileStrength", _softeningHardeningModel_TensileStrength);
            _softeningHardeningModel_FrictionAngle = xStageFactors.Item("SofteningHardeningModel_FrictionAngle", _softeningHardeningModel_FrictionAngle);
            _softeningHardeningModel_Cohesion = xStageFactors.Item("SofteningHardeningModel_Cohesion", _softeningHardeningModel_Cohesion);
            _softeningHardeningModel_DilationAngle = xStageFactors.Item("SofteningHardeningModel_DilationAngle", _softeningHardeningModel_DilationAngle);
            _softeningHardeningModel_HardeningProperty = xStageFactors.Item("SofteningHardeningModel_HardeningProperty", _softeningHardeningModel_HardeningProperty);

            // Barton Bandis keys.
            _bartonBandis_FrictionAngle = xStageFactors.Item("BartonBandis_FrictionAngle", _bartonBandis_FrictionAngle);
            _bartonBandis_JCS = xStageFactors.Item("BartonBandis_JCS", _bartonBandis_JCS);
            _bartonBandis_JRC = xStageFactors.Item("BartonBandis_JRC", _bartonBandis_JRC);
            _bartonBandis_DilationAngle = xStageFactors.Item("BartonBandis_DilationAngle", _bartonBandis_DilationAngle);

            _hyperbolic_AdhesionPeak = xStageFactors.Item("Hyperbolic_AdhesionPeak", _hyperbolic_AdhesionPeak);
            _hyperbolic_AdhesionResidual = xStageFactors.Item("Hyperbolic_AdhesionResidual", _hyperbolic_AdhesionPeak);
            _hyperbolic_FrictionAnglePeak = xStageFactors.Item("Hyperbolic_FrictionAnglePeak", _hyperbolic_FrictionAnglePeak);
            _hyperbolic_FrictionAngleResidual = xStageFactors.Item("Hyperbolic_FrictionAngleResidual", _hyperbolic_FrictionAngleResidual);
            // The dilation ratio is read from the key Hyperbolic_DilationAngle, the same key toXML
            // writes it under.
            _hyperbolic_DilationRatio = xStageFactors.Item("Hyperbolic_DilationAngle", _hyperbolic_DilationRatio);

            // Isotropic keys.
            _isotropic_YoungsModulus = xStageFactors.Item("Isotropic_YoungsModulus", _isotropic_YoungsModulus);
            _isotropic_PoissonsRatio = xStageFactors.Item("Isotropic_PoissonsRatio", _isotropic_PoissonsRatio);
            _isotropic_YoungsModulusResidual = xStageFactors.Item("Isotropic_YoungsModulusResidual", _isotropic_YoungsModulusResidual);

            // Transverse keys, using E1Ez and v1z as in the property names.
            _transverse_ShearModulus = xStageFactors.Item("Transverse_ShearModulus", _transverse_ShearModulus);
            _transverse_Angle = xStageFactors.Item("Transverse_Angle", _transverse_Angle);
            _transverse_E1Ez = xStageFactors.Item("Transverse_E1Ez", _transverse_E1Ez);
            _transverse_E2 = xStageFactors.Item("Transverse_E2", _transverse_E2);
            _transverse_v12 = xStageFactors.Item("Transverse_v12", _transverse_v12);
            _transverse_v1z = xStageFactors.Item("Transverse_v1z", _transverse_v1z);
            _transverse_ResetYield = xStageFactors.Item("Transverse_ResetYield", _transverse_ResetYield);

            // The orthotropic shear moduli are read from keys named after the properties, without
            // the G that the field names carry.
            _orthotropic_ShearModulusG12 = xStageFactors.Item("Orthotropic_ShearModulus12", _orthotropic_ShearModulusG12);
            _orthotropic_ShearModulusG13 = xStageFactors.Item("Orthotropic_ShearModulus13", _orthotropic_ShearModulusG13);
            _orthotropic_ShearModulusG23 = xStageFactors.Item("Orthotropic_ShearModulus23", _orthotropic_ShearModulusG23);
            _orthotropic_Angle = xStageFactors.Item("Orthotropic_Angle", _orthotropic_Angle);
            _orthotropic_E1 = xStageFactors.Item("Orthotropic_E1", _orthotropic_E1);
            _orthotropic_E2 = xStageFactors.Item("Orthotropic_E2", _orthotropic_E2);
            _orthotropic_Ez = xStageFactors.Item("Orthotropic_Ez", _orthotropic_Ez);
            _orthotropic_v12 = xStageFactors.Item("Orthotropic_v12", _orthotropic_v12);
            _orthotropic_v1z = xStageFactors.Item("Orthotropic_v1z", _orthotropic_v1z);
            _orthotropic_v2z = xStageFactors.Item("Orthotropic_v2z", _orthotropic_v2z);
            _orthotropic_ResetYield = xStageFactors.Item("Orthotropic_ResetYield", _orthotropic_ResetYield);

            // Duncan Chang keys.
            _duncanChang_ModulusNumber = xStageFactors.Item("DuncanChang_ModulusNumber", _duncanChang_ModulusNumber);
            _duncanChang_ModulusExp = xStageFactors.Item("DuncanChang_ModulusExp", _duncanChang_ModulusExp);
            _duncanChang_UnloadingModulusNumber = xStageFactors.Item("DuncanChang_UnloadingModulusNumber", _duncanChang_UnloadingModulusNumber);
            _duncanChang_FailureRatio = xStageFactors.Item("DuncanChang_FailureRatio", _duncanChang_FailureRatio);
            _duncanChang_AtmosphericPressure = xStageFactors.Item("DuncanChang_AtmosphericPressure", _duncanChang_AtmosphericPressure);
            _duncanChang_PoissonsRatio = xStageFactors.Item("DuncanChang_PoissonsRatio", _duncanChang_PoissonsRatio);
            _duncanChang_BulkModulusNumber = xStageFactors.Item("DuncanChang_BulkModulusNumber", _duncanChang_BulkModulusNumber);
            _duncanChang_BulkModulusExp = xStageFactors.Item("DuncanChang_BulkModulusExp", _duncanChang_BulkModulusExp);
            _duncanChang_ResetYield = xStageFactors.Item("DuncanChang_ResetYield", _duncanChang_ResetYield);

            // NonLinear keys.
            _nonLinear_YoungsModulusResidual = xStageFactors.Item("NonLinear_YoungsModulusResidual", _nonLinear_YoungsModulusResidual);
            _nonLinear_PoissonsRatio = xStageFactors.Item("NonLinear_PoissonsRatio", _nonLinear_PoissonsRatio);
            _nonLinear_ResetYield = xStageFactors.Item("NonLinear_ResetYield", _nonLinear_ResetYield);

            // Formula keys.
            _formula1_InitialE = xStageFactors.Item("Formula1_InitialE", _formula1_InitialE);
            _formula1_Alpha = xStageFactors.Item("Formula1_Alpha", _formula1_Alpha);
            _formula1_Pref = xStageFactors.Item("Formula1_Pref", _formula1_Pref);

            _formula2_InitialE = xStageFactors.Item("Formula2_InitialE", _formula2_InitialE);
            _formula2_Alpha = xStageFactors.Item("Formula2_Alpha", _formula2_Alpha);
            _formula2_Pref = xStageFactors.Item("Formula2_Pref", _formula2_Pref);
            _formula2_a = xStageFactors.Item("Formula2_a", _formula2_a);
            _formula2_b = xStageFactors.Item("Formula2_b", _formula2_b);
            _formula2_m = xStageFactors.Item("Formula2_m", _formula2_m);

            _formula3_a = xStageFactors.Item("Formula3_a", _formula3_a);
            _formula3_r = xStageFactors.Item("Formula3_r", _formula3_r);
            _formula3_TaoY = xStageFactors.Item("Formula3_TaoY", _formula3_TaoY);
            _formula3_GMax = xStageFactors.Item("Formula3_GMax", _formula3_GMax);

            // Datum-dependent keys, spelled DatumDependent.
            _datumdependent_YoungsModulus = xStageFactors.Item("DatumDependent_YoungsModulus", _datumdependent_YoungsModulus);
            _datumdependent_PoissonsRatio = xStageFactors.Item("DatumDependent_PoissonsRatio", _datumdependent_PoissonsRatio);
            _datumdependent_YoungsModulusResidual = xStageFactors.Item("DatumDependent_YoungsModulusResidual", _datumdependent_YoungsModulusResidual);

            // This reads into the existing instance rather than creating a new one.
            _phreaticCondition.fromXML(xStageFactors.ObjectElement("PhreaticCondition"), xDoc);
            // Groundwater keys. They follow the PhreaticCondition child element, but a key lookup
            // does not depend on that order.
            _gw_permeability = xStageFactors.Item("GW_Permeability", _gw_permeability);
            _gw_wcSat = xStageFactors.Item("GW_WCSat", _gw_wcSat);
            _gw_wcRes = xStageFactors.Item("GW_WCRes", _gw_wcRes);
            _gw_mv = xStageFactors.Item("GW_MV", _gw_mv);
            _gw_k2k1Ratio = xStageFactors.Item("GW_K2K1Ratio", _gw_k2k1Ratio);
            _gw_k3k1Ratio = xStageFactors.Item("GW_K3K1Ratio", _gw_k3k1Ratio);
            _gw_k1Angle = xStageFactors.Item("GW_K1Angle", _gw_k1Angle);
            _gw_useAirEntryPressure = xStageFactors.Item("GW_UseAirEntryPressure", _gw_useAirEntryPressure);
            _gw_airEntryPressure = xStageFactors.Item("GW_AirEntryPressure", _gw_airEntryPressure);
            _gw_poreSizeIndex = xStageFactors.Item("GW_PoreSizeIndex", _gw_poreSizeIndex);
            _gw_bubblingPressure = xStageFactors.Item("GW_BubblingPressure", _gw_bubblingPressure);
            _gw_fredXingA = xStageFactors.Item("GW_FredXingA", _gw_fredXingA);
            _gw_fredXingB = xStageFactors.Item("GW_FredXingB", _gw_fredXingB);
            _gw_fredXingC = xStageFactors.Item("GW_FredXingC", _gw_fredXingC);
            _gw_gardnerA = xStageFactors.Item("GW_GardnerA", _gw_gardnerA);
            _gw_gardnerN = xStageFactors.Item("GW_GardnerN", _gw_gardnerN);
            _gw_vanGnuAlpha = xStageFactors.Item("GW_VanGnuAlpha", _gw_vanGnuAlpha);
            _gw_vanGnuN = xStageFactors.Item("GW_VanGnuN", _gw_vanGnuN);
            _gw_useCustomM = xStageFactors.Item("GW_UseCustomM", _gw_useCustomM);
            _gw_vanGnuM = xStageFactors.Item("GW_VanGnuM", _gw_vanGnuM);

            // The behavior is read as an int with the current value as fallback, then cast back.
            // Any int is accepted by the cast.
            _materialBehaviorType = (MaterialData.MaterialBehaviorTypes)xStageFactors.Item("MaterialBehavior", (int)_materialBehaviorType);
        }

        /// <summary>
        /// Writes the stage and every field into xStageFactors and returns that same element. The
        /// keys must match the ones fromXML reads.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            // Only the stage's UID is written. Reading it back depends on that UID being a key in
            // the document's ArbitraryData.
            xStageFactors.Item("Stage", Stage.UID);

            // Field values follow in the same order fromXML reads them.
            xStageFactors.Item("MohrCoulomb_TensileStrength", _mohrCoulomb_TensileStrength);
            xStageFactors.Item("MohrCoulomb_FrictionAngle", _mohrCoulomb_FrictionAngle);
            xStageFactors.Item("MohrCoulomb_Cohesion", _mohrCoulomb_Cohesion);
            xStageFactors.Item("MohrCoulomb_TensileStrengthResidual", _mohrCoulomb_TensileStrengthResidual);
            xStageFactors.Item("MohrCoulomb_FrictionAngleResidual", _mohrCoulomb_FrictionAngleResidual);
            xStageFactors.Item("MohrCoulomb_CohesionResidual", _mohrCoulomb_CohesionResidual);
            xStageFactors.Item("MohrCoulomb_DilationAngle", _mohrCoulomb_DilationAngle);
            xStageFactors.Item("MohrCoulomb_ResetYield", _mohrCoulomb_ResetYield);
            xStageFactors.Item("MohrCoulomb_UnsaturatedPhiB", _mohrCoulomb_UnsaturatedPhiB);
            xStageFactors.Item("MohrCoulomb_UnsaturatedAirEntry", _mohrCoulomb_UnsaturatedAirEntry);
                       
            // Hoek-Brown values.
            xStageFactors.Item("HoekBrown_IntactCompressiveStrength", _hoekBrown_IntactCompressiveStrength);
            xStageFactors.Item("HoekBrown_mbParameterPeak", _hoekBrown_mbParameterPeak);
            xStageFactors.Item("HoekBrown_sParameterPeak", _hoekBrown_sParameterPeak);
            xStageFactors.Item("HoekBrown_DilationParameter", _hoekBrown_DilationParameter);
            xStageFactors.Item("HoekBrown_mbParameterResidual", _hoekBrown_mbParameterResidual);
            xStageFactors.Item("HoekBrown_sParameterResidual", _hoekBrown_sParameterResidual);

            // Drucker-Prager values.
            xStageFactors.Item("DruckerPrager_TensileStrength", _druckerPrager_TensileStrength);
            xStageFactors.Item("DruckerPrager_qParameterPeak", _druckerPrager_qParameterPeak);
            xStageFactors.Item("DruckerPrager_kParameterPeak", _druckerPrager_kParameterPeak);
            xStageFactors.Item("DruckerPrager_TensileStrengthResidual", _druckerPrager_TensileStrengthResidual);
            xStageFactors.Item("DruckerPrager_qParameterResidual", _druckerPrager_qParameterResidual);
            xStageFactors.Item("DruckerPrager_kParameterResidual", _druckerPrager_kParameterResidual);
            xStageFactors.Item("DruckerPrager_DilationParameter", _druckerPrager_DilationParameter);

            // Generalized Hoek-Brown values.
            xStageFactors.Item("GenHoekBrown_IntactCompressiveStrength", _genHoekBrown_IntactCompressiveStrength);
            xStageFactors.Item("GenHoekBrown_mbParameterPeak", _genHoekBrown_mbParameterPeak);
            xStageFactors.Item("GenHoekBrown_aParameterPeak", _genHoekBrown_aParameterPeak);
            xStageFactors.Item("GenHoekBrown_sParameterPeak", _genHoekBrown_sParameterPeak);
            xStageFactors.Item("GenHoekBrown_DilationParameter", _genHoekBrown_DilationParameter);
            xStageFactors.Item("GenHoekBrown_mbParameterResidual", _genHoekBrown_mbParameterResidual);
            xStageFactors.Item("GenHoekBrown_aParameterResidual", _genHoekBrown_aParameterResidual);
            xStageFactors.Item("GenHoekBrown_sParameterResidual", _genHoekBrown_sParameterResidual);

            // Cam-Clay values.
            xStageFactors.Item("CamClay_CriticalStateLineSlope", _camClay_CriticalStateLineSlope);
            xStageFactors.Item("CamClay_Lambda", _camClay_Lambda);
            xStageFactors.Item("CamClay_Kappa", _camClay_Kappa);
            xStageFactors.Item("CamClay_Gamma", _camClay_Gamma);
            xStageFactors.Item("CamClay_N", _camClay_N);
            xStageFactors.Item("CamClay_OCR", _camClay_OCR);
            xStageFactors.Item("CamClay_Po", _camClay_Po);

            // Mohr-Coulomb-with-cap values.
            xStageFactors.Item("MohrCoulombWithCap_TensileStrength", _mohrCoulombWithCap_TensileStrength);
            xStageFactors.Item("MohrCoulombWithCap_FrictionAngle", _mohrCoulombWithCap_FrictionAngle);
            xStageFactors.Item("MohrCoulombWithCap_Cohesion", _mohrCoulombWithCap_Cohesion);
            xStageFactors.Item("MohrCoulombWithCap_DilationAngle", _mohrCoulombWithCap_DilationAngle);

            // Softening-hardening values.
            xStageFactors.Item("SofteningHardeningModel_TensileStrength", _softeningHardeningModel_TensileStrength);
            xStageFactors.Item("SofteningHardeningModel_FrictionAngle", _softeningHardeningModel_FrictionAngle);
            xStageFactors.Item("SofteningHardeningModel_Cohesion", _softeningHardeningModel_Cohesion);
            xStageFactors.Item("SofteningHardeningModel_DilationAngle", _softeningHardeningModel_DilationAngle);
            xStageFactors.Item("SofteningHardeningModel_HardeningProperty", _softeningHardeningModel_HardeningProperty);

            // Barton Bandis values.
            xStageFactors.Item("BartonBandis_FrictionAngle", _bartonBandis_FrictionAngle);
            xStageFactors.Item("BartonBandis_JCS", _bartonBandis_JCS);
            xStageFactors.Item("BartonBandis_JRC", _bartonBandis_JRC);
            xStageFactors.Item("BartonBandis_DilationAngle", _bartonBandis_DilationAngle);

            // Hyperbolic values.
            xStageFactors.Item("Hyperbolic_AdhesionPeak", _hyperbolic_AdhesionPeak);
            xStageFactors.Item("Hyperbolic_AdhesionResidual", _hyperbolic_AdhesionResidual);
            xStageFactors.Item("Hyperbolic_FrictionAnglePeak", _hyperbolic_FrictionAnglePeak);
            xStageFactors.Item("Hyperbolic_FrictionAngleResidual", _hyperbolic_FrictionAngleResidual);
            // The dilation ratio is written under Hyperbolic_DilationAngle, the key fromXML reads
            // it from.
            xStageFactors.Item("Hyperbolic_DilationAngle", _hyperbolic_DilationRatio);

            // Isotropic values.
            xStageFactors.Item("Isotropic_YoungsModulus", _isotropic_YoungsModulus);
            xStageFactors.Item("Isotropic_PoissonsRatio", _isotropic_PoissonsRatio);
            xStageFactors.Item("Isotropic_YoungsModulusResidual", _isotropic_YoungsModulusResidual);

            // Transverse values.
            xStageFactors.Item("Transverse_ShearModulus", _transverse_ShearModulus);
            xStageFactors.Item("Transverse_Angle", _transverse_Angle);
            xStageFactors.Item("Transverse_E1Ez", _transverse_E1Ez);
            xStageFactors.Item("Transverse_E2", _transverse_E2);
            xStageFactors.Item("Transverse_v12", _transverse_v12);
            xStageFactors.Item("Transverse_v1z", _transverse_v1z);
            xStageFactors.Item("Transverse_ResetYield", _transverse_ResetYield);

            // Orthotropic shear moduli are written under the property names, matching fromXML.
            xStageFactors.Item("Orthotropic_ShearModulus12", _orthotropic_ShearModulusG12);
            xStageFactors.Item("Orthotropic_ShearModulus13", _orthotropic_ShearModulusG13);
            xStageFactors.Item("Orthotropic_ShearModulus23", _orthotropic_ShearModulusG23);
            xStageFactors.Item("Orthotropic_Angle", _orthotropic_Angle);
            xStageFactors.Item("Orthotropic_E1", _orthotropic_E1);
            xStageFactors.Item("Orthotropic_E2", _orthotropic_E2);
            xStageFactors.Item("Orthotropic_Ez", _orthotropic_Ez);
            xStageFactors.Item("Orthotropic_v12", _orthotropic_v12);
            xStageFactors.Item("Orthotropic_v1z", _orthotropic_v1z);
            xStageFactors.Item("Orthotropic_v2z", _orthotropic_v2z);
            xStageFactors.Item("Orthotropic_ResetYield", _orthotropic_ResetYield);

            // Duncan Chang values.
            xStageFactors.Item("DuncanChang_ModulusNumber", _duncanChang_ModulusNumber);
            xStageFactors.Item("DuncanChang_ModulusExp", _duncanChang_ModulusExp);
            xStageFactors.Item("DuncanChang_UnloadingModulusNumber", _duncanChang_UnloadingModulusNumber);
            xStageFactors.Item("DuncanChang_FailureRatio", _duncanChang_FailureRatio);
            xStageFactors.Item("DuncanChang_AtmosphericPressure", _duncanChang_AtmosphericPressure);
            xStageFactors.Item("DuncanChang_PoissonsRatio", _duncanChang_PoissonsRatio);
            xStageFactors.Item("DuncanChang_BulkModulusNumber", _duncanChang_BulkModulusNumber);
            xStageFactors.Item("DuncanChang_BulkModulusExp", _duncanChang_BulkModulusExp);
            xStageFactors.Item("DuncanChang_ResetYield", _duncanChang_ResetYield);

            // NonLinear values.
            xStageFactors.Item("NonLinear_YoungsModulusResidual", _nonLinear_YoungsModulusResidual);
            xStageFactors.Item("NonLinear_PoissonsRatio", _nonLinear_PoissonsRatio);
            xStageFactors.Item("NonLinear_ResetYield", _nonLinear_ResetYield);

            // Formula values.
            xStageFactors.Item("Formula1_InitialE", _formula1_InitialE);
            xStageFactors.Item("Formula1_Alpha", _formula1_Alpha);
            xStageFactors.Item("Formula1_Pref", _formula1_Pref);

            xStageFactors.Item("Formula2_InitialE", _formula2_InitialE);
            xStageFactors.Item("Formula2_Alpha", _formula2_Alpha);
            xStageFactors.Item("Formula2_Pref", _formula2_Pref);
            xStageFactors.Item("Formula2_a", _formula2_a);
            xStageFactors.Item("Formula2_b", _formula2_b);
            xStageFactors.Item("Formula2_m", _formula2_m);

            xStageFactors.Item("Formula3_a", _formula3_a);
            xStageFactors.Item("Formula3_r", _formula3_r);
            xStageFactors.Item("Formula3_TaoY", _formula3_TaoY);
            xStageFactors.Item("Formula3_GMax", _formula3_GMax);

            // Datum-dependent values.
            xStageFactors.Item("DatumDependent_YoungsModulus", _datumdependent_YoungsModulus);
            xStageFactors.Item("DatumDependent_PoissonsRatio", _datumdependent_PoissonsRatio);
            xStageFactors.Item("DatumDependent_YoungsModulusResidual", _datumdependent_YoungsModulusResidual);
            
            // The condition is written as a child element named PhreaticCondition, built with its
            // runtime type. fromXML finds it by that same element name.
            xStageFactors.Add(_phreaticCondition.toXML(new XObjectElement("PhreaticCondition", _phreaticCondition.GetType()), xDoc));
            // Groundwater values.
            xStageFactors.Item("GW_Permeability", _gw_permeability);
            xStageFactors.Item("GW_WCSat", _gw_wcSat);
            xStageFactors.Item("GW_WCRes", _gw_wcRes);
            xStageFactors.Item("GW_MV", _gw_mv);
            xStageFactors.Item("GW_K2K1Ratio", _gw_k2k1Ratio);
            xStageFactors.Item("GW_K3K1Ratio", _gw_k3k1Ratio);
            xStageFactors.Item("GW_K1Angle", _gw_k1Angle);
            xStageFactors.Item("GW_UseAirEntryPressure", _gw_useAirEntryPressure);
            xStageFactors.Item("GW_AirEntryPressure", _gw_airEntryPressure);
            xStageFactors.Item("GW_PoreSizeIndex", _gw_poreSizeIndex);
            xStageFactors.Item("GW_BubblingPressure", _gw_bubblingPressure);
            xStageFactors.Item("GW_FredXingA", _gw_fredXingA);
            xStageFactors.Item("GW_FredXingB", _gw_fredXingB);
            xStageFactors.Item("GW_FredXingC", _gw_fredXingC);
            xStageFactors.Item("GW_GardnerA", _gw_gardnerA);
            xStageFactors.Item("GW_GardnerN", _gw_gardnerN);
            xStageFactors.Item("GW_VanGnuAlpha", _gw_vanGnuAlpha);
            xStageFactors.Item("GW_VanGnuN", _gw_vanGnuN);
            xStageFactors.Item("GW_UseCustomM", _gw_useCustomM);
            xStageFactors.Item("GW_VanGnuM", _gw_vanGnuM);

            // The behavior enum is written as its int value, matching the int read in fromXML.
            xStageFactors.Item("MaterialBehavior", (int)_materialBehaviorType);

            // The element passed in is returned, now holding all the written values.
            return xStageFactors;
        }
        #endregion
        #endregion
    }
}
