/*
 * Holds a named support function as a table of distance and capacity rows, identified by a UUID. A
 * new instance gets a fresh GUID and five zero rows. clone keeps the UUID and copies each row.
 * toXML writes the UUID, the name, a row count and a DataPoints element with one child per row,
 * and fromXML rebuilds the rows from that element's children. ConvertToUnit passes the unit change
 * to each row, and each row can also write itself as a CSV line.
 */
using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Slide3
{
    public class UserDefinedSupport : PropertyChangedRaiser, IXMLConvertible
    {
        private string _name;
        private DelayedObservableCollection<UserDefSupportPoints> _dataPoints;
        /// <summary>
        /// One list that AllowedEntries clears and refills on every get.
        /// </summary>
        private List<string> _allowedEntries;

        public UserDefinedSupport()
        {
            // The UUID is set before restoreDefault, which does not touch it.
            this.UUID = Guid.NewGuid().ToString();
            restoreDefault();
        }

        public string UUID { get; private set; }
        public string Name
        {
            get
            {
                // A null name is replaced with "User Defined" on first read, without a change
                // notification.
                if (_name == null) _name = "User Defined";
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    string oldValue = _name;
                    _name = value;
                    RaisePropertyChanged("Name", oldValue, value, null);
                }
            }
        }

        public DelayedObservableCollection<UserDefSupportPoints> DataPoints
        {
            get { return _dataPoints; }
            // The setter raises on every set, without old or new values.
            set { _dataPoints = value; RaisePropertyChanged("DataPoints"); }
        }

        public List<string> AllowedEntries
        {
            get
            {
                // Because the same list is refilled, any list a caller kept from an earlier get
                // holds the same two entries. The setter's value must not be null, or this Clear
                // throws. The entries match the DisplayName labels of UserDefSupportPoints.
                _allowedEntries.Clear();
                _allowedEntries.Add("udsp : Distance (%u) : %length");
                _allowedEntries.Add("udsp : Capacity (%u) : %force");
                return _allowedEntries;
            }
            set { _allowedEntries = value; }
        }

        public UserDefinedSupport clone()
        {
            UserDefinedSupport result = new UserDefinedSupport();
            // The constructor's new GUID is overwritten, so the clone keeps this UUID. Its five
            // default rows are then replaced by copies of this object's rows.
            result.UUID = this.UUID;
            // Read through the getter, so a null name arrives in the clone as "User Defined".
            result.Name = this.Name;
            result.DataPoints = new DelayedObservableCollection<UserDefSupportPoints>();
            foreach (UserDefSupportPoints v in this.DataPoints)
                result.DataPoints.Add(v.clone());
            return result;
        }

        public void restoreDefault()
        {
            _dataPoints = new DelayedObservableCollection<UserDefSupportPoints>();
            // Five zero rows make up the starting table.
            for (int i = 0; i < 5; i++)
                this._dataPoints.Add(new UserDefSupportPoints());
            _allowedEntries = new List<string>();
        }
        public void fromXML(XObjectElement xFunctionDefinitions, XDocumentWithMetadata xDoc)
        {
            // A file without a UUID gets a new GUID each time it is loaded.
            UUID = xFunctionDefinitions.Item("UUID", Guid.NewGuid().ToString());
            Name = xFunctionDefinitions.Item("Name", this.Name);
            // Written to the field directly, so no DataPoints notification fires. If no rows are
            // read, the table stays empty instead of holding the five defaults.
            _dataPoints = new DelayedObservableCollection<UserDefSupportPoints>();
            int pointsCount = xFunctionDefinitions.Item("DataPointsCount", 0);
            int count = 0;
            XObjectElement xPoints = xFunctionDefinitions.ObjectElement("DataPoints");
            // Rows are read only when the returned element is not the parent element itself.
            if (!(xPoints.Equals(xFunctionDefinitions)))
            {
                foreach (XObjectElement xOnePoint in xPoints.ObjectElements())
                {
                    UserDefSupportPoints onePoint = new UserDefSupportPoints();
                    onePoint.fromXML(xOnePoint, xDoc);
                    this._dataPoints.Add(onePoint);
                    count++;
                }
            }
        }

        public XObjectElement toXML(XObjectElement xFunctionDefinitions, XDocumentWithMetadata xDoc)
        {
            xFunctionDefinitions.Item("UUID", this.UUID);
            xFunctionDefinitions.Item("Name", this.Name);
            // The count goes in as its own Int32 element before the rows.
            xFunctionDefinitions.Add(new XObjectElement("DataPointsCount", typeof(Int32), this.DataPoints.Count));
            XObjectElement xPoints = new XObjectElement("DataPoints", typeof(ObservableCollection<UserDefSupportPoints>));
            foreach (UserDefSupportPoints onePoint in this.DataPoints)
                xPoints.Add(onePoint.toXML(new XObjectElement("one_data_point", onePoint.GetType()), xDoc));
            xFunctionDefinitions.Add(xPoints);
            return xFunctionDefinitions;
        }

        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Converts each row in place; the list itself is unchanged.
            foreach (UserDefSupportPoints onePoint in this._dataPoints)
            {
                onePoint.ConvertToUnit(oldUnit, newUnit);
            }
        }
    }

    public class UserDefSupportPoints : PropertyChangedRaiser, IXMLConvertible, IExportableClass
    {
        /// <summary>
        /// The same label string appears in UserDefinedSupport.AllowedEntries.
        /// </summary>
        [DisplayName("udsp : Distance (%u) : %length")]
        public double Distance { get; set; }
        [DisplayName("udsp : Capacity (%u) : %force")]
        public double Capacity { get; set; }

        public UserDefSupportPoints() { restoreDefault(); }

        public UserDefSupportPoints clone()
        {
            UserDefSupportPoints result = new UserDefSupportPoints();
            result.Distance = this.Distance;
            result.Capacity = this.Capacity;
            return result;
        }

        public void restoreDefault()
        {
            this.Distance = 0;
            this.Capacity = 0;
        }

        public void fromXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            this.Distance = xStageFactors.Item("Distance", this.Distance);
            this.Capacity = xStageFactors.Item("Capacity", this.Capacity);
        }

        public XObjectElement toXML(XObjectElement xStageFactors, XDocumentWithMetadata xDoc)
        {
            xStageFactors.Item("Distance", this.Distance);
            xStageFactors.Item("Capacity", this.Capacity);

            return xStageFactors;
        }

        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Distance is converted as VERY_SMALL_LENGTH and Capacity as PRESSURE.
            Distance = Units.SpecialConversions(Distance, oldUnit, newUnit, Unit.UnitType.VERY_SMALL_LENGTH, 3);
            Capacity = Units.SpecialConversions(Capacity, oldUnit, newUnit, Unit.UnitType.PRESSURE, 3);

        }

        public string GetExportFileName() { return "user_defined_support_function_file"; }
        public void WriteCSVString(StreamWriter sw)
        {
            // double.ToString uses the current culture, so the decimal separator depends on it;
            // for example 1.5 can come out as "1,5". The column order matches GetHeaders.
            sw.WriteLine(CSVFileExporter.PrepareCSVLine(new string[] { this.Distance.ToString(), this.Capacity.ToString() }));
        }
        /// <summary>
        /// Headers in the same order as the values written by WriteCSVString.
        /// </summary>
        public string GetHeaders() { return "Distance, Capacity"; }
    }
}
