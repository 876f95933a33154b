using System;
using System.Collections.Generic;

namespace Scenes
{
    /// <summary>
    /// The saved state of one object of a view for a scene: the object's type (and the assembly
    /// it came from), its values by property name, the settings of the objects under it, and the
    /// name/value pairs the scene list shows for it.
    /// </summary>
    public class SceneSettings
    {
        /// <summary>
        /// The name the setting is found by among its siblings.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The full name of the type of the object the setting was taken from.
        /// </summary>
        public string objectTypeName { get; set; }

        /// <summary>
        /// The name of the assembly of that type.
        /// </summary>
        public string assemblyName { get; set; }

        /// <summary>
        /// Whether the setting belongs to the viewport layout rather than to the model's objects.
        /// </summary>
        public bool isViewportSetting { get; set; }

        /// <summary>
        /// The saved values, by property name.
        /// </summary>
        public List<Tuple<string, object>> settings { get; set; } = new List<Tuple<string, object>>();

        /// <summary>
        /// The settings of the objects under this one.
        /// </summary>
        public List<SceneSettings> childSettings { get; set; } = new List<SceneSettings>();

        /// <summary>
        /// Name and value pairs listed for the setting in the scene list.
        /// </summary>
        public List<Tuple<string, string>> settingsToDisplay { get; set; } = new List<Tuple<string, string>>();
    }
}
