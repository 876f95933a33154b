/*
 * Holds a named support function as a list of Distance and Capacity points, with a UUID. A new
 * instance gets a fresh GUID and five zero-valued points. The copy constructor then overwrites
 * those from another instance, and the copied points are separate clones. For XML, a count and a
 * "DataPoints" element with one child per point are written. Reading rebuilds the list from those
 * children. Unit conversion is passed on to every point.
 */
using LORRAVIA.Unit;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA.UserDefSupport
{
    [Serializable]
    public class UserDefinedSupport : FunctionData, IXMLConvertible, IImportableProperty, IUnitConvertable
    {
        private DelayedObservableCollection<UserDefSupportPoints> _dataPoints;

        private List<String> _allowedEntries;

        public UserDefinedSupport()
        {
            this.UUID = Guid.NewGuid().ToString();
            this.restoreDefault();
        }

        /// <summary>
        /// Calls the default constructor first, so a UUID and five default points exist before
        /// copyProperties replaces them with the other instance's values.
        /// </summary>
        public UserDefinedSupport(UserDefinedSupport other) : this()
        {
            this.copyProperties(other);
        }

        public DelayedObservableCollection<UserDefSupportPoints> DataPoints
        {
            get
            {
                return this._dataPoints;
            }
            set
            {
                _dataPoints = value;
                RaisePropertyChanged("DataPoints");
            }
        }

        /// <summary>
        /// The getter clears the list and refills it with the two display names used by
        /// UserDefSupportPoints on every read. Any list given to the setter is therefore replaced
        /// in place by those two entries on the next read.
        /// </summary>
        public List<String> AllowedEntries
        {
            get
            {
                this._allowedEntries.Clear();
                this._allowedEntries.Add("udsp : Distance (%u) : %length");
                this._allowedEntries.Add("udsp : Capacity (%u) : %force");

                return this._allowedEntries;
            }

            set
            {
                this._allowedEntries = value;
            }
        }
        public string DisplayNameOfType { get => "User Defined Support Function"; }

        public override FunctionData clone()
        {
            return new UserDefinedSupport(this);
        }

        /// <summary>
        /// Does nothing unless the argument is a UserDefinedSupport. When it is, the point list is
        /// refilled in place with clones, so the two objects do not share point instances.
        /// </summary>
        public override void copyProperties(FunctionData to_copy)
        {
            if(to_copy is UserDefinedSupport o)
            {
                this.UUID = to_copy.UUID;
                this.Name = to_copy.Name;
                this.DataPoints.ClearAndAddRange(o.DataPoints.Select((point) =>
                {
                    return point.clone();
                }));
            }
        }

        public void restoreDefault()
        {

            // Assigns the field and not the property, so no DataPoints change notification is
            // raised. Any existing collection is dropped and not cleared.
            this._dataPoints = new DelayedObservableCollection<UserDefSupportPoints>();
            for (var i = 0; i < 5; i++)
            {
                this._dataPoints.Add(new UserDefSupportPoints());
            }

            this._allowedEntries = new List<string>();

         }

        public void fromXML(XObjectElement xFunctionDefinitions, XDocumentWithMetadata xDoc)
        {
            // A missing UUID gets a new GUID and not the current one.
            this.UUID = xFunctionDefinitions.Item("UUID", Guid.NewGuid().ToString());
            this.Name = xFunctionDefinitions.Item("Name", this.Name);
            // Starts from an empty list, so XML with no point children produces zero points
            // instead of the five defaults.
            this._dataPoints = new DelayedObservableCollection<UserDefSupportPoints>();
            int num_points = xFunctionDefinitions.Item("DataPointsCount", 0);
            int cur_point_num = 0;
            var data_points = xFunctionDefinitions.ObjectElement("DataPoints");
            // The loop runs only when the lookup returns an element other than the parent itself.
            if (!data_points.Equals(xFunctionDefinitions))
            {
                foreach (var one_function_element in data_points.ObjectElements())
                {
                    UserDefSupportPoints new_point = new UserDefSupportPoints();
                    new_point.fromXML(one_function_element, xDoc);
                    this._dataPoints.Add(new_point);
                    ++cur_point_num;
                }
            }
            
        }

        public XObjectElement toXML(XObjectElement xFunctionDefinitions, XDocumentWithMetadata xDoc)
        {
            xFunctionDefinitions.Item("UUID", this.UUID);
            xFunctionDefinitions.Item("Name", this.Name);
            // The count is written next to the points and matches the number of one_data_point
            // children added below.
            xFunctionDefinitions.Add(new XObjectElement("DataPointsCount", typeof(int),this.DataPoints.Count));

            XObjectElement data_points = new XObjectElement("DataPoints", typeof(System.Collections.ObjectModel.ObservableCollection<UserDefSupportPoints>));
            foreach (var one_point in this.DataPoints)
            {
                var one_function_element = one_point.toXML(new XObjectElement("one_data_point", one_point.GetType()), xDoc);
                data_points.Add(one_function_element);
            }
            xFunctionDefinitions.Add(data_points);
            return xFunctionDefinitions;
        }

        /// <summary>
        /// Works on the current collection, so every point is converted once per call.
        /// </summary>
        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            foreach (var one_point in this._dataPoints)
            {
                one_point.ConvertToUnit(oldUnit, newUnit);
            }
        }

    }
}
