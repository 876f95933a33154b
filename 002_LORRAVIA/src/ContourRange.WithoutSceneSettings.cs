/*
 * Holds the settings that turn a numeric data range into contour bands: where the band range's min
 * and max come from, how that range is split into intervals, and the statistics for this stage and
 * for all stages. The constructor, the XML load and updateStageRanges store settings and then
 * rebuild the _samples band list with setLocations or generateSampleLocations, followed by
 * generateSampleColours. getIntervalIndexForValue maps a value to a band, and BuildDensity counts
 * this stage's data per band. Most setters only raise a change notification. IntervalCount is the
 * one setter that also rebuilds the bands, so after any other setting change callers must call
 * setLocations and generateSampleColours themselves.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace LORRAVIA
{
    public class ContourRange : ContourRangeBase<double>
    {
        /// <summary>
        /// Range over all stages, returned by getMinMaxFromSource when _rangeSource is
        /// AUTO_ALL_STAGES.
        /// </summary>
        private double _allStagesMin;
        private double _allStagesMax;
        private bool _enableSmoothContoursOption;
        private bool _smoothContours;
        private bool _allowGreaterThanMax;
        private bool _allowLessThanMin;
        /// <summary>
        /// This class's own copy of the stage statistics; every assignment in this class stores a
        /// new SummaryStatistics built from the argument, and BuildDensity reorders its data list.
        /// </summary>
        private SummaryStatistics _thisStageDistr;
        /// <summary>
        /// Bounds used when _rangeSource is CUSTOM; checkAndAdjustDegenerateCustomRange keeps them
        /// from being equal after copy, load and stage updates.
        /// </summary>
        private double _customMin;
        private double _customMax;
        private MinMaxSource _rangeSource;
        private IntervalSource _intervalBoundarySource;
        /// <summary>
        /// Band width for AUTO_FROM_SIZE; the band count is then derived from it.
        /// </summary>
        private double _intervalSize;
        /// <summary>
        /// Band count for AUTO_FROM_COUNT; set it through IntervalCount to get the bands rebuilt.
        /// </summary>
        private int _intervalCount;
        /// <summary>
        /// Even band count for IntervalSource.CUSTOM when _customIntervals is empty.
        /// </summary>
        private int _customIntervalCount;
        /// <summary>
        /// Explicit band boundaries in ascending order; setLocations uses them only when the
        /// interval source is CUSTOM and the list is non-empty.
        /// </summary>
        private List<double> _customIntervals;
        private Mode _modeSource;
        /// <summary>
        /// Show flags start true and are carried along by copyFrom; nothing in band building reads
        /// them.
        /// </summary>
        private bool _showAllStagesMin = true;
        private bool _showAllStagesMax = true;
        private bool _showThisStageMin = true;
        private bool _showThisStageMax = true;

        /// <summary>
        /// A constant, empty distance, to use when the data is a single constant value.
        /// </summary>
        public static readonly double RANGE_FOR_CONSTANT_DATA = 2.0;

        /// <summary>
        /// Creates a range describing what data will be drawn.
        /// </summary>
        public ContourRange(double allStagesMin, double allStagesMax, SummaryStatistics thisStageDistr, ColourTable colourTable, string units = "") : base(units)
        {
            _allStagesMin = allStagesMin;
            _allStagesMax = allStagesMax;

            // Stored as a copy, so later changes to the caller's statistics object do not reach
            // this range.
            _thisStageDistr = new SummaryStatistics(thisStageDistr);

            // Defaults to this stage's range, and seeds the custom bounds from it so that
            // switching to CUSTOM starts from the same values.
            _rangeSource = MinMaxSource.AUTO_THIS_STAGE;
            _customMin = _thisStageDistr.min;
            _customMax = _thisStageDistr.max;

            _intervalBoundarySource = IntervalSource.AUTO_FROM_COUNT;
            _intervalCount = 50;
            _intervalSize = 1.0;
            _customIntervalCount = 25;
            // The size is derived only for a non-empty range: min 0 and max 100 with 50 intervals
            // give 2.0; otherwise it stays 1.0.
            if (_customMin < _customMax)
                _intervalSize = (_customMax - _customMin) / _intervalCount;

            _colourTable = colourTable;

            _customIntervals = new List<double>();

            // Must exist before useTableSuggestedIntervalCount, because the IntervalCount setter
            // calls setLocations, which clears this collection.
            _samples = new ObservableCollection<ContourRangeSampleBase<double>>();

            _modeSource = Mode.FILLED;
            _enableSmoothContoursOption = true;
            _smoothContours = true;

            _allowGreaterThanMax = false;
            _allowLessThanMin = false;

            // A positive suggestion different from 50 already rebuilds through the IntervalCount
            // setter. The two calls below still build the bands when the suggestion is zero,
            // negative or exactly 50, since in those cases the setter does nothing.
            this.useTableSuggestedIntervalCount();
            this.generateSampleLocations();
            this.generateSampleColours();
        }

        /// <summary>
        /// Uses the given colour table object as is; copyFrom assigns it without making a copy.
        /// </summary>
        public ContourRange(ContourRange other, ColourTable otherColourTable, string units = "") : base(units)
        {
            copyFrom(other, otherColourTable);
        }

        /// <summary>
        /// When other is not a ContourRange, CopyFrom copies nothing, and the fields declared in
        /// this class keep their initial values.
        /// </summary>
        public ContourRange(ContourRangeBase other, string units = "") : base(units)
        {
            CopyFrom(other);
        }

        public override void CopyFrom(ContourRangeBase other)
        {
            var range = other as ContourRange;
            if (range != null)
            {
                // Passes a new ColourTable built from the other range's table, rather than the
                // table object itself.
                this.copyFrom(range, new ColourTable(other.ColourTable));
            }
        }

        /// <summary>
        /// Copies every field of this class. The statistics and custom boundaries go into new
        /// containers, and the sample list becomes a new collection holding the same sample
        /// objects. The bands are copied, not regenerated.
        /// </summary>
        public void copyFrom(ContourRange other, ColourTable otherColourTable)
        {
            //copy data range information
            _allStagesMin = other._allStagesMin;
            _allStagesMax = other._allStagesMax;
            _thisStageDistr = new SummaryStatistics(other._thisStageDistr);

            //copy min/max selection
            _customMin = other._customMin;
            _customMax = other._customMax;
            // Runs before the other settings are copied, so equal custom bounds such as 5 and 5
            // arrive here as 4 and 6.
            checkAndAdjustDegenerateCustomRange();

            _rangeSource = other._rangeSource;
            _modeSource = other._modeSource;

            //copy interval selection
            _intervalBoundarySource = other._intervalBoundarySource;
            _intervalSize = other._intervalSize;
            _intervalCount = other._intervalCount;

            //copy colour selection
            _colourTable = otherColourTable;

            //copy samples
            _samples = new ObservableCollection<ContourRangeSampleBase<double>>(other._samples);

            //copy manual values
            _showAllStagesMax = other._showAllStagesMax;
            _showAllStagesMin = other._showAllStagesMin;
            _showThisStageMax = other._showThisStageMax;
            _showThisStageMin = other._showThisStageMin;

            _customIntervals = new List<double>(other._customIntervals);
            _customIntervalCount = other._customIntervalCount;

            _enableSmoothContoursOption = other._enableSmoothContoursOption;
            _smoothContours = other._smoothContours;

            _allowGreaterThanMax = other._allowGreaterThanMax;
            _allowLessThanMin = other._allowLessThanMin;
        }

        public override object Clone()
        {
            // The copy constructor already runs copyFrom, and the clone uses this range's colour
            // table object itself, not a copy of it.
            var cloned = new ContourRange(this, _colourTable, _units);
            cloned.copyFrom(this, _colourTable);
            return cloned;
        }

        /// <summary>
        /// Assigns the fields directly, so this raises no change notifications and leaves the bands
        /// unchanged; updateStageRanges is the version that notifies and rebuilds.
        /// </summary>
        public void setSummaryStats(double allStagesMin, double allStagesMax, SummaryStatistics thisStageDistr)
        {
            _allStagesMin = allStagesMin;
            _allStagesMax = allStagesMax;
            _thisStageDistr = new SummaryStatistics(thisStageDistr);
        }

        /// <summary>
        /// Copies the settings that will normally be the same across all stages.
        /// </summary>
        public void copyGeneralSettingsFrom(ContourRange other, ColourTable otherColourTable)
        {
            //all stages information
            _allStagesMin = other._allStagesMin;
            _allStagesMax = other._allStagesMax;

            _modeSource = other._modeSource;

            //if other is doing automatic splitting using intervals, use it for our regular splitting too
            if (other._intervalBoundarySource == IntervalSource.AUTO_FROM_COUNT)
            {
                _intervalBoundarySource = other._intervalBoundarySource;
                _intervalCount = other._intervalCount;
            }

            //copy colour selection
            _colourTable = otherColourTable;

            _smoothContours = other._smoothContours;

            _allowGreaterThanMax = other._allowGreaterThanMax;
            _allowLessThanMin = other._allowLessThanMin;
        }

        /// <summary>
        /// Builds a range over bands [index_start, index_end) as count-based intervals with custom
        /// bounds. For example, 10 bands of width 10 over 0..100 with start 2 and end 5 give 3
        /// bands from 20 to 50.
        /// </summary>
        public ContourRange getSubRange(int index_start, int index_end)
        {
            var subRange = new ContourRange(this, new ColourTable(_colourTable));

            // Clamps the indices to the existing bands: a negative start becomes 0, and an end
            // past the last band becomes the band count.
            index_start = Math.Max(0, index_start);
            index_end = Math.Min(subRange.SamplesGeneric.Count, index_end);

            subRange._intervalBoundarySource = IntervalSource.AUTO_FROM_COUNT;
            subRange._intervalCount = index_end - index_start;

            subRange._rangeSource = MinMaxSource.CUSTOM;
            // Reads this range's bands, which have the same contents as the copied subRange's
            // bands.
            subRange._customMin = SamplesGeneric[index_start].GetMin();
            subRange._customMax = SamplesGeneric[index_end-1].GetMax();

            subRange.generateSampleLocations();
            subRange.generateSampleColours();

            return subRange;
        }

        /// <summary>
        /// Writes the two enums as EnumViewConverter file labels. The custom boundaries are written
        /// separately by customToXML, and the mode, smoothing and allow flags are not written here.
        /// </summary>
        public virtual XObjectElement toXML(XObjectElement xml_element, XDocumentWithMetadata xDoc)
        {
            xml_element.Item("_customMin", _customMin);
            xml_element.Item("_customMax", _customMax);

            xml_element.Item("_rangeSource", EnumViewConverter.GetEnumFileLabel(_rangeSource));

            xml_element.Item("_intervalBoundarySource", EnumViewConverter.GetEnumFileLabel(_intervalBoundarySource));
            xml_element.Item("_intervalSize", _intervalSize);
            xml_element.Item("_intervalCount", _intervalCount);

            xml_element.Item("_customIntervalCount", _customIntervalCount);

            return xml_element;
        }

        /// <summary>
        /// Each Item call takes the current value as its default, so a missing entry keeps the
        /// current setting instead of resetting it.
        /// </summary>
        public virtual void fromXML(XObjectElement xml_element, XDocumentWithMetadata xDoc)
        {
            _customMin = xml_element.Item("_customMin", _customMin);
            _customMax = xml_element.Item("_customMax", _customMax);

            // Widens equal loaded bounds before any band is built from them.
            checkAndAdjustDegenerateCustomRange();

            string rangeSourceLabel = xml_element.Item("_rangeSource", EnumViewConverter.GetEnumFileLabel(_rangeSource));
            _rangeSource = (MinMaxSource)EnumViewConverter.GetEnumValueFromFileLabel(typeof(MinMaxSource), rangeSourceLabel);

            string b_srcLabel = xml_element.Item("_intervalBoundarySource", EnumViewConverter.GetEnumFileLabel(_intervalBoundarySource));
            _intervalBoundarySource = (IntervalSource)EnumViewConverter.GetEnumValueFromFileLabel(typeof(IntervalSource), b_srcLabel);
            _intervalSize = xml_element.Item("_intervalSize", _intervalSize);
            _intervalCount = xml_element.Item("_intervalCount", _intervalCount);

            _customIntervalCount = xml_element.Item("_customIntervalCount", _customIntervalCount);
            _customIntervals = new List<double>();
            // Custom boundaries come from a child element named custom_intervals; if that element
            // is absent, the list stays empty.
            var custom_intervals = xml_element.ObjectElement("custom_intervals");
            updateCustomIntervals(custom_intervals, _customIntervals);

            // Starts from a new empty collection, then setLocations rebuilds the bands from the
            // loaded settings.
            _samples = new ObservableCollection<ContourRangeSampleBase<double>>();
            this.setLocations();
            this.generateSampleColours();
        }

        /// <summary>
        /// Names the boundaries _startPoint0, _startPoint1, and so on, in list order, which is the
        /// naming updateCustomIntervals reads back.
        /// </summary>
        public virtual XObjectElement customToXML(XObjectElement xml_element, XDocumentWithMetadata xDoc)
        {
            int index = 0;
            foreach(double interval in _customIntervals)
            {
                xml_element.Item("_startPoint" + (index++).ToString(), interval);
            }

            return xml_element;
        }

        /// <summary>
        /// Reads one _startPointN item for each child element of obj. A missing item repeats the
        /// previous value, and 0 if the first one is missing. A null obj leaves the list unchanged.
        /// </summary>
        private void updateCustomIntervals(XObjectElement obj, List<double> list)
        {
            if (obj != null)
            {
                double prev_val = 0;
                for(int i = 0; i < obj.Elements().Count(); i++)
                {
                    prev_val = obj.Item("_startPoint" + i.ToString(), prev_val);
                    list.Add(prev_val);
                }
            }
        }

        /// <summary>
        /// Raises a notification under the name ContourUpdate without changing any state, so
        /// listeners can react to changes made with no setter.
        /// </summary>
        public void SignalContourUpdate()
        {
            RaisePropertyChanged("ContourUpdate");
        }

        /// <summary>
        /// Like the setters below, this one compares, assigns, and raises a notification with the
        /// old and new values only when the value actually changes.
        /// </summary>
        public double AllStagesMin
        {
            get
            {
                return _allStagesMin;
            }

            private set
            {
                if (_allStagesMin != value)
                {
                    double old = _allStagesMin;
                    _allStagesMin = value;
                    RaisePropertyChanged("AllStagesMin", old, value);
                }
            }
        }

        public double AllStagesMax
        {
            get
            {
                return _allStagesMax;
            }

            private set
            {
                if (_allStagesMax != value)
                {
                    double old = _allStagesMax;
                    _allStagesMax = value;
                    RaisePropertyChanged("AllStagesMax", old, value);
                }
            }
        }

        public bool EnableSmoothContoursOptions
        {
            get
            {
                return _enableSmoothContoursOption;
            }
            set
            {
                if (_enableSmoothContoursOption != value)
                {
                    bool old = _enableSmoothContoursOption;
                    _enableSmoothContoursOption = value;
                    RaisePropertyChanged("EnableSmoothContoursOption", old, value);
                }
            }
        }

        public bool SmoothContours
        {
            get
            {
                return _smoothContours;
            }
            set
            {
                if (_smoothContours != value)
                {
                    bool old = _smoothContours;
                    _smoothContours = value;
                    RaisePropertyChanged("SmoothContours", old, value);
                }
            }
        }

        public bool AllowGreaterThanMax
        {
            get
            {
                return _allowGreaterThanMax;
            }
            set
            {
                if (_allowGreaterThanMax != value)
                {
                    bool old = _allowGreaterThanMax;
                    _allowGreaterThanMax = value;
                    RaisePropertyChanged("AllowGreaterThanMax", old, value);
                }
            }
        }

        public bool AllowLessThanMin
        {
            get
            {
                return _allowLessThanMin;
            }
            set
            {
                if (_allowLessThanMin != value)
                {
                    bool old = _allowLessThanMin;
                    _allowLessThanMin = value;
                    RaisePropertyChanged("AllowLessThanMin", old, value);
                }
            }
        }

        public SummaryStatistics ThisStageDistr
        {
            get
            {
                return _thisStageDistr;
            }

            // Compares by value through hasSameValues, so assigning a fresh copy with equal
            // statistics raises nothing.
            private set
            {
                if (!_thisStageDistr.hasSameValues(value))
                {
                    SummaryStatistics old = _thisStageDistr;
                    _thisStageDistr = value;
                    RaisePropertyChanged("ThisStageDistr", old, value);
                }
            }
        }

        private void checkAndAdjustDegenerateCustomRange()
        {
            //Silverlight will fail if the min and max are too close together. But Flash can handle the same contours.
            //To stay comparable to Flash, modify the min and max here.
            if (_customMin == _customMax)
            {
                // Only values strictly between double.MinValue and double.MaxValue are moved, so
                // sentinel bounds stay where they are; a pair of MaxValue bounds is left equal.
                if (double.MinValue < _customMin && _customMin < double.MaxValue)
                {
                    _customMin -= 1;
                }

                if (double.MinValue < _customMax && _customMax < double.MaxValue)
                {
                    _customMax += 1;
                }
            }
        }

        /// <summary>
        /// Updates the stage ranges of this contour range;
        /// </summary>
        public void updateStageRanges(double allStagesMin, double allStagesMax, SummaryStatistics thisStageDistr, string data_unit)
        {
            // Each change flag is taken before the property setter overwrites its field.
            bool allMinChange = _allStagesMin != allStagesMin;
            AllStagesMin = allStagesMin;

            bool allMaxChange = _allStagesMax != allStagesMax;
            AllStagesMax = allStagesMax;

            // Stored through the property, which raises a notification only when the statistics
            // differ by value.
            bool thisChange = !_thisStageDistr.hasSameValues(thisStageDistr);
            ThisStageDistr = new SummaryStatistics(thisStageDistr);

            // Only when the stage has data: any custom bound still at or past a sentinel such as
            // double.MaxValue takes this stage's min or max instead.
            if (0 < ThisStageDistr.num_data)
            {
                if (!(double.MinValue < _customMin && _customMin < double.MaxValue))
                {
                    _customMin = ThisStageDistr.min;
                }

                if (!(double.MinValue < _customMax && _customMax < double.MaxValue))
                {
                    _customMax = ThisStageDistr.max;
                }

                checkAndAdjustDegenerateCustomRange();
            }

            // Units are updated with no notification, and a change of units alone does not rebuild
            // the bands.
            _units = data_unit;

            bool shouldRegenerate = false;
            if (allMinChange || allMaxChange || thisChange)
                shouldRegenerate = true;

            // Bands are rebuilt only when some statistic changed; custom bounds replaced above do
            // not trigger a rebuild on their own.
            if (shouldRegenerate)
            {
                setLocations();
                generateSampleColours();
            }
        }

        public double ThisStageMin
        {
            get
            {
                return _thisStageDistr.min;
            }
        }

        public double ThisStageMax
        {
            get
            {
                return _thisStageDistr.max;
            }
        }

        /// <summary>
        /// Five standard deviations below the mean; mean 10 and stdv 2 give 0, and
        /// StdDevThisStageMax gives 20.
        /// </summary>
        public double StdDevThisStageMin
        {
            get
            {
                return _thisStageDistr.mean - 5 * _thisStageDistr.stdv;
            }
        }

        public double StdDevThisStageMax
        {
            get
            {
                return _thisStageDistr.mean + 5 * _thisStageDistr.stdv;
            }
        }

        public double CustomMin
        {
            get
            {
                return _customMin;
            }
            // Notifies only; it neither widens equal bounds nor rebuilds the bands.
            set
            {
                if (_customMin != value)
                {
                    double old = _customMin;
                    _customMin = value;
                    RaisePropertyChanged("CustomMin", old, value);
                }
            }
        }

        public double CustomMax
        {
            get
            {
                return _customMax;
            }
            set
            {
                if (_customMax != value)
                {
                    double old = _customMax;
                    _customMax = value;
                    RaisePropertyChanged("CustomMax", old, value);
                }
            }
        }

        public bool ShowAllStagesMin
        {
            get
            {
                return _showAllStagesMin;
            }
            set
            {
                if (_showAllStagesMin != value)
                {
                    bool old = _showAllStagesMin;
                    _showAllStagesMin = value;
                    RaisePropertyChanged("ShowAllStagesMin", old, value);
                }
            }
        }

        public bool ShowAllStagesMax
        {
            get
            {
                return _showAllStagesMax;
            }
            set
            {
                if (_showAllStagesMax != value)
                {
                    bool old = _showAllStagesMax;
                    _showAllStagesMax = value;
                    RaisePropertyChanged("ShowAllStagesMax", old, value);
                }
            }
        }

        public bool ShowThisStageMin
        {
            get
            {
                return _showThisStageMin;
            }
            set
            {
                if (_showThisStageMin != value)
                {
                    bool old = _showThisStageMin;
                    _showThisStageMin = value;
                    RaisePropertyChanged("ShowThisStageMin", old, value);
                }
            }
        }

        public bool ShowThisStageMax
        {
            get
            {
                return _showThisStageMax;
            }
            set
            {
                if (_showThisStageMax != value)
                {
                    bool old = _showThisStageMax;
                    _showThisStageMax = value;
                    RaisePropertyChanged("ShowThisStageMax", old, value);
                }
            }
        }

        public MinMaxSource RangeSource
        {
            get
            {
                return _rangeSource;
            }
            // Notifies only; the bands follow the new source after the next setLocations call.
            set
            {
                if (_rangeSource != value)
                {
                    MinMaxSource old = _rangeSource;
                    _rangeSource = value;
                    RaisePropertyChanged("RangeSource", old, value);
                }
            }
        }

        /// <summary>
        /// Gets the min and max to use for the ContourRange, based on the original distributions that came in.
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public void getMinMaxFromSource(out double min, out double max)
        {
            // These sentinels remain only for a value outside the four enum members, because each
            // defined member is handled below.
            min = double.MinValue;
            max = double.MaxValue;

            switch(this._rangeSource)
            {
                case MinMaxSource.AUTO_ALL_STAGES:
                    min = _allStagesMin;
                    max = _allStagesMax;
                    break;
                case MinMaxSource.AUTO_THIS_STAGE:
                    min = _thisStageDistr.min;
                    max = _thisStageDistr.max;
                    break;
                case MinMaxSource.AUTO_5_STD_DEV_THIS_STAGE:
                    min = StdDevThisStageMin;
                    max = StdDevThisStageMax;
                    break;
                case MinMaxSource.CUSTOM:
                    min = _customMin;
                    max = _customMax;
                    break;
            }
        }

        public IntervalSource IntervalBoundarySource
        {
            get
            {
                return _intervalBoundarySource;
            }
            set
            {
                if (_intervalBoundarySource != value)
                {
                    IntervalSource old = _intervalBoundarySource;
                    _intervalBoundarySource = value;
                    RaisePropertyChanged("IntervalBoundarySource", old, value);
                }
            }
        }

        public double IntervalSize
        {
            get
            {
                return _intervalSize;
            }
            set
            {
                if (_intervalSize != value)
                {
                    double old = _intervalSize;
                    _intervalSize = value;
                    RaisePropertyChanged("IntervalSize", old, value);
                }
            }
        }

        public int IntervalCount
        {
            get
            {
                return _intervalCount;
            }
            // The only setter here that rebuilds the bands and colours. It does so before
            // notifying, so listeners see the new bands.
            set
            {
                if (_intervalCount != value)
                {
                    int old = _intervalCount;
                    _intervalCount = value;
                    //update discretization
                    this.setLocations();
                    this.generateSampleColours();
                    RaisePropertyChanged("IntervalCount", old, value);
                }
            }
        }

        public int CustomIntervalCount
        {
            get
            {
                return _customIntervalCount;
            }
            set
            {
                if (_customIntervalCount != value)
                {
                    int old = _customIntervalCount;
                    _customIntervalCount = value;
                    RaisePropertyChanged("CustomIntervalCount", old, value);
                }
            }
        }

        public List<double> CustomIntervals
        {
            get
            {
                return _customIntervals;
            }
            // Compares by reference. Changing the returned list in place raises nothing and does
            // not rebuild the bands.
            set
            {
                if (_customIntervals != value)
                {
                    List<double> old = _customIntervals;
                    _customIntervals = value;
                    RaisePropertyChanged("CustomIntervals", old, value);
                }
            }
        }

        public Mode ModeSource
        {
            get
            {
                return _modeSource;
            }
            set
            {
                if (_modeSource != value)
                {
                    Mode old = _modeSource;
                    _modeSource = value;
                    RaisePropertyChanged("ModeSource", old, value);
                }
            }
        }

        /// <summary>
        /// Descretizes the range, and generates a few samples for markup purposes.
        /// </summary>
        public override void generateSampleLocations()
        {
            double min = 0.0, max = 0.0;
            getMinMaxFromSource(out min, out max);

            double interval_size = 0.0;
            // These defaults give one zero-width band if none of the three sources matches.
            int num_intervals = 1;
            if (_intervalBoundarySource == IntervalSource.AUTO_FROM_COUNT)
            {
                num_intervals = _intervalCount;
                interval_size = (max - min) / _intervalCount;
            }
            else if (_intervalBoundarySource == IntervalSource.AUTO_FROM_SIZE)
            {
                interval_size = _intervalSize;
                num_intervals = (int)Math.Ceiling((max - min) / _intervalSize);
            }
            else if (_intervalBoundarySource == IntervalSource.CUSTOM)
            {
                num_intervals = _customIntervalCount;
                interval_size = (max - min) / _customIntervalCount;
            }

            //check for constant data
            if (max == min)
            {
                if (_rangeSource != MinMaxSource.CUSTOM && _intervalBoundarySource != IntervalSource.CUSTOM)
                {
                    min -= 0.5 * RANGE_FOR_CONSTANT_DATA; //do not use AddEquals since min and max need to stay the same
                    max += 0.5 * RANGE_FOR_CONSTANT_DATA;
                    interval_size = (max - min) / num_intervals;
                }
            }

            _samples.Clear();
            // A band count of zero or less gives one band over the whole range. For example,
            // size-based constant data has ceil(0/size) = 0 bands and ends up as a single band
            // from 2 to 4 around a value of 3.
            if (num_intervals <= 0)
            {
                var extra_range_sample = new NumericRangeContourRangeSample(min, max, ContourRangeBase.EXTRA_RANGE_COLOUR);
                _samples.Add(extra_range_sample);
            }
            else {
                for (int i = 0; i < num_intervals; ++i)
                {
                    // Each bound is computed from min and i, so band i's max equals band i+1's min
                    // exactly. Every band starts with EXTRA_RANGE_COLOUR, and the callers in this
                    // class follow with generateSampleColours.
                    var sample = new NumericRangeContourRangeSample(min + i * interval_size, min + (i + 1) * interval_size, ContourRangeBase.EXTRA_RANGE_COLOUR);
                    _samples.Add(sample);
                }
            }
        }

        /// <summary>
        /// Both branches give the same result for one band, since First and Last are the same
        /// sample. With no bands, First throws InvalidOperationException.
        /// </summary>
        public void getLegendRange(out double min, out double max)
        {
            if (this.SamplesGeneric.Count > 1) {
                min = this.SamplesGeneric.First().GetMin();
                max = this.SamplesGeneric.Last().GetMax();
            } else {
                min = this.SamplesGeneric.First().GetMin();
                max = this.SamplesGeneric.First().GetMax();
            }
        }

        /// <summary>
        /// Returns -2 for the sentinel values, -1 when no band holds the value, and otherwise the
        /// band index. A value above the top is mapped to the last band, and a value
        /// below the bottom to band 0.
        /// </summary>
        public override int getIntervalIndexForValue(double value)
        {
            // double.MinValue and double.MaxValue are treated as sentinels, and
            // GraphableDataValue.EMPTY_NUMERIC equals MaxValue.
            int value_index_interval = -2;
            if (value != double.MinValue && value != double.MaxValue)
            {
                value_index_interval = -1;
                // A linear scan that returns the first band whose IsValueInRange accepts the
                // value.
                for (int index = 0; index < _samples.Count; index++)
                {
                    if (_samples[index].IsValueInRange(value))
                    {
                        value_index_interval = index;
                        break;
                    }
                }

                // An out-of-range value is mapped only when the matching allow flag is set. The
                // above-max test runs before the below-min test.
                if (value_index_interval == -1)
                {
                    if (_allowGreaterThanMax && value > this.SamplesGeneric.Last().GetMax())
                    {
                        value_index_interval = _samples.Count - 1;
                    }
                    else if (_allowLessThanMin && value < _samples.First().GetMin())
                    {
                        value_index_interval = 0;
                    }
                }
            }
            return value_index_interval;
        }

        /// <summary>
        /// Selects how generateSampleLocations derives the band count and size; toXML stores it as
        /// an EnumViewConverter file label.
        /// </summary>
        public enum IntervalSource
        {
            [DescriptionWithFileLabel("Auto (from size)", "AutoFromSize")]
            AUTO_FROM_SIZE,
            [DescriptionWithFileLabel("Auto (from count)", "AutoFromCount")]
            AUTO_FROM_COUNT,
            [DescriptionWithFileLabel("Custom", "Custom")]
            CUSTOM,
        }

        /// <summary>
        /// Selects which min and max pair getMinMaxFromSource returns.
        /// </summary>
        public enum MinMaxSource
        {
            [DescriptionWithFileLabel("Auto (all stages)", "AutoAllStages")]
            AUTO_ALL_STAGES,
            [DescriptionWithFileLabel("Auto (this stage)","AutoThisStage")]
            AUTO_THIS_STAGE,
            [DescriptionWithFileLabel("5 Std. Dev. (this stage)", "5StdDevThisStage")]
            AUTO_5_STD_DEV_THIS_STAGE,
            [DescriptionWithFileLabel("Custom", "Custom")]
            CUSTOM,
        };

        /// <summary>
        /// Drawing style, stored and copied with the other settings; band building here does not
        /// read it.
        /// </summary>
        public enum Mode
        {
            [DescriptionWithFileLabel("Filled", "Filled")]
            FILLED,
            [DescriptionWithFileLabel("Lines", "Lines")]
            LINES,
            [DescriptionWithFileLabel("Filled (with lines)", "FilledWithLines")]
            FILLED_WITH_LINES,
            [DescriptionWithFileLabel("Off", "Off")]
            OFF,
        };

        /// <summary>
        /// Goes through the IntervalCount setter so the bands rebuild when the count changes. A
        /// suggestion of zero or less is ignored.
        /// </summary>
        protected override void useTableSuggestedIntervalCount()
        {
            int suggestedInterval = _colourTable.SuggestedIntervalCount;
            if (0 < suggestedInterval)
            {
                IntervalCount = suggestedInterval;
            }
        }

        public override void setLocations()
        {
            // Runs first in every case, because the custom path below takes its lower bound from
            // the first band it builds.
            this.generateSampleLocations();
            if (_intervalBoundarySource == IntervalSource.CUSTOM && _customIntervals.Count > 0)
            {
                double min, max;
                getLegendRange(out min, out max);
                _samples.Clear();
                // The bands run from the legend min to the first boundary, then between each
                // consecutive pair. With range 0..100 and boundaries 10, 20, 30, they are 0–10,
                // 10–20 and 20–30, so the number of bands equals the number of boundaries.
                _samples.Add(new NumericRangeContourRangeSample(min, _customIntervals[0], ContourRangeBase.EXTRA_RANGE_COLOUR));
                for (int i = 0; i < _customIntervals.Count - 1; i++)
                {
                    _samples.Add(new NumericRangeContourRangeSample(_customIntervals[i], _customIntervals[i + 1], ContourRangeBase.EXTRA_RANGE_COLOUR));
                }
            }
        }

        /// <summary>
        /// Sorts this stage's data in place, so the order of ThisStageDistr.data changes. It then
        /// counts values per band in one pass. A value equal to a band's min is counted in that band.
        /// </summary>
        public override IEnumerable<int> BuildDensity()
        {
            List<double> data = this.ThisStageDistr.data;
            data.Sort();
            // j is where the next band resumes scanning. A single forward pass works because the
            // bands are ascending, as the band builders here produce from ascending boundaries.
            int j = 0;

            var counts = new List<int>();
            for (int i = 0; i < SamplesGeneric.Count; i++)
            {
                var sample = SamplesGeneric[i];
                var count = 0;
                for (int k = j; k < data.Count(); k++)
                {
                    var value = data[k];
                    // For data 1, 2, 5 and bands [0,2), [2,4), [4,6): band 0 counts 1 and stops at
                    // 2, band 1 counts 2 and stops at 5, and band 2 counts 5.
                    if (value >= sample.GetMax())
                    {
                        j = k;
                        break;
                    }
                    // Values below a band's min are skipped, so data under the first band is never
                    // counted.
                    count += value >= sample.GetMin() ? 1 : 0;
                }
                counts.Add(count);
            }
            return counts;
        }

        public override double GetNormalizedValueOverContourGeneric(double o)
        {
            // Maps MinimumRangeValue to 0 and MaximumRangeValue to 1; with a range of 0..50, a
            // value of 10 gives 0.2. Equal ends give infinity or NaN, following double division.
            return (o - MinimumRangeValue) / (MaximumRangeValue - MinimumRangeValue);
        }
    }
}
