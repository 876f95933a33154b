internal unsafe partial class Module1
{
	/// <summary>
	/// Returns false without reading e, so the answer is fixed for the NativeBlock24Slot47 type and
	/// never depends on the instance passed. Every IsPolymorphic overload in this class has this
	/// same constant-false form.
	/// </summary>
	internal static bool IsPolymorphic(NativeBlock24Slot47* e)
	{
		return false;
	}

	/// <summary>
	/// Stores a version of 0 into the caller's buffer through a four-byte int write, then returns
	/// that same pointer so the caller can use the result directly. e is never read, and g is not
	/// checked, so it must point to writable storage of at least an int's size.
	/// </summary>
	internal static boost.archive.version_type* GetVersion(NativeBlock24Slot47* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	/// <summary>
	/// Reports true for this type regardless of e; each HasClassInfo overload in this class answers
	/// true the same way.
	/// </summary>
	internal static bool HasClassInfo(NativeBlock24Slot47* e)
	{
		return true;
	}

	/// <summary>
	/// Hands back the result of GetNativeBlock24Slot47. NativeBlock24Slot47MutableInstance calls
	/// the same getter, so the const and mutable accessors give the same pointer rather than
	/// separate copies.
	/// </summary>
	internal static NativeBlock24Slot47* NativeBlock24Slot47ConstInstance()
	{
		return GetNativeBlock24Slot47();
	}

	/// <summary>
	/// Caches the getter's result in the shared static BwLoaderInstance. Code that reads that field
	/// before this runs sees whatever value it held before.
	/// </summary>
	internal static void InitBwLoaderInstance()
	{
		BwLoaderInstance = GetBwLoader();
	}

	/// <summary>
	/// Ignores the context e. It narrows the generic archive to a binary input archive and the
	/// untyped x to BwObject, then delegates to LoadBw with the archive first. Both casts are
	/// unchecked, so ar must really be a binary_iarchive and x must address a BwObject, or LoadBw
	/// reads through the wrong layout.
	/// </summary>
	internal static void LoadObjectData(BwLoaderContext* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		LoadBw((boost.archive.binary_iarchive*)ar, (BwObject*)x, file_version);
	}

	/// <summary>
	/// Stores the saver object from GetBwSaver in the static BwSaverInstance, in the same way as
	/// the loader above.
	/// </summary>
	internal static void InitBwSaverInstance()
	{
		BwSaverInstance = GetBwSaver();
	}

	/// <summary>
	/// Fills the static BwTypeInfoInstance from GetBwTypeInfo; the field is overwritten on every
	/// call.
	/// </summary>
	internal static void InitBwTypeInfoInstance()
	{
		BwTypeInfoInstance = GetBwTypeInfo();
	}

	/// <summary>
	/// Caches GetNativeBlock24Slot47's pointer in NativeBlock24Slot47Instance, the field
	/// counterpart of the two accessors above.
	/// </summary>
	internal static void InitNativeBlock24Slot47Instance()
	{
		NativeBlock24Slot47Instance = GetNativeBlock24Slot47();
	}

	/// <summary>
	/// Returns the StreamContext object viewed as a basic_iserializer, without consulting e. That
	/// StreamContext object is the one whose LoadObjectData overload calls LoadMesh and whose
	/// Destroy calls DestroyMesh. Changing the getter here breaks that link to RF3Mesh loading.
	/// </summary>
	internal static boost.archive.detail.basic_iserializer* GetBasicSerializer(NativeBlock16Slot04* e)
	{
		return (boost.archive.detail.basic_iserializer*)GetStreamContext();
	}

	internal static NativeBlock16Slot04* NativeBlock16Slot04ConstInstance()
	{
		return GetNativeBlock16Slot04();
	}

	/// <summary>
	/// Same pointer as NativeBlock24Slot47ConstInstance; only the accessor name differs.
	/// </summary>
	internal static NativeBlock24Slot47* NativeBlock24Slot47MutableInstance()
	{
		return GetNativeBlock24Slot47();
	}

	/// <summary>
	/// The StreamContext hooks begin here; like the others, this one is constant and ignores e.
	/// </summary>
	internal static bool IsPolymorphic(StreamContext* e)
	{
		return false;
	}

	/// <summary>
	/// Writes 0 into g and returns g, exactly as the other GetVersion overloads do.
	/// </summary>
	internal static boost.archive.version_type* GetVersion(StreamContext* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(StreamContext* e)
	{
		return true;
	}

	/// <summary>
	/// Releases the RF3Mesh at address through DestroyMesh. The context is unused, and the cast is
	/// unchecked, so address must hold an RF3Mesh.
	/// </summary>
	internal static void Destroy(StreamContext* e, void* address)
	{
		DestroyMesh((RF3Mesh*)address);
	}

	/// <summary>
	/// Returns GetStreamContext's pointer, the same object GetBasicSerializer(NativeBlock16Slot04*)
	/// hands out.
	/// </summary>
	internal static StreamContext* StreamContextConstInstance()
	{
		return GetStreamContext();
	}

	/// <summary>
	/// Stores GetNativeBlock16Slot04's result in the shared NativeBlock16Slot04Instance field.
	/// </summary>
	internal static void InitNativeBlock16Slot04Instance()
	{
		NativeBlock16Slot04Instance = GetNativeBlock16Slot04();
	}

	/// <summary>
	/// LoadMesh takes the object first and the archive second, the reverse of LoadBw and LoadVn.
	/// The casts give the two pointers distinct types, so swapping them fails to compile instead of
	/// misreading data.
	/// </summary>
	internal static void LoadObjectData(StreamContext* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		LoadMesh((RF3Mesh*)x, (boost.archive.binary_iarchive*)ar, file_version);
	}

	/// <summary>
	/// Caches the StreamContext pointer in the static StreamContextInstance field.
	/// </summary>
	internal static void InitStreamContextInstance()
	{
		StreamContextInstance = GetStreamContext();
	}

	/// <summary>
	/// Same pointer as StreamContextConstInstance.
	/// </summary>
	internal static StreamContext* StreamContextMutableInstance()
	{
		return GetStreamContext();
	}

	internal static bool IsPolymorphic(NativeBlock24Slot62* e)
	{
		return false;
	}

	/// <summary>
	/// The version written is 0 here too; e is ignored.
	/// </summary>
	internal static boost.archive.version_type* GetVersion(NativeBlock24Slot62* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(NativeBlock24Slot62* e)
	{
		return true;
	}

	/// <summary>
	/// Returns GetNativeBlock24Slot62's pointer; InitNativeBlock24Slot62Instance stores the same
	/// value in a field.
	/// </summary>
	internal static NativeBlock24Slot62* NativeBlock24Slot62ConstInstance()
	{
		return GetNativeBlock24Slot62();
	}

	internal static bool IsPolymorphic(RegionContext* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(RegionContext* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(RegionContext* e)
	{
		return true;
	}

	/// <summary>
	/// Frees a VnObject through DestroyVn. Like the other typed Destroy overloads, it trusts that
	/// address holds that type.
	/// </summary>
	internal static void Destroy(RegionContext* e, void* address)
	{
		DestroyVn((VnObject*)address);
	}

	internal static RegionContext* RegionContextConstInstance()
	{
		return GetRegionContext();
	}

	/// <summary>
	/// Archive-first order, matching LoadBw. The file_version passed in goes to LoadVn unchanged.
	/// </summary>
	internal static void LoadObjectData(RegionContext* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		LoadVn((boost.archive.binary_iarchive*)ar, (VnObject*)x, file_version);
	}

	/// <summary>
	/// Stores GetRegionContext's result in RegionContextInstance.
	/// </summary>
	internal static void InitRegionContextInstance()
	{
		RegionContextInstance = GetRegionContext();
	}

	internal static void InitNativeBlock24Slot62Instance()
	{
		NativeBlock24Slot62Instance = GetNativeBlock24Slot62();
	}

	internal static bool IsPolymorphic(NativeBlock24Slot40* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(NativeBlock24Slot40* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(NativeBlock24Slot40* e)
	{
		return true;
	}

	/// <summary>
	/// Plain accessor that forwards GetNativeBlock24Slot40's pointer.
	/// </summary>
	internal static NativeBlock24Slot40* NativeBlock24Slot40ConstInstance()
	{
		return GetNativeBlock24Slot40();
	}

	internal static bool IsPolymorphic(NativeBlock24Slot33* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(NativeBlock24Slot33* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(NativeBlock24Slot33* e)
	{
		return true;
	}

	/// <summary>
	/// Plain accessor that forwards GetNativeBlock24Slot33's pointer.
	/// </summary>
	internal static NativeBlock24Slot33* NativeBlock24Slot33ConstInstance()
	{
		return GetNativeBlock24Slot33();
	}

	internal static bool IsPolymorphic(BlockContext* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(BlockContext* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(BlockContext* e)
	{
		return true;
	}

	/// <summary>
	/// Frees the storage with a fixed byte count of 128 rather than a type-specific routine such as
	/// DestroyMesh. This context's LoadObjectData fills a RockEvent, so the count belongs with that
	/// object. If the RockEvent layout changes, this number has to change with it, because a sized
	/// delete expects the size the block was allocated with.
	/// </summary>
	internal static void Destroy(BlockContext* e, void* address)
	{
		delete(address, 128ul);
	}

	/// <summary>
	/// Returns GetBlockContext's pointer, the one cached by InitBlockContextInstance.
	/// </summary>
	internal static BlockContext* BlockContextConstInstance()
	{
		return GetBlockContext();
	}

	internal static bool IsPolymorphic(SlotContext* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(SlotContext* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(SlotContext* e)
	{
		return true;
	}

	internal static void Destroy(SlotContext* e, void* address)
	{
		// Frees a BarrierImpactData through its own destroy routine; the context pointer plays no
		// part.
		DestroyBarrierImpactData((BarrierImpactData*)address);
	}

	internal static SlotContext* SlotContextConstInstance()
	{
		return GetSlotContext();
	}

	internal static void LoadObjectData(SlotContext* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		// Object-first order, like LoadMesh. x must address a BarrierImpactData.
		LoadBarrierImpactData((BarrierImpactData*)x, (boost.archive.binary_iarchive*)ar, file_version);
	}

	internal static void InitSlotContextInstance()
	{
		// Caches the SlotContext pointer in its static field.
		SlotContextInstance = GetSlotContext();
	}

	internal static void LoadObjectData(BlockContext* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		// Fills a RockEvent from the binary archive. This is the same kind of storage that
		// Destroy(BlockContext*) releases with its 128-byte sized delete.
		LoadRockEvent((RF3PathTracing.RockEvent*)x, (boost.archive.binary_iarchive*)ar, file_version);
	}

	internal static void InitBlockContextInstance()
	{
		// Stores GetBlockContext's result in BlockContextInstance.
		BlockContextInstance = GetBlockContext();
	}

	internal static void InitNativeBlock24Slot33Instance()
	{
		NativeBlock24Slot33Instance = GetNativeBlock24Slot33();
	}

	/// <summary>
	/// Caches GetNativeBlock24Slot40's pointer in its static field.
	/// </summary>
	internal static void InitNativeBlock24Slot40Instance()
	{
		NativeBlock24Slot40Instance = GetNativeBlock24Slot40();
	}

	internal static bool IsPolymorphic(NativeBlock24Slot78* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(NativeBlock24Slot78* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(NativeBlock24Slot78* e)
	{
		return true;
	}

	internal static NativeBlock24Slot78* NativeBlock24Slot78ConstInstance()
	{
		// Plain accessor that forwards GetNativeBlock24Slot78's pointer.
		return GetNativeBlock24Slot78();
	}

	internal static bool IsPolymorphic(NativeBlock24Slot80* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(NativeBlock24Slot80* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(NativeBlock24Slot80* e)
	{
		return true;
	}

	internal static NativeBlock24Slot80* NativeBlock24Slot80ConstInstance()
	{
		// Plain accessor that forwards GetNativeBlock24Slot80's pointer.
		return GetNativeBlock24Slot80();
	}

	internal static bool IsPolymorphic(NativeBlock24Slot64* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(NativeBlock24Slot64* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(NativeBlock24Slot64* e)
	{
		return true;
	}

	internal static NativeBlock24Slot64* NativeBlock24Slot64ConstInstance()
	{
		// Plain accessor that forwards GetNativeBlock24Slot64's pointer.
		return GetNativeBlock24Slot64();
	}

	internal static bool IsPolymorphic(NativeBlock24Slot71* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(NativeBlock24Slot71* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(NativeBlock24Slot71* e)
	{
		return true;
	}

	internal static NativeBlock24Slot71* NativeBlock24Slot71ConstInstance()
	{
		// Plain accessor that forwards GetNativeBlock24Slot71's pointer.
		return GetNativeBlock24Slot71();
	}

	internal static bool IsPolymorphic(NativeBlock24Slot77* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(NativeBlock24Slot77* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(NativeBlock24Slot77* e)
	{
		return true;
	}

	internal static NativeBlock24Slot77* NativeBlock24Slot77ConstInstance()
	{
		// Plain accessor that forwards GetNativeBlock24Slot77's pointer.
		return GetNativeBlock24Slot77();
	}

	internal static bool IsPolymorphic(NativeBlock24Slot76* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(NativeBlock24Slot76* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(NativeBlock24Slot76* e)
	{
		return true;
	}

	internal static NativeBlock24Slot76* NativeBlock24Slot76ConstInstance()
	{
		// Plain accessor that forwards GetNativeBlock24Slot76's pointer.
		return GetNativeBlock24Slot76();
	}

	/// <summary>
	/// This is the output-side link: it casts the NativeBlock24Slot58 object to basic_oserializer.
	/// The other GetBasicSerializer overloads in this class return basic_iserializer. e is ignored.
	/// </summary>
	internal static boost.archive.detail.basic_oserializer* GetBasicSerializer(HolderContext* e)
	{
		return (boost.archive.detail.basic_oserializer*)GetNativeBlock24Slot58();
	}

	/// <summary>
	/// Returns GetHolderContext's pointer; InitHolderContextInstance caches the same value.
	/// </summary>
	internal static HolderContext* HolderContextConstInstance()
	{
		return GetHolderContext();
	}

	internal static bool IsPolymorphic(NativeBlock24Slot58* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(NativeBlock24Slot58* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(NativeBlock24Slot58* e)
	{
		return true;
	}

	internal static NativeBlock24Slot58* NativeBlock24Slot58ConstInstance()
	{
		// Returns the same object that GetBasicSerializer(HolderContext*) hands out, but without
		// the cast.
		return GetNativeBlock24Slot58();
	}

	internal static void InitHolderContextInstance()
	{
		// Stores GetHolderContext's result in the shared HolderContextInstance.
		HolderContextInstance = GetHolderContext();
	}

	internal static void InitNativeBlock24Slot76Instance()
	{
		// The Init methods from here down each copy one getter's pointer into its matching static
		// field. They do not depend on each other's order.
		NativeBlock24Slot76Instance = GetNativeBlock24Slot76();
	}

	internal static void InitNativeBlock24Slot77Instance()
	{
		NativeBlock24Slot77Instance = GetNativeBlock24Slot77();
	}

	internal static void InitNativeBlock24Slot71Instance()
	{
		NativeBlock24Slot71Instance = GetNativeBlock24Slot71();
	}

	internal static void InitNativeBlock24Slot64Instance()
	{
		NativeBlock24Slot64Instance = GetNativeBlock24Slot64();
	}

	internal static void InitNativeBlock24Slot80Instance()
	{
		NativeBlock24Slot80Instance = GetNativeBlock24Slot80();
	}

	internal static void InitNativeBlock24Slot78Instance()
	{
		NativeBlock24Slot78Instance = GetNativeBlock24Slot78();
	}

	internal static void InitNativeBlock24Slot58Instance()
	{
		NativeBlock24Slot58Instance = GetNativeBlock24Slot58();
	}

	internal static bool IsPolymorphic(ItemContext* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(ItemContext* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(ItemContext* e)
	{
		return true;
	}

	internal static void Destroy(ItemContext* e, void* address)
	{
		// Releases a JdObject through DestroyJd; this is paired with LoadObjectData(ItemContext*),
		// which fills the same type.
		DestroyJd((JdObject*)address);
	}

	internal static ItemContext* ItemContextConstInstance()
	{
		return GetItemContext();
	}

	internal static bool IsPolymorphic(UnitContext* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(UnitContext* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(UnitContext* e)
	{
		return true;
	}

	internal static void Destroy(UnitContext* e, void* address)
	{
		// Releases a JfObject through DestroyJf, matching the type loaded through UnitContext.
		DestroyJf((JfObject*)address);
	}

	internal static UnitContext* UnitContextConstInstance()
	{
		return GetUnitContext();
	}

	internal static bool IsPolymorphic(GroupContext* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(GroupContext* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(GroupContext* e)
	{
		return true;
	}

	internal static void Destroy(GroupContext* e, void* address)
	{
		// Releases a JhObject through DestroyJh, matching the type loaded through GroupContext.
		DestroyJh((JhObject*)address);
	}

	internal static GroupContext* GroupContextConstInstance()
	{
		return GetGroupContext();
	}

	internal static bool IsPolymorphic(LayerContext* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(LayerContext* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(LayerContext* e)
	{
		return true;
	}

	internal static void Destroy(LayerContext* e, void* address)
	{
		// Releases a CuObject through DestroyCu, matching the type loaded through LayerContext.
		DestroyCu((CuObject*)address);
	}

	internal static LayerContext* LayerContextConstInstance()
	{
		return GetLayerContext();
	}

	internal static bool IsPolymorphic(FrameContext* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(FrameContext* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(FrameContext* e)
	{
		return true;
	}

	internal static void Destroy(FrameContext* e, void* address)
	{
		// Releases a CtObject through DestroyCt, matching the type loaded through FrameContext.
		DestroyCt((CtObject*)address);
	}

	internal static FrameContext* FrameContextConstInstance()
	{
		return GetFrameContext();
	}

	internal static bool IsPolymorphic(MarkerContext* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(MarkerContext* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(MarkerContext* e)
	{
		return true;
	}

	internal static void Destroy(MarkerContext* e, void* address)
	{
		// Releases a JlObject through DestroyJl, matching the type loaded through MarkerContext.
		DestroyJl((JlObject*)address);
	}

	internal static MarkerContext* MarkerContextConstInstance()
	{
		return GetMarkerContext();
	}

	/// <summary>
	/// Returns the BodyContext object as a basic_iserializer. BodyContext's own hooks load a
	/// RigidBody and free 608 bytes, so this TagContext link ends at RigidBody data.
	/// </summary>
	internal static boost.archive.detail.basic_iserializer* GetBasicSerializer(TagContext* e)
	{
		return (boost.archive.detail.basic_iserializer*)GetBodyContext();
	}

	internal static TagContext* TagContextConstInstance()
	{
		return GetTagContext();
	}

	/// <summary>
	/// Same pointer as NativeBlock24Slot58ConstInstance and the serializer returned for
	/// HolderContext.
	/// </summary>
	internal static NativeBlock24Slot58* NativeBlock24Slot58MutableInstance()
	{
		return GetNativeBlock24Slot58();
	}

	internal static bool IsPolymorphic(BodyContext* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(BodyContext* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(BodyContext* e)
	{
		return true;
	}

	internal static void Destroy(BodyContext* e, void* address)
	{
		// Sized delete of 608 bytes for the RigidBody storage that this context loads. The count
		// must track the RigidBody size for the same reason as the 128-byte BlockContext case.
		delete(address, 608ul);
	}

	internal static BodyContext* BodyContextConstInstance()
	{
		return GetBodyContext();
	}

	internal static void InitTagContextInstance()
	{
		// Caches GetTagContext's pointer in TagContextInstance.
		TagContextInstance = GetTagContext();
	}

	/// <summary>
	/// file_version is accepted but not passed on, so SaveJlItems writes the same way whatever
	/// version is supplied. SaveCt, SaveCu, SaveJf and SaveJd follow the same pattern.
	/// </summary>
	internal static void SaveJl(boost.archive.binary_oarchive* ar, JlObject* t, uint file_version)
	{
		SaveJlItems(ar, t);
	}

	internal static void SaveCt(boost.archive.binary_oarchive* ar, CtObject* t, uint file_version)
	{
		SaveCtItems(ar, t);
	}

	internal static void SaveCu(boost.archive.binary_oarchive* ar, CuObject* t, uint file_version)
	{
		SaveCuItems(ar, t);
	}

	internal static void SaveJf(boost.archive.binary_oarchive* ar, JfObject* t, uint file_version)
	{
		SaveJfItems(ar, t);
	}

	internal static void SaveJd(boost.archive.binary_oarchive* ar, JdObject* t, uint file_version)
	{
		SaveJdItems(ar, t);
	}

	internal static void LoadObjectData(MarkerContext* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		// Call chain: this hook casts and calls LoadJl, which adds a default fourth argument and
		// calls LoadJlItems with the file version.
		LoadJl((boost.archive.binary_iarchive*)ar, (JlObject*)x, file_version);
	}

	internal static void InitMarkerContextInstance()
	{
		MarkerContextInstance = GetMarkerContext();
	}

	internal static void LoadObjectData(FrameContext* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		// Same two-step chain as the marker case, ending in LoadCtItems.
		LoadCt((boost.archive.binary_iarchive*)ar, (CtObject*)x, file_version);
	}

	internal static void InitFrameContextInstance()
	{
		FrameContextInstance = GetFrameContext();
	}

	internal static void LoadObjectData(LayerContext* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		// Forwards to LoadCu, which goes on to LoadCuItems.
		LoadCu((boost.archive.binary_iarchive*)ar, (CuObject*)x, file_version);
	}

	internal static void InitLayerContextInstance()
	{
		LayerContextInstance = GetLayerContext();
	}

	internal static void LoadObjectData(GroupContext* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		// The one loader here that drops file_version: LoadJh receives only the archive and the
		// object, so Jh data is read the same way for any version.
		LoadJh((boost.archive.binary_iarchive*)ar, (JhObject*)x);
	}

	internal static void InitGroupContextInstance()
	{
		GroupContextInstance = GetGroupContext();
	}

	internal static void LoadObjectData(UnitContext* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		// Forwards to LoadJf, which goes on to LoadJfItems.
		LoadJf((boost.archive.binary_iarchive*)ar, (JfObject*)x, file_version);
	}

	internal static void InitUnitContextInstance()
	{
		UnitContextInstance = GetUnitContext();
	}

	internal static void LoadObjectData(ItemContext* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		// Forwards to LoadJd, which goes on to LoadJdItems.
		LoadJd((boost.archive.binary_iarchive*)ar, (JdObject*)x, file_version);
	}

	internal static void InitItemContextInstance()
	{
		ItemContextInstance = GetItemContext();
	}

	internal static void LoadObjectData(BodyContext* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		// Object-first order like LoadMesh; x must address a RigidBody.
		LoadRigidBody((RigidBody*)x, (boost.archive.binary_iarchive*)ar, file_version);
	}

	internal static void InitBodyContextInstance()
	{
		BodyContextInstance = GetBodyContext();
	}

	/// <summary>
	/// Same pointer as BodyContextConstInstance and the serializer returned for TagContext.
	/// </summary>
	internal static BodyContext* BodyContextMutableInstance()
	{
		return GetBodyContext();
	}

	internal static void LoadJl(boost.archive.binary_iarchive* ar, JlObject* t, uint file_version)
	{
		// Passes file_version through and fills the last parameter with `default`, the zero value
		// of its type. The four loaders below use the same form.
		LoadJlItems(ar, t, file_version, default);
	}

	internal static void LoadCt(boost.archive.binary_iarchive* ar, CtObject* t, uint file_version)
	{
		LoadCtItems(ar, t, file_version, default);
	}

	internal static void LoadCu(boost.archive.binary_iarchive* ar, CuObject* t, uint file_version)
	{
		LoadCuItems(ar, t, file_version, default);
	}

	internal static void LoadJf(boost.archive.binary_iarchive* ar, JfObject* t, uint file_version)
	{
		LoadJfItems(ar, t, file_version, default);
	}

	internal static void LoadJd(boost.archive.binary_iarchive* ar, JdObject* t, uint file_version)
	{
		LoadJdItems(ar, t, file_version, default);
	}

	/// <summary>
	/// Empty body: nothing is freed or reset, so calling it has no effect on e or on any shared
	/// field.
	/// </summary>
	internal static void Release(CursorContext* e)
	{
	}

	internal static bool IsPolymorphic(TileContext* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(TileContext* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(TileContext* e)
	{
		return true;
	}

	internal static void Destroy(TileContext* e, void* address)
	{
		// Frees 32 bytes for the NativeBlock32 storage that this context's LoadObjectData fills
		// through LoadMatrix.
		delete(address, 32ul);
	}

	internal static TileContext* TileContextConstInstance()
	{
		return GetTileContext();
	}

	internal static bool IsPolymorphic(NativeBlock24Slot37* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(NativeBlock24Slot37* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(NativeBlock24Slot37* e)
	{
		return true;
	}

	internal static NativeBlock24Slot37* NativeBlock24Slot37ConstInstance()
	{
		return GetNativeBlock24Slot37();
	}

	internal static void InitNativeBlock24Slot37Instance()
	{
		NativeBlock24Slot37Instance = GetNativeBlock24Slot37();
	}

	internal static void LoadObjectData(TileContext* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		// LoadMatrix is overloaded on the pointer type. This cast selects the NativeBlock32 form,
		// while PathContext selects the NativeBlock72 form.
		LoadMatrix((boost.archive.binary_iarchive*)ar, (NativeBlock32*)x, file_version);
	}

	internal static void InitTileContextInstance()
	{
		// Caches GetTileContext's pointer in TileContextInstance.
		TileContextInstance = GetTileContext();
	}

	internal static bool IsPolymorphic(NativeBlock24Slot36* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(NativeBlock24Slot36* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(NativeBlock24Slot36* e)
	{
		return true;
	}

	internal static NativeBlock24Slot36* NativeBlock24Slot36ConstInstance()
	{
		// Plain accessor that forwards GetNativeBlock24Slot36's pointer.
		return GetNativeBlock24Slot36();
	}

	internal static void InitNativeBlock24Slot36Instance()
	{
		NativeBlock24Slot36Instance = GetNativeBlock24Slot36();
	}

	internal static bool IsPolymorphic(PathContext* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(PathContext* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(PathContext* e)
	{
		return true;
	}

	internal static void Destroy(PathContext* e, void* address)
	{
		// Frees 72 bytes for the NativeBlock72 storage that the PathContext loader fills. It must
		// match that block's allocated size.
		delete(address, 72ul);
	}

	internal static PathContext* PathContextConstInstance()
	{
		return GetPathContext();
	}

	internal static bool IsPolymorphic(NativeBlock24Slot63* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(NativeBlock24Slot63* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(NativeBlock24Slot63* e)
	{
		return true;
	}

	internal static NativeBlock24Slot63* NativeBlock24Slot63ConstInstance()
	{
		// Plain accessor that forwards GetNativeBlock24Slot63's pointer.
		return GetNativeBlock24Slot63();
	}

	internal static bool IsPolymorphic(SpanContext* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(SpanContext* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(SpanContext* e)
	{
		return true;
	}

	internal static void Destroy(SpanContext* e, void* address)
	{
		// Frees 16 bytes for the LeObject filled by this context's LoadObjectData; the count must
		// follow any change to that object's size.
		delete(address, 16ul);
	}

	internal static SpanContext* SpanContextConstInstance()
	{
		return GetSpanContext();
	}

	internal static void LoadObjectData(SpanContext* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		// Archive-first order, passing file_version to LoadLe unchanged.
		LoadLe((boost.archive.binary_iarchive*)ar, (LeObject*)x, file_version);
	}

	internal static void InitSpanContextInstance()
	{
		SpanContextInstance = GetSpanContext();
	}

	internal static void InitNativeBlock24Slot63Instance()
	{
		NativeBlock24Slot63Instance = GetNativeBlock24Slot63();
	}

	internal static void LoadObjectData(PathContext* e, boost.archive.detail.basic_iarchive* ar, void* x, uint file_version)
	{
		// Selects the NativeBlock72 overload of LoadMatrix. A wrong cast here would pick the
		// 32-byte form and mismatch the 72-byte delete in Destroy(PathContext*).
		LoadMatrix((boost.archive.binary_iarchive*)ar, (NativeBlock72*)x, file_version);
	}

	internal static void InitPathContextInstance()
	{
		// Caches GetPathContext's pointer in PathContextInstance.
		PathContextInstance = GetPathContext();
	}

	internal static bool IsPolymorphic(NativeBlock24Slot60* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(NativeBlock24Slot60* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(NativeBlock24Slot60* e)
	{
		return true;
	}

	internal static NativeBlock24Slot60* NativeBlock24Slot60ConstInstance()
	{
		// Plain accessor that forwards GetNativeBlock24Slot60's pointer.
		return GetNativeBlock24Slot60();
	}

	internal static bool IsPolymorphic(NativeBlock24Slot57* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(NativeBlock24Slot57* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(NativeBlock24Slot57* e)
	{
		return true;
	}

	internal static NativeBlock24Slot57* NativeBlock24Slot57ConstInstance()
	{
		// Plain accessor that forwards GetNativeBlock24Slot57's pointer.
		return GetNativeBlock24Slot57();
	}

	internal static bool IsPolymorphic(NativeBlock24Slot56* e)
	{
		return false;
	}

	internal static boost.archive.version_type* GetVersion(NativeBlock24Slot56* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}

	internal static bool HasClassInfo(NativeBlock24Slot56* e)
	{
		return true;
	}

	internal static NativeBlock24Slot56* NativeBlock24Slot56ConstInstance()
	{
		// Plain accessor that forwards GetNativeBlock24Slot56's pointer.
		return GetNativeBlock24Slot56();
	}

	/// <summary>
	/// Constant false for StepContext, as for every other type in this class.
	/// </summary>
	internal static bool IsPolymorphic(StepContext* e)
	{
		return false;
	}

	/// <summary>
	/// Writes version 0 into g and returns it; e is never read.
	/// </summary>
	internal static boost.archive.version_type* GetVersion(StepContext* e, boost.archive.version_type* g)
	{
		*(int*)g = 0;
		return g;
	}
}
