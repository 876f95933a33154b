using System;

namespace LORRAVIA
{
    /// <summary>
    /// Marks a material property whose value can be taken, block by block, from an imported block
    /// model instead of the single value entered for the material.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class BlockModelPropertyAttribute : Attribute
    {
    }
}
