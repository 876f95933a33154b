/*
 * Holds the settings for one DXF layer import. Setting layerName looks up the matching legacy DXF
 * layer value by its file label, and boundaryType raises change notification for bindings.
 */
using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    public class DxfImportHelper : PropertyChangedRaiser
    {
        // datapoints
        public SimpleDXF.DxfHelper.legacyDXFStrings dxfLayer { get; set; }
        private string _layerName;

        public string layerName
        {
            get { return _layerName; }
            set
            {
                // A scan runs only when the name changes. Each enum value whose file label
                // compares equal to the name sets dxfLayer, so the last match wins, and a name
                // with no match leaves dxfLayer as it was.
                if (_layerName != value)
                {
                    _layerName = value;
                    foreach (var item in Enum.GetValues(typeof(SimpleDXF.DxfHelper.legacyDXFStrings)))
                    {
                        if (EnumViewConverter.GetEnumFileLabel((Enum)item).CompareTo(layerName) == 0)
                            dxfLayer = (SimpleDXF.DxfHelper.legacyDXFStrings)item;
                    }
                }
            }
        }

        private BoundaryTypeHelper _boundaryType;
        public BoundaryTypeHelper boundaryType
        {
            get { return _boundaryType; }
            set
            {
                _boundaryType = value;
                RaisePropertyChanged("boundaryType");
            }
        }

        public System.Windows.Media.Color color { get; set; }
        public List<SimpleDXF.DxfLayer> layers { get; set; } = new List<SimpleDXF.DxfLayer>();
        public List<Polyline2DViewModel> viewModels { get; set; } = new List<Polyline2DViewModel>();
    }
}
