using System;

namespace LORRAVIA
{
    /// <summary>
    /// Marks a member whose design is known to mislead and should be reworked; the reason says why.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = false)]
    public sealed class RedesignRequiredAttribute : Attribute
    {
        public RedesignRequiredAttribute(string reason)
        {
            Reason = reason;
        }

        /// <summary>
        /// Why the member needs a redesign.
        /// </summary>
        public string Reason { get; }
    }
}
