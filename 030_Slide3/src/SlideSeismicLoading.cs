/*
 * Slide's seismic loading property builds on the base seismic coefficient and stage factors. It
 * adds horizontal and vertical coefficients, an orientation mode, a target FS, pseudostatic
 * strength options and several analysis flags. These fields get their values from the
 * initializers, restoreDefaults, copyFrom or fromXML, and toXML writes them back under the same
 * item names that fromXML reads. Setters raise property-change notifications, and IsComputeKY and
 * IsNewmarkDisplacements keep each other opposite. buildTree uses the orientation mode to pick
 * which coefficients are offered for statistics, and OnPreviewStagesChange drops stage factors for
 * stages removed from the project.
 */
using System;
using System.Collections.Generic;
using RFCCollections;
using System.Linq;
using System.Xml.Linq;

namespace Slide3
{
    public class SlideSeismicLoading : LORRAVIA.SeismicLoading, LORRAVIA.IRFCStatsProperty, LORRAVIA.IRFCProperty
    {
        /// <summary>
        /// In each member's attribute, the second argument is the text saved to file and read back
        /// through GetEnumValueFromFileLabel, so it must stay the same for files already written.
        /// The first argument is the display text.
        /// </summary>
        public enum SeismicOrientationType
        {
            [LORRAVIA.DescriptionWithFileLabel("Slip Direction", "SlipDirection")]
            SLIP_DIRECTION,
            [LORRAVIA.DescriptionWithFileLabel("Trend/Plunge", "TrendPlunge")]
            TREND_PLUNGE,
            [LORRAVIA.DescriptionWithFileLabel("Vector", "Vector")]
            VECTOR
        }

        public enum SeismicPsuedostaticStrength
        {
            [LORRAVIA.DescriptionWithFileLabel("Effective Stress", "EffectiveStress")]
            EFFECTIVE_STRESS,
            [LORRAVIA.DescriptionWithFileLabel("Duncan, Wright, Wong 3 Stage (1990)", "DuncanWrightWong")]
            DUNCAN_WRIGHT_WRONG,
            [LORRAVIA.DescriptionWithFileLabel("Army Corp. Eng. 2 Stage (1970)", "ArmyCorpEng")]
            ARMY_CORP_2_STAGE
        }

        public enum SeismicUndrainedStrengthInterpolation
        {
            [LORRAVIA.DescriptionWithFileLabel("Duncan, Wright, Wong (1990)", "DuncanWrightWong")]
            DUNCAN_WRIGHT_WONG,
            [LORRAVIA.DescriptionWithFileLabel("VandenBerge, Wright (2016)", "VandenBergeWright")]
            VANDENBERGE_WRIGHT
        }
        /// <summary>
        /// These initial values match the ones restoreDefaults sets, so a new object and a reset
        /// one agree.
        /// </summary>
        bool _advancedSeismicAnalysis = false;
        bool _isComputeKY = false;
        bool _isNewmarkDisplacements = false;

        double _targetFS = 1.0;

        bool _stagedPsuedostaticStrength = false;
        SeismicPsuedostaticStrength _psuedostaticStrengthType = SeismicPsuedostaticStrength.EFFECTIVE_STRESS;

        SeismicUndrainedStrengthInterpolation _undrainedStrengthInterpolationMethod = SeismicUndrainedStrengthInterpolation.DUNCAN_WRIGHT_WONG;

        SeismicOrientationType _seismicType = SeismicOrientationType.SLIP_DIRECTION;
        double _horzCoefficient = 0.0;
        double _vertCoefficient = 0.0;

        bool _isLoadExcessPP = false;

        /// <summary>
        /// Statistics data for this property, saved under the seismicStatsMap element. copyFrom
        /// builds a new dictionary from the source's map instead of sharing the source object.
        /// </summary>
        protected LORRAVIA.StatsDictionary propStatsMap = new LORRAVIA.StatsDictionary();

        public SlideSeismicLoading(LORRAVIA.IStagedProject project) : base(project) { }
        /// <summary>
        /// Runs the base copy, then copyFrom to bring over the Slide-specific fields when the
        /// source is a SlideSeismicLoading.
        /// </summary>
        public SlideSeismicLoading(LORRAVIA.SeismicLoading other) : base(other)
        {
            copyFrom(other);
        }
        /// <summary>
        /// Slide fields are copied only when the source is a SlideSeismicLoading; a plain
        /// SeismicLoading leaves them as they were. The fields are assigned directly rather than
        /// through the setters. As a result, no change notifications are raised and the
        /// IsComputeKY/IsNewmarkDisplacements pair is copied exactly as stored.
        /// </summary>
        public override void copyFrom(LORRAVIA.SeismicLoading other)
        {
            base.copyFrom(other);
            if (other != null && other is SlideSeismicLoading)
            {
                SlideSeismicLoading slideSeismicLoading = other as SlideSeismicLoading;
                _advancedSeismicAnalysis = slideSeismicLoading.AdvancedSeismicAnalysis;
                _targetFS = slideSeismicLoading._targetFS;
                _stagedPsuedostaticStrength = slideSeismicLoading._stagedPsuedostaticStrength;
                _psuedostaticStrengthType = slideSeismicLoading._psuedostaticStrengthType;
                _undrainedStrengthInterpolationMethod = slideSeismicLoading._undrainedStrengthInterpolationMethod;


                _advancedSeismicAnalysis = slideSeismicLoading._advancedSeismicAnalysis;
                _isComputeKY = slideSeismicLoading._isComputeKY;
                _isNewmarkDisplacements = slideSeismicLoading._isNewmarkDisplacements;
                _isLoadExcessPP = slideSeismicLoading._isLoadExcessPP;

                _seismicType = slideSeismicLoading._seismicType;

                _horzCoefficient = slideSeismicLoading._horzCoefficient;
                _vertCoefficient = slideSeismicLoading._vertCoefficient;

                this.propStatsMap = new LORRAVIA.StatsDictionary(slideSeismicLoading.propStatsMap);
            }
        }
        /// <summary>
        /// After the base reset, puts every Slide field back to the same value as its initializer.
        /// </summary>
        public override void restoreDefaults(LORRAVIA.Units units)
        {
            base.restoreDefaults(units);

            _horzCoefficient = 0.0;
            _vertCoefficient = 0.0;
            _seismicType = SeismicOrientationType.SLIP_DIRECTION;
            _targetFS = 1.0f;
            _stagedPsuedostaticStrength = false;
            _psuedostaticStrengthType = SeismicPsuedostaticStrength.EFFECTIVE_STRESS;
            _undrainedStrengthInterpolationMethod = SeismicUndrainedStrengthInterpolation.DUNCAN_WRIGHT_WONG;
            _advancedSeismicAnalysis = false;
            _isComputeKY = false;
            _isNewmarkDisplacements = false;
            _isLoadExcessPP = false;
        }

        /// <summary>
        /// Reads the base-class fields it needs (start stage, seismic coefficient, orientation,
        /// stage factors) itself instead of calling base.fromXML. Most items pass the current value
        /// as the fallback, so an item that is absent from the file leaves its field unchanged.
        /// </summary>
        public override void fromXML(LORRAVIA.XObjectElement xSeismicLoading, LORRAVIA.XDocumentWithMetadata xDoc)
        {
            //start stage
            string uid = xSeismicLoading.Item("StartStage", "");

            // The two sentinel stages are matched by UID. Any other UID is looked up among the
            // objects registered in the document's ArbitraryData, and a UID that is not found
            // falls back to AFTER_LAST.
            if (uid == LORRAVIA.Stage.BEFORE_FIRST.UID)
                _startStage = LORRAVIA.Stage.BEFORE_FIRST;
            else if (uid == LORRAVIA.Stage.AFTER_LAST.UID)
                _startStage = LORRAVIA.Stage.AFTER_LAST;
            else
            {
                // If the entry stored under this UID is not a Stage, the as cast leaves the start
                // stage null.
                if (xDoc.ArbitraryData.ContainsKey(uid))
                    _startStage = xDoc.ArbitraryData[uid] as LORRAVIA.Stage;
                else
                    _startStage = LORRAVIA.Stage.AFTER_LAST;
            }

            _seismicCoefficient = xSeismicLoading.Item("SeismicCoefficient", _seismicCoefficient);
            _horzCoefficient = xSeismicLoading.Item("HorzCoefficient", _horzCoefficient);
            _vertCoefficient = xSeismicLoading.Item("VertCoefficient", _vertCoefficient);
            // The default is the current value's file label, so a missing SeismicType keeps the
            // current mode. The label is then mapped back to the enum.
            string enumText = xSeismicLoading.Item("SeismicType", LORRAVIA.EnumViewConverter.GetEnumFileLabel(_seismicType));
            _seismicType = (SeismicOrientationType)LORRAVIA.EnumViewConverter.GetEnumValueFromFileLabel(typeof(SeismicOrientationType), enumText);

            Orientation.fromXML(xSeismicLoading.ObjectElement("Orientation"), xDoc);

            _targetFS = xSeismicLoading.Item("TargetFS", _targetFS);

            _stagedPsuedostaticStrength = xSeismicLoading.Item("StagedPsuedostaticStrength", _stagedPsuedostaticStrength);
            enumText = xSeismicLoading.Item("PsuedostaticStrengthType", LORRAVIA.EnumViewConverter.GetEnumFileLabel(_psuedostaticStrengthType));
            _psuedostaticStrengthType = (SeismicPsuedostaticStrength)LORRAVIA.EnumViewConverter.GetEnumValueFromFileLabel(typeof(SeismicPsuedostaticStrength), enumText);

            enumText = xSeismicLoading.Item("UndrainedStrengthInterpolationMethod", LORRAVIA.EnumViewConverter.GetEnumFileLabel(_undrainedStrengthInterpolationMethod));
            _undrainedStrengthInterpolationMethod = (SeismicUndrainedStrengthInterpolation)LORRAVIA.EnumViewConverter.GetEnumValueFromFileLabel(typeof(SeismicUndrainedStrengthInterpolation), enumText);

            _advancedSeismicAnalysis = xSeismicLoading.Item("AdvancedSeismicAnalysis", _advancedSeismicAnalysis);
            _isComputeKY = xSeismicLoading.Item("IsComputeKY", _isComputeKY);
            // Files whose SLIDE_FILE_VERSION is below 2.006 always load with IsComputeKY false,
            // whatever they stored; for example, a file at 2.005 holding true still ends up false.
            // The field is set directly, so IsNewmarkDisplacements is not flipped to match.
            if (xDoc.getVersionMetadata("SLIDE_FILE_VERSION") < 2.006)
            {
                _isComputeKY = false;//old files default new setting to false
            }
            _isNewmarkDisplacements = xSeismicLoading.Item("IsNewmarkDisplacements", _isNewmarkDisplacements);
            _isLoadExcessPP = xSeismicLoading.Item("IsLoadExcessPP", _isLoadExcessPP);

            _useStageFactors = xSeismicLoading.Item("UseStageFactors", _useStageFactors);
            // Cleared first so the loaded factors replace any factors already present instead of
            // merging with them.
            StageFactors.Clear();
            int numSFs = xSeismicLoading.Item("StageFactorsCount", 0);
            LORRAVIA.XObjectElement xStageFactors = xSeismicLoading.ObjectElement("StageFactors");
            var seismicStageFactorsList = xStageFactors.ObjectElements();
            // Each child element is a wrapper. Its factor is read from a Factor child, which is
            // what toXML writes, or else from a StageFactor child. Wrappers that have neither
            // child are skipped.
            foreach (LORRAVIA.XObjectElement xStageFactorElement in seismicStageFactorsList)
            {
                LORRAVIA.SeismicLoadingStageFactors stageFactor = new LORRAVIA.SeismicLoadingStageFactors();
                
                LORRAVIA.XObjectElement xStageFactor = xStageFactorElement.ObjectElement("Factor");
                if (xStageFactor == null)
                {
                    xStageFactor = xStageFactorElement.ObjectElement("StageFactor");
                }

                if (xStageFactor != null)
                {
                    stageFactor.fromXML(xStageFactor, xDoc);
                    // Factors whose stage did not resolve are dropped, because the stage is the
                    // dictionary key.
                    if (stageFactor.Stage != null)
                    {
                        StageFactors.Add(stageFactor.Stage, stageFactor);
                    }
                }
            }

            // The statistics map is optional on read; if the element is absent, the current map is
            // kept.
            LORRAVIA.XObjectElement xPropStatMap = xSeismicLoading.ObjectElement("seismicStatsMap");
            if (xPropStatMap != null)
                this.propStatsMap.fromXML(xPropStatMap, xDoc, "seismicData");
        }

        /// <summary>
        /// Writes every item that fromXML reads. The start stage is saved as its UID so that
        /// fromXML can resolve it back to a Stage.
        /// </summary>
        public override LORRAVIA.XObjectElement toXML(LORRAVIA.XObjectElement xSeismicLoading,
            LORRAVIA.XDocumentWithMetadata xDoc)
        {
            xSeismicLoading.Item("StartStage", _startStage.UID);
            xSeismicLoading.Item("SeismicCoefficient", _seismicCoefficient);
            xSeismicLoading.Item("HorzCoefficient", _horzCoefficient);
            xSeismicLoading.Item("VertCoefficient", _vertCoefficient);
            xSeismicLoading.Item("SeismicType", LORRAVIA.EnumViewConverter.GetEnumFileLabel(_seismicType));

            xSeismicLoading.Add(Orientation.toXML(new LORRAVIA.XObjectElement("Orientation", Orientation.GetType()), xDoc));
            xSeismicLoading.Item("TargetFS", _targetFS);

            xSeismicLoading.Item("StagedPsuedostaticStrength", _stagedPsuedostaticStrength);
            xSeismicLoading.Item("PsuedostaticStrengthType", LORRAVIA.EnumViewConverter.GetEnumFileLabel(_psuedostaticStrengthType));
            xSeismicLoading.Item("UndrainedStrengthInterpolationMethod", LORRAVIA.EnumViewConverter.GetEnumFileLabel(_undrainedStrengthInterpolationMethod));

            xSeismicLoading.Item("AdvancedSeismicAnalysis", _advancedSeismicAnalysis);
            xSeismicLoading.Item("IsComputeKY", _isComputeKY);
            xSeismicLoading.Item("IsNewmarkDisplacements", _isNewmarkDisplacements);
            xSeismicLoading.Item("IsLoadExcessPP", _isLoadExcessPP);

            xSeismicLoading.Item("UseStageFactors", _useStageFactors);
            xSeismicLoading.Item("StageFactorsCount", StageFactors.Count);
            var xStageFactors = new LORRAVIA.XObjectElement("StageFactors", typeof(System.Collections.Generic.Dictionary<LORRAVIA.Stage, double>));
            // Factors are written in the order OrderedStageValues gives. Each one sits inside a
            // StageFactor wrapper holding a Factor element, which is the first name fromXML looks
            // for.
            foreach (KeyValuePair<LORRAVIA.Stage, LORRAVIA.SeismicLoadingStageFactors> stageFactorPair in StageFactors.OrderedStageValues())
            {
                var xStageFactor = new LORRAVIA.XObjectElement("StageFactor", typeof(System.Collections.Generic.KeyValuePair<LORRAVIA.Stage,LORRAVIA.SeismicLoadingStageFactors>));
                xStageFactor.Add(stageFactorPair.Value.toXML(new LORRAVIA.XObjectElement("Factor", typeof(LORRAVIA.SeismicLoadingStageFactors)), xDoc));
                xStageFactors.Add(xStageFactor);
            }
            xSeismicLoading.Add(xStageFactors);

            // Always written, using the same seismicData name that fromXML passes when reading it
            // back.
            xSeismicLoading.Add(this.propStatsMap.toXML(new LORRAVIA.XObjectElement("seismicStatsMap", this.propStatsMap.GetType()), xDoc, "seismicData"));
            return xSeismicLoading;
        }

        public bool AdvancedSeismicAnalysis
        {
            get
            {
                return _advancedSeismicAnalysis;
            }
            set
            {
                _advancedSeismicAnalysis = value;
                RaisePropertyChanged("AdvancedSeismicAnalysis");
            }
        }

        /// <summary>
        /// Setting either flag sets the other to the opposite value and raises change for both; for
        /// example, IsComputeKY = true leaves IsNewmarkDisplacements false. Assigning false turns
        /// the other flag on, so exactly one of the two is true after either setter runs.
        /// </summary>
        public bool IsComputeKY
        {
            get
            {
                return _isComputeKY;
            }
            set
            {
                _isComputeKY = value;
                _isNewmarkDisplacements = !value;
                RaisePropertyChanged("IsComputeKY");
                RaisePropertyChanged("IsNewmarkDisplacements");
            }
        }

        /// <summary>
        /// Mirror of IsComputeKY: setting Newmark displacements to true turns IsComputeKY off, and
        /// both notifications fire.
        /// </summary>
        public bool IsNewmarkDisplacements
        {
            get
            {
                return _isNewmarkDisplacements;
            }
            set
            {
                _isNewmarkDisplacements = value;
                _isComputeKY = !value;
                RaisePropertyChanged("IsComputeKY");
                RaisePropertyChanged("IsNewmarkDisplacements");
            }
        }

        /// <summary>
        /// There is no equality check, so change is raised on every assignment, unlike the
        /// coefficient setters below.
        /// </summary>
        public double TargetFS
        {
            get
            {
                return _targetFS;
            }
            set
            {
                _targetFS = value;
                RaisePropertyChanged("TargetFS");
            }
        }

        public bool StagedPsuedostaticStrength
        {
            get
            {
                return _stagedPsuedostaticStrength;
            }
            set
            {
                _stagedPsuedostaticStrength = value;
                RaisePropertyChanged("StagedPsuedostaticStrength");
            }
        }

        public SeismicPsuedostaticStrength  PsuedostaticStrengthType
        {
            get
            {
                return _psuedostaticStrengthType;
            }
            set
            {
                _psuedostaticStrengthType = value;
                RaisePropertyChanged("PsuedostaticStrengthType");
            }
        }

        public SeismicUndrainedStrengthInterpolation SeismicUndrainedStrengthInterpolationMethod
        {
            get
            {
                return _undrainedStrengthInterpolationMethod;
            }
            set
            {
                _undrainedStrengthInterpolationMethod = value;
                RaisePropertyChanged("SeismicUndrainedStrengthInterpolationMethod");
            }
        }

        /// <summary>
        /// Does nothing if the value is unchanged. Otherwise it raises change with the old and new
        /// values and moves the orientation's direction type to match. TREND_PLUNGE and VECTOR set
        /// the matching linear direction type, while SLIP_DIRECTION leaves it as it was.
        /// </summary>
        public SeismicOrientationType SeismicType
        {
            get
            {
                return _seismicType;
            }
            set
            {
                if (_seismicType != value)
                {
                    var oldValue = _seismicType;
                    _seismicType = value;
                    RaisePropertyChanged("SeismicType", oldValue, value);
                    if (_seismicType == SeismicOrientationType.TREND_PLUNGE)
                    {
                        Orientation.DirectionType = LORRAVIA.LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE;
                    }
                    else if (_seismicType == SeismicOrientationType.VECTOR)
                    {
                        Orientation.DirectionType = LORRAVIA.LinearDirectionType.LINEAR_DIRECTION_VECTOR;
                    }
                }
            }
        }

        /// <summary>
        /// Marked statistical; its propertyID matches the name buildTree adds in slip-direction
        /// mode. Change is raised only when the value actually differs, and it carries the old and
        /// new values.
        /// </summary>
        [LORRAVIA.StatisticalProperty]
        [LORRAVIA.DisplayProperty("Horizontal Coefficient", "(-inf,inf)", propertyUnit: LORRAVIA.Unit.UnitType.UNITLESS, propertyID: "HorzCoefficient")]
        public double HorzCoefficient
        {
            get
            {
                return _horzCoefficient;
            }
            set
            {
                if (_horzCoefficient != value)
                {
                    double oldValue = _horzCoefficient;
                    _horzCoefficient = value;
                    RaisePropertyChanged("HorzCoefficient", oldValue, value);
                }
            }
        }
        
        /// <summary>
        /// Same pattern as HorzCoefficient, for the vertical component.
        /// </summary>
        [LORRAVIA.StatisticalProperty]
        [LORRAVIA.DisplayProperty("Vertical Coefficient", "(-inf,inf)", propertyUnit: LORRAVIA.Unit.UnitType.UNITLESS, propertyID: "VertCoefficient")]
        public double VertCoefficient
        {
            get
            {
                return _vertCoefficient;
            }
            set
            {
                if (_vertCoefficient != value)
                {
                    double oldValue = _vertCoefficient;
                    _vertCoefficient = value;
                    RaisePropertyChanged("VertCoefficient", oldValue, value);
                }
            }
        }

        /// <summary>
        /// Raises change only when the flag actually changes.
        /// </summary>
        public bool IsLoadExcessPP
        {
            get
            {
                return _isLoadExcessPP;
            }
            set
            {
                if (_isLoadExcessPP != value)
                {
                    bool oldValue = _isLoadExcessPP;
                    _isLoadExcessPP = value;
                    RaisePropertyChanged("IsLoadExcessPP", oldValue, value);
                }
            }
        }
        /// <summary>
        /// Only a Remove is acted on, and it deletes the stage factors keyed by each removed stage.
        /// Add is an explicit no-op, and any other action, such as Reset or Replace, matches no
        /// case and does nothing. A dormant object skips all of it.
        /// </summary>
        public override void OnPreviewStagesChange(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            if (IsDormant) return;  // don't bother to execute if dormant!

            switch (args.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    List<LORRAVIA.Stage> addedStages = null;
                    List<LORRAVIA.Stage> removedStages = null;
                    if (args.NewItems != null)
                    {
                        addedStages = args.NewItems.Cast<LORRAVIA.Stage>().ToList();
                    }

                    if (args.OldItems != null)
                    {
                        removedStages = args.OldItems.Cast<LORRAVIA.Stage>().ToList();
                    }

                    if (removedStages != null)
                    {
                        // Clean up StageFactors for stages that have been removed from the project
                        foreach (LORRAVIA.Stage currentStage in removedStages)
                        {
                            // A stage is removed from the factors only when StageFactors reports
                            // that it contains that stage, so stages without factors are ignored.
                            if (StageFactors.ProjectContainsStage(currentStage))
                            {
                                StageFactors.Remove(currentStage);
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Returns the map itself rather than a copy, so changes made by callers alter this
        /// object's statistics.
        /// </summary>
        public LORRAVIA.StatsDictionary GetStatsMap()
        {
            return propStatsMap;
        }

        /// <summary>
        /// Slip-direction mode exposes the horizontal and vertical coefficients to the statistics
        /// tree, while trend/plunge and vector modes expose only the base SeismicCoefficient. For
        /// example, after SeismicType is set to VECTOR, the tree has a single SeismicCoefficient
        /// node.
        /// </summary>
        public LORRAVIA.RFCPropertyTree buildTree(LORRAVIA.IStagedProject proj)
        {
            LORRAVIA.RFCPropertyTree lTree = new LORRAVIA.RFCPropertyTree(this);

            if(_seismicType == SeismicOrientationType.SLIP_DIRECTION)
            {
                lTree.AddNodeToRoot("HorzCoefficient", LORRAVIA.eRFCPropertyTreeFilters.NONE);
                lTree.AddNodeToRoot("VertCoefficient", LORRAVIA.eRFCPropertyTreeFilters.NONE);
            }
            else
            {
                lTree.AddNodeToRoot("SeismicCoefficient", LORRAVIA.eRFCPropertyTreeFilters.NONE);
            }

            return lTree;
        }
    }
}
