/*
 * Holds peak and residual Hoek-Brown strength values for one material and keeps them in step with
 * XML, clones, unit changes and the property tree. The residual values and the dilation parameter
 * read as 0 through their properties unless IsPlastic is true, but their stored values are kept.
 * Each XAtStage method returns the stored value, or that value multiplied by the material's factor
 * for a staged Stage. buildTree shows the residual group only in plastic mode.
 */
using LORRAVIA;
using RS3;
using System.ComponentModel;
using System.Windows;
using BlockModel;

namespace RS3
{
    public class HoekBrownStrength : MaterialStrength
    {
        double _intactCompressiveStrength;
        double _mbParameter;
        double _sParameter;
        double _dilationParameter;
        double _mbParameterResidual;
        double _sParameterResidual;
        /// <summary>
        /// Cloned and written to and read from XML like the other fields, but buildTree never adds
        /// it as a node.
        /// </summary>
        bool _isJointed;

        public HoekBrownStrength(MaterialData m) : base(m) { }
        public override MaterialStrength internal_clone(MaterialData m)
        {
            HoekBrownStrength rval = new HoekBrownStrength(m);
            // Fields are assigned directly, so the clone raises no change notices. The dilation
            // and residual values are copied from the fields rather than through their getters,
            // because those getters return 0 when the source is not plastic and would lose the
            // stored value.
            rval._intactCompressiveStrength = this.IntactCompressiveStrength;
            rval._mbParameter = this.MbParameter;
            rval._sParameter = this.SParameter;
            rval._dilationParameter = this._dilationParameter;
            rval._mbParameterResidual = this._mbParameterResidual;
            rval._sParameterResidual = this._sParameterResidual;
            rval._isJointed = this._isJointed;
            rval.UnsaturatedSoil.clone(this.UnsaturatedSoil);
            return rval;
        }
        public override void restoreDefaults(Units units)
        {
            // Only the compressive strength goes through the units object, since it is the only
            // pressure; 100 is the figure converted.
            _intactCompressiveStrength = units.convert_pressure(100, 1);
            // Setting IsPlastic goes through the override below, which raises three change notices
            // even during a reset.
            IsPlastic = false;
            _mbParameter = 1.0;
            _mbParameterResidual = 1.0;
            _sParameter = 0.001;
            _sParameterResidual = 0.001;
            _dilationParameter = 0;
            _isJointed = false;
            UnsaturatedSoil.restoreDefaults(units);
        }

        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            // The base class writes into the same element first. The keys must match those fromXML
            // reads.
            base.toXML(xStrength, xDoc);
            xStrength.Item("IntactCompressiveStrength", _intactCompressiveStrength);
            xStrength.Item("MbParameter", _mbParameter);
            xStrength.Item("SParameter", _sParameter);
            xStrength.Item("DilationParameter", _dilationParameter);
            xStrength.Item("MbParameterResidual", _mbParameterResidual);
            xStrength.Item("SParameterResidual", _sParameterResidual);
            xStrength.Item("IsJointed", _isJointed);
            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            // Loading assigns the fields directly and raises no change notices; each read passes
            // the current value as its second argument.
            _intactCompressiveStrength = xStrength.Item("IntactCompressiveStrength", _intactCompressiveStrength);
            _mbParameter = xStrength.Item("MbParameter", _mbParameter);
            _sParameter = xStrength.Item("SParameter", _sParameter);
            _dilationParameter = xStrength.Item("DilationParameter", _dilationParameter);
            _mbParameterResidual = xStrength.Item("MbParameterResidual", _mbParameterResidual);
            _sParameterResidual = xStrength.Item("SParameterResidual", _sParameterResidual);
            _isJointed = xStrength.Item("IsJointed", _isJointed);
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Only the compressive strength is a pressure; mb, s and the dilation parameter are
            // unitless. It is assigned through the setter, so a changed value raises a notice with
            // the old and new values.
            IntactCompressiveStrength = Units.SpecialConversions(_intactCompressiveStrength, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }

        /// <summary>
        /// The residual and dilation getters depend on IsPlastic, so a change notice goes out for
        /// each of them. This override does not compare old and new values, so the notices are
        /// raised even when the value is set to what it already is.
        /// </summary>
        public override bool IsPlastic 
        { 
            get {return base.IsPlastic;}
            set 
            { 
                base.IsPlastic = value;
                RaisePropertyChanged("DilationParameter");
                RaisePropertyChanged("MbParameterResidual");
                RaisePropertyChanged("SParameterResidual");
            } 
        }

        [DisplayName("Intact Compressive Strength")]
        [SearchableProperty(true,true)]
        [DisplayProperty("Compressive Strength", "(0,inf)", Unit.UnitType.PRESSURE, "IntactCompressiveStrength")]
        public double IntactCompressiveStrength
        {
            get { return _intactCompressiveStrength; }
            set
            {
                if (_intactCompressiveStrength != value)
                {
                    double old = _intactCompressiveStrength;
                    _intactCompressiveStrength = value;
                    RaisePropertyChanged("IntactCompressiveStrength", old,value);
                }
            }
        }

        /// <summary>
        /// An unstaged Stage returns the stored value. A staged one multiplies it by that stage's
        /// factor from material.StageFactors; for example, 100 with a factor of 0.8 gives 80. The
        /// mb, s, dilation and residual methods below work the same way, each with its own factor.
        /// </summary>
        public double IntactCompressiveStrengthAtStage(Stage s)
        {
            if (!IsStaged(s))
                return _intactCompressiveStrength;
            else
                return _intactCompressiveStrength * material.StageFactors[s].HoekBrown_IntactCompressiveStrength;
        }

        [DisplayName("mb")]
        [SearchableProperty(true, true)]
        [DisplayProperty("mb Parameter", "[0,inf)", Unit.UnitType.UNITLESS, "MbParameter")]
        public double MbParameter
        {
            get { return _mbParameter; }
            set
            {
                if (_mbParameter != value)
                {
                    double old = _mbParameter;
                    _mbParameter = value;
                    RaisePropertyChanged("MbParameter", old, value);
                }
            }
        }

        public double MbParameterAtStage(Stage s)
        {
            if (!IsStaged(s))
                return _mbParameter;
            else
                return _mbParameter * material.StageFactors[s].HoekBrown_mbParameterPeak;
        }

        [DisplayName("s")]
        [SearchableProperty(true, true)]
        [DisplayProperty("s Parameter", "[0,inf)", Unit.UnitType.UNITLESS, "SParameter")]
        public double SParameter
        {
            get { return _sParameter; }
            set
            {
                if (_sParameter != value)
                {
                    double old = _sParameter;
                    _sParameter = value;
                    RaisePropertyChanged("SParameter", old, value);
                }
            }
        }

        public double SParameterAtStage(Stage s)
        {
            if (!IsStaged(s))
                return _sParameter;
            else
                return _sParameter * material.StageFactors[s].HoekBrown_sParameterPeak;
        }

        [DisplayName("Dilation")]
        [SearchableProperty(true, true)]
        [DisplayProperty("Dilation Parameter", "[0,MbParameterResidual]", Unit.UnitType.UNITLESS, "DilationParameter")]
        public double DilationParameter
        {
            // Returns 0 when not plastic. With 0.5 stored and IsPlastic false, the getter gives 0,
            // but the 0.5 stays in the field.
            get {
                double rval = 0.0;
                if (IsPlastic)
                    rval = _dilationParameter;
                return rval;
            }
            set
            {
                // The setter compares against the stored field, not the masked getter, and stores
                // the value even when IsPlastic is false.
                if (value != this._dilationParameter)
                {
                    double old = _dilationParameter;
                    _dilationParameter = value;
                    RaisePropertyChanged("DilationParameter", old, value);
                }

            }
        }

        /// <summary>
        /// Reads the field, not the getter, so a stored value is returned, with the stage factor
        /// applied when staged, even when IsPlastic is false.
        /// </summary>
        public double DilationParameterAtStage(Stage s)
        {
            if (!IsStaged(s))
                return _dilationParameter;
            else
                return _dilationParameter * material.StageFactors[s].HoekBrown_DilationParameter;
        }

        [DisplayProperty("Residual mb Parameter", "[0,inf)", Unit.UnitType.UNITLESS, "MbParameterResidual")]
        public double MbParameterResidual
        {
            // Masked by IsPlastic in the same way as DilationParameter; MbParameterResidualAtStage
            // and SParameterResidualAtStage read the unmasked fields.
            get 
            {
                double rval = 0.0;
                if (IsPlastic)
                    rval = _mbParameterResidual;
                return rval;
            }
            set
            {
                if (value != _mbParameterResidual)
                {
                    double old = _mbParameterResidual;
                    _mbParameterResidual = value;
                    RaisePropertyChanged("MbParameterResidual", old, value);
                }
            }
        }

        public double MbParameterResidualAtStage(Stage s)
        {
            if (!IsStaged(s))
                return _mbParameterResidual;
            else
                return _mbParameterResidual * material.StageFactors[s].HoekBrown_mbParameterResidual;
        }

        [DisplayProperty("Residual s Parameter", "[0,inf)", Unit.UnitType.UNITLESS, "SParameterResidual")]
        public double SParameterResidual
        {
            get
            {
                double rval = 0.0;
                if (IsPlastic)
                    rval = _sParameterResidual;
                return rval;
            }
            set
            {
                if (value != _sParameterResidual)
                {
                    double old = _sParameterResidual;
                    _sParameterResidual = value;
                    RaisePropertyChanged("SParameterResidual", old, value);
                }
            }
        }

        public double SParameterResidualAtStage(Stage s)
        {
            if (!IsStaged(s))
                return _sParameterResidual;
            else
                return _sParameterResidual * material.StageFactors[s].HoekBrown_sParameterResidual;
        }

        /// <summary>
        /// Outside an RS3Project, only the bare root is returned. Otherwise IsPlastic sits at the
        /// root, the peak values sit under a Peak Strength group, and a Residual Strength group is
        /// added only in plastic mode.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RS3Project rs3proj = proj as RS3Project;
            RFCPropertyTree tree = new RFCPropertyTree(this);
            if (rs3proj != null)
            {
                tree.AddNodeToRoot("IsPlastic");
                int peakNode = tree.AddNodeToRoot("Peak Strength");
                tree.AddNodeAsChild(peakNode, "IntactCompressiveStrength");
                tree.AddNodeAsChild(peakNode, "MbParameter");
                tree.AddNodeAsChild(peakNode, "SParameter");
                if (IsPlastic)
                {
                    int resNode = tree.AddNodeToRoot("Residual Strength");
                    tree.AddNodeAsChild(resNode, "MbParameterResidual");
                    tree.AddNodeAsChild(resNode, "SParameterResidual");
                    tree.AddNodeAsChild(resNode, "DilationParameter");
                    // UseSSR is listed only when the project's SRF setting is on and CanSSR
                    // returns true for this strength.
                    if (rs3proj.SSRSetting.SRF_is_on && CanSSR())
                        tree.AddNodeAsChild(resNode, "UseSSR");
                }
                tree.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));
            }
            return tree;
        }

        public bool IsJointed
        {
            get { return _isJointed; }
            set
            {
                if (_isJointed != value)
                {
                    bool old = _isJointed;
                    _isJointed = value;
                    RaisePropertyChanged("IsJointed", old, value);
                }
            }
        }
    }
}
