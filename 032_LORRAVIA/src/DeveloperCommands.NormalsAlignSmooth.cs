/*
 * Provides developer commands that work on the selected geometry nodes: partitioning with a
 * face-preserving action, showing triangle or face normals as point clouds, rebuilding an outer
 * skin mesh from a tetrahedral mesh, Laplacian smoothing, timing the external shell, and checking
 * triangle winding. Most Execute methods read the selection through UID2GN, build
 * AddPrimitiveGeomAction results and pass them to UndoRedo, so each result can be undone.
 * AlignPolylinesUIC also holds static helpers for comparing two point sequences: centring, cyclic
 * offset search, nearest-pair search, average turning normal and start-point rotation. Align4
 * chains PreProc and then UpdateStartingPoint on both sequences.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using LORRAVIA.UserInterface;
using static LORRAVIA.GeometryCommands;
using static LORRAVIA.UICommandList;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Windows;
using IGLUtil;
using CM2Util;
using EntityOperators;

namespace LORRAVIA
{ /// <summary>
  /// A collection of commands related to common development operations
  /// </summary>
  public partial class DeveloperCommands : CommandList
    {
        #region faces

        public partial class FacePreservingPartitionExternalUIC : GeometryCommands.PartitionExternalUIC
        {
            /// <summary>
            /// The project is marked busy first. It is put back to idle here only when
            /// RunPartitionExternal returns false.
            /// </summary>
            public override void Execute(object parameter)
            {
                Project busy_project = SetProjectToBusy(Proj);
                if (!RunPartitionExternal(ICADProj, action, complete(), CommandName))
                {
                    SetProjectToIdle(busy_project);
                }
                return;
            }
           
            /// <summary>
            /// Builds the face-preserving variant of the partition action on GeomGraph. A caller
            /// that omits either list passes null through to the action's constructor.
            /// </summary>
            protected PartitionExternalAction action(IEnumerable<IGraphGeometryNode> inactv_exps = null!, IEnumerable<IGraphGeometryNode> inactv_spls = null!)
            {
                return new FacePreservingPartitionExternalAction(GeomGraph, inactv_exps, inactv_spls);
            }

        }

        #endregion

        #region normal points
        /// <summary>
        /// Adds, for each selected node, a point cloud with one point offset from every triangle or
        /// face along its unit normal, so that surface orientation can be seen.
        /// </summary>
        public class ShowNormalUIC : WithSelectionUIC, ICommandLineUIC
        {

            public ShowNormalUIC(Workspace context) : base(context) { }

            public override void Execute(object parameter)
            {
                List<UndoableAction> actions = new();
                foreach (KeyValuePair<string, GeometryNode> kv in this.UID2GN)
                {
                    // The null-conditional chain hands null on for a node with no sub-entity or
                    // mesh, and the helper then returns null, so that node adds nothing. The 0.01
                    // value is the scale argument.
                    PointCloud? pc = get_normal_point_cloud(kv.Value?.Sub?.Mesh?.Input, 0.01);
                    if (pc != null)
                    {
                        actions.Add(new AddPrimitiveGeomAction(GeomGraph, kv.Key, null, pc, "Geology"));
                    }
                }
                // All clouds go into one compound action, so one undo removes every cloud. An
                // empty selection still produces an action with an empty list.
                MultipleUndoableActions action = new("Meshed geometries", actions);
                // The begin and end calls bracket the whole insertion, and both must run around
                // DoAction.
                GeomGraph.beginLongNodeListOperation();
                UndoRedo.DoAction(action);
                GeomGraph.endLongNodeListOperation();

            }

            /// <summary>
            /// Offsets each triangle centroid along its unit normal by s times the bounding-box
            /// diagonal. For a box from (0,0,0) to (3,4,0) the diagonal is 5, so s = 0.01 gives an
            /// offset of 0.05. A null or empty mesh returns null, not an empty cloud.
            /// </summary>
            private static PointCloud? get_normal_point_cloud(Mesh m, double s)
            {
                // check inputs
                if (m == null || m.Triangles == null || m.Triangles.Length == 0 || m.Vertices == null || m.Vertices.Length == 0) { return null; }

                // get bbox scalar
                devDept.Geometry.Utility.BoundingBox(m.Vertices, out Point3D min, out Point3D max);
                if (min == null || max == null)
                {
                    return null;
                }
                // Scaling by the diagonal makes the offset keep the same relative size on large
                // and small meshes.
                double sc = CustomVector.AbsDist(min, max) * s;

                // get normal points
                List<Point3D> positions = new();
                foreach (IndexTriangle? st in m.Triangles)
                {
                    // Null triangles are skipped, and so are triangles with any vertex index
                    // outside Vertices, before the vertices are read by index.
                    if (st == null || !EntityOperators.IndexExtension.IsValidIndex(m.Vertices, new int[3] { st.V1, st.V2, st.V3 }))
                    {
                        continue;
                    }
                    Point3D p1 = m.Vertices[st.V1];
                    Point3D p2 = m.Vertices[st.V2];
                    Point3D p3 = m.Vertices[st.V3];
                    // The point is placed off the centroid, the mean of the three corners, so it
                    // sits over the middle of the triangle.
                    Point3D pm = (p1 + p2 + p3) / 3;
                    // A null normal means none could be computed for this triangle, so no point is
                    // added for it.
                    Vector3D? v = MeshUtility.Tri.GetNormal(st, m.Vertices);
                    if (v == null)
                    {
                        continue;
                    }
                    // Normalising makes the offset equal sc whatever the triangle's area, because
                    // the raw normal's length could otherwise change the distance.
                    v.Normalize();
                    positions.Add(pm + sc * v);
                }
                return new PointCloud(positions)
                {
                    LineWeightMethod = colorMethodType.byLayer,
                    LineWeight = 2
                };
            }
            /// <summary>
            /// Works per face rather than per triangle. It offsets the average of each face mesh's
            /// vertices by the fixed distance dist along the face normal, with no bounding-box
            /// scaling. It returns null only when the face map or its reverse part is missing.
            /// Otherwise it returns a cloud, which may be empty.
            /// </summary>
            private static PointCloud? get_normal_point_cloud(SubEntityList sub, double dist)
            {
                // get_face_normals
                List<Point3D> positions = new();
                if (sub?.MTtoFace?.Reverse == null)
                {
                    return null;
                }

                foreach (int fi in sub.MTtoFace.ReverseKeys)
                {
                    // check normal
                    Vector3D normal = sub.GetFaceNormal(fi);
                    // A zero normal is skipped before Normalize, because a zero vector has no
                    // direction to normalise.
                    if (normal.IsZero)
                    {
                        continue;
                    }
                    Mesh face = sub.GetFaceEntity(fi);
                    if (face?.Vertices == null || face.Vertices.Length == 0)
                    {
                        continue;
                    }
                    Point3D avg = face.Vertices.Average();
                    if (avg == null)
                    {
                        continue;
                    }
                    normal.Normalize();
                    positions.Add(avg + dist * normal);

                }
                return new PointCloud(positions)
                {
                    LineWeightMethod = colorMethodType.byLayer,
                    LineWeight = 2
                };
            }



        }
        #endregion

        #region alignment
        /// <summary>
        /// Merges the selected nodes' boundary triangles, tetrahedralises them, and adds the outer
        /// skin of the resulting tetrahedra, after cleanup, as a new mesh.
        /// </summary>
        public class AlignPolylinesUIC : WithSelectionUIC
        {
            public AlignPolylinesUIC(Workspace context) : base(context) { }

            public override void Execute(object parameter)
            {
                Dictionary<string, GeometryNode> uid2gn = this.UID2GN;
                CM2Util.Messenger m = new CM2Util.Messenger();
                // CleanConcat joins all selected nodes into one triangle list and one point list.
                // fid2tri maps each (string, int) face key to its triangles as index triples,
                // which are used below to classify them.
                if (!FaceColouredBoundaryMap.Create(uid2gn.Values).CleanConcat(out List<IndexTriangle> ifs, out List<Point3D> ipts, out EntityOperators.Map.KeyedHashset<int, int> remap, out var fid2tri))
                {
                    MessageBox.Show(m.Msg);
                    return;
                }

                // The tetrahedral mesher runs on the concatenated surface with settings built from
                // null, and reports through the same messenger.
                TetraSettings settings = new TetraSettings(null);
                TetraMesh tet_mesh = new TetraMesh(ifs, ipts) { Settings = settings };
                if (!tet_mesh.Run(m))
                {
                    MessageBox.Show(m.Msg);
                    return;
                }

                // Tri2Tets maps a triangle index triple to the tetrahedra that hold it. Dom2Tets
                // groups tetrahedra by an integer domain key. Both are needed below, so an empty
                // result ends the command.
                EntityOperators.Map.KeyedHashset<(int, int, int), (int, int, int, int)>? tri2tet = tet_mesh.Tri2Tets;
                EntityOperators.Map.KeyedList<int, (int, int, int, int)>? tet2tets = tet_mesh.Dom2Tets;

                if (tri2tet == null || tri2tet.Count == 0 || tet2tets == null || tet2tets.Count == 0)
                {
                    MessageBox.Show("invalid mesh output");
                    return;
                }


                // The messenger text is shown after a successful run as well.
                MessageBox.Show(m.Msg);

                // get all internal triangles
                HashSet<(int, int, int)> iifs = new();
                // A face triangle with no entry in tri2tet, or with an empty tetrahedron set, goes
                // into iifs. Triangles that have tetrahedra are left out.
                foreach (KeyValuePair<(string, int), HashSet<(int, int, int)>> kvp in fid2tri)
                {
                    if (kvp.Value == null) continue;
                    // find the skin
                    foreach ((int, int, int) triIndex in kvp.Value)
                    {
                        // if it is not in the tri2tet, it is internal
                        if (!tri2tet.TryGetValue(triIndex, out HashSet<(int, int, int, int)>? values))
                        {
                            iifs.Add(triIndex);
                            continue;
                        }
                        if (values == null || values.Count == 0)
                        {
                            iifs.Add(triIndex);
                            continue;
                        }
                        continue;
                    }
                }

                // find the external skin
                List<IndexTriangle> efs = new();
                // skin_map starts as null and is passed by ref to every FindSkin call, so one map
                // is carried across all domains.
                EntityOperators.Map.KeyedHashset<(int, int, int), int>? skin_map = null;

                foreach (KeyValuePair<int, List<(int, int, int, int)>> kvp in tet2tets)
                {
                    // The pattern match adds skin triangles only when FindSkin returns a list, so
                    // a null result for a domain is skipped.
                    if (MeshUtility.Tri.FindSkin(kvp.Value, ref skin_map, true) is List<IndexTriangle> skin)
                    {
                        efs.AddRange(skin);
                    }
                }

                // repair the new mesh
                List<Point3D>? ofpts = null;
                // Cleanup rebuilds efs and the point list from the mesher's output points and
                // reuses remap as its out target. The mesh "dm" is added to the Geology layer only
                // when cleanup reports success.
                if (CM2Util.Repair.BasicCleanUp(efs, out efs, tet_mesh.OPts?.ToList(), out ofpts, null, out remap, null, true, true, true))
                {
                    UndoRedo.DoAction(new AddPrimitiveGeomAction(ICADProj.GeomGraph, "dm", null, new Mesh(ofpts, efs), "Geology"));
                }
            }

            /// <summary>
            /// A closed polyline repeats its first point at the end, so Take(Count - 1) drops that
            /// copy. For example, five points with the last equal to the first give four. Success
            /// needs at least two points left.
            /// </summary>
            public static bool PreProc(IList<Point3D>? ipts, bool closed, out List<Point3D>? pts)
            {
                pts = null;
                if (ipts == null) { return false; }
                IEnumerable<Point3D> e = closed ? ipts.Take(ipts.Count - 1) : ipts;
                pts = e.ToList();
                return pts != null && pts.Count > 1;
            }
            /// <summary>
            /// Subtracts the point returned by Average from every point, so that two sequences are
            /// compared by shape rather than by position. For example, (0,0,0) and (2,0,0) become
            /// (-1,0,0) and (1,0,0).
            /// </summary>
            public static List<Point3D>? ToOrigin(IEnumerable<Point3D>? pts)
            {
                if (pts == null) { return null; }
                Point3D avg = pts.Average();
                return pts.Select(pt => pt - avg).ToList();
            }
            /// <summary>
            /// The longer list becomes the primary. On a tie flip is false, so b is the primary and
            /// a the secondary. Both lists must have more than one point for true.
            /// </summary>
            public static bool GetPrimaryAndSecondary(IList<Point3D>? a, IList<Point3D>? b, out IList<Point3D>? p, out IList<Point3D>? s)
            {
                p = null;
                s = null;
                if (a == null || a.Count == 0 || b == null || b.Count == 0)
                {
                    return false;
                }
                bool flip = a.Count > b.Count;
                p = flip ? a : b;
                s = flip ? b : a;
                return p != null && p.Count > 1 && s != null && s.Count > 1;
            }
            /// <summary>
            /// Tries each cyclic start offset into the centred secondary and sums the distances
            /// from each primary point to the secondary point that offset pairs with it. The offset
            /// with the smallest total wins. For example, with 4 secondary points, offset 3 and
            /// primary index 2, pj = 5 % 4 = 1. The strict comparison keeps the earliest offset on
            /// a tie.
            /// </summary>
            public static bool Align(IList<Point3D>? p, IList<Point3D>? s, out int offset, out double d)
            {
                offset = -1;
                d = double.MaxValue;
                if (p == null || p.Count == 0 || s == null || s.Count == 0) { return false; }
                // move to origin
                List<Point3D>? p_o = ToOrigin(p);
                if (p_o == null) { return false; }
                List<Point3D>? s_o = ToOrigin(s);
                if (s_o == null) { return false; }

                // find the closest
                for (int is_offset = 0; is_offset < s_o.Count; is_offset++)
                {
                    // find the S[i} - s[(i + j) % count] diff for j = 0 up to P.Count 
                    // sum those and see which of i gives us the lowest distance
                    double td = 0; // total distance
                    for (int ip = 0; ip < p_o.Count; ip++)
                    {
                        int pj = (is_offset + ip) % s_o.Count;
                        td += CustomVector.AbsDist(p_o[ip], s_o[pj]);
                    }
                    if (d > td)
                    {
                        offset = is_offset;
                        d = td;
                    }
                }
                return s.IsValidIndex(offset) && d != double.MaxValue;
            }
            public static bool AverageNormal(IList<Point3D>? pts, out Vector3D? normal)
            {
                normal = null;
                if (pts == null) { return false; }
                List<Vector3D> vs = new();
                // Each consecutive pair gives one unit segment direction. Null points and
                // zero-length segments are skipped, so n points give at most n - 1 directions.
                for (int i = 0; i < pts.Count - 1; i++)
                {
                    Point3D pt1 = pts[i]!;
                    Point3D pt2 = pts[i + 1]!;
                    if (pt1 == null || pt2 == null) { continue; }
                    Vector3D v = new(pts[i], pts[i + 1]);
                    if (v.IsZero) { continue; }
                    v.Normalize();
                    vs.Add(v);
                }
                return AverageNormal(vs, out normal);
            }
            /// <summary>
            /// Sums the cross products of consecutive direction vectors and normalises the sum. For
            /// example, (1,0,0) followed by (0,1,0) adds (0,0,1). At least two vectors are
            /// required. Success depends on the IsUnit check, so straight runs, or turns that
            /// cancel out, do not yield a usable normal.
            /// </summary>
            public static bool AverageNormal(IList<Vector3D?>? vs, out Vector3D? normal)
            {
                normal = null;
                if (vs == null || vs.Count < 2) { return false; }
                normal = new Vector3D();
                for (int i = 0; i < vs.Count - 1; i++)
                {
                    Vector3D v0 = vs[i]!;
                    Vector3D v1 = vs[i + 1]!;
                    if (v0 == null || v0.IsZero || v1 == null || v1.IsZero) { continue; }
                    normal += Vector3D.Cross(v0, v1);
                }
                normal!.Normalize();
                return normal != null && normal.IsUnit;
            }
            /// <summary>
            /// Compares the turning normals of two polylines. A positive dot product sets fwd. The
            /// method returns false when the absolute dot product is at most 1e-6, because
            /// near-perpendicular normals give no clear direction.
            /// </summary>
            public static bool IsForward(IList<Point3D>? p, IList<Point3D>? s, out bool fwd)
            {
                fwd = false;
                if (p == null || p.Count == 0 || s == null || s.Count == 0) { return false; }
                if (!AverageNormal(p, out Vector3D? ap) || !AverageNormal(s, out Vector3D? aq))
                {
                    return false;
                }
                double d = Vector3D.Dot(ap!, aq!);
                fwd = d > 0;
                return Math.Abs(d) > 1e-6;
            }
            /// <summary>
            /// For each primary point it finds the nearest secondary point, then keeps the pair
            /// with the smallest distance as (primary index, secondary index, distance). Distances
            /// are measured between the original points; the centred lists only set the loop
            /// bounds.
            /// </summary>
            public static bool Align3(IList<Point3D>? p, IList<Point3D>? s, out Tuple<int, int, double>? nearest_psd)
            {
                nearest_psd = null;
                if (p == null || p.Count == 0 || s == null || s.Count == 0) { return false; }
                // move to origin
                List<Point3D>? p_o = ToOrigin(p);
                if (p_o == null) { return false; }
                List<Point3D>? s_o = ToOrigin(s);
                if (s_o == null) { return false; }

                // return index of smallest distance
                for (int p_offset = 0; p_offset < p_o.Count; p_offset++)
                {
                    if (p[p_offset] == null)
                    {
                        continue;
                    }
                    double cd = double.MaxValue;    // closest distance
                    // ncpi stays -1 when every secondary point is null. Such a tuple fails the
                    // final index check, so the result is false.
                    int ncpi = -1;  // nrarest closest point index
                    for (int ipt = 0; ipt < s_o.Count; ipt++)
                    {
                        if (s[ipt] == null)
                        {
                            continue;
                        }
                        double d = CustomVector.AbsDist(p[p_offset], s[ipt]);
                        // Because equal distances are not skipped, the last secondary point at the
                        // minimum distance wins. Across primary points the strict test keeps the
                        // first one.
                        if (cd < d) { continue; }
                        cd = d;
                        ncpi = ipt;
                    }
                    if (nearest_psd == null || cd < nearest_psd.Item3)
                    {
                        nearest_psd = new Tuple<int, int, double>(p_offset, ncpi, cd);
                    }
                }
                return nearest_psd != null && p.IsValidIndex(nearest_psd.Item1) && s.IsValidIndex(nearest_psd.Item2) && nearest_psd.Item3 != double.MaxValue;
            }
            /// <summary>
            /// Finds the closest primary and secondary pair over all point pairs. It then strips
            /// the closing point from each closed list and rotates both lists to start at that
            /// pair. It returns whether the pair is valid.
            /// </summary>
            public static bool Align4(IList<Point3D>? p, IList<Point3D>? s)
            {
                // start by checking that points are not null and count isnt zero
                if (p == null || p.Count == 0 || s == null || s.Count == 0)
                {
                    return false;
                }

                // move to origin
                List<Point3D>? p_o = ToOrigin(p);
                if (p_o == null)
                {
                    return false;
                }
                List<Point3D>? s_o = ToOrigin(s);
                if (s_o == null)
                {
                    return false;
                }

                // find closest index from primary to secondary
                // and construct a mapping
                Tuple<int, int, double>? nearest_psd = null;
                // Every (i, j) pair is visited once, so Add never meets a duplicate key. Tuple
                // keys compare by value.
                Dictionary<Tuple<int, int>, double> dists = new();
                for (int i = 0; i < p_o.Count; i++)
                {
                    if (p[i] == null) { continue; }
                    for (int j = 0; j < s_o.Count; j++)
                    {
                        if (s[j] == null) { continue; }
                        double d = CustomVector.AbsDist(p[i], s[j]);
                        dists.Add(new Tuple<int, int>(i, j), d);
                        if (nearest_psd == null || d < nearest_psd.Item3) { nearest_psd = new Tuple<int, int, double>(i, j, d); }
                    }
                }

                // determine closed state for processing
                bool primary_closed = CustomVector.AreTheSame(p.First(), p.Last(), 1e-6);
                // A list counts as closed when its first and last points coincide within 1e-6.
                // This decides whether PreProc drops the final point and whether
                // UpdateStartingPoint appends it again.
                bool secondary_closed = CustomVector.AreTheSame(s.First(), s.Last(), 1e-6);
                if (!PreProc(p, primary_closed, out List<Point3D>? primary)
                    || !PreProc(s, secondary_closed, out List<Point3D>? secondary)
                )
                {
                    return false;
                }


                // update points starting closest point
                if (
                    !UpdateStartingPoint(primary, nearest_psd!.Item1, primary_closed, out primary)
                    || !UpdateStartingPoint(secondary, nearest_psd.Item2, secondary_closed, out secondary)
                )
                {
                    return false;
                }

                return nearest_psd != null && p.IsValidIndex(nearest_psd.Item1) && s.IsValidIndex(nearest_psd.Item2) && nearest_psd.Item3 != double.MaxValue;
            }

            /// <summary>
            /// Rotates the list so that pts[index] comes first. For example, [A,B,C,D] with index 2
            /// gives [C,D,A,B], and closed adds C again to give [C,D,A,B,C]. It needs at least two
            /// points and a valid index.
            /// </summary>
            public static bool UpdateStartingPoint(IList<Point3D>? pts, int index, bool closed, out List<Point3D>? updated)
            {
                updated = null;
                if (pts == null || pts.Count < 2 || !pts.IsValidIndex(index))
                {
                    return false;
                }

                updated = new List<Point3D>();
                for (int i = 0; i < pts.Count; i++)
                {
                    int j = (i + index) % pts.Count;
                    updated.Add(pts[j]);
                }
                // close it if necessary
                if (closed)
                {
                    updated.Add(updated.First());
                }

                return updated != null && updated.Count > 1;

            }

        }
        #endregion

        #region Laplacian

        /// <summary>
        /// Smooths each selected mesh with either estimated or user-entered Laplacian parameters,
        /// and adds every smoothed copy as its own undoable result.
        /// </summary>
        public class LaplacianSmoothingUIC : WithSelectionUIC, ICommandLineUIC
        {
            public LaplacianSmoothingUIC(Workspace context) : base(context, nameof(LaplacianSmoothingUIC)) { }

            public override void Execute(object parameter)
            {
                // ask the user what settings they want
                MessageBoxResult option = MessageBox.Show(
                    "Would you like to have the smoothing parameters automatically determined for you?",
                    "Auto Estimte Smoothing Parameters",
                    MessageBoxButton.YesNoCancel
                    );

                // Cancel stops the command. Yes keeps one iteration and estimates the coefficient
                // for each mesh. No prompts for both values.
                if (option == MessageBoxResult.Cancel)
                {
                    return;
                }
                double smoothingCoefficient = 0;
                int smoothingIterations = 1;
                // we wil run this with default settings if we estimate
                if (option == MessageBoxResult.No)
                {

                    MessageBox.Show($"Please specify the two following parameters for Laplacian Smoothing:\n\nFirst value is rate smoothing amount\nSecond value is number of iterations\nExample: 0.1 1",
                         "Laplacian Smoothing", MessageBoxButton.OK);

                    UserInterface.EditTextPopup etp = new(Application.Current.MainWindow);

                    etp.ShowDialog();
                    if (!etp.ModelessResult)
                    {
                        return; // when they cancel
                    }
                    // The input is split on spaces or commas, and exactly two tokens are required.
                    // For example, "0.1 1" passes, but "0.1, 1" splits into "0.1", "" and "1" and
                    // is rejected.
                    string[]? split = etp.new_ent_name?.Split(new char[] { ' ', ',' });
                    if (split == null || split.Length != 2)
                    {
                        MessageBox.Show("Invalid input");
                        return;
                    }
                    // Parsing uses the current culture, so the decimal separator follows the
                    // machine's settings.
                    if (!double.TryParse(split.First(), out smoothingCoefficient) ||
                        !int.TryParse(split.Last(), out smoothingIterations)
                        )
                    {
                        MessageBox.Show("Invalid parameters");
                        return;
                    }
                }


                Mesh? smoothed = null;
                // Only selected nodes whose CleanEntity is a Mesh are smoothed. A mesh that fails
                // to smooth is skipped without a message.
                foreach (Mesh m in this.UID2GN.Values.Select(gn => gn.CleanEntity).OfType<Mesh>())
                {
                    if (option == MessageBoxResult.Yes)
                    {
                        // The estimate is recomputed for each mesh, so each mesh is scaled by its
                        // own edge metric.
                        smoothingCoefficient = estimate_smoothing_rate(m);
                    }
                    if (!Laplacian.Smooth(m, smoothingCoefficient, smoothingIterations, out smoothed))
                    {
                        continue;
                    }
                    UndoableAction action = new AddPrimitiveGeomAction(GeomGraph, "Laplacian", null, smoothed, "Geology");
                    UndoRedo.DoAction(action);
                }
            }

            /// <summary>
            /// Returns the average-length metric over the mesh triangles times the scalar. For
            /// example, a metric of 2.0 with the default 0.1 gives a rate of 0.2.
            /// </summary>
            private static double estimate_smoothing_rate(Mesh mesh, double scalar = 0.1)
            {
                double avgEdgeLength =
                CM2Util.Metric.WeightedLength(
                    CM2Util.Metric.LengthType.Avg,
                    mesh?.Triangles,
                    mesh?.Vertices);
                return avgEdgeLength * scalar;
            }
        }
        #endregion External Shell



        /// <summary>
        /// Calculates a list of external face's that form a shell around a project geometry
        /// </summary>
        public class ExternalShellUIC : GenericUIC, ICommandLineUIC
        {
            public ExternalShellUIC(Workspace context) : base(context) { }

            /// <summary>
            /// Reads ExternalShell only to trigger its computation inside the benchmark. The value
            /// is discarded and only the timing report remains.
            /// </summary>
            public override void Execute(object parameter)
            {
                Benchmark begin = new();
                begin.Start();
                _ = GeomGraph.ExternalShell;
                begin.Report(true, false);
            }


        }

        public partial class MarchingCubeUIC : GenericUIC, ICommandLineUIC
        {
            public MarchingCubeUIC(Workspace context) : base(context) { }

        }

        /// <summary>
        /// A command to check if vertex ordering of triangles contained in geom graph nodes is consistent
        /// </summary>
        public class CheckTriangleNormalConsistencyUIC : WithSelectionUIC, ICommandLineUIC
        {
            public CheckTriangleNormalConsistencyUIC(Workspace context) : base(context) { }

            /// <summary>
            /// Checks every selected node that has mesh triangles with AnyFlip. A message appears
            /// only for nodes that are flagged, so a fully consistent selection shows nothing.
            /// </summary>
            public override void Execute(object parameter)
            {
                foreach (KeyValuePair<string, GeometryNode> kv in this.UID2GN.Where(kv => kv.Value?.Sub?.Mesh?.Ts != null))
                {
                    if (MeshUtility.AnyFlip(kv.Value!.Sub!.Mesh!.Ts, true))
                    {
                        MessageBox.Show($"{kv.Value.Name} has inconsistent triangle normals");
                    }
                }
            }
        }

        public class CheckTerrainTriangleNormalConsistencyUIC : WithSelectionUIC, ICommandLineUIC
        {

            public CheckTerrainTriangleNormalConsistencyUIC(Workspace context) : base(context) { }


            /// <summary>
            /// Tries to reorient each selected node's clean mesh by winding number. A successful
            /// result is added as a separate "processed" construction-role geometry. A node that
            /// cannot be repaired gets a message and is skipped.
            /// </summary>
            public override void Execute(object parameter)
            {
                Mesh? m = null;
                foreach (KeyValuePair<string, GeometryNode> kv in this.UID2GN.Where(kv => kv.Value?.Sub?.Mesh?.Ts != null))
                {

                    // this point we can standardize vertex ordering through a consistency winding check
                    if (!LORRAVIA.Terrain.SurfaceUtility.CheckAndRepairTriangleConsistencyByWindingNumber(kv.Value.CleanEntity as Mesh, out m))
                    {
                        MessageBox.Show($"{kv.Value.Name} has inconsistent triangle normals and cannot be consistently oriented");
                        continue;
                    }
                    AddPrimitiveGeomAction action = new(GeomGraph, "processed", null, m!, CAD3DGraph.CONSTRUCTION_ROLE);
                    UndoRedo.DoAction(action);
                }

            }
        }



        
    }

}
