// Stand-in for the native owning pointers (the holders) that the RF3 engine's managed handles
// keep their native objects in: a holder is one pointer-sized field with the object's address.
using System.Runtime.InteropServices;

namespace std
{
    public static class NativeHolder
    {
        /// <summary>
        /// A new holder of the type given, pointing at the native object.
        /// </summary>
        public static unsafe THolder* Create<THolder>(void* target) where THolder : unmanaged
        {
            THolder* holder = (THolder*)Marshal.AllocHGlobal(sizeof(THolder));
            *(void**)holder = target;
            return holder;
        }

        /// <summary>
        /// Frees the native object the holder points at (allocated by the module's operator new,
        /// on the process heap), then the holder. A null holder is left as it is.
        /// </summary>
        public static unsafe void Release<THolder>(THolder* holder) where THolder : unmanaged
        {
            if (holder == null)
            {
                return;
            }
            void* target = *(void**)holder;
            if (target != null)
            {
                Marshal.FreeHGlobal((System.IntPtr)target);
            }
            Marshal.FreeHGlobal((System.IntPtr)holder);
        }
    }
}
