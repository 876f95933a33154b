/*
 * Turns a seismic data node's filtered points (X, Y, Z plus a data value W) into viewport entities
 * and keeps them there with a colour legend. It builds three kinds of entity: cluster spheres, a
 * point cloud coloured from the contour range, and a plain point cloud. The constructor sets up
 * the contour range and view options, builds every entity, and runs viewGeometries through the
 * project's long-action handler. It then draws the legend and subscribes to node, view-option,
 * contour-range, geometry-graph and CAD-context events. Those handlers either rebuild entities
 * (remove, build, then re-add) or only switch visibility and colours. Entities must be built
 * before any visibility update, since the updaters dereference UncolouredPointCloud and Spheres
 * directly.
 */
using LORRAVIA.UserInterface;
using LORRAVIA;
using System;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Drawing;
using System.ComponentModel;
using System.Windows;
using System.Timers;
using System.Windows.Threading;
using System.Threading;

namespace LORRAVIA
{
	public class SeismicNodeView : GeometryNodeView, IGenericViewOptionsProvider
    {

        /// <summary>
        /// Clusters grouped by cluster ID, filled by buildSpheres: index i holds the points whose
        /// ID is i + 1. updateClusterColours averages each list to colour the matching sphere.
        /// </summary>
        public List<List<ClusteredPoint>> allClusters = new List<List<ClusteredPoint>>();

        /// <summary>
        /// Extremes, mean, standard deviation and values of the node's data values (the W of each
        /// filtered point); empty statistics when there are none.
        /// </summary>
        private SummaryStatistics initializeStatistics()
        {
            var stats = new SummaryStatistics();
            // The null-conditional operators make values null when OrigNode or its filtered list
            // is null; that case and an empty list both return default statistics.
            var values = OrigNode?.getFilteredLocationsAndValues()?.Select(p => p.W).ToList();
            if (values == null || values.Count == 0)
                return stats;
            stats.data = values;
            stats.num_data = values.Count;
            stats.min = values.Min();
            stats.max = values.Max();
            stats.mean = values.Average();
            // This is the population standard deviation, dividing by the count rather than count -
            // 1. For values 1 and 3, mean is 2 and stdv is sqrt((1 + 1) / 2) = 1.
            stats.stdv = Math.Sqrt(values.Sum(w => (w - stats.mean) * (w - stats.mean)) / values.Count);
            return stats;
        }

        public SeismicNodeView(SeismicDataNode sdn, StagedProjectViewContext stageContext, CADProjectViewContext cadContext, ILabelFactory labelFactory)
            : base(sdn, stageContext, cadContext, labelFactory, true)
        {
            var intermediateStatistics = initializeStatistics();
            // The same built-in Rainbow table is used by updateContourRange and
            // updateClusterColours, so a rebuilt range keeps the colours it started with.
            var colorTableToUse = ColourTable.BuiltInTable.Rainbow;
            sdn.DataModifiedByOffsetChange += onDataModified;
            if (sdn.NodeData.DataValuesExist)
            {
                // The range spans the node's own min and max values. IntervalCount is set before
                // the sample locations and colours are generated from it.
                CRange = new ContourRange(OrigNode.NodeData.minValue, OrigNode.NodeData.maxValue, intermediateStatistics, new ColourTable(colorTableToUse), "");
                CRange.IntervalCount = 20;

                CRange.generateSampleLocations();
                CRange.generateSampleColours();
            }
            else
            {
                // Without data values there is no contour range. drawLegend, detach and the CRange
                // subscription below all check for null, and only buildColouredPointCloud's
                // data-values branch reaches createColouredVertices, which needs CRange.
                CRange = null;
            }

            var project = (Project)cadContext.CADProject;
            _viewOptions = new SeismicNodeViewOptions(sdn);
            // ProjectExternal mirrors whether the geometry graph currently has an External set;
            // ListenGeomGraphChanged keeps it in step later.
            _viewOptions.ProjectExternal = sdn.GeomGraph.External != null;

            // Make sure current point entity colour is up to date
            ViewOptions.CurrentEntityColour = OrigNode.NodeData.CurrentColour;

            // ViewOptionsChanged listens both to the options and to this view's own extended
            // property events, so a change raised by either one reaches it.
            ViewOptions.PropertyChangedExtended += ViewOptionsChanged;
            PropertyChangedExtended += ViewOptionsChanged;

            // Entities must exist before viewGeometries runs, because updateEntityVisibility
            // dereferences UncolouredPointCloud and iterates Spheres.
            buildAllEntities();

            var args = new DoWorkEventArgs(true); // By default, updates will be homed
            project.LongActionHandler.SetupLongAction("Creating Model", true, false);
            // DoLongAction calls viewGeometries; that method handles both a background-worker
            // sender and a plain call.
            project.LongActionHandler.DoLongAction(viewGeometries, args);

            drawLegend();

            if (CADContext != null)
            {
                CADContext.CADProject.GeomGraph.PropertyChangedExtended += ListenGeomGraphChanged;
                CADContext.PropertyChanged += OnCADContextPropertyChange;
                CADContext.ViewportLayoutChanged += OnViewportLoaded;
            }
            if (CRange != null)
            {
                CRange.PropertyChangedExtended += ListenContourRangePropertyChanged;
            }
            ViewOptions.PropertyChangedExtended += ListenNodePropertyChanged;
        }
		protected SeismicDataNode _seismicNode 
		{ 
			get{ return (SeismicDataNode)Node; } 
		}

        #region CLUSTERING
        /// <summary>
        /// On first read, the method is resolved from the node's stored enum through
        /// GeometryImportSeismicData.ClusteringMethodItems and cached on the node data. The setter
        /// raises a change only when the reference differs, and does not rebuild spheres by itself.
        /// </summary>
        public ClusteringMethodItem clusteringMethod
        {
            get
            {
                if (OrigNode.NodeData.clusteringMethod == null)
                {
                    OrigNode.NodeData.clusteringMethod = GeometryImportSeismicData.ClusteringMethodItems[OrigNode.NodeData.clusteringMethodEnum];
                }
                return OrigNode.NodeData.clusteringMethod;
            }
            set
            {
                if (OrigNode.NodeData.clusteringMethod != value)
                {
                    OrigNode.NodeData.clusteringMethod = value;
                    RaisePropertyChanged("clusteringMethod");
                }
            }
        }
        #endregion

        #region PROPERTIES
        public SeismicDataNode OrigNode
        {
            get
            {
                return (SeismicDataNode)GeometryNode;
            }
        }
        /// <summary>
        /// Overridden to do nothing; point and sphere colours are set by the build and update
        /// methods in this class.
        /// </summary>
        protected override void applyPropertyColour() { }

        public ContourRange CRange { get; private set; }
        /// <summary>
        /// A contour range over cluster averages only, recreated on every updateClusterColours call
        /// while clusters are contoured.
        /// </summary>
        public ContourRange ClusterContourRange { get; private set; }

        /// <summary>
        /// Forces ColouredVertices to rebuild on its next read. onContourRangeChanged sets it
        /// around its rebuild, updateContourRange sets it, and updateLegend clears it afterwards.
        /// </summary>
        private bool CRangeChanged;

        #endregion

        #region ENTITIES

		private List<PointRGBW> ColouredVertices //Getter for ColouredVertices
        {
            get
            {
				// create a new array each time if CRange has been altered or there are changes to the points
                if (_colouredVertices == null || OrigNode.NodeData.FilteredLocationsAndValues.Count() != _colouredVertices.Count || CRangeChanged)
                {
                    createColouredVertices();
                }

                return _colouredVertices;
            }
        }
        public PointCloud ColouredPointCloud
        {
            get { return _colouredPointCloud; }
            set { _colouredPointCloud = value; }
        }
        public PointCloud UncolouredPointCloud
        {
            get { return _uncolouredPointCloud; }
            set { _uncolouredPointCloud = value; }
        }
        public List<Entity> Spheres
        {
            get { return _spheres; }
            set { _spheres = value; }
        }

        /// <summary>
        /// Rebuilds the shared list from the current fields in the order spheres, coloured cloud,
        /// uncoloured cloud, skipping nulls. Removal and re-adding therefore always act on whatever
        /// the fields hold at call time.
        /// </summary>
        public List<Entity> getAllEntitiesToAdd()
        {
            _allEntities = new List<Entity>();
            if (Spheres != null) { _allEntities.AddRange(Spheres); }
            if (ColouredPointCloud != null) { _allEntities.Add(ColouredPointCloud); }
            if (UncolouredPointCloud != null) { _allEntities.Add(UncolouredPointCloud);}

            return _allEntities;
        }

        /// <summary>
        /// Returns the list from the last getAllEntitiesToAdd call; before any such call it is
        /// null.
        /// </summary>
        public List<Entity> getAllExistingEntities()
        {
            return _allEntities;
        }
		
        /// <summary>
        /// A coloured point that also carries its data value W, so the value survives cloning and
        /// the offset shift in buildColouredPointCloud.
        /// </summary>
        public class PointRGBW : PointRGB
        {
            public PointRGBW(double x, double y, double z, System.Drawing.Color colour, double w)
            : base(x, y, z, colour)
            {
                W = w;
            }
            /// <summary>
            /// Copy constructor used by Clone; a null source leaves W at its default of 0.
            /// </summary>
            protected PointRGBW(PointRGBW another)
                : base(another)
            {
                if (another != null)
                {
                    W = another.W; // as long as this is the lowest base class, this is ok
                }
            }

            public double W { get; set; }

            public override object Clone()
            {
                return new PointRGBW(this);
            }
        }
        private List<PointRGBW> _colouredVertices; // Only true "vertices"
        private PointCloud _colouredPointCloud;
        private PointCloud _uncolouredPointCloud;
        private List<Entity> _spheres;
        /// <summary>
        /// Used as the line weight of both point clouds.
        /// </summary>
        public const float POINT_SIZE = 3f;
        /// <summary>
        /// Static, so every SeismicNodeView instance shares this list, and each getAllEntitiesToAdd
        /// call replaces it.
        /// </summary>
        private static List<Entity> _allEntities;
        #endregion

        #region VIEW OPTIONS
        public SeismicNodeViewOptions ViewOptions
        {
            get { return _viewOptions; }
        }
        public ViewOptionsBase ViewOptionsAsBase
        {
            get { return _viewOptions; }
        }

        /// <summary>
        /// False when there is no CAD context, as well as when the geometry graph has no External.
        /// </summary>
        public bool ExternalSet
        {
            get { return CADContext?.CADProject.GeomGraph.External != null; }
        }
        private SeismicNodeViewOptions _viewOptions;
        #endregion


        #region ENTITY CONSTRUCTION
        public void buildAllEntities()
        {
            buildSpheres();
            buildColouredPointCloud();
            buildUncolouredPointCloud();
        }
        public void buildSpheres()
        {

            Spheres = new List<Entity>();

            // Build spherical clusters
            allClusters = new List<List<ClusteredPoint>>();
            // Points are clustered by the node's eps and minPts. An ID of -1 marks a point in no
            // cluster, and those points are dropped.
            foreach (var clPt in ClusteredPoint.GetClusters(OrigNode.NodeData.FilteredLocationsAndValues.ToArray(), OrigNode.NodeData.eps, OrigNode.NodeData.minPts))
            {
                var clusterID = clPt.ClusterID;
                if (clusterID != -1)
                {
                    // IDs are taken as starting at 1. For IDs 1, 1, 2: 1 > 0 makes list 0, the
                    // next 1 is not > 1 and goes to allClusters[0], and 2 > 1 makes list 1.
                    if (clusterID > allClusters.Count())
                    {
                        var cluster = new List<ClusteredPoint>();
                        cluster.Add(clPt);
                        allClusters.Add(cluster);
                    }
                    else
                    {
                        allClusters[clusterID - 1].Add(clPt);
                    }
                }
            }

            var drawingColor = ViewOptions.CurrentEntityColour.ToDrawingColor();

            // Spheres are created in world coordinates shifted by the global offset, using the
            // current entity colour, transparency and the node's scale factor.
            var spherePoints = ClusteredPoint.CreateSpheres(clusteringMethod, allClusters.ToArray(), GeometryNode.GeomGraph.GlobalOffset, drawingColor, Transparency, OrigNode.NodeData.ScaleFactor);

            // Spheres was reassigned to a new empty list above, so this loop runs before the
            // created spheres are added.
            foreach (Entity e in Spheres)
            {
                e.EntityData = this;
            }

            if (spherePoints != null)
            {
                Spheres.AddRange(spherePoints);
            }

        }
        public void buildColouredPointCloud()
        {
            // The coloured cloud is null when the node has no data values or no coloured vertices;
            // the visibility code checks for that null.
            if (OrigNode.NodeData.DataValuesExist)
            {
                if (ColouredVertices != null)
                {
                    var globalOffset = GeometryNode.GeomGraph.GlobalOffset;
                    // Vertices hold node coordinates; the global offset is subtracted here so the
                    // cloud lines up with the uncoloured cloud and the spheres. W is carried
                    // along.
                    var PointList = from colouredPt in ColouredVertices
                                    select new PointRGBW(colouredPt.X - globalOffset.X, colouredPt.Y - globalOffset.Y,
                                        colouredPt.Z - globalOffset.Z, colouredPt.GetDrawingColor(), colouredPt.W);

                    ColouredPointCloud = new PointCloud(PointList.Cast<Point3D>().ToList())
                    {
                        LineWeight = POINT_SIZE,
                        LineWeightMethod = colorMethodType.byLayer,
                        EntityData = this
                    };

                }
                else
                {
                    ColouredPointCloud = null;
                }
            }
            else
            {
                ColouredPointCloud = null;
            }
        }


        public void buildUncolouredPointCloud()
        {
            // Built from every filtered point, including ones outside a custom range, and shifted
            // by the same global offset as the coloured cloud.
            List<Point3D> PointList = OrigNode.NodeData.FilteredLocationsAndValues.Select(
                pt => (Point3D)pt.Clone() - GeometryNode.GeomGraph.GlobalOffset
                ).ToList();

            UncolouredPointCloud = new PointCloud(PointList);

            UncolouredPointCloud.LineWeight = POINT_SIZE;
            UncolouredPointCloud.LineWeightMethod = colorMethodType.byLayer;
            UncolouredPointCloud.EntityData = this;
        }

        /// <summary>
        /// Works on unshifted node coordinates; the offset is applied later in
        /// buildColouredPointCloud. The capacity is the full count, but excluded points are never
        /// added.
        /// </summary>
        private void createColouredVertices()
        {
            var shiftedLocationsAndVals = this.OrigNode.NodeData.FilteredLocationsAndValues;

            _colouredVertices = new List<PointRGBW>(shiftedLocationsAndVals.Count);
            for (int i = 0; i < shiftedLocationsAndVals.Count; i++)
            {
                var locationPt = shiftedLocationsAndVals[i];
                var value = shiftedLocationsAndVals[i].W;

                if (valueOutsideCustomRange(value, CRange))
                {
                    continue;
                }

                // Requires CRange to be non-null; this method is reached only through the
                // data-values branch of buildColouredPointCloud.
                var colouredPt = CRange.getColourForValue(value).ToDrawingColor();

                var newColoredVertex = new PointRGBW(locationPt.X, locationPt.Y, locationPt.Z, colouredPt, value);
                _colouredVertices.Add(newColoredVertex);
            }
        }
        #endregion ENTITY CONSTRUCTION

        #region DETACHING
        /// <summary>
        /// Unhooks what the constructor subscribed, except ViewOptionsChanged, and removes the
        /// shared legend by its ID. CADContext is dereferenced without a null check here.
        /// </summary>
        public override void detach()
        {
            base.detach();

            // Disconnect listeners from CRange
            if (CRange != null)
            {
                CRange.PropertyChangedExtended -= ListenContourRangePropertyChanged;
            }

            CADContext.CADProject.GeomGraph.PropertyChangedExtended -= ListenGeomGraphChanged;
            CADContext.ViewportLayoutChanged -= OnViewportLoaded;
            CADContext.PropertyChanged -= OnCADContextPropertyChange;
            CADContext.CADViewContext.RemoveViewportLegend("point_data_viewport_legend_id");
            _seismicNode.DataModifiedByOffsetChange -= onDataModified;
			_viewOptions.PropertyChangedExtended -= ListenNodePropertyChanged;
        }
        /// <summary>
        /// Reports progress twice around the UI work. The start value is 50, or 25 with an External
        /// set, and it doubles to 100 or 50 for the second report.
        /// </summary>
        private void viewGeometries(object sender, DoWorkEventArgs e)
        {
            RFCBackgroundWorker bgWorker = sender as RFCBackgroundWorker;
            var homeDebugView = 50;
            if (ExternalSet)
            {
                homeDebugView = 25;
            }
            if (bgWorker != null)
            {
                bgWorker.ReportProgress(homeDebugView);
                homeDebugView += homeDebugView;
                Thread.Sleep(100);    // Needed to properly update progress bar
            }
            if (bgWorker != null)
            {
                // When running on a background worker, entity visibility and viewport changes are
                // marshalled to the UI thread through the Dispatcher.
                Dispatcher.Invoke(new Action(() => {
                    updateEntityVisibility();
                    generateViewport();
                }));
            }
            else
            {
                updateEntityVisibility();
                generateViewport();
            }
            if (bgWorker != null)
            {
                bgWorker.ReportProgress(homeDebugView);
                Thread.Sleep(100);    // Needed to properly update progress bar
            }
        }
        #endregion DETACHING

        /// <summary>
        /// Only a CUSTOM range source can exclude values; &amp;&amp; binds tighter than ||. With
        /// CustomMin 0 and AllowLessThanMin false, a value of -1 returns true and is skipped. Any
        /// other source returns false.
        /// </summary>
        private static bool valueOutsideCustomRange(double value, ContourRange contourRange)
        {
            return (contourRange.RangeSource == ContourRange.MinMaxSource.CUSTOM
                && (!contourRange.AllowLessThanMin && value < contourRange.CustomMin
                || !contourRange.AllowGreaterThanMax && value > contourRange.CustomMax));
        }

        /// <summary>
        /// The old entities are removed before the rebuild, while the fields still reference them.
        /// The flag forces fresh vertex colours, and the long action re-adds everything. Null args
        /// leave the update un-homed, unlike the constructor's true.
        /// </summary>
        public void onContourRangeChanged()
        {
            // Update all components in viewport colours and legend (because both depend on CRange)
            CRangeChanged = true;
            RemoveEntitiesFromViewport();
            buildColouredPointCloud();
            CRangeChanged = false;
            var project = (Project)CADContext.CADProject;
            var args = new DoWorkEventArgs(null);
            project.LongActionHandler.SetupLongAction("Applying Contour Settings", true, false);
            project.LongActionHandler.DoLongAction(viewGeometries, args);
            drawLegend();
        }

        #region LISTENERS
        /// <summary>
        /// A new viewport layout has none of this view's entities, so they are added again and the
        /// legend redrawn.
        /// </summary>
        protected virtual void OnViewportLoaded(object sender, PropertyChangedEventArgs args)
        {
            generateViewport();
            drawLegend();
        }

        protected virtual void OnCADContextPropertyChange(object sender, PropertyChangedEventArgs args)
        {
            // Show/hide the legend if the view is changed to and from 3D view
            if (args.PropertyName == "CurrentViewMode")
            {
                if (IsVisibleInCurrentTab)
                {
                    drawLegend();
                }
                else
                {
                    CADContext?.CADViewContext.SetViewportLegendVisibleByID("point_data_viewport_legend_id", false);
                }
            }
        }

        protected void ListenGeomGraphChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // so if ProjectExternal is turned off, we need to redraw, but forcefully turn ViewOuter off
            if (args.PropertyName == "ProjectExternal")
            {
                if (!ExternalSet)
                {
                    ViewOptions.ViewOuter = false; // This has to happen before the call to viewGeometries()
                    ViewOptions.ProjectExternal = false;
                }


                // The redraw runs on every ProjectExternal change, not only when it turns off.
                var project = (Project)CADContext.CADProject;
                var args2 = new DoWorkEventArgs(null);
                project.LongActionHandler.SetupLongAction("Applying Contour Settings", true, false);
                project.LongActionHandler.DoLongAction(viewGeometries, args2);
            }
        }

        protected void onDataModified()
        // Called when there are changes to the data within the DataGrid
        {
            rebuildAllEntities();
        }

        /// <summary>
        /// Runs synchronously, without the long-action progress. Removal comes first so the old
        /// entity references are still in the fields when they are removed.
        /// </summary>
        protected void rebuildAllEntities()
        {
            RemoveEntitiesFromViewport();
            buildAllEntities();
            updateEntityVisibility();
            generateViewport();
        }

        protected void ListenNodePropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // If one of these properties is changing, we know that all entities need to be reconstructed so that these changes are rendered.
            if (args.PropertyName == "DrawMode"  ||
                args.PropertyName == "LineWeight"  ||
                args.PropertyName == "ProjectExternal" ||
                args.PropertyName == "ViewOuter") {
                updateEntityVisibility();
                generateViewport();
            // If one of these properties is changing, we know that the legend needs to be redrawn to properly render these new changes
            } else if (args.PropertyName == "FileTitle" ||
                        args.PropertyName == "MapType" ||
                        args.PropertyName == "StartDate" ||
                        args.PropertyName == "EndDate") {
                drawLegend();
            }
        }

        protected void ListenContourRangePropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // Only a property named "CRange" triggers a rebuild; other range property changes are
            // ignored here.
            if (args.PropertyName == "CRange")
            {
                onContourRangeChanged();
            }
        }
        #endregion LISTENERS

        #region UPDATERS
        /// <summary>
        /// Cluster colours are applied after visibility because they may rebuild
        /// ClusterContourRange from allClusters.
        /// </summary>
        public void updateEntityVisibility()
        {
            updateClusterVisibility();
            updatePointCloudVisibilityAndContours();
            updateClusterColours();
        }

        private void drawLegend()
        {
            // Dates use the short date format "d"; a null date leaves its legend field null.
            var legendArgs = new ViewportLegendDrawArgs()
            {
                title = OrigNode.NodeData.FileTitle,
                subtitle = OrigNode.NodeData.MapType,
                startDate = OrigNode.NodeData.StartDate?.ToString("d"),
                endDate = OrigNode.NodeData.EndDate?.ToString("d"),
                legendLength = 550,
                flipped = false,
                viewportAlignment = System.Drawing.ContentAlignment.BottomCenter,
                drawHorz = true
            };
            var cadContext = CADContext;
            // The legend is shown only when there is a contour range. The node's UID is recorded
            // so the shared legend slot knows which node it belongs to.
            if (cadContext != null && CRange != null)
            {
                cadContext.pointDataViewportLegendAssociatedNodeID = this.GeometryNode.UID.ToString();
                cadContext.CADViewContext.UpdateViewportLegend("point_data_viewport_legend_id", CRange, legendArgs);
                cadContext.CADViewContext.SetViewportLegendVisibleByID("point_data_viewport_legend_id", true);
            }

        }
        /// <summary>
        /// Replaces CRange and rebuilds the coloured cloud with CRangeChanged still true, then
        /// updates visibility, colours and the legend. The flag is cleared last.
        /// </summary>
        public void updateLegend()
        {
            updateContourRange();
            buildColouredPointCloud();
            updatePointCloudVisibilityAndContours();
            updateClusterColours();
            drawLegend();
            CRangeChanged = false;
        }

        public void updateContourRange()
        {

            if (CRange != null)
            {
                // The handler is detached from the old range first, so the old range can no longer
                // call onContourRangeChanged once it is replaced.
                CRange.PropertyChangedExtended -= ListenContourRangePropertyChanged;
            }
            // The range is recreated from the node's current min, max and fresh statistics,
            // whether or not data values exist.
            CRange = new ContourRange(OrigNode.NodeData.minValue, OrigNode.NodeData.maxValue, initializeStatistics(), new ColourTable(ColourTable.BuiltInTable.Rainbow), "");
            CRange.PropertyChangedExtended += ListenContourRangePropertyChanged;
            CRange.IntervalCount = 20;

            CRange.generateSampleLocations();
            CRange.generateSampleColours();
            CRangeChanged = true;
        }

        // This is for PointData entities - structs and graphs have their own specific viewing functions
        public void generateViewport()
        {
            // Removal and re-adding both use getAllEntitiesToAdd, so they act on the current
            // fields. The Contains check keeps an entity from being added twice.
            RemoveEntitiesFromViewport();
            var entitiesForViewport = getAllEntitiesToAdd();
            if (entitiesForViewport != null)
            {
                if (CADContext?.ViewportLayout != null)
                {
                    foreach (var e in entitiesForViewport)
                    {
                        if (!CADContext.ViewportLayout.Entities.Contains(e))
                        {
                            CADContext?.ViewportLayout?.Entities.Add(e);
                        }
                    }
                    updateViewport();
                }
            }
        }
        public void updateViewport()
        {
            // Each step is a no-op when there is no CAD context or viewport layout.
            CADContext?.ViewportLayout?.PostProcessEntitiesAndLabels();
            CADContext?.ViewportLayout?.ZoomFitOnAllViewports(5); // Eyeshot seems to add extra zoom, so this is zoomed out by 5% I think.
            CADContext?.ViewportLayout?.InvalidateViewport();
        }
        /// <summary>
        /// updateViewport is called even when nothing was removed or there is no layout.
        /// </summary>
        public void RemoveEntitiesFromViewport()
        {
            var entitiesForViewport = getAllEntitiesToAdd();
            if (entitiesForViewport != null)
            {
                if (CADContext?.ViewportLayout != null)
                {
                    foreach (var e in entitiesForViewport)
                    {
                        if (CADContext.ViewportLayout.Entities.Contains(e))
                        {
                            CADContext?.ViewportLayout?.Entities.Remove(e);
                        }
                    }
                }
            }

            updateViewport();
        }

        #region ONCHANGE HANDLING
        protected void ViewOptionsChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // Each case refreshes only the part its option affects; every change, including
            // unknown names, ends with updateViewport.
            switch (args.PropertyName)
            {
                case nameof(SeismicNodeViewOptions.ClustersShouldBeShown):
                    updateClusterVisibility();
                    break;
                case nameof(SeismicNodeViewOptions.ClustersAreContoured):
                case nameof(SeismicNodeViewOptions.CurrentEntityColour):
                    updateClusterColours();
                    break;
                case nameof(SeismicNodeViewOptions.PointsAreContoured):
                case nameof(SeismicNodeViewOptions.PointsShouldBeDisplayed):
                    updatePointCloudVisibilityAndContours();
                    break;
                case TRANSPARENCY:
                    updateClusterColours();
                    break;
                default:
                    break;
            }
            updateViewport();
        }

        public void updatePointCloudVisibilityAndContours()
        {
            // Three cases. Shown, contoured and with data, the coloured cloud is visible. Shown
            // but not contoured, or without data, the uncoloured cloud is visible. Not shown, both
            // are hidden. For example, shown and contoured with no data values falls to the second
            // case.
            if (ViewOptions.PointsShouldBeDisplayed && OrigNode.NodeData.DataValuesExist && ViewOptions.PointsAreContoured)
            {

                if (ColouredPointCloud != null) { ColouredPointCloud.Visible = true; }
                UncolouredPointCloud.Visible = false;
            }
            else if (ViewOptions.PointsShouldBeDisplayed && ((!ViewOptions.PointsAreContoured) || (!OrigNode.NodeData.DataValuesExist)))
            {
                if (ColouredPointCloud != null) { ColouredPointCloud.Visible = false; }
                UncolouredPointCloud.Visible = true;
            }
            else if (!ViewOptions.PointsShouldBeDisplayed)
            {
                if (ColouredPointCloud != null) { ColouredPointCloud.Visible = false; }
                UncolouredPointCloud.Visible = false;
            }
        }
        public void updateClusterVisibility()
        {

            if (ViewOptions.ClustersShouldBeShown)
            {
                // The foreach casts each sphere entity to Mesh.
                foreach (Mesh se in Spheres)
                {
                    se.Visible = true;
                }
            }
            else
            {
                foreach (Mesh se in Spheres)
                {
                    se.Visible = false;
                }
            }
        }

        public void updateClusterColours()
        {
            if (ViewOptions.ClustersAreContoured)
            {
                // Averages come back in allClusters order, and spheres are coloured by the same
                // index, which relies on one sphere per cluster in that order.
                var avgValues = ClusteredPoint.getAvgValues(allClusters.ToArray());
                if (!avgValues.Any())
                {
                    return;
                }
                // The cluster range spans only the cluster averages, independent of CRange; with
                // no clusters there is nothing to colour.
                ClusterContourRange = new ContourRange(avgValues.Min(), avgValues.Max(), initializeStatistics(), new ColourTable(ColourTable.BuiltInTable.Rainbow), "");
                ClusterContourRange.IntervalCount = 20;
                ClusterContourRange.generateSampleLocations();
                ClusterContourRange.generateSampleColours();
                var colourInd = 0;
                foreach (Entity se in Spheres)
                {
                    var colour = ClusterContourRange.getColourForValue(avgValues[colourInd]);
                    // The alpha channel comes from converted_transparency and only the RGB comes
                    // from the contour colour. Contoured and plain spheres therefore share the
                    // same transparency.
                    se.Color = System.Drawing.Color.FromArgb(converted_transparency(), colour.R, colour.G, colour.B);
                    colourInd++;
                }
            }
            else
            {
                foreach (Mesh se in Spheres)
                {
                    var colour = ViewOptions.CurrentEntityColour.ToDrawingColor();
                    se.Color = System.Drawing.Color.FromArgb(converted_transparency(), colour.R, colour.G, colour.B);
                }
            }
        }
        #endregion ONCHANGE HANDLING


        #endregion UPDATERS

        /// <summary>
        /// Unlike detach, this also removes ViewOptionsChanged, but it leaves the CRange
        /// subscription and the legend in place.
        /// </summary>
        public void DisconnectListeners()
        {
          
            CADContext.CADProject.GeomGraph.PropertyChangedExtended -= ListenGeomGraphChanged;
            CADContext.PropertyChanged -= OnCADContextPropertyChange;
            CADContext.ViewportLayoutChanged -= OnViewportLoaded;
            _seismicNode.DataModifiedByOffsetChange -= onDataModified;
            _viewOptions.PropertyChangedExtended -= ListenNodePropertyChanged;
            _viewOptions.PropertyChangedExtended -= ViewOptionsChanged;
        }

        protected override void disconnectFromViewportLayout()
        {
            // Entities are removed while the base class still holds the viewport layout.
            RemoveEntitiesFromViewport();
            base.disconnectFromViewportLayout();
        }
    }
}
