using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace GeneralLib
{
    /// <summary>
    /// Finds the types that derive from (or implement) a given type, for the search services that
    /// group searchable types and for the listings of window classes.
    /// </summary>
    public static class ReflectionExtension
    {
        /// <summary>
        /// Every type of the given assemblies that can be assigned to <paramref name="baseType"/>
        /// (subclasses and implementers), with <paramref name="baseType"/> itself first when
        /// <paramref name="includeBaseType"/> is true.
        /// </summary>
        public static List<Type> FindAllDerivedTypes(this Type baseType, IEnumerable<Assembly> assemblies, bool includeBaseType)
        {
            var result = new List<Type>();
            if (includeBaseType)
                result.Add(baseType);
            foreach (Assembly assembly in assemblies)
            {
                foreach (Type type in GetLoadableTypes(assembly))
                {
                    if (type != baseType && baseType.IsAssignableFrom(type) && !result.Contains(type))
                        result.Add(type);
                }
            }
            return result;
        }

        /// <summary>
        /// The same search over every assembly loaded in the application domain.
        /// </summary>
        public static List<Type> FindAllDerivedTypes(this Type baseType, bool includeBaseType)
        {
            return baseType.FindAllDerivedTypes(AppDomain.CurrentDomain.GetAssemblies(), includeBaseType);
        }

        /// <summary>
        /// Adds to <paramref name="derivedTypes"/> every type of the loaded assemblies that derives
        /// from <paramref name="baseType"/>, leaving out <paramref name="baseType"/> itself.
        /// </summary>
        public static void FindAllDerivedTypes(Type baseType, ref HashSet<Type> derivedTypes)
        {
            if (derivedTypes == null)
                derivedTypes = new HashSet<Type>();
            derivedTypes.UnionWith(baseType.FindAllDerivedTypes(false));
        }

        /// <summary>
        /// The types of an assembly; when some of them cannot be loaded, the ones that can.
        /// </summary>
        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }
}
