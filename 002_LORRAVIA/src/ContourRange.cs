using Scenes;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Represents a contour (or fixed band) range.
    /// 
    /// Provides a table of samples values along the range, where 
    ///   each sample value represents a colour, and data values between
    ///   the Min and Max of two adjacent samples take on the colour of the lower
    ///   sample
    ///
    /// Also, provides a data unit for the contours.
    ///
    /// Also, has a few settings that are useful to ColourMap and ColourMapLegend.
    /// 
    /// </summary>
    public class ContourRange : ContourRangeBase<double>, IHasSceneSettings
    {

        /// <summary>
        /// Determines what builtin methods are used to get
        /// the minimum and the maximum of the contour range.
        /// </summary>
        public enum MinMaxSource
        {
            /// <summary>
            /// The second string is the label toXML writes, so saved files depend on it staying
            /// unchanged.
            /// </summary>
            [DescriptionWithFileLabel("Auto (all stages)", "AutoAllStages")] AUTO_ALL_STAGES,
            [DescriptionWithFileLabel("Auto (this stage)", "AutoThisStage")] AUTO_THIS_STAGE,
            [DescriptionWithFileLabel("5 Std. Dev. (this stage)", "5StdDevThisStage")] AUTO_5_STD_DEV_THIS_STAGE,
            [DescriptionWithFileLabel("Custom", "Custom")] CUSTOM
        }

        /// <summary>
        /// Determines how the Min and Max of each interval are
        /// determined.
        /// </summary>
        public enum IntervalSource
        {
            /// <summary>
            /// The second string is the label written to XML; saved files are read back by matching
            /// it.
            /// </summary>
            [DescriptionWithFileLabel("Auto (from size)", "AutoFromSize")] AUTO_FROM_SIZE,
            [DescriptionWithFileLabel("Auto (from count)", "AutoFromCount")] AUTO_FROM_COUNT,
            [DescriptionWithFileLabel("Custom", "Custom")] CUSTOM
        }

        /// <summary>
        /// Determines what the Contour object does.
        /// </summary>
        public enum Mode
        {
            /// <summary>
            /// The second string is the file label used when this mode is stored.
            /// </summary>
            [DescriptionWithFileLabel("Filled", "Filled")] FILLED,
            [DescriptionWithFileLabel("Lines", "Lines")] LINES,
            [DescriptionWithFileLabel("Filled (with lines)", "FilledWithLines")] FILLED_WITH_LINES,
            [DescriptionWithFileLabel("Off", "Off")] OFF,
        }

        // This will always be at least 2.
        public static readonly double RANGE_FOR_CONSTANT_DATA = 2.0;

        private double _allStagesMin;
        private double _allStagesMax;

        private bool _enableSmoothContoursOption;
        private bool _smoothContours;

        private bool _allowGreaterThanMax;
        private bool _allowLessThanMin;

        // the following would only change when a new stage is entered.
        //
        // this structure stores the values from the stage, and is then
        // used as required to derive the minimum and maximum of the contour
        private SummaryStatistics _thisStageDistr;

        // custom contour range values are specified by the user, and are not dependent
        // on the stage
        private double _customMin;
        private double _customMax;

        // rules as to what to use as a minimum and what to use as a maximum
        private MinMaxSource _rangeSource;

        // rules as to how intervals are determined, given a minimum and a maximum
        private IntervalSource _intervalBoundarySource;
        private double _intervalSize;
        private int _intervalCount;

        // custom intervals
        private int _customIntervalCount;
        private List<double> _customIntervals;

        // Data points are either at the centre or at an exact sample boundary.  This makes it very
        // obvious what the ContourRange is doing, and normally, we'd want a visual indicator of the
        // minimum and max for all stages and / or for this stage on the legend.
        private bool _showAllStagesMin = true;
        private bool _showAllStagesMax = true;
        private bool _showThisStageMin = true;
        private bool _showThisStageMax = true;

        private Mode _modeSource;

        #region Constructors...
        /// <summary>
        /// Provides the default, auto stages, contours.
        /// 
        /// The data unit is optional.
        /// </summary>		
        public ContourRange(double allStagesMin, double allStagesMax, SummaryStatistics thisStageDistr, ColourTable colourTable, string units = "")
            : base(units)
        {
            // stage data
            _allStagesMin = allStagesMin;
            _allStagesMax = allStagesMax;
            _thisStageDistr = new SummaryStatistics(thisStageDistr);

            // default settings
            _rangeSource = MinMaxSource.AUTO_THIS_STAGE;
            // Custom bounds start at this stage's data range, so switching to CUSTOM begins from
            // the same bands.
            _customMin = _thisStageDistr.min;
            _customMax = _thisStageDistr.max;
            _intervalBoundarySource = IntervalSource.AUTO_FROM_COUNT;
            _intervalCount = 50;
            // for now, just looks good.
            _intervalSize = 1.0;
            _customIntervalCount = 25;

            // get custom intervals that are appropriate
            if (_customMin < _customMax)
            {
                // For example, a custom range of 0..10 with the default 50 intervals gives a size
                // of 0.2.
                _intervalSize = (_customMax - _customMin) / _intervalCount;
            }
            _colourTable = colourTable;
            _customIntervals = new List<double>();

            // samples
            _samples = new ObservableCollection<ContourRangeSampleBase<double>>();

            _modeSource = Mode.FILLED;
            _enableSmoothContoursOption = true;
            _smoothContours = true;
            _allowGreaterThanMax = false;
            _allowLessThanMin = false;
            // This goes through the IntervalCount setter, which calls setLocations and
            // generateSampleColours, so _samples, _colourTable and _customIntervals must already
            // be set above this line.
            useTableSuggestedIntervalCount();

            // grid locations and colours
            generateSampleLocations();
            generateSampleColours();
        }

        /// <summary>
        /// Copy constructor - takes a reference to a different colour 
        /// table than the ContourRange being copied
        /// 
        /// Data unit is optional - assumed same as other if not supplied
        /// </summary>
        public ContourRange(ContourRange other, ColourTable otherColourTable, string units = "")
            : base(units)
        {
            copyFrom(other, otherColourTable);
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        public ContourRange(ContourRangeBase other, string units = "")
            : base(units)
        {
            CopyFrom(other);
        }
        #endregion

        public ISceneSettingsApplier Applier => new ReflectionSceneAttributeHelper<ContourRange>(this, false);

        #region Copy, and Clones


        /// <summary>
        /// Copy all parameters from another object
        /// 
        /// You may need to change the colour table after using this command
        /// to ensure that the contour ranges match.
        /// </summary>	
        override public void CopyFrom(ContourRangeBase other)
        {
            if (other is ContourRange ct)
            {
                // The other range gets a new ColourTable built from its table, so the two ranges
                // do not hold the same table instance.
                copyFrom(ct, new ColourTable(other.ColourTable));
            }
        }

        /// <summary>
        /// Copy all parameters from another object
        /// 
        /// Implementation of copy is here
        /// </summary>
        public void copyFrom(ContourRange other, ColourTable otherColourTable)
        {
            _allStagesMin = other._allStagesMin;
            _allStagesMax = other._allStagesMax;
            _thisStageDistr = new SummaryStatistics(other._thisStageDistr);
            _customMin = other._customMin;
            _customMax = other._customMax;
            // This runs on the values just copied, so a copied range never keeps equal custom
            // bounds unless they are sentinels.
            checkAndAdjustDegenerateCustomRange();
            _rangeSource = other._rangeSource;
            _modeSource = other._modeSource;
            _intervalBoundarySource = other._intervalBoundarySource;
            _intervalSize = other._intervalSize;
            _intervalCount = other._intervalCount;
            _colourTable = otherColourTable;
            // A new collection, so adding or removing samples in one range leaves the other's list
            // unchanged.
            _samples = new ObservableCollection<ContourRangeSampleBase<double>>(other._samples);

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

        /// <summary>
        /// clone
        /// </summary>		
        override public object Clone()
        {
            ContourRange r = new ContourRange(this, _colourTable, _units);
            r.copyFrom(this, _colourTable);
            return r;
        }


        /// <summary>
        /// changes the ranges on a contour (which usually would indicate
        /// a change in the stage
        /// </summary>

        public void setSummaryStats(double allStagesMin, double allStagesMax, SummaryStatistics thisStageDistr)
        {
            // This sets the fields without raising property changes or regenerating bands;
            // updateStageRanges is the path that does both.
            _allStagesMin = allStagesMin;
            _allStagesMax = allStagesMax;
            _thisStageDistr = new SummaryStatistics(thisStageDistr);
        }

        /// <summary>
        /// Copies only 'general' settings, where general is used to indicate
        /// general, high level settings.
        /// </summary>
        /// <param name="other">Contour which has settings that you want to copy from.</param>
        public void copyGeneralSettingsFrom(ContourRange other, ColourTable otherColourTable)
        {
            // This copies fields directly without raising property changes or regenerating
            // samples.
            _allStagesMin = other._allStagesMin;
            _allStagesMax = other._allStagesMax;

            _modeSource = other._modeSource;

            // just copy the settings, since ColourMapLegend will
            // ensure the current user is not changed (ie: we can't
            // change the interval boundary source if it's set to Custom)
            if (other._intervalBoundarySource == IntervalSource.AUTO_FROM_COUNT)
            {
                _intervalBoundarySource = other._intervalBoundarySource;
                _intervalCount = other._intervalCount;
            }

            _colourTable = otherColourTable;
            _smoothContours = other._smoothContours;
            _allowGreaterThanMax = other._allowGreaterThanMax;
            _allowLessThanMin = other._allowLessThanMin;
        }

        public ContourRange getSubRange(int index_start, int index_end)
        {
            ContourRange range = new ContourRange(this, new ColourTable(_colourTable));

            // The indices are start-inclusive and end-exclusive. For example, 2..5 gives 3 bands
            // from sample 2's min to sample 4's max. index_end must stay above index_start, or
            // reading sample index_end - 1 and the interval count break.
            index_start = Math.Max(0, index_start);
            index_end = Math.Min(range.SamplesGeneric.Count, index_end);

            range._intervalBoundarySource = IntervalSource.AUTO_FROM_COUNT;
            range._intervalCount = index_end - index_start;

            // The sub-range is pinned to CUSTOM so its bounds stay fixed when the stage data
            // changes.
            range._rangeSource = MinMaxSource.CUSTOM;
            range._customMin = SamplesGeneric[index_start].GetMin();
            range._customMax = SamplesGeneric[index_end - 1].GetMax();

            // Force sample generation
            range.generateSampleLocations();
            range.generateSampleColours();

            return range;
        }
        #endregion

        #region Serialization/deserialization to/from xml
        /// <summary>
        /// Convert to xml
        /// </summary>
        /// <returns>xml element which is this object's root, having children that encode settings</returns>
        public virtual XObjectElement toXML(XObjectElement xml_element, XDocumentWithMetadata xDoc)
        {
            // These element names must match the keys fromXML reads.
            xml_element.Item("_customMin", _customMin);
            xml_element.Item("_customMax", _customMax);
            xml_element.Item("_rangeSource", EnumViewConverter.GetEnumFileLabel(_rangeSource));
            xml_element.Item("_intervalBoundarySource", EnumViewConverter.GetEnumFileLabel(_intervalBoundarySource));
            xml_element.Item("_intervalSize", _intervalSize);
            xml_element.Item("_intervalCount", _intervalCount);
            xml_element.Item("_customIntervalCount", _customIntervalCount);
            xml_element.Item("_allowGreaterThanMax", _allowGreaterThanMax);
            xml_element.Item("_allowLessThanMin", _allowLessThanMin);

            return xml_element;
        }

        /// <summary>
        /// Load from xml
        /// </summary>
        public virtual void fromXML(XObjectElement xml_element, XDocumentWithMetadata xDoc)
        {
            // Each Item call passes the current value as the default, so a missing element keeps
            // what the object already holds.
            _customMin = xml_element.Item("_customMin", _customMin);
            _customMax = xml_element.Item("_customMax", _customMax);
            checkAndAdjustDegenerateCustomRange();

            // convert from string to enum value...not so great, since the underlying
            // structure doesn't really support description - enum conversion.  Luckily,
            // there are a few simple functions we can use.

            var enum_type_name = EnumViewConverter.GetEnumFileLabel(_rangeSource);
            enum_type_name = xml_element.Item("_rangeSource", enum_type_name);
            _rangeSource = (MinMaxSource)EnumViewConverter.GetEnumValueFromFileLabel(typeof(MinMaxSource), enum_type_name);

            enum_type_name = EnumViewConverter.GetEnumFileLabel(_intervalBoundarySource);
            enum_type_name = xml_element.Item("_intervalBoundarySource", enum_type_name);
            _intervalBoundarySource = (IntervalSource)EnumViewConverter.GetEnumValueFromFileLabel(typeof(IntervalSource), enum_type_name);

            _intervalSize = xml_element.Item("_intervalSize", _intervalSize);
            _intervalCount = xml_element.Item("_intervalCount", _intervalCount);
            _customIntervalCount = xml_element.Item("_customIntervalCount", _customIntervalCount);
            _allowGreaterThanMax = xml_element.Item("_allowGreaterThanMax", _allowGreaterThanMax);
            _allowLessThanMin = xml_element.Item("_allowLessThanMin", _allowLessThanMin);


            // Custom intervals come from a separate "custom_intervals" child, not from the
            // elements toXML writes.
            _customIntervals = new List<double>();
            XObjectElement transformNode = xml_element.ObjectElement("custom_intervals");
            updateCustomIntervals(transformNode, _customIntervals);

            // theoretically, we should be regenerating the samples from 
            // RangeSource and IntervalBoundarySource...

            // _allStagesMin, _allStagesMax, and _thisStageDistr are determined
            // at run time when the contour is added, and are not defaults that 
            // can be determined here.

            _samples = new ObservableCollection<ContourRangeSampleBase<double>>();
            // Samples are rebuilt from the loaded settings before colours are assigned, since the
            // colours map onto the samples.
            setLocations();
            generateSampleColours();


        }

        /// <summary>
        /// Convert to xml
        /// </summary>
        /// <returns>xml element which is this object's root, having children that encode settings</returns>
        public virtual XObjectElement customToXML(XObjectElement xml_element, XDocumentWithMetadata xDoc)
        {
            int i = 0;
            foreach (var interval in _customIntervals)
            {
                // The keys must run from _startPoint0 without gaps, because updateCustomIntervals
                // reads them by index up to the child count.
                xml_element.Item($"_startPoint{i++}", interval);
            }
            return xml_element;
        }


        /// <summary>
        /// Load from xml
        /// </summary>
        private void updateCustomIntervals(XObjectElement obj, List<double> list)
        {
            if (obj != null)
            {
                double val = 0;
                for (int i = 0; i < obj.Elements().Count(); ++i)
                {
                    // The previous value is the default, so a missing index repeats the last
                    // point, and a missing first point reads 0.
                    val = obj.Item("_startPoint" + i, val);
                    list.Add(val);
                }
            }
        }

        #endregion

        #region dispatchers

        /// <summary>
        /// dispatch - trigger a contour update outside of being called
        /// by a member
        /// </summary>
        public void SignalContourUpdate()
        {
            RaisePropertyChanged("ContourUpdate");
        }
        #endregion


        #region read only stage related stuff...

        [SceneAttribute(true)]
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
                    var oldValue = _allStagesMin;
                    _allStagesMin = value;
                    RaisePropertyChanged("AllStagesMin", oldValue, value);
                }
            }
        }

        [SceneAttribute(true)]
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
                    var oldValue = _allStagesMax;
                    _allStagesMax = value;
                    RaisePropertyChanged("AllStagesMax", oldValue, value);
                }
            }
        }

        [SceneAttribute(true)]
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
                    var oldValue = _enableSmoothContoursOption;
                    _enableSmoothContoursOption = value;
                    RaisePropertyChanged("EnableSmoothContoursOption", oldValue, value);
                }
            }
        }

        [SceneAttribute(true)]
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
                    var oldValue = _smoothContours;
                    _smoothContours = value;
                    RaisePropertyChanged(nameof(SmoothContours), oldValue, value);
                }
            }
        }

        [SceneAttribute(true)]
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
                    var oldValue = _allowGreaterThanMax;
                    _allowGreaterThanMax = value;
                    RaisePropertyChanged(nameof(AllowGreaterThanMax), oldValue, value);
                }
            }
        }

        [SceneAttribute(true)]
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
                    var oldValue = _allowLessThanMin;
                    _allowLessThanMin = value;
                    RaisePropertyChanged(nameof(AllowLessThanMin), oldValue, value);
                }
            }
        }


        [SceneAttribute(true)]
        public SummaryStatistics ThisStageDistr
        {
            get
            {
                return _thisStageDistr;
            }
            private set
            {
                // Distributions are compared by value, so a new object holding the same statistics
                // raises nothing.
                if (!_thisStageDistr.hasSameValues(value))
                {
                    var oldValue = _thisStageDistr;
                    _thisStageDistr = value;
                    RaisePropertyChanged("ThisStageDistr", oldValue, value);
                }
            }
        }

        /**
        * If custom min and max are the same, we'll get weird behavior when using ColourMap and ColourMapLegend.
        * 
        * ColourMap would get weird behavior as the first item in the samples list would be empty.  ColourMapLegend
        * will get weird behavior because the custom intervals would all be at the same place (the same place as Custom Min and customMax).
        * 
        * So, this function is used to modify the custom values if they aren't changed by the user.  We check that
        * they're not equal to the lowest and highest double values, as those values are used to represent that the user hasn't picked a min / max
        * 
        * Note: We don't do this on AllStagesMin/Max or ThisStageMin/Max because those values will never be the same.  We don't
        * have to do checking, as generateSampleLocations checks for this anyway.
        **/
        private void checkAndAdjustDegenerateCustomRange()
        {
            // double.MinValue and double.MaxValue mark an unset custom bound, so only a bound
            // strictly between them is moved. For example, 3 and 3 become 2 and 4.
            if (_customMin == _customMax)
            {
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

        public void updateStageRanges(double allStagesMin, double allStagesMax, SummaryStatistics thisStageDistr, string data_unit)
        {
            // Each change flag is taken before its setter overwrites the field; if a flag were
            // read after the assignment it would always be false and the bands would never
            // refresh.
            var allStagesMinChange = (_allStagesMin != allStagesMin);
            AllStagesMin = allStagesMin;

            var allStagesMaxChange = (_allStagesMax != allStagesMax);
            AllStagesMax = allStagesMax;

            var thisStageDistrChange = !_thisStageDistr.hasSameValues(thisStageDistr);
            ThisStageDistr = new SummaryStatistics(thisStageDistr);

            // If we have valid data, then update custom to this stage data.  This means that RFC will stop behaving
            // strangely in the scenario where Custom was set to something such as -5.0 +5.0, and we change stage to something like
            // 200.0-200.005
            if (0 < ThisStageDistr.num_data)
            {
                // only do this if the custom values have not been set...
                if (!(double.MinValue < _customMin) || !(_customMin < double.MaxValue)) { _customMin = ThisStageDistr.min; }
                if (!(double.MinValue < _customMax) || !(_customMax < double.MaxValue)) { _customMax = ThisStageDistr.max; }
                checkAndAdjustDegenerateCustomRange();
            }

            // WARNING: this does not go throught the ColourMap, which may
            // lead to rendererting issues....
            _units = data_unit;

            // Something has changed - we need to regenerate the sample locations if
            // a) we're generating based on Auto mode using all stages data
            // OR
            // b) we're generating based on Auto mode using this stage data, and this stage has changed

            bool refreshContourBands = false;
            if (allStagesMinChange
             || allStagesMaxChange
             || thisStageDistrChange)
            {
                refreshContourBands = true;
            }

            // This refreshes on any stage change, whatever the range source is, including CUSTOM.
            if (refreshContourBands)
            {
                // generate sample data
                setLocations();

                // generate sample colours
                generateSampleColours();
            }
        }


        /// <summary>
        /// Convenience function to obtain the minimum limit in the current 
        ///   stage's data.
        /// </summary>
        [SceneAttribute(true)]
        public double ThisStageMin
        {
            get
            {
                return _thisStageDistr.min;
            }
        }

        /// <summary>
        /// Convenience function to obtain the maximum limit in the current 
        ///   stage's data.
        /// </summary>
        [SceneAttribute(true)]
        public double ThisStageMax
        {
            get
            {
                return _thisStageDistr.max;
            }
        }

        /// <summary>
        /// Convenience function to obtain the minimum limit in the current 
        ///   stage's data + about 5 standard deviations into the distribution
        /// </summary>
        [SceneAttribute(true)]
        public double StdDevThisStageMin
        {
            get
            {
                // For example, a mean of 10 and a stdv of 2 give 0 here and 20 for the max.
                return _thisStageDistr.mean - 5.0 * _thisStageDistr.stdv;
            }
        }

        /// <summary>
        /// Convenience function to obtain the maximum limit in the current 
        ///   stage's data - about 5 standard deviations into the distribution.
        /// </summary>
        [SceneAttribute(true)]
        public double StdDevThisStageMax
        {
            get
            {
                return _thisStageDistr.mean + 5.0 * _thisStageDistr.stdv;
            }
        }

        #endregion 


        #region custom contour stuff

        /// <summary>
        /// The minimum limit of the contour range that the user has specified
        /// (corresponds to the sample at location 0, and any value less than will
        /// be mapped to this as well).
        /// </summary>
        [SceneAttribute(true)]
        public double CustomMin
        {
            get
            {
                return _customMin;
            }
            set
            {
                if (_customMin != value)
                {
                    var oldValue = _customMin;
                    _customMin = value;
                    RaisePropertyChanged("CustomMin", oldValue, value);
                }
            }
        }

        /// <summary>
        /// The maximum limit of the contour range that the user has specified
        /// (corresponds to the sample at location 1.0, and any value greater than will
        /// be mapped to this as well).
        /// </summary>
        [SceneAttribute(true)]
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
                    var oldValue = _customMax;
                    _customMax = value;
                    RaisePropertyChanged("CustomMax", oldValue, value);
                }
            }
        }

        [SceneAttribute(true)]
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
                    var oldValue = _showAllStagesMin;
                    _showAllStagesMin = value;
                    RaisePropertyChanged("ShowAllStagesMin", oldValue, value);
                }
            }
        }

        [SceneAttribute(true)]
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
                    var oldValue = _showAllStagesMax;
                    _showAllStagesMax = value;
                    RaisePropertyChanged("ShowAllStagesMax", oldValue, value);
                }
            }
        }

        [SceneAttribute(true)]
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
                    var oldValue = _showThisStageMin;
                    _showThisStageMin = value;
                    RaisePropertyChanged("ShowThisStageMin", oldValue, value);
                }
            }
        }

        [SceneAttribute(true)]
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
                    var oldValue = _showThisStageMax;
                    _showThisStageMax = value;
                    RaisePropertyChanged("ShowThisStageMax", oldValue, value);
                }
            }
        }

        [SceneAttribute(true)]
        public MinMaxSource RangeSource
        {
            get
            {
                return _rangeSource;
            }
            set
            {
                if (_rangeSource != value)
                {
                    var oldValue = _rangeSource;
                    _rangeSource = value;
                    RaisePropertyChanged("RangeSource", oldValue, value);
                }
            }
        }

        public void getMinMaxFromSource(out double min, out double max)
        {
            // These sentinels are what an unhandled range source yields; getIntervalIndexForValue
            // and checkAndAdjustDegenerateCustomRange treat the same values specially.
            min = double.MinValue;
            max = double.MaxValue;
            switch (_rangeSource)
            {
                default:
                    return;

                // get minimum and maximum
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

        [SceneAttribute(true)]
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
                    var oldValue = _intervalBoundarySource;
                    _intervalBoundarySource = value;
                    RaisePropertyChanged("IntervalBoundarySource", oldValue, value);
                }
            }
        }

        [SceneAttribute(true)]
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
                    var oldValue = _intervalSize;
                    _intervalSize = value;
                    RaisePropertyChanged("IntervalSize", oldValue, value);
                }
            }
        }

        [SceneAttribute(true)]
        public int IntervalCount
        {
            get
            {
                return _intervalCount;
            }
            set
            {
                if (_intervalCount != value)
                {
                    var oldValue = _intervalCount;
                    _intervalCount = value;
                    // Unlike the other setters, this one rebuilds bands and colours before raising
                    // the change.
                    setLocations();
                    generateSampleColours();
                    RaisePropertyChanged("IntervalCount", oldValue, value);
                }
            }
        }

        [SceneAttribute(true)]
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
                    var oldValue = _customIntervalCount;
                    _customIntervalCount = value;
                    RaisePropertyChanged("CustomIntervalCount", oldValue, value);
                }
            }
        }

        [SceneAttribute(true)]
        public List<double> CustomIntervals
        {
            get
            {
                return _customIntervals;
            }
            set
            {
                // The comparison is by reference, so changing the list in place raises no change
                // and leaves the bands as they were.
                if (_customIntervals != value)
                {
                    var oldValue = _customIntervals;
                    _customIntervals = value;
                    RaisePropertyChanged("CustomIntervals", oldValue, value);
                }
            }
        }

        [SceneAttribute(true)]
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
                    var oldValue = _modeSource;
                    _modeSource = value;
                    RaisePropertyChanged("ModeSource", oldValue, value);
                }
            }
        }

        #endregion

        #region sample + locs



        /// <summary>
        /// Generates the sample bands between the minimum and maximum given by the range source,
        /// split up according to the interval boundary source.
        /// </summary>
        override public void generateSampleLocations()
        {
            // Figure out what min and max should be
            double min, max;
            getMinMaxFromSource(out min, out max);

            // Figure out where the contour band boundaries should be
            double interval = 0.0;
            int intervalCountActual = 1;
            if (_intervalBoundarySource == IntervalSource.AUTO_FROM_COUNT)
            {
                intervalCountActual = _intervalCount;
                // For example, min 0, max 10 and a count of 4 give an interval of 2.5.
                interval = (max - min) / _intervalCount;
            }
            else if (_intervalBoundarySource == IntervalSource.AUTO_FROM_SIZE)
            {
                interval = _intervalSize;
                // The count is rounded up, so a size that does not divide the range still covers
                // max. For example, (10 - 0) / 3 = 3.33 gives 4 bands.
                intervalCountActual = (int)Math.Ceiling((max - min) / _intervalSize);
            }
            else if (_intervalBoundarySource == IntervalSource.CUSTOM)
            {
                // This spreads _customIntervalCount bands evenly. setLocations then replaces them
                // with the custom points when the list is not empty.
                intervalCountActual = _customIntervalCount;
                interval = (max - min) / _customIntervalCount;
            }

            // if max == min, we'll get NaNs.  Create an artificially large range so that we avoid this, unless
            // we're explicity changing min and max from the rest of RFC.
            if (max == min && _rangeSource != MinMaxSource.CUSTOM && _intervalBoundarySource != IntervalSource.CUSTOM)
            {
                min -= 0.5 * RANGE_FOR_CONSTANT_DATA;
                max += 0.5 * RANGE_FOR_CONSTANT_DATA;

                interval = (max - min) / intervalCountActual;
            }
            _samples.Clear();
            // A count of zero or less produces a single band from min to max, so _samples is never
            // left empty here.
            if (0 < intervalCountActual)
            {
                for (int i = 0; i < intervalCountActual; i++)
                {
                    // the last band ends exactly at max
                    double minimum = min + (i * interval);
                    // Using max itself means rounding in min + n * interval cannot stop short of
                    // or run past max. In size mode it also clips the last band. For example,
                    // 0..10 with size 3 gives 0-3, 3-6, 6-9, 9-10.
                    double maximum = (i == intervalCountActual - 1 ? max : min + ((i + 1) * interval));

                    _samples.Add(new NumericRangeContourRangeSample(minimum, maximum, EXTRA_RANGE_COLOUR));
                }
            }
            else
            {
                _samples.Add(new NumericRangeContourRangeSample(min, max, EXTRA_RANGE_COLOUR));
            }
        }

        /// <summary>
        /// Returns the minimum of the first sample and the maximum of the last sample.
        /// </summary>
        public void getLegendRange(out double min, out double max)
        {
            // First and Last throw on an empty collection; generateSampleLocations always leaves
            // at least one sample.
            min = _samples.First().GetMin();
            max = _samples.Last().GetMax();
        }

        /// <summary>
        /// Return the index of the interval the given data value is in.  A value of -1 will also indicate
        /// the ContourRange couldn't find the value range (ie: can't be drawn)
        /// </summary>
        override public int getIntervalIndexForValue(double value)
        {
            // -2 marks the double.MinValue / double.MaxValue sentinels, -1 means no band holds the
            // value, and otherwise the index of the first matching band is returned.
            int index = -2;

            if (value != double.MinValue && value != double.MaxValue)
            {
                index = -1;
                for (var i = 0; i < _samples.Count; i++)
                {
                    if (_samples[i].IsValueInRange(value))
                    {
                        index = i;
                        break;
                    }
                }

                // if we allow greater than max or less than min then return the colours for those also
                if (index == -1)
                {
                    if (_allowGreaterThanMax && value > _samples.Last().GetMax())
                    {
                        index = _samples.Count - 1;
                    }
                    else if (_allowLessThanMin && value < _samples.First().GetMin())
                    {
                        index = 0;
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// Takes the SuggestedIntervalCount from the IColourTable and uses it.
        /// </summary>
        override protected void useTableSuggestedIntervalCount()
        {
            int count = _colourTable.SuggestedIntervalCount;
            // A suggested count of zero or less is ignored and the current count is kept.
            if (0 < count) { IntervalCount = count; }
        }

        /// <summary>
        /// Generates the sample locations, then replaces them with the custom
        /// intervals when those are in use.
        /// </summary>
        override public void setLocations()
        {
            generateSampleLocations();

            // user defined, special cases....
            // WARNING - We are bypassing ColourMap - are there possible issues..?
            if (_intervalBoundarySource == IntervalSource.CUSTOM && _customIntervals.Count > 0)
            {
                // Only max is used; generateSampleLocations must run first, because the upper end
                // of the last custom band is taken from the samples it builds.
                getLegendRange(out double min, out double max);
                this._samples.Clear();

                for (var i = 0; i < _customIntervals.Count - 1; i++)
                {
                    this._samples.Add(new NumericRangeContourRangeSample(_customIntervals[i], _customIntervals[i + 1], EXTRA_RANGE_COLOUR));
                }
                // The last custom band runs from the final custom point to the max of the
                // generated range. For example, points 0, 2 and 5 with a max of 10 give the bands
                // 0-2, 2-5 and 5-10.
                this._samples.Add(new NumericRangeContourRangeSample(_customIntervals[_customIntervals.Count - 1], max, EXTRA_RANGE_COLOUR));
            }
        }
        #endregion


        override public IEnumerable<int> BuildDensity()
        {
            List<double> data = ThisStageDistr.data;
            // The sort puts the values in ascending order so each band can resume the scan at j
            // instead of starting over. It reorders the list returned by ThisStageDistr.data.
            data.Sort();

            int j = 0;
            List<int> cnt = new List<int>();
            for (var i = 0; i < SamplesGeneric.Count; ++i)
            {
                var v = SamplesGeneric[i];
                int bandTotal = 0;
                for (int k = j; k < data.Count(); ++k)
                {
                    var value = data[k];

                    // The first value at or above the band max ends this band; that position is
                    // where the next band starts scanning.
                    if (value >= v.GetMax())
                    {
                        j = k;
                        break;
                    }

                    // A value equal to the band min is added to this band's total; the value
                    // that ended the previous band starts this one.
                    if (value >= v.GetMin())
                    {
                        ++bandTotal;
                    }
                }
                cnt.Add(bandTotal);
            }

            return cnt;
        }

        public override double GetNormalizedValueOverContourGeneric(double o)
        {
            // MinimumRangeValue maps to 0 and MaximumRangeValue maps to 1. For example, with 10
            // and 20, 15 maps to 0.5.
            return ((o - MinimumRangeValue) / (MaximumRangeValue - MinimumRangeValue));
        }
    }
}
