using System.Windows.Media;
using System.Collections.Generic;
using LORRAVIA;
using System.Linq;

namespace Examine3
{
    public class JointData : PropertyData, IRFCProperty
    {
        #region Static
        /// <summary>
        /// Ordered list of default colours for examine 3 joints
        /// -Not Too blue --> Not so good for normal joints
        /// </summary>
        public static IReadOnlyList<Color> DEFAULT_COLOURS { get { return _DEFAULT_COLOURS; } }

        /// <summary>
        /// The maximum amount the colour is mixed with white as a factor of 255.
        /// I.e. A value of 0.7 will result in no less that 30% of any colour channels being mixed with white
        /// </summary>
        public static double BLEND_MAX_FACTOR { get { return 0.7; } }

        /// <summary>
        /// The amount that the white mixing factor increases between consecutive
        /// colours when DEFAULT_COLOURS are exhausted.
        /// </summary>
        public static double BLEND_STEP_SIZE { get { return 0.2; } }

        /// <summary>
        /// These are the preset joint colours, in the order they are offered.
        /// </summary>
        private static Color[] _DEFAULT_COLOURS = new Color[]
        {
            Color.FromArgb(255, 255, 157, 0),
            Color.FromArgb(255, 128, 128, 0),
            Color.FromArgb(255, 171, 53, 192),
            Color.FromArgb(255, 255, 255, 0),
            Color.FromArgb(255, 0, 251, 255),
        };
        #endregion

        #region Members
        /// <summary>
        /// Every criterion type has an entry from construction, so the FailureCriterion lookup and
        /// fromXML indexing never meet a missing key.
        /// </summary>
        private Dictionary<JointFailureCriterionType, JointFailureCriterion> _failureCriterions = new Dictionary<JointFailureCriterionType, JointFailureCriterion>();

        private JointFailureCriterionType _failureCriterionType;
        private double _normalStiffness;
        private double _shearStiffness;
        #endregion

        #region Methods
        //CONSTRUCTORS
        /// <summary>
        /// Creates a JointData object with the given name and colour
        /// </summary>
        /// <param name="project"></param>
        /// <param name="name"></param>
        /// <param name="colour"></param>
        public JointData(IStagedProject project, string name, Color colour) : base(name, colour, "Joint", project)
        {
            //Initialize objects and size corresponding to the material type.
            initializeLists();
        }

        /// <summary>
        /// Creates a JointData object with basic default properties
        /// </summary>
        public JointData() : base("", Color.FromArgb(255, 0, 0, 0), "Joint", null)
        {
            //Initialize objects and size corresponding to the material type.
            initializeLists();
        }

        /// <summary>
        /// Duplicate construtor which properties that don't require specific validation
        /// can be copied
        /// </summary>
        /// <param name="other"></param>
        /// <param name="project"></param>
        public JointData(JointData other, IStagedProject project) : base(other.Name, other.Colour, other.PropertyType, project)
        {
            //Initialize objects and size corresponding to the material type.
            initializeLists();

            // This runs after initializeLists, so copied criteria replace the defaults built for
            // this instance.
            copyFrom(other);
        }


        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="project"></param>
        public JointData(IStagedProject project) : base("Material", project)
        {
           //Initialize objects and size corresponding to the material type.
           initializeLists();
        }

       
        /// <summary>
        /// Creates the default failure criterion objects for new JointData objects.
        /// </summary>
        private void initializeLists()
        {
            //Failure Criterions
            _failureCriterions[JointFailureCriterionType.ELASTIC] = new JointElasticFailureCriterion(this);
            // Each criterion gets this joint as its parent, because its FailureCriterionType reads
            // and writes the joint's value.
            _failureCriterions[JointFailureCriterionType.MOHR_COULOMB] = new JointMohrCoulombFailureCriterion(this);
            _failureCriterions[JointFailureCriterionType.BARTON_BANDIS] = new JointBartonBandisFailureCriterion(this);

            FileLabel = "Joint Property";
        }

        public override void copyProperties(PropertyData other)
        {
            if (other is JointData tOther)
            {
                // The type is set through the property, so change notifications are raised.
                // Stiffness is written to the fields directly and raises none.
                FailureCriterionType = tOther.FailureCriterionType;
                // 2020-02-17: create new object to prevent unexpected drama
                foreach (var ft in tOther.FailureCriterions)
                {
                    // Each criterion is cloned with this joint as its parent, so the copy never
                    // points back at the source joint.
                    _failureCriterions[ft.Key] = ft.Value.clone(this);
                }

                _normalStiffness = tOther.NormalStiffness;
                _shearStiffness = tOther.ShearStiffness;
            }
        }

        /// <summary>
        /// Used to restore the default joint properties: the elastic strength
        /// criterion, the defaults of every failure criterion and the default
        /// normal and shear stiffness.
        /// </summary>
        /// <param name="units"></param>
        public void RestoreDefaults(Units units)
        {
            //This also covers near default values if I model a new joint
            FailureCriterionType = JointFailureCriterionType.ELASTIC;

            foreach (var ft in _failureCriterions)
            {
                ft.Value.RestoreDefaults(units);
            }
            
            // The defaults are 10e3 for normal and 1e3 for shear stiffness, passed through the
            // units conversion with 4 as the second argument, so normal stays ten times shear.
            _normalStiffness = units.convert_pressure(10.0e+3, 4);
            _shearStiffness = units.convert_pressure(1.0e+3, 4);
        }

        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree =
                new RFCPropertyTree(this);

            // Then we give the instances from building method
            tree.AddNodeToRoot(nameof(Name),
                new RFCPropertyFilter( eRFCPropertyTreeFilters.NONE,
                eRFCPropertyTreeFilters.NONE));

            tree.AddNodeToRoot(nameof(Colour),
                new RFCPropertyFilter( eRFCPropertyTreeFilters.NONE,
                eRFCPropertyTreeFilters.NONE));

            // Stiffness is a group node whose children are the two stiffness properties.
            int nodeIdx = tree.AddNodeToRoot
                ("Stiffness");
            tree.AddNodeAsChild(nodeIdx,
                nameof(NormalStiffness));
            tree.AddNodeAsChild(nodeIdx,
                nameof(ShearStiffness));

            // Only the currently selected criterion's tree is included.
            tree.AddSubTreeToRoot(this.FailureCriterion.buildTree(proj));

            return tree;
        }
        
        /// <summary>
        /// Load contents from XJointData
        /// </summary>
        /// <remarks>
        /// <para>Revisions:</para>
        /// <para>2020-02-17: reset all failure criterion(s)
        /// for safety's sake</para>
        /// </remarks>
        /// <param name="xJointData"></param>
        /// <param name="xDoc"></param>
        public override void fromXML(XObjectElement xJointData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xJointData, xDoc);

            // Includes corresponding failure criterion type
            _failureCriterionType = 
                xJointData.Item(nameof(FailureCriterionType),
                JointFailureCriterionType.ELASTIC);

            // The criteria are only ever created in initializeLists. Loading overwrites the
            // existing objects in place instead of creating new ones.
            var xFailureCriterions = xJointData.ObjectElement
                (nameof(FailureCriterions));
            if (xFailureCriterions != null) // 2020-08-27: add null check for safety
            {
                foreach (var xFailureCriterion in xFailureCriterions.ObjectElements())
                {
                    // An entry with no type is read as ELASTIC. If two entries share a type, the
                    // later one wins.
                    JointFailureCriterionType failureCriterionType = xFailureCriterion.Item(
                        nameof(JointFailureCriterion.FailureCriterionType),
                        JointFailureCriterionType.ELASTIC);

                    // 2020-02-17: no argument to create new objects
                    _failureCriterions[failureCriterionType].fromXML(xFailureCriterion, xDoc);
                }
            }
            // else: keep defaults

            _normalStiffness = xJointData.Item(
                nameof(NormalStiffness),
                _normalStiffness);

            // A missing stiffness item keeps the value already in the field, which is the
            // constructor default or an earlier load.
            _shearStiffness = xJointData.Item(
                nameof(ShearStiffness),
                _shearStiffness);
        }


        /// <summary>
        /// Save contents to JointData
        /// </summary>
        /// <param name="xJointData"></param>
        /// <param name="xDoc"></param>
        public override XObjectElement toXML(XObjectElement xJointData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xJointData, xDoc);

            xJointData.Item(nameof(FailureCriterionType),
                _failureCriterionType);

            var xFailureCriterions = new XObjectElement(
                nameof(FailureCriterions),
                typeof(JointFailureCriterion[]));

            foreach (var ft in _failureCriterions)
            {
                XObjectElement xFailureCriterion = new
                    XObjectElement("FailureCriterion",
                    ft.Value.GetType());

                // The key is written into each entry, so fromXML can route it to the matching
                // criterion.
                xFailureCriterion.Item(
                    nameof(FailureCriterionType), ft.Key);

                xFailureCriterions.Add(ft.Value.toXML(
                    xFailureCriterion, xDoc));
            }

            xJointData.Add(xFailureCriterions);

            xJointData.Item(
                nameof(NormalStiffness),
                _normalStiffness);

            xJointData.Item(
                nameof(ShearStiffness),
                _shearStiffness);

            return xJointData;
        }

        //OVERLOADED STANDARD METHODS
        //------------------------------------------------------------------------------
        /// <summary>
        /// Converts the failure criteria and stiffnesses between unit systems
        /// </summary>
        /// <param name="oldUnit"></param>
        /// <param name="newUnit"></param>
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            foreach (var ft in _failureCriterions)
            {
                // 2020-08-30: add unit conversion
                ft.Value.ConvertToUnit(oldUnit,newUnit);
            }

            // These go through the setters, so a stiffness that changes under conversion raises a
            // property-changed notification.
            NormalStiffness = Units.SpecialConversions(_normalStiffness,
               oldUnit, newUnit, Unit.UnitType.PRESSURE, 4);
            ShearStiffness = Units.SpecialConversions(_shearStiffness,
                oldUnit, newUnit, Unit.UnitType.PRESSURE, 4);
        }
        #endregion

        #region Properties
        public Dictionary<JointFailureCriterionType, JointFailureCriterion> FailureCriterions
        {
            get { return _failureCriterions; }
        }

        /// <summary>
        /// The strength criterion of the joint.
        /// </summary>
        /// <remarks>
        /// <para>Revisions:</para>
        /// <para>2020-02-27: 
        /// </para>
        /// </remarks>
        [LORRAVIA.DisplayProperty("Strength Criterion",
            "FailureCriterionType")]
        [LORRAVIA.ComboProperty(typeof(JointFailureCriterionType))]
        [LORRAVIA.ResettingProperty]
        public JointFailureCriterionType FailureCriterionType
        {
            get { return _failureCriterionType; }
            set
            {
                if (_failureCriterionType != value)
                {
                    JointFailureCriterionType oldValue = _failureCriterionType;
                    _failureCriterionType = value;

                    RaisePropertyChanged(nameof(FailureCriterionType), oldValue, value);
                    // FailureCriterion depends on the type, so its change is announced too.
                    RaisePropertyChanged(nameof(FailureCriterion));
                }
            }
        }
        /// <summary>
        /// This is valid for every enum value that initializeLists registers.
        /// </summary>
        public JointFailureCriterion FailureCriterion
        {
            get
            {
                return _failureCriterions[_failureCriterionType];
            }
        }

        [DisplayProperty("Normal Stiffness", "[0,inf)", Unit.UnitType.STIFFNESS, "NormalStiffness")]
        public double NormalStiffness
        {
            get { return _normalStiffness; }
            set
            {
                // Exact comparison is used, so setting the same value raises no notification.
                if (_normalStiffness != value)
                {
                    double oldValue = _normalStiffness;
                    _normalStiffness = value;
                    RaisePropertyChanged(nameof(NormalStiffness), oldValue, value);
                }
            }
        }

        [DisplayProperty("Shear Stiffness", "[0,inf)", Unit.UnitType.STIFFNESS, "ShearStiffness")]
        public double ShearStiffness
        {
            get { return _shearStiffness; }
            set
            {
                if (_shearStiffness != value)
                {
                    double oldValue = _shearStiffness;
                    _shearStiffness = value;
                    RaisePropertyChanged(nameof(ShearStiffness), oldValue, value);
                }
            }
        }
        #endregion
    }

    #region Joint Failure Criterion
    public class JointElasticFailureCriterion : JointFailureCriterion
    {
        public JointElasticFailureCriterion(JointData parentData) : base(parentData)
        {
        }

        public override RFCPropertyTree buildTree(IStagedProject proj)
        {
            RFCPropertyTree tree =
                new RFCPropertyTree(this);

            tree.AddNodeToRoot(nameof(FailureCriterionType),
                 eRFCPropertyTreeFilters.NONE);

            return tree;
        }
        /// <summary>
        /// The elastic criterion has no state, so cloning it just creates a new object tied to the
        /// new parent.
        /// </summary>
        public override JointFailureCriterion clone(JointData parentData)
        {
            return new JointElasticFailureCriterion(parentData);
        }
        
        public override void ConvertToUnit(Units oldUnit, Units newUnit)
        { }

        /// <summary>
        /// The elastic criterion stores nothing, so loading, saving, conversion and restoring
        /// defaults have nothing to do.
        /// </summary>
        public override void fromXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        { }
        public override XObjectElement toXML(XObjectElement xElement, XDocumentWithMetadata xDoc)
        { return xElement;}
              

        /// <summary>
        /// Setting this to the default.
        /// </summary>
        /// <param name="units"></param>
        public override void RestoreDefaults(Units units)
        {
        }      
    }
    #endregion
}
