/// <summary>
/// The native CM2 functions that the CM2 wrappers call by the names the native module gives them;
/// each hands on to the native mesher (stubs/CM2Native).
/// </summary>
internal unsafe partial class Module1
{
    /// <summary>
    /// Passes a stop request on to the running mesher.
    /// </summary>
    internal static void sf(CM2Native.CM2Base* p0)
    {
        CM2Native.CM2Base.Stop(p0);
    }
}
