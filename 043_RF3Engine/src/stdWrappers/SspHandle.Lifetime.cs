namespace stdWrappers
{
    public sealed partial class SspHandle
    {
        /// <summary>
        /// Takes the native SSP over (allocated with
        /// Module1.@new): the handle frees it when it is disposed or finalized.
        /// </summary>
        public unsafe SspHandle(SSP* native) {
            pPtr = std.NativeHolder.Create<std.SspHolder>(native);
        }

        ~SspHandle() {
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
