// Stand-in for RF3PathTracing::RB::RigidBody, the rigid body of the RF3 engine (native, not to be
// had): the mass the wrapper reads and writes, in a block of the native size.
using System.Runtime.InteropServices;

namespace RF3PathTracing.RB
{
    [StructLayout(LayoutKind.Sequential, Size = 608)]
    public struct RigidBody
    {
        public double mass;

        /// <summary>
        /// Constructs a body in the storage given (no mass yet) and returns it.
        /// </summary>
        public static unsafe RigidBody* Construct(RigidBody* self)
        {
            *self = default(RigidBody);
            return self;
        }
    }
}
