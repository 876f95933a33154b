/*
 * Gathers the rendering parameters of one viewport layout: material shading, a fixed array of
 * eight lights, edge settings and viewport settings. It copies them between instances and resets
 * them. It persists them either as one flat dictionary, where each group writes its own keys into
 * the shared map, or as an XML element with one child element per group. The lights array starts
 * empty and is filled by restore_light_defaults from the constructor, so every slot holds an
 * object before any other member reads it. Copies overwrite the values of the existing group
 * objects rather than replacing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using devDept.Geometry;
using devDept.Graphics;
using System.Windows.Media;
using System.Windows;
using System.Windows.Xps.Packaging;
using System.Xml.Linq;

namespace LORRAVIA {
    public class ViewportLayoutParameters {
        /// <summary>
        /// Fixes the length of the lights array and matches the Light1..Light8 accessors; the
        /// persistence loops use Lights.Length, which equals it.
        /// </summary>
        public const int MAX_NUM_LIGHTS = 8;

        private CADMaterialShadingSettings _materialShading = new CADMaterialShadingSettings();
        /// <summary>
        /// Slots stay null until restore_light_defaults fills them.
        /// </summary>
        private CADLightSettings[] _lights = new CADLightSettings[MAX_NUM_LIGHTS];

        private CADEdgeSettings _edgeSettings = new CADEdgeSettings();
        private CADViewportSettings _viewportSettings = new CADViewportSettings();

        public ViewportLayoutParameters() {
            restore_defaults();
        }

        /// <summary>
        /// Values are copied into this object's existing light instances, so objects already bound
        /// to Lights[i] keep receiving updates; other must hold all eight lights, which its
        /// constructor ensures.
        /// </summary>
        public void Copy(ViewportLayoutParameters other) {
            MaterialShading.Copy(other.MaterialShading);
            for (int l_it = 0; l_it < MAX_NUM_LIGHTS; l_it++) {
                setLightSettings(other.Lights[l_it], this.Lights[l_it]);
            }
            EdgeSettings.Copy(other.EdgeSettings);
            ViewportSettings.Copy(other.ViewportSettings);
        }

        /// <summary>
        /// All groups write into one flat map, so their key sets must stay distinct: lights use the
        /// LightN_ prefix and the other groups use fixed names such as Show_Edges or
        /// Brightness_Factor. A clashing key would be overwritten by the later writer.
        /// </summary>
        public virtual void LayoutParamsToDictionary(Dictionary<string, object> dictionaryMap) {
            for (int light_index = 0; light_index < this.Lights.Length; ++light_index) {
                this.Lights[light_index].toDictionary(dictionaryMap, light_index);
            }
            MaterialShading.toDictionary(dictionaryMap);
            EdgeSettings.toDictionary(dictionaryMap);
        }

        /// <summary>
        /// Mirrors the writer; keys absent from the map leave the matching settings unchanged.
        /// </summary>
        public virtual void LayoutParamsFromDictionary(Dictionary<string, object> DictionaryMap) {
            for (int light_index = 0; light_index < this.Lights.Length; ++light_index) {
                this.Lights[light_index].fromDictionary(DictionaryMap, light_index);
            }
            MaterialShading.fromDictionary(DictionaryMap);
            EdgeSettings.fromDictionary(DictionaryMap);
        }

        /// <summary>
        /// The lights are reset first because, during construction, this call allocates them; the
        /// material and edge resets then write their fields without notifications.
        /// </summary>
        public virtual void restore_defaults() {
            this.restore_light_defaults();
            this.MaterialShading.restore_defaults();
            this.EdgeSettings.restore_defaults();
        }

        public void RenderPresetToXML(XObjectElement xml_element, XDocumentWithMetadata xDoc) {
            // Produces LightSettings with children Light0..Light7, then MaterialSettings,
            // EdgeSettings and ViewportSettings; RenderPresetFromXML looks up these same names, so
            // they must match.
            var light_settings = new XObjectElement("LightSettings", typeof(CADLightSettings[]));
            for (int i = 0; i < Lights.Length; ++i) {
                var light_setting_info = new XObjectElement(String.Format("Light{0}", i), typeof(CADLightSettings));
                Lights[i].toXML(light_setting_info);
                light_settings.Add(light_setting_info);
            }
            xml_element.Add(light_settings);

            var material_settings = new XObjectElement("MaterialSettings", typeof(CADMaterialShadingSettings));
            this.MaterialShading.toXML(material_settings);
            xml_element.Add(material_settings);

            var edge_settings = new XObjectElement("EdgeSettings", typeof(CADEdgeSettings));
            this.EdgeSettings.toXML(edge_settings);
            xml_element.Add(edge_settings);

            var viewport_settings = new XObjectElement("ViewportSettings", typeof(CADViewportSettings));
            this.ViewportSettings.toXML(viewport_settings);
            xml_element.Add(viewport_settings);
        }

        public void RenderPresetFromXML(XObjectElement xml_element) {
            // xml layout light settings
            var light_settings_info_element = xml_element.Element("LightSettings");
            // Each group is optional: a missing element, or a missing LightN child, leaves those
            // settings as they are, so partial XML still loads.
            if (light_settings_info_element != null) {
                // Wraps the raw element so that the settings' fromXML can use the Item readers.
                var light_settings = new XObjectElement(light_settings_info_element);
                for (int i = 0; i < Lights.Length; ++i) {
                    var light_setting_info = light_settings.Element(string.Format("Light{0}", i));
                    if (light_setting_info != null) {
                        var wrapper = new XObjectElement(light_setting_info);
                        Lights[i].fromXML(wrapper);
                    }
                }
            }

            // xml layout material shading settings
            var material_setting_info = xml_element.Element("MaterialSettings");
            if (material_setting_info != null) {
                var material_settings = new XObjectElement(material_setting_info);
                this.MaterialShading.fromXML(material_settings);
            }

            // xml layout edge settings
            var edge_setting_info = xml_element.Element("EdgeSettings");
            if (edge_setting_info != null) {
                var edge_settings = new XObjectElement(edge_setting_info);
                this.EdgeSettings.fromXML(edge_settings);
            }

            // xml layout viewport settings
            var viewport_setting_info = xml_element.Element("ViewportSettings");
            if (viewport_setting_info != null) {
                var viewport_settings = new XObjectElement(viewport_setting_info);
                this.ViewportSettings.fromXML(viewport_settings);
            }
        }

        #region code to manage Lighting 
        /// <summary>
        /// Material properties adjustments to emulate 3d shading
        /// </summary>
        public CADMaterialShadingSettings MaterialShading {
            get { return _materialShading; }
            // Replaces the instance; holders of the old object no longer see changes made through
            // this property, and Copy then writes into the new one.
            set { _materialShading = value; }
        }

        /// <summary>
        /// Up to MAX_NUM_LIGHTS light sources to control scene lighting.
        /// </summary>
        public CADLightSettings[] Lights {
            // The reference is read-only, but callers can still reassign the array's slots.
            get { return _lights; }
        }
        public CADLightSettings Light1 {
            // Light1..Light8 are one-based names for slots 0..7.
            get { return Lights[0]; }
        }
        public CADLightSettings Light2 {
            get { return Lights[1]; }
        }
        public CADLightSettings Light3 {
            get { return Lights[2]; }
        }
        public CADLightSettings Light4 {
            get { return Lights[3]; }
        }
        public CADLightSettings Light5 {
            get { return Lights[4]; }
        }
        public CADLightSettings Light6 {
            get { return Lights[5]; }
        }
        public CADLightSettings Light7 {
            get { return Lights[6]; }
        }
        public CADLightSettings Light8 {
            get { return Lights[7]; }
        }

        public void restore_light_defaults() {
            for (int l_it = 0; l_it < MAX_NUM_LIGHTS; l_it++) {
                // Existing light objects are reused and only reset, so bindings to them survive a
                // reset.
                if (Lights[l_it] == null) {
                    Lights[l_it] = new CADLightSettings();
                }
                Lights[l_it].restore_default();
            }

            //Enable light 1 by default.
            Lights[0].Active = true;
            Lights[0].Stationary = true;
            Lights[0].Position = new Point3D(0, 0, 1.0);
        }

        /// <summary>
        /// Clones Position and Direction so the two lights share no point or vector instances; the
        /// Direction setter stores whatever instance it is given.
        /// </summary>
        public static void setLightSettings(CADLightSettings from, CADLightSettings to) {
            to.Active = from.Active;
            to.Color = from.Color;
            to.Type = from.Type;
            to.Position = from.Position.Clone() as Point3D;
            to.Direction = from.Direction.Clone() as Vector3D;
            to.Stationary = from.Stationary;
        }
        #endregion 

        #region Lighting Persistence Functions 

        /// <summary>
        /// Writes the same keys as CADLightSettings.toDictionary for the light at light_index. The
        /// colour is stored as a boxed int from ToArgb, which the reader parses through its text.
        /// </summary>
        protected virtual void lightSettingsToDictionary(Dictionary<string, object> DisplaySettingsMap, int light_index) {
            LightTypeConverter lightTypeConverter = new LightTypeConverter();
            PointStringConverter pointStringConverter = new PointStringConverter();
            {
                // light_index must lie in 0..7, or the array access throws
                // IndexOutOfRangeException.
                CADLightSettings lightSettings = this.Lights[light_index];
                string prefix = "Light" + light_index.ToString();
                string key = prefix + "_Active";
                DisplaySettingsMap[key] = lightSettings.Active.ToString();
                key = prefix + "_Color";
                System.Drawing.Color drawingColor = System.Drawing.Color.FromArgb(lightSettings.Color.A,
                    lightSettings.Color.R, lightSettings.Color.G, lightSettings.Color.B);
                DisplaySettingsMap[key] = drawingColor.ToArgb();

                key = prefix + "_Type";
                DisplaySettingsMap[key] = lightTypeConverter.Convert(lightSettings.Type, null, null, null);
                key = prefix + "_Position";
                DisplaySettingsMap[key] =
                    pointStringConverter.Convert(lightSettings.Position, null, true, null);
                key = prefix + "_Direction";
                DisplaySettingsMap[key] =
                    pointStringConverter.Convert(lightSettings.Direction, null, true, null);
                key = prefix + "_Stationary";
                DisplaySettingsMap[key] = lightSettings.Stationary.ToString();
            }
        }

        /// <summary>
        /// Same key handling as CADLightSettings.fromDictionary, applied to Lights[light_index]:
        /// the booleans and the colour are parse-checked, while Type, Position and Direction are
        /// converted without a check.
        /// </summary>
        protected virtual void lightSettingsFromDictionary(Dictionary<string, object> DisplaySettingsMap, int light_index) {
            LightTypeConverter lightTypeConverter = new LightTypeConverter();
            PointStringConverter pointStringConverter = new PointStringConverter();
            CADLightSettings lightSettings = this.Lights[light_index];
            object value;
            string prefix = "Light" + light_index.ToString(); 
            if (DisplaySettingsMap.TryGetValue(prefix + "_Active", out value)) {
                bool active = false;
                if (Boolean.TryParse(value as string, out active)) {
                    lightSettings.Active = active;
                }
            }
            {
                int colorCode;
                if (DisplaySettingsMap.TryGetValue(prefix + "_Color", out value) &&
                    Int32.TryParse(Convert.ToString(value), out colorCode)) {
                    var col = System.Drawing.Color.FromArgb(colorCode);
                    lightSettings.Color = System.Windows.Media.Color.FromArgb(col.A, col.R, col.G, col.B);
                }
            }
            if (DisplaySettingsMap.TryGetValue(prefix + "_Type", out value)) {
                lightSettings.Type = (lightType)lightTypeConverter.ConvertBack(value, null, null, null);
            }
            if (DisplaySettingsMap.TryGetValue(prefix + "_Position", out value)) {
                lightSettings.Position =
                    (Point3D)pointStringConverter.ConvertBack(value, null, true, null);
            }
            if (DisplaySettingsMap.TryGetValue(prefix + "_Direction", out value)) {
                Point3D direction =
                    pointStringConverter.ConvertBack(value, null, true, null) as Point3D;
                lightSettings.Direction = new Vector3D(direction.X, direction.Y, direction.Z);
            }
            bool stationary;
            if (DisplaySettingsMap.TryGetValue(prefix + "_Stationary", out value) &&
                Boolean.TryParse(value as string, out stationary)) {
                lightSettings.Stationary = stationary;
            }
        }
        #endregion

        #region Edge Settings
        public CADEdgeSettings EdgeSettings {
            get { return _edgeSettings; }
            // Replaces the instance as MaterialShading does; Copy and persistence then act on the
            // new object.
            set { _edgeSettings = value; }
        }
        #endregion

        #region Viewport Settings 
        public CADViewportSettings ViewportSettings {
            get { return _viewportSettings; }
            // Replaces the instance; the viewport settings written by RenderPresetToXML come from
            // whichever object is set here at save time.
            set { _viewportSettings = value; }
        }

        #endregion


        /// <summary>
        /// Plain flag without change notification; it starts as false.
        /// </summary>
        public bool skip_transparency_sorting { get; set; }
    }
}
