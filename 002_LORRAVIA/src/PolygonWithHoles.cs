/*
 * Holds one polygon as an outer boundary point list plus a list of hole loops; the parameterless
 * constructor starts both empty, and the other keeps the given lists.
 */
using System.Collections.Generic;
using System.Windows;

namespace LORRAVIA
{
    public class PolygonWithHoles
    {
        public PolygonWithHoles()
        {
            Boundary = new List<Point>();
            Holes = new List<List<Point>>();
        }

        public PolygonWithHoles(List<Point> boundary, List<List<Point>> holes)
        {
            Boundary = boundary;
            Holes = holes;
        }

        public List<Point> Boundary { get; set; }
        public List<List<Point>> Holes { get; set; }
    }
}
