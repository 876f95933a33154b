/*
 * Provides component-model helpers: an attribute that pairs a description with a file label, and a
 * lookup that reads a property's display name from either a PropertyDescriptor or a PropertyInfo.
 * The lookup returns null when no usable name is set.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace LORRAVIA
{
    [AttributeUsage(AttributeTargets.All)]
    public class DescriptionWithFileLabelAttribute : DescriptionAttribute
    {
        public DescriptionWithFileLabelAttribute(string description, string label)
            : base(description)
        {
            FileLabel = label;
        }

        public string FileLabel { get; private set; }
    }

    public class ComponentModelUtilities
    {
        public static string GetPropertyDisplayName(object descriptor)
        {
            var pd = descriptor as PropertyDescriptor;

            if (pd != null)
            {
                // The AttributeCollection indexer returns the Default instance when no
                // DisplayNameAttribute is present, so the comparison against Default filters that
                // case out.
                var displayName =
                    pd.Attributes[typeof(DisplayNameAttribute)] as DisplayNameAttribute;

                if (displayName != null
                    && displayName != DisplayNameAttribute.Default)
                    return displayName.DisplayName;
            }
            else
            {
                var pi = descriptor as PropertyInfo;

                if (pi != null)
                {
                    // Searches inherited attributes too and returns the first display name that is
                    // not the Default instance. Any descriptor that is neither of the two types
                    // falls through to null.
                    var attributes = pi.GetCustomAttributes(typeof(DisplayNameAttribute), true);
                    foreach (var o in attributes)
                    {
                        var displayName = o as DisplayNameAttribute;
                        if (displayName != null
                            && displayName != DisplayNameAttribute.Default)
                            return displayName.DisplayName;
                    }
                }
            }

            return null;
        }
    }
}
