/*
 * Common base for the marshaling cleanup nodes. It holds no instance state, and every subclass and
 * instance shares the static _Needs_Context flag.
 */
namespace msclr.interop
{
    using System.CodeDom.Compiler;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.ConstrainedExecution;
    
    /// <summary>RAII Marshalling Resource Deconstructor</summary>
    internal class context_node_base
    {
        
        #region constructors
        /// <summary>Default constructor</summary>
        public context_node_base() {
        }
        #endregion
        
        #region public static fields
        public static bool _Needs_Context = true;
        #endregion
    }
}
