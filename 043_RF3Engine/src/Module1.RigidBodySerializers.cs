/*
 * Supplies the small static hooks that a Boost.Serialization-style archive layer calls for rigid
 * bodies, rock path inputs, mesh and sphere rocks, spheres, triangles, Eigen blocks and several
 * std containers. For most native block types the file gives a group of the same shape: constant
 * boolean queries, a version writer, a factory that hands back the shared instance from the
 * matching Get*Instance call, and sometimes a destroy hook or a load hook. Load hooks take the
 * generic archive and an untyped object pointer, cast both to concrete types and forward to a body
 * routine elsewhere in Module1. Initialize*Cache methods copy shared instances into static fields,
 * and the Allocate*Array helpers turn an element count into an overflow-guarded byte request.
 */
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// Returns a constant false and never reads e, so the answer is the same for every Akz block;
    /// the paired IsTrackingEnabledAkz below returns the opposite constant.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingDisabledAkz(boost.archive.detail.NativeBlock24Slot51* e)
    {
        return false;
    }

    /// <summary>
    /// Stores the integer 1 into the first four bytes of g and hands the same pointer back, so the
    /// caller gets its own slot filled rather than a new object. Akz, Aol and Aom are the only
    /// writers in this file that store 1; every other WriteVersion hook here stores 0.
    /// </summary>
    internal static unsafe boost.archive.version_type* WriteVersionOneAkz(boost.archive.detail.NativeBlock24Slot51* e, boost.archive.version_type* g)
    {
        *(int*)g = 1;
        return g;
    }

    /// <summary>
    /// Constant true regardless of e; callers that branch on it will take the same path for every
    /// Akz instance.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingEnabledAkz(boost.archive.detail.NativeBlock24Slot51* e)
    {
        return true;
    }

    /// <summary>
    /// Allocates nothing itself: it forwards to GetAkzInstance, so repeated calls yield whatever
    /// pointer that routine returns, and the caller must not free it through this path.
    /// </summary>
    internal static unsafe boost.archive.detail.NativeBlock24Slot51* CreateAkz()
    {
        return GetAkzInstance();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingDisabledAla(boost.archive.detail.NativeBlock24Slot48* e)
    {
        return false;
    }

    internal static unsafe boost.archive.version_type* WriteVersionZeroAla(boost.archive.detail.NativeBlock24Slot48* e, boost.archive.version_type* g)
    {
        *(int*)g = 0;
        return g;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingEnabledAla(boost.archive.detail.NativeBlock24Slot48* e)
    {
        return true;
    }

    internal static unsafe boost.archive.detail.NativeBlock24Slot48* CreateAla()
    {
        return GetAlaInstance();
    }

    /// <summary>
    /// Despite the Akz in the method name, this fills alaCache from GetAlaInstance; the Akz
    /// instance goes into akzPool through InitializeAkzPool below.
    /// </summary>
    internal static unsafe void InitializeAkzCache()
    {
        alaCache = GetAlaInstance();
    }

    internal static unsafe void InitializeAkzPool()
    {
        akzPool = GetAkzInstance();
    }

    internal static unsafe void InitializeGbvCache()
    {
        gbvCache = GetGbvInstance();
    }

    /// <summary>
    /// The archive is cast to binary_iarchive and x to RockPathInput without any check, so the
    /// caller must pass a binary input archive and a pointer to a real RockPathInput; e is ignored.
    /// file_version is forwarded unchanged so the body can branch on the stored format.
    /// </summary>
    internal static unsafe void LoadRockPathInput(boost.archive.detail.NativeBlockAkx* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
    {
        SerializeRockPathInput((RF3PathTracing.LM.RockPathInput*)x, (boost.archive.binary_iarchive*)ar, file_version);
    }

    internal static unsafe void InitializeHlpCache()
    {
        hlpCache = GetHlpInstance();
    }

    /// <summary>
    /// Same adapter shape as LoadRockPathInput, but for the RB variant of the path input; a binary
    /// archive is required here too.
    /// </summary>
    internal static unsafe void LoadRbRockPathInput(boost.archive.detail.NativeBlockAkw* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
    {
        SerializeRbRockPathInput((RF3PathTracing.RB.RBRockPathInput*)x, (boost.archive.binary_iarchive*)ar, file_version);
    }

    internal static unsafe void InitializeHqsCache()
    {
        hqsCache = GetHqsInstance();
    }

    /// <summary>
    /// Note the argument order flips here: the archive comes first and the object second, unlike
    /// the Serialize* calls above where the object leads.
    /// </summary>
    internal static unsafe void LoadUnorderedValue(boost.archive.detail.NativeBlockAkv* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
    {
        LoadUnorderedValueItems((boost.archive.binary_iarchive*)ar, (std.SampleUnit*)x, file_version);
    }

    internal static unsafe void InitializeIpeCache()
    {
        ipeCache = GetIpeInstance();
    }

    /// <summary>
    /// Hands back the Alq instance reinterpreted as a basic_iserializer, so the Alh block resolves
    /// to the same object that CreateAlqFromHa returns; the cast assumes that object begins with a
    /// basic_iserializer layout.
    /// </summary>
    internal static unsafe boost.archive.detail.basic_iserializer* GetIserializerAlh(boost.archive.detail.NativeBlockAlh* e)
    {
        return (boost.archive.detail.basic_iserializer*)GetAlqInstance();
    }

    internal static unsafe boost.archive.detail.NativeBlockAlh* CreateAlh()
    {
        return GetAlhInstance();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingDisabledAlj(boost.archive.detail.NativeBlock24Slot28* e)
    {
        return false;
    }

    /// <summary>
    /// Writes version 0 into g; with the constant queries around it, the Alj group differs from Akz
    /// only in this stored number and in having a destroy hook.
    /// </summary>
    internal static unsafe boost.archive.version_type* WriteVersionZeroAlj(boost.archive.detail.NativeBlock24Slot28* e, boost.archive.version_type* g)
    {
        *(int*)g = 0;
        return g;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingEnabledAlj(boost.archive.detail.NativeBlock24Slot28* e)
    {
        return true;
    }

    /// <summary>
    /// Reinterprets the raw address as a JlObject and passes it to DestroyJl; the address must
    /// point at a JlObject or the destroy routine will read the wrong layout.
    /// </summary>
    internal static unsafe void DestroyJlAddress(boost.archive.detail.NativeBlock24Slot28* e, void* address)
    {
        DestroyJl((std.JlObject*)address);
    }

    internal static unsafe boost.archive.detail.NativeBlock24Slot28* CreateAlj()
    {
        return GetAljInstance();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingDisabledAlk(boost.archive.detail.NativeBlock24Slot29* e)
    {
        return false;
    }

    internal static unsafe boost.archive.version_type* WriteVersionZeroAlk(boost.archive.detail.NativeBlock24Slot29* e, boost.archive.version_type* g)
    {
        *(int*)g = 0;
        return g;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingEnabledAlk(boost.archive.detail.NativeBlock24Slot29* e)
    {
        return true;
    }

    /// <summary>
    /// Same destroy adapter for CtObject; the block pointer e is not consulted.
    /// </summary>
    internal static unsafe void DestroyCtAddress(boost.archive.detail.NativeBlock24Slot29* e, void* address)
    {
        DestroyCt((std.CtObject*)address);
    }

    internal static unsafe boost.archive.detail.NativeBlock24Slot29* CreateAlk()
    {
        return GetAlkInstance();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingDisabledAll(boost.archive.detail.NativeBlock24Slot23* e)
    {
        return false;
    }

    internal static unsafe boost.archive.version_type* WriteVersionZeroAll(boost.archive.detail.NativeBlock24Slot23* e, boost.archive.version_type* g)
    {
        *(int*)g = 0;
        return g;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingEnabledAll(boost.archive.detail.NativeBlock24Slot23* e)
    {
        return true;
    }

    /// <summary>
    /// Destroy adapter for CuObject, following the same cast-and-forward pattern as the Jl and Ct
    /// hooks.
    /// </summary>
    internal static unsafe void DestroyCuAddress(boost.archive.detail.NativeBlock24Slot23* e, void* address)
    {
        DestroyCu((std.CuObject*)address);
    }

    internal static unsafe boost.archive.detail.NativeBlock24Slot23* CreateAll()
    {
        return GetAllInstance();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingDisabledAlm(boost.archive.detail.NativeBlock24Slot16* e)
    {
        return false;
    }

    internal static unsafe boost.archive.version_type* WriteVersionZeroAlm(boost.archive.detail.NativeBlock24Slot16* e, boost.archive.version_type* g)
    {
        *(int*)g = 0;
        return g;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingEnabledAlm(boost.archive.detail.NativeBlock24Slot16* e)
    {
        return true;
    }

    internal static unsafe void DestroyJhAddress(boost.archive.detail.NativeBlock24Slot16* e, void* address)
    {
        DestroyJh((std.JhObject*)address);
    }

    internal static unsafe boost.archive.detail.NativeBlock24Slot16* CreateAlm()
    {
        return GetAlmInstance();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingDisabledAln(boost.archive.detail.NativeBlock24Slot32* e)
    {
        return false;
    }

    internal static unsafe boost.archive.version_type* WriteVersionZeroAln(boost.archive.detail.NativeBlock24Slot32* e, boost.archive.version_type* g)
    {
        *(int*)g = 0;
        return g;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingEnabledAln(boost.archive.detail.NativeBlock24Slot32* e)
    {
        return true;
    }

    internal static unsafe void DestroyJfAddress(boost.archive.detail.NativeBlock24Slot32* e, void* address)
    {
        DestroyJf((std.JfObject*)address);
    }

    internal static unsafe boost.archive.detail.NativeBlock24Slot32* CreateAln()
    {
        return GetAlnInstance();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingDisabledAlo(boost.archive.detail.NativeBlock24Slot30* e)
    {
        return false;
    }

    internal static unsafe boost.archive.version_type* WriteVersionZeroAlo(boost.archive.detail.NativeBlock24Slot30* e, boost.archive.version_type* g)
    {
        *(int*)g = 0;
        return g;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingEnabledAlo(boost.archive.detail.NativeBlock24Slot30* e)
    {
        return true;
    }

    internal static unsafe void DestroyJdAddress(boost.archive.detail.NativeBlock24Slot30* e, void* address)
    {
        DestroyJd((std.JdObject*)address);
    }

    internal static unsafe boost.archive.detail.NativeBlock24Slot30* CreateAlo()
    {
        return GetAloInstance();
    }

    /// <summary>
    /// Treats the first eight bytes of the Alp block as a stored pointer and frees it through
    /// delete when it is non-zero.
    /// </summary>
    internal static unsafe void ReleaseAlpHandle(boost.archive.detail.NativeBlockAlp* e)
    {
        // The long is widened to ulong so the zero test and the later cast to void* operate on the
        // full 64-bit value.
        ulong g = (ulong)(*(long*)e);
        // A zero field means nothing was stored, so delete is skipped; the field itself is left
        // unchanged after a release.
        if (0ul != g)
        {
            delete((void*)g);
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingDisabledAlq(boost.archive.detail.NativeBlock24Slot10* e)
    {
        return false;
    }

    internal static unsafe boost.archive.version_type* WriteVersionZeroAlq(boost.archive.detail.NativeBlock24Slot10* e, boost.archive.version_type* g)
    {
        *(int*)g = 0;
        return g;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingEnabledAlq(boost.archive.detail.NativeBlock24Slot10* e)
    {
        return true;
    }

    /// <summary>
    /// Frees address through delete together with the fixed byte count 608; that count must match
    /// the size the object was allocated with, since the size is passed along with the pointer.
    /// </summary>
    internal static unsafe void DestroyAlqBlock(boost.archive.detail.NativeBlock24Slot10* e, void* address)
    {
        delete(address, 608ul);
    }

    /// <summary>
    /// Returns the same instance as CreateAlqFromHaAlt further down and GetIserializerAlh above;
    /// all three go through GetAlqInstance.
    /// </summary>
    internal static unsafe boost.archive.detail.NativeBlock24Slot10* CreateAlqFromHa()
    {
        return GetAlqInstance();
    }

    /// <summary>
    /// Casts to xml_iarchive rather than binary_iarchive, so this hook is only valid for XML input
    /// archives; the work happens in LoadXmlJdBody.
    /// </summary>
    internal static unsafe void LoadXmlJd(boost.archive.detail.NativeBlock24Slot30* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
    {
        LoadXmlJdBody((boost.archive.xml_iarchive*)ar, (std.JdObject*)x, file_version);
    }

    /// <summary>
    /// Stores the Alo instance in eucCache; the cache names do not follow the block names, so match
    /// them by the Get call, not by letters.
    /// </summary>
    internal static unsafe void InitializeEucCache()
    {
        eucCache = GetAloInstance();
    }

    internal static unsafe void LoadXmlJf(boost.archive.detail.NativeBlock24Slot32* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
    {
        LoadXmlJfBody((boost.archive.xml_iarchive*)ar, (std.JfObject*)x, file_version);
    }

    internal static unsafe void InitializeDvvCache()
    {
        dvvCache = GetAlnInstance();
    }

    /// <summary>
    /// Unlike the other XML loaders here, file_version is dropped and only the archive and JhObject
    /// are passed on, so the Jh body cannot vary by stored version.
    /// </summary>
    internal static unsafe void LoadXmlJh(boost.archive.detail.NativeBlock24Slot16* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
    {
        LoadXmlJhItems((boost.archive.xml_iarchive*)ar, (std.JhObject*)x);
    }

    internal static unsafe void InitializeIdwCache()
    {
        idwCache = GetAlmInstance();
    }

    internal static unsafe void LoadXmlCu(boost.archive.detail.NativeBlock24Slot23* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
    {
        LoadXmlCuBody((boost.archive.xml_iarchive*)ar, (std.CuObject*)x, file_version);
    }

    internal static unsafe void InitializeJpiCache()
    {
        jpiCache = GetAllInstance();
    }

    internal static unsafe void LoadXmlCt(boost.archive.detail.NativeBlock24Slot29* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
    {
        LoadXmlCtBody((boost.archive.xml_iarchive*)ar, (std.CtObject*)x, file_version);
    }

    internal static unsafe void InitializeElbCache()
    {
        elbCache = GetAlkInstance();
    }

    internal static unsafe void LoadXmlJl(boost.archive.detail.NativeBlock24Slot28* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
    {
        LoadXmlJlBody((boost.archive.xml_iarchive*)ar, (std.JlObject*)x, file_version);
    }

    internal static unsafe void InitializeJdmCache()
    {
        jdmCache = GetAljInstance();
    }

    internal static unsafe void InitializeHqgCache()
    {
        hqgCache = GetAlhInstance();
    }

    /// <summary>
    /// RigidBody is read from an XML archive, while the rock path inputs, mesh rocks and sphere
    /// rocks in this file are read through binary archive casts; passing the wrong archive kind is
    /// not detected here.
    /// </summary>
    internal static unsafe void LoadRigidBody(boost.archive.detail.NativeBlock24Slot10* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
    {
        SerializeRigidBody((RigidBody*)x, (boost.archive.xml_iarchive*)ar, file_version);
    }

    internal static unsafe void InitializeGvwCache()
    {
        gvwCache = GetAlqInstance();
    }

    internal static unsafe boost.archive.detail.NativeBlock24Slot10* CreateAlqFromHaAlt()
    {
        return GetAlqInstance();
    }

    /// <summary>
    /// Builds a default-initialised MplCf and passes it as a fourth argument to LoadXmlJdItems;
    /// nothing is read from it in this method, so only its type distinguishes the call.
    /// </summary>
    internal static unsafe void LoadXmlJdBody(boost.archive.xml_iarchive* ar, std.JdObject* t, uint file_version)
    {
        boost.mpl.MplCf e = default(boost.mpl.MplCf);
        LoadXmlJdItems(ar, t, file_version, e);
    }

    /// <summary>
    /// Same pattern as LoadXmlJdBody for JfObject: a default MplCf is created on the stack and
    /// handed to the item loader with file_version.
    /// </summary>
    internal static unsafe void LoadXmlJfBody(boost.archive.xml_iarchive* ar, std.JfObject* t, uint file_version)
    {
        boost.mpl.MplCf e = default(boost.mpl.MplCf);
        LoadXmlJfItems(ar, t, file_version, e);
    }

    internal static unsafe void LoadXmlCuBody(boost.archive.xml_iarchive* ar, std.CuObject* t, uint file_version)
    {
        boost.mpl.MplCf e = default(boost.mpl.MplCf);
        LoadXmlCuItems(ar, t, file_version, e);
    }

    internal static unsafe void LoadXmlCtBody(boost.archive.xml_iarchive* ar, std.CtObject* t, uint file_version)
    {
        boost.mpl.MplCf e = default(boost.mpl.MplCf);
        LoadXmlCtItems(ar, t, file_version, e);
    }

    internal static unsafe void LoadXmlJlBody(boost.archive.xml_iarchive* ar, std.JlObject* t, uint file_version)
    {
        boost.mpl.MplCf e = default(boost.mpl.MplCf);
        LoadXmlJlItems(ar, t, file_version, e);
    }

    /// <summary>
    /// The Ame block's input serializer is the Aml instance, which is the one LoadMeshRock and
    /// DestroyMeshRock are attached to.
    /// </summary>
    internal static unsafe boost.archive.detail.basic_iserializer* GetIserializerAme(boost.archive.detail.NativeBlock16Slot02* e)
    {
        return (boost.archive.detail.basic_iserializer*)GetAmlInstance();
    }

    internal static unsafe boost.archive.detail.NativeBlock16Slot02* CreateAme()
    {
        return GetAmeInstance();
    }

    /// <summary>
    /// The Amf block resolves to the Amk instance, the one paired with the sphere rock hooks.
    /// </summary>
    internal static unsafe boost.archive.detail.basic_iserializer* GetIserializerAmf(boost.archive.detail.NativeBlock16Slot03* e)
    {
        return (boost.archive.detail.basic_iserializer*)GetAmkInstance();
    }

    internal static unsafe boost.archive.detail.NativeBlock16Slot03* CreateAmf()
    {
        return GetAmfInstance();
    }

    /// <summary>
    /// Output side: the Amg block yields the Amj instance cast to basic_oserializer, so Amj must
    /// begin with that layout.
    /// </summary>
    internal static unsafe boost.archive.detail.basic_oserializer* GetOserializerAmg(boost.archive.detail.NativeBlockAmg* e)
    {
        return (boost.archive.detail.basic_oserializer*)GetAmjInstance();
    }

    internal static unsafe boost.archive.detail.NativeBlockAmg* CreateAmg()
    {
        return GetAmgInstance();
    }

    /// <summary>
    /// The Amh block yields the Ami instance as its output serializer, mirroring the Amg to Amj
    /// pairing above.
    /// </summary>
    internal static unsafe boost.archive.detail.basic_oserializer* GetOserializerAmh(boost.archive.detail.NativeBlockAmh* e)
    {
        return (boost.archive.detail.basic_oserializer*)GetAmiInstance();
    }

    internal static unsafe boost.archive.detail.NativeBlockAmh* CreateAmh()
    {
        return GetAmhInstance();
    }

    /// <summary>
    /// In the Ami group both boolean queries return true, unlike the groups above where one query
    /// returns false and the other true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingEnabledAmi(boost.archive.detail.NativeBlock24Slot44* e)
    {
        return true;
    }

    internal static unsafe boost.archive.version_type* WriteVersionZeroAmi(boost.archive.detail.NativeBlock24Slot44* e, boost.archive.version_type* g)
    {
        *(int*)g = 0;
        return g;
    }

    /// <summary>
    /// Second constant true for Ami; neither query reads e.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingAlwaysAmi(boost.archive.detail.NativeBlock24Slot44* e)
    {
        return true;
    }

    internal static unsafe boost.archive.detail.NativeBlock24Slot44* CreateAmi()
    {
        return GetAmiInstance();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingEnabledAmj(boost.archive.detail.NativeBlock24Slot41* e)
    {
        return true;
    }

    internal static unsafe boost.archive.version_type* WriteVersionZeroAmj(boost.archive.detail.NativeBlock24Slot41* e, boost.archive.version_type* g)
    {
        *(int*)g = 0;
        return g;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingAlwaysAmj(boost.archive.detail.NativeBlock24Slot41* e)
    {
        return true;
    }

    internal static unsafe boost.archive.detail.NativeBlock24Slot41* CreateAmj()
    {
        return GetAmjInstance();
    }

    /// <summary>
    /// Amk also answers true to both queries and stores version 0.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingAlwaysAmk(boost.archive.detail.NativeBlockAmk* e)
    {
        return true;
    }

    internal static unsafe boost.archive.version_type* WriteVersionZeroAmk(boost.archive.detail.NativeBlockAmk* e, boost.archive.version_type* g)
    {
        *(int*)g = 0;
        return g;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingEnabledAmk(boost.archive.detail.NativeBlockAmk* e)
    {
        return true;
    }

    /// <summary>
    /// The inner call picks the DestroySphereRock overload that takes an RBSphereRock pointer, not
    /// this two-argument method, so there is no recursion; the address is passed through without a
    /// null test.
    /// </summary>
    internal static unsafe void DestroySphereRock(boost.archive.detail.NativeBlockAmk* e, void* address)
    {
        DestroySphereRock((RBSphereRock*)address);
    }

    internal static unsafe boost.archive.detail.NativeBlockAmk* CreateAmk()
    {
        return GetAmkInstance();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingAlwaysAml(boost.archive.detail.NativeBlockAml* e)
    {
        return true;
    }

    internal static unsafe boost.archive.version_type* WriteVersionZeroAml(boost.archive.detail.NativeBlockAml* e, boost.archive.version_type* g)
    {
        *(int*)g = 0;
        return g;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingEnabledAml(boost.archive.detail.NativeBlockAml* e)
    {
        return true;
    }

    /// <summary>
    /// Does nothing for a null address; otherwise hands the mesh rock and the constant 1u to
    /// DeleteMeshRock.
    /// </summary>
    internal static unsafe void DestroyMeshRock(boost.archive.detail.NativeBlockAml* e, void* address)
    {
        if (address != null)
        {
            DeleteMeshRock((RBMeshRock*)address, 1u);
        }
    }

    internal static unsafe boost.archive.detail.NativeBlockAml* CreateAml()
    {
        return GetAmlInstance();
    }

    internal static unsafe void InitializeIsxCache()
    {
        isxCache = GetAmhInstance();
    }

    internal static unsafe void InitializeHseCache()
    {
        hseCache = GetAmgInstance();
    }

    internal static unsafe void InitializeIafCache()
    {
        iafCache = GetAmfInstance();
    }

    internal static unsafe void InitializeFgxCache()
    {
        fgxCache = GetAmeInstance();
    }

    /// <summary>
    /// Binary archive cast, with file_version forwarded to SerializeMeshRock; the object pointer
    /// must be an RBMeshRock.
    /// </summary>
    internal static unsafe void LoadMeshRock(boost.archive.detail.NativeBlockAml* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
    {
        SerializeMeshRock((RBMeshRock*)x, (boost.archive.binary_iarchive*)ar, file_version);
    }

    internal static unsafe void InitializeFheCache()
    {
        fheCache = GetAmlInstance();
    }

    /// <summary>
    /// Sphere rock counterpart of LoadMeshRock, also reading from a binary archive.
    /// </summary>
    internal static unsafe void LoadSphereRock(boost.archive.detail.NativeBlockAmk* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
    {
        SerializeSphereRock((RBSphereRock*)x, (boost.archive.binary_iarchive*)ar, file_version);
    }

    internal static unsafe void InitializeHmmCache()
    {
        hmmCache = GetAmkInstance();
    }

    internal static unsafe void InitializeFcsCache()
    {
        fcsCache = GetAmjInstance();
    }

    internal static unsafe void InitializeHrdCache()
    {
        hrdCache = GetAmiInstance();
    }

    /// <summary>
    /// Returns the same Ami instance as CreateAmi; the Alt factories for Ami, Amj, Amk and Aml each
    /// duplicate their plain counterparts.
    /// </summary>
    internal static unsafe boost.archive.detail.NativeBlock24Slot44* CreateAmiAlt()
    {
        return GetAmiInstance();
    }

    internal static unsafe boost.archive.detail.NativeBlock24Slot41* CreateAmjAlt()
    {
        return GetAmjInstance();
    }

    internal static unsafe boost.archive.detail.NativeBlockAmk* CreateAmkAlt()
    {
        return GetAmkInstance();
    }

    internal static unsafe boost.archive.detail.NativeBlockAml* CreateAmlAlt()
    {
        return GetAmlInstance();
    }

    /// <summary>
    /// Intentionally empty body: calling it on any block, including null, has no effect.
    /// </summary>
    internal static unsafe void NoOpAmu(boost.serialization.detail.NativeBlockAmu* e)
    {
    }

    internal static unsafe void NoOpAmv(boost.serialization.detail.NativeBlockAmv* e)
    {
    }

    /// <summary>
    /// Turns a count of RF3Sphere elements into a byte request of 32 bytes each and picks an
    /// allocation path by size; e is not used.
    /// </summary>
    internal static unsafe RF3Sphere* AllocateSphereArray(std.AllocatorKu* e, ulong _Count)
    {
        // The limit is the largest count whose product with 32 still fits in a ulong, so the
        // multiply below cannot wrap; a larger count goes to ThrowLengthError instead.
        if (_Count > 576460752303423487ul)
        {
            ThrowLengthError();
        }
        // For example, 100 spheres give 3200 bytes and 128 spheres give 4096 bytes.
        ulong g = _Count * 32ul;
        void* p;
        // Requests of 4096 bytes or more use AllocateAligned: 128 spheres (4096 bytes) take this
        // branch, while 127 spheres (4064 bytes) fall through to plain new.
        if (g >= 4096ul)
        {
            p = AllocateAligned(g);
        }
        else if (g != 0ul)
        {
            p = @new(g);
        }
        else
        {
            // A count of zero produces a null pointer rather than a zero-byte allocation, so
            // callers must accept null for empty arrays.
            p = null;
        }
        return (RF3Sphere*)p;
    }

    /// <summary>
    /// Same sizing scheme with 16-byte elements; the guard value is the largest count for which
    /// count times 16 fits in a ulong.
    /// </summary>
    internal static unsafe std.ElementKw* AllocateKwArray(std.AllocatorKv* e, ulong _Count)
    {
        // Counts above the limit go to ThrowLengthError; 256 elements give exactly 4096 bytes and
        // so take the aligned path.
        if (_Count > 1152921504606846975ul)
        {
            ThrowLengthError();
        }
        ulong g = _Count * 16ul;
        void* p;
        if (g >= 4096ul)
        {
            p = AllocateAligned(g);
        }
        else if (g != 0ul)
        {
            p = @new(g);
        }
        else
        {
            p = null;
        }
        return (std.ElementKw*)p;
    }

    /// <summary>
    /// 24-byte elements; the guard is the largest count whose product with 24 fits in a ulong, so
    /// the multiply cannot overflow.
    /// </summary>
    internal static unsafe std.ElementKy* AllocateKyArray(std.AllocatorKx* e, ulong _Count)
    {
        if (_Count > 768614336404564650ul)
        {
            ThrowLengthError();
        }
        // For example, 170 elements give 4080 bytes and use new, while 171 give 4104 bytes and use
        // AllocateAligned.
        ulong g = _Count * 24ul;
        void* p;
        if (g >= 4096ul)
        {
            p = AllocateAligned(g);
        }
        else if (g != 0ul)
        {
            p = @new(g);
        }
        else
        {
            p = null;
        }
        return (std.ElementKy*)p;
    }

    internal static unsafe void NoOpAnf(std.NativeBlockAnf* e)
    {
    }

    internal static unsafe void NoOpAnc(std.NativeBlockAnc* e)
    {
    }

    /// <summary>
    /// Forwards to ReleaseAnh by reinterpreting the pointer, so the Ang block must be usable as an
    /// Anh block at the same address.
    /// </summary>
    internal static unsafe void ReleaseAngToAnh(std.NativeBlockAng* e)
    {
        ReleaseAnh((std.NativeBlockAnh*)e);
    }

    /// <summary>
    /// Same forwarding as ReleaseAngToAnh, for the Ani block type.
    /// </summary>
    internal static unsafe void ReleaseAniToAnh(std.NativeBlockAni* e)
    {
        ReleaseAnh((std.NativeBlockAnh*)e);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingDisabledAno(boost.archive.detail.NativeBlockAno* e)
    {
        return false;
    }

    internal static unsafe boost.archive.version_type* WriteVersionZeroAno(boost.archive.detail.NativeBlockAno* e, boost.archive.version_type* g)
    {
        *(int*)g = 0;
        return g;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingEnabledAno(boost.archive.detail.NativeBlockAno* e)
    {
        return true;
    }

    /// <summary>
    /// Frees a 32-byte object through sized delete; as with the other sized destroy hooks, the
    /// count passed must equal the allocation size.
    /// </summary>
    internal static unsafe void DestroyAnoBlock(boost.archive.detail.NativeBlockAno* e, void* address)
    {
        delete(address, 32ul);
    }

    internal static unsafe boost.archive.detail.NativeBlockAno* CreateAno()
    {
        return GetAnoInstance();
    }

    /// <summary>
    /// 48-byte elements; the guard value is the largest count whose product with 48 fits in a
    /// ulong.
    /// </summary>
    internal static unsafe std.ElementLa* AllocateLaArray(std.AllocatorKt* e, ulong _Count)
    {
        if (_Count > 384307168202282325ul)
        {
            ThrowLengthError();
        }
        // For example, 85 elements give 4080 bytes and use new, and 86 give 4128 bytes and use
        // AllocateAligned.
        ulong g = _Count * 48ul;
        void* p;
        if (g >= 4096ul)
        {
            p = AllocateAligned(g);
        }
        else if (g != 0ul)
        {
            p = @new(g);
        }
        else
        {
            p = null;
        }
        return (std.ElementLa*)p;
    }

    /// <summary>
    /// Both Eigen loaders call LoadXmlEigenBlock; the overload is chosen by the pointer type,
    /// NativeBlock32 here and NativeBlock72 in LoadEigenDu.
    /// </summary>
    internal static unsafe void LoadEigenCy(boost.archive.detail.NativeBlockAno* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
    {
        LoadXmlEigenBlock((boost.archive.xml_iarchive*)ar, (Eigen.NativeBlock32*)x, file_version);
    }

    internal static unsafe void InitializeFadCache()
    {
        fadCache = GetAnoInstance();
    }

    /// <summary>
    /// 40-byte elements; the guard is the largest count whose product with 40 fits in a ulong.
    /// </summary>
    internal static unsafe std.ElementLf* AllocateLfArray(std.AllocatorLd* e, ulong _Count)
    {
        if (_Count > 461168601842738790ul)
        {
            ThrowLengthError();
        }
        // For example, 102 elements give 4080 bytes and use new, while 103 give 4120 bytes and use
        // AllocateAligned.
        ulong g = _Count * 40ul;
        void* p;
        if (g >= 4096ul)
        {
            p = AllocateAligned(g);
        }
        else if (g != 0ul)
        {
            p = @new(g);
        }
        else
        {
            p = null;
        }
        return (std.ElementLf*)p;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingDisabledAns(boost.archive.detail.NativeBlock24Slot15* e)
    {
        return false;
    }

    internal static unsafe boost.archive.version_type* WriteVersionZeroAns(boost.archive.detail.NativeBlock24Slot15* e, boost.archive.version_type* g)
    {
        *(int*)g = 0;
        return g;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingEnabledAns(boost.archive.detail.NativeBlock24Slot15* e)
    {
        return true;
    }

    internal static unsafe void DestroyAnsBlock(boost.archive.detail.NativeBlock24Slot15* e, void* address)
    {
        // Sized delete with 16 bytes for objects destroyed through the Ans block.
        delete(address, 16ul);
    }

    internal static unsafe boost.archive.detail.NativeBlock24Slot15* CreateAns()
    {
        return GetAnsInstance();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingDisabledAnt(boost.archive.detail.NativeBlockAnt* e)
    {
        return false;
    }

    internal static unsafe boost.archive.version_type* WriteVersionZeroAnt(boost.archive.detail.NativeBlockAnt* e, boost.archive.version_type* g)
    {
        *(int*)g = 0;
        return g;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingEnabledAnt(boost.archive.detail.NativeBlockAnt* e)
    {
        return true;
    }

    internal static unsafe void DestroyAntBlock(boost.archive.detail.NativeBlockAnt* e, void* address)
    {
        // Sized delete with 72 bytes; the Ant block's load hook casts its object to an Eigen
        // NativeBlock72.
        delete(address, 72ul);
    }

    internal static unsafe boost.archive.detail.NativeBlockAnt* CreateAnt()
    {
        return GetAntInstance();
    }

    /// <summary>
    /// XML archive required; the object pointer is treated as an Eigen NativeBlock72.
    /// </summary>
    internal static unsafe void LoadEigenDu(boost.archive.detail.NativeBlockAnt* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
    {
        LoadXmlEigenBlock((boost.archive.xml_iarchive*)ar, (Eigen.NativeBlock72*)x, file_version);
    }

    internal static unsafe void InitializeGjaCache()
    {
        gjaCache = GetAntInstance();
    }

    /// <summary>
    /// Forwards the archive, the LeObject and file_version to LoadXmlLeItems; the Ans block e is
    /// ignored.
    /// </summary>
    internal static unsafe void LoadXmlLe(boost.archive.detail.NativeBlock24Slot15* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
    {
        LoadXmlLeItems((boost.archive.xml_iarchive*)ar, (std.LeObject*)x, file_version);
    }

    internal static unsafe void InitializeItgCache()
    {
        itgCache = GetAnsInstance();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingDisabledAnw(boost.archive.detail.NativeBlock24Slot12* e)
    {
        return false;
    }

    internal static unsafe boost.archive.version_type* WriteVersionZeroAnw(boost.archive.detail.NativeBlock24Slot12* e, boost.archive.version_type* g)
    {
        *(int*)g = 0;
        return g;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingEnabledAnw(boost.archive.detail.NativeBlock24Slot12* e)
    {
        return true;
    }

    internal static unsafe void DestroyAnwBlock(boost.archive.detail.NativeBlock24Slot12* e, void* address)
    {
        delete(address, 24ul);
    }

    internal static unsafe boost.archive.detail.NativeBlock24Slot12* CreateAnw()
    {
        return GetAnwInstance();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingDisabledAnx(boost.archive.detail.NativeBlock24Slot09* e)
    {
        return false;
    }

    internal static unsafe boost.archive.version_type* WriteVersionZeroAnx(boost.archive.detail.NativeBlock24Slot09* e, boost.archive.version_type* g)
    {
        *(int*)g = 0;
        return g;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingEnabledAnx(boost.archive.detail.NativeBlock24Slot09* e)
    {
        return true;
    }

    internal static unsafe void DestroyAnxBlock(boost.archive.detail.NativeBlock24Slot09* e, void* address)
    {
        // Sized delete with 144 bytes for objects destroyed through the Anx block, the block whose
        // load hook reads RF3Triangle.
        delete(address, 144ul);
    }

    internal static unsafe boost.archive.detail.NativeBlock24Slot09* CreateAnx()
    {
        return GetAnxInstance();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingDisabledAny(boost.archive.detail.NativeBlock24Slot08* e)
    {
        return false;
    }

    internal static unsafe boost.archive.version_type* WriteVersionZeroAny(boost.archive.detail.NativeBlock24Slot08* e, boost.archive.version_type* g)
    {
        *(int*)g = 0;
        return g;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingEnabledAny(boost.archive.detail.NativeBlock24Slot08* e)
    {
        return true;
    }

    internal static unsafe void DestroyAnyBlock(boost.archive.detail.NativeBlock24Slot08* e, void* address)
    {
        // Sized delete with 32 bytes for the Any block, whose load hook reads RF3Sphere; the same
        // 32 is the per-element size in AllocateSphereArray.
        delete(address, 32ul);
    }

    internal static unsafe boost.archive.detail.NativeBlock24Slot08* CreateAny()
    {
        return GetAnyInstance();
    }

    /// <summary>
    /// XML archive cast with the sphere first and the archive second, matching the
    /// SerializeRigidBody argument order.
    /// </summary>
    internal static unsafe void LoadRf3Sphere(boost.archive.detail.NativeBlock24Slot08* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
    {
        SerializeRf3Sphere((RF3Sphere*)x, (boost.archive.xml_iarchive*)ar, file_version);
    }

    internal static unsafe void InitializeJiiCache()
    {
        jiiCache = GetAnyInstance();
    }

    /// <summary>
    /// Triangle counterpart of LoadRf3Sphere; the object at x must be an RF3Triangle.
    /// </summary>
    internal static unsafe void LoadRf3Triangle(boost.archive.detail.NativeBlock24Slot09* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
    {
        SerializeRf3Triangle((RF3Triangle*)x, (boost.archive.xml_iarchive*)ar, file_version);
    }

    internal static unsafe void InitializeHcwCache()
    {
        hcwCache = GetAnxInstance();
    }

    internal static unsafe void InitializeDxhCache()
    {
        dxhCache = GetAnwInstance();
    }

    /// <summary>
    /// In the Aod group both boolean queries return false, unlike the other groups where the second
    /// query returns true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingDisabledAod(boost.archive.detail.NativeBlock24Slot17* e)
    {
        return false;
    }

    internal static unsafe boost.archive.version_type* WriteVersionZeroAod(boost.archive.detail.NativeBlock24Slot17* e, boost.archive.version_type* g)
    {
        *(int*)g = 0;
        return g;
    }

    /// <summary>
    /// Second constant false for Aod; neither query reads e.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingDisabledAodAlt(boost.archive.detail.NativeBlock24Slot17* e)
    {
        return false;
    }

    /// <summary>
    /// Reinterprets address as an ElementKw, the same element type that AllocateKwArray hands out,
    /// and passes it to DestroyKw.
    /// </summary>
    internal static unsafe void DestroyKwBlock(boost.archive.detail.NativeBlock24Slot17* e, void* address)
    {
        DestroyKw((std.ElementKw*)address);
    }

    internal static unsafe boost.archive.detail.NativeBlock24Slot17* CreateAod()
    {
        return GetAodInstance();
    }

    /// <summary>
    /// Like LoadXmlJh, this drops file_version and passes only the archive and the ElementKw
    /// pointer.
    /// </summary>
    internal static unsafe void LoadXmlKw(boost.archive.detail.NativeBlock24Slot17* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
    {
        LoadXmlKwItems((boost.archive.xml_iarchive*)ar, (std.ElementKw*)x);
    }

    internal static unsafe void InitializeIqiCache()
    {
        iqiCache = GetAodInstance();
    }

    /// <summary>
    /// Empty body; calling it has no effect.
    /// </summary>
    internal static unsafe void NoOpAof(boost.serialization.detail.NativeBlockAof* e)
    {
    }

    /// <summary>
    /// Forwards to ReleaseAoc by reinterpreting the pointer, so the Aog block must be usable as an
    /// Aoc block at the same address.
    /// </summary>
    internal static unsafe void ReleaseAogToAoc(std.NativeBlockAog* e)
    {
        ReleaseAoc((std.NativeBlockAoc*)e);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingDisabledAoh(boost.archive.detail.NativeBlock24Slot59* e)
    {
        return false;
    }

    internal static unsafe boost.archive.version_type* WriteVersionZeroAoh(boost.archive.detail.NativeBlock24Slot59* e, boost.archive.version_type* g)
    {
        *(int*)g = 0;
        return g;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingEnabledAoh(boost.archive.detail.NativeBlock24Slot59* e)
    {
        return true;
    }

    /// <summary>
    /// Forwards to GetAohInstance and allocates nothing here; the Aoh group has no destroy or load
    /// hook in this file.
    /// </summary>
    internal static unsafe boost.archive.detail.NativeBlock24Slot59* CreateAohFromScu()
    {
        return GetAohInstance();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingDisabledAoi(boost.archive.detail.NativeBlock24Slot46* e)
    {
        return false;
    }

    internal static unsafe boost.archive.version_type* WriteVersionZeroAoi(boost.archive.detail.NativeBlock24Slot46* e, boost.archive.version_type* g)
    {
        *(int*)g = 0;
        return g;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingEnabledAoi(boost.archive.detail.NativeBlock24Slot46* e)
    {
        return true;
    }

    internal static unsafe boost.archive.detail.NativeBlock24Slot46* CreateAoiFromScv()
    {
        return GetAoiInstance();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingDisabledAoj(boost.archive.detail.NativeBlock24Slot49* e)
    {
        return false;
    }

    internal static unsafe boost.archive.version_type* WriteVersionZeroAoj(boost.archive.detail.NativeBlock24Slot49* e, boost.archive.version_type* g)
    {
        *(int*)g = 0;
        return g;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingEnabledAoj(boost.archive.detail.NativeBlock24Slot49* e)
    {
        return true;
    }

    internal static unsafe boost.archive.detail.NativeBlock24Slot49* CreateAojFromScw()
    {
        return GetAojInstance();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingDisabledAok(boost.archive.detail.NativeBlock24Slot50* e)
    {
        return false;
    }

    internal static unsafe boost.archive.version_type* WriteVersionZeroAok(boost.archive.detail.NativeBlock24Slot50* e, boost.archive.version_type* g)
    {
        *(int*)g = 0;
        return g;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingEnabledAok(boost.archive.detail.NativeBlock24Slot50* e)
    {
        return true;
    }

    internal static unsafe boost.archive.detail.NativeBlock24Slot50* CreateAokFromScx()
    {
        return GetAokInstance();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingDisabledAol(boost.archive.detail.NativeBlock24Slot52* e)
    {
        return false;
    }

    /// <summary>
    /// Stores 1, one of the three version-1 writers in this file together with Akz and Aom.
    /// </summary>
    internal static unsafe boost.archive.version_type* WriteVersionOneAol(boost.archive.detail.NativeBlock24Slot52* e, boost.archive.version_type* g)
    {
        *(int*)g = 1;
        return g;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingEnabledAol(boost.archive.detail.NativeBlock24Slot52* e)
    {
        return true;
    }

    internal static unsafe boost.archive.detail.NativeBlock24Slot52* CreateAolFromScy()
    {
        return GetAolInstance();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingDisabledAom(boost.archive.detail.NativeBlock24Slot67* e)
    {
        return false;
    }

    /// <summary>
    /// Writes version 1 for the Aom group, the only group here that also has a version query.
    /// </summary>
    internal static unsafe boost.archive.version_type* WriteVersionOneAom(boost.archive.detail.NativeBlock24Slot67* e, boost.archive.version_type* g)
    {
        *(int*)g = 1;
        return g;
    }

    /// <summary>
    /// Returns false for every value of A_0, so no version number is reported as supported for this
    /// block.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsVersionSupportedAom(boost.archive.detail.NativeBlock24Slot67* e, uint A_0)
    {
        return false;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingEnabledAom(boost.archive.detail.NativeBlock24Slot67* e)
    {
        return true;
    }

    internal static unsafe boost.archive.detail.NativeBlock24Slot67* CreateAomFromScz()
    {
        return GetAomInstance();
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingDisabledAon(boost.archive.detail.NativeBlock24Slot45* e)
    {
        return false;
    }

    /// <summary>
    /// Aon stores version 0, like most groups here.
    /// </summary>
    internal static unsafe boost.archive.version_type* WriteVersionZeroAon(boost.archive.detail.NativeBlock24Slot45* e, boost.archive.version_type* g)
    {
        *(int*)g = 0;
        return g;
    }

    /// <summary>
    /// Constant true, ending the Aon group, which has no factory, destroy or load hook in this
    /// file.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsTrackingEnabledAon(boost.archive.detail.NativeBlock24Slot45* e)
    {
        return true;
    }
}
