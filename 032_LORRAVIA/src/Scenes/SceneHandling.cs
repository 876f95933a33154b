using System;
using System.Linq;
using System.Reflection;

namespace Scenes
{
    /// <summary>
    /// Making, reading and applying scene settings of any object.
    /// </summary>
    public static class SceneHandling
    {
        /// <summary>
        /// An empty setting for an object of the named type.
        /// </summary>
        public static SceneSettings GetSceneSettingsInstance(string name, string objectTypeName, string assemblyName)
        {
            return new SceneSettings
            {
                Name = name,
                objectTypeName = objectTypeName,
                assemblyName = assemblyName,
            };
        }

        /// <summary>
        /// The type the setting was taken from: looked up in its assembly (by full or short name),
        /// then in every loaded assembly; null when none has it.
        /// </summary>
        public static Type GetSceneSettingsType(SceneSettings sceneSettings)
        {
            if (string.IsNullOrEmpty(sceneSettings?.objectTypeName))
            {
                return null;
            }
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            Assembly named = assemblies.FirstOrDefault(a => a.FullName == sceneSettings.assemblyName || a.GetName().Name == sceneSettings.assemblyName);
            return named?.GetType(sceneSettings.objectTypeName)
                   ?? assemblies.Select(a => a.GetType(sceneSettings.objectTypeName)).FirstOrDefault(t => t != null);
        }

        /// <summary>
        /// The object's scene settings: through its applier when it has one, otherwise from its
        /// properties that carry SceneAttribute. Empty settings for no object.
        /// </summary>
        public static SceneSettings genericSceneSettingsGetter(object obj)
        {
            if (obj == null)
            {
                return new SceneSettings();
            }
            if (obj is IHasSceneSettings hasSettings)
            {
                return hasSettings.Applier.GetSceneSettings();
            }
            return new ReflectionSceneAttributeHelper<object>(obj, false).GetSceneSettings();
        }

        /// <summary>
        /// Puts the settings back on the object, the same way genericSceneSettingsGetter took them.
        /// </summary>
        public static void genericSceneSettingsSetter(object obj, SceneSettings sceneSettings)
        {
            if (obj == null || sceneSettings == null)
            {
                return;
            }
            if (obj is IHasSceneSettings hasSettings)
            {
                hasSettings.Applier.ApplySettings(sceneSettings);
                return;
            }
            new ReflectionSceneAttributeHelper<object>(obj, false).ApplySettings(sceneSettings);
        }

        /// <summary>
        /// The value as the type: as it is when it already fits, an enumeration from its name or
        /// number, otherwise through IConvertible. False when it can't be converted.
        /// </summary>
        public static bool TryConvertValue(object value, Type type, out object converted)
        {
            converted = null;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null)
            {
                return !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            }
            if (type.IsInstanceOfType(value))
            {
                converted = value;
                return true;
            }
            try
            {
                if (target.IsEnum)
                {
                    converted = value is string name ? Enum.Parse(target, name) : Enum.ToObject(target, value);
                    return true;
                }
                if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                {
                    converted = Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }
    }
}
