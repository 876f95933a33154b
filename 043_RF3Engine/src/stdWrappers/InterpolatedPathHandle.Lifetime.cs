namespace stdWrappers
{
    public sealed partial class InterpolatedPathHandle
    {
        /// <summary>
        /// Takes the native RF3Engine::InterpolatedPath over (allocated with
        /// Module1.@new): the handle frees it when it is disposed or finalized.
        /// </summary>
        public unsafe InterpolatedPathHandle(InterpolatedPath* native) {
            pPtr = std.NativeHolder.Create<std.SampleUnit>(native);
        }

        ~InterpolatedPathHandle() {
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
