// Stand-in for the native holder of a native rigid-body path result (RF3 engine, native, not to be had): the object's
// address in its one field (see NativeHolder).
namespace std
{
    public unsafe struct RBPathResultHolder
    {
        public void* target;
    }
}
