/*
 * Reflection helpers that compare one type with another by identity, inheritance or interface
 * implementation, plus a search of all loaded assemblies for types assignable to a given type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace LORRAVIA
{
    public static class TypeExtensions
    {
        /// <summary>
        /// IsSubclassOf alone is false for the type itself, so equality is checked separately.
        /// </summary>
        public static Boolean IsOrIsSubclassOf(this Type thisType, Type comparisonType)
        {
            return (thisType == comparisonType) || thisType.IsSubclassOf(comparisonType);
        }

        /// <summary>
        /// True only when comparisonType is an interface other than thisType that thisType
        /// implements or extends.
        /// </summary>
        public static Boolean ImplementsInterface(this Type thisType, Type comparisonType)
        {
            return (comparisonType.IsInterface &&
                    (comparisonType != thisType) &&
                    comparisonType.IsAssignableFrom(thisType));
        }

        public static Boolean IsSubclassOfOrImplementsInterface(this Type thisType, Type comparisonType)
        {
            return (thisType.IsSubclassOf(comparisonType) ||
                    thisType.ImplementsInterface(comparisonType));
        }

        public static Boolean IsOrIsSubclassOfOrImplementsInterface(this Type thisType, Type comparisonType)
        {
            return (thisType == comparisonType) || thisType.IsSubclassOfOrImplementsInterface(comparisonType);
        }

        public static Boolean PassesFilter(this Type thisType, Tuple<Type, Boolean> typeFilter)
        {
            return thisType.PassesFilter(typeFilter.Item1, typeFilter.Item2);
        }

        /// <summary>
        /// Without subtypes only an exact match passes; with them the type itself, a base class or
        /// an implemented interface all pass.
        /// </summary>
        public static Boolean PassesFilter(this Type thisType, Type comparisonType, Boolean includeSubTypes)
        {
            if (includeSubTypes == false)
                return (thisType == comparisonType);

            return thisType.IsOrIsSubclassOfOrImplementsInterface(comparisonType);
        }


        /// <summary>
        /// extension method for finding all types in the loaded assemblies which can be derived from the called type
        /// </summary>
        public static IEnumerable<Type> GetAllDerivedTypes(this Type type, Boolean including_self)
        {
            if (type != null)
            {
                // The query is deferred, so the assemblies are scanned each time the result is
                // enumerated. With including_self false, IsSubclassOf is false for interfaces, so
                // an interface type yields no types; a null type yields an empty sequence.
                var result = AppDomain.CurrentDomain.GetAssemblies()
                                                    .SelectMany(domainAssembly => domainAssembly.GetTypes())
                                                    .Where(a => (type.IsAssignableFrom(a)) && (including_self || a.IsSubclassOf(type)) )
                                                    .Select(a => a);
                    
                return result.OfType<Type>();
            }
            return Enumerable.Empty<Type>();
        }

    }
}
