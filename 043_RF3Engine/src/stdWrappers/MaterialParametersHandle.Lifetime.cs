namespace stdWrappers
{
    public sealed partial class MaterialParametersHandle
    {
        /// <summary>
        /// Takes the native RF3PathTracing::MaterialParameters over (allocated with
        /// Module1.@new): the handle frees it when it is disposed or finalized.
        /// </summary>
        public unsafe MaterialParametersHandle(RF3PathTracing.MaterialParameters* native) {
            pPtr = std.NativeHolder.Create<std.MaterialParametersHolder>(native);
        }

        ~MaterialParametersHandle() {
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
