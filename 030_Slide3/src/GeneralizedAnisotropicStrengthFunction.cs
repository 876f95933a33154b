using System;
using System.Collections.ObjectModel;
using LORRAVIA;

namespace Slide3
{
    /// <summary>
    /// A generalized anisotropic strength function of the function library: a base material and
    /// the anisotropy points (dip and dip direction with A and B), each point
    /// able to take its orientation from the block model.
    /// </summary>
    public class GeneralizedAnisotropicStrengthFunction : FunctionData, IXMLConvertible
    {
        private readonly SlideProject _proj;
        private DelayedObservableCollection<GeneralizedAnisotropicPoint> _dataPoints;

        /// <summary>
        /// A new function has a fresh UUID and one default point.
        /// </summary>
        public GeneralizedAnisotropicStrengthFunction(SlideProject proj) : base()
        {
            UUID = Guid.NewGuid().ToString();
            _proj = proj;
            restoreDefault();
        }

        public string BaseMaterialID { get; set; } = "";
        public string BaseMaterialName { get; set; } = "";

        /// <summary>
        /// Whether the points give dip and dip direction or take their orientation from a surface.
        /// </summary>
        public AnisotropyDefinition anisotropyDefinition { get; set; } = AnisotropyDefinition.DIP_DIPDIR;

        /// <summary>
        /// How the strength varies between the anisotropy directions; written to the compute file
        /// as its value.
        /// </summary>
        public eAnisotropyMappingFunction anisotropyMappingFunction { get; set; } = eAnisotropyMappingFunction.MAPPING_A_B;

        public DelayedObservableCollection<GeneralizedAnisotropicPoint> DataPoints
        {
            get { return _dataPoints; }
            set
            {
                _dataPoints = value;
                RaisePropertyChanged("DataPoints");
            }
        }

        public void restoreDefault()
        {
            _dataPoints = new DelayedObservableCollection<GeneralizedAnisotropicPoint>();
            _dataPoints.Add(new SlideGeneralizedAnisotropicPoint(_proj));
        }

        public override FunctionData clone()
        {
            var f = new GeneralizedAnisotropicStrengthFunction(_proj);
            f.copyProperties(this);
            return f;
        }

        /// <summary>
        /// The copy shares the UUID of the source, and its points are read back from the source's
        /// written form, so it never shares point objects with the source.
        /// </summary>
        public override void copyProperties(FunctionData to_copy)
        {
            if (to_copy is GeneralizedAnisotropicStrengthFunction other)
            {
                var xDoc = new XDocumentWithMetadata();
                fromXML(other.toXML(new XObjectElement("one_function", other.GetType()), xDoc), xDoc);
            }
        }

        public void fromXML(XObjectElement xFunctionDefinitions, XDocumentWithMetadata xDoc)
        {
            // A file without a UUID gets a new GUID.
            UUID = xFunctionDefinitions.Item("UUID", Guid.NewGuid().ToString());
            Name = xFunctionDefinitions.Item("Name", Name);
            BaseMaterialID = xFunctionDefinitions.Item("BaseMaterialID", BaseMaterialID);
            BaseMaterialName = xFunctionDefinitions.Item("BaseMaterialName", BaseMaterialName);
            // Loaded points replace the defaults completely.
            _dataPoints = new DelayedObservableCollection<GeneralizedAnisotropicPoint>();
            anisotropyDefinition = xFunctionDefinitions.Item("anisotropyDefinition", anisotropyDefinition);
            anisotropyMappingFunction = xFunctionDefinitions.Item("anisotropyMappingFunction", anisotropyMappingFunction);
            var dataPointElement = xFunctionDefinitions.ObjectElement("DataPoints");
            if (dataPointElement != null && !dataPointElement.Equals(xFunctionDefinitions))
            {
                foreach (XObjectElement xPoint in dataPointElement.ObjectElements())
                {
                    var p = new SlideGeneralizedAnisotropicPoint(_proj);
                    p.fromXML(xPoint, xDoc);
                    _dataPoints.Add(p);
                }
            }
        }

        public XObjectElement toXML(XObjectElement xFunctionDefinitions, XDocumentWithMetadata xDoc)
        {
            xFunctionDefinitions.Item("UUID", UUID);
            xFunctionDefinitions.Item("Name", Name);
            xFunctionDefinitions.Item("BaseMaterialID", BaseMaterialID);
            xFunctionDefinitions.Item("BaseMaterialName", BaseMaterialName);
            xFunctionDefinitions.Item("anisotropyDefinition", anisotropyDefinition);
            xFunctionDefinitions.Item("anisotropyMappingFunction", anisotropyMappingFunction);
            xFunctionDefinitions.Add(new XObjectElement("DataPointsCount", typeof(int), DataPoints.Count));
            var dataPointElement = new XObjectElement("DataPoints", typeof(ObservableCollection<SlideGeneralizedAnisotropicPoint>), null);
            foreach (GeneralizedAnisotropicPoint p in DataPoints)
            {
                dataPointElement.Add(p.toXML(new XObjectElement("one_data_point", p.GetType()), xDoc));
            }
            xFunctionDefinitions.Add(dataPointElement);
            return xFunctionDefinitions;
        }

        public void ConvertToUnit(Units oldUnit, Units newUnit)
        {
            foreach (var dataPoint in _dataPoints)
            {
                dataPoint.ConvertToUnit(oldUnit, newUnit);
            }
        }
    }
}
