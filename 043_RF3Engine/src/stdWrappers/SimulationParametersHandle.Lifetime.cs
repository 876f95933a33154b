namespace stdWrappers
{
    public sealed partial class SimulationParametersHandle
    {
        /// <summary>
        /// Takes the native RF3PathTracing::RB::SimulationParameters over (allocated with
        /// Module1.@new): the handle frees it when it is disposed or finalized.
        /// </summary>
        public unsafe SimulationParametersHandle(RF3PathTracing.RB.SimulationParameters* native) {
            pPtr = std.NativeHolder.Create<std.SimulationParametersHolder>(native);
        }

        ~SimulationParametersHandle() {
            Dispose(false);
        }

        /// <summary>
        /// Frees the native object and its holder; a second call finds nothing left to free.
        /// </summary>
        private unsafe void OnDispose() {
            std.NativeHolder.Release(pPtr);
            pPtr = null;
        }

        private void OnFinalize() {
            OnDispose();
        }
    }
}
