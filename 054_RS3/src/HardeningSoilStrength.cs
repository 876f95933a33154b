/*
 * Holds the input values for a hardening-soil strength model, layered on PlaxisBaseStrength, and
 * moves them between the live object, saved XML, clones, unit changes and the property tree.
 * internal_clone, restoreDefaults, toXML and fromXML each let the base class handle the inherited
 * values first and then handle the nine fields added here. Each property setter ignores a value
 * equal to the current one and otherwise raises a change notice carrying the old and new values.
 * buildTree picks which of these properties to show from two enum choices, DilatancyCutoff and
 * InitialConsolidationCondition.
 */
using LORRAVIA;
using RS3;
using System.Windows;
using BlockModel;

namespace RS3
{
    public class HardeningSoilStrength : PlaxisBaseStrength
    {
        /// <summary>
        /// Each field here is copied by internal_clone, written by toXML and read by fromXML; the
        /// public properties below wrap them one to one.
        /// </summary>
        double _failureRatio;
        ePlaxisDilationOption _dilationOption;
        ePlaxisDilatancyCutoff _dilatancyCutoff;
        double _e0;
        double _eMax;
        double _k0NormalConsolidation;
        ePlaxisInitialConsolidationCondition _initialConsolidationCondition;
        double _ocrStress;
        double _initialMeanStress;

        public HardeningSoilStrength(MaterialData m) : base(m) { }

        public override MaterialStrength internal_clone(MaterialData m)
        {
            HardeningSoilStrength rval = new HardeningSoilStrength(m);
            // The helper's result is cast back to this class, so it must return a
            // HardeningSoilStrength or the cast throws; the fields added here are copied after it.
            rval = (HardeningSoilStrength) plaxisBaseCloneHelper(rval);

            // These copies go through the setters, so every value that differs from the new
            // object's starting value raises a change notice on the clone.
            rval.FailureRatio = this.FailureRatio;
            rval.DilationOption = this.DilationOption;
            rval.DilatancyCutoff = this.DilatancyCutoff;
            rval.E0 = this.E0;
            rval.EMax = this.EMax;
            rval.K0NormalConsolidation = this.K0NormalConsolidation;
            rval.InitialConsolidationCondition = this.InitialConsolidationCondition;
            rval.OcrStress = this.OcrStress;
            rval.InitialMeanStress = this.InitialMeanStress;
            // This object's unsaturated settings are passed to the clone's existing
            // UnsaturatedSoil through its own clone method; the UnsaturatedSoil reference itself
            // is not reassigned.
            rval.UnsaturatedSoil.clone(this.UnsaturatedSoil);

            return rval;
        }

        public override void restoreDefaults(Units units)
        {
            // Base defaults come first. The defaults below leave DilatancyCutoff off and use the
            // over-consolidation-ratio condition, so buildTree shows OcrStress and hides E0, EMax
            // and InitialMeanStress.
            base.restoreDefaults(units);
            FailureRatio = 0.9;
            DilationOption = ePlaxisDilationOption.CONDITIONAL;
            DilatancyCutoff = ePlaxisDilatancyCutoff.DEACVTIVATED;
            E0 = 0.5;
            EMax = 1;
            K0NormalConsolidation = 0.5;
            InitialConsolidationCondition = ePlaxisInitialConsolidationCondition.OVER_CONSOLIDATION_RATIO;
            OcrStress = 1;
            // InitialMeanStress is the only default set here that passes through the units object,
            // because it is a pressure; the other defaults are plain numbers whatever the unit
            // system.
            InitialMeanStress = units.convert_pressure(0.1, 1);
            UnsaturatedSoil.restoreDefaults(units);
        }

        public override XObjectElement toXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            // The base class writes its values into the same element first. The keys below must
            // match the ones fromXML reads, or saved values are not restored.
            base.toXML(xStrength, xDoc);
            // All nine fields are written whether or not buildTree shows them. A hidden value,
            // such as E0 while the cutoff is off, is kept through a save and reload.
            xStrength.Item("FailureRatio", _failureRatio);
            xStrength.Item("DilationOption", _dilationOption);
            xStrength.Item("DilatancyCutoff", _dilatancyCutoff);
            xStrength.Item("E0", _e0);
            xStrength.Item("EMax", _eMax);
            xStrength.Item("K0NormalConsolidation", _k0NormalConsolidation);
            xStrength.Item("InitialConsolidationCondition", _initialConsolidationCondition);
            xStrength.Item("OcrStress", _ocrStress);
            xStrength.Item("InitialMeanStress", _initialMeanStress);
            return xStrength;
        }

        public override void fromXML(XObjectElement xStrength, XDocumentWithMetadata xDoc)
        {
            // Reads assign to the fields directly and skip the setters, so loading raises no
            // change notices. Each read passes the field's current value as its second argument.
            base.fromXML(xStrength, xDoc);
            _failureRatio = xStrength.Item("FailureRatio", _failureRatio);
            _dilationOption = xStrength.Item("DilationOption", _dilationOption);
            _dilatancyCutoff = xStrength.Item("DilatancyCutoff", _dilatancyCutoff);
            _e0 = xStrength.Item("E0", _e0);
            _eMax = xStrength.Item("EMax", _eMax);
            _k0NormalConsolidation = xStrength.Item("K0NormalConsolidation", _k0NormalConsolidation);
            _initialConsolidationCondition = xStrength.Item("InitialConsolidationCondition", _initialConsolidationCondition);
            _ocrStress = xStrength.Item("OcrStress", _ocrStress);
            _initialMeanStress = xStrength.Item("InitialMeanStress", _initialMeanStress);
        }

        /// <summary>
        /// The base fields convert, and of the fields added here only InitialMeanStress, a
        /// pressure; the others are dimensionless and do not change with units.
        /// </summary>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            base.ConvertToUnit(oldUnit, newUnit);
            _initialMeanStress = Units.SpecialConversions(_initialMeanStress, oldUnit, newUnit, Unit.UnitType.PRESSURE);
        }

        /// <summary>
        /// Every property here uses the same setter: an exactly equal double or enum value is
        /// ignored, and any other value is stored before RaisePropertyChanged receives the old and
        /// new values. The range text in the attribute is not checked by the setter.
        /// </summary>
        [DisplayProperty("Failure Ratio", "[0,1]", Unit.UnitType.UNITLESS, "FailureRatio")]
        public double FailureRatio
        {
            get { return _failureRatio; }
            set
            {
                if (_failureRatio != value)
                {
                    double old = _failureRatio;
                    _failureRatio = value;
                    RaisePropertyChanged("FailureRatio", old, value);
                }
            }
        }

        [DisplayProperty("Dilation Option", "DilationOption")]
        [ResettingProperty()]
        [ComboProperty(typeof(ePlaxisDilationOption))]
        public ePlaxisDilationOption DilationOption
        {
            get { return _dilationOption; }
            set
            {
                if (_dilationOption != value)
                {
                    var old = _dilationOption;
                    _dilationOption = value;
                    RaisePropertyChanged("DilationOption", old, value);
                }
            }
        }

        /// <summary>
        /// buildTree shows E0 and EMax only when this is ACTIVATED; with any other value they stay
        /// hidden but keep their values.
        /// </summary>
        [DisplayProperty("Dilatancy Cut-off", "DilatancyCutoff")]
        [ResettingProperty()]
        [ComboProperty(typeof(ePlaxisDilatancyCutoff))]
        public ePlaxisDilatancyCutoff DilatancyCutoff
        {
            get { return _dilatancyCutoff; }
            set
            {
                if (_dilatancyCutoff != value)
                {
                    var old = _dilatancyCutoff;
                    _dilatancyCutoff = value;
                    RaisePropertyChanged("DilatancyCutoff", old, value);
                }
            }
        }

        [DisplayProperty("e_0", "[0,inf)", Unit.UnitType.UNITLESS, "E0")]
        public double E0
        {
            get { return _e0; }
            set
            {
                if (_e0 != value)
                {
                    double old = _e0;
                    _e0 = value;
                    RaisePropertyChanged("E0", old, value);
                }
            }
        }

        [DisplayProperty("e_max", "[0,inf)", Unit.UnitType.UNITLESS, "EMax")]
        public double EMax
        {
            get { return _eMax; }
            set
            {
                if (_eMax != value)
                {
                    double old = _eMax;
                    _eMax = value;
                    RaisePropertyChanged("EMax", old, value);
                }
            }
        }

        [DisplayProperty("K0 Normal Consolidation", "[0,inf)", Unit.UnitType.UNITLESS, "K0NormalConsolidation")]
        public double K0NormalConsolidation
        {
            get { return _k0NormalConsolidation; }
            set
            {
                if (_k0NormalConsolidation != value)
                {
                    double old = _k0NormalConsolidation;
                    _k0NormalConsolidation = value;
                    RaisePropertyChanged("K0NormalConsolidation", old, value);
                }
            }
        }

        /// <summary>
        /// Selects which one of OcrStress and InitialMeanStress buildTree shows:
        /// OVER_CONSOLIDATION_RATIO shows OcrStress, and any other value shows InitialMeanStress.
        /// </summary>
        [DisplayProperty("Initial Consolidation Condition", "InitialConsolidationCondition")]
        [ResettingProperty()]
        [ComboProperty(typeof(ePlaxisInitialConsolidationCondition))]
        public ePlaxisInitialConsolidationCondition InitialConsolidationCondition
        {
            get { return _initialConsolidationCondition; }
            set
            {
                if (_initialConsolidationCondition != value)
                {
                    var old = _initialConsolidationCondition;
                    _initialConsolidationCondition = value;
                    RaisePropertyChanged("InitialConsolidationCondition", old, value);
                }
            }
        }

        /// <summary>
        /// Unlike the other ratios here, its display range starts at 1. The default of 1 sits on
        /// that lower bound.
        /// </summary>
        [DisplayProperty("OCR Stress", "[1,inf)", Unit.UnitType.UNITLESS, "OcrStress")]
        public double OcrStress
        {
            get { return _ocrStress; }
            set
            {
                if (_ocrStress != value)
                {
                    double old = _ocrStress;
                    _ocrStress = value;
                    RaisePropertyChanged("OcrStress", old, value);
                }
            }
        }

        [DisplayProperty("Initial Mean Stress", "[0,inf)", Unit.UnitType.PRESSURE, "InitialMeanStress")]
        public double InitialMeanStress
        {
            get { return _initialMeanStress; }
            set
            {
                if (_initialMeanStress != value)
                {
                    double old = _initialMeanStress;
                    _initialMeanStress = value;
                    RaisePropertyChanged("InitialMeanStress", old, value);
                }
            }
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            // If proj is not an RS3Project, the tree has only its root bound to this object and no
            // property nodes.
            RS3Project rs3proj = proj as RS3Project;
            RFCPropertyTree tree = new RFCPropertyTree(this);
            if (rs3proj != null)
            {
                // Nodes refer to properties by their string names, so each string must match a
                // property name exactly. FrictionAngle, Cohesion, TensileStrength and
                // DilationAngle are not declared in this class.
                tree.AddNodeToRoot("FrictionAngle");
                tree.AddNodeToRoot("Cohesion");
                tree.AddNodeToRoot("FailureRatio");
                tree.AddNodeToRoot("TensileStrength");
                tree.AddNodeToRoot("DilationAngle");
                tree.AddNodeToRoot("DilationOption");
                tree.AddNodeToRoot("DilatancyCutoff");
                if (DilatancyCutoff == ePlaxisDilatancyCutoff.ACTIVATED)
                {
                    tree.AddNodeToRoot("E0");
                    tree.AddNodeToRoot("EMax");
                }
                tree.AddNodeToRoot("K0NormalConsolidation");
                tree.AddNodeToRoot("InitialConsolidationCondition");
                if (InitialConsolidationCondition == ePlaxisInitialConsolidationCondition.OVER_CONSOLIDATION_RATIO)
                {
                    tree.AddNodeToRoot("OcrStress");
                }
                else
                {
                    tree.AddNodeToRoot("InitialMeanStress");
                }
                // The unsaturated-soil subtree is added after every condition above, so it comes
                // last in the tree.
                tree.AddSubTreeToRoot(UnsaturatedSoil.buildTree(proj));
            }
            return tree;
        }
    }
}
