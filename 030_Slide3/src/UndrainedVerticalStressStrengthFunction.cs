/*
 * Defines a named undrained/vertical stress function: UUID and Name from FunctionData plus an
 * observable list of UndrainedVerticalStressPoints rows. A new instance gets a fresh GUID unless
 * one is passed, and its rows are seeded through CreateInstances. The copy constructor and clone
 * keep the source's UUID and Name and deep-copy its rows. fromXML rebuilds the rows from child
 * elements, toXML writes them back with a count, and ConvertToUnit forwards a unit change to every
 * row.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EntityOperators;
using LORRAVIA;

#endregion

namespace Slide3
{
    public class UndrainedVerticalStressStrengthFunction : FunctionData,
                                                           IXMLConvertible,
                                                           IImportableProperty,
                                                           IUnitConvertable
    {
        private DelayedObservableCollection<UndrainedVerticalStressPoints> _dataPoints;

        /// <summary>
        /// Refilled on every read of AllowedEntries, so its contents only last until the next read.
        /// </summary>
        private List<string> _allowedEntries;

        public UndrainedVerticalStressStrengthFunction() : this(Guid.NewGuid().ToString())
        {
        }

        public UndrainedVerticalStressStrengthFunction(string uuid)
        {
            UUID = uuid;
            restoreDefault();
        }

        public UndrainedVerticalStressStrengthFunction(UndrainedVerticalStressStrengthFunction other)
            : this()
        {
            copyProperties(other);
        }

        public DelayedObservableCollection<UndrainedVerticalStressPoints> DataPoints
        {
            get
            {
                return _dataPoints;
            }
            set
            {
                // Assigning the same collection again raises no event.
                if (_dataPoints != value)
                {
                    _dataPoints = value;
                    RaisePropertyChanged(nameof(DataPoints));
                }
            }
        }

        public List<string> AllowedEntries
        {
            get
            {
                // Cleared before refilling so repeated reads never duplicate names, which also
                // empties any list set through the setter. The order is VerticalStress, then
                // UndrainedStrength.
                _allowedEntries.Clear();
                _allowedEntries.AddDisplayNameToList(typeof(UndrainedVerticalStressPoints), nameof(UndrainedVerticalStressPoints.VerticalStress));
                _allowedEntries.AddDisplayNameToList(typeof(UndrainedVerticalStressPoints), nameof(UndrainedVerticalStressPoints.UndrainedStrength));
                return _allowedEntries;
            }
            set
            {
                _allowedEntries = value;
            }
        }

        public string DisplayNameOfType
        {
            get
            {
                return "Undrained/Vertical Stress Function";
            }
        }

        #region FunctionData Interface

        public override FunctionData clone()
        {
            return new UndrainedVerticalStressStrengthFunction(this);
        }

        public override void copyProperties(FunctionData to_copy)
        {
            // Any other FunctionData type is ignored and leaves this object as it was.
            if (to_copy is UndrainedVerticalStressStrengthFunction ushfn)
            {
                UUID = to_copy.UUID;
                Name = to_copy.Name;

                // Rows are cloned, so edits to one function's rows never reach the other's.
                DataPoints.ClearAndAddRange(ushfn.DataPoints.Select(point => point.clone()));
            }
        }

        public void restoreDefault()
        {
            // Rows are seeded through CreateInstances with a count of 5, and the allowed-entries
            // list starts empty until it is read.
            _dataPoints = new DelayedObservableCollection<UndrainedVerticalStressPoints>(IEnumerableExtension.CreateInstances<UndrainedVerticalStressPoints>(5));
            _allowedEntries = new List<string>();
        }

        #endregion

        #region IXMLConvertible Interface

        public void fromXML(XObjectElement xFunctionDefinitions, XDocumentWithMetadata xDoc)
        {
            // A file without a UUID gets a new GUID instead of keeping the current one, while a
            // missing Name keeps the current Name.
            UUID = xFunctionDefinitions.Item(nameof(UUID), Guid.NewGuid().ToString());

            Name = xFunctionDefinitions.Item(nameof(Name), Name);

            // Assigned to the field, so the old rows are dropped without a PropertyChanged
            // notification.
            _dataPoints = new DelayedObservableCollection<UndrainedVerticalStressPoints>();
            int pointCount = xFunctionDefinitions.Item("DataPointsCount", 0);
            int j = 0;

            XObjectElement data = xFunctionDefinitions.ObjectElement("DataPoints");
            // If ObjectElement returns the function element itself, no rows are read and the
            // function ends with zero rows rather than the seeded ones.
            if (!data.Equals(xFunctionDefinitions))
            {
                foreach (XObjectElement point in data.ObjectElements())
                {
                    UndrainedVerticalStressPoints temp = new UndrainedVerticalStressPoints();
                    temp.fromXML(point, xDoc);

                    _dataPoints.Add(temp);
                    j++;
                }
            }
        }

        public XObjectElement toXML(XObjectElement xFunctionDefinitions, XDocumentWithMetadata xDoc)
        {
            xFunctionDefinitions.Item(nameof(UUID), UUID);
            xFunctionDefinitions.Item(nameof(Name), Name);

            xFunctionDefinitions.Add(new XObjectElement("DataPointsCount", typeof(int), DataPoints.Count));

            XObjectElement points = new XObjectElement("DataPoints", typeof(ObservableCollection<UndrainedVerticalStressPoints>));
            foreach (UndrainedVerticalStressPoints point in DataPoints)
            {
                // Each row becomes a one_data_point child under DataPoints, which is the layout
                // fromXML walks.
                points.Add(point.toXML(new XObjectElement("one_data_point", point.GetType()), xDoc));
            }

            xFunctionDefinitions.Add(points);
            return xFunctionDefinitions;
        }

        #endregion

        #region IUnitConvertable Interface

        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            // Each row converts its own values, and both of them are treated as pressures.
            foreach (UndrainedVerticalStressPoints point in _dataPoints)
            {
                point.ConvertToUnit(oldUnit, newUnit);
            }
        }

        #endregion
    }
}
