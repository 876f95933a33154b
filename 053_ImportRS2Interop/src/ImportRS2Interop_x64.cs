/*
 * Converts integer codes into RS3 and LORRAVIA enum values, holds the state of one import run, and
 * frees native memory once callers are done with it. A caller first picks a mode through
 * import_material_properties or import_rs2_project. Both set _only_materials and then hand the
 * filename to setFName. import_geometry_data returns false until feat_file is non-null, and
 * Dispose ends the run. The msclr.interop helpers copy strings into unmanaged memory and free them
 * when disposed. The fixed-size structs hold bytes that only NativeModule reads, copies or
 * destroys. ModuleUninitializer calls its registered handlers when the app domain unloads or the
 * process exits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;
using System.Threading;

namespace ImportRS2Interop
{
    public partial class ImportRS2: IDisposable
    {
        /// <summary>
        /// getMatUsedList returns this reference itself, not a copy, so any change a caller makes
        /// to the dictionary also shows up here.
        /// </summary>
        private Dictionary<string, bool> used_materials;

        private Dictionary<string, bool> used_bolts;

        private Dictionary<string, bool> used_liners;

        private Dictionary<string, bool> used_joints;

        private LORRAVIA.Units old_unit;

        private bool metric;

        /// <summary>
        /// A null value means no file has been loaded, and import_geometry_data checks this before
        /// it touches any mesh data.
        /// </summary>
        private unsafe BCFeaFile* feat_file;

        private unsafe BCMesh* bmesh;

        private unsafe CPhase2_MaterialsMesh* _materials_mesh;

        private unsafe CREGDatabase* db;

        /// <summary>
        /// This flag is set to true by import_material_properties and to false by
        /// import_rs2_project, in each case just before setFName runs.
        /// </summary>
        private bool _only_materials;

        /// <summary>
        /// Each key maps to a list of string pairs. get_material_issues returns this same instance.
        /// </summary>
        private Dictionary<string, List<(string, string)>> _material_import_issues;

        private bool _using_composite_with_used_liner;

        private bool _using_composite_with_used_joint;

        /// <summary>
        /// Maps an integer strength-model code by position into RS3.MaterialStrengthType. Codes 0
        /// to 32 each have their own case. Any other value, negative or above 32, falls back to
        /// MohrCoulomb, just as code 0 does. For example, 32 gives Generalized_Hoek_Brown and 33
        /// gives MohrCoulomb. Inserting or reordering a case moves every later code, so the
        /// positions must keep matching whatever the caller passes.
        /// </summary>
        private RS3.MaterialStrengthType importStrengthType(int rs2StrengthType)
        {
            switch (rs2StrengthType)
            {
                case 0:
                    return RS3.MaterialStrengthType.MohrCoulomb;
                case 1:
                    return RS3.MaterialStrengthType.Hoek_Brown;
                case 2:
                    return RS3.MaterialStrengthType.Custom_YieldFunction;
                case 3:
                    return RS3.MaterialStrengthType.GSI_CorrelationPal;
                case 4:
                    return RS3.MaterialStrengthType.GSI_CorrelationPRM;
                case 5:
                    return RS3.MaterialStrengthType.GSI_CorrelationBanerjee;
                case 6:
                    return RS3.MaterialStrengthType.GSI_CorrelationRMRBased;
                case 7:
                    return RS3.MaterialStrengthType.GSI_CorrelationAHR;
                case 8:
                    return RS3.MaterialStrengthType.GSI_CorrelationAkcayGokceoglu;
                case 9:
                    return RS3.MaterialStrengthType.GSI_CorrelationProposedByZhang;
                case 10:
                    return RS3.MaterialStrengthType.GSI_CorrelationProposedByWang;
                case 11:
                    return RS3.MaterialStrengthType.GSI_CorrelationProposedByChen;
                case 12:
                    return RS3.MaterialStrengthType.GSI_CorrelationProposedByChen_YanWu;
                case 13:
                    return RS3.MaterialStrengthType.GSI_CorrelationZhao;
                case 14:
                    return RS3.MaterialStrengthType.GSI_CorrelationProposedByHoek2002;
                case 15:
                    return RS3.MaterialStrengthType.GSI_CorrelationProposedByHoek2004;
                case 16:
                    return RS3.MaterialStrengthType.GSI_CorrelationCohesionBased;
                case 17:
                    return RS3.MaterialStrengthType.GSI_CorrelationProposedByJiangLow;
                case 18:
                    return RS3.MaterialStrengthType.GSI_CorrelationProposedByJiangHigh;
                case 19:
                    return RS3.MaterialStrengthType.GSI_CorrelationProposedByKumasaka;
                case 20:
                    return RS3.MaterialStrengthType.GSI_CorrelationProposedByMuli;
                case 21:
                    return RS3.MaterialStrengthType.GSI_CorrelationProposedByRodal;
                case 22:
                    return RS3.MaterialStrengthType.GSI_CorrelationProposedByShams;
                case 23:
                    return RS3.MaterialStrengthType.GSI_CorrelationProposedByRasouli;
                case 24:
                    return RS3.MaterialStrengthType.GSI_CorrelationProposedByYe;
                case 25:
                    return RS3.MaterialStrengthType.GSI_CorrelationProposedByWu;
                case 26:
                    return RS3.MaterialStrengthType.GSI_CorrelationProposedBySun;
                case 27:
                    return RS3.MaterialStrengthType.GSI_CorrelationProposedByXu;
                case 28:
                    return RS3.MaterialStrengthType.GSI_CorrelationProposedByYang;
                case 29:
                    return RS3.MaterialStrengthType.GSI_CorrelationProposedByYudong;
                case 30:
                    return RS3.MaterialStrengthType.GSI_CorrelationProposedBy_Shakoor_Cheema;
                case 31:
                    return RS3.MaterialStrengthType.GSI_CorrelationUnified;
                case 32:
                    return RS3.MaterialStrengthType.Generalized_Hoek_Brown;
                // An unknown code never throws; it is quietly treated as MohrCoulomb.
                default:
                    return RS3.MaterialStrengthType.MohrCoulomb;
            }
        }

        /// <summary>
        /// Maps a permeability unit code to a metric unit. The cases run from 0 to 17, and any
        /// other value returns meter2. For example, 8 gives centimetersPerSecond and 18 gives
        /// meter2. The caller relies on the code order, so it must stay fixed.
        /// </summary>
        private LORRAVIA.Units.PermeabilityUnitsMetric _convert_permeability_units_metric(int permeability)
        {
            switch (permeability)
            {
                case 0:
                    return LORRAVIA.Units.PermeabilityUnitsMetric.PermeabilityUnitsMetric_meter2;
                case 1:
                    return LORRAVIA.Units.PermeabilityUnitsMetric.PermeabilityUnitsMetric_millidarcy;
                case 2:
                    return LORRAVIA.Units.PermeabilityUnitsMetric.PermeabilityUnitsMetric_darcy;
                case 3:
                    return LORRAVIA.Units.PermeabilityUnitsMetric.PermeabilityUnitsMetric_darcy;
                case 4:
                    return LORRAVIA.Units.PermeabilityUnitsMetric.PermeabilityUnitsMetric_centimeter2;
                case 5:
                    return LORRAVIA.Units.PermeabilityUnitsMetric.PermeabilityUnitsMetric_micrometer2;
                case 6:
                    return LORRAVIA.Units.PermeabilityUnitsMetric.PermeabilityUnitsMetric_nanometer2;
                case 7:
                    return LORRAVIA.Units.PermeabilityUnitsMetric.PermeabilityUnitsMetric_metersPerSecond;
                case 8:
                    return LORRAVIA.Units.PermeabilityUnitsMetric.PermeabilityUnitsMetric_centimetersPerSecond;
                case 9:
                    return LORRAVIA.Units.PermeabilityUnitsMetric.PermeabilityUnitsMetric_centimetersPerMinute;
                case 10:
                    return LORRAVIA.Units.PermeabilityUnitsMetric.PermeabilityUnitsMetric_centimetersPerHour;
                case 11:
                    return LORRAVIA.Units.PermeabilityUnitsMetric.PermeabilityUnitsMetric_centimetersPerDay;
                case 12:
                    return LORRAVIA.Units.PermeabilityUnitsMetric.PermeabilityUnitsMetric_meterPerSecond;
                case 13:
                    return LORRAVIA.Units.PermeabilityUnitsMetric.PermeabilityUnitsMetric_metersPerMinute;
                case 14:
                    return LORRAVIA.Units.PermeabilityUnitsMetric.PermeabilityUnitsMetric_metersPerHour;
                case 15:
                    return LORRAVIA.Units.PermeabilityUnitsMetric.PermeabilityUnitsMetric_metersPerDay;
                case 16:
                    return LORRAVIA.Units.PermeabilityUnitsMetric.PermeabilityUnitsMetric_millimetersPerSecond;
                case 17:
                    return LORRAVIA.Units.PermeabilityUnitsMetric.PermeabilityUnitsMetric_millimetersPerDay;
                default:
                    return LORRAVIA.Units.PermeabilityUnitsMetric.PermeabilityUnitsMetric_meter2;
            }
        }

        /// <summary>
        /// This is the imperial counterpart, and it only covers codes 0 to 11, with any other value
        /// returning foot2. Codes that are valid in the metric table can therefore fall back here.
        /// For example, 15 gives metersPerDay in the metric table but foot2 in this one.
        /// </summary>
        private LORRAVIA.Units.PermeabilityUnitsImperial _convert_permeability_units_imperial(int permeability)
        {
            switch (permeability)
            {
                case 0:
                    return LORRAVIA.Units.PermeabilityUnitsImperial.PermeabilityUnitsImperial_foot2;
                case 1:
                    return LORRAVIA.Units.PermeabilityUnitsImperial.PermeabilityUnitsImperial_millidarcy;
                case 2:
                    return LORRAVIA.Units.PermeabilityUnitsImperial.PermeabilityUnitsImperial_darcy;
                case 3:
                    return LORRAVIA.Units.PermeabilityUnitsImperial.PermeabilityUnitsImperial_darcy;
                case 4:
                    return LORRAVIA.Units.PermeabilityUnitsImperial.PermeabilityUnitsImperial_inch2;
                case 5:
                    return LORRAVIA.Units.PermeabilityUnitsImperial.PermeabilityUnitsImperial_microinch2;
                case 6:
                    return LORRAVIA.Units.PermeabilityUnitsImperial.PermeabilityUnitsImperial_nanoinch2;
                case 7:
                    return LORRAVIA.Units.PermeabilityUnitsImperial.PermeabilityUnitsImperial_feetPerSecond;
                case 8:
                    return LORRAVIA.Units.PermeabilityUnitsImperial.PermeabilityUnitsImperial_inchPerSecond;
                case 9:
                    return LORRAVIA.Units.PermeabilityUnitsImperial.PermeabilityUnitsImperial_inchPerMinute;
                case 10:
                    return LORRAVIA.Units.PermeabilityUnitsImperial.PermeabilityUnitsImperial_inchPerHour;
                case 11:
                    return LORRAVIA.Units.PermeabilityUnitsImperial.PermeabilityUnitsImperial_inchPerDay;
                default:
                    return LORRAVIA.Units.PermeabilityUnitsImperial.PermeabilityUnitsImperial_foot2;
            }
        }

        /// <summary>
        /// Maps codes 0 to 5 to time units from seconds through years. Any other value gives
        /// seconds, so 4 returns weeks while 6 and -1 both return seconds.
        /// </summary>
        private LORRAVIA.Units.TimeUnits _convert_time_units(int time_unit)
        {
            switch (time_unit)
            {
                case 0:
                    return LORRAVIA.Units.TimeUnits.TimeUnits_seconds;
                case 1:
                    return LORRAVIA.Units.TimeUnits.TimeUnits_minutes;
                case 2:
                    return LORRAVIA.Units.TimeUnits.TimeUnits_hours;
                case 3:
                    return LORRAVIA.Units.TimeUnits.TimeUnits_days;
                case 4:
                    return LORRAVIA.Units.TimeUnits.TimeUnits_weeks;
                case 5:
                    return LORRAVIA.Units.TimeUnits.TimeUnits_years;
                default:
                    return LORRAVIA.Units.TimeUnits.TimeUnits_seconds;
            }
        }

        /// <summary>
        /// Sets the import to materials-only mode and returns whatever setFName returns. The return
        /// is marshaled as a single byte for native callers.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool import_material_properties(string filename, Dictionary<string, string> issues)
        {
            _only_materials = true;
            return setFName(filename);
        }

        /// <summary>
        /// Does the same as import_material_properties, except that it clears the materials-only
        /// flag before calling setFName.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool import_rs2_project(string filename, Dictionary<string, string> issues)
        {
            _only_materials = false;
            return setFName(filename);
        }

        /// <summary>
        /// This getter and the three below it return the live dictionaries. They are neither copied
        /// nor wrapped as read-only.
        /// </summary>
        public Dictionary<string, bool> getMatUsedList()
        {
            return this.used_materials;
        }

        public Dictionary<string, bool> getBoltUsedList()
        {
            return this.used_bolts;
        }

        public Dictionary<string, bool> getLinerUsedList()
        {
            return this.used_liners;
        }

        public Dictionary<string, bool> getJointUsedList()
        {
            return this.used_joints;
        }

        public Dictionary<string, List<(string, string)>> get_material_issues()
        {
            return this._material_import_issues;
        }

        /// <summary>
        /// Two guards come first: it returns false when no file has been loaded and false when no
        /// materials mesh can be obtained. Only after both pass does it hand off to
        /// _import_geometry_data. geometry is passed by ref, so the callee fills in the caller's
        /// own struct.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool import_geometry_data(ref RS3.RS2Interface.Geometry geometry)
        {
            if (this.feat_file == null)
            {
                // no file was imported.
                return false;
            }

            // Geometry import needs this mesh, so a null result stops the call here instead of
            // passing null on.
            var materials_mesh = this._get_materials_mesh();
            if (materials_mesh == null)
            {
                return false;
            }

            return _import_geometry_data(ref geometry, materials_mesh);
        }

        /// <summary>
        /// Native state is released only when disposing is true. With false, this method does
        /// nothing.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.DestroyNative();
            }
        }

        /// <summary>
        /// Runs the native cleanup and then tells the garbage collector that finalizing this object
        /// is no longer needed.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

namespace msclr.interop
{
    /// <summary>
    /// Serves as the shared base for the marshaling helpers below. The static constructor sets
    /// _Needs_Context to true before any member of the type is first used.
    /// </summary>
    internal class context_node_base
    {
        public static bool _Needs_Context;

        public context_node_base() { }

        static context_node_base()
        {
            context_node_base._Needs_Context = true;
        }
    }

    /// <summary>
    /// Owns one pointer to native memory. Both the disposing branch and the finalizing branch end
    /// by passing _ptr to NativeModule.FreeNativeMemory.
    /// </summary>
    internal class NativePointerHolder : context_node_base, IDisposable
    {
        private unsafe sbyte* _ptr;

        [HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                NativeModule.FreeNativeMemory(this._ptr);
            }
            else
            {
                this.FinalizePointer();
            }
        }

        private unsafe void DestroyPointer()
        {
            NativeModule.FreeNativeMemory(this._ptr);
        }

        private unsafe void FinalizePointer()
        {
            NativeModule.FreeNativeMemory(this._ptr);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// The constructor copies a managed string into unmanaged UTF-16 memory and writes that address
    /// into the caller's char* slot. The native pointer stays usable only until this object is
    /// disposed.
    /// </summary>
    internal class UnicodeStringMarshaler : context_node_base, IDisposable
    {
        private IntPtr _ip;

        public unsafe UnicodeStringMarshaler(char** _to_object, string _from_object)
        {
            // The unmanaged copy is kept in _ip, because it is later released with FreeHGlobal,
            // which matches this allocation call.
            this._ip = Marshal.StringToHGlobalUni(_from_object);
            IntPtr value = this._ip;
            *_to_object = (char*)value.ToPointer();
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.FreeString();
            }
            else
            {
                this.FreeString();
            }
        }

        private void DestroyString()
        {
            this.FreeString();
        }

        /// <summary>
        /// The check for IntPtr.Zero means an instance that holds no allocation is skipped rather
        /// than passed to FreeHGlobal.
        /// </summary>
        private void FreeString()
        {
            if (this._ip != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(this._ip);
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Collects objects in _clean_up_list and, when disposed with true, disposes each entry that
    /// implements IDisposable.
    /// </summary>
    internal class marshal_context : IDisposable
    {
        /// <summary>
        /// The field is readonly, so the list reference never changes, although entries can still
        /// be added to it.
        /// </summary>
        internal readonly LinkedList<object> _clean_up_list;

        public marshal_context()
        {
            LinkedList<object> linkedList = new LinkedList<object>();
            this._clean_up_list = linkedList;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.CleanUp();
            }
        }

        /// <summary>
        /// Walks the list in insertion order. An empty list does nothing, and entries that are not
        /// IDisposable are skipped. The entries stay in the list after they have been disposed.
        /// </summary>
        private void CleanUp()
        {
            IDisposable disposable;
            IEnumerator<object> enumerator = this._clean_up_list.GetEnumerator();
            if (enumerator.MoveNext())
            {
                do
                {
                    object current = enumerator.Current;
                    disposable = (current as IDisposable);
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
                while (enumerator.MoveNext());
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

namespace ATL
{
    /// <summary>
    /// Reserves 8 bytes, which exactly matches the one long field. Copying and destruction both go
    /// through NativeModule, so the bytes are handled only by native code.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    [NativeCppClass]
    internal struct NativeBlock8
    {
        [SpecialName]
        public static unsafe void CopyFrom(NativeBlock8* target, NativeBlock8* source)
        {
            NativeModule.CopyNativeBlock8(target, source);
        }

        [SpecialName]
        public static unsafe void Destroy(NativeBlock8* target)
        {
            NativeModule.DestroyNativeBlock8(target);
        }

        /// <summary>
        /// The struct's Size attribute, not this field, sets the block length. Larger structs that
        /// declare only this long field are padded out to their declared Size.
        /// </summary>
        private long _storage;
    }
}

/// <summary>
/// Reserves 7384 bytes that managed code never reads field by field. Copying and destruction are
/// both delegated to NativeModule.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 7384)]
[NativeCppClass]
[UnsafeValueType]
internal struct matprop
{
    [SpecialName]
    public static unsafe void CopyFrom(matprop* target, matprop* source)
    {
        NativeModule.CopyMatprop(target, source);
    }

    [SpecialName]
    public static unsafe void Destroy(matprop* target)
    {
        NativeModule.DestroyMatprop(target);
    }

    private long _storage;
}

/// <summary>
/// Reserves 248 bytes, with copying and destruction both handled through NativeModule.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 248)]
[NativeCppClass]
internal struct CJointedMatProp
{
    [SpecialName]
    public static unsafe void CopyFrom(CJointedMatProp* target, CJointedMatProp* source)
    {
        NativeModule.CopyJointedMatProp(target, source);
    }

    [SpecialName]
    public static unsafe void Destroy(CJointedMatProp* target)
    {
        NativeModule.DestroyJointedMatProp(target);
    }

    private long _storage;
}

/// <summary>
/// Reserves 1184 bytes. Only CopyFrom is provided here, and it forwards to
/// NativeModule.CopyMatFactors.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 1184)]
[NativeCppClass]
internal struct CMat_Factors
{
    [SpecialName]
    public static unsafe void CopyFrom(CMat_Factors* target, CMat_Factors* source)
    {
        NativeModule.CopyMatFactors(target, source);
    }

    private long _storage;
}

/// <summary>
/// Reserves 480 bytes, with CopyFrom and Destroy both forwarding to NativeModule.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 480)]
[NativeCppClass]
internal struct cableprop
{
    [SpecialName]
    public static unsafe void CopyFrom(cableprop* target, cableprop* source)
    {
        NativeModule.CopyCableprop(target, source);
    }

    [SpecialName]
    public static unsafe void Destroy(cableprop* target)
    {
        NativeModule.DestroyCableprop(target);
    }

    private long _storage;
}

/// <summary>
/// Reserves 496 bytes, with CopyFrom and Destroy both forwarding to NativeModule.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 496)]
[NativeCppClass]
internal struct beamprop
{
    [SpecialName]
    public static unsafe void CopyFrom(beamprop* target, beamprop* source)
    {
        NativeModule.CopyBeamprop(target, source);
    }

    [SpecialName]
    public static unsafe void Destroy(beamprop* target)
    {
        NativeModule.DestroyBeamprop(target);
    }

    private long _storage;
}

/// <summary>
/// Reserves 296 bytes, and copying goes through NativeModule.CopyJointprop.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 296)]
[NativeCppClass]
internal struct jointprop
{
    [SpecialName]
    public static unsafe void CopyFrom(jointprop* target, jointprop* source)
    {
        NativeModule.CopyJointprop(target, source);
    }

    [SpecialName]
    public static unsafe void Destroy(jointprop* target)
    {
        NativeModule.DestroyNativeBlock8((ATL.NativeBlock8*)target);
    }

    private long _storage;
}

namespace std
{
    /// <summary>
    /// Reserves 16 bytes. Copying and destruction go through the NativeModule exception-pointer
    /// helpers, so the bytes are never copied directly in managed code.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    [NativeCppClass]
    internal struct exception_ptr
    {
        [SpecialName]
        public static unsafe void CopyFrom(exception_ptr* target, exception_ptr* source)
        {
            NativeModule.__ExceptionPtrCopy(target, source);
        }

        [SpecialName]
        public static unsafe void Destroy(exception_ptr* target)
        {
            NativeModule.__ExceptionPtrDestroy(target);
        }

        private long _storage;
    }

    /// <summary>
    /// Has no fields at all, so CopyFrom has nothing to copy and its body is empty.
    /// </summary>
    [NativeCppClass]
    internal struct EmptyCopyHolder
    {
        [SpecialName]
        public static unsafe void CopyFrom(EmptyCopyHolder* target, EmptyCopyHolder* source)
        {
        }
    }
}

namespace ShutdownSupport
{
    /// <summary>
    /// A Stack of EventHandler entries that runs every registered handler when the domain unloads
    /// or the process exits. Because a Stack enumerates last-in first-out, the handler added most
    /// recently runs first. For example, if A is added and then B, B runs before A.
    /// </summary>
    internal class ModuleUninitializer : Stack
    {
        internal static ModuleUninitializer _ModuleUninitializer;

        /// <summary>
        /// A single lock is shared by AddHandler and SingletonDomainUnload, so a push can never
        /// overlap the calls to the handlers.
        /// </summary>
        private static object @lock;

        /// <summary>
        /// lockTaken is set only when Monitor.Enter actually takes the lock, so the finally block
        /// releases the lock only if it is held. PrepareDelegate readies the handler before it is
        /// pushed.
        /// </summary>
        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                RuntimeHelpers.PrepareDelegate(handler);
                base.Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }

        [SecurityCritical]
        static ModuleUninitializer()
        {
            @lock = new object();
            ModuleUninitializer._ModuleUninitializer = new ModuleUninitializer();
        }

        /// <summary>
        /// The same delegate is subscribed to both DomainUnload and ProcessExit, so the handlers
        /// run once for each of these events that fires.
        /// </summary>
        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler eventHandler = new EventHandler(this.SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += eventHandler;
            AppDomain.CurrentDomain.ProcessExit += eventHandler;
        }

        /// <summary>
        /// Holds the lock for the whole walk over the handlers. A handler that calls AddHandler on
        /// the same thread re-enters the lock and pushes during enumeration. The Stack enumerator
        /// then throws InvalidOperationException on its next MoveNext. An exception thrown by a
        /// handler still passes through both finally blocks.
        /// </summary>
        [PrePrepareMethod]
        [SecurityCritical]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            IEnumerator enumerator;
            IDisposable disposable;
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                enumerator = base.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        // The cast assumes every entry is an EventHandler, which holds as long as
                        // items are added only through AddHandler.
                        EventHandler eventHandler = (EventHandler)enumerator.Current;
                        eventHandler(source, arguments);
                    }
                }
                finally
                {
                    // The as-check lets this code work whether or not the enumerator implements
                    // IDisposable.
                    disposable = enumerator as IDisposable;
                    if (disposable != null)
                    {
                        disposable.Dispose();
                    }
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }
    }

    /// <summary>
    /// The protected constructor lets the exception be rebuilt from SerializationInfo.
    /// </summary>
    [Serializable]
    internal class OpenMPWithMultipleAppdomainsException : Exception
    {
        public OpenMPWithMultipleAppdomainsException()
        {
        }

        protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}

/// <summary>
/// Reserves 112 bytes, with copying delegated to NativeModule.CopyNativeBlock112A. There is no
/// Destroy.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 112)]
[NativeCppClass]
internal struct NativeBlock112A
{
    [SpecialName]
    public static unsafe void CopyFrom(NativeBlock112A* target, NativeBlock112A* source)
    {
        NativeModule.CopyNativeBlock112A(target, source);
    }

    private long _storage;
}

/// <summary>
/// This has the same size as NativeBlock112A but uses its own copy helper,
/// NativeModule.CopyNativeBlock112B.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 112)]
[NativeCppClass]
internal struct NativeBlock112B
{
    [SpecialName]
    public static unsafe void CopyFrom(NativeBlock112B* target, NativeBlock112B* source)
    {
        NativeModule.CopyNativeBlock112B(target, source);
    }

    private long _storage;
}

/// <summary>
/// Reserves 116 bytes. Like every block from here to the end, it has no CopyFrom or Destroy.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 116)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock116
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 118)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock118
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 120)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock120
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 122)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock122
{
    private long _storage;
}

/// <summary>
/// The declared Size of 27 is not a multiple of 8, but the struct still occupies at least that many
/// bytes to hold its long field.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 27)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock27
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 126)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock126
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 134)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock134
{
    private long _storage;
}

/// <summary>
/// The declared Size here is 28, and the name is used as it stands.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 28)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock282
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 29)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock29
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 30)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock302
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 31)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock312
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 174)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock174
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 32)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock32
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 33)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock33
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 34)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock342
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 204)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock204
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 35)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock352
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 212)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock212
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 36)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock362
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 220)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock220
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 224)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock224
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 37)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock372
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 38)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock382
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 39)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock392
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 248)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock248
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 40)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock402
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 41)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock412
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 42)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock422
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 43)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock432
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 44)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock442
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 45)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock452
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 46)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock462
{
    private long _storage;
}

[StructLayout(LayoutKind.Sequential, Size = 47)]
[UnsafeValueType]
[NativeCppClass]
internal struct NativeBlock472
{
    private long _storage;
}

/// <summary>
/// Reserves 48 bytes and, like the blocks before it, provides no copy or destroy helpers.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 48)]
[NativeCppClass]
[UnsafeValueType]
internal struct NativeBlock482
{
    private long _storage;
}
