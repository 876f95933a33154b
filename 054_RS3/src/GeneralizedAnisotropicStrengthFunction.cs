/*
 * Defines a named, UUID-identified function that holds a base material ID and name, an orientation
 * convention and an editable collection of anisotropic data points bound to block model function
 * data. Every instance starts through restoreDefault with one point and the dip/dip-direction
 * convention, and copies rebuild each point against the copy's own block model data.
 * AllowedEntries rebuilds the list of editable point columns from the convention each time it is
 * read. toXML and fromXML write and read the name, IDs, points and convention, and ConvertToUnit
 * passes a unit change on to every point.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LORRAVIA;
using BlockModel;

namespace RS3
{
    public class GeneralizedAnisotropicStrengthFunction : FunctionData, IXMLConvertible, IImportableProperty
    {
        /// <summary>
        /// Block model data handed to each point this function creates, loads or clones.
        /// </summary>
        private BlockModelFunctionData _bmFuncData;
        /// <summary>
        /// Gives the new function a fresh GUID string as its UUID.
        /// </summary>
        public GeneralizedAnisotropicStrengthFunction(BlockModelFunctionData bmFuncData) : this(Guid.NewGuid().ToString(), bmFuncData)
        {

        }
        private string _baseMaterialID = "";
        private string _baseMaterialName = "";
        private eAnisotropyDefinition _anisotropyDefinition;
        private DelayedObservableCollection<GeneralizedAnisotropicPoint> _dataPoints;
        private List<string> _allowedEntries;
        public GeneralizedAnisotropicStrengthFunction(string UID, BlockModelFunctionData bmFuncData) : base()
        {
            UUID = UID;
            _bmFuncData = bmFuncData;
            // Seeds one default point and the dip/dip-direction convention, so a new function
            // starts with one point.
            restoreDefault(_bmFuncData);
        }

        /// <summary>
        /// Starts as a fresh function with a new GUID and one default point, then copyProperties
        /// overwrites the UUID, name and points from other, so the copy ends with the source's
        /// UUID.
        /// </summary>
        public GeneralizedAnisotropicStrengthFunction(GeneralizedAnisotropicStrengthFunction other, BlockModelFunctionData bmFuncData) :
            this(bmFuncData)
        {
            copyProperties(other);
        }

        public string BaseMaterialID
        {
            get { return _baseMaterialID; }
            set
            {
                if (_baseMaterialID != value)
                {
                    _baseMaterialID = value;
                    RaisePropertyChanged("BaseMaterialID");
                }
            }
        }

        public string BaseMaterialName
        {
            get { return _baseMaterialName; }
            set
            {
                if (_baseMaterialName != value)
                {
                    _baseMaterialName = value;
                    RaisePropertyChanged("BaseMaterialName");
                }
            }
        }
        public eAnisotropyDefinition anisotropyDefinition
        {
            get { return _anisotropyDefinition; }
            set
            {
                if (_anisotropyDefinition != value)
                {
                    _anisotropyDefinition = value;
                    RaisePropertyChanged("anisotropyDefinition");
                }
            }
        }
        public DelayedObservableCollection<GeneralizedAnisotropicPoint> DataPoints
        {
            get { return _dataPoints; }
            set
            {
                // No equality check, so every assignment raises the DataPoints change event.
                _dataPoints = value;
                RaisePropertyChanged("DataPoints");
            }
        }
        public List<string> AllowedEntries
        {
            get
            {
                // Clears and refills the same list instance on each read, so a list returned
                // earlier changes with the next read. With DIP_DIPDIR the result holds the display
                // names of Dip, DipDir, A1 and B1; any other definition gives Orientation, A1 and
                // B1.
                _allowedEntries.Clear();
                if (anisotropyDefinition == eAnisotropyDefinition.DIP_DIPDIR)
                {
                    _allowedEntries.AddDisplayNameToList(typeof(GeneralizedAnisotropicPoint), "Dip");
                    _allowedEntries.AddDisplayNameToList(typeof(GeneralizedAnisotropicPoint), "DipDir");
                }
                else
                {
                    _allowedEntries.AddDisplayNameToList(typeof(GeneralizedAnisotropicPoint), "Orientation");
                }
                _allowedEntries.AddDisplayNameToList(typeof(GeneralizedAnisotropicPoint), "A1");
                _allowedEntries.AddDisplayNameToList(typeof(GeneralizedAnisotropicPoint), "B1");
                return _allowedEntries;
            }
            set
            {
                _allowedEntries = value;
            }
        }

        public string DisplayNameOfType => "Generalized Anisotropic Function";

        public override FunctionData clone()
        {
            // The clone is built with this function's block model data and keeps this function's
            // UUID.
            return new GeneralizedAnisotropicStrengthFunction(this, _bmFuncData);
        }

        public override void copyProperties(FunctionData to_copy)
        {
            // Any other FunctionData type is ignored and leaves this object unchanged.
            if (to_copy is GeneralizedAnisotropicStrengthFunction other)
            {
                UUID = other.UUID;
                Name = other.Name;

                this.BaseMaterialID = other.BaseMaterialID;
                this.BaseMaterialName = other.BaseMaterialName;
                this.anisotropyDefinition = other.anisotropyDefinition;
                // Only RS3GeneralizedAnisotropicPoint entries are kept, each cloned against this
                // function's block model data; the existing collection is cleared and refilled
                // rather than replaced, so DataPoints stays the same object.
                this.DataPoints.ClearAndAddRange(other.DataPoints
                    .Where(p => p is RS3GeneralizedAnisotropicPoint)
                    .Select((p) => (p as RS3GeneralizedAnisotropicPoint).cloneData(_bmFuncData)));
            }
        }
        public void restoreDefault(BlockModelFunctionData bmFuncData)
        {
            // Fields are set directly, so no change events fire; AllowedEntries gets an empty list
            // that its getter fills.
            _dataPoints = new DelayedObservableCollection<GeneralizedAnisotropicPoint>();
            _anisotropyDefinition = eAnisotropyDefinition.DIP_DIPDIR;
            _dataPoints.Add(new RS3GeneralizedAnisotropicPoint(bmFuncData));
            _allowedEntries = new List<string>();
        }

        public void fromXML(XObjectElement xFunctionDefinitions, XDocumentWithMetadata xDoc)
        {
            // A missing UUID item yields a new GUID rather than keeping the current one.
            base.UUID = xFunctionDefinitions.Item("UUID", Guid.NewGuid().ToString());
            Name = xFunctionDefinitions.Item("Name", Name);
            BaseMaterialID = xFunctionDefinitions.Item("BaseMaterialID", BaseMaterialID);
            BaseMaterialName = xFunctionDefinitions.Item("BaseMaterialName", BaseMaterialName);
            // Existing points are discarded; each child under DataPoints becomes a new point bound
            // to this function's block model data.
            _dataPoints = new DelayedObservableCollection<GeneralizedAnisotropicPoint>();
            int dataPointCount = xFunctionDefinitions.Item("DataPointsCount", 0);
            int i = 0;
            var dataPointElement = xFunctionDefinitions.ObjectElement("DataPoints");
            // Children are read only when a DataPoints element is found and it is not the function
            // element itself.
            if (dataPointElement != null && !dataPointElement.Equals(xFunctionDefinitions))
            {
                foreach (XObjectElement xPoint in dataPointElement.ObjectElements())
                {
                    var p = new RS3GeneralizedAnisotropicPoint(this._bmFuncData);
                    p.fromXML(xPoint, xDoc);
                    this._dataPoints.Add(p);
                    ++i;
                }
            }

            // The convention is stored as a file label; when absent, the current value's label is
            // used, so the convention stays unchanged.
            string anisotropyDefinition_str = xFunctionDefinitions.Item("anisotropyDefinition", EnumViewConverter.GetEnumFileLabel(_anisotropyDefinition));
            this._anisotropyDefinition = ((eAnisotropyDefinition)EnumViewConverter.GetEnumValueFromFileLabel(typeof(eAnisotropyDefinition), anisotropyDefinition_str));
        }

        public XObjectElement toXML(XObjectElement xFunctionDefinitions, XDocumentWithMetadata xDoc)
        {
            xFunctionDefinitions.Item("UUID", UUID);
            xFunctionDefinitions.Item("Name", Name);
            xFunctionDefinitions.Item("BaseMaterialID", BaseMaterialID);
            xFunctionDefinitions.Item("BaseMaterialName", BaseMaterialName);

            // The point count is written ahead of the points as DataPointsCount.
            xFunctionDefinitions.Add(new XObjectElement("DataPointsCount", typeof(int), DataPoints.Count));
            var dataPointElement = new XObjectElement("DataPoints", typeof(ObservableCollection<RS3GeneralizedAnisotropicPoint>), null);
            foreach (RS3GeneralizedAnisotropicPoint p in DataPoints)
            {
                // Each point is written as its own one_data_point element tagged with its runtime
                // type.
                dataPointElement.Add(p.toXML(new XObjectElement("one_data_point", p.GetType()), xDoc));
            }
            xFunctionDefinitions.Add(dataPointElement);
            xFunctionDefinitions.Item("anisotropyDefinition", EnumViewConverter.GetEnumFileLabel(_anisotropyDefinition));
            return xFunctionDefinitions;
        }

        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Each point converts its own values; this function holds no unit-dependent values
            // itself.
            foreach (var dataPoint in _dataPoints)
            {
                dataPoint.ConvertToUnit(oldUnit, newUnit);
            }
        }
    }
}
