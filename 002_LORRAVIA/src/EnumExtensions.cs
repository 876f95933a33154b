/*
 * Reflection helpers for enum members. They read an attribute from the field that a value names,
 * and they build display text. GetDescription tries a DescriptionAttribute on the member first,
 * then a getter registered per enum type through RegisterEnumDescription, and finally the member's
 * ToString. The registrations sit in one static dictionary shared by all callers.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;

namespace LORRAVIA
{

    /// <summary>
    /// Attaches a Type to a single enum field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class TypeAttribute : Attribute
    {
        public Type Type;

        public TypeAttribute(Type type)
        {
            Type = type;
        }
    }

    public static class EnumExtension
    {
        static Dictionary<Type, Func<object, string>> _registeredEnumDescriptionGetters = new Dictionary<Type, Func<object, string>>();

        public static TAttribute GetAttribute<TAttribute>(this Enum value, Type enumType) where TAttribute : Attribute
        {
            TAttribute result = default(TAttribute);
            // Finds the field by value.ToString(). A combined flags value such as "A, B" names no
            // field, so the result is null.
            FieldInfo fi = enumType?.GetField(value.ToString());
            if (fi != null && fi.IsDefined(typeof(TAttribute), false))
            {
                result = (TAttribute)Attribute.GetCustomAttribute(fi, typeof(TAttribute), false);
            }

            return result;
        }

        public static TAttribute GetAttribute<TAttribute>(this Enum value) where TAttribute : Attribute
        {
            if (value != null)
            {
                return value.GetAttribute<TAttribute>(value.GetType());
            }
            return null;
        }

        public static string GetDescription(this Enum value)
        {
            // The ?. yields null when no field matches the name, which falls through to the
            // registered getter.
            DescriptionAttribute[] attributes = (DescriptionAttribute[])value.GetType().GetField(value.ToString())?.GetCustomAttributes(typeof(DescriptionAttribute), false);
            if (attributes != null && attributes.Length > 0)
            {
                return attributes[0].Description;
            }
            else
            {
                // The registered getter is consulted only when the member has no
                // DescriptionAttribute.
                if(_registeredEnumDescriptionGetters.TryGetValue(value.GetType(), out Func<object,string> descriptionGetter))
                {
                    var description = descriptionGetter(value);
                    return description;
                }

                return value.ToString();
            }
        }

        /// <summary>
        /// Extension form of EnumViewConverter.GetEnumDescription.
        /// </summary>
        public static string GetEnumDescription(this Enum value)
        {
            return EnumViewConverter.GetEnumDescription(value);
        }

        /// <summary>
        /// Extension form of EnumViewConverter.GetEnumFileLabel.
        /// </summary>
        public static string GetEnumFileLabel(this Enum value)
        {
            return EnumViewConverter.GetEnumFileLabel(value);
        }

        public static void RegisterEnumDescription<T>(Func<object, string> descriptionGetter) where T : Enum
        {
            // Dictionary.Add throws ArgumentException if the same enum type is registered twice.
            _registeredEnumDescriptionGetters.Add(typeof(T), descriptionGetter);
        }
    }
}
