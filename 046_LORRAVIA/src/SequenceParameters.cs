using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace LORRAVIA {
    /// <summary>
    /// Holds the staged excavation layout: section count and length are kept in step with the
    /// excavation length, and Steps and Sections are rebuilt from these values whenever a layout
    /// property changes.
    /// </summary>
    public class SequenceParameters : INotifyPropertyChanged {
        #region SequenceParameters Fields
        /// <summary>
        /// Set while regenBaseLayer runs, so setters it triggers indirectly, such as
        /// IsUsingSectionLength and SectionLength in regenSectionLengths, do not start a nested
        /// regeneration.
        /// </summary>
        private bool _updating;
        /// <summary>
        /// Maps each section to its position in Sections, so OnSectionChanged can find its
        /// neighbours without searching the list.
        /// </summary>
        private Dictionary<SequenceSection, int> indexFromSection = new Dictionary<SequenceSection, int>();

        private SequenceType _sequenceType;
        private bool _isUsingSectionLength;
        private int _sectionCount;
        private double _sectionLength;
        private double _totalPathLength;
        private double _relativeStartDepth;
        private double _excavationLength;
        private int _installStage;
        private int _deltaStage;
        private int _backfillDelay;
        private PropertyData _backfillMaterial;
        private ObservableCollection<BackfillStep> _backfillSteps;
        private ObservableCollection<SequenceStep> _steps;
        private ObservableCollection<SequenceSection> _sections;
        /// <summary>
        /// Set while OnSectionChanged adjusts neighbouring sections, so the change events those
        /// edits raise are ignored instead of recursing.
        /// </summary>
        private bool tweakingSections;

        #endregion


        #region SequenceParameters Properties

        public SequenceType SequenceType {
            get => _sequenceType;
            set {
                _sequenceType = value;
                regenBaseLayer();
                OnPropertyChanged("SequenceType");
            }
        }
        public bool IsUsingSectionLength {
            get => _isUsingSectionLength;
            set {
                if (_isUsingSectionLength == value) {
                    return;
                }
                System.Console.Out.WriteLine("setting IsUsingSectionLength to " + value.ToString());
                _isUsingSectionLength = value;
                OnPropertyChanged("IsUsingSectionLength");
                // handle update with mode change
                if (_isUsingSectionLength) {
                    // just set some field to itself and the set method will update from count
                    SectionLength = SectionLength;
                } else {
                    // again, just set section count to trigger the model update
                    SectionCount = SectionCount;
                }
            }
        }
        public int SectionCount {
            get => _sectionCount;
            set {
                _sectionCount = value;
                // regardless of using count or length, update the opposite field
                setSectionLengthFromCount();
                regenBaseLayer();

                OnPropertyChanged("SectionCount");
                OnPropertyChanged("SectionLength");
            }
        }
        public double SectionLength {
            get => _sectionLength;
            set {
                _sectionLength = value;
                setSectionCountFromLength();
                regenBaseLayer();

                OnPropertyChanged("SectionLength");
                OnPropertyChanged("SectionCount");
            }
        }

        public double TotalPathLength {
            get => _totalPathLength;
            set {
                _totalPathLength = value;
                // Re-clamps the start depth against the new total. The start depth setter returns
                // early when the value is unchanged, so UnusedLength is raised here as well.
                RelativeStartDepth = coerceRelativeStartDepth(RelativeStartDepth);     // trigger UnusedLength update
                // re-clamp the excavation and regen, as the start depth setter may return early
                ExcavationLength = coerceExcavationLength(ExcavationLength);
                regenBaseLayer();
                OnPropertyChanged("TotalPathLength");
                OnPropertyChanged("UnusedLength");
            }
        }
        public double RelativeStartDepth {
            get => _relativeStartDepth;
            set {
                // The equality check runs before coercion, so a value equal to the current one
                // skips the clamp and the regeneration.
                if (_relativeStartDepth == value) { return; }
                value = coerceRelativeStartDepth(value);
                _relativeStartDepth = value;
                // The excavation must still fit after the start depth moves. For example, with
                // total 10, a start depth of 4 limits the excavation to 6.
                ExcavationLength = coerceExcavationLength(ExcavationLength);
                regenBaseLayer();
                OnPropertyChanged("RelativeStartDepth");
                OnPropertyChanged("UnusedLength");
            }
        }
        public double ExcavationLength {
            get => _excavationLength;
            set {
                if (_excavationLength == value) { return; }
                value = coerceExcavationLength(value);
                _excavationLength = value;
                // either SectionLength or Section Count can/will change
                if (IsUsingSectionLength) {
                    setSectionCountFromLength();
                } else {
                    setSectionLengthFromCount();
                }

                regenBaseLayer();
                OnPropertyChanged("ExcavationLength");
                OnPropertyChanged("UnusedLength");
            }
        }
        public double UnusedLength {
            // May be zero but never negative, because the start depth and excavation length are
            // both clamped against TotalPathLength.
            get => TotalPathLength - (RelativeStartDepth + ExcavationLength);
        }
        public int InstallStage {
            get => _installStage;
            set {
                _installStage = value;
                regenBaseLayer();
            }
        }
        public int DeltaStage {
            get => _deltaStage;
            set {
                _deltaStage = value;
                regenBaseLayer();
            }
        }
        public int BackfillDelay {
            get => _backfillDelay;
            set {
                _backfillDelay = value;
                regenBaseLayer();
            }
        }
        public PropertyData BackfillMaterial {
            get => _backfillMaterial;
            set {
                _backfillMaterial = value;
                regenBaseLayer();
            }
        }
        public ObservableCollection<BackfillStep> BackfillSteps {
            get => _backfillSteps;
            set {
                _backfillSteps = value;
            }
        }
        public ObservableCollection<SequenceStep> Steps {
            get => _steps;
            set {
                _steps = value;
            }
        }
        public ObservableCollection<SequenceSection> Sections {
            get => _sections;
            set {
                // Assigning the same instance does nothing. Otherwise the old collection's handler
                // and index map are released before the new collection is bound.
                if (_sections != value) {
                    // unbind collection change handler on old instance
                    if (_sections != null) {
                        _sections.CollectionChanged -= OnSectionsChanged;
                        indexFromSection.Clear();
                    }
                    // map indices and bind collection change handler on new instance
                    if (value != null) {
                        for (int i = 0; i < value.Count; i++) {
                            indexFromSection[value[i]] = i;
                        }
                        value.CollectionChanged += OnSectionsChanged;
                    }
                    _sections = value;
                    OnPropertyChanged("Sections");
                }
            }
        }
        #endregion


        #region SequenceParameters Methods
        public SequenceParameters() {
            BackfillSteps = new ObservableCollection<BackfillStep>();
            Steps = new ObservableCollection<SequenceStep>();
            Sections = new ObservableCollection<SequenceSection>();
            // initDefault sets TotalPathLength before ExcavationLength, so the excavation length of
            // 10 fits within the total.
            initDefault();
        }

        public void initDefault() {
            RelativeStartDepth = 0;
            TotalPathLength = 10;
            ExcavationLength = 10;
            InstallStage = 0;
            DeltaStage = 1;
            SequenceType = SequenceType.SEQUENTIAL;
            SectionCount = 1;
            IsUsingSectionLength = false;
            regenBaseLayer();
        }

        private double coerceRelativeStartDepth(double value) {
            if (value < 0) {
                value = 0;
                return value;
            }
            if (value > TotalPathLength) {
                // assumed TotalPathLength tested before RelativeStartDepth
                //     because TotalPathLength is result or model, not input
                value = TotalPathLength;
                return value;
            }
            return value;
        }
        private double coerceExcavationLength(double value) {
            if (value < 0) {
                value = 0;
                return value;
            }
            if (value > (TotalPathLength - RelativeStartDepth)) {
                // assumed TotalPathLength and RelativeStartDepth were tested first
                //     because RelativeStartDepth is higher operator priority than ExcavationLength
                value = TotalPathLength - RelativeStartDepth;
                return value;
            }
            return value;
        }

        private void setSectionLengthFromCount() {
            // With SectionCount 0 this gives Infinity, or NaN when ExcavationLength is also 0,
            // because double division does not throw.
            _sectionLength = ExcavationLength / SectionCount;
        }
        private void setSectionCountFromLength() {
            // Rounds up so the last partial section is still counted. For example, 10 / 3 gives 4
            // sections.
            _sectionCount = (int)Math.Ceiling(ExcavationLength / SectionLength);
        }

        /* Returns the minimum necessary number of stages to excavate this project 
         * completely, using the current parameters. */
        public int getExpectedNumStagesFromLength(double tunnelLength) {
            double relativeDepth = RelativeStartDepth;
            double excavationLength = ExcavationLength;
            double sectionLength = SectionLength;
            // ensure that there are enough section lengths to cover gm relative tunnel curve
            if (tunnelLength - relativeDepth < excavationLength) {
                // reduce excavationLength to avoid extra stage for empty run
                excavationLength = tunnelLength - relativeDepth;
            }

            return (int)Math.Ceiling(excavationLength / sectionLength);
        }
        /* Returns the minimum necessary number of stages to excavate all sequence sections
         * in the Sections list. */
        public int getExpectedNumStagesFromSegments() {
            // expect one installation stage per section
            return SectionCount;
        }

        /// <summary>
        /// Last stage used. Install stage, plus one DeltaStage for each full repetition of the step
        /// pattern, plus the largest offset reached by the steps that fall within the final partial
        /// repetition. Throws if Steps is empty, because Last() and Max() need at least one
        /// element.
        /// </summary>
        public int getMaxStage() {
            // find the stage offset past the tunnel head corresponding to max changed steps
            SortedDictionary<double, int> stageOffsetFromStepStart = new SortedDictionary<double, int>();
            foreach (var step in Steps) {
                // Keeps the largest stage offset for each step start depth.
                if (!stageOffsetFromStepStart.ContainsKey(step.StartDepth)) {
                    stageOffsetFromStepStart[step.StartDepth] = step.StageOffset;
                }
                else if (stageOffsetFromStepStart[step.StartDepth] < step.StageOffset) {
                    stageOffsetFromStepStart[step.StartDepth] = step.StageOffset;
                }
            }
            var orderedSteps = new SortedSet<double>();
            foreach (var step in Steps) {
                orderedSteps.Add(step.StartDepth);
                orderedSteps.Add(step.EndDepth);
            }
            double sectionLen = orderedSteps.Last() - orderedSteps.First();
            if (sectionLen <= 0) {
                return 0;
            }
            int numSections = (int)Math.Floor(ExcavationLength / sectionLen);
            double remainingLength = ExcavationLength - sectionLen * numSections;    // remaining actual length to calculate

            int accumulatedOffset = 0;
            int maxOffset = stageOffsetFromStepStart.Values.Max();
            foreach (var kv in stageOffsetFromStepStart) {
                // Keys are sorted, so the loop stops at the first step start beyond the leftover
                // length.
                if (kv.Key > remainingLength) {
                    break;
                }
                accumulatedOffset = Math.Max(accumulatedOffset, kv.Value);
            }

            return InstallStage  //  install at start
                + (numSections - 1) * DeltaStage  // move for each section
                + Math.Max(accumulatedOffset + DeltaStage, maxOffset) // next stage permitting the backfill step
                ;
        }

        public List<double> getSectionLengths() {
            List<double> ret = new List<double>(Sections.Count);
            foreach (var section in Sections) {
                ret.Add(section.Length);
            }
            return ret;
        }

        // regen the original layer from the parameters, and overwrite available tunnel segments
        public void regenBaseLayer() {
            // Re-entry guard. Setters called during regeneration see _updating and return without
            // rebuilding again.
            if (_updating) {
                return;
            }

            _updating = true;
            switch (SequenceType) {
                case SequenceType.SEQUENTIAL: 
                    Steps.Clear();
                    BackfillSteps.Clear();
                    // Offset 0 with a null assignment marks plain excavation, with no material
                    // applied.
                    BackfillSteps.Add(new BackfillStep { StageOffset = 0, Assignment = null });
                    Steps.Add(new SequenceStep { StageOffset = 0, Assignment = null, StartDepth = 0, EndDepth = SectionLength });
                    break;
                case SequenceType.SINGLE_BACKFILL: 
                    Steps.Clear();
                    BackfillSteps.Clear();
                    BackfillSteps.Add(new BackfillStep { StageOffset = 0, Assignment = null });
                    BackfillSteps.Add(new BackfillStep { StageOffset = BackfillDelay, Assignment = BackfillMaterial });
                    Steps.Add(new SequenceStep { StageOffset = 0, Assignment = null, StartDepth = 0, EndDepth = SectionLength });
                    Steps.Add(new SequenceStep { StageOffset = BackfillDelay, Assignment = BackfillMaterial, StartDepth = 0, EndDepth = SectionLength });
                    break;
                case SequenceType.MULTIPLE_BACKFILL: 
                    Steps.Clear();
                    // In this mode Steps mirror the user-edited BackfillSteps, each spanning one
                    // section.
                    foreach (var bf in BackfillSteps) {
                        Steps.Add(new SequenceStep { StageOffset = bf.StageOffset, Assignment = bf.Assignment, StartDepth = 0, EndDepth = SectionLength });
                    }
                    break;
                // In this mode Steps are edited directly and are left untouched here.
                case SequenceType.CUSTOM_SEQUENCE: 
                default: 
                    break;
            }
            regenSectionLengths();
            _updating = false;
        }
        public void regenSectionLengths() {
            SortedSet<double> orderedSteps = new SortedSet<double>();
            foreach (var step in Steps) {
                orderedSteps.Add(step.StartDepth);
                orderedSteps.Add(step.EndDepth);
            }
            // The pattern length is the farthest step boundary. Throws if Steps is empty.
            double sectionLen = orderedSteps.Last();
            if (SequenceType == SequenceType.CUSTOM_SEQUENCE) {
                // A custom pattern fixes the section length, so the count is derived from it.
                IsUsingSectionLength = true;
                SectionLength = sectionLen;
            }

            // The tolerance is 0.2% of the excavation length. For example, 0.02 for an excavation
            // of 10.
            double error = 0.002 * ExcavationLength;

            int repetitionCount = (int)Math.Ceiling(ExcavationLength / sectionLen);
            Sections.Clear();
            if (RelativeStartDepth > 0) {
                // A leading section covers the unexcavated part of the path before the start
                // depth.
                Sections.Add(new SequenceSection(0, RelativeStartDepth));
            }

            double start = RelativeStartDepth;
            for (int i = 0; i < repetitionCount; i++) {
                // Every step boundary inside each repetition starts a new section, so sections
                // follow the pattern.
                foreach (double stepStart in orderedSteps) {
                    double end = RelativeStartDepth + sectionLen * i + stepStart;
                    // test if able to exactly cover tunnel with another excavation repetition
                    if (end - (RelativeStartDepth + ExcavationLength) > error) {
                        // clamp end to excavationLength since integer rounding could cause end to pass excavationLength by more than an acceptable error
                        end = RelativeStartDepth + ExcavationLength;
                    }

                    double len = end - start;
                    if (len < error) { 
                        // skip section since it will be vanishingly small or negative (overlapping)
                        continue;
                    }
                    Sections.Add(new SequenceSection(start, len));
                    start = end;
                }
            }
            // A trailing section covers the path remaining beyond the excavated length.
            if (UnusedLength > error) {
                Sections.Add(new SequenceSection(start, UnusedLength));
            }
        }
        #endregion


        #region Property Changed Event Handling
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string name) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        #region Sequence Step Collection and SequenceStep Event Handlers
        public void OnSectionsChanged(object sender, NotifyCollectionChangedEventArgs e) {
            // keep section start positions synchronized
            // remove from index mapping
            if (e.Action == NotifyCollectionChangedAction.Reset) {
                indexFromSection.Clear();
            }
            if (e.NewItems != null) {
                // update index mapping
                for (int i = e.NewStartingIndex; i < Sections.Count; ++i) {
                    indexFromSection[Sections[i]] = i;
                }
                for (int i = 0; i < e.NewItems.Count; ++i) {
                    var section = e.NewItems[i] as SequenceSection;
                    int index = e.NewStartingIndex + i;
                    // ensure first start position is at 0
                    section.StartPosition = (index > 0) ? Sections[index - 1].StartPosition + Sections[index - 1].Length : 0;
                    // bind property changed handlers on new instances
                    section.PropertyChangedExtended += OnSectionChanged;
                }
                var startSection = Sections[e.NewStartingIndex];
                // A synthetic Length change re-chains the start positions of all following
                // sections.
                OnSectionChanged(startSection, new PropertyChangedExtendedEventArgs("Length", startSection.Length, startSection.Length));
            }
            if (e.OldItems != null) {
                // update index mapping
                for (int i = e.OldStartingIndex; i < Sections.Count; ++i) {
                    indexFromSection[Sections[i]] = i;
                }
                foreach (SequenceSection section in e.OldItems) {
                    // unbind property changed handlers on old instances
                    section.PropertyChangedExtended -= OnSectionChanged;
                    indexFromSection.Remove(section);
                }
                // fix adjacent segment relative lengths after
                if (e.OldStartingIndex < Sections.Count) {
                    // adjust Length of next item to equal its right start position
                    var startSection = Sections[e.OldStartingIndex];
                    // A synthetic StartPosition change makes the preceding section grow to close
                    // the gap.
                    OnSectionChanged(startSection, new PropertyChangedExtendedEventArgs("StartPosition", startSection.StartPosition, startSection.StartPosition));
                    return;
                }
                // last segment was removed, so if there are other segments just allow the last one to get longer
                if (Sections.Count > 0)
                {
                    double addLength = 0;
                    foreach (SequenceSection section in e.OldItems) {
                        addLength += section.Length;
                    }
                    // When the tail is removed, the new last section absorbs the removed length so
                    // the total is unchanged.
                    Sections.Last().Length += addLength;
                }
            }
        }

        // manage Sections coherence and enforce path length bounds
        public void OnSectionChanged(object sender, PropertyChangedExtendedEventArgs e) {
            if (tweakingSections)
                return;
            tweakingSections = true;
            var section = (sender as SequenceSection);
            int index = indexFromSection[section];
            if (e.PropertyName == "StartPosition") {
                // bound changed StartPosition within adjacent Segments
                if (index > 0) {
                    // clamp lower bound to block moving backwards
                    if (section.StartPosition < Sections[index - 1].StartPosition) {
                        section.StartPosition = Sections[index - 1].StartPosition;
                    }
                } else {
                    // handle lower path end bound
                    if (section.StartPosition < 0) {
                        section.StartPosition = 0;
                    }
                }
                if (index < Sections.Count - 1) {
                    // clamp upper bound to block moving forwards  
                    if (section.StartPosition > Sections[index + 1].StartPosition) {
                        section.StartPosition = Sections[index + 1].StartPosition;
                    }
                } else {
                    // handle upper path end bound
                    if (section.StartPosition > TotalPathLength) {
                        section.StartPosition = TotalPathLength;
                    }
                    // clamp Length to object geometry bounds
                    if (e.OldValue != null && e.NewValue != null) {
                        // don't comare double to null, because it will return false for "double is not null"
                        double diff = (double)e.NewValue - (double)e.OldValue;
                        // The last section keeps its end fixed, so moving its start changes its
                        // length by the opposite amount.
                        section.Length -= diff;
                    }
                    if (section.Length < 0) {
                        section.Length = 0;
                    }
                    if (section.StartPosition + section.Length > TotalPathLength) {
                        section.Length = TotalPathLength - section.StartPosition;
                    }
                }
                // link this changed section start position to both adjacent Segment Lengths
                if (index > 0) {
                    // Adjacent lengths follow from the start positions, so the sections stay
                    // contiguous.
                    Sections[index - 1].Length = section.StartPosition - Sections[index - 1].StartPosition;
                }
                if (index < Sections.Count - 1) {
                    section.Length = Sections[index + 1].StartPosition - section.StartPosition;
                }
            } else if (e.PropertyName == "Length") {
                // constrain following segments
                int i = index;
                for (; i < Sections.Count - 1; ++i) {
                    Sections[i + 1].StartPosition = Sections[i].StartPosition + Sections[i].Length;
                }
                // contain within path length
                for (i = Sections.Count - 1; i >= 0; --i) {
                    if (Sections[i].StartPosition + Sections[i].Length <= TotalPathLength ) {
                        break;
                    }
                    Sections[i].Length = TotalPathLength - Sections[i].StartPosition;
                    if (Sections[i].Length < 0) {
                        Sections[i].Length = 0;
                    }
                }
                // update further StartPositions if required after clamping to geometry size
                if (i < 0) {
                    i = 0;
                }
                while (i < Sections.Count - 1) {
                    Sections[i + 1].StartPosition = Sections[i].StartPosition + Sections[i].Length;
                    i += 1;
                } 
            }
            tweakingSections = false;
        }
        #endregion
    }
}
