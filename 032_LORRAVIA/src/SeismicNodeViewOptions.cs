/*
 * Holds the display settings that a property grid edits for one seismic data node. Drawing mode,
 * outline width, the two projection flags and the colour-picker flag are kept in this object's own
 * fields. The title, dates, map type, colour, cluster and point settings read and write the node's
 * NodeData directly, so editing them changes the node itself. Setters raise property-change
 * notifications; some also notify read-only flags derived from NodeData.DataValuesExist, so bound
 * views re-read them. The constructor must receive the node, since nearly every NodeData-backed
 * accessor dereferences it on each call.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace LORRAVIA
{
    /// <summary>
    /// ExpandableObjectConverter lets a property grid show this object as an expandable entry with
    /// its properties listed beneath it.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [DisplayName("View Options")]
    public class SeismicNodeViewOptions : ViewOptionsBase
    {
        /// <summary>
        /// These defaults apply to every new options object and are never taken from the node, so
        /// each instance starts with points drawn, width 3 and the colour picker flag on.
        /// </summary>
        private bool _projectExternal = false;
        private bool _viewOuter = false;
        private SeismicDrawMode _drawMode = SeismicDrawMode.POINTS;
        private float _lineWeight = 3;
        private bool _showColorPicker = true;
        /// <summary>
        /// Assigned once in the constructor and not null-checked; a null node only fails later, at
        /// the first NodeData access.
        /// </summary>
        private SeismicDataNode _ogNode;

        public SeismicNodeViewOptions(SeismicDataNode ogNode)
        {
            _ogNode = ogNode;
        }

        #region Mesh view properties

        [Category("View Options")]
        [DisplayName("View Mesh")]
        public SeismicDrawMode DrawMode
        {
            get { return _drawMode; }
            // There is no equality check here, so assigning the current mode still raises a
            // notification; LineWeight behaves the same way.
            set
            {
                _drawMode = value;
                RaisePropertyChanged("DrawMode");
            }
        }

        [Category("View Options")]
        [DisplayName("Outline Width")]
        public float LineWeight
        {
            get { return _lineWeight; }
            set
            {
                _lineWeight = value;
                RaisePropertyChanged("LineWeight");
            }
        }

        [Category("View Options")]
        [DisplayName("Project Onto External")]
        public bool ProjectExternal
        {
            get { return _projectExternal; }
            set
            {
                // The guard skips the notification when the value is unchanged, so re-assigning
                // false to a false flag stays silent.
                if (_projectExternal != value)
                {
                    _projectExternal = value;
                    RaisePropertyChanged("ProjectExternal");
                }
            }
        }

        [Category("View Options")]
        [DisplayName("View Projected Extremities")]
        public bool ViewOuter
        {
            get { return _viewOuter; }
            set
            {
                if (_viewOuter != value)
                {
                    _viewOuter = value;
                    RaisePropertyChanged("ViewOuter");
                }
            }
        }

        #endregion

        /// <summary>
        /// Has no access modifier, so it is private; every pass-through property goes through it
        /// and reads NodeData afresh rather than caching values.
        /// </summary>
        SeismicDataNode OrigNode { get { return _ogNode; } }

        [Category("View Options")]
        [DisplayName("Title")]
        public string FileTitle
        {
            get { return OrigNode.NodeData.FileTitle; }
            set
            {
                if (OrigNode.NodeData.FileTitle != value)
                {
                    OrigNode.NodeData.FileTitle = value;
                    RaisePropertyChanged("FileTitle");
                }
            }
        }

        [Category("View Options")]
        [DisplayName("Map Type")]
        public string MapType
        {
            get { return OrigNode.NodeData.MapType; }
            set
            {
                if (OrigNode.NodeData.MapType != value)
                {
                    OrigNode.NodeData.MapType = value;
                    RaisePropertyChanged("MapType");
                }
            }
        }

        [Category("View Options")]
        [DisplayName("Start Date")]
        public DateTime? StartDate
        {
            get { return OrigNode.NodeData.StartDate; }
            set
            {
                // The lifted != on DateTime? counts two nulls as equal and null against a date as
                // different, so clearing a set date notifies, but clearing an empty one does not.
                if (OrigNode.NodeData.StartDate != value)
                {
                    OrigNode.NodeData.StartDate = value;
                    RaisePropertyChanged("StartDate");
                }
            }
        }

        [Category("View Options")]
        [DisplayName("End Date")]
        public DateTime? EndDate
        {
            get { return OrigNode.NodeData.EndDate; }
            set
            {
                if (OrigNode.NodeData.EndDate != value)
                {
                    OrigNode.NodeData.EndDate = value;
                    RaisePropertyChanged("EndDate");
                }
            }
        }

        [Category("View Options")]
        [DisplayName("Show Clusters")]
        public bool ClustersShouldBeShown
        {
            get { return OrigNode.NodeData.ClustersShouldBeShown; }
            set
            {
                if (OrigNode.NodeData.ClustersShouldBeShown != value)
                {
                    OrigNode.NodeData.ClustersShouldBeShown = value;
                    RaisePropertyChanged("ClustersShouldBeShown");
                    // VisibilityDataValuesToShowAndClustersShown reads this flag, so it is
                    // notified too and bound visibility updates with the toggle.
                    RaisePropertyChanged("VisibilityDataValuesToShowAndClustersShown");
                }
            }
        }

        [Category("View Options")]
        [DisplayName("Show Data Points")]
        public bool PointsShouldBeDisplayed
        {
            get { return OrigNode.NodeData.DisplayPoints; }
            set
            {
                if (OrigNode.NodeData.DisplayPoints != value)
                {
                    OrigNode.NodeData.DisplayPoints = value;
                    RaisePropertyChanged("PointsShouldBeDisplayed");
                    // The derived points-visibility flag depends on DisplayPoints, hence the
                    // second notification.
                    RaisePropertyChanged("VisibilityDataValuesToShowAndPointsShown");
                }
            }
        }

        /// <summary>
        /// Without a DisplayName attribute the grid labels this entry with the property name
        /// itself.
        /// </summary>
        [Category("View Options")]
        public Color CurrentEntityColour
        {
            get { return OrigNode.NodeData.CurrentColour; }
            set
            {
                if (OrigNode.NodeData.CurrentColour != value)
                {
                    OrigNode.NodeData.CurrentColour = value;
                    RaisePropertyChanged("CurrentEntityColour");
                }
            }
        }

        [Category("View Options")]
        [DisplayName("Clustered Contours")]
        public bool ClustersAreContoured
        {
            get { return OrigNode.NodeData.ContourClusters; }
            set
            {
                if (OrigNode.NodeData.ContourClusters != value)
                {
                    OrigNode.NodeData.ContourClusters = value;
                    RaisePropertyChanged("ClustersAreContoured");
                    // ShouldShowColorPicker is computed from ContourClusters, so changing
                    // contouring must also refresh it.
                    RaisePropertyChanged("ShouldShowColorPicker");
                }
            }
        }

        [Category("View Options")]
        [DisplayName("Contoured Points")]
        public bool PointsAreContoured
        {
            get
            {
                return OrigNode.NodeData.ContourPoints;
            }

            set
            {
                if (OrigNode.NodeData.ContourPoints != value)
                {
                    OrigNode.NodeData.ContourPoints = value;
                    RaisePropertyChanged("PointsAreContoured");
                }
            }
        }

        public bool VisibilityDataValuesToShowAndClustersShown
        {
            get
            {
                // True only when both hold; for example, with data values present but clusters
                // hidden, the getter returns false.
                if (OrigNode.NodeData.DataValuesExist && ClustersShouldBeShown)
                {
                    return true;
                }
                return false;
            }
        }

        public bool VisibilityDataValuesToShowAndPointsShown
        {
            get
            {
                // Same rule as the cluster flag, applied to the DisplayPoints setting.
                if (OrigNode.NodeData.DataValuesExist && PointsShouldBeDisplayed)
                {
                    return true;
                }
                return false;
            }
        }

        public bool ShouldShowColorPicker
        {
            get
            {
                // With data values present, contouring off gives true and contouring on gives
                // false; without data values the result is false either way.
                if (OrigNode.NodeData.DataValuesExist && !ClustersAreContoured)
                {
                    return true;
                }
                return false;
            }
        }

        [DisplayName("Show Cluster Color Picker")]
        public bool ShowColorPicker
        {
            get
            {
                return _showColorPicker;
            }
            set
            {
                if (_showColorPicker != value)
                {
                    _showColorPicker = value;
                    RaisePropertyChanged("ShowColorPicker");
                    // Also notifies ShouldShowColorPicker, so anything bound to that flag re-reads
                    // it after this toggle changes.
                    RaisePropertyChanged("ShouldShowColorPicker");
                }
            }
        }
    }
}
