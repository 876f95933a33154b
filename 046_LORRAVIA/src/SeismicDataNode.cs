/*
 * Stores the settings and point data of a loaded seismic map, and exposes them as a graph node.
 * SeismicData holds the points, value range, clustering and display options. SeismicDataNode wraps
 * it and fills in a missing value range from the W components of the points. It returns copies of
 * the point lists, and it calls a callback when the graph's global offset changes.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace LORRAVIA
{
    public class SeismicData
    {

        public string FileTitle { get; set; }
        /// <summary>
        /// Type of the seismic map
        /// </summary>
        public string MapType { get; set; }
        /// <summary>
        /// The most early time stamp during which the maps were collected
        /// </summary>
        public DateTime? StartDate { get; set; }
        /// <summary>
        /// The most recent time stamp by which the maps were collected
        /// </summary>
        public DateTime? EndDate { get; set; }
        /// <summary>
        /// The locations of seismic events
        /// </summary>
        public List<Point4D> UnfilteredLocationsAndValues { get; set; }
        public List<Point4D> FilteredLocationsAndValues { get; set; }
        public Color CurrentColour { get; set; }
        public double minValue { get; set; }
        public double maxValue { get; set; }
        public double eps { get; set; }
        public double minPts { get; set; }
        public ClusteringMethodItem clusteringMethod { get; set; }
        public ClusteringMethods clusteringMethodEnum { get; set; }
        public bool ClustersShouldBeShown { get; set; }
        public Units units { get; set; }
        public bool DataValuesExist { get; set; }
        public bool DisplayPoints { get; set; }
        public double ScaleFactor { get; set; }
        public bool ContourPoints { get; set; }
        public bool ContourClusters { get; set; }
        
    }

    public class SeismicDataNode : PrimitiveGeomNode
    {
        public SeismicData NodeData { get; set; }

        public Action DataModifiedByOffsetChange;//to refresh legend bar when global offset is changed

        public ClusteringMethodItem ClusteringMethod { get; set; }

        public SeismicDataNode(string uid, string name, CAD3DGraph graph, SeismicData n)
            : base(uid, name, null, null, graph, false, false)
        {
            // The node clears its applied properties and applies null to every stage, so it
            // carries no material.
            Role = CAD3DGraph.SEISMIC_DATA_ROLE;
            _appliedProperties.Clear();
            ApplyPropertyForAllStages(null);
            this.NodeData = n;
            // Only a bound strictly between double.MinValue and double.MaxValue is kept. NaN or an
            // extreme sentinel is replaced by the data range, while the default 0 is kept as it
            // is.
            if (double.MinValue < n.minValue && n.minValue < double.MaxValue)
                NodeData.minValue = n.minValue;
            else
                this.useDefaultMinMapValue();
            if (double.MinValue < n.maxValue && n.maxValue < double.MaxValue)
                NodeData.maxValue = n.maxValue;
            else
                this.useDefaultMaxMapValue();
            this.FileLabel = "SeismicDataNode";
            
        }

        public override void OnGraphGlobalOffsetChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            base.OnGraphGlobalOffsetChanged(sender, args);
            // Only a change to GlobalOffset fires the callback. Other property changes are handled
            // by the base class alone.
            if(args.PropertyName == nameof(CAD3DGraph.GlobalOffset))
                DataModifiedByOffsetChange?.Invoke();
        }

        public override string GetGroupRole()
        {
            return "Seismic Data";
        }

        private void useDefaultMinMapValue()
        {
            // With no points, the minimum becomes double.MaxValue and the maximum becomes
            // double.MinValue, so the range is left inverted.
            NodeData.minValue = NodeData.UnfilteredLocationsAndValues.Count() > 0 ? NodeData.UnfilteredLocationsAndValues.Min(p => p.W) : double.MaxValue;
        }

        private void useDefaultMaxMapValue()
        {
            NodeData.maxValue = NodeData.UnfilteredLocationsAndValues.Count() > 0 ? NodeData.UnfilteredLocationsAndValues.Max(p => p.W) : double.MinValue;
        }

        public Point4D[] getUnfilteredLocationsAndValues()
        {
            // Each point is copied into a new Point4D, so changes made by the caller do not reach
            // the stored list.
            return NodeData.UnfilteredLocationsAndValues.Select(p => new Point4D(p.X, p.Y, p.Z, p.W)).ToArray();
        }

        public Point4D[] getFilteredLocationsAndValues()
        {
            return NodeData.FilteredLocationsAndValues.Select(p => new Point4D(p.X, p.Y, p.Z, p.W)).ToArray();
        }

        public IEnumerable<double> getFilteredValues()
        {
            // The result is deferred, so it reflects the filtered list as it is when enumerated.
            return NodeData.FilteredLocationsAndValues.Select(p => p.W);
        }
    }
}
