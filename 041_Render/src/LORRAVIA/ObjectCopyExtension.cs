using System;

namespace LORRAVIA.ObjectExtension
{
    /// <summary>
    /// Copies of objects that can clone themselves (arrays among them), typed as the caller asks.
    /// </summary>
    public static class ObjectCopyExtension
    {
        /// <summary>
        /// A copy made by the object's Clone (for an array, a new array with the same elements).
        /// </summary>
        public static T Copy<T>(this T obj) where T : ICloneable
        {
            return (T)obj.Clone();
        }
    }
}
