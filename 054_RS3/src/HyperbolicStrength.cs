/*
 * Holds the peak and residual values of a hyperbolic strength model: friction angle, cohesion and
 * a dilation ratio. It keeps these in step with XML, clones, unit changes and the property tree.
 * Each XAtStage method returns the stored value, or that value times the material's factor for a
 * staged Stage. The IsPlastic override sends change notices for the residual properties, and
 * buildTree adds the residual group only in plastic mode.
 */
using LORRAVIA;
using RS3;
using devDept.Eyeshot.Entities;
using System.Windows;
using BlockModel;

namespace RS3
{
    public class HyperbolicStrength : MaterialStrength
    {
        double _frictionAngle;
        double _cohesion; //[Pressure]
        
        double _frictionAngleResidual;
        double _cohesionResidual; //[Pressure]
        /// <summary>
        /// Unitless ratio with a display range of [0,1]; ConvertToUnit leaves it as it is.
        /// </summary>
        double _dilationRatio;

        public HyperbolicStrength(MaterialData m) : base(m) { }

        public override MaterialStrength internal_clone(MaterialData m)
        {
            HyperbolicStrength rval = new HyperbolicStrength(m);
            // The copies go through the setters, so differing values raise change notices on the
            // new object. None of the getters here depends on IsPlastic, so every stored value
            // copies as it is.
            rval.FrictionAngle = this.FrictionAngle;
            rval.Cohesion = this.Cohesion;
            rval.FrictionAngleResidual = this.FrictionAngleResidual;
            rval.CohesionResidual = this.CohesionResidual;
            rval.DilationRatio = this.DilationRatio;
            rval.UnsaturatedSoil.clone(this.UnsaturatedSoil);
            return rval;
        }

        public override void restoreDefaults(Units units)
        {
            // The IsPlastic assignment goes through the override below and raises its three
            // notices. The remaining defaults are written straight to the fields without notices.
            IsPlastic = false;
            _frictionAngle = 35.0;
            _frictionAngleResidual = 35.0;
            _dilationRatio = 0.5;
            // UseLargeDefaults picks the cohesion figure before conversion, 10.5 or 0.0105, which
            // are a factor of 1000 apart. Both peak and residual cohesion get the same value.
            if (units.UseLargeDefaults)
            {
                _cohesion = units.convert_pressure(10.5, 1);
                _cohesionResidual = units.convert_pressure(10.5, 1);
            }
            else
            {
                _cohesion = units.convert_pressure(0.0105, 4);
                _cohesionResidual = units.convert_pressure(0.0105, 4);
            }
            UnsaturatedSoil.restoreDefaults(units);
        }

        public override XObjectElement toXML(XObjectElement xStrength,XDocumentWithMetadata xDoc)
        {
            // The base class writes into the same element first. The keys must match those fromXML
            // reads.
            base.toXML(xStrength,xDoc);
            xStrength.Item("FrictionAngle", _frictionAngle);
            xStrength.Item("Cohesion", _cohesion);
            xStrength.Item("FrictionAngleResidual", _frictionAngleResidual);
            xStrength.Item("CohesionResidual", _cohesionResidual);
            xStrength.Item("DilationRatio", _dilationRatio);
            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xStrength, xDoc);
            // Loading assigns the fields directly and raises no change notices; each read passes
            // the current value as its second argument.
            _frictionAngle = xStrength.Item("FrictionAngle", _frictionAngle);
            _cohesion = xStrength.Item("Cohesion", _cohesion);
            _frictionAngleResidual = xStrength.Item("FrictionAngleResidual", _frictionAngleResidual);
            _cohesionResidual = xStrength.Item("CohesionResidual", _cohesionResidual);
            _dilationRatio = xStrength.Item("DilationRatio", _dilationRatio);
        }

        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Friction angles pass through SpecialConversions as UNITLESS and the cohesions as
            // PRESSURE. The fields are assigned directly, so no change notices are raised.
            _frictionAngle = Units.SpecialConversions(_frictionAngle, oldUnit, newUnit, Unit.UnitType.UNITLESS, 3);
            _cohesion = Units.SpecialConversions(_cohesion, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            _frictionAngleResidual = Units.SpecialConversions(_frictionAngleResidual, oldUnit, newUnit, Unit.UnitType.UNITLESS, 3);
            _cohesionResidual = Units.SpecialConversions(_cohesionResidual, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }

        /// <summary>
        /// Sends a notice for each residual property and the dilation ratio. Their getters return
        /// the stored values whatever the mode, but buildTree shows them only when plastic. The
        /// value is not compared first, so notices go out on every set.
        /// </summary>
        public override bool IsPlastic
        {
            get { return base.IsPlastic; }
            set
            {
                base.IsPlastic = value;
                RaisePropertyChanged("FrictionAngleResidual");
                RaisePropertyChanged("CohesionResidual");
                RaisePropertyChanged("DilationRatio");
            }
        }

        /// <summary>
        /// Returns a LaTeX expression for the shear strength tau in terms of the normal stress
        /// sigma_n, c_infinity and phi_0.
        /// </summary>
        public override string Formula
        {
            get
            {
                return @"\tau = \left(c_{\infty}\sigma_{n}\tan\phi_{0}\right)/\left(c_{\infty} + \sigma_{n}\tan\phi_{0}\right) ";
            }
        }

        [DisplayProperty("Friction Angle", "[0,90]", Unit.UnitType.UNITLESS, "FrictionAngle")]
        public double FrictionAngle
        {
            get { return _frictionAngle; }
            set
            {
                if (_frictionAngle != value)
                {
                    double old = _frictionAngle;
                    _frictionAngle = value;
                    RaisePropertyChanged("FrictionAngle", old, value);
                }
            }
        }

        /// <summary>
        /// An unstaged Stage returns the stored angle. A staged one multiplies it by
        /// Hyperbolic_FrictionAnglePeak; for example, 35 with a factor of 0.5 gives 17.5. The other
        /// XAtStage methods follow the same pattern.
        /// </summary>
        public double FrictionAngleAtStage(Stage s)
        {
            if (!IsStaged(s))
                return _frictionAngle;
            else
                return _frictionAngle * material.StageFactors[s].Hyperbolic_FrictionAnglePeak;
        }


        [DisplayProperty("Cohesion", "[0,inf)", Unit.UnitType.PRESSURE, "Cohesion")]
        public double Cohesion
        {
            get { return _cohesion; }
            set
            {
                if (_cohesion != value)
                {
                    double old = _cohesion;
                    _cohesion = value;
                    RaisePropertyChanged("Cohesion", old, value);
                }
            }
        }

        /// <summary>
        /// The stage factor used for cohesion is Hyperbolic_AdhesionPeak, and for residual cohesion
        /// it is Hyperbolic_AdhesionResidual.
        /// </summary>
        public double CohesionAtStage(Stage s)
        {
            if (!IsStaged(s))
                return _cohesion;
            else
                return _cohesion * material.StageFactors[s].Hyperbolic_AdhesionPeak;
        }

        [DisplayProperty("Friction Angle Residual", "[0,90]", Unit.UnitType.UNITLESS, "FrictionAngleResidual")]
        public double FrictionAngleResidual
        {
            get { return _frictionAngleResidual; }
            set
            {
                if (_frictionAngleResidual != value)
                {
                    double old = _frictionAngleResidual;
                    _frictionAngleResidual = value;
                    RaisePropertyChanged("FrictionAngleResidual", old, value);
                }
            }
        }

        public double FrictionAngleResidualAtStage(Stage s)
        {
            if (!IsStaged(s))
                return _frictionAngleResidual;
            else
                return _frictionAngleResidual * material.StageFactors[s].Hyperbolic_FrictionAngleResidual;
        }

        [DisplayProperty("Cohesion Residual", "[0,inf)", Unit.UnitType.PRESSURE, "CohesionResidual")]
        public double CohesionResidual
        {
            get { return _cohesionResidual; }
            set
            {
                if (_cohesionResidual != value)
                {
                    double old = _cohesionResidual;
                    _cohesionResidual = value;
                    RaisePropertyChanged("CohesionResidual", old, value);
                }
            }
        }

        public double CohesionResidualAtStage(Stage s)
        {
            if (!IsStaged(s))
                return _cohesionResidual;
            else
                return _cohesionResidual * material.StageFactors[s].Hyperbolic_AdhesionResidual;
        }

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

        public double DilationRatioAtStage(Stage s)
        {
            if (!IsStaged(s))
                return _dilationRatio;
            else
                return _dilationRatio * material.StageFactors[s].Hyperbolic_DilationRatio;
        }

        /// <summary>
        /// Outside an RS3Project, only the bare root is returned. Otherwise IsPlastic sits at the
        /// root, the peak values sit under a Peak Strength group, and the residual values and
        /// dilation ratio are added only in plastic mode.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RS3Project rs3proj = proj as RS3Project;
            RFCPropertyTree tree = new RFCPropertyTree(this);
            if (rs3proj != null)
            {
                tree.AddNodeToRoot("IsPlastic");
                int peakNode = tree.AddNodeToRoot("Peak Strength");
                tree.AddNodeAsChild(peakNode,"FrictionAngle");
                tree.AddNodeAsChild(peakNode,"Cohesion");
                if (IsPlastic)
                {
                    int resNode = tree.AddNodeToRoot("Residual Strength");
                    tree.AddNodeAsChild(resNode, "FrictionAngleResidual");
                    tree.AddNodeAsChild(resNode, "CohesionResidual");
                    tree.AddNodeAsChild(resNode, "DilationRatio");
                    // UseSSR is listed only when the project's SRF setting is on and CanSSR
                    // returns true for this strength.
                    if (rs3proj.SSRSetting.SRF_is_on && CanSSR())
                        tree.AddNodeAsChild(resNode, "UseSSR");
                }
                tree.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));
            }
            return tree;
        }
    }
}
