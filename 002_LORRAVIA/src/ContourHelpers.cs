/*
 * Maps data values to display colours through a range split into ordered samples, each holding one
 * colour. ContourRangeBase asks the subclass for a value's interval index, then turns that index
 * into a sample colour or a fallback colour. ContourRangeBase<T> adds typed access and casts the
 * object overloads to T. Setting ColourTable reruns the interval count, then the locations, then
 * the colours, and only then notifies listeners. CatagoricalContourRange<T> builds one sample per
 * value of the enum T and colours them from its table when it is built.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace LORRAVIA
{
    public abstract class ContourRangeBase : PropertyChangedRaiser, ICloneable
    {
        /// <summary>
        /// Both fallback colours are read from the same program colour key, so no-data,
        /// out-of-range and unmatched indexes all draw in one colour.
        /// </summary>
        public static readonly Color EXTRA_RANGE_COLOUR = ColourManagement.GetProgramMediaColor("ProgramTextColor");
        public static readonly Color NO_DATA_COLOUR = ColourManagement.GetProgramMediaColor("ProgramTextColor");

        protected string _units;
        protected ColourTable _colourTable;

        public abstract void generateSampleLocations();

        public abstract IEnumerable<int> BuildDensity();

        public abstract int getIntervalIndexForValue(object value);

        public abstract double GetNormalizedValueOverContour(object o);

        protected abstract void useTableSuggestedIntervalCount();

        public abstract void setLocations();

        public abstract void generateSampleColours();

        public abstract object Clone();
        public abstract void CopyFrom(ContourRangeBase other);

        public virtual IEnumerable<ContourRangeSampleBase> Samples { get; }

        public ContourRangeBase(string units)
        {
            _units = units;
        }

        /// <summary>
        /// Checks the two PlotColorCalculationResult codes first, then checks the index against the
        /// sample count. Any other index, such as -1 from an unmatched category, falls through to
        /// NO_DATA_COLOUR.
        /// </summary>
        public Color getColourForIntervalIndex(int intervalIndex)
        {
            Color intervalColour = NO_DATA_COLOUR;
            if (intervalIndex == (int)PlotColorCalculationResult.NoData)
            {
                intervalColour = NO_DATA_COLOUR;
            }
            else if (intervalIndex == (int)PlotColorCalculationResult.OutOfRange)
            {
                intervalColour = EXTRA_RANGE_COLOUR;
            }
            else if (0 <= intervalIndex && intervalIndex < Samples.Count())
            {
                intervalColour = Samples.ElementAt(intervalIndex).SampleColour;
            }
            else
            {
                intervalColour = NO_DATA_COLOUR;
            }
            return intervalColour;
        }

        public Color getColourForValue(object value)
        {
            var intervalIndex = getIntervalIndexForValue(value);
            return getColourForIntervalIndex(intervalIndex);

        }

        public string Units
        {
            get => _units;
            set
            {
                // Fires only on a real change and passes both the old and the new units.
                if (_units != value)
                {
                    var oldUnits = _units;
                    _units = value;
                    RaisePropertyChanged(nameof(Units), oldUnits, value, null);
                }
            }
        }

        /// <summary>
        /// Packs colours as R,G,B triples in sample order and drops alpha: 4 samples give 12 bytes,
        /// with the third sample filling bytes 6 to 8.
        /// </summary>
        public byte[] GetRGBByteArray()
        {
            var colourData = new byte[Samples.Count() * 3];
            var i = 0;
            foreach (var sample in Samples)
            {
                colourData[i * 3] = sample.SampleColour.R;
                colourData[i * 3 + 1] = sample.SampleColour.G;
                colourData[i * 3 + 2] = sample.SampleColour.B;
                i++;
            }

            return colourData;
        }

        public ColourTable ColourTable
        {
            get => _colourTable;
            set
            {
                if (_colourTable != value)
                {
                    var oldTable = _colourTable;
                    _colourTable = value;
                    // The order matters: the interval count comes first, locations are set from
                    // it, and colours are generated for those locations before listeners hear of
                    // the change.
                    useTableSuggestedIntervalCount();
                    setLocations();
                    generateSampleColours();
                    RaisePropertyChanged(nameof(ColourTable), oldTable, value, null);
                }
            }
        }
    }

    public abstract class ContourRangeBase<T> : ContourRangeBase
    {
        /// <summary>
        /// Backs both Samples and SamplesGeneric. CatagoricalContourRange puts a new collection
        /// here on each regeneration, so a reference taken earlier from SamplesGeneric keeps the
        /// old samples.
        /// </summary>
        protected ObservableCollection<ContourRangeSampleBase<T>> _samples;

        public ContourRangeBase(string units) : base(units)
        {
        }

        public override void generateSampleColours()
        {
            // Colours the current samples from the table, so _colourTable and the samples must
            // both exist first.
            _colourTable.populateSampleColours(_samples);
        }

        public abstract int getIntervalIndexForValue(T value);

        public Color getColourForValue(T value)
        {
            var intervalIndex = getIntervalIndexForValue(value);
            return getColourForIntervalIndex(intervalIndex);
        }

        public override IEnumerable<ContourRangeSampleBase> Samples
        {
            get => _samples;
        }

        public ObservableCollection<ContourRangeSampleBase<T>> SamplesGeneric
        {
            get => _samples;
        }

        /// <summary>
        /// Casts to T, so a value of another type throws InvalidCastException rather than mapping
        /// to a no-data index.
        /// </summary>
        public override int getIntervalIndexForValue(object value)
        {
            return getIntervalIndexForValue((T)value);
        }

        public abstract double GetNormalizedValueOverContourGeneric(T o);

        public override double GetNormalizedValueOverContour(object o)
        {
            return GetNormalizedValueOverContourGeneric((T)o);
        }

        /// <summary>
        /// Reads the bounds from the first and last samples, which treats the samples as ordered
        /// low to high. On an empty collection FirstOrDefault yields null and the call throws.
        /// </summary>
        public T MinimumRangeValue => _samples.FirstOrDefault().GetMin();

        public T MaximumRangeValue => _samples.LastOrDefault().GetMax();
    }

    public class CatagoricalContourRange<T> : ContourRangeBase<T>
    {
        /// <summary>
        /// Locations must exist before colours, since colouring fills the samples just created.
        /// </summary>
        public CatagoricalContourRange(ColourTable colorTable, string units) : base(units)
        {
            _colourTable = colorTable;
            generateSampleLocations();
            generateSampleColours();
        }

        /// <summary>
        /// Every category weighs the same: one entry of 1 per sample.
        /// </summary>
        public override IEnumerable<int> BuildDensity()
        {
            var locationDensity = new List<int>();
            foreach (var sample in Samples)
            {
                locationDensity.Add(1);
            }

            return locationDensity;
        }

        /// <summary>
        /// T must be an enum type, or Enum.GetValues throws. Each value becomes a sample in the
        /// order GetValues returns it, and each sample stays NO_DATA_COLOUR until
        /// generateSampleColours runs.
        /// </summary>
        public override void generateSampleLocations()
        {
            var all_options = Enum.GetValues(typeof(T));
            _samples = new ObservableCollection<ContourRangeSampleBase<T>>();
            foreach (var optionObject in all_options)
            {
                if (optionObject is T option)
                {
                    _samples.Add(new CatagoryRangeSample<T>(option, NO_DATA_COLOUR));
                }
            }
        }

        /// <summary>
        /// Linear search: the first sample equal to value wins, and -1 means no category matched.
        /// </summary>
        public override int getIntervalIndexForValue(T value)
        {
            var index = 0;
            foreach (var catagoricalSample in _samples)
            {
                if (catagoricalSample.IsValueInRange(value))
                    return index;
                index++;
            }

            return -1;
        }

        /// <summary>
        /// Left empty because the categories are fixed by the enum, so a new ColourTable only
        /// recolours the existing samples.
        /// </summary>
        public override void setLocations()
        {
        }

        protected override void useTableSuggestedIntervalCount()
        {
        }

        /// <summary>
        /// Places the category's index as a fraction of the count, nudged by 0.001. With 4
        /// categories, index 2 gives 2/4 + 0.001 = 0.501, and an unmatched value gives -1/4 + 0.001
        /// = -0.249.
        /// </summary>
        public override double GetNormalizedValueOverContourGeneric(T o)
        {
            var buffer = 0.001;
            double normalizedValue =  ((double)getIntervalIndexForValue(o)) / _samples.Count + buffer;
            return normalizedValue;
        }

        /// <summary>
        /// Builds a fresh range from the same table and units. Samples are regenerated rather than
        /// copied, so colours set directly on the source's samples are not carried over.
        /// </summary>
        public override object Clone()
        {
            return new CatagoricalContourRange<T>(_colourTable, _units);
        }
        /// <summary>
        /// Acts only when other has the same closed type and otherwise does nothing. Units are not
        /// copied, and the table is written to the field, so no ColourTable change notification
        /// fires.
        /// </summary>
        public override void CopyFrom(ContourRangeBase other)
        {
            if (other is CatagoricalContourRange<T> otherc)
            {
                _colourTable = otherc.ColourTable;
                generateSampleLocations();
                generateSampleColours();
            }
        }
    }
}
