// Stand-in for the native holder of a native BarrierImpactData (RF3 engine, native, not to be had): the object's
// address in its one field (see NativeHolder).
namespace std
{
    public unsafe struct BarrierImpactDataHolder
    {
        public void* target;
    }
}
