namespace stdWrappers
{
    public sealed partial class MaterialRegionHandle
    {
        /// <summary>
        /// Takes the native RF3MaterialRegion over (allocated with
        /// Module1.@new): the handle frees it when it is disposed or finalized.
        /// </summary>
        public unsafe MaterialRegionHandle(RF3MaterialRegion* native) {
            pPtr = std.NativeHolder.Create<std.MaterialRegionHolder>(native);
        }

        ~MaterialRegionHandle() {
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
