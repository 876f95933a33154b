/*
 * A LinearPath that stands for several separate polylines. It keeps their combined points for
 * bounds and its own segment list for drawing and length. The static splitter groups a set of
 * paths into clusters that touch each other, so each cluster can become one MultiLinearPath.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EntityOperators.Map;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using System.Threading.Tasks;

namespace LORRAVIA
{
    public class MultiLinearPath : LinearPath
    {
        public List<Point3D> Points { get; private set; }
        public List<LinearPath> Line_segments { get; private set; }

        /// <summary>
        /// The base path is given no vertices. All geometry lives in Points and Line_segments,
        /// which the bounding box and drawing below use instead.
        /// </summary>
        public MultiLinearPath(List<LinearPath> list) : base(new Point3D[0])
        {
            Points = new List<Point3D>();
            Line_segments = new List<LinearPath>();
            foreach (LinearPath l in list)
            {
                Line_segments.Add(l);
                Points.AddRange(l.Vertices);
            }
            this.UpdateBoundingBox((TraversalParams)null);
        }

        /// <summary>
        /// Copies each point into a new Point3D and builds a new LinearPath for each segment, so
        /// the clone has its own lists.
        /// </summary>
        protected MultiLinearPath(MultiLinearPath another) : base(another)
        {
            Points = new List<Point3D>();
            foreach (var p in another.Points)
            {
                Points.Add(new Point3D(p.X, p.Y, p.Z));
            }

            Line_segments = new List<LinearPath>();
            foreach (var l in another.Line_segments)
            {
                var l2 = new LinearPath(l.Vertices);
                Line_segments.Add(l2);
            }
        }

        /// <summary>
        /// The sum of each segment's own length. Gaps between segments are not counted.
        /// </summary>
        public double Length()
        {
            double res = 0;
            foreach (LinearPath l in Line_segments)
            {
                res += l.Length();
            }

            return res;
        }

        public override object Clone()
        {
            return new MultiLinearPath(this);
        }

        /// <summary>
        /// Returns a tiny tolerance when there are no segments, and 0.001 otherwise.
        /// </summary>
        public double getTolerance()
        {
            if (!Line_segments.Any())
                return 2.220446049250313e-16;

            return 0.001;
        }

        /// <summary>
        /// Each segment is drawn as its own line strip, so the ends of separate segments are never
        /// joined. Line weight 4 is set again on every draw.
        /// </summary>
        protected override void Draw(DrawParams data)
        {
            LineWeight = 4;
            LineWeightMethod = colorMethodType.byLayer;
            foreach (LinearPath l in Line_segments)
            {
                data.RenderContext.DrawLineStrip(l.Vertices);
            }
        }

        /// <summary>
        /// The bounds cover all stored points under the current traversal transformation. The
        /// second call overwrites the box from the first.
        /// </summary>
        protected override bool ComputeBoundingBox(TraversalParams data, out Point3D boxMin, out Point3D boxMax)
        {
            Utility.BoundingBox(Points, out boxMin, out boxMax);
            Utility.ComputeBoundingBox(data.Transformation, Points, out boxMin, out boxMax);
            return true;
        }

        /// <summary>
        /// Groups paths into clusters in which every path is linked to the others through a chain
        /// of pairwise intersections. Paths that touch nothing come back as single-item groups.
        /// Empty input gives an empty result. Because the pairs are tested in parallel, the order
        /// of groups and of paths inside a group can vary between runs.
        /// </summary>
        public static List<List<LinearPath>> SplitIntoDisjointed(List<LinearPath> input)
        {
            object lock_obj = new object();

            List<List<LinearPath>> res = new List<List<LinearPath>>();
            List<HashSet<int>> segments_to_merge = new List<HashSet<int>>();
            HashSet<int> used = new HashSet<int>();

            var n = input.Count;
            // Tests every pair i<j once. The outer range ends at n-1 exclusive because the last
            // index has no later partner.
            Parallel.For(0, n - 1,
                i => Parallel.For(i + 1, n,
                j =>
                {
                    // An intersecting pair joins the first set that already holds either index.
                    // Otherwise it starts a new set, and used records that both paths belong to
                    // some set.
                    if (input[i].IntersectWith(input[j]).Length > 0)
                    {
                        var m = segments_to_merge.Count;
                        bool added = false;
                        for (int k = 0; k < m; k++)
                        {
                            lock (lock_obj)
                            {
                                if (segments_to_merge[k].Contains(i))
                                {
                                    segments_to_merge[k].Add(j);
                                    used.Add(j);
                                    added = true;
                                    break;
                                }
                                else if (segments_to_merge[k].Contains(j))
                                {
                                    segments_to_merge[k].Add(i);
                                    used.Add(i);
                                    added = true;
                                    break;
                                }
                            }
                        }
                        if (!added)
                        {
                            lock (lock_obj)
                            {
                                HashSet<int> hs = new HashSet<int>();
                                hs.Add(i);
                                hs.Add(j);
                                used.Add(i);
                                used.Add(j);
                                segments_to_merge.Add(hs);
                            }
                        }
                    }
                }));

            // A pair can start a new set even though it links two existing ones, so overlapping
            // sets are folded together from the back. For example, {0,1} and {1,2} become {0,1,2}.
            for (int i = segments_to_merge.Count - 1; i >= 1; i--)
            {
                for (int j = i - 1; j >= 0; j--)
                {
                    if (segments_to_merge[i].Overlaps(segments_to_merge[j]))
                    {
                        segments_to_merge[j].UnionWith(segments_to_merge[i]);
                        segments_to_merge.RemoveAt(i);
                        break;
                    }
                }
            }

            foreach (HashSet<int> l in segments_to_merge)
            {
                List<LinearPath> compSegments = new List<LinearPath>();
                foreach (int i in l)
                {
                    compSegments.Add(input[i]);
                }

                res.Add(compSegments);
            }

            // Indices never recorded in used had no intersection with any other path, so each
            // becomes its own group.
            for (int i = 0; i < n; i++)
            {
                if (!used.Contains(i))
                {
                    List<LinearPath> l = new List<LinearPath>();
                    l.Add(input[i]);
                    res.Add(l);
                }
            }

            return res;
        }
    }
}
