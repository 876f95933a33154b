/*
 * A DividedVolume whose trim step cuts nothing: it returns fresh copies of the input triangles and
 * points together with the existing index-to-colour map.
 */
using devDept.Geometry;
using EntityOperators;
using EntityOperators.Map;
using System.Collections.Generic;
using System.Linq;
using CM2Util;
using static CM2Util.VolumeSkin;

namespace LORRAVIA
{
    public class VolumeConditioner : DividedVolume
    {
        public VolumeConditioner(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts, KeyedHashset<int, int> idx2colr, FaceColouredBoundaryMap map, PartitionSettings pset, Shell shell, Point3D offset = null, Misc.UpdateProgressCallBack pcb = null) : base(mts, pts, idx2colr, map, pset, shell, offset, pcb) { }

        protected override bool trim(out List<IndexTriangle> omts, out List<Point3D> opts, out KeyedHashset<int, int> idx2colr, DebugInfo dbi = null)
        {
            omts = IMTs?.Select(mt => new IndexTriangle(mt.V1, mt.V2, mt.V3))?.ToList();
            opts = IPts?.Select(pt => new Point3D(pt.X, pt.Y, pt.Z))?.ToList();
            idx2colr = Idx2Colr;
            // Succeeds only when all three outputs exist and the map holds as many entries as
            // there are triangles.
            return omts != null && opts != null && idx2colr != null && omts.Count == idx2colr.Count;
        }
    }
}
