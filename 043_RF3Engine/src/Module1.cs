/*
 * Declares static fields pinned at fixed addresses and extern entry points that let managed code
 * call native routines. The entry points cover Win32 pointer encoding, C runtime memory, file and
 * exception helpers, and standard stream and locale operations. They also cover
 * Boost.Serialization archive and serializer plumbing, plus mesh, matrix, path and simulation
 * routines. No method here has a managed body, so every call crosses into native code with raw
 * pointers whose lifetime and ownership stay with the caller. Many constructor-style entries take
 * the storage to fill as their first argument and return a pointer of that same type, and many
 * have a Destroy or Release counterpart that must later run on that same storage.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using boost.archive;
using boost.archive.detail;
using boost.serialization;
using boost.serialization.typeid_system;
using boost.serialization.void_cast_detail;
using Eigen;
using Eigen.@internal;
using RF3PathSlopeMaterial;
using RF3PathTracing.LM;
using RF3Simulation;
using std;

#nullable enable
internal unsafe partial class Module1
{
    /// <summary>
    /// FixedAddressValueType keeps this static field at one address for its whole lifetime, so
    /// native code may keep a pointer to it across calls without the garbage collector moving it.
    /// The same attribute on every field below gives each of them that guarantee.
    /// </summary>
    [FixedAddressValueType]
    internal static int exitCodeValue;

    /// <summary>
    /// First of four b.Progress fields. Each is a separate static, so each has its own fixed
    /// address and a pointer to one never reaches another.
    /// </summary>
    [FixedAddressValueType]
    internal static b.Progress progressPrimary;

    [FixedAddressValueType]
    internal static b.Progress progressSecondary;

    [FixedAddressValueType]
    internal static int retryCount;

    /// <summary>
    /// A managed bool takes one byte in a field, so native code reading through this field's
    /// address sees a single byte, with zero meaning false.
    /// </summary>
    [FixedAddressValueType]
    internal static bool isCancelled;

    [FixedAddressValueType]
    internal static b.Progress progressTertiary;

    [FixedAddressValueType]
    internal static b.Progress progressQuaternary;

    /// <summary>
    /// Typed as a pointer to unmanaged parameterless function pointers. Dereferencing it gives a
    /// delegate*&lt;void&gt; that can be invoked directly, with no managed delegate in between.
    /// </summary>
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// Untyped native pointer; nothing in its declaration fixes what it points to, so any reader
    /// must know the real type before casting.
    /// </summary>
    [FixedAddressValueType]
    internal static void* exitContext;

    [FixedAddressValueType]
    internal static int exitDepth;

    /// <summary>
    /// Unsigned 64-bit count. It cannot go negative: in an unchecked context, decrementing it from
    /// zero wraps it to ulong.MaxValue.
    /// </summary>
    [FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;

    /// <summary>
    /// Same function-pointer typing as the end pointer above. Code that reads a range between the
    /// two must keep both pointing into the same block.
    /// </summary>
    [FixedAddressValueType]
    internal static delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// Win32 call that reverses EncodePointer. A value stored encoded must pass through this before
    /// it is dereferenced or invoked, or the result is not the original pointer.
    /// </summary>
    [DllImport("KERNEL32.dll")]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern void* DecodePointer(void* _Ptr);

    /// <summary>
    /// Win32 call that mixes a pointer with a per-process secret. The ReliabilityContract declares
    /// that it neither corrupts state nor fails, so it may be called inside a constrained execution
    /// region.
    /// </summary>
    [DllImport("KERNEL32.dll")]
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern void* EncodePointer(void* _Ptr);

    /// <summary>
    /// C runtime handler for an invalid argument that does not return to the caller. Code after a
    /// call to it is never reached.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _invalid_parameter_noinfo_noreturn();

    /// <summary>
    /// Returns, as an int, the byte size that the native runtime needs for an exception record. The
    /// caller reserves that much before registering an exception object.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    /// <summary>
    /// Raises a native C++ exception from the object at p0, described by the throw information at
    /// p1. Control does not come back to the next statement.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    /// <summary>
    /// Returns an int that tells whether the exception record at p0 is a rethrow. The caller uses
    /// it to decide whether to unregister with that flag.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxDetectRethrow(void* p0);

    /// <summary>
    /// Counterpart of __CxxRegisterExceptionObject. The int argument carries the rethrow result, so
    /// register and unregister must be paired on the same record.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __CxxUnregisterExceptionObject(void* p0, int p1);

    /// <summary>
    /// Filter used when catching a native exception. It takes the exception pointers, a type
    /// descriptor, an int adjustment and a handler pointer, and returns an int filter decision.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void delete(void* p0, ulong p1);

    /// <summary>
    /// Copies std::exception message data from p0 (the source) into p1 (the destination). The
    /// destination then owns its own copy, which __std_exception_destroy releases.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

    /// <summary>
    /// Carries no DllImport-free flags like its neighbours; it is a DllImport entry with Cdecl and
    /// SetLastError, so after a call the runtime saves the last Win32 error for
    /// Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ReleaseBuffer(sbyte* p0);

    /// <summary>
    /// The @ prefix lets the C# keyword new serve as a method name. It takes a byte count and
    /// returns raw native memory that is later freed with one of the delete overloads.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* @new(ulong p0);

    /// <summary>
    /// Registers the exception object at p0 with the record at p1 and returns an int status. It
    /// must be balanced by __CxxUnregisterExceptionObject.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxRegisterExceptionObject(void* p0, void* p1);

    /// <summary>
    /// C memmove: copies p2 bytes from p1 to p0 and returns p0. Unlike memcpy, it gives the right
    /// result when the two ranges overlap, for example when shifting items one slot right inside
    /// the same buffer.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* memmove(void* p0, void* p1, ulong p2);

    /// <summary>
    /// Takes a byte count next to the pointer, like the sized delete. The caller has to know the
    /// block's size at release time.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ReleaseMemory(void* p0, ulong p1);

    /// <summary>
    /// Frees what __std_exception_copy placed in the data block, so each copied block should reach
    /// this once.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __std_exception_destroy(__std_exception_data* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern ulong GetLocaleIdHash(locale.id* p0);

    /// <summary>
    /// MarshalAs U1 maps the native one-byte bool to the managed bool. Without it, default
    /// marshalling would read four bytes as a Win32 BOOL.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool IsCodecvtAlwaysNoConv(codecvt_base* p0);

    /// <summary>
    /// Returns a new RigidBody pointer built from p0. The caller owns the returned object and must
    /// release it separately from the source.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern RigidBody* CloneRigidBody(RigidBody* p0);

    /// <summary>
    /// Initializes the storage at p0 in place and returns a pointer of the same type.
    /// DestroyOutputStream undoes it.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern ch* InitializeOutputStream(ch* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyOutputStream(ch* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyStreamBase(db* p0);

    /// <summary>
    /// Reads up to p2 characters into the buffer at p1 and returns the count actually read. A count
    /// below p2 means the source ran short.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern long ReadStreamChars(cm* p0, sbyte* p1, long p2);

    /// <summary>
    /// Write counterpart of ReadStreamChars. It returns how many of the p2 characters were written,
    /// so callers compare that to p2 to detect a short write.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern long WriteStreamChars(cm* p0, sbyte* p1, long p2);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyStreamBuffer(cm* p0);

    /// <summary>
    /// Takes a state value and a one-byte bool flag, marshalled as U1.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void SetStreamState(db* p0, int p1, [MarshalAs(UnmanagedType.U1)] bool p2);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* GetStreamBufferPointer(cm* p0);

    /// <summary>
    /// Builds into p0 around the buffer p1, with a U1 bool flag and an int option, and returns a
    /// pointer of p0's type.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern ch* ConstructOutputStream(ch* p0, cm* p1, [MarshalAs(UnmanagedType.U1)] bool p2, int p3);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern db* InitializeStreamBase(db* p0);

    /// <summary>
    /// Seven-argument overload taking addresses of pointer and count slots. The single-argument
    /// overload below initializes p0 without supplying those slots.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void InitializeStreamBuffer(cm* p0, sbyte** p1, sbyte** p2, int* p3, sbyte** p4, sbyte** p5, int* p6);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void InitializeStreamBuffer(cm* p0);

    /// <summary>
    /// Takes three pointers that bound a get area: begin, current and end. They must lie within one
    /// buffer, in that order.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void SetStreamGetArea(cm* p0, sbyte* p1, sbyte* p2, sbyte* p3);

    /// <summary>
    /// Takes a conversion state and a source range given by two pointers. It reports through p4 the
    /// position where conversion stopped, and returns an int status.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int ConvertMultibyteState(dc* p0, _Mbstatet* p1, sbyte* p2, sbyte* p3, sbyte** p4);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern locale* CopyStreamBufferLocale(cm* p0, locale* p1);

    /// <summary>
    /// Builds into p0 and returns a pointer of the same type. DestroyStreamBuffer undoes it.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern cm* ConstructStreamBuffer(cm* p0);

    /// <summary>
    /// Receives the facet through a pointer to a facet pointer, so it can write a facet address
    /// into the caller's slot, and returns a ulong category.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern ulong GetFacetCategory(locale.facet** p0, locale* p1);

    /// <summary>
    /// Writes, through three out parameters, the addresses of a C stream's internal buffer pointers
    /// and count. It returns an int status.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int _get_stream_buffer_pointers(_iobuf* p0, sbyte*** p1, sbyte*** p2, int** p3);

    /// <summary>
    /// Returns the runtime type descriptor of the polymorphic object at p0 as an untyped pointer.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* __RTtypeid(void* p0);

    /// <summary>
    /// Win32 UTF-16 to multibyte conversion. The arguments are code page, flags, source, source
    /// length, output, output size, default char and a used-default flag. With a length of -1, the
    /// count includes the terminator: "héllo" to UTF-8 gives 7 bytes. Passing 0 as the output size
    /// returns the size needed without writing, and a return of 0 means failure, with the reason
    /// kept by SetLastError.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

    /// <summary>
    /// Returns raw native memory for p0 bytes. ReleaseMemory takes the pointer and a size back.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* AllocateMemory(ulong p0);

    /// <summary>
    /// C fwrite: writes p2 items of p1 bytes each from p0 and returns the number of whole items
    /// written. A return below p2 signals an error, for example 3 of 4 items of 8 bytes means only
    /// 24 bytes went out.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern ulong fwrite(void* p0, ulong p1, ulong p2, _iobuf* p3);

    /// <summary>
    /// Native dynamic cast helper. It takes the object pointer, an int offset, the source and
    /// target type descriptors and an int flag, and returns the adjusted pointer.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* __RTDynamicCast(void* p0, int p1, void* p2, void* p3, int p4);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyMesh(RF3Mesh* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern CStatsDistribution* InitializeStatsDistribution(CStatsDistribution* p0);

    /// <summary>
    /// Copy-constructs into p0 from p1 and returns a pointer of that type, so p0 must be storage
    /// that is not yet initialized.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern CStatsDistribution* CopyStatsDistribution(CStatsDistribution* p0, CStatsDistribution* p1);

    /// <summary>
    /// Opens a C stream from a narrow path and two int options. A null result must be checked
    /// before passing it to fwrite or fclose.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern _iobuf* OpenFile(sbyte* p0, int p1, int p2);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern locale._Locimp* GetGlobalLocale();

    /// <summary>
    /// Takes the lock object's storage and an int lock kind. Each acquire must be matched by
    /// ReleaseLock on the same object, or later acquirers block.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern _Lockit* AcquireLock(_Lockit* p0, int p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ReleaseLock(_Lockit* p0);

    /// <summary>
    /// C fclose: flushes and closes the stream and returns 0 on success. The stream pointer must
    /// not be used after the call, whatever the result.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int fclose(_iobuf* p0);

    /// <summary>
    /// The bool argument is marshalled as U1 to match native bool. The caster registered here is
    /// later removed through DestroyVoidCaster.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void RegisterVoidCaster(void_caster* p0, [MarshalAs(UnmanagedType.U1)] bool p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyVoidCaster(void_caster* p0);

    /// <summary>
    /// Takes two type descriptors and an object pointer and returns an adjusted pointer.
    /// DowncastPointer has the same shape for the opposite direction.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* UpcastPointer(extended_type_info* p0, extended_type_info* p1, void* p2);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void RegisterTypeInfo(extended_type_info* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyTypeInfo(extended_type_info* p0);

    /// <summary>
    /// Compares two type descriptors and returns a one-byte bool.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool CompareTypeInfo(extended_type_info* p0, extended_type_info* p1);

    /// <summary>
    /// Builds a type descriptor in place at p0 with a narrow string key, and returns a pointer of
    /// the same type. Registration and unregistration follow through RegisterTypeid and
    /// UnregisterTypeid.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern extended_type_info_typeid_0* ConstructTypeidInfo(extended_type_info_typeid_0* p0, sbyte* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyTypeidInfo(extended_type_info_typeid_0* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void RegisterTypeid(extended_type_info_typeid_0* p0, type_info* p1);

    /// <summary>
    /// Must run before DestroyTypeidInfo on the same descriptor, so that no registry entry keeps
    /// pointing at freed storage.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void UnregisterTypeid(extended_type_info_typeid_0* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern extended_type_info* GetExtendedTypeInfo(extended_type_info_typeid_0* p0, type_info* p1);

    /// <summary>
    /// First of two overloads. This one copies from an existing exception with an int argument; the
    /// next builds from an exception code and two narrow strings.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern archive_exception* ConstructArchiveException(archive_exception* p0, archive_exception* p1, int p2);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern archive_exception* ConstructArchiveException(archive_exception* p0, archive_exception._exception_code p1, sbyte* p2, sbyte* p3, int p4);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyArchiveException(archive_exception* p0);

    /// <summary>
    /// One-byte bool query on a serializer base.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool IsOutputSerializerReady(basic_serializer* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyOutputSerializerBase(basic_serializer* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern basic_serializer* CreateOutputSerializerBase(extended_type_info* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void RegisterOutputSerializer(basic_oarchive* p0, basic_oserializer* p1);

    /// <summary>
    /// Saves the object at p1 by value through a basic_oserializer. SavePointer below saves it
    /// through a pointer serializer instead, so object tracking and the type written differ.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void SaveObject(basic_oarchive* p0, void* p1, basic_oserializer* p2);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void SavePointer(basic_oarchive* p0, void* p1, basic_pointer_oserializer* p2);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern basic_oserializer* ConstructOutputSerializer(basic_oserializer* p0, extended_type_info* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyOutputSerializer(basic_oserializer* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern basic_pointer_oserializer* ConstructPointerOutputSerializer(basic_pointer_oserializer* p0, extended_type_info* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyPointerOutputSerializer(basic_pointer_oserializer* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyOutputArchiveImpl(ek* p0);

    /// <summary>
    /// Takes a narrow tag string. WriteArchiveEnd with the matching tag must follow, so that start
    /// and end marks balance in the output.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void WriteArchiveStart(ek* p0, sbyte* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void WriteArchiveEnd(ek* p0, sbyte* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void InitializeOutputArchive(ek* p0);

    /// <summary>
    /// First of eight SaveArchiveValue overloads on the same archive type. The C# compiler picks
    /// one by the pointer type of the second argument, so passing the wrong pointer type selects a
    /// different native entry rather than failing.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void SaveArchiveValue(ek* p0, tracking_type* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void SaveArchiveValue(ek* p0, class_name_type* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void SaveArchiveValue(ek* p0, version_type* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void SaveArchiveValue(ek* p0, object_reference_type* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void SaveArchiveValue(ek* p0, object_id_type* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void SaveArchiveValue(ek* p0, class_id_reference_type* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void SaveArchiveValue(ek* p0, class_id_optional_type* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void SaveArchiveValue(ek* p0, class_id_type* p1);

    /// <summary>
    /// Builds into p0 from a ulong value and returns a pointer of the same type.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern cg* ConstructClassId(cg* p0, ulong p1);

    /// <summary>
    /// Writes a ByteBuffer through the binary archive. LoadBinaryString is the reading counterpart.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void SaveBinaryString(hn* p0, ByteBuffer* p1);

    /// <summary>
    /// Builds a binary output archive in place over the stream p1, with uint flags, and returns a
    /// pointer of p0's type.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern hn* ConstructBinaryOutputArchive(hn* p0, ch* p1, uint p2);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyBinaryOutputArchive(hn* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ReleaseHandle(void* p0);

    /// <summary>
    /// Reports stream state as a one-byte bool. Callers test it before trusting values read from
    /// the stream.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool IsIosStreamGood(ios_base* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DisposeStreamBuffer(da* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern cm* GetStreamBufferLocale(db* p0);

    /// <summary>
    /// Input counterpart of ConstructOutputStream, with the same buffer, bool and int arguments.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern da* ConstructInputStream(da* p0, cm* p1, [MarshalAs(UnmanagedType.U1)] bool p2, int p3);

    /// <summary>
    /// Copy-construct overload: it builds p0 from p1. The one-argument overload further down
    /// default-constructs instead.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern PathPoint* ConstructPathPoint(PathPoint* p0, PathPoint* p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern long ReadStreamBytes(cm* p0, sbyte* p1, long p2);

    /// <summary>
    /// First of five ReadStreamValue overloads, chosen by the pointer type of the target (uint,
    /// bool, int, ulong, double). Each returns the stream pointer, so calls can be chained.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern da* ReadStreamValue(da* p0, uint* p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern da* ReadStreamValue(da* p0, bool* p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern long WriteStreamBytes(cm* p0, sbyte* p1, long p2);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern da* ReadStreamValue(da* p0, int* p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern da* ReadStreamValue(da* p0, ulong* p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern da* ReadStreamValue(da* p0, double* p1);

    /// <summary>
    /// Assigns p1 into an already constructed p0, unlike ConstructPathPoint, which expects storage
    /// that is not yet initialized.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern PathPoint* AssignPathPoint(PathPoint* p0, PathPoint* p1);

    /// <summary>
    /// Resizes block storage using two long dimensions.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ResizeBlockStorage(NativeBlock32B* p0, long p1, long p2);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern PathPoint* ConstructPathPoint(PathPoint* p0);

    /// <summary>
    /// Builds a matrix in place and returns its pointer. ReleaseMatrix undoes it.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern C3X3Matrix* ConstructMatrix(C3X3Matrix* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ReleaseMatrix(C3X3Matrix* p0);

    /// <summary>
    /// The caller supplies the result block as p1, and the call returns a pointer of that type. The
    /// same out-parameter shape holds for the second and third vector getters.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern NativeBlock24* GetMatrixFirstVector(C3X3Matrix* p0, NativeBlock24* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern NativeBlock24* GetMatrixSecondVector(C3X3Matrix* p0, NativeBlock24* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern NativeBlock24* GetMatrixThirdVector(C3X3Matrix* p0, NativeBlock24* p1);

    /// <summary>
    /// Builds a mesh into p0 from two source pointers. DestroyMesh is its counterpart, and
    /// ResetMesh returns the mesh pointer after resetting it.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern RF3Mesh* ConstructMesh(RF3Mesh* p0, CuObject* p1, vc* p2);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern RF3Mesh* ResetMesh(RF3Mesh* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern ulong GetMeshVertexCount(RF3Mesh* p0);

    /// <summary>
    /// Takes two ulong bounds and returns a ulong.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern ulong SetMeshRange(RF3Mesh* p0, ulong p1, ulong p2);

    /// <summary>
    /// Unsized overload of delete, taking only the pointer.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void delete(void* p0);

    /// <summary>
    /// Builds into the SSP storage at p0. SetSspValue then assigns a double to it.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern SSP* CreateSspPoint(SSP* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void SetSspValue(SSP* p0, double p1);

    /// <summary>
    /// Compares two type info data blocks and returns 0 when they describe the same type, in the
    /// manner of strcmp.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __std_type_info_compare(__std_type_info_data* p0, __std_type_info_data* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern double GetPathResultLength(RBPathResult* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern double GetPathResultCost(RBPathResult* p0);

    /// <summary>
    /// Writes the path points into the caller-supplied p1 and returns a pointer of that type. The
    /// length and cost getters return doubles directly.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern cr* GetPathResultPoints(RBPathResult* p0, cr* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* DowncastPointer(extended_type_info* p0, extended_type_info* p1, void* p2);

    /// <summary>
    /// Reading counterpart of WriteArchiveStart. It must be balanced by LoadArchiveEnd with the
    /// same tag.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void LoadArchiveStart(er* p0, sbyte* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void LoadArchiveEnd(er* p0, sbyte* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool IsPointerOutputSerializerReady(basic_serializer* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyPointerOutputSerializerBase(basic_serializer* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern basic_serializer* CreatePointerOutputSerializerBase(extended_type_info* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool IsInputSerializerReady(basic_serializer* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyInputSerializerBase(basic_serializer* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern basic_serializer* CreateInputSerializerBase(extended_type_info* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern basic_pointer_iserializer* ConstructPointerInputSerializer(basic_pointer_iserializer* p0, extended_type_info* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyPointerInputSerializer(basic_pointer_iserializer* p0);

    /// <summary>
    /// Builds the archive base in place with uint flags.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern basic_oarchive* ConstructOutputArchiveBase(basic_oarchive* p0, uint p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyOutputArchiveBase(basic_oarchive* p0);

    /// <summary>
    /// Marks the end of the archive preamble, so it belongs after setup and before objects are
    /// saved.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void EndOutputPreamble(basic_oarchive* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern basic_iarchive* ConstructInputArchiveBase(basic_iarchive* p0, uint p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyInputArchiveBase(basic_iarchive* p0);

    /// <summary>
    /// Removes an address from the input archive's tracking. ResetObjectAddress instead takes two
    /// addresses, to move tracking from one address to the other.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ForgetObjectAddress(basic_iarchive* p0, void* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void RegisterInputSerializer(basic_iarchive* p0, basic_iserializer* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void LoadObject(basic_iarchive* p0, void* p1, basic_iserializer* p2);

    /// <summary>
    /// Writes the library version into p1 and returns it.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern library_version_type* GetLibraryVersion(basic_iarchive* p0, library_version_type* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ResetObjectAddress(basic_iarchive* p0, void* p1, void* p2);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool IsPointerInputSerializerReady(basic_serializer* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyPointerInputSerializerBase(basic_serializer* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern basic_serializer* CreatePointerInputSerializerBase(extended_type_info* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern basic_iserializer* ConstructInputSerializer(basic_iserializer* p0, extended_type_info* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyInputSerializer(basic_iserializer* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void LoadBinaryString(el* p0, ByteBuffer* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void InitializeBinaryInputArchive(el* p0);

    /// <summary>
    /// Builds a binary input archive over the stream p1 with uint flags.
    /// InitializeBinaryInputArchive and DestroyBinaryInputArchive operate on the same storage.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern el* ConstructBinaryInputArchive(el* p0, da* p1, uint p2);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyBinaryInputArchive(el* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyInputPrimitiveBase(vj* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void SavePrimitiveString(xo* p0, ByteBuffer* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void InitializeOutputPrimitive(xo* p0);

    /// <summary>
    /// Builds the output primitive in place over a stream buffer, with a U1 bool flag.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xo* ConstructOutputPrimitive(xo* p0, cm* p1, [MarshalAs(UnmanagedType.U1)] bool p2);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyOutputPrimitive(xo* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyOutputPrimitiveBase(vg* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void LoadPrimitiveString(xp* p0, ByteBuffer* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void InitializeInputPrimitive(xp* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern xp* ConstructInputPrimitive(xp* p0, cm* p1, [MarshalAs(UnmanagedType.U1)] bool p2);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void DestroyInputPrimitive(xp* p0);

    /// <summary>
    /// Converts a 3x3 matrix into p1 and returns a one-byte bool, so a false result tells the
    /// caller not to use p1.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool RotationMatrixToQuaternion(C3X3Matrix* p0, ve* p1);

    /// <summary>
    /// Builds a triangle in place from three vector blocks and a U1 bool flag.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern RF3Triangle* ConstructTriangle(RF3Triangle* p0, NativeBlock24* p1, NativeBlock24* p2, NativeBlock24* p3, [MarshalAs(UnmanagedType.U1)] bool p4);

    /// <summary>
    /// Passes a path input of type axw to the lumped-mass manager. ApplyLumpedMassGeometry also
    /// takes an SSPType value.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ApplyLumpedMassPaths(LMSimulationManager* p0, axw* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ApplyLumpedMassGeometry(LMSimulationManager* p0, axu* p1, RockPathGeometryInput.SSPType p2);

    /// <summary>
    /// Takes a U1 bool and a ByteBuffer message.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ReportSimulationStatus(SimulationManager* p0, [MarshalAs(UnmanagedType.U1)] bool p1, ByteBuffer* p2);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void SetSimulationBounds(SimulationManager* p0, CuObject* p1, vc* p2);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ApplySimulationSettings(SimulationManager* p0, NativeVectorBuffer* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ApplySimulationEvents(SimulationManager* p0, zr* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ApplySimulationForces(SimulationManager* p0, axx* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ApplyMaterialStats(SimulationManager* p0, RF3MaterialStats* p1, [MarshalAs(UnmanagedType.U1)] bool p2);

    /// <summary>
    /// Takes two source pointers, a double and a ByteBuffer.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ConfigureSimulationRun(SimulationManager* p0, CuObject* p1, vc* p2, double p3, ByteBuffer* p4);

    /// <summary>
    /// Rigid-body counterparts of the lumped-mass calls, taking axv and axu inputs.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ApplyRigidBodyPaths(RBSimulationManager* p0, axv* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ApplyRigidBodyForces(RBSimulationManager* p0, axu* p1);

    /// <summary>
    /// Filter used during frame unwinding. It takes the Win32 exception pointers and returns an int
    /// filter decision.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    /// <summary>
    /// Returns the address of the slot holding the current exception context. __current_exception
    /// does the same for the exception object.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void** __current_exception_context();

    /// <summary>
    /// Ends the process through the C++ terminate path. Control does not come back.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void** __current_exception();

    /// <summary>
    /// Returns an untyped identifier pointer for the current fiber.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void* _getFiberPtrId();

    /// <summary>
    /// Runs the C runtime exit-time cleanup, such as atexit handlers and stream flushes, without
    /// ending the process.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    /// <summary>
    /// Suspends the calling thread for p0 milliseconds. A value of 0 gives up the rest of the time
    /// slice.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);

    /// <summary>
    /// Ends the process abnormally, without running exit-time cleanup.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void abort();

    /// <summary>
    /// Sets the stack-check cookie value. It has to run before any function that checks that
    /// cookie.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    /// <summary>
    /// One of four calls that guard one-time initialization of a static across threads: lock and
    /// unlock bracket the state check, wait blocks with a timeout in milliseconds, and notify wakes
    /// the waiting threads once initialization finishes.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _Init_thread_wait(uint p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _Init_thread_notify();

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _Init_thread_unlock();

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _Init_thread_lock();
}
#nullable restore
