/*
 * Describes one light source of the CAD scene: whether it is on, whether it stays fixed, its
 * position, direction, light type and colour, with change notifications for binding. The same data
 * can be written to a flat dictionary, where every key carries a "LightN_" prefix so several
 * lights share one map, or to an XObjectElement of its own. On the dictionary path, light types
 * and points pass through LightTypeConverter and PointStringConverter; on the XML path they are
 * stored through Item and XmlPersistenceExtension.Item. Positions are clamped into the unit cube
 * whenever they are set, including on load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using devDept.Geometry;
using devDept.Graphics;
using System.Windows.Media;

namespace LORRAVIA
{
    public class CADLightSettings : PropertyChangedRaiser
    {
        private bool _active;
        private bool _stationary;

        private Point3D _position;
        private Vector3D _direction;
        private lightType _type;
        private System.Windows.Media.Color _color;

        public CADLightSettings() 
        {
            restore_default();
        }

        /// <summary>
        /// Resets the fields without notifications: inactive, not stationary, a new point and
        /// vector, directional type and opaque white.
        /// </summary>
        public void restore_default()
        {
            _active = false;
            _stationary = false;
            _position = new Point3D();
            _direction = new Vector3D();
            _type = lightType.Directional;
            _color = System.Windows.Media.Color.FromArgb(255, 255, 255, 255);
        }

        /// <summary>
        /// Returns a map of the persistence settings to be saved in an *.sph file.
        /// </summary>
        public virtual void toDictionary(Dictionary<string, object> DisplaySettingsMap, int light_index)
        {
            LightTypeConverter lightTypeConverter = new LightTypeConverter();
            PointStringConverter pointStringConverter = new PointStringConverter();
            {
                CADLightSettings lightSettings = this;
                // light_index selects the key set; index 2, for example, writes Light2_Active,
                // Light2_Color and so on, and reading must use the same index.
                string prefix = "Light" + light_index.ToString();
                string key = prefix + "_Active";
                // Active and Stationary are stored as bool.ToString text ("True"/"False"), the
                // form that Boolean.TryParse in fromDictionary accepts.
                DisplaySettingsMap[key] = lightSettings.Active.ToString();
                key = prefix + "_Color";
                System.Drawing.Color drawingColor = System.Drawing.Color.FromArgb(lightSettings.Color.A,
                    lightSettings.Color.R, lightSettings.Color.G, lightSettings.Color.B);
                DisplaySettingsMap[key] = drawingColor.ToArgb();

                key = prefix + "_Type";
                // The converter is called with null for target type, parameter and culture;
                // ConvertBack in fromDictionary reverses it.
                DisplaySettingsMap[key] = lightTypeConverter.Convert(lightSettings.Type, null, null, null);
                key = prefix + "_Position";
                DisplaySettingsMap[key] =
                    pointStringConverter.Convert(lightSettings.Position, null, true, null);
                key = prefix + "_Direction";
                // The Vector3D direction goes through the same point converter as the position.
                DisplaySettingsMap[key] =
                    pointStringConverter.Convert(lightSettings.Direction, null, true, null);
                key = prefix + "_Stationary";
                DisplaySettingsMap[key] = lightSettings.Stationary.ToString();
            }
        }

        /// <summary>
        /// Load the settings from a Dictionary loaded from an *.sph file
        /// </summary>
        public virtual void fromDictionary(Dictionary<string, object> DisplaySettingsMap, int light_index)
        {
            LightTypeConverter lightTypeConverter = new LightTypeConverter();
            PointStringConverter pointStringConverter = new PointStringConverter();
            CADLightSettings lightSettings = this;
            object value;
            string prefix = "Light" + light_index.ToString();
            if (DisplaySettingsMap.TryGetValue(prefix + "_Active", out value))
            {
                bool active = false;
                // A value that is not a string becomes null here, TryParse fails and Active keeps
                // its current value.
                if (Boolean.TryParse(value as string, out active))
                {
                    lightSettings.Active = active;
                }
            }
            {
                int colorCode;
                if (DisplaySettingsMap.TryGetValue(prefix + "_Color", out value) &&
                    Int32.TryParse(Convert.ToString(value), out colorCode))
                {
                    var col = System.Drawing.Color.FromArgb(colorCode);
                    lightSettings.Color = System.Windows.Media.Color.FromArgb(col.A, col.R, col.G, col.B);
                }
            }
            if (DisplaySettingsMap.TryGetValue(prefix + "_Type", out value))
            {
                // Unlike the boolean and colour keys, Type, Position and Direction are applied
                // without a parse check; the ConvertBack result is cast directly.
                lightSettings.Type = (lightType)lightTypeConverter.ConvertBack(value, null, null, null);
            }
            if (DisplaySettingsMap.TryGetValue(prefix + "_Position", out value))
            {
                lightSettings.Position =
                    (Point3D)pointStringConverter.ConvertBack(value, null, true, null);
            }
            if (DisplaySettingsMap.TryGetValue(prefix + "_Direction", out value))
            {
                Point3D direction =
                    pointStringConverter.ConvertBack(value, null, true, null) as Point3D;
                // The converter hands back a Point3D, so its coordinates are copied into a new
                // Vector3D for Direction.
                lightSettings.Direction = new Vector3D(direction.X, direction.Y, direction.Z);
            }
            bool stationary;
            if (DisplaySettingsMap.TryGetValue(prefix + "_Stationary", out value) &&
                Boolean.TryParse(value as string, out stationary))
            {
                lightSettings.Stationary = stationary;
            }
        }


        /// <summary>
        /// Saves the state of the CAD editor to Xml
        /// </summary>
        public void toXML(XObjectElement xml_object)
        {
            xml_object.Item("Active", Active);
            xml_object.Item("Stationary", Stationary);
            // Color is handed to Item as a WPF colour rather than packed into an ARGB int as on
            // the dictionary path.
            xml_object.Item("Color", Color);
            var light_converter = new LightTypeConverter();
            var light_type = (string)light_converter.Convert(Type, null, null, null);
            xml_object.Item("Type", light_type);
            XmlPersistenceExtension.Item(xml_object, "Position", Position);
            XmlPersistenceExtension.Item(xml_object, "Direction", Direction);
        }

        /// <summary>
        /// Loads the parameters from a previously saved xml element.
        /// </summary>
        public void fromXML(XObjectElement xml_object)
        {
            // Current values serve as defaults, so missing items leave the light unchanged.
            Active = xml_object.Item("Active", Active);
            Stationary = xml_object.Item("Stationary", Stationary);
            Color = xml_object.Item("Color", Color);
            var light_converter = new LightTypeConverter();
            // A missing Type falls back to the text "Directional" before conversion.
            var light_type_string = xml_object.Item("Type", "Directional");
            Type = (lightType)light_converter.ConvertBack(light_type_string, null, null, null);
            Position = XmlPersistenceExtension.Item(xml_object, "Position", Position);
            Direction = XmlPersistenceExtension.Item(xml_object, "Direction", Direction);
        }

        #region Accessors
        public bool Active
        {
            get { return _active; }
            set { _active = value; RaisePropertyChanged("Active"); }
        }
        public bool Stationary
        {
            get { return _stationary; }
            set { _stationary = value; RaisePropertyChanged("Stationary"); }
        }

        public Point3D Position
        {
            get { return _position; }
            set
            {
                // Each coordinate is clamped to [0, 1] into a fresh point, so the caller's
                // instance is never stored; (1.5, -0.2, 0.4) becomes (1, 0, 0.4).
                var point = new Point3D();
                point.X = Math.Max(Math.Min(value.X, 1.0), 0.0);
                point.Y = Math.Max(Math.Min(value.Y, 1.0), 0.0);
                point.Z = Math.Max(Math.Min(value.Z, 1.0), 0.0);
                _position = point;
                RaisePropertyChanged("Position");
            }
        }
        public Vector3D Direction
        {
            get { return _direction; }
            // Stored as given, so the caller and this object share one vector instance;
            // setLightSettings clones before assigning.
            set { _direction = value; RaisePropertyChanged("Direction"); }
        }
        public lightType Type
        {
            get { return _type; }
            set { _type = value; RaisePropertyChanged("Type"); }
        }
        public System.Windows.Media.Color Color
        {
            get { return _color; }
            set { _color = value; RaisePropertyChanged("Color"); }
        }
        #endregion
    }
}
