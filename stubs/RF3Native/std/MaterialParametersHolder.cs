// Stand-in for the native holder of native path material parameters (RF3 engine, native, not to be had): the object's
// address in its one field (see NativeHolder).
namespace std
{
    public unsafe struct MaterialParametersHolder
    {
        public void* target;
    }
}
