/*
 * Holds an input triangle mesh with its vertex list, and an output mesh that subclasses produce
 * when their Run implementation executes. Index-to-colour and colour-to-index maps travel with the
 * mesh, and ECode and WCode expose result codes. ContinueFrom chains steps: it runs
 * Repair.BasicCleanUp on another instance's output, its inverted colour map included, and stores
 * the result as this instance's input. The translate methods shift the input or output vertices in
 * place.
 */
using devDept.Geometry;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using System.Linq;
using System.Collections.Generic;
using EntityOperators.Map;

namespace CM2Util
{
    public abstract class CM2Base
    {
        public List<IndexTriangle> IMTs;
        public List<Point3D> IPts;
        protected List<IndexTriangle> _omts;
        protected List<Point3D> _opts;
        public KeyedHashset<int, int> Idx2Colr;
        public KeyedHashset<int, int> Colr2Idx;

        public abstract bool Run(Messenger msg = null);

        protected CM2Base() { }

        protected CM2Base(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts)
        {
            setMesh(mts, pts);
        }

        protected void setMesh(IEnumerable<IndexTriangle> mts, IEnumerable<Point3D> pts)
        {
            // ToList builds new lists, so the in-place vertex shifts in TranslateIPts change only
            // this object's lists; a null argument leaves the matching list null.
            IMTs = mts != null ? mts.ToList() : null;
            IPts = pts != null ? pts.ToList() : null;
        }

        /// <summary>
        /// A null mesh passes null triangles and vertices on, so IMTs, IPts and Idx2Colr all stay
        /// null.
        /// </summary>
        protected CM2Base(ColouredMesh cm) : this(cm?.Triangles, cm?.Vertices)
        {
            Idx2Colr = cm?.Idx2Colr;
        }

        public virtual void ContinueFrom(CM2Base other)
        {
            if (other==null) return;
            // The other instance's Colr2Idx is inverted to give the index-to-colour map that
            // BasicCleanUp receives.
            Repair.BasicCleanUp(other.OMTs?.ToArray(),
                out IMTs,
                other.OPts?.ToArray(), out IPts,
                other.Colr2Idx?.InverseMap(),
                out Idx2Colr);
        }

        public virtual void TranslateIPts(Point3D pt, double scalar = 1)
        {
            if (pt == null || IPts == null)
                return;

            // The offset is scaled once before the loop; for example, pt (1,2,0) with scalar -1
            // moves every vertex by (-1,-2,0), undoing an earlier shift by pt.
            Point3D p = pt * scalar;
            for (int i = 0; i < IPts.Count; i++)
                IPts[i] += p;
        }

        public virtual void TranslateOPts(Point3D pt, double scalar = 1)
        {
            if (pt == null || _opts == null)
                return;
            Point3D p = pt * scalar;
            for (int i = 0; i < _opts.Count; i++)
                _opts[i] += p;
        }

        public virtual IReadOnlyList<IndexTriangle> OMTs { get { return _omts; } }
        public virtual IReadOnlyList<Point3D> OPts { get { return _opts; } }
        public virtual IList<int> Pathologies { get; set; }

        public int ECode { get; protected set; }
        public int WCode { get; protected set; }
    }
}
