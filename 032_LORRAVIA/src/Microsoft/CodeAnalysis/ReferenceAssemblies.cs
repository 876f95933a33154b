namespace Microsoft.CodeAnalysis
{
    using System;
    /// <summary>
    /// To be recognized by Microsoft.CodeCoverage package.
    /// </summary>
    internal sealed class EmbeddedAttribute : global::System.Attribute
    {
        /// <summary>
        /// Parameterless, so the attribute can be applied without arguments.
        /// </summary>
        public EmbeddedAttribute() { }
    }
}

namespace System.Runtime.CompilerServices
{
    using System;

    /// <summary>
    /// To be recognized by Microsoft.CodeCoverage package.
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Module, Inherited =false, AllowMultiple =false)]
    internal sealed partial class RefSafetyRulesAttribute : Attribute
    {
        public readonly int Version;

        /// <summary>
        /// AttributeUsage allows one instance per module that is not inherited; the constructor
        /// keeps the version it is given.
        /// </summary>
        public RefSafetyRulesAttribute(int version)
        {
            this.Version = version;
        }
    }
}
