/*
 * Estimates a distance tolerance from a point set. For each point it keeps up to three of the
 * shortest nonzero distances to the other points, pools them, and returns the midpoint between the
 * smallest and largest pooled distance. It returns 0 for fewer than two points or when every point
 * coincides with every other. The pairwise scan is quadratic in the point count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;
using EntityOperators.Map;
using Deswik.Entities.Cad;

namespace LORRAVIA
{
    public static class OptimalEps
    {
        public static double GetOptimalEps(Point4D[] points)
        {
            double eps = 0.0;
            if (points.Count() > 1)
            {
                var distortedEps = new List<double>(points.Count() * 3);

                // Find the 3 shortest edges for each point. The three slots, maxIdx and maxDist
                // are reset at the start of each point.
                var distances = new double[3];
                int maxIdx;
                double maxDist;
                for (int p1 = 0; p1 < points.Count(); ++p1)
                {
                    distances[0] = distances[1] = distances[2] = double.MaxValue;
                    maxIdx = 0;
                    maxDist = double.MaxValue;
                    for (int p2 = 0; p2 < points.Count(); ++p2)
                    {
                        double distance = points[p2].DistanceTo(points[p1]);
                        // Zero distances are skipped, so neither the point itself nor duplicates
                        // of it count as neighbours.
                        if (distance != 0.0 && distance < maxDist)
                        {
                            // The new distance overwrites the slot holding the current largest
                            // value; because empty slots hold double.MaxValue, the first three
                            // distances fill the empty slots before any real value is replaced.
                            distances[maxIdx] = distance;

                            // Find the longest distance of the three distances
                            maxDist = distances.Max();
                            for (int i = 0; i < distances.Count(); ++i)
                            {
                                if (distances[i] == maxDist)
                                {
                                    maxIdx = i;
                                    break;
                                }
                            }
                        }
                    }

                    // Up to three values are added per point; slots never filled stay double.MaxValue
                    // and are skipped.
                    if (distances[0] != double.MaxValue) distortedEps.Add(distances[0]);
                    if (distances[1] != double.MaxValue) distortedEps.Add(distances[1]);
                    if (distances[2] != double.MaxValue) distortedEps.Add(distances[2]);
                }

                if (distortedEps.Count != 0)
                {
                    var min = distortedEps.Min();
                    var max = distortedEps.Max();

                    // Example: pooled distances 1, 2 and 5 give min 1 and max 5, so eps = (1 + 5)
                    // / 2 = 3.
                    eps = (min + max) / 2.0;
                }
            }
            return eps;
        }
    }
}
