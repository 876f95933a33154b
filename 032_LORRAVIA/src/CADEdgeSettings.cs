/*
 * Holds the edge display options of the CAD view: visibility, thickness, colour, single-colour
 * mode and visibility while the viewport is being manipulated. Each change raises a
 * property-change notification so bound views can update. The settings are written to and read
 * from two stores: a flat string-keyed dictionary for *.sph files and an XObjectElement for XML,
 * using the same key names in both. Colours are kept as WPF colours in memory and stored as one
 * ARGB integer from System.Drawing.Color.ToArgb. The dictionary reader overwrites a setting only
 * when its key is present and parses, so defaults or earlier values survive for anything missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using devDept.Geometry;
using devDept.Graphics;

namespace LORRAVIA
{
    public class CADEdgeSettings : PropertyChangedRaiser 
    {
        private bool _showEdges;
        private bool _showEdgesDuringViewportManipulation;
        private float _edgeThickness;
        private bool _singleColorEdges;
        private System.Windows.Media.Color _color;

        public CADEdgeSettings() 
        {
            restore_defaults();    
        }

        /// <summary>
        /// Copy constructor; other must not be null, since Copy reads its properties directly.
        /// </summary>
        public CADEdgeSettings(CADEdgeSettings other)
        {
            Copy(other);
        }

        /// <summary>
        /// Writes the backing fields directly, so unlike the property setters no PropertyChanged
        /// events fire, and a view already observing this object is not refreshed by the copy.
        /// </summary>
        public void Copy(CADEdgeSettings other)
        {
                _showEdges = other.ShowEdges;
                _edgeThickness = other.EdgeThickness;
                _color = other.Color;
                _singleColorEdges = other.SingleColorEdges;
                _showEdgesDuringViewportManipulation = other.ShowEdgesDuringViewportManipulation;
        }

        /// <summary>
        /// Also sets fields without notifications. Defaults: edges shown, thickness 0.1, opaque
        /// black, single colour off, and hidden while the viewport is manipulated.
        /// </summary>
        public void restore_defaults()
        {
            _showEdges = true;
            _edgeThickness = 0.1f; 
            _color = System.Windows.Media.Color.FromArgb(255, 0, 0, 0);
            _singleColorEdges = false;
            _showEdgesDuringViewportManipulation = false;
        }

        /// <summary>
        /// Returns a map of the persistence settings to be saved in an *.sph file.
        /// </summary>
        public virtual void toDictionary(Dictionary<string, object> DisplaySettingsMap)
        {
            // Booleans and the thickness go into the map as boxed values, not as text.
            DisplaySettingsMap["Show_Edges"] = this.ShowEdges;
            DisplaySettingsMap["Edge_Thickness"] = this.EdgeThickness;
            {
                string key = "Edge_Color";
                // Repacks the WPF colour as a System.Drawing colour so ToArgb can fold it into one
                // int; opaque black (A=255, R=G=B=0) becomes 0xFF000000, which is -16777216 as a
                // signed int.
                System.Drawing.Color drawingColor = System.Drawing.Color.FromArgb(this.Color.A,
                    this.Color.R, this.Color.G, this.Color.B);
                DisplaySettingsMap[key] = drawingColor.ToArgb();
            }
            DisplaySettingsMap["Single_Color_Edges"] = this.SingleColorEdges;
            DisplaySettingsMap["Show_Edges_During_Viewport_Manipulation"] = ShowEdgesDuringViewportManipulation;
        }

        /// <summary>
        /// Load the settings from a Dictionary loaded from an *.sph file
        /// </summary>
        public virtual void fromDictionary(Dictionary<string, object> DisplaySettingsMap)
        {
            object value;
            // The value is applied only when it is a string that Boolean.TryParse accepts, such as
            // "True" or "false"; a non-string value makes value as string null, TryParse fails,
            // and ShowEdges keeps its current value.
            if (DisplaySettingsMap.TryGetValue("Show_Edges", out value))
            {
                bool show_edges = false;
                if (Boolean.TryParse(value as string, out show_edges))
                {
                    ShowEdges = show_edges;
                }
            }
            if (DisplaySettingsMap.TryGetValue("Edge_Thickness", out value))
            {
                float edge_thickness = -1f;
                if (float.TryParse(value as string, out edge_thickness))
                {
                    EdgeThickness = edge_thickness;
                }
            }
            {
                int colorCode;
                // Convert.ToString accepts both a boxed int and its text, so -16777216 parses back
                // and FromArgb rebuilds opaque black.
                if (DisplaySettingsMap.TryGetValue("Edge_Color", out value) &&
                    Int32.TryParse(Convert.ToString(value), out colorCode))
                {
                    var col = System.Drawing.Color.FromArgb(colorCode);
                    this.Color = System.Windows.Media.Color.FromArgb(col.A, col.R, col.G, col.B);
                }
            }
            bool single_color_edge;
            if (DisplaySettingsMap.TryGetValue("Single_Color_Edges", out value))
            {
                single_color_edge = false;
                if (Boolean.TryParse(value as string, out single_color_edge))
                {
                    SingleColorEdges = single_color_edge;
                }
            }

            bool show_edge_in_manipulation;
            if(DisplaySettingsMap.TryGetValue("Show_Edges_During_Viewport_Manipulation", out value) && bool.TryParse(value as string, out show_edge_in_manipulation)) {
                ShowEdgesDuringViewportManipulation = show_edge_in_manipulation;
            }
        }


        /// <summary>
        /// Saves the state of the CAD editor to Xml
        /// </summary>
        public void toXML(XObjectElement xml_element)
        {
            xml_element.Item("Show_Edges", ShowEdges);
            xml_element.Item("Edge_Thickness", EdgeThickness);
            string key = "Edge_Color";
            System.Drawing.Color drawingColor = System.Drawing.Color.FromArgb(Color.A, Color.R, Color.G, Color.B);
            xml_element.Item(key, drawingColor.ToArgb());
            xml_element.Item("Single_Color_Edges", SingleColorEdges);
            xml_element.Item("Show_Edges_During_Viewport_Manipulation", ShowEdgesDuringViewportManipulation);
        }

        /// <summary>
        /// Loads the parameters from a previously saved xml element.
        /// </summary>
        public void fromXML(XObjectElement xml_element)
        {
            // Each read passes the current value as the default, so a missing XML item keeps what
            // is already set.
            ShowEdges = xml_element.Item("Show_Edges", ShowEdges);
            EdgeThickness = (float)xml_element.Item("Edge_Thickness", EdgeThickness);
            {
                string key = "Edge_Color";
                // Here the default is 0, so a missing Edge_Color yields FromArgb(0): alpha 0,
                // fully transparent black, rather than the current colour.
                var col = System.Drawing.Color.FromArgb(xml_element.Item(key, 0));
                this.Color = System.Windows.Media.Color.FromArgb(col.A, col.R, col.G, col.B);
            }
            SingleColorEdges = xml_element.Item("Single_Color_Edges", SingleColorEdges);
            ShowEdgesDuringViewportManipulation = xml_element.Item("Show_Edges_During_Viewport_Manipulation", ShowEdgesDuringViewportManipulation);
        }

        #region Accessors 
        public bool ShowEdges
        {
            get { return _showEdges; }
            set { _showEdges = value; RaisePropertyChanged("ShowEdges"); }
        }

        /// <summary>
        /// Unlike the other setters in this class, this one raises PropertyChanged only when the
        /// value actually differs.
        /// </summary>
        public bool ShowEdgesDuringViewportManipulation {
            get => _showEdgesDuringViewportManipulation;
            set {
                if(_showEdgesDuringViewportManipulation != value) {
                    _showEdgesDuringViewportManipulation = value;
                    RaisePropertyChanged(nameof(ShowEdgesDuringViewportManipulation));
                }
            }
        }

        public float EdgeThickness
        {
            get { return _edgeThickness; }
            set { _edgeThickness = value; RaisePropertyChanged("EdgeThickness"); }
        }

        public bool SingleColorEdges
        {
            get { return _singleColorEdges; }
            set { _singleColorEdges = value; RaisePropertyChanged("SingleColorEdges"); }
        }

        public System.Windows.Media.Color Color
        {
            get { return _color; }
            set { _color = value; RaisePropertyChanged("Color"); }
        }
        #endregion 


    }
}
