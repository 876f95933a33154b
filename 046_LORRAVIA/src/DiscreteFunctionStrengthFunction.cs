/*
 * Holds a discrete strength function as a list of sample points plus its settings: strength type,
 * 3D flag, 2D plane, interpolation method and point colour. Each setting sits behind a property
 * that raises a change notice only when the value differs, while the points setter raises one on
 * every assignment. restoreDefault gives each new instance its starting state, and copyProperties
 * copies another function into this one point by point. toXML and fromXML use the same element
 * names, so a saved function loads back. Unit conversion is passed on to each point.
 */
using System;
using System.Linq;
using RFCCollections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.Windows.Media;

namespace LORRAVIA
{
    public abstract class DiscreteFunctionStrengthFunction : FunctionData, IXMLConvertible, IImportableProperty, IUnitConvertable
    { 
        /// <summary>
        /// Both constructors that take an id, and fromXML, replace this collection with a new one,
        /// so a reference taken before those calls no longer follows DataPoints.
        /// </summary>
        private DelayedObservableCollection<DiscreteFunctionPoints> _dataPoints = new DelayedObservableCollection<DiscreteFunctionPoints>();
        /// <summary>
        /// Stored in XML as its file label through EnumViewConverter in toXML and fromXML, not as
        /// its numeric value.
        /// </summary>
        public enum eDiscreteFunctionType
        {
            [DescriptionWithFileLabel("Undrained", "undrained")]
            DF_UNDRAINED = 0,
            [DescriptionWithFileLabel("Drained", "drained")]
            DF_DRAINED = 1,
            [DescriptionWithFileLabel("Generalized Hoek-Brown", "hoek")]
            DF_HOEKBROWN = 2
        }

        private eDiscreteFunctionType _functionType;
        private bool _is3D;
        private EvviVik.Plane2DType _plane2D_type;
        private EvviVik.RFCInterpolationType _interpolationMethod;
        private Color _pointColor;

        public abstract List<string> AllowedEntries { get; }

        public DiscreteFunctionStrengthFunction()
        {
            _dataPoints = new DelayedObservableCollection<DiscreteFunctionPoints>();
            UUID = Guid.NewGuid().ToString();
            restoreDefault();
        }
        public DiscreteFunctionStrengthFunction(string uid)
        {
            UUID = uid;
            restoreDefault();
        }
        /// <summary>
        /// Runs the parameterless constructor first, which makes a fresh GUID and sets defaults;
        /// copyProperties then overwrites the UUID with the source's, so the copy ends up with the
        /// original's id.
        /// </summary>
        public DiscreteFunctionStrengthFunction(DiscreteFunctionStrengthFunction oldFunction) : this()
        {
            copyProperties(oldFunction);
        }

        public eDiscreteFunctionType DiscreteFunctionType
        {
            get { return _functionType; }
            set
            {
                if (_functionType != value)
                {
                    _functionType = value;
                    RaisePropertyChanged("DiscreteFunctionType");
                }
            }
        }
        public bool Is3D
        {
            get { return _is3D; }
            set
            {
                if (_is3D != value)
                {
                    _is3D = value;
                    RaisePropertyChanged("Is3D");
                }
            }
        }
        public EvviVik.Plane2DType Plane2D_type
        {
            get { return _plane2D_type; }
            set
            {
                if (_plane2D_type != value)
                {
                    _plane2D_type = value;
                    RaisePropertyChanged("Plane2D_type");
                }
            }
        }
        public EvviVik.RFCInterpolationType InterpolationMethod
        {
            get { return _interpolationMethod; }
            set
            {
                if (_interpolationMethod != value)
                {
                    _interpolationMethod = value;
                    RaisePropertyChanged("InterpolationMethod");
                }
            }
        }
        
        /// <summary>
        /// Unlike the other setters, this one raises DataPoints on every assignment, even when the
        /// same collection is set again.
        /// </summary>
        public DelayedObservableCollection<DiscreteFunctionPoints> DataPoints
        {
            get { return _dataPoints; }
            set
            {
                _dataPoints = value;
                RaisePropertyChanged("DataPoints");
            }
        }
        public Color PointColor
        {
            get { return _pointColor; }
            set
            {
                if (_pointColor != value)
                {
                    _pointColor = value;
                    RaisePropertyChanged("PointColor");
                }
            }
        }
        public string DisplayNameOfType { get { return "Discrete Function"; } }

        /// <summary>
        /// Does nothing when to_copy is not a DiscreteFunctionStrengthFunction. Every value goes
        /// through the property setters, so each one that differs raises its own notice.
        /// </summary>
        public override void copyProperties(FunctionData to_copy)
        {
            DiscreteFunctionStrengthFunction copy_from = to_copy as DiscreteFunctionStrengthFunction;

            if (copy_from != null)
            {
                UUID = copy_from.UUID;
                Name = copy_from.Name;
                Is3D = copy_from.Is3D;
                Plane2D_type = copy_from.Plane2D_type;
                DiscreteFunctionType = copy_from.DiscreteFunctionType;
                InterpolationMethod = copy_from.InterpolationMethod;

                // Keeps the current collection object where one exists, so anything bound to it
                // stays attached, and assigning it back still raises the DataPoints notice. The
                // points are then replaced by clone() of each source point rather than the
                // source's own point objects.
                DataPoints = (DataPoints ?? new DelayedObservableCollection<DiscreteFunctionPoints>());
                DataPoints.ClearAndAddRange(copy_from.DataPoints.Select(point => point.clone()));
                PointColor = copy_from.PointColor;
            }
        }
        /// <summary>
        /// Sets the backing fields directly, so no change notice is raised except for PointColor.
        /// Starts from a 3D, drained, thin-plate spline function with five blank points.
        /// </summary>
        public virtual void restoreDefault()
        {
            _is3D = true;
            _functionType = eDiscreteFunctionType.DF_DRAINED; 
            _dataPoints = new DelayedObservableCollection<DiscreteFunctionPoints>();
            _interpolationMethod = EvviVik.RFCInterpolationType.ThinPlateSpline; 
            _plane2D_type = EvviVik.Plane2DType.XZ_PLANE;
            for (int i = 0; i < 5; i++)
            {
                _dataPoints.Add(new DiscreteFunctionPoints());
            }
            PointColor = Colors.Black;
        }
        /// <summary>
        /// Each item falls back to the instance's current value when absent, so loading onto a new
        /// instance keeps restoreDefault's settings for missing items. The points are the
        /// exception: they are always rebuilt from the file.
        /// </summary>
        public virtual void fromXML(XObjectElement xFunctionDefinitions, XDocumentWithMetadata xDoc)
        {
            UUID = xFunctionDefinitions.Item("UUID", UUID);
            Name = xFunctionDefinitions.Item("Name", Name);
            // IsDrained only gives a first guess: true means drained, anything else undrained.
            bool is_drained = false;
            is_drained = xFunctionDefinitions.Item("IsDrained", is_drained);
            DiscreteFunctionType = is_drained ? eDiscreteFunctionType.DF_DRAINED : eDiscreteFunctionType.DF_UNDRAINED;

            // The default here is the label of the type just set from IsDrained, so a file without
            // FunctionType keeps that result and a file with FunctionType overrides it.
            string funcTypeFromFile = xFunctionDefinitions.Item("FunctionType",
                EnumViewConverter.GetEnumFileLabel(DiscreteFunctionType));
            DiscreteFunctionType = (eDiscreteFunctionType)EnumViewConverter.GetEnumValueFromFileLabel(
                typeof(eDiscreteFunctionType), funcTypeFromFile);

            Is3D = xFunctionDefinitions.Item("Is3D", Is3D);
            Plane2D_type = xFunctionDefinitions.Item<EvviVik.Plane2DType>("Plane2D_type", Plane2D_type);
            // Replaces the five default points, so a file with no DataPoints element leaves the
            // function with no points at all. Set through the field, so no DataPoints notice is
            // raised.
            _dataPoints = new DelayedObservableCollection<DiscreteFunctionPoints>();
            int count = xFunctionDefinitions.Item("DataPointsCount", 0);
            XObjectElement xdp = xFunctionDefinitions.ObjectElement("DataPoints");

            if (xdp != null)
            {
                // Every child element becomes one DiscreteFunctionPoints, in file order, whatever
                // its element name or stored type.
                foreach (XObjectElement point in xdp.ObjectElements())
                {
                    DiscreteFunctionPoints dataPoint = new DiscreteFunctionPoints();
                    dataPoint.fromXML(point, xDoc);
                    _dataPoints.Add(dataPoint);
                }
            }
            // Set through the field, so no InterpolationMethod notice is raised, unlike the
            // settings read above.
            _interpolationMethod = xFunctionDefinitions.Item<EvviVik.RFCInterpolationType>("InterpolationMethod", _interpolationMethod);
            PointColor = xFunctionDefinitions.Item("PointColor", PointColor);
        }
        /// <summary>
        /// Writes onto the element passed in and returns that same element. IsDrained is not
        /// written, so on reading FunctionType alone decides the type.
        /// </summary>
        public virtual XObjectElement toXML(XObjectElement xFunctionDefinitions, XDocumentWithMetadata xDoc)
        {
            xFunctionDefinitions.Item("UUID", UUID);
            xFunctionDefinitions.Item("Name", Name);

            string funcTypeFileLabel = EnumViewConverter.GetEnumFileLabel(DiscreteFunctionType);
            xFunctionDefinitions.Item("FunctionType", funcTypeFileLabel);

            xFunctionDefinitions.Item("Is3D", Is3D);
            xFunctionDefinitions.Item<EvviVik.Plane2DType>("Plane2D_type", Plane2D_type);
            xFunctionDefinitions.Item("DataPointsCount", DataPoints.Count);
            XObjectElement xDataPoints = new XObjectElement("DataPoints", typeof(ObservableCollection<DiscreteFunctionPoints>));
            foreach (DiscreteFunctionPoints point in DataPoints)
            {
                // Each point writes into its own one_data_point element, tagged with the point's
                // runtime type.
                xDataPoints.Add(point.toXML(new XObjectElement("one_data_point", point.GetType()), xDoc));
            }
            xFunctionDefinitions.Add(xDataPoints);
            xFunctionDefinitions.Item<EvviVik.RFCInterpolationType>("InterpolationMethod", _interpolationMethod);
            xFunctionDefinitions.Item("PointColor", PointColor);
            return xFunctionDefinitions;
        }
        /// <summary>
        /// Only the points are converted; every other setting is left as it is.
        /// </summary>
        public virtual void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            foreach (DiscreteFunctionPoints point in _dataPoints)
            {
                point.ConvertToUnit(oldUnit, newUnit);
            }
        }
    }
}
