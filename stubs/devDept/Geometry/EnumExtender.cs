// Stand-in for devDept.Geometry.EnumExtender (outside library not served by any registry):
// the display name of an enum value.
using System;
using System.ComponentModel;
using System.Reflection;

namespace devDept.Geometry
{
    public static class EnumExtender
    {
        /// <summary>The value's [Description] text (or that of an attribute derived from it), else its name.</summary>
        public static string GetDisplayName(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            var description = field?.GetCustomAttribute<DescriptionAttribute>(true);
            return description != null ? description.Description : value.ToString();
        }
    }
}
