using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Eyeshot.Translators;
using devDept.Serialization;

using System.Collections.Generic;
using System;
using System.Drawing;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// Clustered points pre-defined for use in determining position in chem_vulnerability
    /// code and position in the resulting ClusteringForm.cs.
    /// </summary>
    public class ClusteredPoint : Point4D
    {
        /// <summary>
        /// Zero means unvisited, -1 noise, and values from 1 up are cluster numbers.
        /// </summary>
        public int ClusterID;
        public const int NOISE = -1;
        public const int UNCLASSIFIED = 0;

        public ClusteredPoint(double x, double y, double z, double w, int c)
        {
            this.X = x;
            this.Y = y;
            this.Z = z;
            this.W = w;
            this.ClusterID = c;
        }

        //DBSCAN method
        public static List<ClusteredPoint> GetClusters(Point4D[] points, double eps, double minPts)
        {
            // Null input gives null back rather than an empty list.
            if (points == null)
            {
                return null;
            }

            List<ClusteredPoint> cpoints = new List<ClusteredPoint>(points.Length);

            //this is the list of points to cluster, all cluster initialized to 0
            foreach (var p4 in points)
            {
                // W is copied through unchanged; only X, Y and Z take part in distance.
                cpoints.Add(new ClusteredPoint(p4.X, p4.Y, p4.Z, p4.W, 0));
            }

            //initial cluster state
            int clusterID = 1;

            for (int i = 0; i < cpoints.Count; i++)
            {
                ClusteredPoint p = cpoints[i];
                if (p.ClusterID == UNCLASSIFIED)
                {
                    if (IsACluster(cpoints, p, clusterID, eps, minPts))
                    {
                        // The ID only advances when a cluster forms, so cluster numbers run from 1
                        // with no gaps.
                        clusterID += 1;
                    }
                }
            }

            return cpoints;
        }

        //add points to cluster
        private static bool IsACluster(List<ClusteredPoint> points, ClusteredPoint p, int clusterID, double eps, double minPts)
        {
            // The region includes p itself, as its distance is zero, so minPts counts the point.
            List<ClusteredPoint> seeds = GetRegion(points, p, eps);

            //if cluster denisty is too low label as noise
            if(seeds.Count < minPts)
            {
                // Noise is only provisional; a later cluster can take this point over as a border
                // point.
                p.ClusterID = NOISE;
                return false;
            }

            //build out a cluster
            for (int i = 0; i < seeds.Count; i++)
            {
                seeds[i].ClusterID = clusterID;
            }

            // p is already labelled and need not be expanded again.
            seeds.Remove(p);

            while(seeds.Count > 0)
            {
                ClusteredPoint currentP = seeds[0];
                List<ClusteredPoint> results = GetRegion(points, currentP, eps);

                if(results.Count >= minPts)
                {
                    for (int i=0; i<results.Count; i++)
                    {
                        var rP = results[i];

                        //cluster was labelled as noise but has sufficient points to form a cluster
                        if (rP.ClusterID == UNCLASSIFIED || rP.ClusterID == NOISE)
                        {
                            // Only unclassified points are queued; former noise points join as
                            // border points and are not expanded.
                            if (rP.ClusterID == UNCLASSIFIED)
                            {
                                seeds.Add(rP);
                            }
                            rP.ClusterID = clusterID;
                        }
                    }
                }

                // Removes by value; the first match is currentP at index 0, so each pass shrinks
                // the queue by one.
                seeds.Remove(currentP);
            }
            return true;
        }

        /// <summary>
        /// Convert convert points from 4d -> 3d
        /// </summary>
        /// <param name="p">3d point</param>
        /// <returns></returns>
        public static Point3D ConvertPoint( ClusteredPoint p )
        {
            return new Point3D(p.X, p.Y, p.Z);
        }

        /// <summary>
        /// check the distance of a single point from every other single point
        /// if that point falls within the threshold, count it in the cluster
        /// distance comparison: distance formula used in 3d space sqrt( (x2-x1)^2 + (y2-y1)^2 + (z2-z1)^2 )
        /// </summary>
        /// <param name="points"></param>
        /// <param name="p"></param>
        /// <param name="eps"></param>
        /// <returns></returns>
        private static List<ClusteredPoint> GetRegion(List<ClusteredPoint> points, ClusteredPoint p, double eps)
        {
            List<ClusteredPoint> result = new List<ClusteredPoint>();

            for (int i = 0; i < points.Count; i++)
            {
                // Each lookup scans every point, so clustering takes quadratic time in the point
                // count.
                if(Point3D.Distance(ClusteredPoint.ConvertPoint(p), ClusteredPoint.ConvertPoint(points[i])) <= eps)
                {
                    result.Add(points[i]);
                }
            }
            return result;
        }

        //calculate centroid of a given cluster (list of points add set of points (and eps) together then centroid - use to center a spheres based on a threshold
        public static Point3D  GetCentroid(List<ClusteredPoint> cluster)
        {
            //x,y,z - components
            double xTemp = 0, yTemp = 0, zTemp = 0;

            //agregate all poins components by component (x, y, and z)
            foreach(ClusteredPoint p in cluster)
            {
                xTemp += p.X;
                yTemp += p.Y;
                zTemp += p.Z;
            }

            //check if list is empty and find the centroid by avging all of the components amount
            if(cluster.Count != 0)
            {
                double xCen = xTemp / cluster.Count;
                double yCen = yTemp / cluster.Count;
                double zCen = zTemp / cluster.Count;

                var centroid = new Point3D(xCen, yCen, zCen);

                return centroid;
            }

            return null;

        }

        //calcualte radius from centroid of a given cluster used to draw spheres inside the entire gca indent we need to know the center point and the radiu with respect to size 
        public static double GetRadius(List<ClusteredPoint> cluster, Point3D centroid)
        {
            double dist = 0;

            //radius calculation derived from distance in the gca indent between the points in a given cluster
            //points that are farthest away, positioned adjacent to one another need to be identified to define a radius 

            //check if a centroid exists
            if(centroid != null)
            {
                foreach (ClusteredPoint p in cluster)
                {
                    //used distance formula between two 3d points (centroid and each individual point in cluster)
                    var tempD = Point3D.Distance(centroid, new Point3D(p.X, p.Y, p.Z));

                    //get max differnce of last and current temp distances to define our radius
                    if (tempD > dist)
                    {
                        dist = tempD;
                    }
                }

                return dist;
            }

            return 0;
        }

        /// <summary>
        /// Create spheres around the geometry of a given model
        /// </summary>
        /// <param name="m"></param>
        /// <param name="clusters"></param>
        /// <param name="offset"></param>
        /// <param name="color"></param>
        /// <param name="transparency"></param>
        /// <param name="scaleFactor"></param>
        /// <returns></returns>
        public static List<Entity> CreateSpheres(ClusteringMethodItem m, List<ClusteredPoint>[] clusters, Vector3D offset, Color color, double transparency, double scaleFactor)
        {            
            // Throws on a null array; an empty array returns null rather than an empty list.
            if (clusters.Count() != 0)
            {
                var entities = new List<Entity>(clusters.Count());
                // Unknown methods return an empty list.
                switch (m.Method)
                {
                    case ClusteringMethods.DISTANCE:
                        entities = CreateDistanceBasedSpheres(clusters, offset, color, transparency, scaleFactor);
                        break;
                    case ClusteringMethods.SIZE:
                    case ClusteringMethods.AVERAGE:
                    case ClusteringMethods.TOTAL:
                        entities = CreateSizeOrValueBasedSpheres(m, clusters, offset, color, transparency, scaleFactor);
                        break;
                    default:
                        break;
                }
                return entities;
            }
            return null;
        }

        /// <summary>
        /// Create spheres that represent clusters as a distance method.  Players in this are clusters, centroid needed.  Radius of sphere is radius of a cluster.
        /// </summary>
        /// <param name="clusters">Lists of clusters</param>
        /// <param name="globalOffset">Used to position CGA over CGS indents in view</param>
        /// <param name="color">Select a clusters color</param>
        /// <param name="t">Transparency</param>
        /// <param name="scaleFactor">scales the size of spheres</param>
        /// <returns></returns>
        public static List<Entity> CreateDistanceBasedSpheres(List<ClusteredPoint>[] clusters, Vector3D globalOffset, Color color, double t, double scaleFactor)
        {
            //output list entity list
            var entities = new List<Entity>(clusters.Count());

            //loop through each item in the list of point clusters assemble entities in a list
            foreach (var c in clusters)
            {
                //calculate spheres radius by finding the centroid of the given cluster
                var centroid = ClusteredPoint.GetCentroid(c);
                if (centroid == null) { continue; }

                //calculate distance from centroid of a given cluster to the radius of a given cluster
                var radius = ClusteredPoint.GetRadius(c, centroid);
                // A single-point cluster, or one whose points all coincide, has zero radius and
                // gets no sphere.
                if (radius == 0) { continue; }

                // The centre is moved by minus globalOffset, which places the sphere in view
                // space.
                centroid -= globalOffset;

                radius *= scaleFactor;

                //generate and entity with a radius and centroid of a given cluster
                var sphere = devDept.Eyeshot.Entities.Mesh.CreateSphere(radius, 25, 25);
                sphere.Translate(centroid.X, centroid.Y, centroid.Z);

                //define color look and transparency
                sphere.Color = Color.FromArgb(ClusteredPoint.converted_transparency(t), color);
                sphere.ColorMethod = colorMethodType.byEntity;

                //add to the entity augmenation list
                entities.Add(sphere);
            }

            return entities;
        }

        //create sphere entities based on size and value
        public static List<Entity> CreateSizeOrValueBasedSpheres(ClusteringMethodItem m, List<ClusteredPoint>[] clusters, Vector3D globalOffset, Color color, double t, double scaleFactor)
        {
            //output list
            var entities = new List<Entity>(clusters.Count());

            double[] values = new double[clusters.Count()];
            //find the biggest cluster value
            switch (m.Method)
            {
                case ClusteringMethods.SIZE:
                    foreach (var c in clusters)
                    {
                        // IndexOf finds the first equal reference; it matters only if one list
                        // appears twice in the array.
                        values[Array.IndexOf(clusters, c)] = c.Count;
                    }
                    break;
                case ClusteringMethods.AVERAGE:
                    // Empty clusters get a value of zero, so indices line up with clusters.
                    values = getAvgValues(clusters);
                    break;
                case ClusteringMethods.TOTAL:
                    values = getTotalValues(clusters);
                    break;
                default:
                    break;
            }

            // Max throws on an empty array; ties pick the first largest.
            int maxIndex = Array.IndexOf(values, values.Max());

            var maxEntity = clusters[maxIndex];

            var maxCentroid = ClusteredPoint.GetCentroid(maxEntity);
            var maxRadius = ClusteredPoint.GetRadius(maxEntity, maxCentroid);

            foreach (var item in clusters)
            {
                var centroid = ClusteredPoint.GetCentroid(item);
                var radius = 0.00;

                var index = Array.IndexOf(clusters, item);

                if (values[maxIndex] != 0)
                {
                    // Radius scales linearly with value, e.g. maxRadius 4 and values 5 of 10 give
                    // 2.
                    radius = maxRadius * (values[index] / values[maxIndex]);
                }
                else
                {
                    // When the largest value is zero, values of 1 or more get 110% and the rest
                    // 90% of maxRadius.
                    if (values[index] >= 1)
                    {
                        radius = maxRadius * 1.10;
                    }
                    else if (values[index] < 1)
                    {
                        radius = maxRadius * .9;
                    }
                }

                // A zero result is skipped, as with clusters whose value is zero.
                if (radius == 0) { continue; }

                if (centroid == null) { continue; }

                centroid -= globalOffset;

                radius *= scaleFactor;

                var sphere = devDept.Eyeshot.Entities.Mesh.CreateSphere(radius, 25, 25);
                sphere.Translate(centroid.X, centroid.Y, centroid.Z);

                sphere.Color = Color.FromArgb(ClusteredPoint.converted_transparency(t), color);
                sphere.ColorMethod = colorMethodType.byEntity;

                entities.Add(sphere);
            }

            return entities;
        }

        /// <summary>
        /// Make transparency real with Eyeshot
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static int converted_transparency(double t)
        {
            // Converts 0–1 to an alpha from 0 to 255, clamped, e.g. 0.5 gives 127.
            int result = (int)(t * 255);
            result = (result < 0) ? 0 : result;
            result = (result > 255) ? 255 : result;
            return result;
        }

        /// <summary>
        /// get avg values from a given cluster
        /// </summary>
        /// <param name="clusters">List of lists</param>
        /// <returns></returns>
        public static double[] getAvgValues(List<ClusteredPoint>[] clusters)
        {
            List<double> avgValues = new List<double>();            

            foreach (var cluster in clusters)
            {
                // Empty clusters get a value of zero, so the result matches the input in length.
                if (cluster.Count == 0) { avgValues.Add(0); continue; }

                double tempVal = 0;

                foreach (var p in cluster)
                {
                    tempVal += p.W;
                }

                tempVal /= cluster.Count;

                avgValues.Add(tempVal);
            }

            return avgValues.ToArray();            
        }

        public static double[] getTotalValues(List<ClusteredPoint>[] clusters)
        {
            List<double> totalValues = new List<double>();

            //loop to find total in each cluster
            foreach (var cluster in clusters)
            {
                double tempVal = 0;

                foreach (var p in cluster)
                {
                    tempVal += p.W;
                }
                totalValues.Add(tempVal);
            }

            return totalValues.ToArray();
        }
    }
}
