// Stand-in for the native holder of native rigid-body simulation parameters (RF3 engine, native, not to be had): the object's
// address in its one field (see NativeHolder).
namespace std
{
    public unsafe struct SimulationParametersHolder
    {
        public void* target;
    }
}
