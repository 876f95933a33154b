/*
 * Defines a named shear/normal strength function made of tensile settings, a dilation ratio and an
 * ordered list of shear/normal points. restoreDefault sets the scalars and seeds five points,
 * while copyProperties and clone copy the scalars and deep-copy the points. fromXML and toXML
 * round-trip the same keys, with the points nested under a DataPoints element. ConvertToUnit
 * rescales the pressure values, buildTree picks which settings to show from IsPlastic and
 * AutoCalcTensile, and each scalar setter raises a change notification only when its value really
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EntityOperators;
using LORRAVIA;

namespace RS3
{
    public class RS3ShearNormalStrengthFunction : FunctionData, IXMLConvertible, IRFCProperty, IImportableProperty
    {
        /// <summary>
        /// Backing list of points; fromXML assigns it directly, bypassing the DataPoints setter and
        /// its notification.
        /// </summary>
        protected DelayedObservableCollection<RS3ShearNormalPoints> _dataPoints;

        /// <summary>
        /// Makes a fresh GUID string the UUID and passes it to the string constructor, which
        /// applies the defaults.
        /// </summary>
        public RS3ShearNormalStrengthFunction() : this(Guid.NewGuid().ToString())
        {
            restoreDefault();
        }

        public RS3ShearNormalStrengthFunction(string uuid)
        {
            UUID = uuid;
            restoreDefault();
        }

        /// <summary>
        /// The new object starts with its own UUID and defaults, then copyProperties overwrites
        /// them, including the UUID, so the copy carries the source's identity.
        /// </summary>
        public RS3ShearNormalStrengthFunction(RS3ShearNormalStrengthFunction other) : this()
        {
            copyProperties(other);
        }

        /// <summary>
        /// The result keeps this function's UUID and holds cloned points, not the same point
        /// objects.
        /// </summary>
        public override FunctionData clone()
        {
            return new RS3ShearNormalStrengthFunction(this);
        }

        
        public override void copyProperties(FunctionData to_copy)
        {
            // Any other FunctionData type is ignored, leaving this object unchanged.
            if (to_copy is RS3ShearNormalStrengthFunction fd)
            {
                this.UUID = to_copy.UUID;
                this.Name = to_copy.Name;
                this.IsPlastic = fd.IsPlastic;
                this.AutoCalcTensile = fd.AutoCalcTensile;
                this.PeakTensile = fd.PeakTensile;
                this.ResidualTensile = fd.ResidualTensile;
                this.DilationRatiio = fd.DilationRatiio;
                // Refills the existing collection instance with clones, so edits to the copy's
                // points never reach the source, and the DataPoints setter is not invoked.
                this.DataPoints.ClearAndAddRange(fd.DataPoints.Select(point => point.clone()));
            }

        }


        private List<string> _allowedEntries;
        public List<string> AllowedEntries
        {
            get
            {
                // Filled lazily on the first read while empty, in the order Normal, Shear,
                // ResidualShear; later reads return the same cached list until restoreDefault
                // replaces it with an empty one.
                if (!_allowedEntries.Any())
                {
                    new RS3ShearNormalPoints();
                    _allowedEntries.Clear();
                    _allowedEntries.AddDisplayNameToList(typeof(RS3ShearNormalPoints), "Normal");
                    _allowedEntries.AddDisplayNameToList(typeof(RS3ShearNormalPoints), "Shear");
                    _allowedEntries.AddDisplayNameToList(typeof(RS3ShearNormalPoints), "ResidualShear");
                }
                return _allowedEntries;
            }
            set => _allowedEntries = value;
        }

        public DelayedObservableCollection<RS3ShearNormalPoints> DataPoints
        {
            get => _dataPoints;
            // Raises the notification on every assignment, even when the same collection is
            // assigned again.
            set
            {
                _dataPoints = value;
                RaisePropertyChanged("DataPoints");
            }
        }

        private bool _isPlastic;
        /// <summary>
        /// True for plastic, False for elastic
        /// </summary>
        [DisplayProperty("Material Type", "IsPlastic")]
        [ComboProperty(typeof(eIsPlasticMaterial))]
        [ResettingProperty]
        public virtual bool IsPlastic
        {
            get => _isPlastic;
            set
            {
                // Equal values return early, so no notification fires; otherwise the old and new
                // values travel with the change.
                if (_isPlastic != value)
                {
                    var old = _isPlastic;
                    _isPlastic = value;
                    RaisePropertyChanged("IsPlastic", old, value);
                }
            }
        }

        private bool _autoCalcTensile;
        [DisplayProperty("Auto-Calculate Tensile Strength", "AutoCalcTensile")]
        [ResettingProperty]
        public virtual bool AutoCalcTensile
        {
            get => _autoCalcTensile;
            set
            {
                if (_autoCalcTensile != value)
                {
                    var old = _autoCalcTensile;
                    _autoCalcTensile = value;
                    RaisePropertyChanged("AutoCalcTensile", old, value);
                }
            }
        }

        private double _peakTensile;
        /// <summary>
        /// The range in the attribute is not checked by this setter; any double is stored.
        /// </summary>
        [DisplayProperty("Peak Tensile Strength", "[0,inf)", Unit.UnitType.PRESSURE, "PeakTensile")]
        public double PeakTensile
        {
            get => _peakTensile;
            set
            {
                if (_peakTensile != value)
                {
                    var old = _peakTensile;
                    _peakTensile = value;
                    RaisePropertyChanged("PeakTensile", old, value);
                }
            }
        }

        private double _residualTensile;
        [DisplayProperty("Residual Tensile Strength", "[0,inf)", Unit.UnitType.PRESSURE, "ResidualTensile")]
        public double ResidualTensile
        {
            get => _residualTensile;
            set
            {
                if (_residualTensile != value)
                {
                    var old = _residualTensile;
                    _residualTensile = value;
                    RaisePropertyChanged("ResidualTensile", old, value);
                }
            }
        }

        private double _dilationRatio;
        /// <summary>
        /// The same spelling is used as the XML key and the notification name, so the property,
        /// toXML and fromXML must stay consistent.
        /// </summary>
        [DisplayProperty("Dilation Ratio", "[0,1]", Unit.UnitType.UNITLESS, "DilationRatiio")]
        public double DilationRatiio
        {
            get => _dilationRatio;
            set
            {
                if (_dilationRatio != value)
                {
                    var old = _dilationRatio;
                    _dilationRatio = value;
                    RaisePropertyChanged("DilationRatiio", old, value);
                }
            }
        }

        public void restoreDefault()
        {
            IsPlastic = false;
            AutoCalcTensile = false;
            PeakTensile = 1.0;
            ResidualTensile = 1.0;
            DilationRatiio = 1.0;

            // Five points come from CreateInstances and replace any earlier collection through the
            // setter, which raises its notification.
            DataPoints = new DelayedObservableCollection<RS3ShearNormalPoints>(IEnumerableExtension.CreateInstances<RS3ShearNormalPoints>(5));
            // An empty list makes AllowedEntries rebuild itself on its next read.
            _allowedEntries = new List<string>();
        }

        public void fromXML(XObjectElement xFunctionDefinitions, XDocumentWithMetadata xDoc)
        {
            // A newly generated GUID string is passed with the UUID key, where the other keys pass
            // the current value.
            this.UUID = xFunctionDefinitions.Item("UUID", Guid.NewGuid().ToString());
            this.Name = xFunctionDefinitions.Item("Name", this.Name);
            this.IsPlastic = xFunctionDefinitions.Item("IsPlastic", this.IsPlastic);
            this.AutoCalcTensile = xFunctionDefinitions.Item("AutoCalcTensile", this.AutoCalcTensile);
            this.PeakTensile = xFunctionDefinitions.Item("PeakTensile", this.PeakTensile);
            this.ResidualTensile = xFunctionDefinitions.Item("ResidualTensile", this.ResidualTensile);
            this.DilationRatiio = xFunctionDefinitions.Item("DilationRatiio", this.DilationRatiio);

            // Previous points are discarded; if no point elements are found, the function ends
            // with an empty list, not the five defaults.
            _dataPoints = new DelayedObservableCollection<RS3ShearNormalPoints>();
            var count = xFunctionDefinitions.Item("DataPointsCount", 0);
            var i = 0;
            var dataPointElement = xFunctionDefinitions.ObjectElement("DataPoints");
            // Points are read only when the DataPoints lookup returns an element other than the
            // parent itself.
            if (!dataPointElement.Equals(xFunctionDefinitions))
            {
                // Each child element becomes one point, in document order, so the order written by
                // toXML is kept.
                foreach (var innerElement in dataPointElement.ObjectElements())
                {
                    var cPoint = new RS3ShearNormalPoints();
                    cPoint.fromXML(innerElement, xDoc);
                    _dataPoints.Add(cPoint);
                    i++;
                }
            }
        }

        public XObjectElement toXML(XObjectElement xFunctionDefinitions, XDocumentWithMetadata xDoc)
        {
            xFunctionDefinitions.Item("UUID", UUID);
            xFunctionDefinitions.Item("Name", Name);
            xFunctionDefinitions.Item("IsPlastic", IsPlastic);
            xFunctionDefinitions.Item("AutoCalcTensile", AutoCalcTensile);
            xFunctionDefinitions.Item("PeakTensile", PeakTensile);
            xFunctionDefinitions.Item("ResidualTensile", ResidualTensile);
            xFunctionDefinitions.Item("DilationRatiio", DilationRatiio);

            xFunctionDefinitions.Add(new XObjectElement("DataPointsCount", typeof(int), DataPoints.Count));
            var dataPointElement =
                new XObjectElement("DataPoints", typeof(System.Collections.ObjectModel.ObservableCollection<RS3ShearNormalPoints>));
            foreach (var cPoint in DataPoints)
            {
                // Each point is written into its own one_data_point child, in list order, which
                // fromXML reads back element by element.
                dataPointElement.Add(cPoint.toXML(new XObjectElement("one_data_point", cPoint.GetType()), xDoc));
            }
            xFunctionDefinitions.Add(dataPointElement);

            return xFunctionDefinitions;
        }

        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Only the tensile strengths and the points are pressures; DilationRatiio is unitless
            // and left as it is.
            PeakTensile = Units.SpecialConversions(PeakTensile, oldUnit, newUnit, Unit.UnitType.PRESSURE);
            ResidualTensile = Units.SpecialConversions(ResidualTensile, oldUnit, newUnit, Unit.UnitType.PRESSURE);

            foreach (var dataPoint in _dataPoints)
            {
                dataPoint.ConvertToUnit(oldUnit, newUnit);
            }
        }

        public RFCPropertyTree buildTree(IStagedProject proj)
        {
            var rs2Proj = proj as RS3Project;

            RFCPropertyTree tree = new RFCPropertyTree(this);

            // For any project that is not an RS3Project, the tree has no nodes under its root.
            if (rs2Proj != null)
            {
                tree.AddNodeToRoot("IsPlastic");
                tree.AddNodeToRoot("AutoCalcTensile");
                // Elastic shows PeakTensile only without auto-calculation; plastic adds
                // ResidualTensile under the same condition and always shows DilationRatiio. For
                // example, plastic with auto-calculation on shows IsPlastic, AutoCalcTensile and
                // DilationRatiio.
                if (!IsPlastic)
                {

                    if (!AutoCalcTensile)
                    {
                        tree.AddNodeToRoot("PeakTensile");
                    }
                }
                else
                {
                    if (!AutoCalcTensile)
                    {
                        tree.AddNodeToRoot("PeakTensile");
                        tree.AddNodeToRoot("ResidualTensile");
                    }
                    tree.AddNodeToRoot("DilationRatiio");
                }

            }

            return tree;
        }

        public string DisplayNameOfType => "Shear/Normal Function";
    }
}
