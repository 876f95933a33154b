/*
 * Holds a named table of shear/normal points, identified by a UUID, that serves as a function in
 * the project library. Construction creates five default points. The copy constructor first draws
 * a new GUID, then copyProperties overwrites it with the source's UUID, so clone keeps the
 * identity that ShearNormalStrength matches on. XML stores the UUID, the name, a point count and
 * one child element per point; loading rebuilds the points by walking those children. Unit
 * conversion is handed to each point in turn.
 */
using EntityOperators;
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Slide3
{
    public class ShearNormalStrengthFunction : FunctionData, IXMLConvertible, IImportableProperty, IUnitConvertable
    {
        DelayedObservableCollection<ShearNormalPoints> _dataPoints;
        List<string> _allowedEntries;
        public ShearNormalStrengthFunction() : this(Guid.NewGuid().ToString())
        {
        }

        public ShearNormalStrengthFunction(string uuid)
        {
            this.UUID = uuid;
            restoreDefault();
        }

        /// <summary>
        /// this() draws a throwaway GUID; copyProperties then replaces it with other.UUID.
        /// </summary>
        public ShearNormalStrengthFunction(ShearNormalStrengthFunction other) : this()
        {
            copyProperties(other);
        }

        public DelayedObservableCollection<ShearNormalPoints> DataPoints
        {
            get => this._dataPoints;
            set
            {
                if (this._dataPoints != value)
                {
                    this._dataPoints = value;
                    RaisePropertyChanged("DataPoints");
                }
            }
        }

        public List<string> AllowedEntries
        {
            get
            {
                // Rebuilt on every read into the same list instance, so any reference handed out
                // earlier changes too. A list assigned through the setter is cleared on the next
                // read.
                _allowedEntries.Clear();
                _allowedEntries.AddDisplayNameToList(typeof(ShearNormalPoints), "Normal");
                _allowedEntries.AddDisplayNameToList(typeof(ShearNormalPoints), "Shear");
                return _allowedEntries;
            }
            set => _allowedEntries = value;
        }

        public string DisplayNameOfType => "Shear/Normal Function";
        public override FunctionData clone() => new ShearNormalStrengthFunction(this);

        public override void copyProperties(FunctionData to_copy)
        {
            // Any other FunctionData type is ignored, leaving this function unchanged.
            if (to_copy is ShearNormalStrengthFunction ssfdata)
            {
                this.UUID = to_copy.UUID;
                this.Name = to_copy.Name;
                // Points are copied through each point's clone(), so the two functions do not
                // share point objects.
                this.DataPoints.ClearAndAddRange(ssfdata.DataPoints.Select(point => point.clone()));
            }
        }

        public void restoreDefault()
        {
            // Five default points. The field is set directly, bypassing the DataPoints setter and
            // its notification.
            this._dataPoints = new DelayedObservableCollection<ShearNormalPoints>(IEnumerableExtension.CreateInstances<ShearNormalPoints>(5));

            this._allowedEntries = new List<string>();
        }

        public void fromXML(XObjectElement xFunctionDefinitions, XDocumentWithMetadata xDoc)
        {
            // A file without a UUID gets a new GUID, so it cannot match any existing
            // SelectedFunctionID.
            this.UUID = xFunctionDefinitions.Item("UUID", Guid.NewGuid().ToString());
            this.Name = xFunctionDefinitions.Item("Name", this.Name);

            // Earlier points are discarded, and the new collection is assigned without raising
            // DataPoints change notifications.
            this._dataPoints = new DelayedObservableCollection<ShearNormalPoints>();
            int count = xFunctionDefinitions.Item("DataPointsCount", 0);
            int counter = 0;

            XObjectElement dataPointsElement = xFunctionDefinitions.ObjectElement("DataPoints");
            // If ObjectElement returns the parent itself, there is no DataPoints child, and the
            // function is left with no points rather than the five defaults.
            if (!dataPointsElement.Equals(xFunctionDefinitions)) //backwards compatibility
            {
                foreach (XObjectElement xData in dataPointsElement.ObjectElements())
                {
                    ShearNormalPoints p = new ShearNormalPoints();
                    p.fromXML(xData, xDoc);
                    this._dataPoints.Add(p);
                    counter++;
                }
            }
        }

        public XObjectElement toXML(XObjectElement xFunctionDefinitions, XDocumentWithMetadata xDoc)
        {
            xFunctionDefinitions.Item("UUID", this.UUID);
            xFunctionDefinitions.Item("Name", this.Name);
            // The point count is written ahead of the points. Loading relies on the child elements
            // rather than this count.
            xFunctionDefinitions.Add(new XObjectElement("DataPointsCount", typeof(int), this.DataPoints.Count));

            XObjectElement xData = new XObjectElement("DataPoints", typeof(System.Collections.ObjectModel.ObservableCollection<ShearNormalPoints>));
            foreach (ShearNormalPoints p in this.DataPoints)
            {
                // Each point is written as a "one_data_point" element tagged with its runtime
                // type.
                xData.Add(p.toXML(new XObjectElement("one_data_point", p.GetType()), xDoc));
            }
            xFunctionDefinitions.Add(xData);

            return xFunctionDefinitions;
        }

        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Only the points are converted; the name and UUID are unaffected.
            foreach (ShearNormalPoints data in this._dataPoints)
            {
                data.ConvertToUnit(oldUnit, newUnit);
            }
        }
    }
}
