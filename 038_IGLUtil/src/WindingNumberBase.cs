using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using IGL_Interop;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IGLUtil
{
    public abstract class WindingNumberBase : IGLBase
    {
        /// <summary>
        /// One bit a side, so a point can be marked with two sides at once (Outside | Inside),
        /// which then matches neither.
        /// </summary>
        [Flags]
        public enum Side
        {
            Inside = 1,
            Outside = 2,
            OnSurface = 4,
            Unknown = 8
        }

        public enum Topology
        {
            /// <summary>
            /// topology means the mesh form a closed surface without hole  
            /// it has no unclosed edges (each edge is referenced by two faces) 
            /// it is not a non-manifold
            /// </summary>
            Closed,

            /// <summary>
            /// topology means the mesh form a open surface with holes
            /// it has unclosed edges 
            /// no vertices form a non-manifold
            /// no vertices form a non-orientable patch
            /// </summary>
            Open,

            /// <summary>
            /// topology means that the mesh has non orientable faces 
            /// and vertices form a non-manifold
            /// </summary>
            NonManifold,

            /// <summary>
            /// the mesh topology is unknown
            /// by default unknown
            /// </summary>
            Unknown  
        }

        public IGL_Interop.QueryDataInterop QueryData { get; protected set; }

        /// <summary>
        /// Zero when no query has been run, so ArePoints is never true before a run.
        /// </summary>
        public int NumQueries => QueryData == null ? 0 : QueryData.NumQueries;

        public Topology Topo { get; protected set; }

        public IList<double> WindingNumbers { get; protected set; }

        protected IList<Point3D> _queryPoints;

        protected WindingNumberBase() { }

        /// <summary>
        /// Stores the mesh, sets the topology and builds the native object; an empty mesh returns
        /// false.
        /// </summary>
        public bool Initialize(IList<IndexTriangle> mts, IList<Point3D> pts, Topology t = Topology.Unknown)
        {
            if (mts == null || !mts.Any() || pts == null || !pts.Any())
                return false;

            IMTs = mts;
            IPts = pts;
            // Topology must be set before any result is read, because Sidedness rejects Unknown.
            determineTopology(t);
            return initialize();
        }
        protected void determineTopology(Topology t)
        {
            // A topology the caller gives is trusted as is and skips the mesh checks.
            if (t != Topology.Unknown)
            {
                Topo = t;
                return;
            }

            MeshUtility.Edge.FindNonManifoldEdges(IMTs, out HashSet<(int, int)> _nei, false);
            // Non-manifold edges are checked before closedness, so such a mesh is never called
            // closed or open.
            if (_nei != null && _nei.Any())
            {
                Topo = Topology.NonManifold;
                return;
            }

            Topo = IMTs.IsClosed() ? Topology.Closed : Topology.Open;
        }

        /// <summary>
        /// Keeps the points for classes that send the points themselves and builds query data from
        /// them; false if there are none.
        /// </summary>
        public bool Run(params Point3D[] query_pts) => WindingNumberBaseExtension.CreateQueryData(_queryPoints = query_pts, out QueryDataInterop qdi) && Run(qdi);

        public bool Run(QueryDataInterop qdi)
        {
            QueryData = qdi;
            return run();
        }

        protected abstract bool initialize();

        /// <summary>
        /// True only when every query point is on side s.
        /// </summary>
        public bool ArePoints(Side s) => QueryPointsOf(s, out List<int> _vids) && _vids != null && _vids.Count == NumQueries;

        public bool IsAnyPoint(Side s) => QueryPointsOf(s, out List<int> _vids) && _vids != null && _vids.Any();

        /// <summary>
        /// Indices returned refer to the order of the query points.
        /// </summary>
        public bool QueryPointsOf(Side s, out List<int> vids)
        {
            vids = null;
            if (!Sidedness(out List<Side> _sides))
                return false;

            vids = new List<int>();
            for (int i = 0; i < _sides.Count; i++)
                if (_sides[i] == s)
                    vids.Add(i);

            return true;
        }

        public virtual bool ValidWindingNumbers()
        {
            return WindingNumbers != null && WindingNumbers.Any();
        }

        public abstract bool Sidedness(out List<Side> sides);

        /// <summary>
        /// Closed meshes are judged against 0.5 and open meshes against 0; for a closed mesh with
        /// tol 0.01, 0.505 is on the surface, 0.9 inside and 0.1 outside.
        /// </summary>
        public static Side SideOfSurface(double wn, Topology t, double tol = 0.01)
        {
            // two criterions (wn & Topology)
            var side = Side.Unknown;
            switch (t)
            {
                // winding number is in [0, 1] 
                // closed means the mesh form a closed surface with no unclosed edges (edge is referenced by two faces)
                case Topology.Closed:
                    // some tolerance of being on and defining type
                    side = (Math.Abs(wn - 0.5) < tol) ? Side.OnSurface : (wn > 0.5) ? Side.Inside : Side.Outside;
                    break;

                // winding number is in [-1, 1] 
                // open mean the mesh form a open surface with holes
                case Topology.Open:
                    // some tolerance of being on then defining type
                    side = (Math.Abs(wn) < tol) ? Side.OnSurface : (wn > 0) ? Side.Inside : Side.Outside;
                    break;

                // mesh have non-manifold natural properties
                case Topology.NonManifold:
                    side = Side.Unknown;
                    break;

                // topology unknown 
                case Topology.Unknown:
                    side = Side.Unknown;
                    break;
            }

            return side;
        }
    }
}
