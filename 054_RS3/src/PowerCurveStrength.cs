using LORRAVIA;

namespace RS3
{
    /// <summary>
    /// This class defines the strength based on the Hoek-Brown power curve failure criterion
    /// </summary>
    public class PowerCurveStrength : MaterialStrength
    {

        #region data members
        private double _aParameter;
        private double _bParameter;
        private double _cParameter;
        private double _dParameter;
        private double _waviness;

        private double _aParameterResidual;
        private double _bParameterResidual;
        private double _cParameterResidual;
        private double _dParameterResidual;
        private double _wavinessResidual;
        private double _dilationRatio;
        #endregion

        #region constructors

        /// <summary>
        /// Non-default constructor which assigns strength a particular material unit
        /// </summary>
        /// <param name="m"> the material unit which this strength will be assigned to</param>
        public PowerCurveStrength(MaterialData m) : base(m)
        {

        }
        #endregion

        #region interface implementations

        /// <summary>
        /// Clone function which clones a power curve strength object
        /// </summary>
        /// <param name="m">the material data unit which this will be assigned to</param>
        /// <returns></returns>
        public override MaterialStrength internal_clone(MaterialData m)
        {
            // Goes through the public setters, so each copied value raises a change event on the
            // new clone when it differs from the clone's own value.
            PowerCurveStrength clone = new PowerCurveStrength(m);
            clone.AParameter = AParameter;
            clone.BParameter = BParameter;
            clone.CParameter = CParameter;
            clone.DParameter = DParameter;
            clone.Waviness = Waviness;
            clone.AParameterResidual = AParameterResidual;
            clone.BParameterResidual = BParameterResidual;
            clone.CParameterResidual = CParameterResidual;
            clone.DParameterResidual = DParameterResidual;
            clone.WavinessResidual = WavinessResidual;
            clone.DilationRatio = DilationRatio;
            clone.UnsaturatedSoil.clone(UnsaturatedSoil);
            return clone;
        }

        /// <summary>
        /// The 3 kPa c defaults are converted into the project's pressure unit. The d defaults are
        /// zero, so converting them still gives zero. The residual set starts equal to the peak
        /// set.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            IsPlastic = false;
            _aParameter = 0.7;
            _bParameter = 1.0;
            _cParameter = units.convert_pressure(3.0, 1);
            // Converting zero still gives zero, so this only matters if the default is later made
            // non-zero.
            _dParameter = units.convert_pressure(0.0, 1);
            _waviness = 0.0;

            _aParameterResidual = 0.7;
            _bParameterResidual = 1.0;
            _cParameterResidual = units.convert_pressure(3.0, 1);
            _dParameterResidual = units.convert_pressure(0.0, 1);
            _wavinessResidual = 0.0;
            _dilationRatio = 0.5;
            UnsaturatedSoil.restoreDefaults(units);
        }


        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.toXML(xStrength, xDoc);
            xStrength.Item("AParameter", _aParameter);
            xStrength.Item("BParameter", _bParameter);
            xStrength.Item("CParameter", _cParameter);
            xStrength.Item("DParameter", _dParameter);
            xStrength.Item("Waviness", _waviness);
            xStrength.Item("AParameterResidual", _aParameterResidual);
            xStrength.Item("BParameterResidual", _bParameterResidual);
            xStrength.Item("CParameterResidual", _cParameterResidual);
            xStrength.Item("DParameterResidual", _dParameterResidual);
            xStrength.Item("WavinessResidual", _wavinessResidual);
            // The key is spelled "DialationRatio" in saved files, and fromXML reads the same
            // spelling, so both must change together.
            xStrength.Item("DialationRatio", _dilationRatio);

            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            _aParameter = xStrength.Item("AParameter", _aParameter);
            _bParameter = xStrength.Item("BParameter", _bParameter);
            _cParameter = xStrength.Item("CParameter", _cParameter);
            _dParameter = xStrength.Item("DParameter", _dParameter);
            _waviness = xStrength.Item("Waviness", _waviness);
            _aParameterResidual = xStrength.Item("AParameterResidual", _aParameterResidual);
            _bParameterResidual = xStrength.Item("BParameterResidual", _bParameterResidual);
            _cParameterResidual = xStrength.Item("CParameterResidual", _cParameterResidual);
            _dParameterResidual = xStrength.Item("DParameterResidual", _dParameterResidual);
            _wavinessResidual = xStrength.Item("WavinessResidual", _wavinessResidual);

            _dilationRatio = xStrength.Item("DialationRatio", _dilationRatio);
        }

        /// <summary>
        /// a, b and DilationRatio have no units and are left unchanged. Waviness is treated as an
        /// angle, and c and d are treated as pressures.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            _cParameter = Units.SpecialConversions(_cParameter, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            _dParameter = Units.SpecialConversions(_dParameter, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            _waviness = Units.SpecialConversions(_waviness, oldUnit, newUnit, Unit.UnitType.ANGLE);
            _cParameterResidual = Units.SpecialConversions(_cParameterResidual, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            _dParameterResidual = Units.SpecialConversions(_dParameterResidual, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            _wavinessResidual = Units.SpecialConversions(_wavinessResidual, oldUnit, newUnit, Unit.UnitType.ANGLE);
        }
        #endregion

        #region Properties
        public override string Formula
        {
            get
            {
                // The names in this formula must match the a, b, c, d and W parameters shown in
                // the editor.
                return @"\tau = c + a\left(\sigma_{n} + d\right)^{b} + \sigma_{n}\tan\left(W\right)";
            }
        }

        /// <summary>
        /// Turning plasticity on or off changes which residual rows buildTree shows, so a change
        /// event is raised for each residual property so that dependent views refresh.
        /// </summary>
        public override bool IsPlastic
        {
            get
            {
                return base.IsPlastic;
            }
            set
            {
                // The base setter runs first, so listeners that react to the residual events
                // already see the new IsPlastic value.
                base.IsPlastic = value;
                RaisePropertyChanged("AParameterResidual");
                RaisePropertyChanged("BParameterResidual");
                RaisePropertyChanged("CParameterResidual");
                RaisePropertyChanged("DParameterResidual");
                RaisePropertyChanged("WavinessResidual");
                RaisePropertyChanged("DilationRatio");
            }
        }

        /// <summary>
        /// <para>This property gets and sets the peak primary coefficient for the power curve strength model</para>
        /// <para>Note that this is a unitless coefficient </para>
        /// </summary>
        [DisplayProperty("a Parameter", "(-inf,inf)", Unit.UnitType.UNITLESS, "AParameter")]
        public double AParameter
        {
            set
            {
                if (_aParameter != value)
                {
                    double old = _aParameter;
                    _aParameter = value;
                    RaisePropertyChanged("AParameter", old, value);
                }
            }
            get
            {
                return _aParameter;
            }
        }

        /// <summary>
        /// <para>This property gets and sets the peak secondary coefficient for the power curve strength model</para>
        /// <para>Note that this is a unitless coefficient </para>
        /// </summary>
        [DisplayProperty("b Parameter", "(-inf,inf)", Unit.UnitType.UNITLESS, "BParameter")]
        public double BParameter
        {
            set
            {
                if (_bParameter != value)
                {
                    double old = _bParameter; ;
                    _bParameter = value;
                    RaisePropertyChanged("BParameter", old, value);
                }
            }
            get
            {
                return _bParameter;
            }
        }

        /// <summary>
        /// <para>This property gets and sets the peak tertiary coefficient for the power curve strength model</para>
        /// <para>Note that this is a pressure quantity</para>
        /// </summary>
        [DisplayProperty("c Parameter", "(-inf,inf)", Unit.UnitType.PRESSURE, "CParameter")]
        public double CParameter
        {
            set
            {
                if (_cParameter != value)
                {
                    double old = _cParameter;
                    _cParameter = value;
                    RaisePropertyChanged("CParameter", old, value);
                }
            }
            get
            {
                return _cParameter;
            }
        }

        /// <summary>
        /// <para>This property gets and sets the peak quartenat coefficient for the power curve strength model</para>
        /// <para>Note that this is a pressure quantity</para>
        /// </summary>
        [DisplayProperty("d Parameter", "[0,inf)", Unit.UnitType.PRESSURE, "DParameter")]
        public double DParameter
        {
            set
            {
                if (_dParameter != value)
                {
                    double old = _dParameter;
                    _dParameter = value;
                    RaisePropertyChanged("DParameter", old, value);
                }
            }
            get
            {
                return _dParameter;
            }
        }

        /// <summary>
        /// <para>This property gets and sets the peak Waviness coefficient for the power curve strength model</para>
        /// <para>Note that this quantity must be less than 90 degrees (to avoid singularities)</para>
        /// </summary>
        [DisplayProperty("Waviness", "[0,90]", Unit.UnitType.ANGLE, "Waviness")]
        public double Waviness
        {
            set
            {
                if (_waviness != value)
                {
                    double old = _waviness;
                    _waviness = value;
                    RaisePropertyChanged("Waviness", old, value);
                }
            }
            get
            {
                return _waviness;
            }
        }

        /// <summary>
        /// <para>This property gets and sets the residual primary coefficient for the power curve strength model</para>
        /// <para>Note that this is a unitless coefficient</para>
        /// </summary>
        [DisplayProperty("Residual a Parameter", "(-inf,inf)", Unit.UnitType.UNITLESS, "AParameterResidual")]
        public double AParameterResidual
        {
            set
            {
                if (_aParameterResidual != value)
                {
                    double old = _aParameterResidual;
                    _aParameterResidual = value;
                    RaisePropertyChanged("AParameterResidual", old, value);
                }
            }
            get
            {
                return _aParameterResidual;
            }
        }

        /// <summary>
        /// <para>This property gets and sets the residual secondary coefficient for the power curve strength model</para>
        /// <para>Note that this is a unitless coefficient</para>
        /// </summary>
        [DisplayProperty("Residual b Parameter", "(-inf,inf)", Unit.UnitType.UNITLESS, "BParameterResidual")]
        public double BParameterResidual
        {
            set
            {
                if (_bParameterResidual != value)
                {
                    double old = _bParameterResidual;
                    _bParameterResidual = value;
                    RaisePropertyChanged("BParameterResidual", old, value);
                }
            }
            get
            {
                return _bParameterResidual;
            }
        }

        /// <summary>
        /// <para>This property gets and sets the residual tertiary coefficient for the power curve strength model</para>
        /// <para>Note that this is a pressure quantity </para>
        /// </summary>
        [DisplayProperty("Residual c Parameter", "(-inf,inf)", Unit.UnitType.PRESSURE, "CParameterResidual")]
        public double CParameterResidual
        {
            set
            {
                if (_cParameterResidual != value)
                {
                    double old = _cParameterResidual;
                    _cParameterResidual = value;
                    RaisePropertyChanged("CParameterResidual", old, value);
                }
            }
            get
            {
                return _cParameterResidual;
            }
        }


        /// <summary>
        /// <para>This property gets and sets the residual quaternary coefficient for the power curve strength model</para>
        /// <para>Note that this is a pressure quantity</para>
        ///</summary>
        [DisplayProperty("Residual d parameter", "[0,inf)", Unit.UnitType.PRESSURE, "DParameterResidual")]
        public double DParameterResidual
        {
            set
            {
                if (_dParameterResidual != value)
                {
                    double old = _dParameterResidual;
                    _dParameterResidual = value;
                    RaisePropertyChanged("DParameterResidual", old, value);
                }
            }
            get
            {
                return _dParameterResidual;
            }
        }

        /// <summary>
        /// <para>This property gets and sets the residual waviness coeffiencet for the power curve strength model</para>
        /// <para>Note that this is an angle quantity</para>
        ///</summary>
        [DisplayProperty("Residual Waviness", "[0,90]", Unit.UnitType.ANGLE, "WavinessResidual")]
        public double WavinessResidual
        {
            set
            {
                if (_wavinessResidual != value)
                {
                    double old = _wavinessResidual;
                    _wavinessResidual = value;
                    RaisePropertyChanged("WavinessResidual", old, value);
                }
            }
            get
            {
                return _wavinessResidual;
            }
        }

        /// <summary>
        /// 0 to 1, full dilation (effective friction = 90) is a=1 and no dilation (effective friction = 0) is a=0
        /// </summary>
        [DisplayProperty("Dilation Ratio", "[0,1]", Unit.UnitType.UNITLESS, "DilationRatio")]
        public double DilationRatio
        {
            get { return _dilationRatio; }
            set
            {
                if (_dilationRatio != value)
                {
                    double old = _dilationRatio;
                    _dilationRatio = value;
                    RaisePropertyChanged("DilationRatio", old, value);
                }
            }
        }
        #endregion

        /// <summary>
        /// Without an RS3Project the tree holds only its root. The layout depends on IsPlastic, so
        /// the tree must be rebuilt when IsPlastic changes.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RS3Project rs3Proj = proj as RS3Project;
            RFCPropertyTree tree = new RFCPropertyTree(this);
            if (rs3Proj != null)
            {
                tree.AddNodeToRoot("IsPlastic", eRFCPropertyTreeFilters.NONE);
                int peakNode = tree.AddNodeToRoot("Peak Strength", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeAsChild(peakNode, "AParameter", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeAsChild(peakNode, "BParameter", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeAsChild(peakNode, "CParameter", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeAsChild(peakNode, "DParameter", eRFCPropertyTreeFilters.NONE);
                tree.AddNodeAsChild(peakNode, "Waviness", eRFCPropertyTreeFilters.NONE);
                if (IsPlastic)
                {
                    int residualParams = tree.AddNodeToRoot("Residual Strength", eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeAsChild(residualParams, "AParameterResidual", eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeAsChild(residualParams, "BParameterResidual", eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeAsChild(residualParams, "CParameterResidual", eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeAsChild(residualParams, "DParameterResidual", eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeAsChild(residualParams, "WavinessResidual", eRFCPropertyTreeFilters.NONE);
                    tree.AddNodeAsChild(residualParams, "DilationRatio", eRFCPropertyTreeFilters.NONE);
                    // The UseSSR row appears only when shear strength reduction is on for the
                    // project and this material allows it.
                    if (rs3Proj.SSRSetting.SRF_is_on && CanSSR())
                    {
                        tree.AddNodeAsChild(residualParams, "UseSSR", eRFCPropertyTreeFilters.NONE);
                    }
                }
                // Unsaturated soil settings are appended whatever the value of IsPlastic.
                tree.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));
            }
            return tree;
        }
    }
}
