/*
 * Extends the base processing arguments with boundary remesher settings and passes interrupt
 * enabling, progress-event subscription and unsubscription, and stop requests on to that remesher
 * after the base class has handled its own meshers.
 */
using RFCCollections;
using CM2Interop;
using CM2Util;
using devDept.Geometry;
using EntityOperators;

namespace LORRAVIA
{
    public class MeshProcArgs : GeomProcArgs
    {
        public MeshProcArgs(BoundaryRemesherSettings brset, VolumeSkin.PartitionSettings.Quality q = VolumeSkin.PartitionSettings.Quality.Custom,
            CM2Util.IntersectSettings iset = null, CM2Util.RemeshSettings rset = null,
            CM2Util.TetraSettings tset = null, bool enable_interrupt = false) : base(q, iset, rset, tset, enable_interrupt)
        {
            this.BRSet = brset;
        }

        public override void EnableInterrupt(bool b)
        {
            base.EnableInterrupt(b);
            // Null-conditional access skips the call when BRSet or its Remesher is null;
            // stopMeshers does the same.
            this.BRSet?.Remesher?.EnableInterrupt(b);
        }

        protected override void unSubAllEventHDLs()
        {
            base.unSubAllEventHDLs();
            // Each handler held in _eventHDLs is also detached from the remesher, mirroring
            // subProgressEvent, which attaches it.
            foreach (var e in this._eventHDLs.WhereInstanced())
            {
                unSubProgressEvent(BRSet?.Remesher, e);
            }
        }

        protected override void subProgressEvent(NativeProgressUpdateDelegate e)
        {
            base.subProgressEvent(e);
            subProgressEvent(BRSet?.Remesher, e);
        }

        protected override void stopMeshers()
        {
            base.stopMeshers();
            BRSet?.Remesher?.Stop();
        }

        public BoundaryRemesherSettings BRSet { get; private set; }
    }
}
