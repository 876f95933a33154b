namespace stdWrappers
{
    public sealed partial class RBPathResultHandle
    {
        /// <summary>
        /// Takes the native RF3Engine::RBPathResult over (allocated with
        /// Module1.@new): the handle frees it when it is disposed or finalized.
        /// </summary>
        public unsafe RBPathResultHandle(RBPathResult* native) {
            pPtr = std.NativeHolder.Create<std.RBPathResultHolder>(native);
        }

        ~RBPathResultHandle() {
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
