namespace stdWrappers
{
    public sealed partial class BarrierImpactDataHandle
    {
        /// <summary>
        /// Takes the native BarrierImpactData over (allocated with
        /// Module1.@new): the handle frees it when it is disposed or finalized.
        /// </summary>
        public unsafe BarrierImpactDataHandle(BarrierImpactData* native) {
            pPtr = std.NativeHolder.Create<std.BarrierImpactDataHolder>(native);
        }

        ~BarrierImpactDataHandle() {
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
