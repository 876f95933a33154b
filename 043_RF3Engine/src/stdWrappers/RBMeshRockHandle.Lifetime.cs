namespace stdWrappers
{
    public sealed partial class RBMeshRockHandle
    {
        /// <summary>
        /// Takes the native RF3PathTracing::RB::RBMeshRock over (allocated with
        /// Module1.@new): the handle frees it when it is disposed or finalized.
        /// </summary>
        public unsafe RBMeshRockHandle(RF3PathTracing.RB.RBMeshRock* native) {
            pPtr = std.NativeHolder.Create<std.RBMeshRockHolder>(native);
        }

        ~RBMeshRockHandle() {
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
