/*
 * Splits a linear support, both its straight path and its 3D view solid, into pieces according to
 * the excavated volumes the path passes through. SplitLinearSupportPathWithExcavatedVolumes first
 * intersects the path segment with the meshes of closed geology or excavation volumes that are
 * excavated before the support's removal stage. Each crossing becomes a parameter interval on the
 * segment; overlapping intervals are merged and the gaps between them are filled, so the intervals
 * cover 0 to 1 in order. SplitLinearSupportWithExcavatedVolumes walks those intervals and cuts the
 * solid with a plane at each interval boundary. Each piece's EntityData receives the excavating
 * stage of its interval, or Stage.AFTER_LAST.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
    public class BoundaryApplicationUtilities
    {
        /// <summary>
        /// Returns the view solid split into one piece per path partition, in path order. The input
        /// solid is cut in place and reused as the first piece; later pieces are clones. With zero
        /// or one partition the solid is returned uncut, with only its EntityData set.
        /// </summary>
        public static List<Solid> SplitLinearSupportWithExcavatedVolumes(Solid linearSupportViewEntity, Segment3D linearSupportPath,
                                                                         BoundaryApplicationDuration duration, IStagedProject proj, CAD3DGraph geom_graph)
        {
            var split_support_view_solids = new List<Solid>();

            var list_of_linear_support_partition =
                SplitLinearSupportPathWithExcavatedVolumes(linearSupportPath, duration, proj, geom_graph);

            // SplitLinearSupportPathWithExcavatedVolumes returns at least one partition on every
            // path shown, so this branch is not reached from it; an empty result would leave the
            // solid whole and tagged Stage.AFTER_LAST.
            if (list_of_linear_support_partition.Count < 1)
            {
                linearSupportViewEntity.EntityData = Stage.AFTER_LAST;

                split_support_view_solids.Add(linearSupportViewEntity);

                return split_support_view_solids;
            }
            else if (list_of_linear_support_partition.Count == 1)
            {
                // A single partition necessarily spans 0 to 1 after gap filling, so no cut is
                // needed and the whole solid takes that partition's stage.
                linearSupportViewEntity.EntityData = list_of_linear_support_partition.First().ExcavationStage;

                split_support_view_solids.Add(linearSupportViewEntity);

                return split_support_view_solids;
            }

            // Seeds the list with the whole solid. Each loop pass replaces the last element by its
            // two halves, so after k passes the list holds k+1 pieces and the last one is still
            // uncut past the latest boundary.
            linearSupportViewEntity.EntityData = Stage.AFTER_LAST;

            split_support_view_solids.Add(linearSupportViewEntity);

            // One pass per boundary between consecutive partitions. For example, partitions
            // [0,0.2] kept, [0.2,0.5] excavated and [0.5,1] kept give cuts at t = 0.2 and t = 0.5,
            // and three pieces tagged AFTER_LAST, the excavated stage, and AFTER_LAST.
            for (int i = 0; i < list_of_linear_support_partition.Count - 1; ++i)
            {
                Solid previousViewSolid = split_support_view_solids.Last();

                // Cloned before the cut so the clone still holds the far side; it also inherits
                // previousViewSolid's current EntityData.
                Solid newViewSolid = previousViewSolid.Clone() as Solid;

                Point3D newPlaneOrigin = linearSupportPath.PointAt(list_of_linear_support_partition[i].tEnd);
                // Uses the normal of the volume face that ends partition i. If that partition has
                // none, as filler partitions never do, it uses the face that starts partition i+1.
                Vector3D newPlaneNormal = list_of_linear_support_partition[i].EndTriangleDirection != null ?
                    list_of_linear_support_partition[i].EndTriangleDirection : list_of_linear_support_partition[i + 1].StartTriangleDirection;

                var newToEnd = new Vector3D(newPlaneOrigin, linearSupportPath.PointAt(list_of_linear_support_partition[i + 1].tEnd));

                // Orients the normal from the boundary toward the end of partition i+1. The two
                // solids are then cut by opposite planes through the same point, so they keep
                // complementary halves with a consistent orientation along the path.
                if (Vector3D.Dot(newPlaneNormal, newToEnd) <= 0.0)
                {
                    newPlaneNormal.Negate();
                }

                previousViewSolid.CutBy(new Plane(newPlaneOrigin, newPlaneNormal));

                newViewSolid.CutBy(new Plane(newPlaneOrigin, -1.0 * newPlaneNormal));

                if (split_support_view_solids.Count > 0)
                {
                    // Drops previousViewSolid from the end so that it can be re-added in order,
                    // followed by its far half.
                    split_support_view_solids.Remove(split_support_view_solids.Last());
                }

                // Only an excavated partition retags: its piece takes the partition's stage and
                // the remainder resets to AFTER_LAST. For kept partitions both halves keep the tag
                // they already carry.
                if (list_of_linear_support_partition[i].IsRemoved)
                {
                    previousViewSolid.EntityData = list_of_linear_support_partition[i].ExcavationStage;
                    newViewSolid.EntityData = Stage.AFTER_LAST;
                }

                split_support_view_solids.Add(previousViewSolid);
                split_support_view_solids.Add(newViewSolid);
            }

            // The final, uncut piece belongs to the last partition.
            split_support_view_solids.Last().EntityData = list_of_linear_support_partition.Last().ExcavationStage;

            return split_support_view_solids;
        }

        /// <summary>
        /// Returns the path as parameter intervals over [0,1], sorted by tStart, contiguous and
        /// covering the whole segment. Excavated intervals carry IsRemoved true and their volume's
        /// stage; fillers carry IsRemoved false and AFTER_LAST.
        /// </summary>
        public static List<LinearSupportPartition> SplitLinearSupportPathWithExcavatedVolumes(Segment3D linearSupportPath,
                                                                                              BoundaryApplicationDuration duration, IStagedProject proj, CAD3DGraph geom_graph)
        {
            var excavated_segments = new List<LinearSupportPartition>();
            foreach (GeometryNode node in geom_graph.getExternalVolumeLeaves())
            {
                // Only closed geology or excavation volumes are considered, because the inside
                // tests below rely on a closed surface.
                if (!(CAD3DGraph.IsGeologyRole(node.Role) || CAD3DGraph.IsExcavationRole(node.Role)) ||
                    !Geometer.IsClosedSurface(node.CleanEntity))
                {
                    continue;
                }

                Stage volume_excavation_stage = node.get_first_excavated_stage(proj,
                                                                               duration.InstallationStage, duration.RemovalStage);
                // A volume excavated at or after the support's removal stage is skipped.
                if (proj.lessThanOrEqual(duration.RemovalStage, volume_excavation_stage))
                {
                    continue;
                }

                var mesh = Geometer.ConvertToMesh(node.CleanEntity);

                var box_min = mesh.BoxMin;
                var box_max = mesh.BoxMax;

                // Builds the segment's axis-aligned box from per-axis minima and maxima, since P0
                // and P1 can lie in any order. If this box misses the mesh box, no crossing is
                // possible.
                var supportStart = new Point3D(
                                         Math.Min(linearSupportPath.P0.X, linearSupportPath.P1.X),
                                         Math.Min(linearSupportPath.P0.Y, linearSupportPath.P1.Y),
                                         Math.Min(linearSupportPath.P0.Z, linearSupportPath.P1.Z));

                var supportEnd = new Point3D(
                                     Math.Max(linearSupportPath.P0.X, linearSupportPath.P1.X),
                                     Math.Max(linearSupportPath.P0.Y, linearSupportPath.P1.Y),
                                     Math.Max(linearSupportPath.P0.Z, linearSupportPath.P1.Z));

                if (!Utility.DoOverlap(box_min, box_max, supportStart, supportEnd))
                {
                    continue;
                }

                // A segment with both ends inside one volume is treated as wholly excavated by it.
                // All partitions gathered so far are discarded and the single 0-to-1 partition is
                // returned at once, without looking at further volumes.
                if (mesh.IsPointInside(linearSupportPath.P0) && mesh.IsPointInside(linearSupportPath.P1))
                {
                    var whole_segment = new LinearSupportPartition(0.0, 1.0, null, null, true, volume_excavation_stage);

                    excavated_segments.Clear();
                    excavated_segments.Add(whole_segment);

                    return excavated_segments;
                }

                // Triangle scan. A volume yields at most one partition: either from an inside
                // endpoint to the first hit, or between the first two hits in triangle order.
                Point3D prev_intersection = null;
                Vector3D prev_normal = null;
                for (int i = 0; i < mesh.Triangles.Length; ++i)
                {
                    var triangle = mesh.Triangles[i];

                    if (linearSupportPath.IntersectWith(
                        mesh.Vertices[triangle.V1],
                        mesh.Vertices[triangle.V2],
                        mesh.Vertices[triangle.V3],
                        out var intersection))
                    {
                        // Unnormalised face normal from the triangle winding (V1V2 × V1V3). The
                        // partition constructor normalises it, and the solid cut later reorients
                        // it.
                        var normal = Vector3D.Cross(
                                  new Vector3D(mesh.Vertices[triangle.V1], mesh.Vertices[triangle.V2]),
                                  new Vector3D(mesh.Vertices[triangle.V1], mesh.Vertices[triangle.V3]));

                        // With an inside endpoint, the first other hit closes the excavated
                        // stretch. The constructor orders the endpoint and the hit by parameter,
                        // so either end may be passed first.
                        if (mesh.IsPointInside(linearSupportPath.P0) && intersection != linearSupportPath.P0)
                        {
                            excavated_segments.Add(
                                new LinearSupportPartition(linearSupportPath, linearSupportPath.P0, intersection, null,
                                                           normal, true, volume_excavation_stage));
                            break;
                        }
                        else if (mesh.IsPointInside(linearSupportPath.P1) && intersection != linearSupportPath.P1)
                        {
                            excavated_segments.Add(
                                new LinearSupportPartition(linearSupportPath, linearSupportPath.P1, intersection, null,
                                                           normal, true, volume_excavation_stage));
                            break;
                        }
                        else if (prev_intersection != null)
                        {
                            excavated_segments.Add(
                                new LinearSupportPartition(
                                    linearSupportPath, prev_intersection, intersection, prev_normal,
                                    normal, true, volume_excavation_stage));
                            break;
                        }
                        else
                        {
                            // Copies the first hit, which waits for a second hit to close the
                            // stretch between the two crossings.
                            prev_intersection = new Point3D(intersection.X, intersection.Y, intersection.Z);
                            prev_normal = normal;
                        }
                    }
                }
            }

            if (excavated_segments.Count < 1)
            {
                // With no excavated stretch, a single whole-path partition is returned, with
                // IsRemoved true and Stage AFTER_LAST.
                var whole_segment = new LinearSupportPartition(0.0, 1.0, null, null, true, Stage.AFTER_LAST);

                excavated_segments.Add(whole_segment);

                return excavated_segments;
            }

            excavated_segments.Sort((LinearSupportPartition a, LinearSupportPartition b) =>
            {
                if (a.tStart > b.tStart) { return 1; }
                else if (a.tStart < b.tStart) { return -1; }
                else { return 0; }
            });

            var remove = new List<LinearSupportPartition>();

            // tmax starts below the first tStart, so partition 0 always heads a merge; after that,
            // a partition heads one only if it starts past the furthest end reached. Example:
            // [0.1,0.3], [0.2,0.5] and [0.45,0.6] become [0.1,0.6]. Here j=1 raises tEnd to 0.5,
            // then j=2 (0.45 ≤ 0.5) raises it to 0.6, and both are queued for removal.
            double tmax = excavated_segments[0].tStart - 1;
            for (int i = 0; i < excavated_segments.Count; ++i)
            {
                if (excavated_segments[i].tStart > tmax)
                {
                    for (int j = i + 1; j < excavated_segments.Count; ++j)
                    {
                        if (excavated_segments[j].tStart <= excavated_segments[i].tEnd)
                        {
                            // The head keeps its own stage and triangle normals; only its tEnd
                            // grows.
                            excavated_segments[i].tEnd = Math.Max(excavated_segments[i].tEnd, excavated_segments[j].tEnd);
                            remove.Add(excavated_segments[j]);
                        }
                    }

                    tmax = excavated_segments[i].tEnd;
                }
            }

            // Removal waits until after the loop so that indexes stay valid while merging.
            remove.ForEach(s => excavated_segments.Remove(s));

            // Filler partitions (IsRemoved false, no normals, AFTER_LAST) cover any gap before the
            // first stretch, between neighbours and after the last. Gaps are detected by exact
            // comparison, so one stretch [0.2,0.5] yields [0,0.2], [0.2,0.5] and [0.5,1].
            var extraSubSupport = new List<LinearSupportPartition>();

            if (excavated_segments[0].tStart != 0.0)
            {
                extraSubSupport.Add(new LinearSupportPartition(0.0, excavated_segments[0].tStart, null, null, false, Stage.AFTER_LAST));
            }

            for (int i = 0; i < excavated_segments.Count - 1; ++i)
            {
                if (excavated_segments[i].tEnd != excavated_segments[i + 1].tStart)
                {
                    extraSubSupport.Add(new LinearSupportPartition(excavated_segments[i].tEnd, excavated_segments[i + 1].tStart, null, null, false, Stage.AFTER_LAST));
                }
            }

            if (excavated_segments[excavated_segments.Count - 1].tEnd != 1.0)
            {
                extraSubSupport.Add(new LinearSupportPartition(excavated_segments[excavated_segments.Count - 1].tEnd, 1.0, null, null, false, Stage.AFTER_LAST));
            }

            excavated_segments.AddRange(extraSubSupport);

            // Sorts again so that the fillers sit between the stretches they separate.
            excavated_segments.Sort((LinearSupportPartition a, LinearSupportPartition b) =>
            {
                if (a.tStart > b.tStart) { return 1; }
                else if (a.tStart < b.tStart) { return -1; }
                else { return 0; }
            });

            return excavated_segments;
        }

        /// <summary>
        /// One stretch of the support path as a parameter interval [tStart, tEnd]. It carries the
        /// unit normals of the volume faces bounding it (null where no face does), whether it is
        /// excavated, and the stage.
        /// </summary>
        public class LinearSupportPartition
        {
            /// <summary>
            /// Projects both points onto the path and stores the parameters in ascending order. The
            /// normals are swapped along with them so that each normal stays with its end; non-null
            /// normals are normalised in place.
            /// </summary>
            public LinearSupportPartition(Segment3D path, Point3D start, Point3D end, Vector3D startTriNormal, Vector3D endTriNormal,
                                          bool isRemoved, Stage excavation_stage)
            {
                var tStart = path.Project(start);
                var tEnd = path.Project(end);

                if (tStart < tEnd)
                {
                    this.tStart = tStart;
                    this.tEnd = tEnd;

                    StartTriangleDirection = startTriNormal;
                    EndTriangleDirection = endTriNormal;
                }
                else
                {
                    this.tStart = tEnd;
                    this.tEnd = tStart;

                    StartTriangleDirection = endTriNormal;
                    EndTriangleDirection = startTriNormal;
                }

                if (StartTriangleDirection != null)
                {
                    StartTriangleDirection.Normalize();
                }

                if (EndTriangleDirection != null)
                {
                    EndTriangleDirection.Normalize();
                }

                IsRemoved = isRemoved;
                ExcavationStage = excavation_stage;
            }

            /// <summary>
            /// Takes the parameters as given, with no ordering check, so callers pass start ≤ end.
            /// </summary>
            public LinearSupportPartition(double start, double end, Vector3D startTriNormal, Vector3D endTriNormal,
                                          bool isRemoved, Stage excavation_stage)
            {
                this.tStart = start;
                this.tEnd = end;

                StartTriangleDirection = startTriNormal;
                EndTriangleDirection = endTriNormal;

                if (StartTriangleDirection != null)
                {
                    StartTriangleDirection.Normalize();
                }

                if (EndTriangleDirection != null)
                {
                    EndTriangleDirection.Normalize();
                }

                IsRemoved = isRemoved;
                ExcavationStage = excavation_stage;
            }

            /// <summary>
            /// Settable so that the merge step can extend tEnd.
            /// </summary>
            public double tStart { get; set; }
            public double tEnd { get; set; }
            public bool IsRemoved { get; private set; }
            public Vector3D StartTriangleDirection { get; private set; }
            public Vector3D EndTriangleDirection { get; private set; }
            public Stage ExcavationStage { get; private set; }
        }
    }
}
