namespace stdWrappers
{
    public sealed partial class SlopeMaterialHandle
    {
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
