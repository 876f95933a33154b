/*
 * Holds viewport-wide display options, a background colour and a default geometry transparency,
 * with change notifications for binding. It follows the pattern of the other CAD settings classes:
 * defaults, copy, and save and load to a flat dictionary or an XObjectElement, with the colour
 * stored as one ARGB integer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Graphics;

namespace LORRAVIA
{
    public class CADViewportSettings : PropertyChangedRaiser 
    {
        private System.Windows.Media.Color _backgroundColor;
        /// <summary>
        /// Set here as well as in restore_defaults, so the copy constructor, which skips
        /// restore_defaults, starts from 0.15 before Copy overwrites it.
        /// </summary>
        private double _defaultGeometryTransparency = 0.15;

        public CADViewportSettings()
        {
            restore_defaults();
        }

        public CADViewportSettings(CADViewportSettings other)
        {
            Copy(other);
        }

        public void Copy(CADViewportSettings other)
        {
            // Writes fields directly, so no PropertyChanged events fire during a copy.
            _backgroundColor = other.BackgroundColor;
            _defaultGeometryTransparency = other.DefaultGeometryTransparency;
        }

        public void restore_defaults()
        {
            // Opaque white background.
            _backgroundColor = System.Windows.Media.Color.FromArgb(255, 255, 255, 255);
            _defaultGeometryTransparency = 0.15;
        }

        /// <summary>
        /// Returns a map of the persistence settings to be saved in an *.sph file.
        /// </summary>
        public virtual void toDictionary(Dictionary<string, object> DisplaySettingsMap)
        {
            {
                string key = "Background_Color";
                System.Drawing.Color drawingColor = System.Drawing.Color.FromArgb(this.BackgroundColor.A,
                    this.BackgroundColor.R, this.BackgroundColor.G, this.BackgroundColor.B);
                // Opaque white packs to 0xFFFFFFFF, which is stored as -1.
                DisplaySettingsMap[key] = drawingColor.ToArgb();
            }
            DisplaySettingsMap["Default_Geometry_Transparency"] = this.DefaultGeometryTransparency;

        }

        /// <summary>
        /// Load the settings from a Dictionary loaded from an *.sph file
        /// </summary>
        public virtual void fromDictionary(Dictionary<string, object> DisplaySettingsMap)
        {
            object value;
            {
                int colorCode;
                if (DisplaySettingsMap.TryGetValue("Background_Color", out value) &&
                    Int32.TryParse(Convert.ToString(value), out colorCode))
                {
                    var col = System.Drawing.Color.FromArgb(colorCode);
                    BackgroundColor = System.Windows.Media.Color.FromArgb(col.A, col.R, col.G, col.B);
                }
            }

            double default_transparency;
            if (DisplaySettingsMap.TryGetValue("Default_Geometry_Transparency", out value))
            {
                default_transparency = -1;
                // Only a string that Double.TryParse accepts in the current culture is applied;
                // anything else leaves the transparency unchanged.
                if (Double.TryParse(value as string, out default_transparency))
                {
                    DefaultGeometryTransparency = default_transparency;
                }
            }
        }

        /// <summary>
        /// Saves the state of the CAD editor to Xml
        /// </summary>
        public void toXML(XObjectElement xml_element)
        {
            string key = "Background_Color";
            System.Drawing.Color drawingColor = System.Drawing.Color.FromArgb(BackgroundColor.A,
                BackgroundColor.R, BackgroundColor.G, BackgroundColor.B);

            xml_element.Item(key, drawingColor.ToArgb());
            xml_element.Item("Default_Geometry_Transparency", _defaultGeometryTransparency);
        }

        /// <summary>
        /// Loads the parameters from a previously saved xml element.
        /// </summary>
        public void fromXML(XObjectElement xml_element)
        {
            string key = "Background_Color";
            // A missing Background_Color reads as 0, which FromArgb turns into fully transparent
            // black.
            var col = System.Drawing.Color.FromArgb(xml_element.Item(key, 0));
            BackgroundColor = System.Windows.Media.Color.FromArgb(col.A, col.R, col.G, col.B);
            // Written straight to the field, so unlike BackgroundColor no PropertyChanged event is
            // raised for the loaded transparency.
            _defaultGeometryTransparency = xml_element.Item("Default_Geometry_Transparency", _defaultGeometryTransparency);
        }

        #region Accessors 
        public System.Windows.Media.Color BackgroundColor
        {
            get { return _backgroundColor; }
            set { _backgroundColor = value; RaisePropertyChanged("BackgroundColor"); }
        }

        public double DefaultGeometryTransparency
        {
            get { return _defaultGeometryTransparency; }
            set { _defaultGeometryTransparency = value; RaisePropertyChanged("DefaultGeometryTransparency"); }
        }
        #endregion 
    }
}
