/*
 * Reserves 72 bytes of native layout, aligned by its long field, without exposing any members.
 * Destruct releases the native object by passing its pointer to Module1.ReleaseMatrix.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security;

[StructLayout(LayoutKind.Sequential, Size=72)]
[System.Runtime.CompilerServices.NativeCppClass()]
[System.Runtime.CompilerServices.UnsafeValueType()]
internal struct C3X3Matrix {
    private long alignment;
    
    #region operators
    /// <summary>Native type ~C3X3Matrix()</summary>
    [System.Runtime.CompilerServices.SpecialName()]
    public unsafe static void Destruct(C3X3Matrix* matrix) {
        Module1.ReleaseMatrix(matrix);
    }
    #endregion
}
