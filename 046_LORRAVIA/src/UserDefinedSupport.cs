/*
 * Represents a user-defined support function as a named list of UserDefSupportPoints identified by
 * a UUID. Construction assigns a fresh UUID and five zero-valued points. The copy constructor then
 * replaces the UUID, name and points with the source's through copyProperties. fromXML and toXML
 * round-trip the points as child elements under DataPoints, and ConvertToUnit passes unit changes
 * to every point.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class UserDefinedSupport : FunctionData, IXMLConvertible, IImportableProperty, IUnitConvertable
    {
        private DelayedObservableCollection<UserDefSupportPoints> _dataPoints;
        private List<string> _allowedEntries;

        public UserDefinedSupport()
        {
            UUID = Guid.NewGuid().ToString();
            restoreDefault();
        }

        public UserDefinedSupport(UserDefinedSupport other) : this()
        {
            copyProperties(other);
        }
        
        /// <summary>
        /// Assigning a new collection raises PropertyChanged, but restoreDefault and fromXML write
        /// the field directly and raise nothing.
        /// </summary>
        public DelayedObservableCollection<UserDefSupportPoints> DataPoints
        {
            get => _dataPoints;
            set
            {
                _dataPoints = value;
                RaisePropertyChanged("DataPoints");
            }
        }

        /// <summary>
        /// The getter refills the list with the two display-name strings of UserDefSupportPoints on
        /// every read, so anything placed through the setter or into the returned list is replaced
        /// the next time it is read.
        /// </summary>
        public List<string> AllowedEntries
        {
            get
            {
                _allowedEntries.Clear();
                _allowedEntries.Add("udsp : Distance (%u) : %length");
                _allowedEntries.Add("udsp : Capacity (%u) : %force");
                return _allowedEntries;
            }
            set => _allowedEntries = value;
        }

        public string DisplayNameOfType
        {
            get
            {
                return ("User Defined Support Function");
            }
        }

        public override FunctionData clone()
        {
            return new UserDefinedSupport(this);
        }

        /// <summary>
        /// Only a UserDefinedSupport source is copied, and any other FunctionData leaves this
        /// object unchanged. Points are cloned into the existing collection, so the two objects end
        /// up with separate point instances.
        /// </summary>
        public override void copyProperties(FunctionData to_copy)
        {
            if (to_copy is UserDefinedSupport defined)
            {
                UUID = to_copy.UUID;
                Name = to_copy.Name;
                DataPoints.ClearAndAddRange(defined.DataPoints.Select(point => point.clone()));
            }
        }

        public void restoreDefault()
        {
            _dataPoints = new DelayedObservableCollection<UserDefSupportPoints>();
            for (int i = 0; i < 5; ++i)
            {
                _dataPoints.Add(new UserDefSupportPoints());
            }
            _allowedEntries = new List<string>();
        }

        /// <summary>
        /// Declared with new, so it hides the base method and a call through a FunctionData
        /// reference runs the base version instead. A missing UUID is replaced with a fresh one,
        /// and the existing points are replaced by those read from the DataPoints children.
        /// </summary>
        public new void fromXML(XObjectElement xFunctionDefinitions, XDocumentWithMetadata xDoc)
        {
            UUID = xFunctionDefinitions.Item("UUID", Guid.NewGuid().ToString());
            Name = xFunctionDefinitions.Item("Name", Name);
            _dataPoints = new DelayedObservableCollection<UserDefSupportPoints>();
            int count = xFunctionDefinitions.Item("DataPointsCount", 0);
            int actual_count = 0;

            XObjectElement un_points = xFunctionDefinitions.ObjectElement("DataPoints");
            // Points are read only when the element returned for DataPoints is not the parent
            // element itself.
            if (!un_points.Equals(xFunctionDefinitions))
            {
                foreach (var un_point in un_points.ObjectElements())
                {
                    UserDefSupportPoints point = new UserDefSupportPoints();
                    point.fromXML(un_point, xDoc);
                    _dataPoints.Add(point);
                    ++actual_count;
                }
            }
        }

        /// <summary>
        /// Also hides the base method; it writes the point count, then one one_data_point child per
        /// point inside a DataPoints element.
        /// </summary>
        public new XObjectElement toXML(XObjectElement xFunctionDefinitions, XDocumentWithMetadata xDoc)
        {
            xFunctionDefinitions.Item("UUID", UUID);
            xFunctionDefinitions.Item("Name", Name);
            xFunctionDefinitions.Add(new XObjectElement("DataPointsCount", typeof(int), DataPoints.Count));
            XObjectElement data_points = new XObjectElement("DataPoints", typeof(System.Collections.ObjectModel.ObservableCollection<UserDefSupportPoints>));
            foreach (var un_point in DataPoints)
            {
                data_points.Add(un_point.toXML(new XObjectElement("one_data_point", un_point.GetType()), xDoc));
            }
            xFunctionDefinitions.Add(data_points);
            return xFunctionDefinitions;
        }

        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            foreach (var un_point in _dataPoints)
            {
                un_point.ConvertToUnit(oldUnit, newUnit);
            }
        }
    }
}
