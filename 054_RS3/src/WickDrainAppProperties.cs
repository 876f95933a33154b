/*
 * Holds the settings of a wick drain property: drain point and region locations, a regular grid
 * description, drain size and pressure or head values, and an optional set of per-stage factors.
 * Setters write the backing field and raise a change notice only when the value actually changes,
 * passing both the old and new value to RaisePropertyChanged. copyProperties and the copy
 * constructor duplicate another instance, and Clone uses that copy constructor. toXML and fromXML
 * are a matched pair: toXML writes counts and indexed keys, and fromXML reads them back, falling
 * back to the current field values when a key is missing.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using LORRAVIA.StageFactors;

namespace RS3
{
    public class WickDrainAppProperties : PropertyData
    {
        /// <summary>
        /// Stored as concrete lists but handed out as IReadOnlyList, so outside code replaces them
        /// through the setters instead of editing them in place.
        /// </summary>
        private List<devDept.Geometry.Point3D> _region_point_locations;

        private List<devDept.Geometry.Point3D> _point_locations;
        private bool _useSpacing;

        private StageDictionary<WickDrainStageFactors> _stageFactors;

        private devDept.Geometry.Point2D _gridOrigin;
        private double _length;
        private double _numPointsX;
        private double _numPointsY;
        private double _spacingX;
        private double _spacingY;

        private bool _useStageFactors;

        private double _pressure;
        private double _diameter;
        private double _equivalentPermeability;
        private bool _equivalentPermeabilityEnabled;
        private DrainFunction _isReliefWell;
        private WickDrainPressureType _PressureType;
        private double _totalHead;

        /// <summary>
        /// Copy constructor: it takes the property type from props and passes the target project
        /// separately, so the copy can belong to a different project than the source.
        /// </summary>
        public WickDrainAppProperties(WickDrainAppProperties props, IStagedProject project) : base(props.PropertyType, project)
        {
            copyFrom(props);
        }

        public WickDrainAppProperties(IStagedProject project) : this("Wick Drain", project) { }

        /// <summary>
        /// Fixes the display colour and the "WickDrain" type string, then sets defaults: a 10 by 10
        /// grid with spacing 1 from origin (0, 0), length and diameter 1, zero pressure and head,
        /// and stage factors turned off.
        /// </summary>
        public WickDrainAppProperties(string name, IStagedProject project) : base(name, System.Windows.Media.Color.FromArgb(255, 32, 142, 223), "WickDrain", project)
        {
            FileLabel = "Wick Drain Property";

            _region_point_locations = new List<devDept.Geometry.Point3D>();
            _point_locations = new List<devDept.Geometry.Point3D>();

            _useSpacing = true;
            _gridOrigin = new devDept.Geometry.Point2D(0, 0);
            _spacingX = 1.0;
            _spacingY = 1.0;
            _numPointsX = 10;
            _numPointsY = 10;
            _length = 1;

            _pressure = 0.0;
            _diameter = 1;
            _equivalentPermeability = 0.0001;
            _equivalentPermeabilityEnabled = false;
            _isReliefWell = DrainFunction.WickDrain;
            _PressureType = WickDrainPressureType.Pressure;
            _totalHead = 0;

            _useStageFactors = false;
            // The stage dictionary is tied to the project and seeded with a fresh
            // WickDrainStageFactors, whose own defaults are the first stage and a factor of 1.0.
            _stageFactors = new StageDictionary<WickDrainStageFactors>(project, new WickDrainStageFactors());
        }

        /// <summary>
        /// Silently does nothing when other is not a wick drain property. It assigns fields
        /// directly, so the per-field change notices are skipped and a single "WickDrainAppProps"
        /// notice is raised at the end.
        /// </summary>
        public override void copyProperties(PropertyData other)
        {
            if (!(other is WickDrainAppProperties))
                return;

            var wdAppProp = other as WickDrainAppProperties;
            // New list objects are built here so later edits to this instance's lists can't reach
            // the lists of other.
            _region_point_locations = new List<devDept.Geometry.Point3D>(wdAppProp.RegionPointLocations);
            _point_locations = new List<devDept.Geometry.Point3D>(wdAppProp.PointLocations);
            _gridOrigin = wdAppProp.GridOrigin;
            _spacingX = wdAppProp.SpacingX;
            _spacingY = wdAppProp.SpacingY;
            _useSpacing = wdAppProp._useSpacing;
            _numPointsX = wdAppProp._numPointsX;
            _numPointsY = wdAppProp._numPointsY;
            _length = wdAppProp._length;
            _pressure = wdAppProp._pressure;
            _diameter = wdAppProp._diameter;
            _useStageFactors = wdAppProp._useStageFactors;
            _equivalentPermeability = wdAppProp._equivalentPermeability;
            _equivalentPermeabilityEnabled = wdAppProp._equivalentPermeabilityEnabled;
            _isReliefWell = wdAppProp._isReliefWell;
            _PressureType = wdAppProp._PressureType;
            _totalHead = wdAppProp._totalHead;
            // The stage factors are rebuilt through the StageDictionary copy constructor instead
            // of sharing other's dictionary instance.
            _stageFactors = new StageDictionary<WickDrainStageFactors>(wdAppProp._stageFactors);

            RaisePropertyChanged("WickDrainAppProps");
        }

        public override object Clone()
        {
            return new WickDrainAppProperties(this, StagedProject);
        }

        /// <summary>
        /// The setter builds a new Point3D for every incoming point, so the stored list shares no
        /// point objects with the caller's list; passing null stores null.
        /// </summary>
        public IReadOnlyList<devDept.Geometry.Point3D> RegionPointLocations
        {
            get { return _region_point_locations; }

            set
            {
                List<devDept.Geometry.Point3D> tmpLoc = null;
                if (value != null)
                {
                    tmpLoc = new List<devDept.Geometry.Point3D>(value.Count);
                    foreach (var v in value)
                    {
                        tmpLoc.Add(new devDept.Geometry.Point3D(v.X, v.Y, v.Z));
                    }
                }

                _region_point_locations = tmpLoc;
            }
        }

        /// <summary>
        /// Same copying rule as RegionPointLocations: each point is rebuilt, and null input leaves
        /// the field null.
        /// </summary>
        public IReadOnlyList<devDept.Geometry.Point3D> PointLocations
        {
            get { return _point_locations; }

            set
            {
                List<devDept.Geometry.Point3D> tmpLoc = null;
                if (value != null)
                {
                    tmpLoc = new List<devDept.Geometry.Point3D>(value.Count);
                    foreach (var v in value)
                    {
                        tmpLoc.Add(new devDept.Geometry.Point3D(v.X, v.Y, v.Z));
                    }
                }

                _point_locations = tmpLoc;
            }
        }

        /// <summary>
        /// Only a real change raises "UseSpacing", so assigning the same value again sends no
        /// notice.
        /// </summary>
        public bool UseSpacing
        {
            set
            {
                if (_useSpacing != value)
                {
                    bool oldValue = _useSpacing;
                    _useSpacing = value;
                    RaisePropertyChanged("UseSpacing", oldValue, _useSpacing);
                }
            }
            get
            {
                return _useSpacing;
            }
        }

        /// <summary>
        /// The comparison is by reference, so assigning the same dictionary instance raises nothing
        /// even if its contents changed.
        /// </summary>
        public StageDictionary<WickDrainStageFactors> StageFactors
        {
            set
            {
                if (value != _stageFactors)
                {
                    _stageFactors = value;
                    RaisePropertyChanged("StageFactors");
                }
            }
            get { return _stageFactors; }
        }

        /// <summary>
        /// Read-only; the origin is set only by the constructor, copyProperties and fromXML.
        /// </summary>
        public devDept.Geometry.Point2D GridOrigin
        {
            get { return _gridOrigin; }
        }

        public double Length
        {
            get { return _length; }
            set
            {
                if (_length != value)
                {
                    double old_value = _length;
                    _length = value;
                    RaisePropertyChanged("Length", old_value, _length);
                }
            }
        }

        /// <summary>
        /// Held as a double even though it is a point count; the notice name starts with a
        /// lower-case letter.
        /// </summary>
        public double NumPointsX
        {
            get { return _numPointsX; }
            set
            {
                if (_numPointsX != value)
                {
                    double old_value = _numPointsX;
                    _numPointsX = value;
                    RaisePropertyChanged("numPointsX", old_value, _numPointsX);
                }
            }
        }

        public double NumPointsY
        {
            get { return _numPointsY; }
            set
            {
                if (_numPointsY != value)
                {
                    double old_value = _numPointsY;
                    _numPointsY = value;
                    RaisePropertyChanged("numPointsY", old_value, _numPointsY);
                }
            }
        }

        public double SpacingX
        {
            get { return _spacingX; }
            set
            {
                if (_spacingX != value)
                {
                    double old_value = _spacingX;
                    _spacingX = value;
                    RaisePropertyChanged("SpacingX", old_value, _spacingX);
                }
            }
        }

        public double SpacingY
        {
            get { return _spacingY; }
            set
            {
                if (_spacingY != value)
                {
                    double old_value = _spacingY;
                    _spacingY = value;
                    RaisePropertyChanged("SpacingY", old_value, _spacingY);
                }
            }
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

        /// <summary>
        /// The notice raised here is named "pressure" in lower case, unlike the property name.
        /// </summary>
        public double Pressure
        {
            get { return _pressure; }
            set
            {
                if (_pressure != value)
                {
                    double old_value = _pressure;
                    _pressure = value;
                    RaisePropertyChanged("pressure", old_value, _pressure);
                }
            }
        }

        public double Diameter
        {
            get { return _diameter; }
            set
            {
                if (_diameter != value)
                {
                    double old_value = _diameter;
                    _diameter = value;
                    RaisePropertyChanged("Diameter", old_value, _diameter);
                }
            }
        }

        public double EquivalentPermeability
        {
            get { return _equivalentPermeability; }
            set
            {
                if (_equivalentPermeability != value)
                {
                    double old_value = _equivalentPermeability;
                    _equivalentPermeability = value;
                    RaisePropertyChanged("EquivalentPermeability", old_value, _equivalentPermeability);
                }
            }
        }

        public bool EquivalentPermeabilityEnabled
        {
            get { return _equivalentPermeabilityEnabled; }
            set
            {
                if (_equivalentPermeabilityEnabled != value)
                {
                    bool old_value = _equivalentPermeabilityEnabled;
                    _equivalentPermeabilityEnabled = value;
                    RaisePropertyChanged("EquivalentPermeabilityEnabled", old_value, _equivalentPermeabilityEnabled);
                }
            }
        }
        /// <summary>
        /// Despite its name this is a DrainFunction value, not a bool; the default set in the
        /// constructor is DrainFunction.WickDrain.
        /// </summary>
        public DrainFunction IsReliefWell
        {
            get { return _isReliefWell; }
            set
            {
                if (_isReliefWell != value)
                {
                    DrainFunction old_value = _isReliefWell;
                    _isReliefWell = value;
                    RaisePropertyChanged("IsReliefWell", old_value, _isReliefWell);
                }
            }
        }

        public WickDrainPressureType PressureType
        {
            get { return _PressureType; }
            set
            {
                if (_PressureType != value)
                {
                    WickDrainPressureType old_value = _PressureType;
                    _PressureType = value;
                    RaisePropertyChanged("PressureType", old_value, _PressureType);
                }
            }
        }

        public double TotalHead
        {
            get { return _totalHead; }
            set
            {
                if (_totalHead != value)
                {
                    double old_value = _totalHead;
                    _totalHead = value;
                    RaisePropertyChanged("TotalHead", old_value, _totalHead);
                }
            }
        }

        /// <summary>
        /// Writes the base data first, then each point list as a count followed by indexed keys.
        /// For example, two drain points give NumWickDrainPointLocation = 2,
        /// WickDrainPointLocation0 and WickDrainPointLocation1. The stage factors go into a child
        /// element in the dictionary's ordered sequence.
        /// </summary>
        public override XObjectElement toXML(XObjectElement xLoadData, XDocumentWithMetadata xDoc)
        {
            base.toXML(xLoadData, xDoc);
            // The point lists must not be null here, because their Count is read directly.
            xLoadData.Item("NumWickDrainPointLocation", PointLocations.Count);
            for (int i = 0; i < PointLocations.Count; i++)
            {
                xLoadData.Item("WickDrainPointLocation" + i.ToString(), PointLocations[i]);
            }

            xLoadData.Item("NumWickDrainRegionPointLocation", RegionPointLocations.Count);
            for (int i = 0; i < RegionPointLocations.Count; i++)
            {
                xLoadData.Item("WickDrainRegionPointLocation" + i.ToString(), RegionPointLocations[i]);
            }
            xLoadData.Item("UseSpacing", UseSpacing);
            xLoadData.Item("GridOriginX", GridOrigin.X);
            xLoadData.Item("GridOriginY", GridOrigin.Y);
            xLoadData.Item("SpacingX", SpacingX);
            xLoadData.Item("SpacingY", SpacingY);
            xLoadData.Item("NumPointsX", NumPointsX);
            xLoadData.Item("NumPointsY", NumPointsY);
            xLoadData.Item("Length", Length);
            xLoadData.Item("Pressure", Pressure);
            xLoadData.Item("Diameter", Diameter);
            xLoadData.Item("UseStageFactors", UseStageFactors);
            xLoadData.Item("EquivalentPermeability", EquivalentPermeability);
            xLoadData.Item("EquivalentPermeabilityEnabled", EquivalentPermeabilityEnabled);
            xLoadData.Item("IsReliefWell", IsReliefWell);
            xLoadData.Item("PressureType", PressureType);
            xLoadData.Item("TotalHead", TotalHead);
            // This count is written for reference only; fromXML rebuilds the factors from the
            // child elements themselves.
            xLoadData.Item("WickDrainStageFactorsCount", StageFactors.Count);
            var xStageFactors = new XObjectElement("WickDrainStageFactors", typeof(Dictionary<LORRAVIA.Stage, WickDrainStageFactors>));
            foreach (WickDrainStageFactors sf in StageFactors.OrderedValues())
            {
                xStageFactors.Add(sf.toXML(new XObjectElement("WickDrainStageFactor", sf.GetType()), xDoc));
            }
            xLoadData.Add(xStageFactors);
            return xLoadData;
        }

        /// <summary>
        /// Reads the base data first, then rebuilds both point lists from their count keys. A
        /// missing count gives an empty list, and a missing indexed point falls back to
        /// Point3D.Origin. Each scalar uses its current field value as the fallback, so keys
        /// missing from older files keep the constructor defaults.
        /// </summary>
        public override void fromXML(XObjectElement xLoadData, XDocumentWithMetadata xDoc)
        {
            base.fromXML(xLoadData, xDoc);
            int pointCount = xLoadData.Item("NumWickDrainPointLocation", 0);
            _point_locations = new List<devDept.Geometry.Point3D>();
            for (int i = 0; i < pointCount; i++)
            {
                var p = xLoadData.Item("WickDrainPointLocation" + i.ToString(), devDept.Geometry.Point3D.Origin);
                _point_locations.Add(p);
            }

            int num_region = xLoadData.Item("NumWickDrainRegionPointLocation", 0);
            _region_point_locations = new List<devDept.Geometry.Point3D>();
            for (int i = 0; i < num_region; i++)
            {
                var p = xLoadData.Item("WickDrainRegionPointLocation" + i.ToString(), devDept.Geometry.Point3D.Origin);
                _region_point_locations.Add(p);
            }
            _useSpacing = xLoadData.Item("UseSpacing", _useSpacing);
            // The origin is replaced by a new Point2D before reading, so missing grid keys give
            // that new point's own coordinates and not the previous origin.
            _gridOrigin = new devDept.Geometry.Point2D();
            _gridOrigin.X = xLoadData.Item("GridOriginX", _gridOrigin.X);
            _gridOrigin.Y = xLoadData.Item("GridOriginY", _gridOrigin.Y);
            _spacingX = xLoadData.Item("SpacingX", _spacingX);
            _spacingY = xLoadData.Item("SpacingY", _spacingY);
            _numPointsX = xLoadData.Item("NumPointsX", _numPointsX);
            _numPointsY = xLoadData.Item("NumPointsY", _numPointsY);
            _length = xLoadData.Item("Length", _length);
            _pressure = xLoadData.Item("Pressure", _pressure);
            _diameter = xLoadData.Item("Diameter", _diameter);
            _useStageFactors = xLoadData.Item("UseStageFactors", _useStageFactors);
            _equivalentPermeability = xLoadData.Item("EquivalentPermeability", _equivalentPermeability);
            _equivalentPermeabilityEnabled = xLoadData.Item("EquivalentPermeabilityEnabled", _equivalentPermeabilityEnabled);
            _isReliefWell = xLoadData.Item("IsReliefWell", _isReliefWell);
            _PressureType = xLoadData.Item("PressureType", _PressureType);
            _totalHead = xLoadData.Item("TotalHead", _totalHead);
            // Existing factors are cleared first; if the file has no WickDrainStageFactors
            // element, the dictionary is left empty.
            StageFactors.Clear();
            int wdStageFactorsCount = xLoadData.Item("WickDrainStageFactorsCount", 0);
            var xStageFactors = xLoadData.ObjectElement("WickDrainStageFactors");
            if (xStageFactors != null)
            {
                foreach (var xSf in xStageFactors.ObjectElements())
                {
                    var sf = new WickDrainStageFactors();
                    sf.fromXML(xSf, xDoc);
                    // Each factor is stored under the stage it resolved in its own fromXML, so the
                    // stage lookup data in xDoc must already be filled in.
                    StageFactors.Add(sf.Stage, sf);
                }
            }
        }
    }
}
