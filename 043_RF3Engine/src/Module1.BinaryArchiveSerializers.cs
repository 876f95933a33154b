/*
 * Supplies the small per-type hooks that Boost.Serialization binary archives call for types such
 * as RockState, MaterialParameters, RBRock, C3X3Matrix and several std containers. For each type
 * family, hooks return two fixed boolean answers, write a fixed version number into a
 * caller-supplied version_type, free an object either by sized delete or by a type-specific
 * release routine, and return the family's shared instance from a helper. Load entries receive a
 * generic basic_iarchive and void*, cast them to binary_iarchive and the concrete type, then
 * forward them with the file version. Initializer methods copy the instance pointers into static
 * fields of Module1, so each field holds whatever its helper returned when it ran. Some helpers,
 * such as seq and shw, are handed out under more than one pointer type.
 */
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1
{
    /// <summary>
    /// Returns sda's pointer typed as NativeBlock24Slot45; sgo stores the result of the same helper
    /// in fem, so both reach the same object.
    /// </summary>
    internal static unsafe NativeBlock24Slot45* rzy()
    {
        return sda();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns false for the aoo family whatever e is; e is never read, so a null e gives the same
    /// answer.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool saa(
        boost.archive.detail.aoo* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Writes the int 0 into the first four bytes of g and returns g itself, so the storage stays
    /// the caller's; g must be non-null and writable. Example: if g held 7, afterwards it holds 0
    /// and the result equals g.
    /// </summary>
    internal static unsafe boost.archive.version_type* sab(
        boost.archive.detail.aoo* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 0;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Gives a constant true for aoo without reading e.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sad(
        boost.archive.detail.aoo* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Frees a RockState through qcg instead of delete; sgl loads the same type, so objects it
    /// fills are released here.
    /// </summary>
    internal static unsafe void sae(
        boost.archive.detail.aoo* e,
        void* address
    )
    {
        qcg((RockState*)(address));
    }
}

internal partial class Module1
{
    /// <summary>
    /// Hands out sdb's pointer as aoo; sgm caches the same value in hdu.
    /// </summary>
    internal static unsafe boost.archive.detail.aoo* saf()
    {
        return (boost.archive.detail.aoo*)sdb();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant false for the aop family, mirroring saa.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sah(
        boost.archive.detail.aop* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Version 0 for aop, written through g the same way as sab.
    /// </summary>
    internal static unsafe boost.archive.version_type* sai(
        boost.archive.detail.aop* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 0;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for aop.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sak(
        boost.archive.detail.aop* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Passes 24 as the byte count to delete for aop objects, which sgj reads as RockGeo; this
    /// number has to stay in step with that object's size.
    /// </summary>
    internal static unsafe void sal(
        boost.archive.detail.aop* e,
        void* address
    )
    {
        delete(address, 24uL);
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns sdc's pointer as aop; sgk stores the same helper's result in eax.
    /// </summary>
    internal static unsafe boost.archive.detail.aop* sam()
    {
        return (boost.archive.detail.aop*)sdc();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant false for the aoq family.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sao(
        boost.archive.detail.aoq* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Reports version 0 for aoq; only the int at g changes.
    /// </summary>
    internal static unsafe boost.archive.version_type* sap(
        boost.archive.detail.aoq* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 0;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for aoq.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sar(
        boost.archive.detail.aoq* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Deletes with a size of 136 bytes; aoq objects are the RockPathSettings that sgh hands to
    /// siu.
    /// </summary>
    internal static unsafe void sas(
        boost.archive.detail.aoq* e,
        void* address
    )
    {
        delete(address, 136uL);
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns sdd's pointer as aoq; the same helper feeds gwh through sgi.
    /// </summary>
    internal static unsafe boost.archive.detail.aoq* sat()
    {
        return (boost.archive.detail.aoq*)sdd();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant false for aor.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sav(
        boost.archive.detail.aor* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Version 0 for aor.
    /// </summary>
    internal static unsafe boost.archive.version_type* saw(
        boost.archive.detail.aor* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 0;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for aor.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool say(
        boost.archive.detail.aor* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Releases a MaterialParameters through nrd, the type that sgf reads for this family.
    /// </summary>
    internal static unsafe void saz(
        boost.archive.detail.aor* e,
        void* address
    )
    {
        nrd((RF3PathTracing.MaterialParameters*)(address));
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns sde's pointer as aor; sgg caches it in gnp.
    /// </summary>
    internal static unsafe boost.archive.detail.aor* sba()
    {
        return (boost.archive.detail.aor*)sde();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant false for aos.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sbc(
        boost.archive.detail.aos* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Writes 1, not the 0 most families here write; aos objects are the SimulationParameters that
    /// sgd forwards to sis together with file_version.
    /// </summary>
    internal static unsafe boost.archive.version_type* sbd(
        boost.archive.detail.aos* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 1;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for aos.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sbf(
        boost.archive.detail.aos* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Sized delete with 112 bytes for a SimulationParameters object.
    /// </summary>
    internal static unsafe void sbg(
        boost.archive.detail.aos* e,
        void* address
    )
    {
        delete(address, 112uL);
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns sdf's pointer as aos; sge stores it in fjx.
    /// </summary>
    internal static unsafe boost.archive.detail.aos* sbh()
    {
        return (boost.archive.detail.aos*)sdf();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant false for aot.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sbj(
        boost.archive.detail.aot* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// aot, whose objects sgb reads as SampleCore, reports version 1.
    /// </summary>
    internal static unsafe boost.archive.version_type* sbk(
        boost.archive.detail.aot* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 1;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Ignores A_0 and returns false for every value. Each family here that has this extra uint
    /// hook (aot, apx, NativeBlock24Slot68, NativeBlock24Slot69, arj) also writes version 1, though
    /// aos, aqf and NativeBlock24Slot55 write 1 without it.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sbl(
        boost.archive.detail.aot* e,
        uint A_0
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for aot.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sbm(
        boost.archive.detail.aot* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Releases a SampleCore through nre rather than a sized delete.
    /// </summary>
    internal static unsafe void sbn(
        boost.archive.detail.aot* e,
        void* address
    )
    {
        nre((SampleCore*)(address));
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns sdg's pointer as aot; sgc caches it in egz.
    /// </summary>
    internal static unsafe boost.archive.detail.aot* sbo()
    {
        return (boost.archive.detail.aot*)sdg();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant false for aou.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sbq(
        boost.archive.detail.aou* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Version 0 for aou.
    /// </summary>
    internal static unsafe boost.archive.version_type* sbr(
        boost.archive.detail.aou* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 0;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for aou.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sbt(
        boost.archive.detail.aou* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Deletes 32 bytes; aou objects are the ImpactOptions that sfz loads.
    /// </summary>
    internal static unsafe void sbu(
        boost.archive.detail.aou* e,
        void* address
    )
    {
        delete(address, 32uL);
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns sdh's pointer as aou; sga keeps it in jph.
    /// </summary>
    internal static unsafe boost.archive.detail.aou* sbv()
    {
        return (boost.archive.detail.aou*)sdh();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns seq's pointer viewed as a basic_oserializer. sct and shj return the same helper's
    /// pointer as NativeBlock24Slot38 and she caches it in hul, so all of them are one object seen
    /// through different pointer types.
    /// </summary>
    internal static unsafe boost.archive.detail.basic_oserializer* sbw(
        boost.archive.detail.aov* e
    )
    {
        return (boost.archive.detail.basic_oserializer*)seq();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns sdi's pointer as aov; sfx stores it in iss.
    /// </summary>
    internal static unsafe boost.archive.detail.aov* sbx()
    {
        return (boost.archive.detail.aov*)sdi();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Reinterprets the std.aow pointer as std.aoc and passes it straight to rwc; no other work is
    /// done.
    /// </summary>
    internal static unsafe void sbz(
        std.aow* e
    )
    {
        rwc((std.aoc*)(e));
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant false for NativeBlock24Slot38.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool scp(
        NativeBlock24Slot38* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Version 0 for NativeBlock24Slot38.
    /// </summary>
    internal static unsafe boost.archive.version_type* scq(
        NativeBlock24Slot38* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 0;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for NativeBlock24Slot38.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool scs(
        NativeBlock24Slot38* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Same seq pointer that sbw and shj return, here typed as NativeBlock24Slot38.
    /// </summary>
    internal static unsafe NativeBlock24Slot38* sct()
    {
        return (NativeBlock24Slot38*)seq();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches sdi's result in iss; a later call overwrites it with whatever sdi then returns.
    /// </summary>
    internal static unsafe void sfx()
    {
        iss = sdi();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Load entry for aou: casts ar to binary_iarchive and x to ImpactOptions, ignores e, and
    /// forwards file_version. sir takes the object first and the archive second, while sje, smp and
    /// sxf take the archive first; each call keeps its callee's order.
    /// </summary>
    internal static unsafe void sfz(
        boost.archive.detail.aou* e,
        boost.archive.detail.basic_iarchive* ar,
        void* x,
        uint file_version
    )
    {
        sir((RF3Impact.ImpactOptions*)(x), (boost.archive.binary_iarchive*)(ar), file_version);
    }
}

internal partial class Module1
{
    /// <summary>
    /// Stores sdh's result in jph, the same pointer sbv returns.
    /// </summary>
    internal static unsafe void sga()
    {
        jph = sdh();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Load entry for aot: passes the archive first and the SampleCore second to sje, along with
    /// the file version.
    /// </summary>
    internal static unsafe void sgb(
        boost.archive.detail.aot* e,
        boost.archive.detail.basic_iarchive* ar,
        void* x,
        uint file_version
    )
    {
        uint g = 0u;
        sje((boost.archive.binary_iarchive*)(ar), (SampleCore*)(x), file_version);
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches sdg's pointer in egz.
    /// </summary>
    internal static unsafe void sgc()
    {
        egz = sdg();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Load entry for aos: sis receives the SimulationParameters first, then the archive, then
    /// file_version.
    /// </summary>
    internal static unsafe void sgd(
        boost.archive.detail.aos* e,
        boost.archive.detail.basic_iarchive* ar,
        void* x,
        uint file_version
    )
    {
        sis((RF3PathTracing.RB.SimulationParameters*)(x), (boost.archive.binary_iarchive*)(ar), file_version);
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches sdf's pointer in fjx, matching sbh.
    /// </summary>
    internal static unsafe void sge()
    {
        fjx = sdf();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Load entry for aor: forwards a MaterialParameters, the archive and the version to sit.
    /// </summary>
    internal static unsafe void sgf(
        boost.archive.detail.aor* e,
        boost.archive.detail.basic_iarchive* ar,
        void* x,
        uint file_version
    )
    {
        sit((RF3PathTracing.MaterialParameters*)(x), (boost.archive.binary_iarchive*)(ar), file_version);
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches sde's pointer in gnp, matching sba.
    /// </summary>
    internal static unsafe void sgg()
    {
        gnp = sde();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Load entry for aoq: forwards RockPathSettings, archive and version to siu.
    /// </summary>
    internal static unsafe void sgh(
        boost.archive.detail.aoq* e,
        boost.archive.detail.basic_iarchive* ar,
        void* x,
        uint file_version
    )
    {
        siu((RF3PathTracing.LM.RockPathSettings*)(x), (boost.archive.binary_iarchive*)(ar), file_version);
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches sdd's pointer in gwh, matching sat.
    /// </summary>
    internal static unsafe void sgi()
    {
        gwh = sdd();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Load entry for aop: forwards RockGeo, archive and version to siv.
    /// </summary>
    internal static unsafe void sgj(
        boost.archive.detail.aop* e,
        boost.archive.detail.basic_iarchive* ar,
        void* x,
        uint file_version
    )
    {
        siv((RF3Impact.LumpedMass.RockGeo*)(x), (boost.archive.binary_iarchive*)(ar), file_version);
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches sdc's pointer in eax, matching sam.
    /// </summary>
    internal static unsafe void sgk()
    {
        eax = sdc();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Load entry for aoo: forwards RockState, archive and version to siw.
    /// </summary>
    internal static unsafe void sgl(
        boost.archive.detail.aoo* e,
        boost.archive.detail.basic_iarchive* ar,
        void* x,
        uint file_version
    )
    {
        siw((RockState*)(x), (boost.archive.binary_iarchive*)(ar), file_version);
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches sdb's pointer in hdu, matching saf.
    /// </summary>
    internal static unsafe void sgm()
    {
        hdu = sdb();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Stores sda's result in fem, the same pointer rzy returns.
    /// </summary>
    internal static unsafe void sgo()
    {
        fem = sda();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Copies scz's result into hwy; running it again replaces the cached pointer.
    /// </summary>
    internal static unsafe void sgq()
    {
        hwy = scz();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Copies scy's result into hzu.
    /// </summary>
    internal static unsafe void sgs()
    {
        hzu = scy();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Copies scx's result into egh.
    /// </summary>
    internal static unsafe void sgu()
    {
        egh = scx();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Copies scw's result into eug.
    /// </summary>
    internal static unsafe void sgw()
    {
        eug = scw();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Copies scv's result into eou.
    /// </summary>
    internal static unsafe void sgy()
    {
        eou = scv();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Copies scu's result into gml.
    /// </summary>
    internal static unsafe void sha()
    {
        gml = scu();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Stores seq's pointer in hul, the same object sbw, sct and shj return.
    /// </summary>
    internal static unsafe void she()
    {
        hul = seq();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns shw's pointer viewed as a basic_iserializer; shr and sil return it as apq and sij
    /// caches it in iqs.
    /// </summary>
    internal static unsafe boost.archive.detail.basic_iserializer* shg(
        NativeBlock16Slot01* e
    )
    {
        return (boost.archive.detail.basic_iserializer*)shw();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns shs's pointer as NativeBlock16Slot01; sig keeps it in ina.
    /// </summary>
    internal static unsafe NativeBlock16Slot01* shi()
    {
        return (NativeBlock16Slot01*)shs();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns seq's pointer as NativeBlock24Slot38, the same as sct.
    /// </summary>
    internal static unsafe NativeBlock24Slot38* shj()
    {
        return (NativeBlock24Slot38*)seq();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant false for apq.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool shm(
        boost.archive.detail.apq* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Version 0 for apq.
    /// </summary>
    internal static unsafe boost.archive.version_type* shn(
        boost.archive.detail.apq* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 0;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for apq.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool shp(
        boost.archive.detail.apq* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Releases an InterpolatedPath through psy; sii loads the same type.
    /// </summary>
    internal static unsafe void shq(
        boost.archive.detail.apq* e,
        void* address
    )
    {
        psy((InterpolatedPath*)(address));
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns shw's pointer as apq, as sil also does.
    /// </summary>
    internal static unsafe boost.archive.detail.apq* shr()
    {
        return (boost.archive.detail.apq*)shw();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches shs's pointer in ina.
    /// </summary>
    internal static unsafe void sig()
    {
        ina = shs();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Load entry for apq: sjh gets the InterpolatedPath first, then the archive and file_version.
    /// </summary>
    internal static unsafe void sii(
        boost.archive.detail.apq* e,
        boost.archive.detail.basic_iarchive* ar,
        void* x,
        uint file_version
    )
    {
        sjh((InterpolatedPath*)(x), (boost.archive.binary_iarchive*)(ar), file_version);
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches shw's pointer in iqs.
    /// </summary>
    internal static unsafe void sij()
    {
        iqs = shw();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns the same shw pointer as shr, typed as apq.
    /// </summary>
    internal static unsafe boost.archive.detail.apq* sil()
    {
        return (boost.archive.detail.apq*)shw();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns true where most families here return false for this first flag; only apw and
    /// NativeBlock24Slot43 do so.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sjl(
        boost.archive.detail.apw* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Version 0 for apw.
    /// </summary>
    internal static unsafe boost.archive.version_type* sjm(
        boost.archive.detail.apw* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 0;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for apw.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sjo(
        boost.archive.detail.apw* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Releases an RBRock through DestroyRock; slx loads the same type through smn.
    /// </summary>
    internal static unsafe void sjp(
        boost.archive.detail.apw* e,
        void* address
    )
    {
        DestroyRock((RBRock*)(address));
    }
}


internal partial class Module1
{
    /// <summary>
    /// Returns sko's pointer as apw; sly caches it in fdq.
    /// </summary>
    internal static unsafe boost.archive.detail.apw* sjq()
    {
        return (boost.archive.detail.apw*)sko();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant false for apx.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sjs(
        boost.archive.detail.apx* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// apx, loaded by slv as std.cr, reports version 1.
    /// </summary>
    internal static unsafe boost.archive.version_type* sjt(
        boost.archive.detail.apx* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 1;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns false for every A_0, as in the other version-1 families that carry this hook.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sju(
        boost.archive.detail.apx* e,
        uint A_0
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for apx.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sjv(
        boost.archive.detail.apx* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Releases a std.cr through nsq.
    /// </summary>
    internal static unsafe void sjw(
        boost.archive.detail.apx* e,
        void* address
    )
    {
        nsq((std.cr*)(address));
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns skp's pointer as apx; slw keeps it in ilr.
    /// </summary>
    internal static unsafe boost.archive.detail.apx* sjx()
    {
        return (boost.archive.detail.apx*)skp();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true, like sjl for apw.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sjz(
        NativeBlock24Slot43* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Version 0 for NativeBlock24Slot43.
    /// </summary>
    internal static unsafe boost.archive.version_type* ska(
        NativeBlock24Slot43* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 0;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for NativeBlock24Slot43.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool skc(
        NativeBlock24Slot43* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns skq's pointer as NativeBlock24Slot43; slu caches it in ehr.
    /// </summary>
    internal static unsafe NativeBlock24Slot43* skd()
    {
        return (NativeBlock24Slot43*)skq();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant false for NativeBlock24Slot68.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool skf(
        NativeBlock24Slot68* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Version 1 for NativeBlock24Slot68.
    /// </summary>
    internal static unsafe boost.archive.version_type* skg(
        NativeBlock24Slot68* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 1;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// A_0 is ignored; the answer is always false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool skh(
        NativeBlock24Slot68* e,
        uint A_0
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for NativeBlock24Slot68.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ski(
        NativeBlock24Slot68* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns skr's pointer as NativeBlock24Slot68; sls caches it in jqb.
    /// </summary>
    internal static unsafe NativeBlock24Slot68* skj()
    {
        return (NativeBlock24Slot68*)skr();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches skr's pointer in jqb.
    /// </summary>
    internal static unsafe void sls()
    {
        jqb = skr();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches skq's pointer in ehr.
    /// </summary>
    internal static unsafe void slu()
    {
        ehr = skq();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Load entry for apx: smp takes the archive first, then the std.cr and the version.
    /// </summary>
    internal static unsafe void slv(
        boost.archive.detail.apx* e,
        boost.archive.detail.basic_iarchive* ar,
        void* x,
        uint file_version
    )
    {
        uint g = 0u;
        smp((boost.archive.binary_iarchive*)(ar), (std.cr*)(x), file_version);
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches skp's pointer in ilr.
    /// </summary>
    internal static unsafe void slw()
    {
        ilr = skp();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Load entry for apw: smn gets the RBRock first, then the archive and version.
    /// </summary>
    internal static unsafe void slx(
        boost.archive.detail.apw* e,
        boost.archive.detail.basic_iarchive* ar,
        void* x,
        uint file_version
    )
    {
        smn((RBRock*)(x), (boost.archive.binary_iarchive*)(ar), file_version);
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches sko's pointer in fdq.
    /// </summary>
    internal static unsafe void sly()
    {
        fdq = sko();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant false for aqe.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool spi(
        boost.archive.detail.aqe* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Version 0 for aqe.
    /// </summary>
    internal static unsafe boost.archive.version_type* spj(
        boost.archive.detail.aqe* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 0;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for aqe.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool spl(
        boost.archive.detail.aqe* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Deletes 24 bytes for aqe objects, which svi reads as NativeBlock24.
    /// </summary>
    internal static unsafe void spm(
        boost.archive.detail.aqe* e,
        void* address
    )
    {
        delete(address, 24uL);
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns ssl's pointer as aqe; svj stores it in fls.
    /// </summary>
    internal static unsafe boost.archive.detail.aqe* spn()
    {
        return (boost.archive.detail.aqe*)ssl();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant false for aqf.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool spp(
        boost.archive.detail.aqf* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// aqf, whose objects svg reads as RF3SlopeMaterial, reports version 1.
    /// </summary>
    internal static unsafe boost.archive.version_type* spq(
        boost.archive.detail.aqf* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 1;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for aqf.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sps(
        boost.archive.detail.aqf* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Sized delete with 56 bytes for an RF3SlopeMaterial.
    /// </summary>
    internal static unsafe void spt(
        boost.archive.detail.aqf* e,
        void* address
    )
    {
        delete(address, 56uL);
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns ssm's pointer as aqf; svh caches it in iio.
    /// </summary>
    internal static unsafe boost.archive.detail.aqf* spu()
    {
        return (boost.archive.detail.aqf*)ssm();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant false for aqg.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool spw(
        boost.archive.detail.aqg* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Version 0 for aqg.
    /// </summary>
    internal static unsafe boost.archive.version_type* spx(
        boost.archive.detail.aqg* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 0;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for aqg.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool spz(
        boost.archive.detail.aqg* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Releases a std.cj through DestroyCjObject; sve loads it through swx.
    /// </summary>
    internal static unsafe void sqa(
        boost.archive.detail.aqg* e,
        void* address
    )
    {
        DestroyCjObject((std.cj*)(address));
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns ssn's pointer as aqg; svf keeps it in jdh.
    /// </summary>
    internal static unsafe boost.archive.detail.aqg* sqb()
    {
        return (boost.archive.detail.aqg*)ssn();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant false for aqh.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sqd(
        boost.archive.detail.aqh* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Version 0 for aqh.
    /// </summary>
    internal static unsafe boost.archive.version_type* sqe(
        boost.archive.detail.aqh* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 0;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for aqh.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sqg(
        boost.archive.detail.aqh* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Releases a C3X3Matrix through ReleaseC3X3Matrix; svc loads it through sxq.
    /// </summary>
    internal static unsafe void sqh(
        boost.archive.detail.aqh* e,
        void* address
    )
    {
        ReleaseC3X3Matrix((C3X3Matrix*)(address));
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns sso's pointer as aqh; svd keeps it in fpn.
    /// </summary>
    internal static unsafe boost.archive.detail.aqh* sqi()
    {
        return (boost.archive.detail.aqh*)sso();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant false for NativeBlock24Slot35.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sqk(
        NativeBlock24Slot35* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Version 0 for NativeBlock24Slot35.
    /// </summary>
    internal static unsafe boost.archive.version_type* sql(
        NativeBlock24Slot35* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 0;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for NativeBlock24Slot35.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sqn(
        NativeBlock24Slot35* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns ssp's pointer; svb caches it in ftf.
    /// </summary>
    internal static unsafe NativeBlock24Slot35* sqo()
    {
        return (NativeBlock24Slot35*)ssp();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant false for NativeBlock24Slot55.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sqq(
        NativeBlock24Slot55* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Version 1 for NativeBlock24Slot55, though it has no uint hook.
    /// </summary>
    internal static unsafe boost.archive.version_type* sqr(
        NativeBlock24Slot55* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 1;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for NativeBlock24Slot55.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sqt(
        NativeBlock24Slot55* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns ssq's pointer; suz caches it in gze.
    /// </summary>
    internal static unsafe NativeBlock24Slot55* squ()
    {
        return (NativeBlock24Slot55*)ssq();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant false for NativeBlock24Slot75.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sqw(
        NativeBlock24Slot75* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Version 0 for NativeBlock24Slot75.
    /// </summary>
    internal static unsafe boost.archive.version_type* sqx(
        NativeBlock24Slot75* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 0;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for NativeBlock24Slot75.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sqz(
        NativeBlock24Slot75* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns ssr's pointer; sux caches it in fil.
    /// </summary>
    internal static unsafe NativeBlock24Slot75* sra()
    {
        return (NativeBlock24Slot75*)ssr();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant false for NativeBlock24Slot34.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool src(
        NativeBlock24Slot34* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Version 0 for NativeBlock24Slot34.
    /// </summary>
    internal static unsafe boost.archive.version_type* srd(
        NativeBlock24Slot34* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 0;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for NativeBlock24Slot34.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool srf(
        NativeBlock24Slot34* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns sss's pointer; suv caches it in fvg.
    /// </summary>
    internal static unsafe NativeBlock24Slot34* srg()
    {
        return (NativeBlock24Slot34*)sss();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant false for NativeBlock24Slot73.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sri(
        NativeBlock24Slot73* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Version 0 for NativeBlock24Slot73.
    /// </summary>
    internal static unsafe boost.archive.version_type* srj(
        NativeBlock24Slot73* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 0;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for NativeBlock24Slot73.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool srl(
        NativeBlock24Slot73* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns sst's pointer; sut caches it in jpn.
    /// </summary>
    internal static unsafe NativeBlock24Slot73* srm()
    {
        return (NativeBlock24Slot73*)sst();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant false for NativeBlock24Slot70.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sro(
        NativeBlock24Slot70* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Version 0 for NativeBlock24Slot70.
    /// </summary>
    internal static unsafe boost.archive.version_type* srp(
        NativeBlock24Slot70* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 0;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for NativeBlock24Slot70.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool srr(
        NativeBlock24Slot70* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns ssu's pointer; sur caches it in iwm.
    /// </summary>
    internal static unsafe NativeBlock24Slot70* srs()
    {
        return (NativeBlock24Slot70*)ssu();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant false for NativeBlock24Slot61.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sru(
        NativeBlock24Slot61* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Version 0 for NativeBlock24Slot61.
    /// </summary>
    internal static unsafe boost.archive.version_type* srv(
        NativeBlock24Slot61* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 0;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for NativeBlock24Slot61.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool srx(
        NativeBlock24Slot61* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns ssv's pointer; sup caches it in izd.
    /// </summary>
    internal static unsafe NativeBlock24Slot61* sry()
    {
        return (NativeBlock24Slot61*)ssv();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns ssw's pointer typed as aqp.
    /// </summary>
    internal static unsafe boost.archive.detail.aqp* srz()
    {
        return (boost.archive.detail.aqp*)ssw();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Sets fmb to true; repeated calls leave it true.
    /// </summary>
    internal static void ssx()
    {
        fmb = true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches ssv's pointer in izd.
    /// </summary>
    internal static unsafe void sup()
    {
        izd = ssv();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches ssu's pointer in iwm.
    /// </summary>
    internal static unsafe void sur()
    {
        iwm = ssu();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches sst's pointer in jpn.
    /// </summary>
    internal static unsafe void sut()
    {
        jpn = sst();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches sss's pointer in fvg.
    /// </summary>
    internal static unsafe void suv()
    {
        fvg = sss();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches ssr's pointer in fil.
    /// </summary>
    internal static unsafe void sux()
    {
        fil = ssr();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches ssq's pointer in gze.
    /// </summary>
    internal static unsafe void suz()
    {
        gze = ssq();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches ssp's pointer in ftf.
    /// </summary>
    internal static unsafe void svb()
    {
        ftf = ssp();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Load entry for aqh: sxq takes the archive first, then the C3X3Matrix and file_version.
    /// </summary>
    internal static unsafe void svc(
        boost.archive.detail.aqh* e,
        boost.archive.detail.basic_iarchive* ar,
        void* x,
        uint file_version
    )
    {
        sxq((boost.archive.binary_iarchive*)(ar), (C3X3Matrix*)(x), file_version);
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches sso's pointer in fpn.
    /// </summary>
    internal static unsafe void svd()
    {
        fpn = sso();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Load entry for aqg: forwards to swx, which adds the MplCf value from hxn before reaching
    /// sxs.
    /// </summary>
    internal static unsafe void sve(
        boost.archive.detail.aqg* e,
        boost.archive.detail.basic_iarchive* ar,
        void* x,
        uint file_version
    )
    {
        swx((boost.archive.binary_iarchive*)(ar), (std.cj*)(x), file_version);
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches ssn's pointer in jdh.
    /// </summary>
    internal static unsafe void svf()
    {
        jdh = ssn();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Load entry for aqf: sxo takes the RF3SlopeMaterial first, then the archive and version.
    /// </summary>
    internal static unsafe void svg(
        boost.archive.detail.aqf* e,
        boost.archive.detail.basic_iarchive* ar,
        void* x,
        uint file_version
    )
    {
        sxo((RF3SlopeMaterial*)(x), (boost.archive.binary_iarchive*)(ar), file_version);
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches ssm's pointer in iio.
    /// </summary>
    internal static unsafe void svh()
    {
        iio = ssm();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Load entry for aqe: sxf gets the archive, the NativeBlock24 and the version, in that order.
    /// </summary>
    internal static unsafe void svi(
        boost.archive.detail.aqe* e,
        boost.archive.detail.basic_iarchive* ar,
        void* x,
        uint file_version
    )
    {
        sxf((boost.archive.binary_iarchive*)(ar), (NativeBlock24*)(x), file_version);
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches ssl's pointer in fls.
    /// </summary>
    internal static unsafe void svj()
    {
        fls = ssl();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant false for arc.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool svl(
        boost.archive.detail.arc* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Version 0 for arc.
    /// </summary>
    internal static unsafe boost.archive.version_type* svm(
        boost.archive.detail.arc* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 0;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for arc.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool svo(
        boost.archive.detail.arc* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Releases a std.vu through ReleaseVu2; sxc loads the same type.
    /// </summary>
    internal static unsafe void svp(
        boost.archive.detail.arc* e,
        void* address
    )
    {
        ReleaseVu2((std.vu*)(address));
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns swi's pointer as arc; sxd caches it in jnx.
    /// </summary>
    internal static unsafe boost.archive.detail.arc* svq()
    {
        return (boost.archive.detail.arc*)swi();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant false for ard.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool svs(
        boost.archive.detail.ard* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Version 0 for ard.
    /// </summary>
    internal static unsafe boost.archive.version_type* svt(
        boost.archive.detail.ard* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 0;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for ard.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool svv(
        boost.archive.detail.ard* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Releases a std.vt through ReleaseVt2; sxa loads the same type.
    /// </summary>
    internal static unsafe void svw(
        boost.archive.detail.ard* e,
        void* address
    )
    {
        ReleaseVt2((std.vt*)(address));
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns swj's pointer as ard; sxb caches it in fzf.
    /// </summary>
    internal static unsafe boost.archive.detail.ard* svx()
    {
        return (boost.archive.detail.ard*)swj();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant false for are.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool svz(
        boost.archive.detail.are* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Version 0 for are.
    /// </summary>
    internal static unsafe boost.archive.version_type* swa(
        boost.archive.detail.are* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 0;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for are.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool swc(
        boost.archive.detail.are* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Releases a std.va through ReleaseVa; swy loads the same type.
    /// </summary>
    internal static unsafe void swd(
        boost.archive.detail.are* e,
        void* address
    )
    {
        ReleaseVa((std.va*)(address));
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns swk's pointer as are; swz caches it in fao.
    /// </summary>
    internal static unsafe boost.archive.detail.are* swe()
    {
        return (boost.archive.detail.are*)swk();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Save side for std.vt: passes only the output archive and the object to szw, and file_version
    /// goes no further. It first dereferences hxn as an MplCf, so hxn must point to readable memory
    /// by the time this runs; sxg is the matching load.
    /// </summary>
    internal static unsafe void swu(
        boost.archive.binary_oarchive* ar,
        std.vt* t,
        uint file_version
    )
    {
        MplCf e = *((MplCf*)hxn);
        szw(ar, t);
    }
}

internal partial class Module1
{
    /// <summary>
    /// Save side for std.vu, built like swu but calling szv; sxh is the matching load.
    /// </summary>
    internal static unsafe void swv(
        boost.archive.binary_oarchive* ar,
        std.vu* t,
        uint file_version
    )
    {
        MplCf e = *((MplCf*)hxn);
        szv(ar, t);
    }
}

internal partial class Module1
{
    /// <summary>
    /// Save side for std.cj, calling szu; swx is the matching load.
    /// </summary>
    internal static unsafe void sww(
        boost.archive.binary_oarchive* ar,
        std.cj* t,
        uint file_version
    )
    {
        MplCf e = *((MplCf*)hxn);
        szu(ar, t);
    }
}

internal partial class Module1
{
    /// <summary>
    /// Load side for std.cj: sxs receives the archive, the object, file_version and a by-value copy
    /// of the MplCf at hxn, which therefore must already point to valid data.
    /// </summary>
    internal static unsafe void swx(
        boost.archive.binary_iarchive* ar,
        std.cj* t,
        uint file_version
    )
    {
        sxs(ar, t, file_version, *((MplCf*)hxn));
    }
}

internal partial class Module1
{
    /// <summary>
    /// Load entry for are: taa receives only the archive and the std.va, so neither file_version
    /// nor e reaches it.
    /// </summary>
    internal static unsafe void swy(
        boost.archive.detail.are* e,
        boost.archive.detail.basic_iarchive* ar,
        void* x,
        uint file_version
    )
    {
        taa((boost.archive.binary_iarchive*)(ar), (std.va*)(x));
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches swk's pointer in fao.
    /// </summary>
    internal static unsafe void swz()
    {
        fao = swk();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Load entry for ard: forwards to sxg, which adds the MplCf from hxn.
    /// </summary>
    internal static unsafe void sxa(
        boost.archive.detail.ard* e,
        boost.archive.detail.basic_iarchive* ar,
        void* x,
        uint file_version
    )
    {
        sxg((boost.archive.binary_iarchive*)(ar), (std.vt*)(x), file_version);
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches swj's pointer in fzf.
    /// </summary>
    internal static unsafe void sxb()
    {
        fzf = swj();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Load entry for arc: forwards to sxh, which adds the MplCf from hxn.
    /// </summary>
    internal static unsafe void sxc(
        boost.archive.detail.arc* e,
        boost.archive.detail.basic_iarchive* ar,
        void* x,
        uint file_version
    )
    {
        sxh((boost.archive.binary_iarchive*)(ar), (std.vu*)(x), file_version);
    }
}

internal partial class Module1
{
    /// <summary>
    /// Caches swi's pointer in jnx.
    /// </summary>
    internal static unsafe void sxd()
    {
        jnx = swi();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Loads a std.vt through szz with the version and a copy of the MplCf at hxn; this pairs with
    /// swu, which saves through szw.
    /// </summary>
    internal static unsafe void sxg(
        boost.archive.binary_iarchive* ar,
        std.vt* t,
        uint file_version
    )
    {
        szz(ar, t, file_version, *((MplCf*)hxn));
    }
}

internal partial class Module1
{
    /// <summary>
    /// Loads a std.vu through szy with the version and the MplCf copy; this pairs with swv, which
    /// saves through szv.
    /// </summary>
    internal static unsafe void sxh(
        boost.archive.binary_iarchive* ar,
        std.vu* t,
        uint file_version
    )
    {
        szy(ar, t, file_version, *((MplCf*)hxn));
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant false for NativeBlock24Slot69.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sxu(
        NativeBlock24Slot69* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Version 1 for NativeBlock24Slot69.
    /// </summary>
    internal static unsafe boost.archive.version_type* sxv(
        NativeBlock24Slot69* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 1;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Ignores A_0 and always answers false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sxw(
        NativeBlock24Slot69* e,
        uint A_0
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for NativeBlock24Slot69.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sxx(
        NativeBlock24Slot69* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns syq's pointer typed as NativeBlock24Slot69.
    /// </summary>
    internal static unsafe NativeBlock24Slot69* sxy()
    {
        return (NativeBlock24Slot69*)syq();
    }
}


internal partial class Module1
{
    /// <summary>
    /// Constant false for arj.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool sya(
        boost.archive.detail.arj* e
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Version 1 for arj.
    /// </summary>
    internal static unsafe boost.archive.version_type* syb(
        boost.archive.detail.arj* e,
        boost.archive.version_type* g
    )
    {
        *((int*)g) = 1;
        return (boost.archive.version_type*)g;
    }
}

internal partial class Module1
{
    /// <summary>
    /// A_0 is not read; the result is false for every value.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool syc(
        boost.archive.detail.arj* e,
        uint A_0
    )
    {
        return false;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Constant true for arj.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool syd(
        boost.archive.detail.arj* e
    )
    {
        return true;
    }
}

internal partial class Module1
{
    /// <summary>
    /// Releases a BwObject through nuy.
    /// </summary>
    internal static unsafe void sye(
        boost.archive.detail.arj* e,
        void* address
    )
    {
        nuy((BwObject*)(address));
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns syr's pointer typed as arj.
    /// </summary>
    internal static unsafe boost.archive.detail.arj* syf()
    {
        return (boost.archive.detail.arj*)syr();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns sza's pointer viewed as a basic_oserializer; this is a different helper from the sys
    /// that syh uses for the same ark family.
    /// </summary>
    internal static unsafe boost.archive.detail.basic_oserializer* syg(
        boost.archive.detail.ark* e
    )
    {
        return (boost.archive.detail.basic_oserializer*)sza();
    }
}

internal partial class Module1
{
    /// <summary>
    /// Returns sys's pointer typed as ark.
    /// </summary>
    internal static unsafe boost.archive.detail.ark* syh()
    {
        return (boost.archive.detail.ark*)sys();
    }
}
