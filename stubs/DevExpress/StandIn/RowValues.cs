// Part of the stand-in for the outside library DevExpress WPF (not served by any registry): reads
// and writes the value of a row's field, named by a property path such as "Name" or "Layer.Name"
// (a DataRowView's columns count as properties).
using System;
using System.ComponentModel;
using System.Globalization;

namespace DevExpress.StandIn
{
    internal static class RowValues
    {
        public static object Get(object row, string path)
        {
            if (row == null || string.IsNullOrEmpty(path))
                return null;
            object current = row;
            foreach (var name in path.Split('.'))
            {
                if (current == null)
                    return null;
                var property = TypeDescriptor.GetProperties(current).Find(name, false);
                if (property == null)
                    return null;
                current = property.GetValue(current);
            }
            return current;
        }

        public static void Set(object row, string path, object value)
        {
            if (row == null || string.IsNullOrEmpty(path))
                return;
            int last = path.LastIndexOf('.');
            var owner = last < 0 ? row : Get(row, path.Substring(0, last));
            if (owner == null)
                return;
            var property = TypeDescriptor.GetProperties(owner).Find(path.Substring(last + 1), false);
            if (property == null || property.IsReadOnly)
                return;
            property.SetValue(owner, ConvertTo(value, property.PropertyType));
        }

        private static object ConvertTo(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target) && !target.IsEnum)
                return Convert.ChangeType(value, target, CultureInfo.CurrentCulture);
            var converter = TypeDescriptor.GetConverter(target);
            return converter.CanConvertFrom(value.GetType()) ? converter.ConvertFrom(null, CultureInfo.CurrentCulture, value) : value;
        }
    }
}
