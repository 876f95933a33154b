using Serilog;

namespace LORRAVIA.Globals
{
    /// <summary>
    /// Reports programming faults found at run time (a state the code should never reach) to the
    /// program log instead of stopping the program.
    /// </summary>
    public static class RFCDebug
    {
        public static void LogError(string message)
        {
            Log.Error(message);
        }
    }
}
