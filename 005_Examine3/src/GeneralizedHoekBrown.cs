/*
 * Extends the Hoek-Brown strength with the a exponent and a nested GSIParameters object, so a
 * material can be defined directly by mb, s and a or through GSI, mi and d. Setting GSI, MI or
 * D_FACTOR stores the value in the nested object and immediately recomputes mb, s and a with
 * computeMBAS. GSIParameters also holds the inputs for the rock mass elastic modulus and computes
 * it through updateERM. That calculation works in MPa and converts the result back to the caller's
 * units. Copying, unit conversion, default restoration and XML round-trips call the base class
 * first and then handle a and the GSI data.
 */
using System;
using LORRAVIA;

using Examine3;

namespace Examine3
{   public class GeneralizedHoekBrownStrength : HoekBrownStrength
{
    /// <summary>
    /// Starts true, so a new material is defined by GSI, mi and d. The setter raises no change
    /// notification and recomputes nothing.
    /// </summary>
    private bool _usingGSI_MI_D_Calc = true;
    [DisplayProperty("Define by", "UsingGSI_MI_D_Calc")]
    [ComboProperty(typeof(DefineType))]
    [ResettingProperty()]
    public bool UsingGSI_MI_D_Calc
    {
        get { return _usingGSI_MI_D_Calc; }
        set { _usingGSI_MI_D_Calc = value; }
    }

    protected double _aParameter;
    protected GSIParameters _gsiParameters;

    /// <summary>
    /// The constructor creates an empty GSIParameters whose fields hold their type defaults until
    /// restoreDefaults, copyFrom, fromXML or a clone fills them.
    /// </summary>
    public GeneralizedHoekBrownStrength(MaterialData m) : base(m) { initialize(); }

    void initialize()
    {
        _gsiParameters = new GSIParameters();
    }

    /// <summary>
    /// The object initializer runs after the constructor, so the freshly created GSIParameters is
    /// replaced by an independent clone. Fields are assigned directly, so the new object raises no
    /// change notifications.
    /// </summary>
    public override MaterialStrength internal_clone(MaterialData m)
    {
        return new GeneralizedHoekBrownStrength(m)
        {   _intactCompressiveStrength = this.IntactCompressiveStrength, 
            _mbParameter = this.MbParameter, _aParameter = this.AParameter, _sParameter = this.SParameter, 
            _gsiParameters = this._gsiParameters.clone(),
            _usingGSI_MI_D_Calc = this._usingGSI_MI_D_Calc
        };
    }

    public override void restoreDefaults(Units units)
    {
        base.restoreDefaults(units);
        // GsiParameters.restoreDefaults writes the nested object directly, bypassing the outer
        // GSI, MI and D_FACTOR setters. Because of that, mb, s and a are not recomputed from the
        // restored GSI of 50.
        this.AParameter = 0.5; // does not depend on units
        this._gsiParameters.restoreDefaults(units);
    }

    public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
    {
        base.toXML(xStrength, xDoc);
        xStrength.Item("AParameter", this._aParameter);
        xStrength.Item("UsingGSI_MI_D_Calc", this._usingGSI_MI_D_Calc);
        // Written as a child element named GSIParameters, which fromXML looks up by the same name.
        xStrength.Add(_gsiParameters.toXML(new XObjectElement("GSIParameters", typeof(GSIParameters)), xDoc));
        return xStrength;
    }

    public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
    {
        base.fromXML(xStrength, xDoc);

        _aParameter = xStrength.Item("AParameter", _aParameter);
        _usingGSI_MI_D_Calc = xStrength.Item("UsingGSI_MI_D_Calc", _usingGSI_MI_D_Calc);
        var tempElement = xStrength.ObjectElement("GSIParameters");
        // A document without this element leaves the current GSI values in place.
        if (tempElement != null)
        {
            _gsiParameters.fromXML(tempElement, xDoc);
        }
    }

    public override void copyFrom(MaterialStrength s, bool usePeak = true)
    {
        base.copyFrom(s, usePeak);
        GeneralizedHoekBrownStrength temp;
        if ((temp = s as GeneralizedHoekBrownStrength) != null)
        {
            // a is copied only when usePeak is true, while the GSI inputs are copied either way.
            // The define-by flag stays as it is, and a source of another strength type gets only
            // the base copy.
            if (usePeak)
                this.AParameter = temp.AParameter;
            this._gsiParameters.copyFrom(temp.GsiParameters);
        }
    }

    public override void ConvertToUnit(Units oldUnit, Units newUnit)
    {
        base.ConvertToUnit(oldUnit, newUnit);
        // Within the GSI data only GHD_Ei is converted, as a pressure.
        this.GsiParameters.ConvertToUnit(oldUnit, newUnit);
    }


    [System.ComponentModel.DisplayName("a")]
    [SearchableProperty(true, true)]
    [DisplayProperty("a Parameter", "(0,1]", Unit.UnitType.UNITLESS, "AParameter")]
    public double AParameter
    {   get { return _aParameter; }
        set
        {
            if (_aParameter != value)
            {
                var oldValue = _aParameter;
                _aParameter = value;
                RaisePropertyChanged(nameof(AParameter), oldValue, value);
            }
        }
    }

    [DisplayProperty("GSI", "(0,inf)", Unit.UnitType.UNITLESS, "GSI")]
    [SubDialogProperty()]
    [ResettingProperty()]
    public double GSI
    {
        get
        {
            return GsiParameters.GSI;
        }
        set
        {
            // The nested value is written before computeMBAS runs, so the recomputation sees it.
            // For example, GSI 50, mi 10 and d 0 give mb ≈ 1.677, s ≈ 0.00386 and a ≈ 0.5057.
            GsiParameters.GSI = value;
            computeMBAS(this.MI, value, this.D_FACTOR);
        }
    }

    [DisplayProperty("mi", "(0,inf)", Unit.UnitType.UNITLESS, "MI")]
    [SubDialogProperty()]
    [ResettingProperty()]
    public double MI
    {
        get
        {
            return GsiParameters.IntactRockConstantMI;
        }
        set
        {
            GsiParameters.IntactRockConstantMI = value;
            computeMBAS(value, this.GSI, this.D_FACTOR);
        }
    }

    [DisplayProperty("d", "[0,1]", Unit.UnitType.UNITLESS, "D_FACTOR")]
    [SubDialogProperty()]
    [ResettingProperty()]
    public double D_FACTOR
    {
        get
        {
            return GsiParameters.DisturbanceFactorD;
        }
        set
        {
            GsiParameters.DisturbanceFactorD = value;
            computeMBAS(this.MI, this.GSI, value);
        }
    }

    /// <summary>
    /// mb = mi · exp((GSI − 100) / (28 − 14d)). For d in the displayed range [0,1] the divisor runs
    /// from 28 down to 14, and GSI 100 gives mb equal to mi.
    /// </summary>
    public double computeMB(double mi, double gsi, double d)
    {   return mi * Math.Exp((gsi - 100.0) / (28.0 - 14.0 * d));
    }

    /// <summary>
    /// s = exp((GSI − 100) / (9 − 3d)). This equals 1 at GSI 100, and GSI 50 with d 0 gives
    /// exp(−5.556) ≈ 0.00386.
    /// </summary>
    public double computeS(double mi, double gsi, double d)
    {   return Math.Exp((gsi - 100.0) / (9.0 - 3.0 * d));
    }

    /// <summary>
    /// a = 0.5 + (exp(−GSI/15) − exp(−20/3)) / 6, which falls toward 0.5 as GSI grows and is
    /// exactly 0.5 at GSI 100. GSI 50 gives 0.5 + (0.0357 − 0.0013)/6 ≈ 0.5057.
    /// </summary>
    public double computeA(double mi, double gsi, double d)
    {   return 0.5 + (1.0/6.0)*(Math.Exp(-gsi / 15.0) - Math.Exp(-20.0 / 3.0));
    }

    /// <summary>
    /// Writes through the public properties, so each value goes through its setter and AParameter
    /// raises its change notification.
    /// </summary>
    public void computeMBAS(double mi, double gsi, double d)
    {
        this.MbParameter = computeMB(mi, gsi, d);
        this.SParameter = computeS(mi, gsi, d);
        this.AParameter = computeA(mi, gsi, d);
    }
	
    /// <summary>
    /// Without an Examine3Project the tree holds only its root object. Otherwise the flag picks
    /// which three inputs appear: GSI, MI and D_FACTOR when true, or mb, s and a when false.
    /// </summary>
    public override RFCPropertyTree buildTree(IStagedProject proj)
    {
        Examine3Project hProj = proj as Examine3Project;
        RFCPropertyTree tr = new RFCPropertyTree(this);
        if (hProj != null)
        {   tr.AddNodeToRoot("strengthType", eRFCPropertyTreeFilters.NONE);
            tr.AddNodeToRoot("IntactCompressiveStrength");
            tr.AddNodeToRoot("UsingGSI_MI_D_Calc");
            if (this.UsingGSI_MI_D_Calc)
            {   tr.AddNodeToRoot("GSI");
                tr.AddNodeToRoot("MI");
                tr.AddNodeToRoot("D_FACTOR");
            }
            else
            {   tr.AddNodeToRoot("MbParameter");
                tr.AddNodeToRoot("SParameter");
                tr.AddNodeToRoot("AParameter");
            }
        }
        return tr;
    }

    /// <summary>
    /// Compares only intact compressive strength, mb, s and a, using exact double equality. GSI
    /// inputs, modulus settings and the define-by flag are not compared, so different GSI inputs
    /// that yield the same mb, s and a count as equal.
    /// </summary>
    public override bool IsEqualTo(MaterialStrength other)
    {
        GeneralizedHoekBrownStrength temp;
        return (temp = other as GeneralizedHoekBrownStrength) != null
            && ((this.IntactCompressiveStrength == temp.IntactCompressiveStrength) &&
            (this.MbParameter == temp.MbParameter) &&
            (this.SParameter == temp.SParameter) &&
            (this.AParameter == temp.AParameter));
    }

    /// <summary>The GSI parameters will always exist for a GeneralizedHoekBrownStrength because the constructor creates them.
    /// </summary>
    [Xceed.Wpf.Toolkit.PropertyGrid.Attributes.ExpandableObject()]
    public GSIParameters GsiParameters
    {
        get { return _gsiParameters; }
    }

    /// <summary>
    /// Holds GSI, mi, d and the settings used to compute the rock mass elastic modulus. Every
    /// setter except ERMMethod's also raises a change under the name GsiParameters.
    /// </summary>
    public class GSIParameters : PropertyChangedRaiser, IXMLConvertible
    {
        public enum RockMassElasticModulusMethod
        {   [DescriptionWithFileLabel("Generalized Hoek Diederichs", "GeneralizedHoekDiedrichs")]
            GENERALIZED_HOEK_DIEDERICHS = 0,
            [DescriptionWithFileLabel("Simplified Hoek Diederichs", "SimplifiedHoekDiedrichs")]
            SIMPLIFIED_HOEK_DIEDERICHS = 1,
            [DescriptionWithFileLabel("Hoek, Carranza-Torres, Corkum", "HoekCarranzaTorresCorkum")]
            HOEK_CARRANZA_TORRES_CORKUM = 2
        }

        private double _gsi;
        private double _intactRockConstantMI;
        private double _disturbanceFactorD;
        private bool _computeRockMassElasticModulus;
        private double _erm;
        private RockMassElasticModulusMethod _ermMethod;
        private bool _ghd_UseEiNotMR;
        private double _ghd_MR;
        private double _ghd_Ei;

        public GSIParameters() { }

        public void restoreDefaults(Units units)
        {
            GSI = 50.0;
            IntactRockConstantMI = 10.0;
            DisturbanceFactorD = 0.0;
            ComputeRockMassElasticModulus = true;
            ERMMethod = RockMassElasticModulusMethod.GENERALIZED_HOEK_DIEDERICHS;
            GHD_UseEiNotMR = true;
            // Ei goes through units.convert_pressure, so it is held in the project's pressure
            // units. MR only multiplies the intact compressive strength in computeERM, so 400 is
            // stored as is. ERM is not reset here.
            GHD_Ei = units.convert_pressure(20000, 1);
            GHD_MR = 400.0;
        }

        /// <summary>
        /// Copies all nine fields directly without raising notifications. copyFrom copies the same
        /// nine fields into an existing object.
        /// </summary>
        public GSIParameters clone()
        {
            return new GSIParameters
            {
                _gsi = this._gsi,
                _intactRockConstantMI = this._intactRockConstantMI,
                _disturbanceFactorD = this._disturbanceFactorD,
                _computeRockMassElasticModulus = this._computeRockMassElasticModulus,
                _erm = this._erm,
                _ghd_Ei = this._ghd_Ei,
                _ghd_MR = this._ghd_MR,
                _ghd_UseEiNotMR = this._ghd_UseEiNotMR,
                _ermMethod = this._ermMethod
            };
        }

        public void copyFrom(GSIParameters temp)
        {
            _gsi = temp._gsi;
            _intactRockConstantMI = temp._intactRockConstantMI;
            _disturbanceFactorD = temp._disturbanceFactorD;
            _computeRockMassElasticModulus = temp._computeRockMassElasticModulus;
            _erm = temp._erm;
            _ghd_Ei = temp._ghd_Ei;
            _ghd_MR = temp._ghd_MR;
            _ghd_UseEiNotMR = temp._ghd_UseEiNotMR;
            _ermMethod = temp._ermMethod;
        }

        public virtual XObjectElement toXML(XObjectElement xGSI, XDocumentWithMetadata xDoc)
        {
            // ERM is not written, so after loading it keeps its prior value until updateERM or its
            // setter changes it.
            xGSI.Item("GSI", this.GSI);
            xGSI.Item("IntactRockConstantMI", this.IntactRockConstantMI);
            xGSI.Item("DisturbanceFactorD", this.DisturbanceFactorD);
            xGSI.Item("ComputeRockMassElasticModulus", this.ComputeRockMassElasticModulus);
            xGSI.Item<RockMassElasticModulusMethod>("ERMMethod", this.ERMMethod);
            xGSI.Item("GHD_UseEiNotMR", this.GHD_UseEiNotMR);
            xGSI.Item("GHD_Ei", this.GHD_Ei);
            xGSI.Item("GHD_MR", this.GHD_MR);
            return xGSI;
        }

        public virtual void fromXML(XObjectElement xGSI, XDocumentWithMetadata xDoc)
        {
            // Each read falls back to the current value when the item is absent. Going through the
            // setters raises notifications for every value that differs.
            this.GSI = xGSI.Item("GSI", this.GSI);
            this.IntactRockConstantMI = xGSI.Item("IntactRockConstantMI", this.IntactRockConstantMI);
            this.DisturbanceFactorD = xGSI.Item("DisturbanceFactorD", this.DisturbanceFactorD);
            ComputeRockMassElasticModulus = xGSI.Item("ComputeRockMassElasticModulus", this.ComputeRockMassElasticModulus);
            this.ERMMethod = xGSI.Item<RockMassElasticModulusMethod>("ERMMethod", this.ERMMethod);
            this.GHD_UseEiNotMR = xGSI.Item("GHD_UseEiNotMR", this.GHD_UseEiNotMR);
            this.GHD_Ei = xGSI.Item("GHD_Ei", this.GHD_Ei);
            this.GHD_MR = xGSI.Item("GHD_MR", this.GHD_MR);
        }

        public void updateERM(double intactCompressiveStrength, Units units)
        {
            // Stores the result through the ERM setter, so a changed value raises notifications.
            // The caller's strength must be in the same units object it passes.
            this.ERM = computeERM(this.ERMMethod, this.GSI, this.DisturbanceFactorD, this.GHD_UseEiNotMR, this.GHD_Ei, this.GHD_MR, intactCompressiveStrength, units);
        }

        public virtual void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Only GHD_Ei is converted. ERM and the unitless GSI, mi, d and MR are left as they
            // are.
            this.GHD_Ei = Units.SpecialConversions(this._ghd_Ei, oldUnit, newUnit, Unit.UnitType.PRESSURE);
        }

        public double GSI
        {
            get { return _gsi; }
            set
            {
                if (_gsi != value)
                {
                    var oldValue = _gsi;
                    _gsi = value;
                    RaisePropertyChanged(nameof(GSI), oldValue, value);
                    RaisePropertyChanged(nameof(GsiParameters));
                }
            }
        }

        public double IntactRockConstantMI
        {
            get { return _intactRockConstantMI; }
            set
            {
                if (_intactRockConstantMI != value)
                {
                    var oldValue = _intactRockConstantMI;
                    _intactRockConstantMI = value;
                    RaisePropertyChanged(nameof(IntactRockConstantMI), oldValue, value);
                    RaisePropertyChanged(nameof(GsiParameters));
                }
            }
        }

        public double DisturbanceFactorD
        {
            get { return _disturbanceFactorD; }
            set
            {
                if (_disturbanceFactorD != value)
                {
                    var oldValue = _disturbanceFactorD;
                    _disturbanceFactorD = value;
                    RaisePropertyChanged(nameof(DisturbanceFactorD), oldValue, value);
                    RaisePropertyChanged(nameof(GsiParameters));
                }
            }
        }

        public bool ComputeRockMassElasticModulus
        {
            get { return _computeRockMassElasticModulus; }
            set
            {
                if (_computeRockMassElasticModulus != value)
                {
                    var oldValue = _computeRockMassElasticModulus;
                    _computeRockMassElasticModulus = value;
                    RaisePropertyChanged(nameof(ComputeRockMassElasticModulus), oldValue, value);
                    RaisePropertyChanged(nameof(GsiParameters));
                }
            }
        }

        public double ERM
        {
            get { return _erm; }
            set
            {
                if (_erm != value)
                {
                    var oldValue = _erm;
                    _erm = value;
                    RaisePropertyChanged(nameof(ERM), oldValue, value);
                    RaisePropertyChanged(nameof(GsiParameters));
                }
            }
        }

        public RockMassElasticModulusMethod ERMMethod
        {
            get { return _ermMethod; }
            set
            {
                if (_ermMethod != value)
                {
                    var oldValue = _ermMethod;
                    _ermMethod = value;
                    RaisePropertyChanged(nameof(ERMMethod), oldValue, value);
                }
            }
        }

        public bool GHD_UseEiNotMR
        {
            get { return _ghd_UseEiNotMR; }
            set
            {
                if (_ghd_UseEiNotMR != value)
                {
                    var oldValue = _ghd_UseEiNotMR;
                    _ghd_UseEiNotMR = value;
                    RaisePropertyChanged(nameof(GHD_UseEiNotMR), oldValue, value);
                    RaisePropertyChanged(nameof(GsiParameters));
                }
            }
        }

        public double GHD_MR
        {
            get { return _ghd_MR; }
            set
            {
                if (_ghd_MR != value)
                {
                    var oldValue = _ghd_MR;
                    _ghd_MR = value;
                    RaisePropertyChanged(nameof(GHD_MR), oldValue, value);
                    RaisePropertyChanged(nameof(GsiParameters));
                }
            }
        }

        public double GHD_Ei
        {
            get { return _ghd_Ei; }
            set
            {
                if (_ghd_Ei != value)
                {
                    var oldValue = _ghd_Ei;
                    _ghd_Ei = value;
                    RaisePropertyChanged(nameof(GHD_Ei), oldValue, value);
                    RaisePropertyChanged(nameof(GsiParameters));
                }
            }
        }

        /// <summary>
        /// Converts ICS and Ei into the MPa-based system first, because the constants below are in
        /// MPa, then converts the result back to units. A method outside the three cases leaves
        /// output at 0.
        /// </summary>
        public double computeERM(RockMassElasticModulusMethod method, double gsi, double d, bool useEiNotMR, double Ei, double MR, double ICS, Units units)
        {
            double output = 0.0;

            Units standardUnits = new Units();
            standardUnits.Unit_System = Units.UnitSystem.LORRAVIA_METRIC_MPA;
            double ICS_SIunits = Units.SpecialConversions(ICS, units, standardUnits, Unit.UnitType.PRESSURE);
            double Ei_SIunits = Units.SpecialConversions(Ei, units, standardUnits, Unit.UnitType.PRESSURE);

            switch (method)
            {
                case RockMassElasticModulusMethod.HOEK_CARRANZA_TORRES_CORKUM:
                    if (ICS_SIunits < 100.0)
                    {
                        // GSI 50, d 0 and ICS 50 MPa give 1000 · √0.5 · 10^1 ≈ 7071 MPa. From 100
                        // MPa upward the square-root factor is dropped, giving 10000 MPa for the
                        // same GSI and d.
                        output = 1000.0 * (1.0 - d / 2.0) * Math.Sqrt(ICS_SIunits / 100.0) * Math.Pow(10, (gsi - 10.0) / 40.0);
                    }
                    else
                    {
                        output = 1000.0 * (1.0 - d / 2.0) * Math.Pow(10, (gsi - 10.0) / 40.0);
                    }
                    break;

                case RockMassElasticModulusMethod.SIMPLIFIED_HOEK_DIEDERICHS:
                    // Uses only GSI and d. GSI 50 with d 0 gives 100000 / (1 + exp(25/11)) ≈
                    // 100000 / 10.71 ≈ 9341 MPa.
                    output = 100000 * ((1 - d / 2.0) / (1 + Math.Exp((75.0 + 25 * d - gsi) / 11.0)));
                    break;

                case RockMassElasticModulusMethod.GENERALIZED_HOEK_DIEDERICHS:
                    // The scale is Ei when useEiNotMR is set, otherwise MR times ICS. With Ei
                    // 20000 MPa, GSI 50 and d 0 the factor is 0.02 + 1/(1 + exp(10/11)) ≈ 0.307,
                    // giving about 6144 MPa. MR 400 with ICS 50 MPa yields the same 20000 MPa
                    // scale.
                    double EiOrMRicsInSIunits = useEiNotMR ? Ei_SIunits : MR * ICS_SIunits;
                    output = EiOrMRicsInSIunits * (0.02 + (1.0 - d / 2.0) / (1.0 + Math.Exp((60.0 + 15.0 * d - gsi) / 11.0)));
                    break;
            }
            // convert output back to units
            output = Units.SpecialConversions(output, standardUnits, units, Unit.UnitType.PRESSURE);
            return output;
        }
    }

    /// <summary>
    /// Supplies the two choices offered by the ComboProperty on UsingGSI_MI_D_Calc, with display
    /// text and file labels.
    /// </summary>
    public enum DefineType
    {
        [DescriptionWithFileLabel("mb, s, a", "MB-S-A-Parameters")]
        MB_S_A = 0,
        [DescriptionWithFileLabel("GSI, mi, d", "GSI-MI-D-Parameters")]
        GSIType
    }

}}
