/*
 * Defines a named, table-based C/Phi function: a UUID and Name from FunctionData plus an
 * observable list of CPhiPoints rows. Construction uses a fresh GUID unless one is passed, then
 * adds ten default rows. The copy constructor and clone keep the source's UUID and Name and
 * deep-copy its rows. fromXML rebuilds the rows from child elements, toXML writes them back with a
 * count, and ConvertToUnit passes a unit change on to every row.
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
    public class CPhiStrengthFunction : FunctionData,
                                        IXMLConvertible,
                                        IImportableProperty,
                                        IUnitConvertable
    {
        private DelayedObservableCollection<CPhiPoints> _dataPoints;

        /// <summary>
        /// Refilled on every read of AllowedEntries, so its contents only last until the next read.
        /// </summary>
        private List<string> _allowedEntries;

        public CPhiStrengthFunction() : this(Guid.NewGuid().ToString())
        {
        }

        public CPhiStrengthFunction(string uuid)
        {
            UUID = uuid;
            restoreDefault();
        }

        public CPhiStrengthFunction(CPhiStrengthFunction other)
            : this()
        {
            copyProperties(other);
        }

        public DelayedObservableCollection<CPhiPoints> DataPoints
        {
            get
            {
                return _dataPoints;
            }
            set
            {
                _dataPoints = value;
                RaisePropertyChanged(nameof(DataPoints));
            }
        }

        public List<string> AllowedEntries
        {
            get
            {
                // Cleared first so that repeated reads never pile up duplicates, which also
                // empties any list passed to the setter. The names come in the order Normal,
                // Cohesion, Phi.
                _allowedEntries.Clear();
                _allowedEntries.AddDisplayNameToList(typeof(CPhiPoints), nameof(CPhiPoints.Normal));
                _allowedEntries.AddDisplayNameToList(typeof(CPhiPoints), nameof(CPhiPoints.Cohesion));
                _allowedEntries.AddDisplayNameToList(typeof(CPhiPoints), nameof(CPhiPoints.Phi));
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
                return "C/Phi Function";
            }
        }

        #region FunctionData Interface

        public override FunctionData clone()
        {
            return new CPhiStrengthFunction(this);
        }

        public override void copyProperties(FunctionData to_copy)
        {
            // A source of any other FunctionData type leaves this object unchanged.
            if (to_copy is CPhiStrengthFunction cfn)
            {
                UUID = to_copy.UUID;
                Name = to_copy.Name;

                // Each row is cloned, so the two functions never share CPhiPoints objects.
                DataPoints.ClearAndAddRange(cfn.DataPoints.Select(point => point.clone()));
            }
        }

        public void restoreDefault()
        {
            _dataPoints = new DelayedObservableCollection<CPhiPoints>();
            // Ten rows with Normal from 1 to 10 (i = 0 gives 1, i = 9 gives 10); Phi and Cohesion
            // keep the row defaults of 35 and 1.
            for (int i = 0;i < 10;i++)
            {
                CPhiPoints temp = new CPhiPoints();
                temp.Normal = i + 1;
                _dataPoints.Add(temp);
            }

            _allowedEntries = new List<string>();
        }

        #endregion

        #region IXMLConvertible Interface

        public void fromXML(XObjectElement xFunctionDefinitions, XDocumentWithMetadata xDoc)
        {
            // A file without a UUID gets a fresh GUID rather than keeping the current one, while a
            // missing Name keeps the current Name.
            UUID = xFunctionDefinitions.Item(nameof(UUID), Guid.NewGuid().ToString());

            Name = xFunctionDefinitions.Item(nameof(Name), Name);

            // Assigned to the field, so the earlier rows are dropped without a PropertyChanged
            // notification.
            _dataPoints = new DelayedObservableCollection<CPhiPoints>();
            int pointCount = xFunctionDefinitions.Item("DataPointsCount", 0);
            int j = 0;

            XObjectElement data = xFunctionDefinitions.ObjectElement("DataPoints");
            // When ObjectElement returns the function element itself, the loop is skipped and the
            // function ends up with zero rows, not the ten defaults.
            if (!data.Equals(xFunctionDefinitions))
            {
                foreach (XObjectElement point in data.ObjectElements())
                {
                    CPhiPoints temp = new CPhiPoints();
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

            XObjectElement points = new XObjectElement("DataPoints", typeof(ObservableCollection<ShearNormalPoints>));
            foreach (CPhiPoints point in DataPoints)
            {
                // Each row goes into its own one_data_point child, which are the elements fromXML
                // iterates.
                points.Add(point.toXML(new XObjectElement("one_data_point", point.GetType()), xDoc));
            }

            xFunctionDefinitions.Add(points);
            return xFunctionDefinitions;
        }

        #endregion

        #region IUnitConvertable Interface

        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            foreach (CPhiPoints point in _dataPoints)
            {
                point.ConvertToUnit(oldUnit, newUnit);
            }
        }

        #endregion
    }
}
