using System;

namespace GeneralLib
{
    /// <summary>
    /// Type tests used when building search paths and value editors.
    /// </summary>
    public static class TypeExtension
    {
        /// <summary>
        /// Primitives, enums, strings, decimals, dates, times and GUIDs, and their nullable forms:
        /// values with no properties of their own to search further into.
        /// </summary>
        public static bool IsSimpleType(this Type type)
        {
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                type = underlying;
            }

            return type.IsPrimitive
                || type.IsEnum
                || type == typeof(string)
                || type == typeof(decimal)
                || type == typeof(DateTime)
                || type == typeof(DateTimeOffset)
                || type == typeof(TimeSpan)
                || type == typeof(Guid);
        }

        /// <summary>
        /// The integer and floating-point types and decimal, and their nullable forms.
        /// </summary>
        public static bool IsNumericType(this Type type)
        {
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                type = underlying;
            }

            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return !type.IsEnum;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Strings, characters and numbers: values a user can type into a text box. Booleans and
        /// enums are not.
        /// </summary>
        public static bool IsStringEditableType(this Type type)
        {
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
            {
                type = underlying;
            }

            if (type == typeof(string) || type == typeof(char) || type == typeof(decimal))
            {
                return true;
            }
            return type.IsPrimitive && type != typeof(bool) && type != typeof(IntPtr) && type != typeof(UIntPtr);
        }
    }
}
