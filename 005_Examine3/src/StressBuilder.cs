using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Translators;
using devDept.Geometry;
using LORRAVIA;
using Dallatix.RTree;

namespace Examine3
{
    // base class to calculate stress field for M3 calculations
    public class StressBuilder : IDisposable
    {
        public StressBuilder(Examine3Project project, RFCCancellationToken cancellationToken)
        {
            _cancellationToken = cancellationToken;
            _project = project;
            m_domain_size = 0.0;
            m_abs_toler = DISTANCE_TOLERANCE;
            m_abs_small_toler = SMALL_DISTANCE_TOLERANCE;
            HostRockMaterialID = "";
            is_external_less = false;
        }

        protected const double DISTANCE_TOLERANCE = 1E-5;
        protected const double CONTACT_POINTS_TOLERANCE = 1E-3;
        protected const double SMALL_DISTANCE_TOLERANCE = 1E-9;
        protected const double VERT_ANGLE_TOL = 0.01;

        protected double m_domain_size;
        protected double m_abs_toler;
        protected double m_abs_small_toler;
        protected Examine3Project _project;
        private bool _objectDisposed;

        protected RFCCancellationToken _cancellationToken;
        public NotifyProgressStepChanged ProgressChanged;
        private int _lastStep;
        protected void NotifyOfStepChange(int step, int total)
        {
            // Progress is reported only about every 1% of the total. With total < 100, step_tol is
            // 0 and every step reports.
            int step_tol = total / 100;
            // A step lower than the last one marks a new pass, so the baseline is reset.
            if (step < _lastStep)
                _lastStep = 0;
            if (step - _lastStep >= step_tol)
            {
                _lastStep = step;
                // The +1 terms keep the ratio in (0,1] and avoid dividing by zero when total is 0.
                // For example, step 49 of 99 reports 0.5.
                ProgressChanged?.Invoke((step + 1.0) / (total + 1.0));
            }
        }


        public List<NodeData> Nodes;
        public List<NodeData> FieldPoints = new List<NodeData>();
        public List<NodeData> JointPoints;

        public List<Tuple<int, HashSet<int>>> DuplicateFieldPointList = new List<Tuple<int, HashSet<int>>>();
        public List<ZoneVol> Volumes;

        public List<MaterialData> UsedSolidMaterials;

        public string HostRockMaterialID;

        public bool is_external_less;

        protected Mesh _GroundSurf;
        public GeometryNode GroundSurf
        {
            set
            {
                if (value != null)
                    _GroundSurf = Geometer.ConvertToMesh(value.CleanEntity);
                else
                    _GroundSurf = null;
            }
        }

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~StressBuilder()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_objectDisposed)
                return;

            // if disposing is true, then this dispose is called directly by user code, thus any disposable members of this object may be disposed also.
            // if disposing is false, then this dispose is called by the garbage collector, thus is not safe to access any disposable members of this object, since they might 
            // be already collected.
            if (disposing)
            {
                _GroundSurf?.Dispose();
            }

            _objectDisposed = true;
        }
        #endregion

        public Dictionary<int, int> Vol2Mzone = new Dictionary<int, int>();
        #region Elastic Stress
        protected List<Tuple<LORRAVIA.Stage, int>> staged_volumes = new List<Tuple<LORRAVIA.Stage, int>>();

        /// <summary>
        /// The stress tensor is built from principal values and unit direction vectors as the sum
        /// of σi·ti·tiᵀ. The vectors must be unit length and mutually orthogonal for the result to
        /// be consistent.
        /// </summary>
        protected void get_stress_tensor(double sigma1, double sigma2, double sigma3,
                                       double[] vsig1, double[] vsig2, double[] vsig3,
                                       out double sigxx, out double sigyy, out double sigzz,
                                       out double sigxy, out double sigxz, out double sigyz)
        {
            double one = sigma1;
            double t1x = vsig1[0];
            double t1y = vsig1[1];
            double t1z = vsig1[2];

            double two = sigma2;
            double t2x = vsig2[0];
            double t2y = vsig2[1];
            double t2z = vsig2[2];

            double three = sigma3;
            double t3x = vsig3[0];
            double t3y = vsig3[1];
            double t3z = vsig3[2];

            sigxx = t1x * t1x * one + t2x * t2x * two + t3x * t3x * three;
            sigyy = t1y * t1y * one + t2y * t2y * two + t3y * t3y * three;
            sigzz = t1z * t1z * one + t2z * t2z * two + t3z * t3z * three;

            sigxy = t1x * t1y * one + t2x * t2y * two + t3x * t3y * three;
            sigyz = t1y * t1z * one + t2y * t2z * two + t3y * t3z * three;
            sigxz = t1x * t1z * one + t2x * t2z * two + t3x * t3z * three;
        }


        /// <summary>
        /// Trend and plunge are in radians. Plunge is positive downward, so the Z component is
        /// negated. For example, plunge π/2 gives (0,0,-1).
        /// </summary>
        protected double[] sigma_vector(double trend, double plunge)
        {
            double[] ret = new double[3]
            {
        Math.Cos(plunge) * (Math.Sin(trend)),
        Math.Cos(plunge) * (Math.Cos(trend)),
        -Math.Sin(plunge)
            };
            return ret;
        } // sigma_vector();

        protected double[] get_sigma_from_direction(LinearDirection dir)
        {
            // A null direction defaults to straight down. Any given direction is normalized, so
            // the input vector only needs the right orientation.
            double[] cur_sig = new double[] { 0, 0, -1 };
            if (dir != null)
            {
                if (dir.DirectionType == LinearDirectionType.LINEAR_DIRECTION_TREND_PLUNGE)
                {
                    double trend = dir.Trend;
                    double plunge = dir.Plunge;
                    cur_sig = sigma_vector(trend, plunge);
                }
                else if (dir.DirectionType == LinearDirectionType.LINEAR_DIRECTION_VECTOR)
                {
                    cur_sig[0] = dir.Vector.X;
                    cur_sig[1] = dir.Vector.Y;
                    cur_sig[2] = dir.Vector.Z;
                }
                Vector3D normal = new Vector3D(cur_sig[0], cur_sig[1], cur_sig[2]);
                normal.Normalize();
                cur_sig[0] = normal.X;
                cur_sig[1] = normal.Y;
                cur_sig[2] = normal.Z;
            }
            return cur_sig;
        }

        #endregion Elastic Stress

        #region Utilities - Volumes

        protected Tuple<double, double> z_bounds = null;
        protected RTree<int> gsurf_rtree;
        /// <summary>
        /// The Z range covers every node, field point, joint point and ground-surface vertex. Nodes
        /// and JointPoints must be non-null.
        /// </summary>
        protected Tuple<double, double> get_z_bounds()
        {
            double minZ = double.MaxValue;
            double maxZ = double.MinValue;
            foreach (NodeData nd in Nodes)
            {
                minZ = Math.Min(nd.pt.Z, minZ);
                maxZ = Math.Max(nd.pt.Z, maxZ);
            }
            foreach (NodeData fp in FieldPoints)
            {
                minZ = Math.Min(fp.pt.Z, minZ);
                maxZ = Math.Max(fp.pt.Z, maxZ);
            }
            foreach (NodeData jp in JointPoints)
            {
                minZ = Math.Min(jp.pt.Z, minZ);
                maxZ = Math.Max(jp.pt.Z, maxZ);
            }
            if (_GroundSurf != null)
            {
                foreach (Point3D v in _GroundSurf.Vertices)
                {
                    minZ = Math.Min(v.Z, minZ);
                    maxZ = Math.Max(v.Z, maxZ);
                }
            }
            return new Tuple<double, double>(minZ, maxZ);
        }
        /// <summary>
        /// Near-vertical faces are collected once so that intersection code can handle them
        /// separately. A vertical line through them does not meet at a single Z.
        /// </summary>
        protected void build_vertical_triangle_list()
        {
            vertical_tri = new HashSet<Tuple<int, int>>();
            for (int v = 0; v < Volumes.Count; ++v)
            {
                if (_cancellationToken.NullSafeCancellationRequested()) return;
                ZoneVol gn = Volumes[v];
                for (int t = 0; t < gn.Triangles.Count; ++t)
                {
                    if (IsTriangleVertical(gn, t, VERT_ANGLE_TOL))
                        vertical_tri.Add(new Tuple<int, int>(v, t));
                }
            }
        }
        protected bool IsTriangleVertical(ZoneVol v, int t, double angle_tol)
        {
            Vector3D normVec = v.TriNormal(t);
            if (normVec.IsZero) return false;
            normVec.Normalize();
            double hangle = Math.Abs(normVec.AngleFromXY);
            // AngleFromXY near 0 or ±π within angle_tol means the normal is horizontal, so the
            // face is vertical. Degenerate faces with zero normals are never vertical.
            return hangle < angle_tol || ((Math.PI - hangle) < angle_tol);

        }
        /// <summary>
        /// Triangles are indexed by their XY footprint only, so a query with a point's XY returns
        /// candidates along its whole vertical. The 1e-6 padding keeps vertical faces, whose
        /// footprint has no area, queryable.
        /// </summary>
        protected RTree<Tuple<int, int>> init_vol_tri_rtree()
        {
            RTree<Tuple<int, int>> rtree = new RTree<Tuple<int, int>>();
            for (int v = 0; v < Volumes.Count; ++v)
            {
                // On cancellation this returns null instead of a partial tree. Callers then find
                // no intersections.
                if (_cancellationToken.NullSafeCancellationRequested()) return null;
                ZoneVol gn = Volumes[v];
                for (int t = 0; t < gn.Triangles.Count; ++t)
                {
                    List<Point3D> vts = new List<Point3D>(3);
                    for (int vi = 0; vi < 3; vi++)
                    {
                        Point3D o = gn.vt(t, vi);
                        if (o != null)
                            vts.Add(new Point3D(o.X, o.Y, 0));
                    }
                    Rectangle r = vts.PointsToRect(1e-6);
                    rtree.Add(r, new Tuple<int, int>(v, t));
                }
            }
            return rtree;
        }
        protected RTree<int> init_gsurf_rtree()
        {
            RTree<int> rtree = new RTree<int>();
            if (_GroundSurf != null)
            {
                List<Point3D> _points = _GroundSurf.Vertices.ToList();
                List<IndexTriangle> _tri = _GroundSurf.Triangles.ToList();
                for (int t = 0; t < _tri.Count; t++)
                {
                    if (_cancellationToken.NullSafeCancellationRequested()) return null;
                    List<Point3D> vts = new List<Point3D>(3);
                    Point3D o = null;
                    o = _points[_tri[t].V1];
                    vts.Add(new Point3D(o.X, o.Y, 0));
                    o = _points[_tri[t].V2];
                    vts.Add(new Point3D(o.X, o.Y, 0));
                    o = _points[_tri[t].V3];
                    vts.Add(new Point3D(o.X, o.Y, 0));

                    Rectangle r = vts.PointsToRect(1e-6);
                    rtree.Add(r, t);
                }
            }
            return rtree;
        }
        // out parameters: all_volumes_sans_main_at_start, all_above_pt and under_ground_surface
        /// <summary>
        /// Builds list of volumes that intersect with vertical line in the given point
        /// </summary>
        /// <param name="pt">Start point</param>
        /// <param name="get_all_volumes_at_start">When {true} fill the set of volumes that lies at start point</param>
        /// <param name="all_volumes_sans_main_at_start">(Output) List of all volumes with at the start point except the volume containing start point</param>
        /// <param name="all_above_pt">(Output) {true} when the first volume found along the vertical starts above the start point, {false} otherwise</param>
        /// <param name="under_ground_surface">(Output) {true} when the point is under the ground surface or if ground surface is ignored, {false} when the point is over the ground surface</param>
        protected List<DistInVol> get_volume_intersections_from_pt(Point3D pt,
            bool get_all_volumes_at_start,
            out HashSet<int> all_volumes_sans_main_at_start,
            out bool all_above_pt,
            out bool under_ground_surface)
        {
            List<DistInVol> vol_dist = new List<DistInVol>();
            under_ground_surface = true;
            double ground_surface_Z = double.MinValue;
            // check the ground surface
            if (_GroundSurf != null)
            {
                ground_surface_Z = get_intersection_with_ground_surface(pt);
                // A point at or above the ground surface gets an empty list and null extra
                // volumes. Its vertical has no overburden.
                if (pt.Z - m_abs_small_toler >= ground_surface_Z)
                {
                    all_volumes_sans_main_at_start = null;
                    all_above_pt = false;
                    under_ground_surface = false;
                    return vol_dist;
                }
            }

            // find all intersection with triangles in volumes
            List<int> strange_contacts = new List<int>();
            List<PointVolIntersection> intersections = get_all_intersections_with_vertical_line_at_point(pt, ref strange_contacts);
            // builds all segments from the intersections
            List<VertSegment> segments = build_all_segments_from_intersections_with_vertical(intersections);
            if (segments.Count > 0)
            {
                // all_above_pt is true when the lowest segment starts above the point, meaning the
                // point lies outside every volume. In that case every segment counts in full from
                // the first one.
                all_above_pt = segments[0].Z_start - m_abs_small_toler > pt.Z;
                bool found_start_volume = all_above_pt;
                foreach (VertSegment s in segments)
                {
                    if (found_start_volume)
                    {
                        // add from next volume
                        vol_dist.Add(new DistInVol(s.v, s.dist));
                    }
                    else
                    {
                        // check if it's the start volume
                        if (s.Z_start - m_abs_small_toler <= pt.Z && s.Z_start + s.dist > pt.Z)
                        {
                            double len = s.Z_start + s.dist - pt.Z;
                            vol_dist.Add(new DistInVol(s.v, len));
                            found_start_volume = true;
                        }
                    }
                }
            }
            else
                all_above_pt = false;


            all_volumes_sans_main_at_start = null;
            if (get_all_volumes_at_start && vol_dist.Count > 0)
            {
                all_volumes_sans_main_at_start = new HashSet<int>();
                foreach (PointVolIntersection i in intersections)
                {
                    // Other volumes whose faces are hit within m_abs_toler of the point's Z are
                    // treated as also present at the start point.
                    if (i.v != vol_dist[0].v && Math.Abs(i.Z - pt.Z) < m_abs_toler)
                        all_volumes_sans_main_at_start.Add(i.v);
                }
                foreach (int i in strange_contacts)
                    all_volumes_sans_main_at_start.Add(i);
            }

            // assign all remaining distance after the last intersection to the host rock
            if (_GroundSurf != null)
            {
                // Index Volumes.Count does not name a real volume. It stands for the host rock
                // between the last volume and the ground surface.
                int hostrock = Volumes.Count;
                if (vol_dist.Count == 0)
                    vol_dist.Add(new DistInVol(hostrock, Math.Max(0, ground_surface_Z - pt.Z)));
                else
                {
                    double Z = pt.Z;
                    // compute current point
                    foreach (DistInVol d in vol_dist)
                        Z += d.dist;
                    // add the remaining length assigned to host_rock
                    if (Z < ground_surface_Z - m_abs_small_toler)
                        vol_dist.Add(new DistInVol(hostrock, Math.Max(0, ground_surface_Z - Z)));
                }
            }

            return vol_dist;
        }
        protected double get_intersection_with_ground_surface(Point3D pt)
        {
            if (gsurf_rtree == null || z_bounds == null)
                return double.MinValue;

            // The ray's top end sits half the model's Z range above the highest Z. For example,
            // bounds of -100 to 20 give a start Z of 80, which keeps it above every surface.
            double startZ = z_bounds.Item2 + (z_bounds.Item2 - z_bounds.Item1) / 2;
            Point3D _start = new Point3D(pt.X, pt.Y, startZ);
            Point2D _v = new Point2D(pt.X, pt.Y);
            bool hit = false;
            double _z = double.MaxValue;
            double _z_max = double.MinValue;            
            Rectangle point_rect = new Rectangle(pt.X, pt.Y, pt.X, pt.Y, 0d, 0d);
            List<int> potential_triangles = gsurf_rtree.Intersects(point_rect);
            foreach (int p in potential_triangles)
            {
                Point3D[] _p = new Point3D[]
                {
                    _GroundSurf.Vertices[_GroundSurf.Triangles[p].V1],
                    _GroundSurf.Vertices[_GroundSurf.Triangles[p].V2],
                    _GroundSurf.Vertices[_GroundSurf.Triangles[p].V3]
                };
                Point2D[] _pt = new Point2D[]
                {
                    new Point2D(_p[0].X, _p[0].Y),
                    new Point2D(_p[1].X, _p[1].Y),
                    new Point2D(_p[2].X, _p[2].Y)
                };
                bool hit_tri = false;
                for (int v = 0; v < 3; ++v)
                {
                    // A vertex or edge hit is tested before the interior test. This avoids missing
                    // the point when it lies on a shared boundary of adjacent triangles.
                    if (PointsEqual(_v, _pt[v], m_abs_small_toler))
                    {
                        hit_tri = true;
                        hit = true;
                        _z = Math.Min(_z, _p[v].Z);
                        _z_max = Math.Max(_z_max, _p[v].Z);
                    }
                }
                for (int v = 0; v < 3; ++v)
                {
                    int v2 = (v + 1) % 3;
                    // check on edge
                    if (CheckPointOnLine2D(_v, _pt[v], _pt[v2], m_abs_small_toler, out double t))
                    {
                        Point3D pt_z = get_point_on_segment(_p[v], _p[v2], t);
                        hit_tri = true;
                        hit = true;
                        _z = Math.Min(_z, pt_z.Z);
                        _z_max = Math.Max(_z_max, pt_z.Z);
                    }
                }
                if (hit_tri == false)
                {
                    if (Utility.PointInTriangle(pt.X, pt.Y, _p[0].X, _p[0].Y, _p[1].X, _p[1].Y, _p[2].X, _p[2].Y))
                    {
                        var eq = new Plane(_p[0], _p[1], _p[2]);
                        Point3D sect;
                        if (Utility.LinePlaneIntersection(pt, _start, eq.Equation, out sect))
                        {
                            _z = Math.Min(_z, sect.Z);
                            _z_max = Math.Max(_z_max, sect.Z);
                            hit = true;
                        }
                    }
                }
            }
            if (hit)
            {
                // If the point is at or below the highest hit, the lowest hit is returned, but
                // never below pt.Z. Otherwise the highest hit is returned, and the caller treats
                // the point as above ground.
                if ((_z_max + m_abs_small_toler) >= pt.Z)
                    return Math.Max(_z, pt.Z);
                return _z_max;
            }
            return double.MinValue;
        }

        protected RTree<Tuple<int, int>> volumes_rtree = null;
        protected List<PointVolIntersection> get_all_intersections_with_vertical_line_at_point(Point3D pt, ref List<int> contacts)
        {
            List<PointVolIntersection> intersections = new List<PointVolIntersection>();
            // Both the volume R-tree and z_bounds must be built before this is called. Without
            // them no intersections are reported.
            if (volumes_rtree == null)
                return intersections;
            if (z_bounds == null)
                return intersections;

            double startZ = z_bounds.Item2 + (z_bounds.Item2 - z_bounds.Item1) / 2;
            Point3D _start = new Point3D(pt.X, pt.Y, startZ);
            Rectangle point_rect = new Rectangle(pt.X, pt.Y, pt.X, pt.Y, 0d, 0d);
            List<Tuple<int, int>> potential_triangles = volumes_rtree.Intersects(point_rect);
            Point2D pt2d = new Point2D(pt.X, pt.Y);
            HashSet<int> items_to_skip = new HashSet<int>();
            for (int i = 0; i < potential_triangles.Count; ++i)
            {
                // Triangles already recorded as overlapping faces of an earlier triangle are
                // skipped once. This stops the same coincident face from adding duplicate hits.
                if (items_to_skip.Contains(i))
                    items_to_skip.Remove(i);
                else if (vertical_tri.Contains(potential_triangles[i]))
                {
                    check_intersects_with_vertical_triangle(pt, pt2d, potential_triangles, i, ref intersections, ref contacts, items_to_skip);
                }
                else
                {
                    check_intersects_with_non_vertical_triangle(pt, pt2d, _start, potential_triangles, i, ref intersections, ref contacts, items_to_skip);
                }
            }
            return intersections;
        }
        protected HashSet<Tuple<int, int>> vertical_tri = null;
        protected void check_intersects_with_vertical_triangle(Point3D pt, Point2D pt2d, List<Tuple<int, int>> lst, int i, ref List<PointVolIntersection> intersections, ref List<int> contacts, HashSet<int> items_to_skip)
        {
            int v = lst[i].Item1;
            int t = lst[i].Item2;
            Debug.Assert(Volumes[v].GetTriangleOrient(t) == eTriOrient.VERTICAL);
            Volumes[v].get_2d3d_points(t, out var _pt, out var _p);

            List<Point3D> p_int = new List<Point3D>();
            int cnt = 0;
            int first_index = -1;
            List<bool> on_edge = Enumerable.Repeat(false, 3).ToList();
            for (int z = 0; z < 3; ++z)
            {
                if (PointsEqual(pt2d, _pt[z], m_abs_small_toler))
                {
                    p_int.Add(_p[z]);
                    if (first_index == -1)
                        first_index = z;
                    cnt++;
                    if (cnt == 2)
                        break;
                    else
                    {
                        on_edge[z] = true;
                    }
                }
            }
            // The line runs through two vertices of a vertical triangle, so it passes along that
            // edge. Every listed face sharing the edge gets both endpoint Zs.
            if (cnt == 2)
            {
                Debug.Assert((Math.Abs(p_int[0].Z - p_int[1].Z) < m_abs_small_toler));
                Point3D v0 = Volumes[v].vt(t, first_index);
                Point3D v1 = p_int[1];
                Debug.Assert(v0 != null && v1 != null);
                if (v0 != null && v1 != null)
                {
                    // The point is a contact point when its Z lies between the edge's two end Zs.
                    bool is_contact_point = pt.Z >= Math.Min(p_int[0].Z, p_int[1].Z) && pt.Z <= Math.Max(p_int[0].Z, p_int[1].Z);
                    // put all overlapping faces 
                    for (int j = i; j < lst.Count; ++j)
                    {
                        int vj = lst[j].Item1;
                        int tj = lst[j].Item2;
                        if (j == i || Volumes[vj].tri_has_edge(tj, v0, v1))
                        {
                            intersections.Add(new PointVolIntersection(vj, tj, v0.Z, ePointVolIntersectionType.VERTICAL));
                            intersections.Add(new PointVolIntersection(vj, tj, v1.Z, ePointVolIntersectionType.VERTICAL));
                            if (is_contact_point)
                                contacts.Add(vj);
                            if (j > i)
                                items_to_skip.Add(j);
                        }
                    }
                }
            }
            else
            {
                for (int vertex1 = 0; vertex1 < 3; ++vertex1)
                {
                    int vertex2 = (vertex1 + 1) % 3;
                    // Edges touching an already matched vertex are excluded so the same hit is not
                    // counted twice.
                    if (!on_edge[vertex1] && !on_edge[vertex2] && CheckPointOnLine2D(pt2d, _pt[vertex1], _pt[vertex2], m_abs_small_toler, out double ret_t))
                    {
                        p_int.Add(get_point_on_segment(_p[vertex1], _p[vertex2], ret_t));
                    }
                }
                // With one hit the line only touches the triangle, so the hit is recorded as
                // ONEDGE. With two hits the line crosses the vertical face, and both Zs are
                // recorded as VERTICAL.
                if (p_int.Count == 1)
                {
                    if (cnt == 1)
                        intersections.Add(new PointVolIntersection(v, t, p_int[0].Z, ePointVolIntersectionType.ONEDGE));
                    else if (cnt == 0)
                    {
                        for (int j = i; j < lst.Count; ++j)
                        {
                            int vj = lst[j].Item1;
                            int tj = lst[j].Item2;
                            if (j == i || Volumes[vj].tri_is_same(tj, _p[0], _p[1], _p[2]))
                            {
                                intersections.Add(new PointVolIntersection(vj, tj, p_int[0].Z, ePointVolIntersectionType.ONEDGE));
                                if (j > i)
                                {
                                    items_to_skip.Add(j);
                                    break;
                                }
                            }
                        }
                    }
                }
                else if (p_int.Count == 2)
                {
                    bool is_contact_point = pt.Z >= Math.Min(p_int[0].Z, p_int[1].Z) && pt.Z <= Math.Max(p_int[0].Z, p_int[1].Z);

                    // put all overlapping faces 
                    for (int j = i; j < lst.Count; ++j)
                    {
                        int vj = lst[j].Item1;
                        int tj = lst[j].Item2;
                        if (j == i || Volumes[vj].tri_is_same(tj, _p[0], _p[1], _p[2]))
                        {
                            intersections.Add(new PointVolIntersection(vj, tj, p_int[0].Z, ePointVolIntersectionType.VERTICAL));
                            intersections.Add(new PointVolIntersection(vj, tj, p_int[1].Z, ePointVolIntersectionType.VERTICAL));
                            if (is_contact_point)
                                contacts.Add(vj);
                            if (j > i)
                            {
                                items_to_skip.Add(j);
                                break;
                            }
                        }
                    }
                }
            }

            // A point within CONTACT_POINTS_TOLERANCE of the face also marks this volume as a
            // contact at the start.
            if (IsPointNearTriangle(pt, _p, CONTACT_POINTS_TOLERANCE))
            {
                contacts.Add(v);
            }
        }
        protected void check_intersects_with_non_vertical_triangle(Point3D pt, Point2D pt2d, Point3D pt_high, List<Tuple<int, int>> lst, int i, ref List<PointVolIntersection> intersections, ref List<int> contacts, HashSet<int> items_to_skip)
        {
            int v = lst[i].Item1;
            int t = lst[i].Item2;
            Volumes[v].get_2d3d_points(t, out var _pt, out var _p);
            for (int p = 0; p < 3; ++p)
            {
                // A vertex hit is recorded once and ends the check. Adjacent triangles sharing the
                // vertex add their own hits when they are visited.
                if (PointsEqual(pt2d, _pt[p], m_abs_small_toler))
                {
                    intersections.Add(new PointVolIntersection(v, t, _p[p].Z, ePointVolIntersectionType.ONEDGE));
                    return;
                }
            }
            double ret_t = 0;
            for (int vertex1 = 0; vertex1 < 3; ++vertex1)
            {
                int vertex2 = (vertex1 + 1) % 3;
                if (CheckPointOnLine2D(pt2d, _pt[vertex1], _pt[vertex2], m_abs_small_toler, out ret_t))
                {
                    Point3D ptz = get_point_on_segment(_p[vertex1], _p[vertex2], ret_t);
                    // put all overlapping faces 
                    for (int p = i; p < lst.Count; ++p)
                    {
                        int vj = lst[p].Item1;
                        int tj = lst[p].Item2;
                        // The same edge hit is shared with every later non-vertical triangle that
                        // has this edge. Those triangles are then skipped so the crossing is not
                        // resolved again.
                        if (i == p /* first adjust all the one on the side of origin (and check there are no more hits) */
                            || (Volumes[vj].tri_has_edge(tj, _p[vertex1], _p[vertex2]) && !vertical_tri.Contains(lst[p]))
                            )
                        {
                            intersections.Add(new PointVolIntersection(vj, tj, ptz.Z, ePointVolIntersectionType.ONEDGE));
                            if (p > i)
                                items_to_skip.Add(p);
                        }
                    }
                    return;
                }
            }
            if (Utility.PointInTriangle(pt2d.X, pt2d.Y, _pt[0].X, _pt[0].Y, _pt[1].X, _pt[1].Y, _pt[2].X, _pt[2].Y))
            {
                Plane eq = new Plane(_p[0], _p[1], _p[2]);
                Point3D sect;
                // The hit Z is the line–plane intersection along the vertical through pt. When the
                // intersection fails, sect stays null and no hit is added.
                Utility.LinePlaneIntersection(pt, pt_high, eq.Equation, out sect);
                for (int j = i; j < lst.Count; ++j)
                {
                    int vj = lst[j].Item1;
                    int tj = lst[j].Item2;
                    // A coincident duplicate triangle from another volume also receives the hit
                    // and is skipped. Only the first such match is taken.
                    if (j == i || Volumes[vj].tri_is_same(tj, _p[0], _p[1], _p[2]))
                    {
                        if (sect != null)
                        {
                            intersections.Add(new PointVolIntersection(vj, tj, sect.Z, ePointVolIntersectionType.INSIDE));
                            if (j > i)
                            {
                                items_to_skip.Add(j);
                                break;
                            }
                        }
                    }
                }
            }
            if (IsPointNearTriangle(pt, _p, CONTACT_POINTS_TOLERANCE))
            {
                contacts.Add(v);
            }
        }
        /// <summary>
        /// The point is projected onto the triangle's plane. It counts as near when the projection
        /// lies inside the triangle and the offset is shorter than delta.
        /// </summary>
        private bool IsPointNearTriangle(Point3D pt, List<Point3D> pts3d, double delta = DISTANCE_TOLERANCE)
        {
            Plane plane = new Plane(pts3d[0], pts3d[1], pts3d[2]);
            double u, v;
            plane.Project(pt, out u, out v);
            Point3D p1 = plane.PointAt(u, v);
            if (IsPointInsideOfTriangle3D(p1, pts3d) &&
                (new Vector3D(pt.X - p1.X, pt.Y - p1.Y, pt.Z - p1.Z).Length < delta))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// This is a barycentric test, with the edges counted as inside. A degenerate triangle
        /// makes the denominator zero, so the result is not meaningful.
        /// </summary>
        private bool IsPointInsideOfTriangle3D(Point3D point, List<Point3D> triangle)
        {
            Vector3D p0 = new Vector3D(triangle[0].X, triangle[0].Y, triangle[0].Z);
            Vector3D p1 = new Vector3D(triangle[1].X, triangle[1].Y, triangle[1].Z);
            Vector3D p2 = new Vector3D(triangle[2].X, triangle[2].Y, triangle[2].Z);
            Vector3D p = new Vector3D(point.X, point.Y, point.Z);

            Vector3D v0v1 = p1 - p0;
            Vector3D v0v2 = p2 - p0;
            Vector3D v0p = p - p0;

            double dot00 = Vector3D.Dot(v0v1, v0v1);
            double dot01 = Vector3D.Dot(v0v1, v0v2);
            double dot02 = Vector3D.Dot(v0v2, v0v2);
            double dot10 = Vector3D.Dot(v0p, v0v1);
            double dot11 = Vector3D.Dot(v0p, v0v2);

            double invDenom = 1 / (dot00 * dot02 - dot01 * dot01);
            double u = (dot02 * dot10 - dot01 * dot11) * invDenom;
            double v = (dot00 * dot11 - dot01 * dot10) * invDenom;

            if ((u >= 0) && (v >= 0) && (u + v <= 1))
            {
                return true;
            }
            return false;
        }
        protected List<VertSegment> build_all_segments_from_intersections_with_vertical(List<PointVolIntersection> intersections)
        {
            List<VertSegment> segments = new List<VertSegment>();
            // Intersections are sorted by ascending Z so the walk runs bottom to top. Hits within
            // m_abs_small_toler of each other are grouped and resolved together into one segment
            // boundary.
            intersections.Sort((a, b) => a.Z < b.Z ? -1 : ((a.Z > b.Z) ? 1 : 0));

            bool overset = false;
            double last_Z = double.MinValue;
            List<PointVolIntersection> collected_items = new List<PointVolIntersection>();
            // skip the following intersections if a better solution has been found
            HashSet<int> skip = new HashSet<int>();
            for (int i = 0; i < intersections.Count; ++i)
            {
                if (skip.Contains(i))
                {
                    skip.Remove(i);
                    continue;
                }
                PointVolIntersection p = intersections[i];
                if (i == 0 || overset)
                {
                    overset = false;
                    last_Z = p.Z;
                    collected_items.Add(p);
                }
                else if (Math.Abs(p.Z - last_Z) <= m_abs_small_toler)
                {
                    collected_items.Add(p);
                }
                else
                {
                    // check there is an inside pt
                    foreach (PointVolIntersection np in collected_items)
                    {
                        if (np.it == ePointVolIntersectionType.INSIDE)
                        {
                            int v = np.v;
                            // A lone INSIDE hit gives its own volume. The exception is when
                            // is_external_less is set and earlier segments exist: then an
                            // upward-facing face maps to Volumes.Count, the host rock index.
                            if (collected_items.Count == 1)
                            {
                                if (segments.Count != 0)
                                {
                                    // if the ground surface is not present or was removed, then ignore upward faces
                                    if (is_external_less)
                                        v = Volumes[np.v].GetTriangleOrient(np.t) == eTriOrient.UP ? Volumes.Count : np.v;
                                }
                            }
                            else if (collected_items.Count == 2)
                            {
                                Debug.Assert(
                                   (collected_items[0].it == ePointVolIntersectionType.INSIDE && collected_items[1].it == ePointVolIntersectionType.INSIDE)
                                   );
                                // When two INSIDE hits coincide, take the first one unless its
                                // face points up. In that case take the second one's volume.
                                if (collected_items[0].it == ePointVolIntersectionType.INSIDE
                                    && collected_items[1].it == ePointVolIntersectionType.INSIDE)
                                {
                                    // take visible
                                    PointVolIntersection selected_pvi = collected_items[0];
                                    v = selected_pvi.v;
                                    if (Volumes[selected_pvi.v].GetTriangleOrient(selected_pvi.t) == eTriOrient.UP)
                                        v = collected_items[1].v;
                                }
                            }

                            overset = true;
                            collected_items.Clear();
                            // decrement the index so that it can be re-runned this time
                            --i;
                            // The segment spans from the previous boundary last_Z to this group's
                            // Z. For example, last_Z = -20 and p.Z = -12 add 8 units to volume v,
                            // or extend v's last segment if v is unchanged.
                            add_new_or_extend_segment(segments, v, p.Z - last_Z, last_Z);
                            last_Z = p.Z;
                            break;
                        }
                    }
                    if (!overset)
                    {
                        List<Tuple<PointVolIntersection, int>> strange = new List<Tuple<PointVolIntersection, int>>();
                        foreach (PointVolIntersection np in collected_items)
                        {
                            if (np.it == ePointVolIntersectionType.VERTICAL)
                            {
                                // This looks ahead from i for the matching VERTICAL hit of the
                                // same triangle at the current Z. Those matches are added to skip
                                // so each one is used only once.
                                for (int o = i; o < intersections.Count; ++o)
                                {
                                    PointVolIntersection no = intersections[o];
                                    if (no.it == ePointVolIntersectionType.VERTICAL &&
                                            np.v == no.v && np.t == no.t &&
                                            Math.Abs(p.Z - no.Z) <= m_abs_small_toler)
                                    {
                                        strange.Add(new Tuple<PointVolIntersection, int>(np, o));
                                        break;
                                    }
                                }

                            }
                        }
                        if (strange.Count > 0)
                        {
                            int last_v = -1;
                            if (segments.Count > 0)
                                last_v = segments[segments.Count - 1].v;
                            // Continuing the previous segment's volume is preferred when one of
                            // the vertical faces belongs to it. Otherwise the first vertical
                            // face's volume is used.
                            int curr_v = strange[0].Item1.v;
                            foreach (Tuple<PointVolIntersection, int> t in strange)
                            {
                                if (t.Item1.v == last_v)
                                {
                                    curr_v = last_v;
                                    break;
                                }
                            }

                            foreach (Tuple<PointVolIntersection, int> t in strange)
                                skip.Add(t.Item2);
                            // If the current index is itself queued for skipping, i is not stepped
                            // back. Stepping back would reprocess a hit that is about to be
                            // dropped.
                            bool fi_inc = skip.Contains(i);
                            overset = true;
                            collected_items.Clear();
                            // decrement the index so that it can be re-runned this time
                            if (!fi_inc)
                                --i;
                            add_new_or_extend_segment(segments, curr_v, p.Z - last_Z, last_Z);
                            last_Z = p.Z;
                        }
                    }
                    if (!overset)
                    {
                        Dictionary<int, List<int>> inds = new Dictionary<int, List<int>>();
                        foreach (PointVolIntersection np in collected_items)
                        {
                            if (np.it == ePointVolIntersectionType.ONEDGE)
                            {
                                if (!inds.ContainsKey(np.v))
                                    inds[np.v] = new List<int>();
                                inds[np.v].Add(np.t);
                            }
                        }
                        int votr = -1;

                        foreach (var v in inds)
                        {
                            bool down = false;
                            bool up = false;
                            for (int z = 0; z < v.Value.Count; ++z)
                            {
                                eTriOrient orient = Volumes[v.Key].GetTriangleOrient(v.Value[z]);
                                down |= (orient == eTriOrient.DOWN);
                                up |= (orient == eTriOrient.UP);
                            }
                            // If a volume has only downward edge hits, the line enters it here. If
                            // it has both up and down hits, the line only grazes an edge, so the
                            // last segment's volume continues. A group that resolves to neither is
                            // kept and merged with the next hits.
                            if (down && !up)
                            {
                                votr = v.Key;
                                break;
                            }
                            if (down & up)
                            {
                                if (segments.Count > 0)
                                    votr = segments[segments.Count - 1].v;

                                break;
                            }
                        }
                        // votr stays -1 when no rule applies. collected_items then keeps growing
                        // into the next group, and no segment boundary is emitted.
                        if (votr != -1)
                        {
                            overset = true;
                            // decrement the index so that it can be re-runned this time
                            --i;
                            collected_items.Clear();
                            add_new_or_extend_segment(segments, votr, p.Z - last_Z, last_Z);
                            last_Z = p.Z;
                        }
                    }
                }
            }

            return segments;
        }

        /// <summary>
        /// Adjacent runs in the same volume are merged so each volume appears once per contiguous
        /// stretch.
        /// </summary>
        protected void add_new_or_extend_segment(List<VertSegment> segments, int v, double len, double Z_start)
        {
            // continue old segment if in same volume
            if (segments.Count > 0 && segments[segments.Count - 1].v == v)
                segments[segments.Count - 1].dist += len;
            else segments.Add(new VertSegment(v, len, Z_start));
        }


        protected bool PointsEqual(Point2D p1, Point2D p2, double eps)
        {
            var xdiff = p1.X - p2.X;
            xdiff = xdiff < 0 ? -xdiff : xdiff;
            if (xdiff < eps)
            {
                var ydiff = p1.Y - p2.Y;
                ydiff = ydiff < 0 ? -ydiff : ydiff;
                return ydiff < eps;
            }
            return false;
        }
        protected bool PointsEqual(Point3D p1, Point3D p2, double eps)
        {
            var xdiff = p1.X - p2.X;
            xdiff = xdiff < 0 ? -xdiff : xdiff;
            if (xdiff < eps)
            {
                var ydiff = p1.Y - p2.Y;
                ydiff = ydiff < 0 ? -ydiff : ydiff;
                if (ydiff < eps)
                {
                    var zdiff = p1.Z - p2.Z;
                    zdiff = zdiff < 0 ? -zdiff : zdiff;
                    return zdiff < eps;
                }
            }
            return false;
        }

        /// <summary>
        /// t is measured along the segment's larger plan extent. A segment that is a point in plan
        /// matches only that point, with t = 0.
        /// </summary>
        protected bool CheckPointOnLine2D(Point2D pt, Point2D v1, Point2D v2, double eps, out double t)
        {
            t = double.MaxValue;

            double xmin = Math.Min(v1.X, v2.X);
            double ymin = Math.Min(v1.Y, v2.Y);
            double xmax = Math.Max(v1.X, v2.X);
            double ymax = Math.Max(v1.Y, v2.Y);
            if (pt.X < xmin - eps) return false;
            if (pt.Y < ymin - eps) return false;
            if (pt.X > xmax + eps) return false;
            if (pt.Y > ymax + eps) return false;

            if (xmax - xmin > eps)
                t = (pt.X - v1.X) / (v2.X - v1.X);
            else if (ymax - ymin > eps)
                t = (pt.Y - v1.Y) / (v2.Y - v1.Y);
            else
            {
                // the segment collapses to a single point in plan
                if (Math.Abs(pt.X - xmin) < eps && Math.Abs(pt.Y - ymin) < eps)
                {
                    t = 0;
                    return true;
                }
                return false;
            }

            double x = (v1.X) * (1.0 - t) + (v2.X) * t;
            double y = (v1.Y) * (1.0 - t) + (v2.Y) * t;
            return Math.Abs(x - pt.X) < eps && Math.Abs(y - pt.Y) < eps;
        }

        protected Point3D get_point_on_segment(Point3D v1, Point3D v2, double t)
        {
            return new Point3D
            (
                (v1.X) * (1.0 - t) + (v2.X) * t,
                (v1.Y) * (1.0 - t) + (v2.Y) * t,
                (v1.Z) * (1.0 - t) + (v2.Z) * t
                );
        }
        public class ZoneVol
        {
            public ZoneVol(GeometryNode gn_, Dictionary<LORRAVIA.Stage, string> staged_mat_id_)
            {
                Mesh gn = LORRAVIA.Geometer.ConvertToMesh(gn_.CleanEntity);
                Vertices = gn?.Vertices?.ToList();
                Triangles = gn?.Triangles?.ToList();
                staged_mat_id = staged_mat_id_;
                BoxMin = gn_.BoxMin;
                BoxMax = gn_.BoxMax;
            }
            public Dictionary<LORRAVIA.Stage, string> staged_mat_id;
            public List<IndexTriangle> Triangles;
            public List<Point3D> Vertices;
            public Point3D BoxMin;
            public Point3D BoxMax;

            public Vector3D TriNormal(int t)
            {
                return new Vector3D(Vertices[Triangles[t].V1], Vertices[Triangles[t].V2], Vertices[Triangles[t].V3]);
            }
            /// <summary>
            /// By default the zero tolerance classifies only exactly horizontal normals as
            /// VERTICAL. A positive angle gives UP and a negative angle gives DOWN.
            /// </summary>
            public eTriOrient GetTriangleOrient(int t, bool ignore_tolerance = true)
            {
                double angle_tol = ignore_tolerance ? 0 : VERT_ANGLE_TOL;
                Vector3D _under = TriNormal(t);
                if (_under.AngleFromXY > angle_tol && _under.AngleFromXY < Math.PI - angle_tol)
                    return eTriOrient.UP;
                else if (_under.AngleFromXY < -angle_tol && _under.AngleFromXY > -Math.PI + angle_tol)
                    return eTriOrient.DOWN;
                return eTriOrient.VERTICAL;
            }
            public Point3D vt(int t, int i)
            {
                switch (i)
                {
                    case 0:
                        return Vertices[Triangles[t].V1];
                    case 1:
                        return Vertices[Triangles[t].V2];
                    case 2:
                        return Vertices[Triangles[t].V3];
                    default: return null;
                }
            }
            /// <summary>
            /// Vertices are compared with ==. This relies on matching vertex objects or values
            /// rather than a tolerance.
            /// </summary>
            public bool tri_has_edge(int t, Point3D p1, Point3D p2)
            {
                return (Vertices[Triangles[t].V1] == p1 || Vertices[Triangles[t].V2] == p1 || Vertices[Triangles[t].V3] == p1)
                    &&
                    (Vertices[Triangles[t].V1] == p2 || Vertices[Triangles[t].V2] == p2 || Vertices[Triangles[t].V3] == p2);
            }
            public bool tri_is_same(int t, Point3D p1, Point3D p2, Point3D p3)
            {
                return (Vertices[Triangles[t].V1] == p1 || Vertices[Triangles[t].V2] == p1 || Vertices[Triangles[t].V3] == p1)
                    &&
                    (Vertices[Triangles[t].V1] == p2 || Vertices[Triangles[t].V2] == p2 || Vertices[Triangles[t].V3] == p2)
                    &&
                    (Vertices[Triangles[t].V1] == p3 || Vertices[Triangles[t].V2] == p3 || Vertices[Triangles[t].V3] == p3);
            }
            public void get_2d3d_points(int t, out List<Point2D> pts2d, out List<Point3D> pts3d)
            {
                pts3d = new List<Point3D>(3);
                for (int i = 0; i < 3; ++i)
                    pts3d.Add(vt(t, i));
                pts2d = new List<Point2D>();
                for (int i = 0; i < 3; ++i)
                    pts2d.Add(new Point2D(pts3d[i].X, pts3d[i].Y));
            }
        }
        public class PointVolIntersection
        {
            public int v;
            public int t;
            public double Z;
            public ePointVolIntersectionType it;
            public PointVolIntersection()
            {
                v = -1;
                t = -1;
                it = ePointVolIntersectionType.NONE;
            }
            public PointVolIntersection(int v_, int t_, double Z_, ePointVolIntersectionType it_)
            {
                v = v_;
                t = t_;
                Z = Z_;
                it = it_;
            }
        }
        public class DistInVol
        {
            public int v;
            public double dist;
            
            public DistInVol(int v_, double dist_)
            {
                v = v_;
                dist = dist_;
            }
        }
        public class VertSegment : DistInVol
        {
            public double Z_start;

            public VertSegment(int v_, double dist_, double z_start_) : base(v_, dist_)
            {
                Z_start = z_start_;
            }
        }
        public class StressComponents
        {
            public double sigxx;
            public double sigyy;
            public double sigzz;
            public double sigxy;
            public double sigyz;
            public double sigxz;
            public StressComponents()
            {
                sigxx = 0;
                sigyy = 0;
                sigzz = 0;
                sigxy = 0;
                sigyz = 0;
                sigxz = 0;
            }
            public void round_to_zero()
            {
                sigxx = near_zero(sigxx);
                sigyy = near_zero(sigyy);
                sigzz = near_zero(sigzz);
                sigxy = near_zero(sigxy);
                sigyz = near_zero(sigyz);
                sigxz = near_zero(sigxz);
            }
            private double near_zero(double v)
            {
                // Components within ±1e-9 are set to exactly 0 so that rounding noise does not
                // show up as stress.
                if (v >= -SMALL_DISTANCE_TOLERANCE && v <= SMALL_DISTANCE_TOLERANCE)
                    return 0;
                return v;
            }
        }
        public class NodeData
        {
            public Point3D pt;
            public int volume_ind;
            public HashSet<int> multi_vol;
            public List<DistInVol> seg_vol;
            public Dictionary<LORRAVIA.Stage, StressComponents> sc = new Dictionary<LORRAVIA.Stage, StressComponents>();

            public NodeData()
            {
            }
            public NodeData(Point3D pt_)
            {
                pt = pt_;
                volume_ind = -1;
            }
            public void ReadFromFile(SerialHierarchicalObjectElement shRootObject, SerialHierarchicalDocumentWithMetadata shDoc, Examine3Project examine3Project)
            {
                double version = shDoc.getVersionMetadata("EXAMINE3_FILE_VERSION");
                double x = shRootObject.ReadDouble();
                double y = shRootObject.ReadDouble();
                double z = shRootObject.ReadDouble();
                pt = new Point3D(x, y, z);
                volume_ind = shRootObject.ReadInt32();
                int cnt = shRootObject.ReadInt32();
                seg_vol = new List<DistInVol>(cnt);
                for (int i = 0; i < cnt; i++)
                {
                    double dist = shRootObject.ReadDouble();
                    int index = shRootObject.ReadInt32();
                    seg_vol.Add(new DistInVol(index, dist));
                }
                // multi_vol is stored only from file version 1.018 on. Older files leave it unset,
                // and the following count is read as stages.
                if (version >= 1.018)
                {
                    // [1.0.18] field is multi_vol
                    int cnt_mlt = shRootObject.ReadInt32();
                    if (cnt_mlt > 0)
                    {
                        multi_vol = new HashSet<int>();
                        for (int i = 0; i < cnt_mlt; i++)
                        {
                            int vind = shRootObject.ReadInt32();
                            multi_vol.Add(vind);
                        }
                    }
                    else
                        multi_vol = null;
                }
                int cntStages = shRootObject.ReadInt32();
                sc = new Dictionary<LORRAVIA.Stage, StressComponents>(cntStages);
                for (int i = 0; i < cntStages; i++)
                {
                    string uid = shRootObject.ReadString();
                    StressComponents sc_ = new StressComponents();
                    sc_.sigxx = shRootObject.ReadDouble();
                    // The read order xx, xy, xz, yy, yz, zz must match WriteToFile exactly.
                    sc_.sigxy = shRootObject.ReadDouble();
                    sc_.sigxz = shRootObject.ReadDouble();
                    sc_.sigyy = shRootObject.ReadDouble();
                    sc_.sigyz = shRootObject.ReadDouble();
                    sc_.sigzz = shRootObject.ReadDouble();
                    // A stage UID not found in the project gives a null key, and the dictionary
                    // indexer throws on a null key.
                    LORRAVIA.Stage s = null;
                    foreach (var x_ in examine3Project.Stages)
                    {
                        if (x_.UID == uid)
                        {
                            s = x_;
                            break;
                        }
                    }
                    sc[s] = sc_;
                }
            }
            public SerialHierarchicalObjectElement WriteToFile(SerialHierarchicalObjectElement shRootObject, SerialHierarchicalDocumentWithMetadata shDoc)
            {

                shRootObject.Write(pt.X);
                shRootObject.Write(pt.Y);
                shRootObject.Write(pt.Z);

                shRootObject.Write(volume_ind);
                if (seg_vol != null)
                {
                    shRootObject.Write(seg_vol.Count);
                    foreach (var d in seg_vol)
                    {
                        shRootObject.Write(d.dist);
                        shRootObject.Write(d.v);
                    }
                }
                else
                {
                    // A null seg_vol is written as count 0, so on reading it comes back as an
                    // empty list, not null.
                    shRootObject.Write(0);
                }
                if (multi_vol != null)
                {
                    shRootObject.Write(multi_vol.Count);
                    foreach (var v in multi_vol)
                    {
                        shRootObject.Write(v);
                    }
                }
                else
                {
                    // A null multi_vol is written as 0 and read back as null.
                    shRootObject.Write(0);
                }
                shRootObject.Write(sc.Count);
                foreach (var sc_ in sc)
                {
                    shRootObject.Write(sc_.Key.UID);
                    shRootObject.Write(sc_.Value.sigxx);
                    shRootObject.Write(sc_.Value.sigxy);
                    shRootObject.Write(sc_.Value.sigxz);
                    shRootObject.Write(sc_.Value.sigyy);
                    shRootObject.Write(sc_.Value.sigyz);
                    shRootObject.Write(sc_.Value.sigzz);
                }

                return shRootObject;
            }
        }

        public enum ePointVolIntersectionType
        {
            /// <summary>
            /// A null type intersection
            /// </summary>
            NONE = 0,

            /// <summary>
            /// A hit point on a vertical triangle face
            /// </summary>
            VERTICAL = 1,

            /// <summary>
            /// A vertical passing through the interior of a triangle face
            /// </summary>
            INSIDE = 2,

            /// <summary>
            /// A vertical passing through face edge or vertex
            /// </summary>
            ONEDGE = 3,
        }

        public enum eTriOrient
        {
            /// <summary>
            /// A point is facing upward
            /// </summary>
            UP = 0,
            /// <summary>
            /// A point has a vertical orientation
            /// </summary>
            VERTICAL = 1,
            /// <summary>
            /// A point is facing downward
            /// </summary>
            DOWN = 2,
        }
        #endregion Utilities - Volumes
    }
}
