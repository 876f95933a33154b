/*
 * Appends the DisplayNameAttribute text of the named property on type to list; a missing property
 * or attribute adds nothing.
 */
using System;
using System.Collections;
using System.Reflection;

namespace LORRAVIA
{
    public static class DisplayNameExtension
    {
        public static void AddDisplayNameToList(this IList list, Type type, in string name)
        {
            string name_i = type.GetProperty(name)?.GetCustomAttribute<System.ComponentModel.DisplayNameAttribute>()?.DisplayName;
            if (name_i != null)
                list.Add(name_i);
        }
    }
}
