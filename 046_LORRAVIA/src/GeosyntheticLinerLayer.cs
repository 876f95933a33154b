/*
 * Holds the inputs of a geosynthetic liner layer: tensile modulus, peak and residual tensile
 * strength, a plastic/elastic flag, descriptive text, and a set of reduction factors and
 * strengths. Each settable property stores its value and raises a change notification, most of
 * them only when the value differs. The staged accessors scale the stored modulus or strengths by
 * a per-stage or per-relative-stage factor when the staging check passes, and otherwise return the
 * base value. restoreDefaults, clone, toXML, fromXML and ConvertToUnit all work on the same
 * backing fields, so a new field has to be added to each of them to survive reset, copying, saving
 * and unit changes.
 */
using System.ComponentModel;

namespace LORRAVIA
{
    public class GeosyntheticLinerLayer : LinerLayer
    {
        /// <summary>
        /// Plain public field with no change notification; restoreDefaults resets it to an empty
        /// string, and toXML writes a placeholder token in its place when it is null.
        /// </summary>
        public string CommonType;
        string _shortDescription;
        string _commonTypeTooltip;
        double _creep;
        double _chem;
        int _connections;
        double _extrap;
        double _weather;
        double _installation;
        double _deterioration;
        double _factor_of_safety;
        double _long_term_strength;
        double _allowable_strength;
        bool _is_long_term_strength;

        /// <summary>
        /// Only handed to the constructor of clones, so every copy refers to the same ancestor
        /// object; nothing else in this class reads it.
        /// </summary>
        LinerLayerData _ancestor;

        [DisplayName("Short Description")]
        [DisplayPropertyAttribute("Common Type", "ShortDescription")]
        [SearchableProperty(true, true)]
        public string ShortDescription
        {
            // Null, empty or whitespace-only text reads back as "None", so after restoreDefaults
            // sets "" the getter returns "None".
            get { return string.IsNullOrWhiteSpace(_shortDescription) ? "None" : _shortDescription; }
            set
            {
                if (_shortDescription != value)
                {
                    string tmp = _shortDescription;
                    // Blank input is stored as "None", which matches what the getter shows, while
                    // the notification carries the raw value passed in.
                    _shortDescription = string.IsNullOrWhiteSpace(value) ? "None" : value;
                    RaisePropertyChanged("ShortDescription", tmp, value);
                }
            }
        }


        public string CommonTypeTooltip
        {
            get { return _commonTypeTooltip; }
            set
            {
                if (_commonTypeTooltip != value)
                {
                    string tmp = _commonTypeTooltip;
                    _commonTypeTooltip = value;
                    RaisePropertyChanged("CommonTypeTooltip", tmp, value);
                }
            }
        }

        
        #region Waste Factor Reduction Factors
        /// <summary>
        /// Every property in this region follows the same pattern: compare with the backing field,
        /// store, then notify with the old and new value. None of them checks ranges, so zero or
        /// negative factors are accepted as given.
        /// </summary>
        [DisplayName("Creep")]
        [SearchableProperty(true, true)]
        public double Creep
        {
            get { return _creep; }
            set
            {
                if (_creep != value)
                {
                    double tmp = _creep;
                    _creep = value;
                    RaisePropertyChanged("Creep", tmp, value);
                }
            }
        }

        public double Chem
        {
            get { return _chem; }
            set
            {
                if (_chem != value)
                {
                    double tmp = _chem;
                    _chem = value;
                    RaisePropertyChanged("Chem", tmp, value);
                }
            }
        }

        /// <summary>
        /// The only integer in this group; restoreDefaults sets it to 4.
        /// </summary>
        public int Connections
        {
            get { return _connections; }
            set
            {
                if (_connections != value)
                {
                    int tmp = _connections;
                    _connections = value;
                    RaisePropertyChanged("Connections", tmp, value);
                }
            }
        }

        public double Extrap
        {
            get { return _extrap; }
            set
            {
                if (_extrap != value)
                {
                    double tmp = _extrap;
                    _extrap = value;
                    RaisePropertyChanged("Extrap", tmp, value);
                }
            }
        }

        public double Weather
        {
            get { return _weather; }
            set
            {
                if (_weather != value)
                {
                    double tmp = _weather;
                    _weather = value;
                    RaisePropertyChanged("Weather", tmp, value);
                }
            }
        }

        [DisplayName("Installation")]
        [SearchableProperty(true, true)]
        public double Installation
        {
            get { return _installation; }
            set
            {
                if (_installation != value)
                {
                    double tmp = _installation;
                    _installation = value;
                    RaisePropertyChanged("Installation", tmp, value);
                }
            }
        }

        [DisplayName("Deterioration")]
        [SearchableProperty(true, true)]
        public double Deterioration
        {
            get { return _deterioration; }
            set
            {
                if (_deterioration != value)
                {
                    double tmp = _deterioration;
                    _deterioration = value;
                    RaisePropertyChanged("Deterioration", tmp, value);
                }
            }
        }

        [DisplayName("Factor of Safety")]
        [SearchableProperty(true, true)]
        public double FactorOfSafety
        {
            get { return _factor_of_safety; }
            set
            {
                if (_factor_of_safety != value)
                {
                    double tmp = _factor_of_safety;
                    _factor_of_safety = value;
                    RaisePropertyChanged("FactorOfSafety", tmp, value);
                }
            }
        }

        [DisplayName("Long Term Strength")]
        [SearchableProperty(true, true)]
        public double LongTermStrength
        {
            get { return _long_term_strength; }
            set
            {
                if (_long_term_strength != value)
                {
                    double tmp = _long_term_strength;
                    _long_term_strength = value;
                    RaisePropertyChanged("LongTermStrength", tmp, value);
                }
            }
        }

        [DisplayName("Allowable Strength")]
        [SearchableProperty(true, true)]
        public double AllowableStrength
        {
            get { return _allowable_strength; }
            set
            {
                if (_allowable_strength != value)
                {
                    double tmp = _allowable_strength;
                    _allowable_strength = value;
                    RaisePropertyChanged("AllowableStrength", tmp, value);
                }
            }
        }

        /// <summary>
        /// Stored, cloned and persisted along with the factors, but nothing in this class reads it.
        /// </summary>
        public bool IsLongTermStrength
        {
            get { return _is_long_term_strength; }
            set
            {
                if (_is_long_term_strength != value)
                {
                    bool tmp = _is_long_term_strength;
                    _is_long_term_strength = value;
                    RaisePropertyChanged("IsLongTermStrength", tmp, value);
                }
            }
        }
        #endregion

        /// <summary>
        /// Base modulus in the project's current stiffness units; the staged accessors multiply a
        /// copy of it and never change the field.
        /// </summary>
        double tensile_modulus;
        /// <summary>
        /// clone, restoreDefaults, toXML and fromXML leave this field alone, so it is neither
        /// copied, reset nor saved and starts as null in every new instance.
        /// </summary>
        System.Collections.Generic.Dictionary<Stage, double> _tensileModulusStageFactors;

        public GeosyntheticLinerLayer(LinerLayerData ancestor)
        {
            _ancestor = ancestor;
        }

        protected override void OnLinerLayerTypeChange()
        {
        }

        // Stage Upgrade: Implementation of Stage factors for Geosynthetics
        public double TensileModulusAtStage(Stage s, LORRAVIA.StageFactors.StageDictionary<LinerStageFactors> StageFactors, bool is_stage_prop_on)
        {
            // When the staging check fails, for example with stage properties switched off, the
            // unscaled modulus is returned unchanged.
            if (!IsStaged(s, StageFactors, is_stage_prop_on))
                return tensile_modulus;

            // Staged value is the base times this stage's geosynthetic modulus factor: a modulus
            // of 0.2 with a factor of 1.5 gives 0.3.
            return tensile_modulus * (StageFactors[s]).Geosynthetic_TensileModulus;
        }

        // RStage
        public double TensileModulusAtRelativeStage(int dstage, System.Collections.Generic.SortedDictionary<int, LinerRelativeStageFactors> rSF, bool is_stage_prop_on)
        {
            // Same rule as the absolute-stage version, but the factor comes from the
            // relative-stage table keyed by the stage offset dstage.
            if (!IsRelativeStaged(dstage, rSF, is_stage_prop_on))
                return tensile_modulus;

            // The dictionary indexer throws if dstage is not a key, so this line is only reached
            // after the check above has passed.
            return tensile_modulus * (rSF[dstage]).Geosynthetic_TensileModulus;
        }

        [DisplayProperty("Tensile Modulus", "[0,inf)", Unit.UnitType.STIFFNESS, "Tensile_modulus")]
        public double Tensile_modulus
        {
            get { return tensile_modulus; }
            set
            {
                // Unlike most setters here, there is no equality check: every assignment stores
                // the value and notifies, using the overload that passes only the property name.
                tensile_modulus = value;
                RaisePropertyChanged("Tensile_modulus");
            }
        }

        public System.Collections.Generic.Dictionary<Stage, double> TensileModulusStageFactors
        {
            get { return _tensileModulusStageFactors; }
            set
            {
                // Dictionary.Equals compares references, so assigning a different dictionary with
                // the same contents still counts as a change and raises a notification.
                if (!value.Equals(_tensileModulusStageFactors))
                {
                    System.Collections.Generic.Dictionary<Stage, double> tmp = _tensileModulusStageFactors;
                    _tensileModulusStageFactors = value;
                    RaisePropertyChanged("TensileModulusStageFactors", tmp, value);
                }
            }
        }

        [DisplayProperty("Material Type", "IsPlastic")]
        [ComboProperty(typeof(eIsPlasticMaterial))]
        public bool IsPlastic
        {
            // The setter notifies the two strength properties rather than IsPlastic itself,
            // because their getters return 0 or the stored value depending on this flag.
            get { return isPlastic; }
            set
            {
                isPlastic = value;
                RaisePropertyChanged("Tensile_strength_peak");
                RaisePropertyChanged("Tensile_strength_residual");
            }
        }

        public bool IsElastic
        {
            // Read-only complement of IsPlastic; it has no backing field of its own.
            get { return !isPlastic; }
        }

        double tensile_strength_peak;
        // Stage Upgrade: Implementation of Stage factors for Geosynthetics
        public double TensileStrengthPeakAtStage(Stage s, LORRAVIA.StageFactors.StageDictionary<LinerStageFactors> StageFactors, bool is_stage_prop_on)
        {
            if (!IsStaged(s, StageFactors, is_stage_prop_on))
                return tensile_strength_peak;
            
            // Peak strength of 0.01 with a stage factor of 0.5 gives 0.005. The staged accessors
            // read the field directly, so they ignore IsPlastic.
            return tensile_strength_peak * (StageFactors[s]).Geosynthetic_TensileStrength;
        }

        //RStage
        public double TensileStrengthPeakAtRelativeStage(int dstage, System.Collections.Generic.SortedDictionary<int, LinerRelativeStageFactors> rSF, bool is_stage_prop_on)
        {
            if (!IsRelativeStaged(dstage, rSF, is_stage_prop_on))
                return tensile_strength_peak;

            return tensile_strength_peak * (rSF[dstage]).Geosynthetic_TensileStrength;
        }

        [DisplayProperty("Tensile Strength (peak)", "[0,inf)", Unit.UnitType.STIFFNESS, "Tensile_strength_peak")]
        public double Tensile_strength_peak
        {
            get
            {
                // Elastic material reads as 0 while the stored value is kept, so switching back to
                // plastic brings the earlier peak strength back.
                double ret = 0;
                if (IsPlastic)
                {
                    ret = tensile_strength_peak;
                }

                return ret;
            }
            set
            {
                // The comparison uses the raw field rather than the getter, so a value can still
                // be written and kept while the material is elastic.
                if (value == tensile_strength_peak)
                {
                    return;
                }
                double tmp = tensile_strength_peak;
                tensile_strength_peak = value;
                RaisePropertyChanged("Tensile_strength_peak", tmp, value);
            }
        }

                double tensile_strength_residual;
        public double TensileStrengthResidualAtStage(Stage s, LORRAVIA.StageFactors.StageDictionary<LinerStageFactors> StageFactors, bool is_stage_prop_on)
        {
            if (!IsStaged(s, StageFactors, is_stage_prop_on))
                return tensile_strength_residual;

            // Residual strength is scaled by its own residual factor, separate from the
            // peak-strength factor.
            return tensile_strength_residual * (StageFactors[s]).Geosynthetic_TensileStrengthResidual;
        }

        //RStage
        public double TensileStrengthResidualAtRelativeStage(int dstage, System.Collections.Generic.SortedDictionary<int, LinerRelativeStageFactors> rSF, bool is_stage_prop_on)
        {
            if (!IsRelativeStaged(dstage, rSF, is_stage_prop_on))
                return tensile_strength_residual;

            return tensile_strength_residual * (rSF[dstage]).Geosynthetic_TensileStrengthResidual;
        }

        [DisplayProperty("Tensile Strength (residual)", "[0,inf)", Unit.UnitType.STIFFNESS, "Tensile_strength_residual")]
        public double Tensile_strength_residual
        {
            get
            {
                // As with peak strength, elastic material reads as 0 but the stored residual value
                // is kept for when the flag is switched back.
                double ret = 0;
                if (IsPlastic)
                {
                    ret = tensile_strength_residual;
                }

                return ret;
            }
            set
            {
                if (value == tensile_strength_residual)
                {
                    return;
                }
                double tmp = tensile_strength_residual;
                tensile_strength_residual = value;
                RaisePropertyChanged("Tensile_strength_residual", tmp, value);
            }
        }

        public override LinerLayer clone()
        {
            // The initializer writes backing fields directly, so the copy raises no change
            // notifications. _tensileModulusStageFactors is not copied, so the clone starts with
            // it null.
            return new GeosyntheticLinerLayer(_ancestor)
            {
                tensile_modulus = this.tensile_modulus,
                isPlastic = this.isPlastic,
                tensile_strength_peak = this.tensile_strength_peak,
                tensile_strength_residual = this.tensile_strength_residual,
                CommonType = this.CommonType,
                _commonTypeTooltip = this._commonTypeTooltip,
                _shortDescription = this._shortDescription,
                _creep = this._creep,
                _installation = this._installation,
                _deterioration = this._deterioration,
                _factor_of_safety = this._factor_of_safety,
                _long_term_strength = this._long_term_strength,
                _allowable_strength = this._allowable_strength,
                _is_long_term_strength = this._is_long_term_strength,
                _chem = this._chem,
                _connections = this._connections,
                _extrap = this._extrap,
                _weather = this._weather
            };
        }

        public override void restoreDefaults(Units units)
        {
            // Base defaults are applied first. The fields here are then set directly, without
            // notifications.
            base.restoreDefaults(units);
            // The default stiffnesses are given in MN/m and converted into the project's current
            // units, rounded to 3 decimals.
            tensile_modulus = units.convert_stiffness(0.2, 3);
            // Layers start elastic, so the peak and residual getters return 0 until IsPlastic is
            // set to true.
            isPlastic = false;
            tensile_strength_peak = units.convert_stiffness(0.01, 3);
            tensile_strength_residual = units.convert_stiffness(0.0, 3);
            CommonType = "";
            _commonTypeTooltip = "";
            _shortDescription = "";
            // Creep, installation, deterioration and the factor of safety all default to 1.1,
            // weather to 1.0, and chem and extrap to 0.
            _creep = 1.1;
            _installation = 1.1;
            _deterioration = 1.1;
            _factor_of_safety = 1.1;
            _long_term_strength = 0.0;
            _allowable_strength = 0.0;
            _chem = 0;
            _connections = 4;
            _extrap = 0;
            _weather = 1.0;
            _is_long_term_strength = false;
        }

        public override double getThickness(Stage s, LORRAVIA.StageFactors.StageDictionary<LinerStageFactors> StageFactors, bool is_stage_prop_on)
        {
            // Thickness is a constant 0.5 whatever the stage, factors or staging flag.
            return 0.5;
        }

        //rstage
        public override double getThicknessAtRelativeStage(int dstage, System.Collections.Generic.SortedDictionary<int, LinerRelativeStageFactors> rsf, bool is_stage_prop_on)
        {
            return 0.5;
        }

        public override XObjectElement toXML(XObjectElement xLiners, XDocumentWithMetadata xDoc)
        {
            // The base class writes into the same element first, so the keys added below must not
            // clash with its keys.
            base.toXML(xLiners, xDoc);

            xLiners.Item("tensile_modulus", tensile_modulus);
            xLiners.Item("isPlastic", isPlastic);
            xLiners.Item("tensile_strength_peak", tensile_strength_peak);
            xLiners.Item("tensile_strength_residual", tensile_strength_residual);
            // Null strings are replaced by a fixed placeholder token instead of being written as
            // null.
            xLiners.Item("_commonType", CommonType == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : CommonType);
            xLiners.Item("_commonTypeTooltip", CommonTypeTooltip == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : _commonTypeTooltip);
            // ShortDescription never returns null, so this writes the getter's value, which is
            // "None" when the field is blank.
            xLiners.Item("_shortDescription", ShortDescription == null ? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}" : ShortDescription);
            xLiners.Item("_creep", _creep);
            xLiners.Item("_installation", _installation);
            xLiners.Item("_deterioration", _deterioration);
            xLiners.Item("_factor_of_safety", _factor_of_safety);
            xLiners.Item("_long_term_strength", _long_term_strength);
            xLiners.Item("_allowable_strength", _allowable_strength);
            xLiners.Item("_is_long_term_strength", _is_long_term_strength);
            xLiners.Item("_chem", _chem);
            xLiners.Item("_connections", _connections);
            xLiners.Item("_extrap", _extrap);
            xLiners.Item("_weather", _weather);

            return xLiners;
        }

        public override void fromXML(XObjectElement xLiners, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xLiners, xDoc);

            // Each read passes the field's current value as the second argument, so whatever the
            // field holds before loading is what that argument carries.
            tensile_modulus = xLiners.Item("tensile_modulus", tensile_modulus);
            isPlastic = xLiners.Item("isPlastic", isPlastic);
            tensile_strength_peak = xLiners.Item("tensile_strength_peak", tensile_strength_peak);
            tensile_strength_residual = xLiners.Item("tensile_strength_residual", tensile_strength_residual);
            CommonType = xLiners.Item("_commonType", CommonType);
            // Passes the tooltip through its getter, which returns the same field without
            // substitution.
            _commonTypeTooltip = xLiners.Item("_commonTypeTooltip", CommonTypeTooltip);
            // Reads into the raw field, so a blank value only turns into "None" when read through
            // the ShortDescription getter.
            _shortDescription = xLiners.Item("_shortDescription", _shortDescription);
            _creep = xLiners.Item("_creep", _creep);
            _installation = xLiners.Item("_installation", _installation);
            _deterioration = xLiners.Item("_deterioration", _deterioration);
            _factor_of_safety = xLiners.Item("_factor_of_safety", _factor_of_safety);
            _long_term_strength = xLiners.Item("_long_term_strength", _long_term_strength);
            _allowable_strength = xLiners.Item("_allowable_strength", _allowable_strength);
            _is_long_term_strength = xLiners.Item("_is_long_term_strength", _is_long_term_strength);
            _chem = xLiners.Item("_chem", _chem);
            _connections = xLiners.Item("_connections", _connections);
            _extrap = xLiners.Item("_extrap", _extrap);
            _weather = xLiners.Item("_weather", _weather);
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Only these five stiffness-type values are converted; the reduction factors,
            // Connections and the flags are left as they are. Using the public setters makes each
            // conversion raise change notifications.
            Tensile_modulus = Units.SpecialConversions(tensile_modulus, oldUnit, newUnit, Unit.UnitType.STIFFNESS);
            Tensile_strength_peak = Units.SpecialConversions(tensile_strength_peak, oldUnit, newUnit, Unit.UnitType.STIFFNESS);
            Tensile_strength_residual = Units.SpecialConversions(tensile_strength_residual, oldUnit, newUnit, Unit.UnitType.STIFFNESS);
            LongTermStrength = Units.SpecialConversions(_long_term_strength, oldUnit, newUnit, Unit.UnitType.STIFFNESS);
            AllowableStrength = Units.SpecialConversions(_allowable_strength, oldUnit, newUnit, Unit.UnitType.STIFFNESS);
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree = new RFCPropertyTree(this);
            // Nodes are added by property name, so these strings must match the property names
            // exactly.
            if (ShortDescription != "")
                tree.AddNodeToRoot("ShortDescription");
            tree.AddNodeToRoot("Tensile_modulus");
            tree.AddNodeToRoot("IsPlastic");
            // Strength nodes appear only for plastic material, which matches their getters
            // returning 0 when the material is elastic.
            if (IsPlastic)
            {
                tree.AddNodeToRoot("Tensile_strength_peak");
                tree.AddNodeToRoot("Tensile_strength_residual");
            }
            return tree;
        }
    }
}
