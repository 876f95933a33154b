/*
 * Holds the block analysis settings as change-notifying properties, and each of the four setters
 * raises PropertyChanged only when the value really differs. The constructor sets the four
 * settings and the sampling method through restore_defaults, then applies the requested
 * probabilistic flag, so a new object and a reset start from the same values. buildTree lists the
 * four settings by property name for editing. toXML and fromXML save and load them under those
 * same names, with the statistics settings nested in their own element.
 */
using LORRAVIA;

namespace JointBlock_Model
{
    /// <summary>
    /// The project settings of a block analysis: how joints are discretised, whether blocks fail
    /// one after another, and the statistics of a probabilistic analysis. The user's saved
    /// defaults are read from and written to the defaults file named at construction.
    /// </summary>
    public class AnalysisSettings : PropertyChangedRaiser, IXMLConvertible, IHasDefaultsIO
    {
        readonly string _defaultsFileName;
        int _numDisc;
        double _jointRotAngle;
        bool _successiveFailure;
        bool _isProbabilistic;

        /// <summary>
        /// Settings in the given units, starting deterministic or probabilistic as asked.
        /// </summary>
        public AnalysisSettings(Units units, string defaultsFileName, bool isProbabilistic)
        {
            Units = units;
            _defaultsFileName = defaultsFileName;
            // statsSettings must exist before restore_defaults runs, because restore_defaults
            // writes its samplingMethod; swapping these two lines would throw a
            // NullReferenceException.
            statsSettings = new StatisticsSettings();
            restore_defaults();
            // This runs after restore_defaults, which forces IsProbabilistic to false, so the
            // caller's choice wins; passing true raises one IsProbabilistic change after the
            // reset.
            IsProbabilistic = isProbabilistic;
        }

        public Units Units { get; private set; }

        public StatisticsSettings statsSettings { get; private set; }

        /// <summary>
        /// The number of segments a joint's outline is discretised into.
        /// </summary>
        [DisplayProperty("Joint Discretization", "[3,360]", LORRAVIA.Unit.UnitType.UNITLESS, "numDisc")]
        public int numDisc
        {
            get { return _numDisc; }
            set
            {
                // A write of the current value raises nothing. For example, restore_defaults on a
                // new object moves numDisc from 0 to 16 and notifies, but joint_rot_angle is
                // already 0 and stays silent.
                if (_numDisc != value)
                {
                    _numDisc = value;
                    // The raised name is the property name, which is also the node name buildTree
                    // adds, so bindings and the property tree both match it.
                    RaisePropertyChanged("numDisc");
                }
            }
        }

        /// <summary>
        /// The angle in degrees the discretised joint outline is rotated by.
        /// </summary>
        [DisplayProperty("Joint Rotation Angle", "[0,360]", LORRAVIA.Unit.UnitType.ANGLE, "joint_rot_angle")]
        public double joint_rot_angle
        {
            get { return _jointRotAngle; }
            set
            {
                if (_jointRotAngle != value)
                {
                    _jointRotAngle = value;
                    RaisePropertyChanged("joint_rot_angle");
                }
            }
        }

        /// <summary>
        /// Whether blocks freed by failed blocks are analysed in further failure iterations.
        /// </summary>
        [DisplayProperty("Successive Failure", "SuccessiveFailure")]
        public bool SuccessiveFailure
        {
            get { return _successiveFailure; }
            set
            {
                if (_successiveFailure != value)
                {
                    _successiveFailure = value;
                    RaisePropertyChanged("SuccessiveFailure");
                }
            }
        }

        [DisplayProperty("Probabilistic Analysis", "IsProbabilistic")]
        public bool IsProbabilistic
        {
            get { return _isProbabilistic; }
            set
            {
                if (_isProbabilistic != value)
                {
                    _isProbabilistic = value;
                    RaisePropertyChanged("IsProbabilistic");
                }
            }
        }

        #region IHasDefaultsIO
        public string DEFAULTS_FILENAME => _defaultsFileName;

        public void restore_defaults()
        {
            // Only the sampling method of the statistics settings is reset here; the other
            // statistics values keep whatever they held.
            numDisc = 16;
            joint_rot_angle = 0;
            SuccessiveFailure = false;
            IsProbabilistic = false;
            statsSettings.samplingMethod = StatisticsSettings.SamplingMethod.LATIN_HYPERCUBE;
        }

        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            var tree = new RFCPropertyTree(this);
            // Nodes are looked up by property name, so renaming a property means changing its
            // string here too; statsSettings gets no node.
            tree.AddNodeToRoot("numDisc");
            tree.AddNodeToRoot("joint_rot_angle");
            tree.AddNodeToRoot("SuccessiveFailure");
            tree.AddNodeToRoot("IsProbabilistic");
            return tree;
        }
        #endregion

        #region save and load
        public void fromXML(XObjectElement xAnalysisSettings, XDocumentWithMetadata xDoc)
        {
            // With no element, every setting keeps its current value, such as the defaults set at
            // construction.
            if (xAnalysisSettings == null)
                return;
            numDisc = xAnalysisSettings.Item("numDisc", numDisc);
            joint_rot_angle = xAnalysisSettings.Item("joint_rot_angle", joint_rot_angle);
            SuccessiveFailure = xAnalysisSettings.Item("SuccessiveFailure", SuccessiveFailure);
            IsProbabilistic = xAnalysisSettings.Item("IsProbabilistic", IsProbabilistic);
            // The statistics are read from the nested element that toXML writes under the same
            // name.
            statsSettings.fromXML(xAnalysisSettings.ObjectElement("StatisticsSettings"), xDoc);
        }

        public XObjectElement toXML(XObjectElement xAnalysisSettings, XDocumentWithMetadata xDoc)
        {
            // These item names must match the ones fromXML reads, or a saved value is not found
            // when the file is loaded again.
            xAnalysisSettings.Item("numDisc", numDisc);
            xAnalysisSettings.Item("joint_rot_angle", joint_rot_angle);
            xAnalysisSettings.Item("SuccessiveFailure", SuccessiveFailure);
            xAnalysisSettings.Item("IsProbabilistic", IsProbabilistic);
            xAnalysisSettings.Add(statsSettings.toXML(new XObjectElement("StatisticsSettings", typeof(StatisticsSettings)), xDoc));
            return xAnalysisSettings;
        }
        #endregion
    }
}
