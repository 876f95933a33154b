/*
 * Keeps a material's peak and residual q, k and tensile strength values plus a dilation value,
 * each behind a property that raises a change event only when the value actually differs. The
 * residual q, k and dilation getters read as 0 while IsPlastic is false, yet their fields keep
 * their values. The clone, XML and stage methods all use the raw fields, so these hidden residuals
 * survive a copy or a save and load. Each AtStage method scales its stored value by a per-stage
 * factor from the owning material when that stage is staged. buildTree picks which properties
 * appear in the editor tree, showing the residual group only for plastic materials.
 */
using LORRAVIA;
using LORRAVIA.StageFactors;
using System.ComponentModel;

namespace RS3
{
    /// <summary>
    /// Class DruckerPragerStrength.
    /// </summary>
    /// <seealso cref="RS3.MaterialStrength" />
    public class DruckerPragerStrength : MaterialStrength
    {
        /// <summary>
        /// Peak tensile strength, a pressure; ConvertToUnit rescales it along with the residual
        /// tensile strength.
        /// </summary>
        private double _tensileStrength;
        /// <summary>
        /// Peak q value; ConvertToUnit leaves both q values unchanged.
        /// </summary>
        private double _qParameter;
        /// <summary>
        /// Peak k value, treated as a pressure by ConvertToUnit.
        /// </summary>
        private double _kParameter;
        private double _tensileStrengthResidual;
        /// <summary>
        /// Dilation value; kept even while IsPlastic is false, when the DilationParameter getter
        /// reports 0.
        /// </summary>
        private double _dilationParameter;
        private double _qParameterResidual;
        private double _kParameterResidual;

        /// <summary>
        /// Initializes a new instance of the <see cref="DruckerPragerStrength"/> class.
        /// </summary>
        /// <param name="m">The m.</param>
        public DruckerPragerStrength(MaterialData m)
            : base(m)
        {
        }

        /// <summary>
        /// Internals the clone.
        /// </summary>
        /// <param name="m">The m.</param>
        /// <returns>MaterialStrength.</returns>
        public override MaterialStrength internal_clone(MaterialData m)
        {
            // Builds a new instance bound to material m and copies every stored value into its
            // fields directly, so no change events fire on the copy.
            DruckerPragerStrength tsRet = new DruckerPragerStrength(m);

            tsRet._tensileStrength = TensileStrength;
            tsRet._qParameter = QParameter;
            tsRet._kParameter = KParameter;
            tsRet._tensileStrengthResidual = TensileStrengthResidual;
            // Residual q, k and dilation come from the fields rather than the properties, because
            // those getters return 0 for a non-plastic material and would zero the values in the
            // copy.
            tsRet._dilationParameter = _dilationParameter;
            tsRet._qParameterResidual = _qParameterResidual;
            tsRet._kParameterResidual = _kParameterResidual;
            // The unsaturated-soil settings are copied into the UnsaturatedSoil object the new
            // instance already owns, rather than by sharing this instance's object.
            tsRet.UnsaturatedSoil.clone(UnsaturatedSoil);
            return tsRet;
        }

        /// <summary>
        /// Resets to q = 0.5, k = 3, zero dilation and non-plastic; assignments go through the
        /// properties, so each value that changes raises its change event.
        /// </summary>
        public override void restoreDefaults(Units units)
        {
            TensileStrength = units.convert_pressure(0, 1);
            TensileStrengthResidual = units.convert_pressure(0, 1);
            // IsPlastic is cleared before the residuals are set, so the residual q, k and dilation
            // below are stored but read back as 0 until the material is made plastic again.
            IsPlastic = false;
            QParameter = .5;
            QParameterResidual = .5;
            KParameter = 3;
            KParameterResidual = 3;
            DilationParameter = 0;
            UnsaturatedSoil.restoreDefaults(units);
        }

        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            // Base data is written first, then each raw field under its own item name, so residual
            // values hidden by a non-plastic state are still saved.
            base.toXML(xStrength, xDoc);
            xStrength.Item("TensileStrength", _tensileStrength);
            xStrength.Item("QParameter", _qParameter);
            xStrength.Item("KParameter", _kParameter);
            xStrength.Item("TensileStrengthResidual", _tensileStrengthResidual);
            xStrength.Item("DilationParameter", _dilationParameter);
            xStrength.Item("QParameterResidual", _qParameterResidual);
            xStrength.Item("KParameterResidual", _kParameterResidual);

            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            // Each read falls back to the current field value when the element lacks that item;
            // fields are set directly, so loading raises no change events.
            base.fromXML(xStrength, xDoc);
            _tensileStrength = xStrength.Item("TensileStrength", _tensileStrength);
            _qParameter = xStrength.Item("QParameter", _qParameter);
            _kParameter = xStrength.Item("KParameter", _kParameter);
            _tensileStrengthResidual = xStrength.Item("TensileStrengthResidual", _tensileStrengthResidual);
            _dilationParameter = xStrength.Item("DilationParameter", _dilationParameter);
            _qParameterResidual = xStrength.Item("QParameterResidual", _qParameterResidual);
            _kParameterResidual = xStrength.Item("KParameterResidual", _kParameterResidual);
        }

        /// <summary>
        /// Converts to unit.
        /// </summary>
        /// <param name="oldUnit">The old unit.</param>
        /// <param name="newUnit">The new unit.</param>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Only the two tensile strengths and the two k values go through the pressure
            // conversion; q and dilation values stay as they are.
            _tensileStrength = Units.SpecialConversions(_tensileStrength, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            _tensileStrengthResidual = Units.SpecialConversions(_tensileStrengthResidual, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            _kParameter = Units.SpecialConversions(_kParameter, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
            _kParameterResidual = Units.SpecialConversions(_kParameterResidual, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);
        }

        /// <summary>
        /// Besides storing the flag, announces changes to the three residual properties whose
        /// getters depend on IsPlastic, so views bound to them refresh when plasticity toggles;
        /// TensileStrengthResidual does not depend on the flag and is not announced.
        /// </summary>
        public override bool IsPlastic
        {
            get => base.IsPlastic;
            set
            {
                base.IsPlastic = value;
                RaisePropertyChanged("DilationParameter");
                RaisePropertyChanged("QParameterResidual");
                RaisePropertyChanged("KParameterResidual");
            }
        }


        [DisplayName("Tensile Strength")]
        [SearchableProperty(true, true)]
        [DisplayProperty("Peak Tensile Strength", "[0,inf)", Unit.UnitType.PRESSURE, "TensileStrength")]
        public double TensileStrength
        {
            get { return _tensileStrength; }
            set
            {
                // An equal value is ignored and raises nothing; a real change raises an event
                // carrying both the old and new value.
                if (_tensileStrength != value)
                {
                    double oldValue = _tensileStrength;
                    _tensileStrength = value;

                    RaisePropertyChanged("TensileStrength", oldValue, value);
                }
            }
        }

        public double TensileStrengthAtStage(Stage s)
        {
            // An unstaged stage gets the stored peak value; otherwise it is multiplied by the
            // material's stage factor, e.g. 100 with a factor of 0.8 gives 80.
            if (!IsStaged(s))
                return _tensileStrength;
            return _tensileStrength * material.StageFactors[s].DruckerPrager_TensileStrength;
        }


        [DisplayName("q")]
        [SearchableProperty(true, true)]
        [DisplayProperty("Peak q Parameter", "(0,inf)", Unit.UnitType.LENGTH, "QParameter")]
        public double QParameter
        {
            get { return _qParameter; }
            set
            {
                if (_qParameter != value)
                {
                    double oldValue = _qParameter;
                    _qParameter = value;

                    RaisePropertyChanged("QParameter", oldValue, value);
                }
            }
        }

        public double QParameterAtStage(Stage s)
        {
            if (!IsStaged(s))
                return _qParameter;
            // Same scaling as the tensile strength, e.g. q = 0.5 with a factor of 2 gives 1.0.
            return _qParameter * material.StageFactors[s].DruckerPrager_qParameterPeak;
        }


        [DisplayName("k")]
        [SearchableProperty(true, true)]
        [DisplayProperty("Peak k Parameter", "(0,inf)", Unit.UnitType.PRESSURE, "KParameter")]
        public double KParameter
        {
            get { return _kParameter; }
            set
            {
                if (_kParameter != value)
                {
                    double oldValue = _kParameter;
                    _kParameter = value;

                    RaisePropertyChanged("KParameter", oldValue, value);
                }
            }
        }

        public double KParameterAtStage(Stage s)
        {
            if (!IsStaged(s))
                return _kParameter;
            // Same scaling, e.g. the default k = 3 with a factor of 0.5 gives 1.5.
            return _kParameter * material.StageFactors[s].DruckerPrager_kParameterPeak;
        }

        [DisplayProperty("Residual Tensile Strength", "[0,TensileStrength]", Unit.UnitType.PRESSURE, "TensileStrengthResidual")]
        public double TensileStrengthResidual
        {
            get { return _tensileStrengthResidual; }
            set
            {
                if (_tensileStrengthResidual != value)
                {
                    double oldValue = _tensileStrengthResidual;
                    _tensileStrengthResidual = value;

                    RaisePropertyChanged("TensileStrengthResidual", oldValue, value);
                }
            }
        }

        public double TensileStrengthResidualAtStage(Stage s)
        {
            if (!IsStaged(s))
                return _tensileStrengthResidual;
            // Uses its own residual tensile factor, separate from the peak factor.
            return _tensileStrengthResidual * material.StageFactors[s].DruckerPrager_TensileStrengthResidual;
        }



        [DisplayProperty("Dilation Parameter", "[0,QParameterResidual]", Unit.UnitType.LENGTH, "DilationParameter")]
        public double DilationParameter
        {
            get
            {
                double retVal = 0;
                // Reads as 0 for a non-plastic material; the stored field is untouched, so
                // switching IsPlastic back on brings the earlier value back.
                if (IsPlastic)
                    retVal = _dilationParameter;
                return retVal;
            }
            set
            {
                // Compares against the stored field, not the getter, so a value can be stored and
                // announced while the material is non-plastic.
                if (value != _dilationParameter)
                {
                    double oldValue = _dilationParameter;
                    _dilationParameter = value;

                    RaisePropertyChanged("DilationParameter", oldValue, value);
                }
            }
        }

        public double DilationParameterAtStage(Stage s)
        {
            // Unlike the getter, this reads the raw field and does not check IsPlastic, so a
            // non-plastic material with a stored dilation still gets a non-zero staged value.
            if (!IsStaged(s))
                return _dilationParameter;
            return _dilationParameter * material.StageFactors[s].DruckerPrager_DilationParameter;
        }

        [DisplayProperty("Residual q Parameter", "(0,inf)", Unit.UnitType.LENGTH, "QParameterResidual")]
        public double QParameterResidual
        {
            get
            {
                double retVal = 0;
                // Same IsPlastic gating as DilationParameter; the field keeps its value.
                if (IsPlastic)
                    retVal = _qParameterResidual;
                return retVal;
            }
            set
            {
                if (value != _qParameterResidual)
                {
                    double oldValue = _qParameterResidual;
                    _qParameterResidual = value;

                    RaisePropertyChanged("QParameterResidual", oldValue, value);
                }
            }
        }

        public double QParameterResidualAtStage(Stage s)
        {
            // Reads the raw field without the IsPlastic check, scaled by the residual q factor.
            if (!IsStaged(s))
                return _qParameterResidual;
            return _qParameterResidual * material.StageFactors[s].DruckerPrager_qParameterResidual;
        }

        [DisplayProperty("Residual k Parameter", "(0,inf)", Unit.UnitType.PRESSURE, "KParameterResidual")]
        public double KParameterResidual
        {
            get
            {
                double retVal = 0;
                // Same IsPlastic gating as DilationParameter; the field keeps its value.
                if (IsPlastic)
                    retVal = _kParameterResidual;
                return retVal;
            }

            set
            {
                if (value != _kParameterResidual)
                {
                    double oldValue = _kParameterResidual;
                    _kParameterResidual = value;

                    RaisePropertyChanged("KParameterResidual", oldValue, value);
                }
            }
        }

        public double KParameterResidualAtStage(Stage s)
        {
            // Reads the raw field without the IsPlastic check, scaled by the residual k factor.
            if (!IsStaged(s))
                return _kParameterResidual;
            return _kParameterResidual * material.StageFactors[s].DruckerPrager_kParameterResidual;
        }

        #region RFCPropertyTree

        /// <summary>
        /// Returns an empty tree unless the project is an RS3Project. The tree reflects IsPlastic
        /// at the moment it is built, so the residual group appears or vanishes only when the tree
        /// is rebuilt.
        /// </summary>
        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            var rs3 = proj as RS3Project;
            var tree = new RFCPropertyTree(this);

            if (rs3 != null)
            {
                tree.AddNodeToRoot("IsPlastic");
                int idPeak = tree.AddNodeToRoot("Peak Strength");
                tree.AddNodeAsChild(idPeak, "QParameter");
                tree.AddNodeAsChild(idPeak, "KParameter");
                tree.AddNodeAsChild(idPeak, "TensileStrength");
                if(IsPlastic)
                {
                    int idResidual = tree.AddNodeToRoot("Residual Strength");
                    tree.AddNodeAsChild(idResidual, "QParameterResidual");
                    tree.AddNodeAsChild(idResidual, "KParameterResidual");
                    tree.AddNodeAsChild(idResidual, "TensileStrengthResidual");
                    tree.AddNodeAsChild(idResidual, "DilationParameter");
                    // UseSSR is offered only when the project's SRF setting is on and CanSSR
                    // allows it, and only inside the residual group.
                    if (rs3.SSRSetting.SRF_is_on && CanSSR())
                    {
                        tree.AddNodeAsChild(idResidual, "UseSSR");
                    }
                }
                // The unsaturated-soil subtree is appended after the strength nodes, whether or
                // not the material is plastic.
                tree.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));
            }
            return tree;
        }

        #endregion RFCPropertyTree
    }
}
