/*
 * Scatters glyph points along a node's edge segments so that sparse regions get relatively more
 * than crowded ones. Segments go into an R-tree, each one's weight comes from the nearby length
 * and search-box volume, and a Poisson draw per segment picks its count. The fixed seed makes
 * repeated calls draw the same random sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using Dallatix.RTree;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public class EdgeView
    {
        public static void setDrawPoints(GeometryNode node, List<LinearPath> lineSegments, int meanNumberOfGlyphsForEdges, List<Point3D> draw_pts)
        {
            draw_pts.Clear();
            // The mesh only supplies the scene's bounding box, used for the overall size and the
            // search margin.
            Mesh m = Geometer.ConvertToMesh(node.GeomGraph.ExternalShell, null, false, true);
            m.Regen(0.1);
            double maximumSceneSize = 0;

            var MaxE = m.BoxMax;
            var MinE = m.BoxMin;
            // Ten times the summed box extents: a 4 x 4 x 4 box gives 120.
            maximumSceneSize = 10 * (Math.Abs(MaxE.X - MinE.X) + Math.Abs(MaxE.Y - MinE.Y) + Math.Abs(MaxE.Z - MinE.Z));
            Random r = new Random(1987);

            RTree<LinearPath> tree = new RTree<LinearPath>();
            double total_edge_length = 0;
            foreach (LinearPath line_segment in lineSegments)
            {
                Rectangle rect = new Rectangle(line_segment.StartPoint.X, line_segment.StartPoint.Y, line_segment.EndPoint.X, line_segment.EndPoint.Y, line_segment.StartPoint.Z, line_segment.EndPoint.Z);
                tree.Add(rect, line_segment);
                total_edge_length += line_segment.Length();
            }

            var sceneVolume = m.BoxSize.X * m.BoxSize.Y * m.BoxSize.Z;
            var finernessFactor = 5000;
            // Cube root of volume over 5000 gives the margin: a 10 x 10 x 10 box gives 1000 / 5000
            // = 0.2, about 0.58.
            var sceneFinerness = Math.Pow((sceneVolume / finernessFactor), 0.333);
            var margin = sceneFinerness;


            List<Tuple<double, double, Point3D, Vector3D>> pt_generate_ref = new List<Tuple<double, double, Point3D, Vector3D>>();
            foreach (LinearPath line_segment in lineSegments)
            {
                Point3D start_point = line_segment.StartPoint;
                Point3D end_point = line_segment.EndPoint;

                Vector3D length_vector = new Vector3D(start_point, end_point);
                // Normalize fails on a zero-length segment, which then gets no weight and no
                // points.
                bool success = length_vector.Normalize();
                if (success)
                {
                    Rectangle rec = new Rectangle(Math.Min(start_point.X, end_point.X)- margin, Math.Min(start_point.Y, end_point.Y) - margin
                        , Math.Max(start_point.X, end_point.X) + margin, Math.Max(start_point.Y, end_point.Y) + margin,
                        Math.Min(start_point.Z, end_point.Z) - margin, Math.Max(start_point.Z, end_point.Z) + margin
                        );
                    List<LinearPath> lines_in_rect = tree.Intersects(rec);
                    double[] max = rec.getMaximumArray();
                    double[] min = rec.getMinimumArray();
                    double local_volume = (max[0] - min[0]) * (max[1] - min[1]) * (max[2] - min[2]);

                    double local_edge_length = 0;
                    foreach (LinearPath nearby_line_segment in lines_in_rect)
                    {
                        Point3D near_start = new Point3D(nearby_line_segment.StartPoint.X, nearby_line_segment.StartPoint.Y, nearby_line_segment.StartPoint.Z);
                        Point3D near_end = new Point3D(nearby_line_segment.EndPoint.X, nearby_line_segment.EndPoint.Y, nearby_line_segment.EndPoint.Z);
                        if (near_start != null)
                            local_edge_length += Point3D.Distance(near_start, near_end);
                    }

                    var line_edge_length = line_segment.Length();
                    // The segment's share of nearby length times the box volume, so a lone segment
                    // outweighs one among many neighbours.
                    var volume_weight = line_edge_length / local_edge_length;
                    pt_generate_ref.Add(new Tuple<double, double, Point3D, Vector3D>(volume_weight * local_volume, line_edge_length, start_point, length_vector));
                }
            }

            double sum = 0;
            pt_generate_ref.ForEach(x => sum += x.Item1);
            // When no weight is positive, such as a scene flat along one axis where every box
            // volume is zero, lengths are used.
            bool useLength = !(sum > 0);
            if (useLength) { sum = 0; pt_generate_ref.ForEach(x => sum += x.Item2); }

            // Total length 20 against size 120 gives 1/6; capped at 1.
            double sceneFillingFactor = total_edge_length / maximumSceneSize;
            if (1 < sceneFillingFactor) sceneFillingFactor = 1;
            // Dividing by the sum makes the Poisson means add up to factor times glyph mean, about
            // 8.3 for a mean of 50.
            double pt_generate = sceneFillingFactor * meanNumberOfGlyphsForEdges / sum;
            bool create_pt = false;
            for (int i = 0; i < pt_generate_ref.Count; i++)
            {
                var data = pt_generate_ref[i];
                double Vpartition = useLength ? data.Item2 : data.Item1;
                double line_length = data.Item2;
                Point3D start_pt = data.Item3;
                Vector3D line_vector = data.Item4;

                // Expected count for this segment is its share of the summed weighted volume (or of
                // the summed length when all volumes are zero) times the scaled glyph mean, drawn as
                // a Poisson count.
                int pt_on_selected_edge = NumericalDataSet.generatePoisson(pt_generate * Vpartition, r);
                for (int j = 0; j < pt_on_selected_edge; j++)
                {
                    // Point j falls randomly inside the j-th of n equal slices, spreading points
                    // without clumps.
                    Point3D new_pt = ((r.NextDouble() + j) / pt_on_selected_edge) * line_length * line_vector + start_pt;
                    draw_pts.Add(new_pt);
                    create_pt = true;
                }
            }
            // If every draw gave zero, the first usable segment's midpoint still yields one glyph.
            if (create_pt == false && pt_generate_ref.Any())
            {
                var data = pt_generate_ref[0];
                Point3D new_pt = data.Item3 + 0.5 * data.Item2 * data.Item4;
                draw_pts.Add(new_pt);
            }
        }
    }
}
