using System;
using System.Linq;
using System.Reflection;

namespace Scenes
{
    /// <summary>
    /// Saves and restores the properties of an object that carry SceneAttribute, by reflection
    /// over the object's own (run-time) type.
    /// </summary>
    public class ReflectionSceneAttributeHelper<T> : ISceneSettingsApplier
    {
        private readonly T _object;
        private readonly bool _isViewportSetting;

        public ReflectionSceneAttributeHelper(T obj, bool isViewportSetting)
        {
            _object = obj;
            _isViewportSetting = isViewportSetting;
        }

        private PropertyInfo[] sceneProperties()
        {
            return _object.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                          .Where(p => p.GetIndexParameters().Length == 0 && Attribute.IsDefined(p, typeof(SceneAttribute)))
                          .ToArray();
        }

        /// <summary>
        /// A setting named after the object's type, with the value of each scene property.
        /// </summary>
        public SceneSettings GetSceneSettings()
        {
            Type type = _object.GetType();
            var sceneSettings = new SceneSettings
            {
                Name = type.ToString(),
                objectTypeName = type.ToString(),
                assemblyName = type.Assembly.GetName().Name,
                isViewportSetting = _isViewportSetting,
            };
            foreach (PropertyInfo property in sceneProperties())
            {
                if (property.CanRead)
                {
                    sceneSettings.settings.Add(Tuple.Create(property.Name, property.GetValue(_object)));
                }
            }
            return sceneSettings;
        }

        /// <summary>
        /// Sets each saved value on the scene property of the same name. A value that is not of the
        /// property's type is converted (enumerations from their names, numbers between types);
        /// one that can't be converted leaves the property as it is.
        /// </summary>
        public void ApplySettings(SceneSettings sceneSettings)
        {
            if (sceneSettings?.settings == null)
            {
                return;
            }
            PropertyInfo[] properties = sceneProperties();
            foreach (Tuple<string, object> setting in sceneSettings.settings)
            {
                PropertyInfo property = properties.FirstOrDefault(p => p.Name == setting.Item1);
                if (property == null || !property.CanWrite)
                {
                    continue;
                }
                if (SceneHandling.TryConvertValue(setting.Item2, property.PropertyType, out object value))
                {
                    property.SetValue(_object, value);
                }
            }
        }
    }
}
