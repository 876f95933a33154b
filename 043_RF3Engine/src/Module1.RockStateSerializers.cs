/*
 * Supplies the native callback bodies that Boost.Serialization input archives use for many engine
 * types, grouped by the serializer type named in the first parameter. For a typical type, one
 * function gives a fixed false answer and one a fixed true answer, one writes a class version
 * through an out-parameter, a Create* function and an Init*Cache function call the same factory, a
 * Load* function casts the archive and target and hands them to a per-type reader, and a Destroy*
 * function sends a raw address to a type-specific release routine. Several release routines run an
 * object cleanup call before a sized delete and ignore null. Two allocators size arrays of
 * BarrierImpactData and PathPoint, guarding the byte-count multiply against overflow.
 */
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// Casts ar to xml_iarchive and x to std.SampleCore and forwards both, with file_version
	/// unchanged, to qem; e is not read. The cast assumes the archive really is an XML input
	/// archive, so this callback fits only XML loading.
	/// </summary>
	internal unsafe static void LoadXmlStateCo(boost.archive.detail.NativeBlock24Slot19* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		qem((boost.archive.xml_iarchive*)ar, (std.SampleCore*)x, file_version);
	}

	/// <summary>
	/// Overwrites the static jll with pzf's result on every call; nothing here releases whatever
	/// jll held before.
	/// </summary>
	internal unsafe static void InitJllCache()
	{
		jll = pzf();
	}

	/// <summary>
	/// Note the argument order: qek takes the target object first and the archive second, the
	/// reverse of qem above.
	/// </summary>
	internal unsafe static void LoadImpactOptions(boost.archive.detail.RockBufferSerializerA* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		qek((RF3Impact.ImpactOptions*)x, (boost.archive.xml_iarchive*)ar, file_version);
	}

	internal unsafe static void InitJomCache()
	{
		jom = pze();
	}

	/// <summary>
	/// Returns null whatever name holds, null included, so callers must treat null as no RockState;
	/// the Alpha to Epsilon variants all behave the same.
	/// </summary>
	internal unsafe static RockState* EmptyRockStateAlpha(sbyte* name)
	{
		return null;
	}

	internal unsafe static RockState* EmptyRockStateBeta(sbyte* name)
	{
		return null;
	}

	internal unsafe static RockState* EmptyRockStateGamma(sbyte* name)
	{
		return null;
	}

	internal unsafe static RockState* EmptyRockStateDelta(sbyte* name)
	{
		return null;
	}

	internal unsafe static RockState* EmptyRockStateEpsilon(sbyte* name)
	{
		return null;
	}

	/// <summary>
	/// Like the RockState variants, each RockGeo variant returns null for any name.
	/// </summary>
	internal unsafe static RF3Impact.LumpedMass.RockGeo* EmptyRockGeoAlpha(sbyte* name)
	{
		return null;
	}

	internal unsafe static RF3Impact.LumpedMass.RockGeo* EmptyRockGeoBeta(sbyte* name)
	{
		return null;
	}

	internal unsafe static RF3Impact.LumpedMass.RockGeo* EmptyRockGeoGamma(sbyte* name)
	{
		return null;
	}

	internal unsafe static RF3Impact.LumpedMass.RockGeo* EmptyRockGeoDelta(sbyte* name)
	{
		return null;
	}

	internal unsafe static RF3Impact.LumpedMass.RockGeo* EmptyRockGeoEpsilon(sbyte* name)
	{
		return null;
	}

	/// <summary>
	/// Each RockPathSettings variant returns null for any name, so a caller never gets an instance
	/// from these five.
	/// </summary>
	internal unsafe static RF3PathTracing.LM.RockPathSettings* EmptyRockPathSettingsAlpha(sbyte* name)
	{
		return null;
	}

	internal unsafe static RF3PathTracing.LM.RockPathSettings* EmptyRockPathSettingsBeta(sbyte* name)
	{
		return null;
	}

	internal unsafe static RF3PathTracing.LM.RockPathSettings* EmptyRockPathSettingsGamma(sbyte* name)
	{
		return null;
	}

	internal unsafe static RF3PathTracing.LM.RockPathSettings* EmptyRockPathSettingsDelta(sbyte* name)
	{
		return null;
	}

	internal unsafe static RF3PathTracing.LM.RockPathSettings* EmptyRockPathSettingsEpsilon(sbyte* name)
	{
		return null;
	}

	/// <summary>
	/// Ignores e and returns the object qdp yields, viewed as a basic_iserializer; qdp is the same
	/// factory behind CreateAgmInstance, CreateAgmDefault and InitEsyCache.
	/// </summary>
	internal unsafe static boost.archive.detail.basic_iserializer* GetBasicSerializer(boost.archive.detail.agk* e)
	{
		return (boost.archive.detail.basic_iserializer*)qdp();
	}

	/// <summary>
	/// Calls qdl, the same factory whose result InitFvmCache keeps in fvm.
	/// </summary>
	internal unsafe static boost.archive.detail.agk* CreateDetailAgk()
	{
		return qdl();
	}

	/// <summary>
	/// Treats the first eight bytes of e as a heap pointer and deletes it only when it is non-zero;
	/// e itself is not freed here.
	/// </summary>
	internal unsafe static void ReleaseAgl(boost.archive.detail.agl* e)
	{
		ulong pointer = (ulong)(*(long*)e);
		if (0uL != pointer)
		{
			delete((void*)pointer);
		}
	}

	/// <summary>
	/// Gives a fixed false answer for any agm, e unread; AlwaysAgmFlag is its fixed true
	/// counterpart.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeverAgmFlag(boost.archive.detail.agm* e)
	{
		return false;
	}

	/// <summary>
	/// Writes version 0 into the int at g and returns g so the caller can use the result in place;
	/// g must point to writable storage of at least an int.
	/// </summary>
	internal unsafe static boost.archive.version_type* SetAgmVersionZero(boost.archive.detail.agm* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysAgmFlag(boost.archive.detail.agm* e)
	{
		return true;
	}

	/// <summary>
	/// Reads address as an InterpolatedPath and hands it to psy for teardown.
	/// </summary>
	internal unsafe static void DestroyInterpolatedPath(boost.archive.detail.agm* e, void* address)
	{
		psy((InterpolatedPath*)address);
	}

	/// <summary>
	/// Same qdp call as CreateAgmDefault and InitEsyCache, so all three yield the object qdp
	/// provides.
	/// </summary>
	internal unsafe static boost.archive.detail.agm* CreateAgmInstance()
	{
		return qdp();
	}

	internal unsafe static void InitFvmCache()
	{
		fvm = qdl();
	}

	/// <summary>
	/// Casts the archive to xml_iarchive; qet takes the InterpolatedPath first and the archive
	/// second.
	/// </summary>
	internal unsafe static void LoadInterpolatedPath(boost.archive.detail.agm* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		qet((InterpolatedPath*)x, (boost.archive.xml_iarchive*)ar, file_version);
	}

	internal unsafe static void InitEsyCache()
	{
		esy = qdp();
	}

	internal unsafe static boost.archive.detail.agm* CreateAgmDefault()
	{
		return qdp();
	}

	/// <summary>
	/// Shares DestroyRock with DestroyAgvRBRock, so a change there affects both entry points.
	/// </summary>
	internal unsafe static void DestroyRBRock(boost.serialization.ags* e, void* p)
	{
		DestroyRock((RBRock*)p);
	}

	internal unsafe static boost.serialization.ags* CreateAgsDefault()
	{
		return qfs();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeverAguFlag(boost.archive.detail.NativeBlock24Slot20* e)
	{
		return false;
	}

	/// <summary>
	/// Reports version 1, while most groups here report 0; the loader for this type receives
	/// whatever version the archive recorded as file_version.
	/// </summary>
	internal unsafe static boost.archive.version_type* SetAguVersionOne(boost.archive.detail.NativeBlock24Slot20* e, boost.archive.version_type* g)
	{
		*(int*)g = 1;
		return g;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeverAguVersionFlag(boost.archive.detail.NativeBlock24Slot20* e, uint version)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysAguFlag(boost.archive.detail.NativeBlock24Slot20* e)
	{
		return true;
	}

	/// <summary>
	/// Hands address, read as std.cr, to nsq.
	/// </summary>
	internal unsafe static void DestroyCr(boost.archive.detail.NativeBlock24Slot20* e, void* address)
	{
		nsq((std.cr*)address);
	}

	internal unsafe static boost.archive.detail.NativeBlock24Slot20* CreateAguDefault()
	{
		// qft is also the factory InitEqfCache stores into eqf.
		return qft();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysAgvReadFlag(boost.archive.detail.agv* e)
	{
		return true;
	}

	internal unsafe static boost.archive.version_type* SetAgvVersionZero(boost.archive.detail.agv* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysAgvTracked(boost.archive.detail.agv* e)
	{
		return true;
	}

	/// <summary>
	/// Same DestroyRock route as DestroyRBRock, reached through the agv group.
	/// </summary>
	internal unsafe static void DestroyAgvRBRock(boost.archive.detail.agv* e, void* address)
	{
		DestroyRock((RBRock*)address);
	}

	internal unsafe static boost.archive.detail.agv* CreateAgvDefault()
	{
		return qfu();
	}

	/// <summary>
	/// Returns e unchanged; no copy or conversion happens.
	/// </summary>
	internal unsafe static boost.serialization.agt* PassThroughAgt(boost.serialization.agt* e)
	{
		return e;
	}

	/// <summary>
	/// Reads x as an RBRock and loads it from an XML archive through qkv, passing file_version on.
	/// </summary>
	internal unsafe static void LoadRBRockState(boost.archive.detail.agv* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		qkv((RBRock*)x, (boost.archive.xml_iarchive*)ar, file_version);
	}

	/// <summary>
	/// ifp ends up holding the same factory result CreateAgvDefault returns.
	/// </summary>
	internal unsafe static void InitIfpCache()
	{
		ifp = qfu();
	}

	/// <summary>
	/// qkx takes the archive first, then the std.cr target.
	/// </summary>
	internal unsafe static void LoadCrState(boost.archive.detail.NativeBlock24Slot20* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		qkx((boost.archive.xml_iarchive*)ar, (std.cr*)x, file_version);
	}

	internal unsafe static void InitEqfCache()
	{
		eqf = qft();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeverAhdFlag(boost.archive.detail.NativeBlock24Slot39* e)
	{
		return false;
	}

	internal unsafe static boost.archive.version_type* SetAhdVersionZero(boost.archive.detail.NativeBlock24Slot39* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysAhdFlag(boost.archive.detail.NativeBlock24Slot39* e)
	{
		return true;
	}

	internal unsafe static boost.archive.detail.NativeBlock24Slot39* CreateAhdDefault()
	{
		return qib();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeverAheFlag(boost.archive.detail.NativeBlock24Slot42* e)
	{
		return false;
	}

	internal unsafe static boost.archive.version_type* SetAheVersionZero(boost.archive.detail.NativeBlock24Slot42* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysAheFlag(boost.archive.detail.NativeBlock24Slot42* e)
	{
		return true;
	}

	internal unsafe static boost.archive.detail.NativeBlock24Slot42* CreateAheDefault()
	{
		return qic();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeverAhfFlag(boost.archive.detail.ahf* e)
	{
		return false;
	}

	internal unsafe static boost.archive.version_type* SetAhfVersionZero(boost.archive.detail.ahf* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysAhfFlag(boost.archive.detail.ahf* e)
	{
		return true;
	}

	internal unsafe static void DestroyLmPathResult(boost.archive.detail.ahf* e, void* address)
	{
		// Hands address, read as LMPathResult, to pfn.
		pfn((LMPathResult*)address);
	}

	internal unsafe static boost.archive.detail.ahf* CreateAhfDefault()
	{
		return qid();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeverAhgFlag(boost.archive.detail.ahg* e)
	{
		return false;
	}

	internal unsafe static boost.archive.version_type* SetAhgVersionZero(boost.archive.detail.ahg* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysAhgFlag(boost.archive.detail.ahg* e)
	{
		return true;
	}

	/// <summary>
	/// Hands address, read as RBPathResult, to pfm.
	/// </summary>
	internal unsafe static void DestroyRbPathResult(boost.archive.detail.ahg* e, void* address)
	{
		pfm((RBPathResult*)address);
	}

	internal unsafe static boost.archive.detail.ahg* CreateAhgDefault()
	{
		return qie();
	}

	/// <summary>
	/// Unlike most loaders here, this one casts ar to binary_iarchive, so it fits only binary
	/// archives.
	/// </summary>
	internal unsafe static void LoadRbPathResult(boost.archive.detail.ahg* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		qla((RBPathResult*)x, (boost.archive.binary_iarchive*)ar, file_version);
	}

	internal unsafe static void InitIxgCache()
	{
		ixg = qie();
	}

	/// <summary>
	/// Also binary: LMPathResult is read through qlb from a binary_iarchive.
	/// </summary>
	internal unsafe static void LoadLmPathResult(boost.archive.detail.ahf* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		qlb((LMPathResult*)x, (boost.archive.binary_iarchive*)ar, file_version);
	}

	internal unsafe static void InitIznCache()
	{
		izn = qid();
	}

	internal unsafe static void InitEvlCache()
	{
		evl = qic();
	}

	internal unsafe static void InitImfCache()
	{
		imf = qib();
	}

	/// <summary>
	/// Reads the RBRock pointer stored at the start of the std.ahy and does nothing when it is
	/// null.
	/// </summary>
	internal unsafe static void ReleaseRBRockPointer(std.ahy* e)
	{
		RBRock* rock = *(RBRock**)e;
		if (rock != null)
		{
			// ngq runs while the rock's memory is still allocated; swapping it with the delete
			// would hand ngq freed memory.
			ngq(rock);
			// Sized delete of 80 bytes, which must match the size the RBRock was allocated with.
			delete(rock, 80uL);
		}
	}

	/// <summary>
	/// Does nothing; e is not read.
	/// </summary>
	internal unsafe static void NoOpAhx(std.ahx* e)
	{
	}

	/// <summary>
	/// Shares DestroyMesh with DestroyAjpRF3Mesh.
	/// </summary>
	internal unsafe static void DestroyRF3Mesh(boost.serialization.aie* e, void* p)
	{
		DestroyMesh((RF3Mesh*)p);
	}

	internal unsafe static boost.serialization.aie* CreateAieDefault()
	{
		return qlm();
	}

	internal unsafe static boost.serialization.aif* PassThroughAif(boost.serialization.aif* e)
	{
		return e;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeverAihFlag(boost.archive.detail.NativeBlock24Slot27* e)
	{
		return false;
	}

	internal unsafe static boost.archive.version_type* SetAihVersionZero(boost.archive.detail.NativeBlock24Slot27* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysAihFlag(boost.archive.detail.NativeBlock24Slot27* e)
	{
		return true;
	}

	internal unsafe static void DestroyCj(boost.archive.detail.NativeBlock24Slot27* e, void* address)
	{
		// Routes through DestroyCjObject rather than freeing memory directly.
		DestroyCjObject((std.cj*)address);
	}

	internal unsafe static boost.archive.detail.NativeBlock24Slot27* CreateAihDefault()
	{
		return qnc();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeverAiiFlag(boost.archive.detail.NativeBlock24Slot07* e)
	{
		return false;
	}

	internal unsafe static boost.archive.version_type* SetAiiVersionOne(boost.archive.detail.NativeBlock24Slot07* e, boost.archive.version_type* g)
	{
		*(int*)g = 1;
		return g;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysAiiFlag(boost.archive.detail.NativeBlock24Slot07* e)
	{
		return true;
	}

	/// <summary>
	/// Frees 56 bytes at address with no per-object cleanup call first; this group's loader fills
	/// an RF3SlopeMaterial, so the size must match that object.
	/// </summary>
	internal unsafe static void ReleaseAiiBlock(boost.archive.detail.NativeBlock24Slot07* e, void* address)
	{
		delete(address, 56uL);
	}

	internal unsafe static boost.archive.detail.NativeBlock24Slot07* CreateAiiDefault()
	{
		return qnd();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeverAijFlag(boost.archive.detail.aij* e)
	{
		return false;
	}

	internal unsafe static boost.archive.version_type* SetAijVersionZero(boost.archive.detail.aij* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysAijFlag(boost.archive.detail.aij* e)
	{
		return true;
	}

	internal unsafe static void DestroyC3X3Matrix(boost.archive.detail.aij* e, void* address)
	{
		// Goes through ReleaseC3X3Matrix, so a null address is ignored rather than deleted.
		ReleaseC3X3Matrix((C3X3Matrix*)address);
	}

	internal unsafe static boost.archive.detail.aij* CreateAijDefault()
	{
		return qne();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeverAikFlag(boost.archive.detail.aik* e)
	{
		return false;
	}

	internal unsafe static boost.archive.version_type* SetAikVersionZero(boost.archive.detail.aik* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysAikFlag(boost.archive.detail.aik* e)
	{
		return true;
	}

	/// <summary>
	/// Frees 24 bytes directly; this group's loader fills an Eigen.NativeBlock24, so the freed size
	/// matches that target.
	/// </summary>
	internal unsafe static void ReleaseAikBlock(boost.archive.detail.aik* e, void* address)
	{
		delete(address, 24uL);
	}

	internal unsafe static boost.archive.detail.aik* CreateAikDefault()
	{
		return qnf();
	}

	internal unsafe static void DestroyAipMatrix(boost.serialization.aip* e, void* p)
	{
		// Same null-tolerant ReleaseC3X3Matrix path as DestroyC3X3Matrix.
		ReleaseC3X3Matrix((C3X3Matrix*)p);
	}

	internal unsafe static boost.serialization.aip* CreateAipDefault()
	{
		return qnw();
	}

	internal unsafe static boost.serialization.aiq* PassThroughAiq(boost.serialization.aiq* e)
	{
		return e;
	}

	internal unsafe static void LoadEigenCv(boost.archive.detail.aik* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		// qrs takes the archive first and the Eigen block second.
		qrs((boost.archive.xml_iarchive*)ar, (Eigen.NativeBlock24*)x, file_version);
	}

	internal unsafe static void InitGzmCache()
	{
		gzm = qnf();
	}

	internal unsafe static void LoadC3X3Matrix(boost.archive.detail.aij* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		qsc((boost.archive.xml_iarchive*)ar, (C3X3Matrix*)x, file_version);
	}

	internal unsafe static void InitGhmCache()
	{
		ghm = qne();
	}

	internal unsafe static void LoadSlopeMaterial(boost.archive.detail.NativeBlock24Slot07* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		// qrz takes the RF3SlopeMaterial first and the archive second.
		qrz((RF3SlopeMaterial*)x, (boost.archive.xml_iarchive*)ar, file_version);
	}

	internal unsafe static void InitGkvCache()
	{
		gkv = qnd();
	}

	internal unsafe static void LoadCjState(boost.archive.detail.NativeBlock24Slot27* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		// Adds no logic of its own; LoadCjWithFlags supplies the extra argument qsd needs.
		LoadCjWithFlags((boost.archive.xml_iarchive*)ar, (std.cj*)x, file_version);
	}

	internal unsafe static void InitIurCache()
	{
		iur = qnc();
	}

	/// <summary>
	/// Ignores null, then runs ReleaseMatrix before the 72-byte sized delete, so the matrix's
	/// cleanup sees live memory.
	/// </summary>
	internal unsafe static void ReleaseC3X3Matrix(C3X3Matrix* t)
	{
		if (t != null)
		{
			ReleaseMatrix(t);
			delete(t, 72uL);
		}
	}

	/// <summary>
	/// Returns null for any name; the five C3X3Matrix variants are identical.
	/// </summary>
	internal unsafe static C3X3Matrix* EmptyC3X3MatrixAlpha(sbyte* name)
	{
		return null;
	}

	internal unsafe static C3X3Matrix* EmptyC3X3MatrixBeta(sbyte* name)
	{
		return null;
	}

	internal unsafe static C3X3Matrix* EmptyC3X3MatrixGamma(sbyte* name)
	{
		return null;
	}

	internal unsafe static C3X3Matrix* EmptyC3X3MatrixDelta(sbyte* name)
	{
		return null;
	}

	internal unsafe static C3X3Matrix* EmptyC3X3MatrixEpsilon(sbyte* name)
	{
		return null;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeverAisFlag(boost.archive.detail.NativeBlock24Slot13* e)
	{
		return false;
	}

	internal unsafe static boost.archive.version_type* SetAisVersionZero(boost.archive.detail.NativeBlock24Slot13* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysAisFlag(boost.archive.detail.NativeBlock24Slot13* e)
	{
		return true;
	}

	internal unsafe static void DestroyVa(boost.archive.detail.NativeBlock24Slot13* e, void* address)
	{
		// Goes through ReleaseVa, so a null address is ignored.
		ReleaseVa((std.va*)address);
	}

	internal unsafe static boost.archive.detail.NativeBlock24Slot13* CreateAisDefault()
	{
		return qpy();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeverAitFlag(boost.archive.detail.NativeBlock24Slot22* e)
	{
		return false;
	}

	internal unsafe static boost.archive.version_type* SetAitVersionZero(boost.archive.detail.NativeBlock24Slot22* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysAitFlag(boost.archive.detail.NativeBlock24Slot22* e)
	{
		return true;
	}

	internal unsafe static void DestroyVt(boost.archive.detail.NativeBlock24Slot22* e, void* address)
	{
		// Goes through ReleaseVt2, which ignores null.
		ReleaseVt2((std.vt*)address);
	}

	internal unsafe static boost.archive.detail.NativeBlock24Slot22* CreateAitDefault()
	{
		return qpz();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeverAiuFlag(boost.archive.detail.NativeBlock24Slot25* e)
	{
		return false;
	}

	internal unsafe static boost.archive.version_type* SetAiuVersionZero(boost.archive.detail.NativeBlock24Slot25* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysAiuFlag(boost.archive.detail.NativeBlock24Slot25* e)
	{
		return true;
	}

	internal unsafe static void DestroyVu(boost.archive.detail.NativeBlock24Slot25* e, void* address)
	{
		// Goes through ReleaseVu2, which ignores null.
		ReleaseVu2((std.vu*)address);
	}

	internal unsafe static boost.archive.detail.NativeBlock24Slot25* CreateAiuDefault()
	{
		return qqa();
	}

	/// <summary>
	/// Builds a default boost.mpl.MplCf and passes it as qsd's fourth argument; nothing in that
	/// value is set here.
	/// </summary>
	internal unsafe static void LoadCjWithFlags(boost.archive.xml_iarchive* ar, std.cj* t, uint file_version)
	{
		boost.mpl.MplCf e = default(boost.mpl.MplCf);
		qsd(ar, t, file_version, e);
	}

	internal unsafe static void LoadVuState(boost.archive.detail.NativeBlock24Slot25* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		// Forwards to LoadVuFromXml, which adds the MplCf argument.
		LoadVuFromXml((boost.archive.xml_iarchive*)ar, (std.vu*)x, file_version);
	}

	internal unsafe static void InitGbeCache()
	{
		gbe = qqa();
	}

	internal unsafe static void LoadVtState(boost.archive.detail.NativeBlock24Slot22* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		// Forwards to LoadVtFromXml, which adds the MplCf argument.
		LoadVtFromXml((boost.archive.xml_iarchive*)ar, (std.vt*)x, file_version);
	}

	internal unsafe static void InitIrmCache()
	{
		irm = qpz();
	}

	/// <summary>
	/// file_version is not passed on, so qte reads the va the same way whatever version the archive
	/// recorded.
	/// </summary>
	internal unsafe static void LoadVaState(boost.archive.detail.NativeBlock24Slot13* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		qte((boost.archive.xml_iarchive*)ar, (std.va*)x);
	}

	internal unsafe static void InitIueCache()
	{
		iue = qpy();
	}

	/// <summary>
	/// Ignores null; otherwise oha gets the same address twice, once read as std.vx and once as
	/// std.wb, before a 16-byte sized delete.
	/// </summary>
	internal unsafe static void ReleaseVa(std.va* t)
	{
		if (t != null)
		{
			oha((std.vx*)t, (std.wb*)t);
			delete(t, 16uL);
		}
	}

	/// <summary>
	/// Ignores null, runs ofh on the object, then frees 24 bytes.
	/// </summary>
	internal unsafe static void ReleaseVt2(std.vt* t)
	{
		if (t != null)
		{
			ofh(t);
			delete(t, 24uL);
		}
	}

	/// <summary>
	/// Same shape as ReleaseVt2: ofi runs first, then a 24-byte sized delete.
	/// </summary>
	internal unsafe static void ReleaseVu2(std.vu* t)
	{
		if (t != null)
		{
			ofi(t);
			delete(t, 24uL);
		}
	}

	/// <summary>
	/// Same pattern as LoadCjWithFlags: a default MplCf goes to qtg as the fourth argument.
	/// </summary>
	internal unsafe static void LoadVuFromXml(boost.archive.xml_iarchive* ar, std.vu* t, uint file_version)
	{
		boost.mpl.MplCf e = default(boost.mpl.MplCf);
		qtg(ar, t, file_version, e);
	}

	/// <summary>
	/// A default MplCf goes to qtf as the fourth argument, alongside the archive, target and
	/// file_version.
	/// </summary>
	internal unsafe static void LoadVtFromXml(boost.archive.xml_iarchive* ar, std.vt* t, uint file_version)
	{
		boost.mpl.MplCf e = default(boost.mpl.MplCf);
		qtf(ar, t, file_version, e);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeverAjfFlag(boost.archive.detail.NativeBlock24Slot21* e)
	{
		return false;
	}

	internal unsafe static boost.archive.version_type* SetAjfVersionOne(boost.archive.detail.NativeBlock24Slot21* e, boost.archive.version_type* g)
	{
		*(int*)g = 1;
		return g;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeverAjfVersionFlag(boost.archive.detail.NativeBlock24Slot21* e, uint version)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysAjfFlag(boost.archive.detail.NativeBlock24Slot21* e)
	{
		return true;
	}

	internal unsafe static void DestroyBw(boost.archive.detail.NativeBlock24Slot21* e, void* address)
	{
		// Hands address, read as std.BwObject, to nuy.
		nuy((std.BwObject*)address);
	}

	internal unsafe static boost.archive.detail.NativeBlock24Slot21* CreateAjfDefault()
	{
		return qsp();
	}

	internal unsafe static void LoadBwState(boost.archive.detail.NativeBlock24Slot21* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		// qws takes the archive first and the BwObject second.
		qws((boost.archive.xml_iarchive*)ar, (std.BwObject*)x, file_version);
	}

	internal unsafe static void InitElvCache()
	{
		elv = qsp();
	}

	/// <summary>
	/// Ignores e and returns qug's result as a basic_iserializer; qug also backs CreateAjpDefault,
	/// CreateAjpFallback and InitHnbCache, so the ajn group hands out the ajp object.
	/// </summary>
	internal unsafe static boost.archive.detail.basic_iserializer* GetAjnSerializer(boost.archive.detail.ajn* e)
	{
		return (boost.archive.detail.basic_iserializer*)qug();
	}

	internal unsafe static boost.archive.detail.ajn* CreateAjnDefault()
	{
		return qty();
	}

	/// <summary>
	/// Does nothing; e is not read.
	/// </summary>
	internal unsafe static void NoOpAjm(boost.serialization.detail.ajm* e)
	{
	}

	/// <summary>
	/// Same logic as ReleaseAgl: deletes the pointer stored at the start of e only when it is
	/// non-zero.
	/// </summary>
	internal unsafe static void ReleaseAjoPointer(boost.archive.detail.ajo* e)
	{
		ulong pointer = (ulong)(*(long*)e);
		if (0uL != pointer)
		{
			delete((void*)pointer);
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeverAjpFlag(boost.archive.detail.ajp* e)
	{
		return false;
	}

	internal unsafe static boost.archive.version_type* SetAjpVersionZero(boost.archive.detail.ajp* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysAjpFlag(boost.archive.detail.ajp* e)
	{
		return true;
	}

	internal unsafe static void DestroyAjpRF3Mesh(boost.archive.detail.ajp* e, void* address)
	{
		DestroyMesh((RF3Mesh*)address);
	}

	internal unsafe static boost.archive.detail.ajp* CreateAjpDefault()
	{
		return qug();
	}

	/// <summary>
	/// Returns uninitialised storage for _Count BarrierImpactData entries of 40 bytes each; e is
	/// not read.
	/// </summary>
	internal unsafe static BarrierImpactData* AllocateBarrierImpactData(std.wg* e, ulong _Count)
	{
		// 461168601842738790 is ulong.MaxValue divided by 40, rounded down: that count times 40 is
		// 18446744073709551600, and one more would wrap past 2^64, so larger counts go to nem
		// before the multiply.
		if (_Count > 461168601842738790u)
		{
			nem();
		}
		ulong byteCount = _Count * 40;
		void* buffer;
		// Blocks of 4096 bytes or more go to nfs, smaller ones to @new; for example, 100 entries
		// need 4000 bytes and use @new, while 103 need 4120 and use nfs.
		if (byteCount >= 4096)
		{
			buffer = nfs(byteCount);
		}
		else
		{
			// A zero count yields null rather than an allocation, so callers must accept null for
			// an empty array.
			buffer = ((byteCount != 0L) ? @new(byteCount) : null);
		}
		return (BarrierImpactData*)buffer;
	}

	/// <summary>
	/// Same scheme as AllocateBarrierImpactData with 128-byte PathPoint entries; e is not read.
	/// </summary>
	internal unsafe static PathPoint* AllocatePathPoints(std.wh* e, ulong _Count)
	{
		// 144115188075855871 is ulong.MaxValue divided by 128, rounded down; times 128 it gives
		// 18446744073709551488, and one more entry would reach 2^64.
		if (_Count > 144115188075855871u)
		{
			nem();
		}
		ulong byteCount = _Count * 128;
		void* buffer;
		if (byteCount >= 4096)
		{
			// With 128-byte entries the switch to nfs comes at 32 entries (exactly 4096 bytes); 31
			// entries need 3968 bytes and use @new.
			buffer = nfs(byteCount);
		}
		else
		{
			buffer = ((byteCount != 0L) ? @new(byteCount) : null);
		}
		return (PathPoint*)buffer;
	}

	internal unsafe static void InitJawCache()
	{
		jaw = qty();
	}

	internal unsafe static void LoadRF3MeshState(boost.archive.detail.ajp* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		// qwt takes the RF3Mesh first and the XML archive second.
		qwt((RF3Mesh*)x, (boost.archive.xml_iarchive*)ar, file_version);
	}

	internal unsafe static void InitHnbCache()
	{
		hnb = qug();
	}

	internal unsafe static void NoOpAjw(std.ajw* e)
	{
	}

	/// <summary>
	/// Identical to CreateAjpDefault: both return qug's result.
	/// </summary>
	internal unsafe static boost.archive.detail.ajp* CreateAjpFallback()
	{
		return qug();
	}

	/// <summary>
	/// qvq receives the same address read as std.ajy, so the akb's memory is used through the ajy
	/// layout.
	/// </summary>
	internal unsafe static void ForwardAkbToAjy(std.akb* e)
	{
		qvq((std.ajy*)e);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeverAkjFlag(boost.archive.detail.NativeBlock24Slot14* e)
	{
		return false;
	}

	internal unsafe static boost.archive.version_type* SetAkjVersionZero(boost.archive.detail.NativeBlock24Slot14* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysAkjFlag(boost.archive.detail.NativeBlock24Slot14* e)
	{
		return true;
	}

	internal unsafe static void DestroyVn(boost.archive.detail.NativeBlock24Slot14* e, void* address)
	{
		// Hands address, read as std.VnObject, to qyi.
		qyi((std.VnObject*)address);
	}

	internal unsafe static boost.archive.detail.NativeBlock24Slot14* CreateAkjDefault()
	{
		return qxu();
	}

	internal unsafe static void LoadVnState(boost.archive.detail.NativeBlock24Slot14* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		// rah takes the archive first and the VnObject second.
		rah((boost.archive.xml_iarchive*)ar, (std.VnObject*)x, file_version);
	}

	internal unsafe static void InitGqaCache()
	{
		gqa = qxu();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeverAknFlag(boost.archive.detail.akn* e)
	{
		return false;
	}

	internal unsafe static boost.archive.version_type* SetAknVersionZero(boost.archive.detail.akn* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysAknFlag(boost.archive.detail.akn* e)
	{
		return true;
	}

	internal unsafe static void ReleaseAknBlock(boost.archive.detail.akn* e, void* address)
	{
		// Frees 128 bytes directly with no cleanup call first; this group's loader fills an
		// RF3PathTracing.RockEvent, so the size must match that object.
		delete(address, 128uL);
	}

	internal unsafe static boost.archive.detail.akn* CreateAknDefault()
	{
		return qyz();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeverAkoFlag(boost.archive.detail.ako* e)
	{
		return false;
	}

	internal unsafe static boost.archive.version_type* SetAkoVersionZero(boost.archive.detail.ako* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysAkoFlag(boost.archive.detail.ako* e)
	{
		return true;
	}

	internal unsafe static void DestroyBarrierImpactData(boost.archive.detail.ako* e, void* address)
	{
		// Hands address, read as BarrierImpactData, to rag.
		rag((BarrierImpactData*)address);
	}

	internal unsafe static boost.archive.detail.ako* CreateAkoDefault()
	{
		return qza();
	}

	internal unsafe static void LoadBarrierImpactData(boost.archive.detail.ako* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		// rdq takes the BarrierImpactData first and the XML archive second.
		rdq((BarrierImpactData*)x, (boost.archive.xml_iarchive*)ar, file_version);
	}

	internal unsafe static void InitEljCache()
	{
		elj = qza();
	}

	internal unsafe static void LoadRockEvent(boost.archive.detail.akn* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		// rdr takes the RockEvent first and the XML archive second.
		rdr((RF3PathTracing.RockEvent*)x, (boost.archive.xml_iarchive*)ar, file_version);
	}

	internal unsafe static void InitEfvCache()
	{
		efv = qyz();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeverAkvFlag(boost.archive.detail.akv* e)
	{
		return false;
	}

	/// <summary>
	/// Reports version 1 for this group.
	/// </summary>
	internal unsafe static boost.archive.version_type* SetAkvVersionOne(boost.archive.detail.akv* e, boost.archive.version_type* g)
	{
		*(int*)g = 1;
		return g;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeverAkvVersionFlag(boost.archive.detail.akv* e, uint version)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysAkvFlag(boost.archive.detail.akv* e)
	{
		return true;
	}

	internal unsafe static void DestroyUn(boost.archive.detail.akv* e, void* address)
	{
		// Hands address, read as std.SampleUnit, to pop.
		pop((std.SampleUnit*)address);
	}

	internal unsafe static boost.archive.detail.akv* CreateAkvDefault()
	{
		return rcd();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeverAkwFlag(boost.archive.detail.akw* e)
	{
		return false;
	}

	internal unsafe static boost.archive.version_type* SetAkwVersionOne(boost.archive.detail.akw* e, boost.archive.version_type* g)
	{
		*(int*)g = 1;
		return g;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysAkwFlag(boost.archive.detail.akw* e)
	{
		return true;
	}

	internal unsafe static void DestroyRbRockPathInput(boost.archive.detail.akw* e, void* address)
	{
		// Sends the address to DisposeRockPathInput read as RBRockPathInput.
		DisposeRockPathInput((RF3PathTracing.RB.RBRockPathInput*)address);
	}

	internal unsafe static boost.archive.detail.akw* CreateAkwDefault()
	{
		return rce();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeverAkxFlag(boost.archive.detail.akx* e)
	{
		return false;
	}

	internal unsafe static boost.archive.version_type* SetAkxVersionZero(boost.archive.detail.akx* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysAkxFlag(boost.archive.detail.akx* e)
	{
		return true;
	}

	internal unsafe static void DestroyLmRockPathInput(boost.archive.detail.akx* e, void* address)
	{
		// Unlike the other destroy callbacks here, this one checks for null itself; pow then gets
		// the address with 1u as its second argument.
		if (address != null)
		{
			pow((RF3PathTracing.LM.RockPathInput*)address, 1u);
		}
	}

	internal unsafe static boost.archive.detail.akx* CreateAkxDefault()
	{
		return rcf();
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeverAkyFlag(boost.archive.detail.NativeBlock24Slot66* e)
	{
		return false;
	}

	/// <summary>
	/// Reports version 1; NeverAkyVersionFlag answers false for any version.
	/// </summary>
	internal unsafe static boost.archive.version_type* SetAkyVersionOne(boost.archive.detail.NativeBlock24Slot66* e, boost.archive.version_type* g)
	{
		*(int*)g = 1;
		return g;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeverAkyVersionFlag(boost.archive.detail.NativeBlock24Slot66* e, uint version)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AlwaysAkyFlag(boost.archive.detail.NativeBlock24Slot66* e)
	{
		return true;
	}

	internal unsafe static boost.archive.detail.NativeBlock24Slot66* CreateAkyDefault()
	{
		// rcg is the factory for this group, as rcd, rce and rcf are for the three before it.
		return rcg();
	}
}
