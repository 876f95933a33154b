/*
 * A joint material property that keeps one instance of each of three slip criteria in a fixed
 * array and selects the active one by SlipCriterionType. It also holds a dilation angle, a
 * stage-factor flag and a per-stage dictionary of stage factors. init builds the three criteria
 * and an empty stage-factor map, and can subscribe to the project's stage-collection events so
 * that stage edits produce an undoable update of the stage factors. Copying clones each criterion.
 * toXML and fromXML store the criteria in array order and the stage factors under their stages.
 * The stage-factor members report which factor names suit the current criterion and key stored
 * factors by UI stage number.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media;
using LORRAVIA;
using RFC_Scripting;
using LORRAVIA.StageFactors;
using RFC_Scripting.StageFactors;

namespace RS3
{
    public class MaterialJoint : PropertyData, IStageFactorContainer<MaterialJointStageFactors>, IStageFactorScriptingHandler
    {
        public int index { get; set; }
        /// <summary>
        /// Positions 0, 1 and 2 hold the Mohr-Coulomb, Barton-Bandis and simple hyperbolic
        /// criteria. slipCriterion indexes the array by the enum's numeric value, so that value
        /// must match these positions.
        /// </summary>
        private JointSetSlipCriterion[] _slipCriterions = new JointSetSlipCriterion[3];
        private JointSlipCriterionType _slipCriterionType;
        private bool _useStageFactors;
        private double _dilationAngle;

        public MaterialJoint(IStagedProject project, int i) : base("material_joint_no_name", Color.FromRgb(1, 1, 1), "Material Joint", project)
        {
            this.index = i;
            init();
        }

        /// <summary>
        /// Subscribes to stage events only when the source belongs to a different project than the
        /// one passed in.
        /// </summary>
        public MaterialJoint(MaterialJoint other, IStagedProject project) : base(other.Name, other.Colour, other.PropertyType, project)
        {
            init(other.StagedProject != project);
            this.copyFrom(other);
        }

        /// <summary>
        /// Runs before any copy, so copyProperties replaces these fresh criteria with clones. The
        /// stage-factor map starts empty with a default MaterialJointStageFactors.
        /// </summary>
        private void init(bool subscribe = true)
        {
            if (subscribe && StagedProject != null)
            {
                StagedProject.PreviewStageCollectionChange += OnPreviewStagesChange;
                StagedProject.PreviewStageCollectionChangeActionGenerator += GeneratePreActionForStageCollectionChange;
            }

            _slipCriterions[0] = new MohrCoulombSlipCriterion();
            _slipCriterions[1] = new BartonBandisSlipCriterion();
            _slipCriterions[2] = new HyperbolicSimpleSlipCriterion();

            allowedStageFactorEntries = new List<string>();
            this.StageFactors = new StageDictionary<MaterialJointStageFactors>(StagedProject, new MaterialJointStageFactors());
        }

        /// <summary>
        /// The cast throws if pd is not a MaterialJoint. Each criterion is cloned so the two joints
        /// do not share criterion objects, and assigning through the properties raises
        /// notifications.
        /// </summary>
        public override void copyProperties(PropertyData pd)
        {
            MaterialJoint mat = (MaterialJoint)(pd);
            this.index = mat.index;
            SlipCriterionType = mat.SlipCriterionType;
            for (int i = 0; i < _slipCriterions.Length; i++)
                _slipCriterions[i] = mat._slipCriterions[i].clone();
            UseStageFactors = mat.UseStageFactors;
            DilationAngle = mat.DilationAngle;
            //// Copy stage factors.
            StageFactors = new StageDictionary<MaterialJointStageFactors>(mat.StageFactors);
        }

        public override object Clone()
        {
            return new MaterialJoint(this, StagedProject);
        }

        /// <summary>
        /// Leaves the slip criteria and SlipCriterionType as they are; only the flag, the dilation
        /// angle and the stage-factor state are reset.
        /// </summary>
        public virtual void restoreDefaults(Units units)
        {
            this.UseStageFactors = false;
            this.DilationAngle = 0;
            allowedStageFactorEntries = new List<string>();
            this.StageFactors = new StageDictionary<MaterialJointStageFactors>(StagedProject, new MaterialJointStageFactors());
        }

        public override void fromXML(XObjectElement xJointSet, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xJointSet, xDoc);

            // Mohr-Coulomb is the fallback when the item is missing; the field is set directly, so
            // no notification is raised.
            _slipCriterionType = (JointSlipCriterionType)(xJointSet.Item("SlipCriterionType", (int)JointSlipCriterionType.MOHR_COULOMB));
            int SlipCount = xJointSet.Item("SlipCriterionCount", 3);
            int i = 0;
            // Child elements are read in order into the existing criteria at positions 0, 1, 2, …,
            // so the stored order must match the array layout.
            var div = xJointSet.ObjectElement("SlipCriterions");
            if (div != null)
                foreach (XObjectElement no in div.ObjectElements())
                {
                    _slipCriterions[i].fromXML(no, xDoc);
                    i++;
                }

            // Read stage factor map.
            StageFactors.Clear();
            int stageFactorCount = xJointSet.Item("MaterialJointsStageFactorsCount", 0);
            var element = xJointSet.ObjectElement("MaterialJointStageFactors");
            if (element != null)
            {
                foreach (XObjectElement factorElement in element.ObjectElements())
                {
                    MaterialJointStageFactors factors = new MaterialJointStageFactors();
                    XObjectElement xeFactors = factorElement.ObjectElement("Factor");

                    factors.fromXML(xeFactors, xDoc);
                    // Each entry is keyed by the Stage read from its own Factor child.
                    StageFactors.Add(factors.Stage, factors);
                }
            }

            // Missing items keep the current values.
            this._useStageFactors = xJointSet.Item("UseStageFactors", this._useStageFactors);
            this._dilationAngle = xJointSet.Item("DilationAngle", this._dilationAngle);
        }
        public override XObjectElement toXML(XObjectElement xJointSet, XDocumentWithMetadata xDoc)
        {
            base.toXML(xJointSet, xDoc);

            xJointSet.Item("SlipCriterionType", (int)_slipCriterionType);
            xJointSet.Item("SlipCriterionCount", _slipCriterions.Length);
            XObjectElement slips = new XObjectElement("SlipCriterions", typeof(JointSetSlipCriterion[]));
            // Each criterion element records the criterion's runtime type, and the criteria are
            // written in array order, which fromXML relies on.
            foreach (JointSetSlipCriterion c in _slipCriterions) slips.Add(c.toXML(new XObjectElement("SlipCriterion", c.GetType()), xDoc));
            xJointSet.Add(slips);


            // Store stage factor map.
            xJointSet.Item("MaterialJointsStageFactorsCount", StageFactors.Count);
            XObjectElement stageFactorsElement = new XObjectElement("MaterialJointStageFactors", typeof(Dictionary<Stage, MaterialJointStageFactors>));
            // Store stage factor values.
            foreach (var val in StageFactors.OrderedStageValues())
            {
                // Make the xml object to store the stage factor.
                XObjectElement stageFactorElement = new XObjectElement("StageFactor", typeof(KeyValuePair<Stage, MaterialJointStageFactors>));
                // Each stage factor sits inside a Factor child of its StageFactor element, which
                // is where fromXML looks for it.
                stageFactorElement.Add(val.Value.toXML(new XObjectElement("Factor", typeof(MaterialJointStageFactors)), xDoc));
                // Store stage factor.
                stageFactorsElement.Add(stageFactorElement);
            }
            // Store stage factor values.
            xJointSet.Add(stageFactorsElement);
            xJointSet.Item("UseStageFactors", this._useStageFactors);
            xJointSet.Item("DilationAngle", this._dilationAngle);

            return xJointSet; // root
        }
        /// <summary>
        /// Only the criteria are converted; the joint's own dilation angle and stage factors are
        /// left unchanged.
        /// </summary>
        public override void ConvertToUnit(LORRAVIA.Units oldUnit, LORRAVIA.Units newUnit)
        {
            foreach (var slip in _slipCriterions)
                slip.ConvertToUnit(oldUnit, newUnit);
        }
        #region Write operations
        /// <summary>
        /// Subscribed in init; the body is empty here but can be overridden.
        /// </summary>
        public virtual void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args)
        {

        }

        /// <summary>
        /// Hands the project an undoable action that adjusts this joint's stage factors for the
        /// stage collection change.
        /// </summary>
        public UndoableAction GeneratePreActionForStageCollectionChange(object sender, NotifyCollectionChangedEventArgs args)
        {
            return new UpdateStageFactorsForStageCollectionChangeAction<MaterialJointStageFactors>(this, args);
        }
        #endregion

        #region Properties

        public JointSlipCriterionType SlipCriterionType
        {
            get { return _slipCriterionType; }
            set
            {
                if (_slipCriterionType != value)
                {
                    JointSlipCriterionType oldVal = _slipCriterionType;
                    _slipCriterionType = value;
                    RaisePropertyChanged("SlipCriterionType", oldVal, value);
                    // slipCriterion's getter depends on this type, so its listeners are notified
                    // too.
                    RaisePropertyChanged("slipCriterion");
                }
            }
        }

        public JointSetSlipCriterion slipCriterion
        {
            get { return _slipCriterions[(int)SlipCriterionType]; }
        }

        /// <summary>
        /// Returns the internal array itself, so changes made through it affect this joint.
        /// </summary>
        public JointSetSlipCriterion[] SlipCriterions
        {
            get { return _slipCriterions; }
            private set { _slipCriterions = value; }
        }

        public bool UseStageFactors
        {
            get { return _useStageFactors; }
            set
            {
                if (_useStageFactors != value)
                {
                    bool oldVal = _useStageFactors;
                    _useStageFactors = value;
                    RaisePropertyChanged("UseStageFactors", oldVal, value);
                }
            }
        }

        public double DilationAngle
        {
            get { return _dilationAngle; }
            set
            {
                if (_dilationAngle != value)
                {
                    double oldVal = _dilationAngle;
                    _dilationAngle = value;
                    RaisePropertyChanged("DilationAngle", oldVal, value);
                }
            }
        }


        #endregion

        #region ISDQueryable implementation

        public StageDictionary<MaterialJointStageFactors> StageFactors { get; set; }

        private List<string> allowedStageFactorEntries;
        /// <summary>
        /// Each read clears and refills the same list instance, so a list returned earlier changes
        /// on the next read, and a value assigned through the setter is overwritten. For example,
        /// Mohr-Coulomb without residual values gives 5 entries and with them gives 8;
        /// Barton-Bandis gives 5; simple hyperbolic gives 6 with no dilation-angle entry; any other
        /// type gives only "Other : Stage".
        /// </summary>
        public List<string> AllowedStageFactorEntries
        {
            get
            {
                if (allowedStageFactorEntries == null) allowedStageFactorEntries = new List<string>();
                allowedStageFactorEntries.Clear();
                allowedStageFactorEntries.Add("Other : Stage");

                if (this.SlipCriterionType.Equals(JointSlipCriterionType.MOHR_COULOMB))
                {
                    MohrCoulombSlipCriterion mohrCD = slipCriterion as MohrCoulombSlipCriterion;

                    allowedStageFactorEntries.Add("MohrCoulomb : Tensile Strength (%u) : %pressure");
                    allowedStageFactorEntries.Add("MohrCoulomb : Peak Cohesion (%u) : %pressure");
                    allowedStageFactorEntries.Add("MohrCoulomb : Peak Friction Angle (deg)");
                    if (mohrCD.resid)
                    {
                        allowedStageFactorEntries.Add("MohrCoulomb : Residual Tensile Strength (%u) : %pressure");
                        allowedStageFactorEntries.Add("MohrCoulomb : Residual Cohesion (%u) : %pressure");
                        allowedStageFactorEntries.Add("MohrCoulomb : Residual Friction Angle (deg)");
                    }
                    allowedStageFactorEntries.Add("Other : Dilation Angle");
                }
                else if (this.SlipCriterionType.Equals(JointSlipCriterionType.BARTON_BANDIS))
                {
                    allowedStageFactorEntries.Add("BartonBandis : JCS (%u) : %pressure");
                    allowedStageFactorEntries.Add("BartonBandis : JRC");
                    allowedStageFactorEntries.Add("BartonBandis : Friction Angle (deg)");
                    allowedStageFactorEntries.Add("Other : Dilation Angle");
                }
                else if (this.SlipCriterionType.Equals(JointSlipCriterionType.HYPERBOLIC_SIMPLE))
                {
                    allowedStageFactorEntries.Add("SimpleHyperbolic : Peak Adhesion (%u) : %pressure");
                    allowedStageFactorEntries.Add("SimpleHyperbolic : Peak Friction Angle (deg)");
                    allowedStageFactorEntries.Add("SimpleHyperbolic : Residual Adhesion (%u) : %pressure");
                    allowedStageFactorEntries.Add("SimpleHyperbolic : Residual Friction Angle (deg)");
                    allowedStageFactorEntries.Add("SimpleHyperbolic : Dilation Ratio");
                }
                return allowedStageFactorEntries;
            }
            set
            {
                allowedStageFactorEntries = value;
            }
        }

        public Type StageFactorType
        {
            get
            {
                return typeof(MaterialJointStageFactors);
            }
        }

        /// <summary>
        /// Builds a new dictionary on every read. Each key is the UI stage number converted from
        /// the stage's model index, and each value is the stored factor object itself.
        /// </summary>
        public Dictionary<int, StageableValues> DefinedStageFactors
        {
            get
            {
                Dictionary<int, LORRAVIA.StageableValues> stages = new Dictionary<int, StageableValues>();
                foreach (var kv in StageFactors.OrderedStageValues())
                {
                    stages[StageIndexConverter.GetUIStageFromModelStage(StagedProject.getIndex(kv.Key))] = kv.Value;
                }
                return stages;
            }
        }

        public bool CheckForValidStage(int stageNumBaseOne, out string log)
        {
            return this.CheckForValidStage_Absolute(stageNumBaseOne, out log);
        }

        /// <summary>
        /// Accepts 1 to NumStages inclusive and leaves log empty when valid. For example, with 5
        /// stages, 0 and 6 are rejected with a message.
        /// </summary>
        private bool CheckForValidStage_Absolute(int stageNumBaseOne, out string log)
        {
            log = "";
            if (stageNumBaseOne < 1 || stageNumBaseOne > StagedProject.NumStages)
            {
                log = string.Format("Stage not in the valid range. Stage must be between 1 and {0} inclusive.", StagedProject.NumStages);
                return false;
            }
            return true;
        }

        #endregion
    }
}
