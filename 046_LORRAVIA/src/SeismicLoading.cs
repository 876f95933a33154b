/*
 * Abstract base for a seismic load: a coefficient applied along an Orientation direction,
 * optionally scaled per stage by a StageFactors dictionary, plus a start stage that must belong to
 * the project. Both constructors subscribe the abstract OnPreviewStagesChange to the project, so
 * each subclass must supply that handler. SeismicVector and SeismicCoefficientAtStage use IsStaged
 * to choose between the plain coefficient and the coefficient times that stage's factor. fromXML
 * and toXML round-trip the start stage by UID, the coefficient, the orientation and the ordered
 * stage factors.
 */
using LORRAVIA;
using LORRAVIA.StageFactors;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using DisplayNameAttribute = System.ComponentModel.DisplayNameAttribute;

namespace LORRAVIA
{
    abstract public class SeismicLoading : PropertyChangedRaiser, IXMLConvertible
    {
        /// <summary>
        /// These backing fields are set directly by copyFrom, restoreDefaults and fromXML, which
        /// raise no property-change notifications.
        /// </summary>
        protected Stage _startStage;
        protected double _seismicCoefficient;
        protected bool _useStageFactors;

        /// <summary>
        /// Rebuilt on every read of AllowedEntries.
        /// </summary>
        private List<string> _allowedEntries;

        public IStagedProject StagedProject { get; private set; }
        /// <summary>
        /// _startStage stays null until restoreDefaults, fromXML or copyFrom sets it; toXML reads
        /// its UID, so one of these must run first.
        /// </summary>
        public SeismicLoading(IStagedProject project)
        {
            this.StagedProject = project;
            this.StagedProject.PreviewStageCollectionChange += OnPreviewStagesChange;

            Orientation = new LinearDirection();
            this.StageFactors = new StageDictionary<SeismicLoadingStageFactors>(project, new SeismicLoadingStageFactors());

            IsDormant = false;
        }
        /// <summary>
        /// The copy shares the project and gets its own LinearDirection, whose values copyFrom
        /// fills from other.
        /// </summary>
        public SeismicLoading(SeismicLoading other)
        {
            this.StagedProject = other.StagedProject;
            this.StagedProject.PreviewStageCollectionChange += OnPreviewStagesChange;

            Orientation = new LinearDirection();
            this.StageFactors = new StageDictionary<SeismicLoadingStageFactors>(other.StageFactors);

            copyFrom(other);

            IsDormant = false;
        }

        public bool IsDormant { get; set; }

        /// <summary>
        /// The start stage is shared by reference; orientation values are copied into this object's
        /// direction, and the stage factors are rebuilt from other's dictionary.
        /// </summary>
        public virtual void copyFrom(SeismicLoading other)
        {
            _startStage = other._startStage;
            _seismicCoefficient = other._seismicCoefficient;
            Orientation.copyFrom(other.Orientation);
            _useStageFactors = other._useStageFactors;
            this.StageFactors = new StageDictionary<SeismicLoadingStageFactors>(other.StageFactors);
        }

        public virtual void restoreDefaults(Units units)
        {
            // Requires the project to have at least one stage; the default load is zero along the
            // unit X vector, with stage factors off.
            _startStage = StagedProject.Stages[0];
            _seismicCoefficient = 0.0;
            Orientation.DirectionType = LinearDirectionType.LINEAR_DIRECTION_VECTOR;
            Orientation.X = 1.0;
            Orientation.Y = 0.0;
            Orientation.Z = 0.0;
            _useStageFactors = false;
            this.StageFactors = new StageDictionary<SeismicLoadingStageFactors>(StagedProject, new SeismicLoadingStageFactors());
        }

        abstract public void OnPreviewStagesChange(object sender, NotifyCollectionChangedEventArgs args);

        /// <summary>
        /// Example: coefficient 0.2, stage factor 0.5 at s and orientation (1, 0, 0) give (0.1, 0,
        /// 0) when s is staged and (0.2, 0, 0) otherwise.
        /// </summary>
        public devDept.Geometry.Vector3D SeismicVector(Stage s)
        {
            if (IsStaged(s))
                return SeismicCoefficientAtStage(s) * Orientation.toVector();
            else
                return SeismicCoefficient * Orientation.toVector();
        }

        public Stage StartStage
        {
            get { return _startStage; }
            set
            {
                // Values not in the project's stage list are ignored without notice, so the start
                // stage always stays a stage of the project or its earlier value.
                if (!StagedProject.Stages.Contains(value))
                    return;

                if (_startStage != value)
                {
                    Stage old = _startStage;
                    _startStage = value;
                    RaisePropertyChanged("StartStage", old, value);
                }
            }
        }

        /// <summary>
        /// Unstaged stages fall back to the plain coefficient; otherwise the per-stage factor
        /// scales it, so a factor of 1 leaves it unchanged.
        /// </summary>
        public double SeismicCoefficientAtStage(Stage s)
        {
            if (!IsStaged(s))
                return _seismicCoefficient;
            return _seismicCoefficient * StageFactors[s].SeismicCoefficient;
        }

        [StatisticalProperty]
        [DisplayProperty("Coefficient", "(-inf,inf)", LORRAVIA.Unit.UnitType.UNITLESS, "SeismicCoefficient")]
        public double SeismicCoefficient
        {
            get { return _seismicCoefficient; }
            set
            {
                if (_seismicCoefficient != value)
                {
                    double old = _seismicCoefficient;
                    _seismicCoefficient = value;
                    RaisePropertyChanged("SeismicCoefficient", old, value);
                }
            }
        }

        public LinearDirection Orientation { get; private set; }

        /// <summary>
        /// Returns whether `s` should be checked for staging `s` against `StageFactors` dictionary.
        /// </summary>
        protected bool IsStaged(Stage s)
        {
            // A null stage, stage factors switched off, or a stage outside the project all select
            // the unscaled coefficient.
            return s != null  && _useStageFactors && StageFactors.ProjectContainsStage(s);
        }

        public bool UseStageFactors
        {
            get { return _useStageFactors; }
            set
            {
                if (_useStageFactors != value)
                {
                    bool old = _useStageFactors;
                    _useStageFactors = value;
                    RaisePropertyChanged("UseStageFactors", old, value);
                }
            }
        }

        public StageDictionary<SeismicLoadingStageFactors> StageFactors { get; set; }

        /// <summary>
        /// Each read returns a new list holding the same two entries.
        /// </summary>
        public List<string> AllowedEntries
        {
            get
            {
                _allowedEntries = new List<string>();
                _allowedEntries.Add("Other : Stage");
                _allowedEntries.Add("Seismic Coefficient Factor");
                return _allowedEntries;
            }
            set
            {
                if (!value.Equals(_allowedEntries))
                {
                    _allowedEntries = value; RaisePropertyChanged("AllowedEntries");
                }
            }
        }

        /// <summary>
        /// UID resolution: the two sentinel UIDs map to the shared BEFORE_FIRST and AFTER_LAST
        /// stages, a known UID is looked up in xDoc.ArbitraryData, and an unknown one becomes
        /// AFTER_LAST. No notifications are raised.
        /// </summary>
        virtual public void fromXML(XObjectElement xSeismicLoading, XDocumentWithMetadata xDoc)
        {
            string uid = xSeismicLoading.Item("StartStage", "");
            _startStage = uid == Stage.BEFORE_FIRST.UID ? Stage.BEFORE_FIRST
                        : uid == Stage.AFTER_LAST.UID ? Stage.AFTER_LAST
                        : xDoc.ArbitraryData.ContainsKey(uid) ? xDoc.ArbitraryData[uid] as Stage
                        : Stage.AFTER_LAST;
            _seismicCoefficient = xSeismicLoading.Item("SeismicCoefficient", _seismicCoefficient);
            Orientation.fromXML(xSeismicLoading.ObjectElement("Orientation"), xDoc);

            _useStageFactors = xSeismicLoading.Item("UseStageFactors", _useStageFactors);
            // Existing factors are discarded, so after loading the dictionary holds only the
            // entries read from the file.
            StageFactors.Clear();
            xSeismicLoading.Item("StageFactorsCount", 0);
            foreach (var xOneStageFactor in xSeismicLoading.ObjectElement("StageFactors").ObjectElements())
            {
                SeismicLoadingStageFactors ss = new SeismicLoadingStageFactors();
                var xFactor = xOneStageFactor.ObjectElement("Factor");
                // Current files nest a "Factor" element; the older layout used "StageFactor",
                // which is tried when "Factor" is absent.
                if (xFactor == null)
                {
                    // Old style
                    xFactor = xOneStageFactor.ObjectElement("StageFactor");
                }
                if (xFactor != null)
                {
                    ss.fromXML(xFactor, xDoc);
                    // Factors whose stage did not resolve are dropped instead of being added with
                    // a null key.
                    if (ss.Stage != null)
                    {
                        StageFactors.Add(ss.Stage, ss);
                    }
                }
            }
        }

        /// <summary>
        /// Stage factors are written in stage order, each as a "StageFactor" wrapper holding a
        /// "Factor" child, which is the layout fromXML reads first.
        /// </summary>
        public virtual XObjectElement toXML(XObjectElement xSeismicLoading, XDocumentWithMetadata xDoc)
        {
            xSeismicLoading.Item("StartStage", _startStage.UID);
            xSeismicLoading.Item("SeismicCoefficient", _seismicCoefficient);
            xSeismicLoading.Add(Orientation.toXML(new XObjectElement("Orientation", Orientation.GetType()), xDoc));
            xSeismicLoading.Item("UseStageFactors", _useStageFactors);
            xSeismicLoading.Item("StageFactorsCount", StageFactors.Count);
            XObjectElement xStageFactors = new XObjectElement("StageFactors", typeof(Dictionary<Stage, double>));
            foreach (var stageFactor in StageFactors.OrderedStageValues())
            {
                XObjectElement xOneStageFactors = new XObjectElement("StageFactor", typeof(KeyValuePair<Stage, SeismicLoadingStageFactors>));
                xOneStageFactors.Add(stageFactor.Value.toXML(new XObjectElement("Factor", typeof(SeismicLoadingStageFactors)), xDoc));
                xStageFactors.Add(xOneStageFactors);
            }
            xSeismicLoading.Add(xStageFactors);

            return xSeismicLoading;
        }
    }
}
