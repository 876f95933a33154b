namespace stdWrappers
{
    public sealed partial class SlopeMaterialHandle
    {
        /// <summary>
        /// Takes the native RF3SlopeMaterial over (allocated with
        /// Module1.@new): the handle frees it when it is disposed or finalized.
        /// </summary>
        public unsafe SlopeMaterialHandle(RF3SlopeMaterial* native) {
            pPtr = std.NativeHolder.Create<std.SlopeMaterialHolder>(native);
        }

        ~SlopeMaterialHandle() {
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
