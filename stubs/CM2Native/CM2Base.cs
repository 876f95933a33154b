// Stand-in for CM2Base, the native base of every CM2 mesher (native meshing kernel, not to be had):
// the wrappers keep its address to pass a stop request on to a running mesher. The stand-in never
// runs a mesher, so there is nothing to stop.
namespace CM2Native
{
    public struct CM2Base
    {
        /// <summary>
        /// Asks the mesher to stop its run at the next chance; the stand-in has no run to stop.
        /// </summary>
        public static unsafe void Stop(CM2Base* mesher)
        {
        }
    }
}
