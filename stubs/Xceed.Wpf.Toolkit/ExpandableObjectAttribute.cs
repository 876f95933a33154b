// Stand-in for ExpandableObjectAttribute (outside library not served by any registry): marks a
// property whose value a property grid shows as an expandable set of its own properties.
using System;

namespace Xceed.Wpf.Toolkit.PropertyGrid.Attributes
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class ExpandableObjectAttribute : Attribute
    {
    }
}
