// Stand-in for OPTICS (outside library not served by any registry): density-based clustering
// that orders the points so that each cluster is a run of points reached within epsilon. The
// distance function is given the points' positions in the PointsList and the custom data.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Clustering.Optics
{
    public class OPTICS
    {
        private readonly double _epsilon;
        private readonly int _minPoints;
        private readonly PointsList _points;
        private readonly object _customData;
        private readonly Func<int, int, object, double> _distance;
        private readonly List<ReachabilityPoint> _ordering = new List<ReachabilityPoint>();

        public OPTICS(double epsilon, int minPoints, PointsList points, object customData, Func<int, int, object, double> distanceFunc)
        {
            _epsilon = epsilon;
            _minPoints = minPoints;
            _points = points;
            _customData = customData;
            _distance = distanceFunc ?? EuclideanDistance;
        }

        /// <summary>
        /// Orders the points. Each point not yet reached starts a new run with an undefined
        /// reachability; from a core point (at least minPoints points, itself included, within
        /// epsilon) the points in its epsilon neighbourhood are reached at
        /// max(core distance, distance), the nearest first.
        /// </summary>
        public void BuildReachability()
        {
            _ordering.Clear();
            int n = _points.Ids.Count;
            var processed = new bool[n];
            var reachability = new double[n];
            for (int i = 0; i < n; i++)
            {
                reachability[i] = double.PositiveInfinity;
            }

            for (int start = 0; start < n; start++)
            {
                if (processed[start])
                {
                    continue;
                }

                var seeds = new SortedSet<(double Reachability, int Point)>();
                Visit(start, processed, reachability, seeds);
                while (seeds.Count > 0)
                {
                    var next = seeds.Min;
                    seeds.Remove(next);
                    Visit(next.Point, processed, reachability, seeds);
                }
            }
        }

        /// <summary>
        /// The points in cluster order with their reachability distances.
        /// </summary>
        public IEnumerable<ReachabilityPoint> ReachabilityPoints()
        {
            return _ordering;
        }

        private void Visit(int point, bool[] processed, double[] reachability, SortedSet<(double Reachability, int Point)> seeds)
        {
            processed[point] = true;
            _ordering.Add(new ReachabilityPoint(_points.Ids[point], reachability[point]));

            List<(double Distance, int Point)> neighbours = Neighbours(point);
            if (neighbours.Count < _minPoints)
            {
                return;
            }
            double coreDistance = neighbours[Math.Max(0, _minPoints - 1)].Distance;

            foreach (var (distance, other) in neighbours)
            {
                if (processed[other])
                {
                    continue;
                }
                double reached = Math.Max(coreDistance, distance);
                if (reached < reachability[other])
                {
                    seeds.Remove((reachability[other], other));
                    reachability[other] = reached;
                    seeds.Add((reached, other));
                }
            }
        }

        /// <summary>
        /// The points within epsilon of a point, itself included, nearest first.
        /// </summary>
        private List<(double Distance, int Point)> Neighbours(int point)
        {
            var neighbours = new List<(double Distance, int Point)>();
            for (int other = 0; other < _points.Ids.Count; other++)
            {
                double distance = other == point ? 0.0 : _distance(point, other, _customData);
                if (distance <= _epsilon)
                {
                    neighbours.Add((distance, other));
                }
            }
            return neighbours.OrderBy(nb => nb.Distance).ToList();
        }

        private double EuclideanDistance(int p0, int p1, object customData)
        {
            double[] a = _points.Coordinates[p0];
            double[] b = _points.Coordinates[p1];
            double sum = 0;
            for (int i = 0; i < Math.Min(a.Length, b.Length); i++)
            {
                sum += (a[i] - b[i]) * (a[i] - b[i]);
            }
            return Math.Sqrt(sum);
        }
    }
}
