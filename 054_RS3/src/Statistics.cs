/*
 * Keeps a running minimum and maximum triangle edge length across any number of meshes, widening
 * the range with each update and writing both values to the trace output on request.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using static EntityOperators.MeshUtility;
using System;
using System.Linq;
using System.Diagnostics;

namespace RS3
{
    public class Statistics
    {
        private double min_len;
        private double max_len;
        public Statistics()
        {
            // Both bounds start at the opposite extremes, so the first update replaces them; until
            // then Print shows those extremes.
            min_len = Double.MaxValue;
            max_len = Double.MinValue;
        }

        public void UpdateWith(Mesh mm)
        {
            var edge_lens = Edge.EdgeLength(mm.Triangles, mm.Vertices);
            UpdateWith(edge_lens.Min(), edge_lens.Max());
        }

        public void UpdateWith(double min_lenu, double max_lenu)
        {
            min_len = Math.Min(min_lenu, min_len);
            max_len = Math.Max(max_lenu, max_len);
        }

        public void Print()
        {
            Trace.WriteLine("min len: " + min_len.ToString());
            Trace.WriteLine("max len: " + max_len.ToString());
        }
    }
}
