/*
 * Computes, once at construction, each volume's value under every sort method, along with the
 * smallest and largest value per method. The constructor copies the given volumes, then
 * initializeRanges fills one Range per VolumeSortMethod, so Ranges[(int)method] holds the data for
 * that method. Changing SortMethod only raises a change notification and does not recompute the
 * ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CM2Util;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Dallatix.RTree;

namespace LORRAVIA
{
    public class CollapseSmallVolumeSettings : PropertyChangedRaiser
    {
        private VolumeSortMethod _sortMethod;
        private List<GeometryNode> _volumes;
        private Range[] _ranges;

        public CollapseSmallVolumeSettings(VolumeSortMethod sortMethod, IEnumerable<GeometryNode> volumes)
        {
            _sortMethod = sortMethod;
            _ranges = new Range[(int)VolumeSortMethod.NUM_METHODS];
            // The volumes are copied into a new list, so later changes to the caller's sequence do
            // not reach the stored values.
            _volumes = new List<GeometryNode>(volumes);
            initializeRanges();
        }

        public VolumeSortMethod SortMethod
        {
            get
            {
                return _sortMethod;
            }
            set
            {
                // A notification is raised only on a real change and carries the old and new
                // value; assigning the current method again raises nothing.
                if (_sortMethod != value)
                {
                    var oldValue = _sortMethod;
                    _sortMethod = value;
                    RaisePropertyChanged(nameof(SortMethod), oldValue, value);
                }
            }
        }

        public Range[] Ranges
        {
            get
            {
                return _ranges;
            }
        }

        private void initializeRanges()
        {
            // The array size is the constant NUM_METHODS, so the initializer must list exactly
            // that many selectors, in enum order: adding a sort method before NUM_METHODS without
            // a selector here will not compile. LENGTH reads Extent.
            var sortFuncs = new Func<IGeomProperty, double>[(int)VolumeSortMethod.NUM_METHODS]
            {
                igp => igp.Volume,
                igp => igp.Area,
                igp => igp.Extent
            };
            for (var sortMethod = VolumeSortMethod.VOLUME; sortMethod < VolumeSortMethod.NUM_METHODS; sortMethod++)
            {
                var v = (int)sortMethod;
                _ranges[v] = new Range();
                // These start values are replaced by any real value: with no volumes, Min stays
                // double.MaxValue and Max stays double.MinValue, so an empty range has Min greater
                // than Max.
                _ranges[v].Min = double.MaxValue;
                _ranges[v].Max = double.MinValue;
                _ranges[v].AllValues = new Dictionary<GeometryNode, double>(_volumes.Count);
                foreach (var vol in _volumes)
                {
                    var value = sortFuncs[v](vol);
                    // Dictionary.Add throws if the same GeometryNode appears twice among the
                    // constructor's volumes. Example: values 4, 1 and 9 leave Min at 1 and Max at
                    // 9.
                    _ranges[v].AllValues.Add(vol, value);
                    if (value < _ranges[v].Min)
                    {
                        _ranges[v].Min = value;
                    }
                    if (_ranges[v].Max < value)
                    {
                        _ranges[v].Max = value;
                    }
                }
            }
        }

        /// <summary>
        /// NUM_METHODS is a count marker, not a sort method; the range loop and the array sizes
        /// stop before it.
        /// </summary>
        public enum VolumeSortMethod
        {
            [DescriptionWithFileLabel("Volume", "Volume")]
            VOLUME,
            [DescriptionWithFileLabel("Surface Area", "SurfaceArea")]
            SURFACE_AREA,
            [DescriptionWithFileLabel("Persistence", "Persistence")]
            LENGTH,
            NUM_METHODS
        };

        public enum eDataModifications
        {
            [DescriptionWithFileLabel("None", "None")]
            NONE,
            [DescriptionWithFileLabel("Normalized", "Normalized")]
            NORMALIZED,
            [DescriptionWithFileLabel("Logarithm", "Logarithm")]
            LOGARITHM,
            [DescriptionWithFileLabel("Cube Root", "Cube Root")]
            CUBE_ROOT,
            [DescriptionWithFileLabel("Cumulative Distribution", "Cumulative Distribution")]
            CUMULATIVE_DISTRIBUTION,
            /// <summary>
            /// NUM_DATA_MODIFICATIONS counts the members above it and is not a modification itself.
            /// </summary>
            NUM_DATA_MODIFICATIONS
        };

        /// <summary>
        /// Holds one sort method's bounds and the value for each volume. Each setter raises a
        /// change notice only when the value differs, and AllValues is compared by reference.
        /// </summary>
        public class Range : PropertyChangedRaiser
        {
            private double _min;
            private double _max;
            private Dictionary<GeometryNode, double> _allValues;

            public double Min
            {
                get
                {
                    return _min;
                }
                set
                {
                    if (_min != value)
                    {
                        var oldValue = _min;
                        _min = value;
                        RaisePropertyChanged(nameof(Min), oldValue, value);
                    }
                }
            }

            public double Max
            {
                get
                {
                    return _max;
                }
                set
                {
                    if (_max != value)
                    {
                        var oldValue = _max;
                        _max = value;
                        RaisePropertyChanged(nameof(Max), oldValue, value);
                    }
                }
            }

            public Dictionary<GeometryNode, double> AllValues
            {
                get
                {
                    return _allValues;
                }
                set
                {
                    if (_allValues != value)
                    {
                        var oldValue = _allValues;
                        _allValues = value;
                        RaisePropertyChanged(nameof(AllValues), oldValue, value);
                    }
                }
            }
        }
    }
}
