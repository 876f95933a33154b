using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Scenes
{
    /// <summary>
    /// Reads the scenes of a project from its scene file (an XML file beside the project file).
    /// The file holds a "Scene" element per scene (attribute ID), each with the "SceneSettings"
    /// of the views; a setting has the attributes Name, objectTypeName, assemblyName and
    /// isViewportSetting, and holds "Setting" elements (attribute Name, the value as text),
    /// "Display" elements (attributes Name and Value) and the "SceneSettings" under it.
    /// </summary>
    public static class SceneSettingsSerializer
    {
        /// <summary>
        /// The scenes in the file, in file order. Values are kept as their text; applying a setting
        /// converts them to the property's type.
        /// </summary>
        public static List<SceneModel> Deserialize(string path)
        {
            var scenes = new List<SceneModel>();
            XDocument doc = XDocument.Load(path);
            foreach (XElement sceneElement in doc.Root.Elements("Scene"))
            {
                var scene = new SceneModel();
                if (Guid.TryParse((string)sceneElement.Attribute("ID"), out Guid id))
                {
                    scene.ID = id;
                }
                scene.SceneSettingsList.AddRange(sceneElement.Elements("SceneSettings").Select(ReadSceneSettings));
                scenes.Add(scene);
            }
            return scenes;
        }

        private static SceneSettings ReadSceneSettings(XElement element)
        {
            var sceneSettings = new SceneSettings
            {
                Name = (string)element.Attribute("Name"),
                objectTypeName = (string)element.Attribute("objectTypeName"),
                assemblyName = (string)element.Attribute("assemblyName"),
                isViewportSetting = (bool?)element.Attribute("isViewportSetting") ?? false,
            };
            foreach (XElement setting in element.Elements("Setting"))
            {
                sceneSettings.settings.Add(Tuple.Create((string)setting.Attribute("Name"), (object)setting.Value));
            }
            foreach (XElement display in element.Elements("Display"))
            {
                sceneSettings.settingsToDisplay.Add(Tuple.Create((string)display.Attribute("Name"), (string)display.Attribute("Value")));
            }
            sceneSettings.childSettings.AddRange(element.Elements("SceneSettings").Select(ReadSceneSettings));
            return sceneSettings;
        }
    }
}
