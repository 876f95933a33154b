/*
 * Holds the block model's display settings as change-notifying properties: each setter stores a
 * new value only when it differs from the current one and then calls RaisePropertyChanged with the
 * property's name, so assigning the same value again raises no notification.
 */
using System;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.ComponentModel;
using LORRAVIA;

namespace BlockModel
{
    /// <summary>
    /// ExpandableObjectConverter lets a property grid show this object as an expandable node with
    /// its own sub-properties.
    /// </summary>
    [TypeConverterAttribute(typeof(ExpandableObjectConverter))]
    [DisplayName("View Options")]
    public class BlockModelViewOptions : ViewOptionsBase
    {
        /// <summary>
        /// Default point size used until PointSize is assigned; assigning 3.0f first raises no
        /// notification.
        /// </summary>
        private float _pointSize = 3.0f;

        private ObservableCollection<string> _renderingMethods;

        [Category("View Options")]
        [DisplayName("Rendering Methods")]
        public ObservableCollection<string> RenderingMethods
        {
            get { return _renderingMethods; }
            set
            {
                // Reference comparison: assigning the same collection instance again raises
                // nothing, and changes made inside the collection never pass through this setter.
                if (_renderingMethods != value)
                {
                    _renderingMethods = value;
                    RaisePropertyChanged(nameof(RenderingMethods));
                }
            }
        }

        private string _renderingMethod;

        public string RenderingMethod
        {
            get { return _renderingMethod; }
            set
            {
                // String inequality compares contents, so an equal but separate string instance
                // does not raise a notification.
                if (_renderingMethod != value)
                {
                    _renderingMethod = value;
                    RaisePropertyChanged(nameof(RenderingMethod));
                }
            }
        }


        [Category("View Options")]
        [DisplayName("Point Size")]
        public float PointSize
        {
            get { return _pointSize; }
            set
            {
                // float.Equals treats NaN as equal to NaN, so assigning NaN twice in a row
                // notifies only once.
                if (!_pointSize.Equals(value))
                {
                    _pointSize = value;
                    RaisePropertyChanged(nameof(PointSize));
                }
            }
        }

        private bool _showPointSizeSpinEdit;

        public bool ShowPointSizeSpinEdit
        {
            get { return _showPointSizeSpinEdit; }
            set
            {
                if (_showPointSizeSpinEdit != value)
                {
                    _showPointSizeSpinEdit = value;
                    RaisePropertyChanged(nameof(ShowPointSizeSpinEdit));
                }
            }
        }
    }
}
