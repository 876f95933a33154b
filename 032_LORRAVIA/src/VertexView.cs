/*
 * Thins a flat x, y, z float array into display points in draw_pts, aiming for
 * meanTotalNumberOfGlyphs well-spread points. Small inputs are copied whole; larger ones start
 * from one random point and add each next one as the best of 100 random candidates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;

namespace LORRAVIA
{
    public class VertexView
    {
        public static void setDrawPoints(float[] pointArray, List<Point3D> draw_pts, int meanTotalNumberOfGlyphs)
        {
            draw_pts.Clear();
            // Three floats per point: 150 floats (50 points) with a mean of 50 copies all 50,
            // while 153 floats goes to sampling.
            if (pointArray.Length <= 3 * meanTotalNumberOfGlyphs)
            {
                for (int i = 0; i < pointArray.Length; i += 3)
                {
                    draw_pts.Add(new Point3D(pointArray[i], pointArray[i + 1], pointArray[i + 2]));
                }
                return;
            }

            Random random = new Random();
            List<Point3D> ptVectors = new List<Point3D>();
            for (int i = 0; i < pointArray.Length; i += 3)
            {
                ptVectors.Add(new Point3D(pointArray[i], pointArray[i + 1], pointArray[i + 2]));
            }

            // Pick one point randomly
            int rand_int = (Int32)(random.NextDouble() * (ptVectors.Count - 1));
            draw_pts.Add(ptVectors.ElementAt(rand_int));
            ptVectors.RemoveAt(rand_int);

            // Choose number of remaining points so that meanTotalNumberOfGlyphs is the total number of glyphs
            for (int j = 0; j < meanTotalNumberOfGlyphs - 1; j++)
            {
                // Try 100 times to find a good point - heuristically the suggested implementation
                int best_i = -1;
                // A candidate scores its distance to the nearest chosen point and the largest
                // score wins; candidates may repeat, and the unseeded Random makes results differ
                // between calls.
                double best_pt_dist = double.MinValue;
                for (int i = 0; i < 100; i++)
                {
                    rand_int = random.Next(ptVectors.Count);
                    var newPt = ptVectors.ElementAt(rand_int);
                    double pt_dist = double.MaxValue;
                    for (int k = 0; k < draw_pts.Count; k++)
                    {
                        var dist = Point3D.Distance(draw_pts.ElementAt(k), newPt);
                        if (dist < pt_dist) pt_dist = dist;
                    }
                    if (pt_dist > best_pt_dist)
                    {
                        best_i = rand_int;
                        best_pt_dist = pt_dist;
                    }
                }
                draw_pts.Add(ptVectors[best_i]);
                ptVectors.RemoveAt(best_i);
            }
        }
    }
}
