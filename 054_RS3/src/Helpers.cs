using System.Linq;
using System.Collections.Generic;
using ClipperLib;
using System;

using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace RS3
{
    public static partial class Helpers
    {
        /// <summary> Conversion ratio between coordinates space used by numeric values and clipper values </summary>
        private const long CLIPPER_RATIO = 65536;
        /// <summary> How close values need to be to be considered equal </summary>
        private const double TOLERANCE = 0.0000152587890625;

        /// <summary> Converts Clipper polygons to user-facing polygons </summary>
        /// <param name="paths"> list of polygons in clipper representation </param>
        public static List<List<Point3D>> ConvertCPathsToPointCollections(List<List<IntPoint>> paths)
        {
            List<List<Point3D>> polygons = new List<List<Point3D>>();
            foreach (var path in paths)
            {
                // Dividing by CLIPPER_RATIO undoes the scaling, so 131072 becomes 2.0; Z is not
                // carried through Clipper and comes back as zero.
                var points = path.Select(point => { return new Point3D(point.X / (double)CLIPPER_RATIO, point.Y / (double)CLIPPER_RATIO); }).ToList();
                //Clipper ignores first point, so add it again to make closed out of it
                points.Add(points[0]);

                // Each output polygon is closed, with its first point repeated at the end.
                polygons.Add(new List<Point3D>(points));
            }
            return polygons;
        }

        /// <summary> Converts user-facing polygons to Clipper polygons </summary>
        /// <param name="polygons"> list of polygons with first and last points equal </param>
        public static List<List<IntPoint>> ConvertPointCollectionsToCPaths(List<List<Point3D>> polygons)
        {
            List<List<IntPoint>> paths = new List<List<IntPoint>>();
            //set scaling factor to increase precision
            foreach (var polygon in polygons)
            {
                List<IntPoint> path = new List<IntPoint>();
                foreach (var point in polygon)
                {
                    //turns out this clipper library works only with integers
                    path.Add(new IntPoint(Convert.ToInt64(point.X * CLIPPER_RATIO), Convert.ToInt64(point.Y * CLIPPER_RATIO)));
                }
                paths.Add(path);
            }
            return paths;
        }

        /// <summary> Returns the angle defined by two vectors </summary>
        /// <param name="v1"> first vector</param>
        /// <param name="v2"> second vector</param>
        public static double AngleBetweenVectors(Vector3D v1, Vector3D v2)
        {
            double dot = Vector3D.Dot(v1, v2);
            double lengthProduct = v1.Length * v2.Length;
            double quotient = dot / lengthProduct;
            // The cosine is clamped for parallel and antiparallel vectors, returning 0 and pi,
            // which keeps Acos away from values slightly beyond [-1, 1]. A
            // zero-length vector gives NaN here, which the second test takes as parallel (0).
            if (approxGreaterThanEquals(-1, quotient)) return Math.PI;
            if (approxGreaterThanEquals(quotient, 1) || approxLessThanEquals(quotient, -1)) return 0;
            return Math.Acos(quotient);
        }

        /// <summary> Transforms the given points using a given transformation </summary>
        /// <param name="points"> the list of points</param>
        /// <param name="t"> the transformation to apply</param>
        /// <returns>a new collection of transformed points</returns>
        public static List<Point3D> TransformPoints(List<Point3D> points, Transformation t)
        {
            List<Point3D> newPoints = new List<Point3D>();

            foreach (Point3D p in points)
            {
                // Each point is cloned before transforming, so the input list and its points stay
                // unchanged.
                Point3D newP = p.Clone() as Point3D;
                newP.TransformBy(t);
                newPoints.Add(newP);
            }

            return newPoints;
        }

        /// <summary> Removes collinear and duplicate points </summary>
        public static List<Point3D> FixPoints(List<Point3D> points)
        {
            // Collinear points are removed before duplicates, so a repeated point that sits
            // between collinear neighbours can still be dropped in the first pass.
            return RemoveDuplicatePoints(RemoveCollinearPoints(points));
        }

        public static List<Point3D> RemoveDuplicatePoints(List<Point3D> points)
        {
            // An empty list is returned as the same instance, not a copy.
            if (points.Count == 0) return points;

            Point3D prev = points[0];
            List<Point3D> tempList = new List<Point3D>();
            tempList.Add(prev);

            //remove duplicate points
            foreach (Point3D p in points)
            {
                // Points are compared only with the previous point, in X and Y within TOLERANCE
                // (1/65536); Z is ignored. The first point is compared with itself and so is added
                // only once.
                bool XeqPrev = approxEquals(p.X, prev.X);
                bool YeqPrev = approxEquals(p.Y, prev.Y);
                if (XeqPrev == false || YeqPrev == false)
                {
                    tempList.Add(p);
                }
                prev = p;
            }

            return tempList;
        }

        public static List<Point3D> RemoveCollinearPoints(List<Point3D> points)
        {
            // Lists with fewer than three points come back as the same instance.
            if (points.Count < 3) return points;

            List<Point3D> tempList = new List<Point3D>();
            // go over all the points adding subsequent collinear points until a
            // non collinear one or last
            for (int i = 1; i < points.Count; i++)
            {
                Point3D p1 = points[i - 1];
                tempList.Add(p1);
                // On the last index the loop stops here, and the final point is added once after
                // the loop.
                if (i == points.Count - 1) break;

                Point3D p2 = points[i];
                Point3D p3 = points[i + 1];
                Line l1 = new Line(p1, p2);
                Line l2 = new Line(p2, p3);
                // The anchor p1 stays fixed while p2 moves forward, so a run of collinear points
                // collapses to its two endpoints; for example (0,0),(1,0),(2,0),(3,0) becomes
                // (0,0),(3,0).
                while (Line.AreCollinear(l1, l2))
                {
                    // these points are collinear, use the newer point in subsequent iterations
                    i++;
                    // if last loop, immediatelly break out
                    if (i == points.Count - 1) break;

                    // update
                    p2 = p3;
                    l1 = new Line(p1, p2);
                    p3 = points[i + 1];
                    l2 = new Line(p2, p3);
                }
            }
            // include last point
            tempList.Add(points[points.Count - 1]);

            return tempList;
        }

        /// <summary> Runs manually defined tests </summary>
        #region Run Tests
        public static void RunTests()
        {
            // These tests write only the start and finish lines and compare no results.
            System.Console.WriteLine("Starting tests");
            testRemoveCollinearPoints();
            testRemoveDuplicatePoints();
            testUnionPolygons();
            testSubtractPolygons();
            System.Console.WriteLine("Finished tests");
        }

        /// <summary> Tests for removeCollinearPoints </summary>
        private static void testRemoveCollinearPoints()
        {
            // a bunch of collinear points
            List<Point3D> points = new List<Point3D>();
            points.Clear();
            points.Add(new Point3D(0, 0));
            points.Add(new Point3D(1, 0));
            points.Add(new Point3D(2, 0));
            List<Point3D> newPoints = RemoveCollinearPoints(points);

            points.Clear();
            points.Add(new Point3D(0, 0));
            points.Add(new Point3D(1, 0));
            points.Add(new Point3D(2, 0));
            points.Add(new Point3D(3, 0));
            newPoints = RemoveCollinearPoints(points);

            // include a corner
            points.Clear();
            points.Add(new Point3D(0, 0));
            points.Add(new Point3D(1, 0));
            points.Add(new Point3D(1, 1));
            points.Add(new Point3D(0, 1));
            newPoints = RemoveCollinearPoints(points);

            // include a corner just before the end, to catch if loop doesn't exit
            points.Clear();
            points.Add(new Point3D(0, 0));
            points.Add(new Point3D(1, 0));
            points.Add(new Point3D(2, 0));
            points.Add(new Point3D(2, 1));
            newPoints = RemoveCollinearPoints(points);
        }

        /// <summary> Tests for removeDuplicatePoints </summary>
        private static void testRemoveDuplicatePoints()
        {
            // adjacent points
            List<Point3D> points = new List<Point3D>()
            {
                new Point3D(0, 0), new Point3D(0, 0), new Point3D(0, 1), new Point3D(1, 1),
                new Point3D(1, 1), new Point3D(1, 0), new Point3D(0, 0)
            };
            List<Point3D> newPoints = RemoveDuplicatePoints(points);


            // same point occurs in multiple places
            points.Add(new Point3D(0, 0));
            newPoints = RemoveDuplicatePoints(points);
        }

        /// <summary> Tests for unionPolygons </summary>
        private static void testUnionPolygons()
        {
            // two overlaping squares
            List<Point3D> s1 = new List<Point3D>()
            {
                new Point3D(0, 0), new Point3D(0, 1), new Point3D(1, 1), new Point3D(1, 0), new Point3D(0, 0)
            };
            Transformation t1 = new Transformation();
            t1.Translation(0.5, 0, 0);
            Transformation t2 = new Transformation();
            t2.Translation(2, 0, 0);

            List<Point3D> s2 = new List<Point3D>(s1);
            List<Point3D> s3 = TransformPoints(s1, t1);
            UnionPolygons(new List<List<Point3D>>() { s2 }, new List<List<Point3D>>() { s3 });

            // two non-overlapping squares
            List<Point3D> s4 = TransformPoints(s1, t2);
            UnionPolygons(new List<List<Point3D>>() { s2 }, new List<List<Point3D>>() { s4 });


            // edge cases
            UnionPolygons(null, null);
            UnionPolygons(new List<List<Point3D>>(), new List<List<Point3D>>());
            UnionPolygons(new List<List<Point3D>>() { s2 }, null);
        }

        /// <summary> Tests for subtractPolygons </summary>
        private static void testSubtractPolygons()
        {
            // overlapping rectangles
            List<Point3D> s1 = new List<Point3D>()
            {
                new Point3D(0, 0), new Point3D(0, 1), new Point3D(1, 1), new Point3D(1, 0), new Point3D(0, 0)
            };
            Transformation t1 = new Transformation();
            t1.Translation(0.5, 0, 0);
            Transformation t2 = new Transformation();
            t2.Translation(2, 0, 0);

            List<Point3D> s2 = new List<Point3D>(s1);
            List<Point3D> s3 = TransformPoints(s1, t1);
            SubtractPolygons(new List<List<Point3D>>() { s2 }, new List<List<Point3D>>() { s3 });

            //non overlapping
            List<Point3D> s4 = TransformPoints(s1, t2);
            SubtractPolygons(new List<List<Point3D>>() { s2 }, new List<List<Point3D>>() { s4 });

            //edge cases
            SubtractPolygons(null, null);
            SubtractPolygons(null, new List<List<Point3D>>() { s2 });
            SubtractPolygons(new List<List<Point3D>>() { s2 }, null);
        }

        #endregion

        #region approx
        internal static bool approxEquals(double a, double b)
        {
            // The tolerance of 1/65536 is the same step as one Clipper unit.
            return Math.Abs(a - b) <= TOLERANCE;
        }

        internal static bool approxGreaterThan(double a, double b)
        {
            return a - b > TOLERANCE;
        }

        internal static bool approxGreaterThanEquals(double a, double b)
        {
            return approxGreaterThan(a, b) || approxEquals(a, b);
        }

        internal static bool approxLessThan(double a, double b)
        {
            // This is the strict opposite of approxGreaterThanEquals, so values within the
            // tolerance are never less-than.
            return !approxGreaterThanEquals(a, b);
        }

        internal static bool approxLessThanEquals(double a, double b)
        {
            // Values within the tolerance count as less-than-or-equal.
            return !approxGreaterThan(a, b);
        }
        #endregion

    }
 }
