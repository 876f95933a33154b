using Clustering.Optics;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

using Point = System.Tuple<devDept.Geometry.Point3D, int>;

namespace LORRAVIA
{
	/// <summary>
	/// A class that wraps the Optics clustering library.
	/// 
	/// Construction involves calling the constructor OpticsClustering(), which
	/// includes parameters minPoints and epsilon.The epsilon parameter (or maxDistance)
	/// sets the distance around point x that becomes its Eps-neighborhood, the search
	/// region for the clustering algorithms. The greater epsilon the coarser
	/// your clustering will become, but the longer it will require to perform the operation.
	/// The minPoints parameter sets the minimum number of points needed to start a new
	/// cluster. It requires a sensible setting to fine-tune the algorithm to work with
	/// your particular data set.
	/// </summary>
	public class OpticsClustering
    {
        private List<Point> _pointIDs;

        /// <summary>
        /// The points to cluster, each with its ID.
        /// </summary>
        public IReadOnlyList<Point> PointIDs => _pointIDs;

        public object CustomData { get; private set; }

        public Func<int, int, object, double> DistanceFunc { get; private set; }

        /// <summary>
        /// minPoints - minimum number of points needed to define a cluster
        /// epsilon - maximum distance for another point to join the cluster.
        /// </summary>
        public int MinPoints { get; private set; }
        /// <summary>
        /// Controls the search radius when determining whether a point has a core distance that's
        /// compatible with the rest of the points in the cluster.
        /// </summary>
        public double Epsilon { get; private set; }

        /// <summary>
        /// The indices of the clusters. ClusterIndices is separated from PointIDs
        /// so that the latter can be clustered using minPoints and/or different
        /// epsilon parameters without associated caches being erased.
        /// </summary>
        public List<List<int>> ClusterIndices { get; private set; } = null;

        public OpticsClustering(IEnumerable<Point> pointIDs, object customData = null, Func<int, int, object, double> distanceFunc = null, int minPoints = 1, double epsilon = -1)
        {
            _pointIDs = pointIDs.ToList();

            CustomData = customData;

            if (distanceFunc == null)
            {
                // The default distance indexes by list position, so p0 and p1 must be positions in
                // PointIDs, not the IDs stored in Item2.
                DistanceFunc = (p0, p1, cd) => Point3D.Distance(_pointIDs[p0].Item1, _pointIDs[p1].Item1);
			}
			else
			{
				DistanceFunc = distanceFunc;
			}

			MinPoints = minPoints;
            
            // Default param value isn't as flexible, so override if 
            // epsilon is invalid.
            if (epsilon < 0)
            {
                // Any negative epsilon, not just the default -1, triggers the estimate from the
                // points' bounding box.
                epsilon = estimateEpsilon(PointIDs.Select(pid => pid.Item1), minPoints);
            }

            Epsilon = epsilon;
        }

        /// <summary>
        /// Choose epsilon, if not user supplied, by assuming the points are spread
        /// evenly through their bounding box.
        /// 
        /// The Epsilon parameter is meant to control three things: 
        /// 
        /// (i) the search radius when determining core distances of points
        /// (ii) when a point X lies in the search region of a point P from which density is to be expanded, but is not dense enough itself.
        /// (iii) when determining whether the core distance of an object is compatible with surrounding ones in the cluster.
        /// 
        /// </summary>
        /// <param name="points">An enumerable of points</param>
        /// <param name="minPoints"></param>
        /// <returns></returns>
        public static double estimateEpsilon(IEnumerable<Point3D> points, int minPoints)
        {
            // Counts the enumerable once here, and getBoundingBox walks it again, so a lazy source
            // is evaluated twice.
            int count = points.Count();

            // With zero or one point there is no spread to measure, so epsilon is zero.
            if (count <= 1)
            {
                return 0.0;
            }

            var bb = getBoundingBox(points);

            // The axis-aligned bounding rect.
            var dx = bb.Item2.X - bb.Item1.X;
            var dy = bb.Item2.Y - bb.Item1.Y;
            var dz = bb.Item2.Z - bb.Item1.Z;

            // Only the axes with a spread count, so planar or collinear points are measured
            // in the dimensions they actually span.
            var extents = new[] { dx, dy, dz }.Where(d => d > 0).ToArray();
            if (extents.Length == 0)
            {
                return 0.0;
            }

            // The volume expected to hold minPoints points
            var volume = extents.Aggregate(1.0, (a, d) => a * d) / count * minPoints;

            // The unit ball volume in the spanned dimensions
            var vspheroid = extents.Length == 1 ? 2.0 : extents.Length == 2 ? Math.PI : (4 * Math.PI / 3);

            // Radius of a sphere whose volume equals the per-cluster volume. Example: a 10x10x10
            // box with 100 points and minPoints 4 gives 1000/100*4 = 40, and (40/4.18879)^(1/3) is
            // about 2.12, so epsilon is about 4.24.
            var value = Math.Pow(volume / vspheroid, 1.0 / extents.Length);

            // Doubling the radius widens the search so neighbours just outside the averaged sphere
            // are still reached.
            const double SEARCH_FACTOR = 2;
            return SEARCH_FACTOR * value;
        }

        /// <summary>
        /// Get the simple 3D bounding box of the points.
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        public static Tuple<Point3D, Point3D> getBoundingBox(IEnumerable<Point3D> points)
        {
            // Starting at the extreme opposite values lets the first point set both corners. With
            // no points, min stays at MaxValue and max at MinValue.
            Point3D min = new Point3D(double.MaxValue, double.MaxValue, double.MaxValue);
            Point3D max = new Point3D(double.MinValue, double.MinValue, double.MinValue);

            foreach (var p in points)
            {
                min.X = Math.Min(min.X, p.X);
                min.Y = Math.Min(min.Y, p.Y);
                min.Z = Math.Min(min.Z, p.Z);

                max.X = Math.Max(max.X, p.X);
                max.Y = Math.Max(max.Y, p.Y);
                max.Z = Math.Max(max.Z, p.Z);
            }

            return Tuple.Create(min, max);
        }

        /// <summary>
        /// Get the indices of the points for each cluster in the set of points.
        /// The clusters are computed using Optics should the ClusterIndices not already
        /// exist. To ensure that the clusters are fresh, call clear() before calling this method.
        /// </summary>
        public List<List<int>> getClusterIndices()
        {
            // An empty list counts as not computed, so after clear() the next call reclusters.
            if (ClusterIndices == null || !ClusterIndices.Any())
            {
                var pointsList = new PointsList();

                for (int i = 0; i < PointIDs.Count; i++)
                {
                    var coord = PointIDs[i].Item1.ToArray();

                    // The ID in Item2 is cast to uint, so a negative ID wraps to a large value and
                    // comes back from the int cast below unchanged only for IDs in int range.
                    pointsList.AddPoint((uint)PointIDs[i].Item2, coord);
                }

                var optics = new OPTICS(Epsilon, MinPoints, pointsList, CustomData, DistanceFunc);

                optics.BuildReachability();

                var reachabilityPoints = optics.ReachabilityPoints();

                // This means 'within epsilon'
                Func<double, bool> fwithin = r => 0.0 <= r && r < Epsilon;

                ClusterIndices = new List<List<int>>();

                foreach (var point in reachabilityPoints)
                {
                    if (!fwithin(point.Reachability))
                    {
                        // Add a new cluster
                        ClusterIndices.Add(new List<int>() { (int)point.PointId });
                    }
                    else
                    {
                        // Add the point to existing cluster
                        ClusterIndices.Last().Add((int)point.PointId);
                    }
                }
            }

            return ClusterIndices;
        }

        /// <summary>
        /// Clear the indices cache.
        /// </summary>
        public void clear()
        {
            // Empties the list in place rather than nulling it, so callers holding the returned
            // list see it empty.
            ClusterIndices?.Clear();
        }
    }
    
}
