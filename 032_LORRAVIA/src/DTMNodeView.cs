/*
 * Turns a terrain-model node's located data values into coloured display geometry: a contoured
 * mesh, a point cloud and, when the project has an external shell, versions of both draped onto
 * that shell's mesh. The constructor picks a colour table and contour range from the value
 * statistics. It then runs viewGeometries as a long action, which rebuilds the vertex lists,
 * clouds and meshes and calls updateDrawMode to pick the shown entity from the draw mode and the
 * ProjectExternal and ViewOuter options. Each built object sits in a private field behind a getter
 * that builds it on first read, and handlers for contour, view-option and geometry-graph changes
 * rebuild or restyle them. Draping works in the global-offset frame: vertices are projected
 * vertically onto the highest shell triangle within a height tolerance, then each data triangle is
 * re-triangulated with the shell's edge crossings and vertices so the draped mesh follows the
 * shell.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using Dallatix.RTree;

namespace LORRAVIA
{
    public class DTMNodeView : GeometryNodeView, IGenericViewOptionsProvider, IExportableContourSurface
    {
        /// <summary>
        /// Downcast of the base GeometryNode; the view assumes its node is a
        /// DigitalTerrainModelNode, and the explicit cast throws InvalidCastException otherwise.
        /// </summary>
        private DigitalTerrainModelNode OrigNode => (DigitalTerrainModelNode)this.GeometryNode;

        /// <summary>
        /// Contour range shared by every coloured point, every contour mesh and the legend built
        /// here; it is created in the constructor and listened to for ContourUpdate.
        /// </summary>
        public ContourRange CRange { get; private set; }

        /// <summary>
        /// Offset-adjusted points coloured by CRange with their data value in W, holding only
        /// values inside the node's filter range and, in custom mode, inside the custom range.
        /// </summary>
        private List<PointRGBW> _colouredVertices;

        /// <summary>
        /// Builds the list on first read; viewGeometries rebuilds it unconditionally, so a later
        /// read returns the most recent build.
        /// </summary>
        private List<PointRGBW> ColouredVertices
        {
            get
            {
                if (this._colouredVertices == null)
                {
                    createColouredVertices();
                }

                return this._colouredVertices;
            }
        }

        /// <summary>
        /// Points that project onto the external shell, placed at the shell's height; filled
        /// together with the outer list by a single createProjectedColouredVertices call.
        /// </summary>
        private List<PointRGBW> _projectedSurfaceColouredVertices;

        /// <summary>
        /// Either projected-list getter, when its own field is null, rebuilds both lists from the
        /// current external shell.
        /// </summary>
        private List<PointRGBW> ProjectedSurfaceColouredVertices
        {
            get
            {
                if (this._projectedSurfaceColouredVertices == null)
                {
                    createProjectedColouredVertices(this.CADContext?.CADProject.GeomGraph.ExternalShell);
                }

                return this._projectedSurfaceColouredVertices;
            }
        }

        /// <summary>
        /// Points with no shell triangle beneath them within tolerance; they keep their own
        /// offset-adjusted height.
        /// </summary>
        private List<PointRGBW> _projectedOuterColouredVertices;

        private List<PointRGBW> ProjectedOuterColouredVertices
        {
            get
            {
                if (this._projectedOuterColouredVertices == null)
                {
                    createProjectedColouredVertices(this.CADContext?.CADProject.GeomGraph.ExternalShell);
                }

                return this._projectedOuterColouredVertices;
            }
        }

        /// <summary>
        /// Contour mesh over the node's filtered data, in the global-offset frame.
        /// </summary>
        private LORRAVIAContourMesh _colouredMesh;

        /// <summary>
        /// Built lazily; when the node yields no mesh the field stays null and each later read
        /// tries again.
        /// </summary>
        public LORRAVIAContourMesh ColouredMesh
        {
            get
            {
                if (this._colouredMesh == null)
                {
                    createColouredMesh();
                }

                return this._colouredMesh;
            }
        }

        /// <summary>
        /// Draped mesh made only of data triangles whose three corners all project onto the shell.
        /// </summary>
        private LORRAVIAContourMesh _projectedSurfaceColouredMesh;

        /// <summary>
        /// Draped mesh made of every data triangle, with corners that miss the shell kept at their
        /// own height.
        /// </summary>
        private LORRAVIAContourMesh _projectedOuterColouredMesh;

        /// <summary>
        /// Rebuilds both draped meshes if either is missing, so toggling ViewOuter only switches
        /// which of the two ready meshes is returned.
        /// </summary>
        public LORRAVIAContourMesh ProjectedColouredMesh
        {
            get
            {
                if (this._projectedSurfaceColouredMesh == null || this._projectedOuterColouredMesh == null)
                {
                    createMeshForProjecting(this.CADContext?.CADProject.GeomGraph.ExternalShell);
                }

                if (this.ViewOptions.ViewOuter)
                {
                    return this._projectedOuterColouredMesh;
                }

                return this._projectedSurfaceColouredMesh;
            }
        }

        /// <summary>
        /// Unprojected point cloud built from ColouredVertices; its line weight follows
        /// ViewOptions.LineWeight.
        /// </summary>
        private RFCFastPointCloud _colouredPointCloud;

        public RFCFastPointCloud ColouredPointCloud
        {
            get
            {
                if (this._colouredPointCloud == null)
                {
                    createColouredPointCloud();
                }

                return this._colouredPointCloud;
            }
        }

        /// <summary>
        /// Draped cloud holding only the points that landed on the shell.
        /// </summary>
        private PointCloud _projectedSurfaceColouredPointCloud;

        /// <summary>
        /// Draped cloud holding the points on the shell plus those outside it.
        /// </summary>
        private PointCloud _projectedOuterColouredPointCloud;

        /// <summary>
        /// Same pattern as ProjectedColouredMesh: both clouds are built together and ViewOuter
        /// picks one.
        /// </summary>
        public PointCloud ProjectedColouredPointCloud
        {
            get
            {
                if (this._projectedSurfaceColouredPointCloud == null || this._projectedOuterColouredPointCloud == null)
                {
                    createPointCloudForProjecting();
                }

                if (this.ViewOptions.ViewOuter)
                {
                    return this._projectedOuterColouredPointCloud;
                }

                return this._projectedSurfaceColouredPointCloud;
            }
        }

        /// <summary>
        /// Fixed point size for both draped clouds; unlike the unprojected cloud they do not follow
        /// LineWeight.
        /// </summary>
        public const float POINT_SIZE = 3f;

        /// <summary>
        /// A coloured point that also carries the data value W it was coloured from, so later steps
        /// can filter it by value or interpolate values when re-triangulating.
        /// </summary>
        public class PointRGBW : PointRGB
        {
            public PointRGBW(double x, double y, double z, System.Drawing.Color colour, double w) : base(x,y,z,colour)
            {
                this.W = w;
            }

            public PointRGBW(double x, double y, double z, byte red, byte green, byte blue, double w) : base(x, y, z, red, green, blue)
            {
                this.W = w;
            }

            /// <summary>
            /// Copy constructor used by Clone; W is copied only when another is non-null.
            /// </summary>
            protected PointRGBW(PointRGBW another) : base(another)
            {
                if (another != null)
                {
                    this.W = another.W;
                }
            }

            public double W { get; set; }

            /// <summary>
            /// Overridden so that a clone stays a PointRGBW and keeps its W.
            /// </summary>
            public override object Clone()
            {
                return new PointRGBW(this);
            }
        }

        /// <summary>
        /// Created in the constructor from the node and never replaced; its PropertyChangedExtended
        /// event drives restyling.
        /// </summary>
        private DTMNNodeViewOptions _viewOptions;

        public DTMNNodeViewOptions ViewOptions => this._viewOptions;

        /// <summary>
        /// The same options object, exposed as ViewOptionsBase for IGenericViewOptionsProvider.
        /// </summary>
        public ViewOptionsBase ViewOptionsAsBase => this._viewOptions;

        /// <summary>
        /// True when the project's geometry graph has an External entity; the null-conditional
        /// makes it false when there is no CAD context.
        /// </summary>
        public bool ExternalSet => this.CADContext?.CADProject.GeomGraph.External != null;

        /// <summary>
        /// Extremes, mean, standard deviation and values of the node's data values (the W of each
        /// point) inside its filter range; empty statistics when there are none.
        /// </summary>
        private SummaryStatistics initializeStatistics()
        {
            var stats = new SummaryStatistics();
            // Uses the same filter-range test as the vertex and projection builders, so the
            // statistics describe the values that can be drawn.
            var values = this.OrigNode.getUnfilteredLocationsAndValues()?
                .Where(v => this.OrigNode.FilterMinMapValue <= v.W && v.W <= this.OrigNode.FilterMaxMapValue)
                .Select(v => v.W).ToList();
            // With no node data or nothing in range, the statistics object is returned with its
            // default fields.
            if (values == null || values.Count == 0)
                return stats;
            stats.data = values;
            stats.num_data = values.Count;
            stats.min = values.Min();
            stats.max = values.Max();
            stats.mean = values.Average();
            // Population standard deviation: the squared deviations are divided by Count, not
            // Count - 1. For the values 1 and 3 the mean is 2, the squared deviations sum to 2,
            // and stdv is sqrt(2 / 2) = 1.
            stats.stdv = Math.Sqrt(values.Sum(w => (w - stats.mean) * (w - stats.mean)) / values.Count);
            return stats;
        }

        /// <summary>
        /// Order matters here: the statistics and contour range must exist before viewGeometries
        /// colours anything, and the view options must exist before viewGeometries reaches
        /// updateDrawMode; event subscriptions come after the first build.
        /// </summary>
        public DTMNodeView(GeometryNode geometry, StagedProjectViewContext stageContext, CADProjectViewContext cadContext, ILabelFactory labelFactory) : base(geometry, stageContext, cadContext, labelFactory, true)
        {
            var node = geometry as DigitalTerrainModelNode;
            var stats = initializeStatistics();

            // Custom min/max
            // The default colortable is red to green; when there are negative elevations present, and negative extrema is
            // less than the absolute value of positive, switch to terrain colortable instead
            ColourTable.BuiltInTable contourColourTable = ColourTable.BuiltInTable.ByHue;
            // Terrain is chosen only when the most negative value outweighs the largest one: min
            // -50 with max 20 selects Terrain, while min -5 with max 20 keeps ByHue.
            if (stats != null && stats.min < 0 && stats.max < Math.Abs(stats.min))
            {
                contourColourTable = ColourTable.BuiltInTable.Terrain;
            }

            // The range starts from the node's filter bounds, with the statistics and an empty
            // format string.
            this.CRange = new ContourRange(this.OrigNode.FilterMinMapValue, this.OrigNode.FilterMaxMapValue, stats, new ColourTable(contourColourTable),
                string.Format(""));

            // set default number of interval for dtm contours to 20
            if (stats != null && node != null && node.MapType == "Hazard")
            { 
                // if there are less than 100 unique values, use those values as standard values
                // colours are also assigned to each unique values separately: see ProgressView.cs:createDTM() for the colour scheme
                int uniqueClasses = Convert.ToInt32(stats.max);
                // Convert.ToInt32 rounds to the nearest integer, so a largest class of 4.7 gives 5
                // classes. Below 100 classes each integer gets its own interval: for 5 the custom
                // range is 0.5 to 5.5 in 5 intervals of width 1 centred on 1 to 5. At 100 or more
                // the interval count is left as ContourRange set it.
                if (uniqueClasses < 100)
                {
                    CRange.IntervalCount = Convert.ToInt32(uniqueClasses);
                    CRange.RangeSource = ContourRange.MinMaxSource.CUSTOM;
                    CRange.CustomMin = 0.5;
                    CRange.CustomMax = uniqueClasses + 0.5;
                }
            }
            else
            {
                // Every non-Hazard map gets 20 intervals between its range bounds.
                this.CRange.IntervalCount = 20;
            }

            // Runs after the interval count and any custom range are set, so the sample locations
            // and their colours reflect them.
            this.CRange.generateSampleLocations();
            this.CRange.generateSampleColours();

            var project = (Project)cadContext.CADProject;
            this._viewOptions = new DTMNNodeViewOptions(node);
            // Draping starts on whenever an external entity exists; the check at the end of the
            // constructor turns it off again when no point projected.
            this._viewOptions.ProjectExternal = geometry.GeomGraph.External != null;
            this.Transparency = 1;

            var e = new DoWorkEventArgs(true);
            // viewGeometries runs through the project's long-action handler; when the sender is an
            // RFCBackgroundWorker, progress is reported and the draw-mode update is sent through
            // the Dispatcher.
            project.LongActionHandler.SetupLongAction("Creating Model", true);
            project.LongActionHandler.DoLongAction(viewGeometries, e);
            drawLegend();

            // Handlers are attached only when there is a CAD context; detach removes the same
            // handlers.
            if (this.CADContext != null)
            {
                this.CADContext.CADProject.GeomGraph.PropertyChangedExtended += ListenGeomGraphChanged;
                this.CADContext.PropertyChanged += OnCADContextPropertyChange;
                this.CADContext.ViewportLayoutChanged += OnViewportLoaded;
            }

            this.CRange.PropertyChangedExtended += ListenContourRangePropertyChanged;
            this.ViewOptions.PropertyChangedExtended += ListenNodePropertyChanged;

            // Reads the field, not the lazy getter, so it sees only what viewGeometries already
            // built; with no external shell, or no point over it, draping is switched off.
            if (_projectedSurfaceColouredVertices == null || !_projectedSurfaceColouredVertices.Any())
            {
                this._viewOptions.ProjectExternal = false;
            }
        }

        /// <summary>
        /// Unsubscribes every handler the constructor attached and removes the legend slot this
        /// view fills.
        /// </summary>
        public override void detach()
        {
            base.detach();
            this.CRange.PropertyChangedExtended -= ListenContourRangePropertyChanged;
            this.CADContext.CADProject.GeomGraph.PropertyChangedExtended -= ListenGeomGraphChanged;
            this.CADContext.ViewportLayoutChanged -= OnViewportLoaded;
            this.CADContext.PropertyChanged -= OnCADContextPropertyChange;
            this.CADContext.CADViewContext.RemoveViewportLegend("point_data_viewport_legend_id");
            this.ViewOptions.PropertyChangedExtended -= ListenNodePropertyChanged;
        }

        /// <summary>
        /// Rebuilds all geometry from the node's current data and CRange, then shows the entity
        /// chosen by updateDrawMode; used for the first build, after contour changes and when
        /// External changes.
        /// </summary>
        private void viewGeometries(object sender, DoWorkEventArgs e)
        {
            var bw = sender as RFCBackgroundWorker;
            // Progress starts at 25 when an external shell adds more stages and at 50 otherwise,
            // and doubles after each report; without a shell the reports are 50 and then 100.
            int progress = 50;

            if (this.ExternalSet)
            {
                progress = 25;
            }

            // Vertices are built first because the point cloud is packed from ColouredVertices.
            createColouredVertices();
            createColouredPointCloud();
            if (bw != null)
            {
                bw.ReportProgress(progress);
                progress += progress;
                System.Threading.Thread.Sleep(100);
            }

            // Draping is rebuilt only while an external entity is set; otherwise the projected
            // fields keep whatever they already held.
            if (this.ExternalSet)
            {
                // The projected lists are rebuilt before the draped clouds, which read them
                // through their getters.
                createProjectedColouredVertices(this.CADContext?.CADProject.GeomGraph.ExternalShell);
                createMeshForProjecting(this.CADContext?.CADProject.GeomGraph.ExternalShell);
                if (bw != null)
                {
                    bw.ReportProgress(progress);
                    progress += progress;
                    System.Threading.Thread.Sleep(100);
                }

                createPointCloudForProjecting();
                if (bw != null)
                {
                    bw.ReportProgress(progress);
                    progress += progress;
                    System.Threading.Thread.Sleep(100);
                }

                if (bw != null)
                {
                    bw.ReportProgress(progress);
                    progress += progress;
                    System.Threading.Thread.Sleep(100);
                }
            }

            // The contour mesh is built last; ContourMeshFromRegularMesh queues its contour update
            // on the GUI.
            createColouredMesh();

            // With a background worker this method runs off the UI thread, so updateDrawMode,
            // which swaps the viewed entity and refreshes the viewport, goes through the
            // Dispatcher.
            if (bw != null)
            {
                this.Dispatcher.Invoke(() =>
                {
                    updateDrawMode();
                });
            }
            else
            {
                updateDrawMode();
            }

            if (bw != null)
            {
                bw.ReportProgress(progress);
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Fills _colouredVertices in node order, skipping values outside the filter range or
        /// outside a custom range that disallows them.
        /// </summary>
        private void createColouredVertices()
        {
            var vertices = this.OrigNode.getUnfilteredLocationsAndValues().Where(v => this.OrigNode.FilterMinMapValue <= v.W && v.W <= this.OrigNode.FilterMaxMapValue).ToList();
            // The field is assigned before the loop, so the ColouredVertices getter used below
            // returns this new list instead of re-entering this method.
            this._colouredVertices = new List<PointRGBW>(vertices.Count);

            for (int i = 0; i < vertices.Count; i++)
            {
                // Positions are moved into the global-offset frame shared by every entity in this
                // view.
                var globPoint = (Point3D)vertices[i] - this.GeometryNode.GeomGraph.GlobalOffset;
                var v = vertices[i].W;
                if (valueOutsideCustomRange(v, this.CRange))
                {
                    continue;
                }
                var colour = this.CRange.getColourForValue(v);
                // The ARGB channels, alpha included, are copied into a System.Drawing.Color, and
                // the raw value is kept in W.
                var pointWColour = new PointRGBW(globPoint.X, globPoint.Y, globPoint.Z, System.Drawing.Color.FromArgb(colour.A, colour.R, colour.G, colour.B), v);
                this.ColouredVertices.Add(pointWColour);
            }
        }

        // custom colour ranges can exclude other-of-range values
        private static bool valueOutsideCustomRange(double value, ContourRange contourRange)
        {
            // Only custom ranges exclude anything. With CustomMin 0.5, CustomMax 5.5 and both
            // Allow flags false, 0 and 6 are excluded and 3 is kept; setting AllowGreaterThanMax
            // lets 6 through.
            return contourRange.RangeSource == ContourRange.MinMaxSource.CUSTOM &&
                   ((!contourRange.AllowLessThanMin && value < contourRange.CustomMin) ||
                    (!contourRange.AllowGreaterThanMax && value > contourRange.CustomMax));
        }

        /// <summary>
        /// Full rebuild for the new contour settings, followed by a legend redraw so the legend
        /// matches the new range.
        /// </summary>
        public void onContourRangeChanged()
        {
            var project = (Project)this.CADContext.CADProject;
            var e = new DoWorkEventArgs(null);
            project.LongActionHandler.SetupLongAction("Applying Contour Settings", true);
            project.LongActionHandler.DoLongAction(viewGeometries, e);
            drawLegend();
        }

        /// <summary>
        /// Re-runs contour updates on whichever meshes exist, with unbuilt ones skipped by the null
        /// checks, then redraws the legend.
        /// </summary>
        protected virtual void OnViewportLoaded(object sender, PropertyChangedEventArgs args)
        {
            _colouredMesh?.UpdateContours();
            _projectedSurfaceColouredMesh?.UpdateContours();
            _projectedOuterColouredMesh?.UpdateContours();
            drawLegend();
        }

        protected virtual void OnCADContextPropertyChange(object sender, PropertyChangedEventArgs args)
        {
            // Only view-mode changes are handled: the legend is shown for this node when its tab
            // is visible and hidden otherwise.
            if (args.PropertyName == "CurrentViewMode")
            {
                if (this.IsVisibleInCurrentTab)
                {
                    drawLegend();
                }
                else
                {
                    this.CADContext?.CADViewContext.SetViewportLegendVisibleByID("point_data_viewport_legend_id", false);
                }
                return;
            }
        }

        protected void ListenGeomGraphChanged(Object sender, PropertyChangedExtendedEventArgs args)
        {
            // A change of External invalidates the draping, so the whole geometry is rebuilt; when
            // External is cleared both draping options are forced off first, so updateDrawMode
            // falls back to the unprojected entities.
            if (args.PropertyName == "External")
            {
                if (!this.ExternalSet)
                {
                    // Disable setting when external is not set
                    this.ViewOptions.ViewOuter = false;
                    this.ViewOptions.ProjectExternal = false;
                }

                var project = (Project)this.CADContext.CADProject;
                var e = new DoWorkEventArgs(null);
                project.LongActionHandler.SetupLongAction("Applying Contour Settings", true);
                project.LongActionHandler.DoLongAction(viewGeometries, e);
            }
        }

        /// <summary>
        /// LineWeight restyles the point cloud, the draw-mode options select a different entity,
        /// and title, type or date changes only redraw the legend; every other property is ignored.
        /// </summary>
        protected void ListenNodePropertyChanged(Object sender, PropertyChangedExtendedEventArgs args)
        {
            if (args.PropertyName == "LineWeight")
            {
                UpdatePointCloudPointSize();
            }
            else if (args.PropertyName == "DrawMode" || args.PropertyName == "ProjectExternal" || args.PropertyName == "ViewOuter")
            {
                updateDrawMode();
            }
            else if (args.PropertyName == "FileTitle" || args.PropertyName == "MapType" || args.PropertyName == "StartDate" || args.PropertyName == "EndDate")
            {
                drawLegend();
            }
        }

        /// <summary>
        /// Only the unprojected cloud takes the new weight; the draped clouds keep POINT_SIZE, and
        /// the contour meshes pick up LineWeight when an outline view is next chosen.
        /// </summary>
        private void UpdatePointCloudPointSize()
        {
            // Update the point size
            ColouredPointCloud.LineWeight = ViewOptions.LineWeight;
            // Refresh the display
            this.updateDrawMode();
            this.CADContext.ViewportLayout.Refresh();
        }

        protected void ListenContourRangePropertyChanged(Object sender, PropertyChangedExtendedEventArgs args)
        {
            // ContourUpdate is the only contour-range property that triggers a rebuild.
            if (args.PropertyName == "ContourUpdate")
            {
                onContourRangeChanged();
            }
        }

        /// <summary>
        /// Left empty so that no texture is set on this view.
        /// </summary>
        protected override void set_texture()
        {
            return;
        }

        /// <summary>
        /// Picks one of six entities from DrawMode and ProjectExternal. OUTLINE and SOLID both use
        /// a contour mesh, drawn as outlines or as filled polygons, and POINTS uses a point cloud.
        /// With ProjectExternal the draped version is used, and ViewOuter then decides inside the
        /// projected getters. Any other draw mode leaves the viewed entity unchanged.
        /// </summary>
        public void updateDrawMode()
        {
            DTMDrawMode drawMode = this._viewOptions.DrawMode;
            switch (drawMode)
            {
                case DTMDrawMode.OUTLINE:
                    // this Contour Mesh already has outline viewing so aways use this for outline
                    if (this._viewOptions.ProjectExternal)
                    {
                        this.viewProjectedContourMesh();
                    }
                    else
                    {
                        this.viewContourMesh();
                    }
                    return;
                case DTMDrawMode.SOLID:
                    if (this._viewOptions.ProjectExternal)
                    {
                        this.viewProjectedMesh();
                    }
                    else
                    {
                        this.viewColouredMesh();
                    }

                    return;
                case DTMDrawMode.POINTS:
                    if (this._viewOptions.ProjectExternal)
                    {
                        this.viewProjectedPointCloud();
                    }
                    else
                    {
                        this.viewColouredPointCloud();
                    }

                    return;
            }
        }

        /// <summary>
        /// Pushes this node's title, map type, short-format dates and unit into the legend slot
        /// named point_data_viewport_legend_id, coloured from CRange.
        /// </summary>
        private void drawLegend()
        {
            var args = new ViewportLegendDrawArgs()
            {
                title = this.OrigNode.FileTitle,
                subtitle = this.OrigNode.MapType,
                startDate = this.OrigNode.StartDate?.ToString("d"),
                endDate = this.OrigNode.EndDate?.ToString("d"),
                legendLength = 550,
                flipped = false,
                viewportAlignment = System.Drawing.ContentAlignment.BottomCenter,
                drawHorz = true,
                Unit = (this.GeometryNode as DigitalTerrainModelNode).Unit
            };

            var project = CADContext;
            if (project != null)
            {
                // Records this node's UID as the legend's owner, since the slot is addressed by a
                // fixed id rather than one per node.
                project.pointDataViewportLegendAssociatedNodeID = this.GeometryNode.UID.ToString();
                project.CADViewContext.UpdateViewportLegend("point_data_viewport_legend_id", this.CRange, args);
                project.CADViewContext.SetViewportLegendVisibleByID("point_data_viewport_legend_id", true);
            }
        }

        /// <summary>
        /// Builds _colouredMesh from the node's data through the node's filter, then contours it by
        /// the W of each vertex.
        /// </summary>
        private void createColouredMesh()
        {
            var points = this.OrigNode.getUnfilteredLocationsAndValues().ToList();
            // The mesh is built in the global-offset frame with each vertex's value in W.
            var colouredMesh = DigitalTerrainModelNode.getEntityForDataValuesWithFilter(points, this.GeometryNode.GeomGraph.GlobalOffset, null, this.OrigNode.FilterMinMapValue, this.OrigNode.FilterMaxMapValue);
            if (colouredMesh != null)
            {
                // Returns NaN for an index past the vertex array or for a vertex that is not a
                // Point4D, so a bad lookup becomes a missing value instead of an exception.
                Func<int, double> valueAtVertex = (int vi) =>
                {
                    var value = double.NaN;
                    if (colouredMesh != null && colouredMesh.Vertices != null && vi < colouredMesh.Vertices.Length)
                    {
                        var point = colouredMesh.Vertices[vi] as Point4D;
                        if (point != null)
                        {
                            value = point.W;
                        }
                    }
                    return value;
                };

                // On a null mesh nothing is assigned, so _colouredMesh keeps its previous value.
                ContourMeshFromRegularMesh(out _colouredMesh, colouredMesh, valueAtVertex);
            }
        }

        /// <summary>
        /// Packs ColouredVertices into the flat arrays the fast point cloud takes, with the line
        /// weight taken from the view options.
        /// </summary>
        private void createColouredPointCloud()
        {
            GetPointArranyAndColourArray(ColouredVertices, out var vertexPos, out var colourArray);

            var pointCloud = new RFCFastPointCloud(vertexPos, colourArray)
            {
                ColorArray =  colourArray,
                LineWeight = ViewOptions.LineWeight,
                LineWeightMethod = colorMethodType.byLayer
            };

            _colouredPointCloud = pointCloud;
        }

        /// <summary>
        /// Three components per point: X, Y and Z for positions, R, G and B for colours.
        /// </summary>
        private const int RGB_POINT_COMPONENT_SIZE = 3;
        /// <summary>
        /// Packs points into parallel flat arrays, dropping alpha and W and narrowing coordinates
        /// to float. Two points give six floats and six bytes, with the second point at indexes 3
        /// to 5; an empty list gives two empty arrays.
        /// </summary>
        public static void GetPointArranyAndColourArray(IReadOnlyList<PointRGB> coloured_vertices, out float[] positions, out byte[] colours)
        {
            positions = new float[coloured_vertices.Count * RGB_POINT_COMPONENT_SIZE];
            colours = new byte[coloured_vertices.Count * RGB_POINT_COMPONENT_SIZE];
            int ind = 0;
            foreach (var v in coloured_vertices)
            {
                positions[ind] = (float)v.X;
                positions[ind + 1] = (float)v.Y;
                positions[ind + 2] = (float)v.Z;
                colours[ind] = v.R;
                colours[ind + 1] = v.G;
                colours[ind + 2] = v.B;

                ind += RGB_POINT_COMPONENT_SIZE;
            }
        }

        /// <summary>
        /// Wraps mesh in a contour mesh tied to this view and CRange and contours every triangle.
        /// The out argument is usually a field, so that field refers to the new mesh from the first
        /// line, before it has contours. The mesh needs at least one vertex, because Aggregate
        /// without a seed throws on an empty sequence.
        /// </summary>
        private void ContourMeshFromRegularMesh(out LORRAVIAContourMesh contourMesh, Mesh mesh, Func<int, double> valueAtVertex)
        {
            contourMesh = new LORRAVIAContourMesh(this.CADContext, this, this.CRange);
            // The triangle and vertex arrays are assigned, not copied, so the source mesh and the
            // contour mesh share them.
            contourMesh.Triangles = mesh.Triangles;
            contourMesh.Vertices = mesh.Vertices;
            contourMesh.clearContours();

            // Get the centroid of the mesh for contourTriangle
            // Note: There are 3 values at each point and they're all the same, no need to dig
            var meshCenter = mesh.Vertices.Aggregate((total, next) => total += next) / mesh.Vertices.Count();

            // gather up all the contours!
            foreach (var tri in mesh.Triangles)
            {
                var triVerts = new Point3D[] { mesh.Vertices[tri.V1], mesh.Vertices[tri.V2], mesh.Vertices[tri.V3] };
                var triVals = new double[] { valueAtVertex(tri.V1), valueAtVertex(tri.V2), valueAtVertex(tri.V3) };
                var triNormal = LORRAVIAContourMesh.getTriangleNormal(triVerts, meshCenter);
                // Each triangle goes in with its three corner values from valueAtVertex; a NaN
                // from a failed lookup is passed on unchanged.
                contourMesh.contourTriangle(null, triNormal, triVerts, triVals, -1, this.CRange);
            }

            // Make the meshedges prettier and remove internal ones
            contourMesh.GenerateBetterMeshEdges(contourMesh.Triangles.ToList(), contourMesh.Vertices.ToList());

            contourMesh.DrawContours = true;

            //Below all functions in UpdateContours also include updating of the drawn version of the mesh.
            //THis action is arroud 10 seconds but can be delayed to just when it is viewed.
            Action approveUpdate = new Action(contourMesh.UpdateContours);
            // UpdateContours goes through ExecOnGUI, so the update, which also refreshes the drawn
            // mesh, runs on the GUI thread.
            var currentProject = (Project)this.CADContext.CADProject;
            currentProject.LongActionHandler.ExecOnGUI(approveUpdate);

            // Filled polygons are the default; the view methods set DrawMode again each time they
            // show the mesh.
            contourMesh.DrawMode = ContourDrawMode.POLYGONS;
        }


        /// <summary>
        /// Always returns a one-element list whose element is null when the unprojected mesh is
        /// missing or has no contour polygons; the draped meshes are not exported.
        /// </summary>
        public IEnumerable<IReadOnlyDictionary<int, List<ContourPolygon>>> exportContourPolygons()
        {
            IReadOnlyDictionary<int, List<ContourPolygon>> contourPolygons = null;
            if (_colouredMesh?.ContourPolygons != null && _colouredMesh.ContourPolygons.Any())
            {
                contourPolygons = _colouredMesh.ContourPolygons;
            }
            var args = new List<IReadOnlyDictionary<int, List<ContourPolygon>>>()
            {
                contourPolygons
            };
            return args;
        }

        public string getContourNodeName()
        {
            return this.GeometryNode.Name;
        }

        /// <summary>
        /// The getter builds the mesh if needed; when none can be built, only the viewport is
        /// refreshed.
        /// </summary>
        private void viewColouredMesh()
        {
            if (this.ColouredMesh != null)
            {
                this.ColouredMesh.DrawContours = true;
                this.ColouredMesh.DrawMode = ContourDrawMode.POLYGONS;
                this.setViewedGeometryEntity(this.ColouredMesh);
            }

            this.CADContext?.ViewportLayout?.Refresh();
        }

        /// <summary>
        /// Outline display reuses the same contour mesh as the solid view, with line weight taken
        /// from the view options.
        /// </summary>
        private void viewContourMesh()
        {
            if (this.ColouredMesh != null)
            {
                this.ColouredMesh.DrawContours = true;
                this.ColouredMesh.DrawMode = ContourDrawMode.OUTLINES;

                // Scale lines from node settings
                this.ColouredMesh.LineWeight = this.ViewOptions.LineWeight;

                this.setViewedGeometryEntity(this.ColouredMesh);
            }

            this.CADContext?.ViewportLayout?.Refresh();
        }

        private void viewColouredPointCloud()
        {
            // ColouredPointCloud always assigns a new cloud when its field is null, so an entity
            // is always set here.
            this.setViewedGeometryEntity(this.ColouredPointCloud);
            this.CADContext?.ViewportLayout?.Refresh();
        }

        private void viewProjectedMesh()
        {
            if (this.ProjectedColouredMesh != null)
            {
                this.ProjectedColouredMesh.DrawContours = true;
                this.ProjectedColouredMesh.DrawMode = ContourDrawMode.POLYGONS;
                this.setViewedGeometryEntity(this.ProjectedColouredMesh);
            }

            this.CADContext?.ViewportLayout?.Refresh();
        }

        /// <summary>
        /// ProjectedColouredPointCloud picks the outer or the surface cloud according to ViewOuter.
        /// </summary>
        private void viewProjectedPointCloud()
        {
            this.setViewedGeometryEntity(this.ProjectedColouredPointCloud);
            this.CADContext?.ViewportLayout?.Refresh();
        }

        private void viewProjectedContourMesh()
        {
            if (this.ProjectedColouredMesh != null)
            {
                this.ProjectedColouredMesh.DrawContours = true;
                this.ProjectedColouredMesh.DrawMode = ContourDrawMode.OUTLINES;

                // Scale lines from node settings
                this.ProjectedColouredMesh.LineWeight = this.ViewOptions.LineWeight;

                this.setViewedGeometryEntity(this.ProjectedColouredMesh);
            }

            this.CADContext?.ViewportLayout?.Refresh();
        }

        /// <summary>
        /// Finds the XY extent of the surface's vertices. A mesh with no vertices leaves each max
        /// at double.MinValue and each min at double.MaxValue, so every point fails the bounds test
        /// in projectVerticesOntoSurface.
        /// </summary>
        private static void calculateBoundaries(Mesh surface, out double maxX, out double minX, out double maxY, out double minY)
        {
            maxX = maxY = Double.MinValue;
            minX = minY = Double.MaxValue;
            foreach (var ind in surface.Vertices)
            {
                maxX = ind.X > maxX ? ind.X : maxX;
                minX = ind.X < minX ? ind.X : minX;
                maxY = ind.Y > maxY ? ind.Y : maxY;
                minY = ind.Y < minY ? ind.Y : minY;
            }
        }

        #region projecting

        // Initialize an Rtree to the given triangulated surface
        // The RTree can then be given to projectVerticesOntoSurface with another set of points to search which points are within the surface
        private RTree<TriangleIDType> initializeRTree<TriangleIDType>(Mesh m, bool discardBottom, Func<int, TriangleIDType> mTriangleIndexToID)
        {
            // Each non-vertical triangle is stored under its flattened XY bounding rectangle with
            // the id mTriangleIndexToID gives it, so a query returns candidates whose boxes
            // overlap; callers check actual containment themselves.
            RTree<TriangleIDType> rT = new RTree<TriangleIDType>();

            // This function uses the BoxMin and BoxMax fields of the mesh, because of this, 
            // they must not be null for the function to work properly (or at all).
            // These fields are normally filled when, Regen is called (https://www.devdept.com/docs/eyeshot/api/html/M_devDept_Eyeshot_Entities_Entity_Regen.htm).
            if (m.BoxMin == null)
            {
                m.Regen(0);
            }

            // an arbitrary 2.5% size of the entire mesh (in the z-direction)
            double zDelta = m.BoxMax.Z - m.BoxMin.Z;
            // For a mesh 40 units tall this margin is 1.
            double zMinDelta = 0.025 * zDelta;

            double bottomLayerMaxZ = double.MaxValue;

            var validTriangles = new List<Tuple<Rectangle, TriangleIDType, int>>();

            // First pass: skip vertical triangles, record the lowest flat-triangle height, and
            // keep each rectangle together with its triangle index for the second pass.
            for (int i = 0; i < m.Triangles.Length; i++)
            {
                if (Geometer.IsTriangleVertical(m, i, 0.01))
                {
                    continue;
                }

                var triangle = m.Triangles[i];
                var triangleVerticesFlattenZ = new List<Point3D>(3);
                // Copies are taken so that zeroing Z below leaves the mesh's own vertices
                // untouched, while the copies still hold Z for the flatness test.
                triangleVerticesFlattenZ.Add((Point3D)((Point2D)m.Vertices[triangle.V1]).Clone());
                triangleVerticesFlattenZ.Add((Point3D)((Point2D)m.Vertices[triangle.V2]).Clone());
                triangleVerticesFlattenZ.Add((Point3D)((Point2D)m.Vertices[triangle.V3]).Clone());

                if (discardBottom)
                {
                    // a quad 2-mesh will have 2 layers (top and bottom), but are seperated by an epsilon
                    // we attempt to detect this and identify the bottom layer so that it can be discarded
                    double triangleZmax = Math.Max(triangleVerticesFlattenZ[0].Z, Math.Max(triangleVerticesFlattenZ[1].Z, triangleVerticesFlattenZ[2].Z));
                    double triangleZmin = Math.Min(triangleVerticesFlattenZ[0].Z, Math.Min(triangleVerticesFlattenZ[1].Z, triangleVerticesFlattenZ[2].Z));

                    const double zMinEpsilon = 1.490116119385E-08; // 0.0000000149011612d
                    // A triangle counts as flat when its corners differ in Z by less than about
                    // 1.5e-8; bottomLayerMaxZ ends as the mid height of the lowest such triangle.
                    if (triangleZmax - triangleZmin < zMinEpsilon)
                    {
                        double zMeet = 0.5 * (triangleZmax + triangleZmin);
                        if (zMeet < bottomLayerMaxZ)
                        {
                            bottomLayerMaxZ = zMeet;
                        }
                    }
                }

                foreach (var p in triangleVerticesFlattenZ)
                {
                    // giving the rectangle a z will not work properly, so we set it to 0
                    p.Z = 0;
                }

                var rect = RTreeUtility.PointsToRect(triangleVerticesFlattenZ);
                var index = mTriangleIndexToID(i);
                validTriangles.Add(Tuple.Create(rect, index, i));
            }

            // Second pass: with discardBottom, a triangle is kept only when its lowest corner is
            // more than zMinDelta above that bottom height. With the bottom at 0 and zMinDelta at
            // 1, a triangle whose lowest corner is at 0.5 is dropped and one at 3 is kept.
            foreach (var tup in validTriangles)
            {
                bool insert = false;

                if (discardBottom)
                {
                    // disregard triangles that resides in the bottom mesh layer
                    var triangle = m.Triangles[tup.Item3];
                    double triangleZmaxOriginal = Math.Min(m.Vertices[triangle.V1].Z, Math.Min(m.Vertices[triangle.V2].Z, m.Vertices[triangle.V3].Z));
                    if (bottomLayerMaxZ + zMinDelta < triangleZmaxOriginal)
                    {
                        insert = true;
                    }
                }
                else
                {
                    insert = true;
                }

                if (insert)
                {
                    rT.Add(tup.Item1, tup.Item2);
                }
                
            }

            return rT;
        }

        /// <summary>
        /// Converts the shell to a mesh, indexes its upper triangles in an R-tree, and splits the
        /// node's points into those draped onto it and those left outside, then cuts both lists to
        /// the node's filter range. If the shell gives no mesh, the method returns and both fields
        /// keep their previous values.
        /// </summary>
        private void createProjectedColouredVertices(Entity externalCleanEntity)
        {
            var externalMesh = Geometer.ConvertToMesh(externalCleanEntity);
            if (externalMesh == null)
            {
                return;
            }

            var unfilteredValues = this.OrigNode.getUnfilteredLocationsAndValues();
            Func<int, IndexTriangle> intTotriangle = (int ti) =>
            {
                return externalMesh.Triangles[ti];
            };
            var externalRTree = initializeRTree(externalMesh, true, intTotriangle);

            var projectedOntoSurface = new List<PointRGBW>();
            var oustideSurface = new List<PointRGBW>();

            // Points go in with the global offset still applied, and the projection subtracts it.
            projectColouredVerticesOntoSurface(this.CRange, unfilteredValues, externalMesh, externalRTree, this.GeometryNode.GeomGraph.GlobalOffset, projectedOntoSurface, oustideSurface);

            this._projectedSurfaceColouredVertices = projectedOntoSurface.Where(v => this.OrigNode.FilterMinMapValue <= v.W && v.W <= this.OrigNode.FilterMaxMapValue).ToList();
            this._projectedOuterColouredVertices = oustideSurface.Where(v => this.OrigNode.FilterMinMapValue <= v.W && v.W <= this.OrigNode.FilterMaxMapValue).ToList();
        }

        /// <summary>
        /// Returns one Z per input point, in input order: the height of the highest shell triangle
        /// under the point, or NaN when the point is outside the shell's XY extent, over no
        /// triangle, or further than 10% of the shell's height from it. toProject is enumerated
        /// more than once, so it must yield the same points in the same order each time.
        /// </summary>
        public static double[] projectVerticesOntoSurface(IEnumerable<Point4D> toProject, Mesh surface, RTree<IndexTriangle> surfaceRTree, Vector3D globalOffset)
        {
            // We only want to keep points who are vertical to the surface (are contained within a triangle)
            // the points that are not vertical will either remain where they are on their own floating plane
            // or ignored
            double zTol = 0.1 * surface.BoxSize.Z;

            // For a shell 50 tall the tolerance is 5: a point at Z 12 under a top triangle at Z 15
            // projects to 15, while a point at Z 2 gets NaN.
            double maxX, minX, maxY, minY;
            calculateBoundaries(surface, out maxX, out minX, out maxY, out minY);
            double[] projectedZValues = new double[toProject.Count()];

            int retI = 0;
            foreach (var value in toProject)
            {
                // The global offset is subtracted when given; callers whose points are already
                // offset pass null.
                var point = value as Point3D;
                if (globalOffset != null)
                {
                    point -= globalOffset;
                }

                // if point is not near surface, ignore early
                if (point.X > maxX || point.X < minX || point.Y > maxY || point.Y < minY)
                {
                    projectedZValues[retI] = Double.NaN;
                    retI++;
                    continue;
                }

                // retrieve surfaces which interect the point, 
                var searchPoint = new Rectangle(point.X, point.Y, point.X, point.Y, 0d, 0d);
                // A zero-size rectangle at the point returns the triangles whose flattened boxes
                // contain it.
                var potentialSurfaceTriangles = surfaceRTree.Intersects(searchPoint);

                //if point exists within any optential surface triangle, it is vertical so keep it
                bool overSurface = false;
                double maxZ = Double.MinValue;
                for (int i = 0; i < potentialSurfaceTriangles.Count; i++)
                {
                    var t = potentialSurfaceTriangles[i];
                    var plane = new Plane(surface.Vertices[t.V1], surface.Vertices[t.V2], surface.Vertices[t.V3]);
                    // Solves the plane equation Ax + By + Cz + D = 0 for z at the point's X and Y.
                    var projZ = (-1 * plane.Equation.D - plane.Equation.X * point.X - plane.Equation.Y * point.Y) / plane.Equation.Z;
                    var maybeThisSurfaceTriangle = new Point3D(point.X, point.Y, projZ);
                    // The in-triangle test confirms the point lies inside the triangle itself, not
                    // only inside its bounding box.
                    if (RTreeUtility.ArePointsInTriangle(new List<Point3D> { surface.Vertices[t.V1], surface.Vertices[t.V2], surface.Vertices[t.V3], maybeThisSurfaceTriangle }, plane, 1.0E-06d, 6, false, true))
                    {
                        overSurface = true;
                        // there might be multiple surfaces, we want to the highest one
                        // since the center point would be assigned to the top triangle
                        if (maxZ < projZ)
                        {
                            maxZ = projZ;
                        }
                    }
                }

                // The height tolerance is checked against the highest containing triangle only.
                if (overSurface && zTol < Math.Abs(maxZ - point.Z))
                {
                    overSurface = false;
                }

                if (overSurface)
                {
                    projectedZValues[retI] = maxZ;
                }
                else
                {
                    projectedZValues[retI] = Double.NaN;
                }
                retI++;
            }

            return projectedZValues;
        }

        /// <summary>
        /// Colours each point by its W and adds it to projectedOntoSurface at the projected height
        /// or to oustideSurface at its own height. Points outside a disallowed custom range are
        /// dropped, but retI still advances so it stays aligned with projectedZValues.
        /// </summary>
        public static void projectColouredVerticesOntoSurface(ContourRange contourRange, IEnumerable<Point4D> toProject, Mesh surface, RTree<IndexTriangle> surfaceRTree, Vector3D globalOffset, List<PointRGBW> projectedOntoSurface, List<PointRGBW> oustideSurface)
        {
            double[] projectedZValues = projectVerticesOntoSurface(toProject, surface, surfaceRTree, globalOffset);
            int retI = 0;
            foreach (var value in toProject)
            {
                if (valueOutsideCustomRange(value.W, contourRange))
                {
                    retI++;
                    continue;
                }

                var colour = contourRange.getColourForValue(value.W);
                System.Drawing.Color argbColour = System.Drawing.Color.FromArgb(colour.A, colour.R, colour.G, colour.B);
                var point = value as Point3D;
                if (globalOffset != null)
                {
                    point -= globalOffset;
                }

                if (!Double.IsNaN(projectedZValues[retI]))
                {
                    projectedOntoSurface.Add(new PointRGBW(point.X, point.Y, projectedZValues[retI], argbColour, value.W));
                }
                else
                {
                    oustideSurface.Add(new PointRGBW(point.X, point.Y, point.Z, argbColour, value.W));
                }

                retI++;
            }
        }

        /// <summary>
        /// Builds both draped contour meshes from the node's data mesh: the vertices are projected
        /// onto the shell, the mesh is re-triangulated against the shell's edges and vertices, and
        /// the result is contoured. The outer mesh keeps every data triangle and the surface mesh
        /// keeps only those with all three corners on the shell. A null shell mesh or data mesh
        /// returns early and leaves both fields as they were.
        /// </summary>
        private void createMeshForProjecting(Entity externalCleanEntity)
        {
            var externalCleanMesh = Geometer.ConvertToMesh(externalCleanEntity);
            if (externalCleanMesh == null)
            {
                return;
            }

            Func<int, IndexTriangle> intTotriangle = (int ti) => {
                return externalCleanMesh.Triangles[ti];
            };
            var externalRTree = initializeRTree(externalCleanMesh, true, intTotriangle);


            // GET AN EQUIVALENT MESH FOR THE FILTERED COLOURED MESH
            // This will be used to project vertices on externalCleanMesh, and then Triangulate
            // to create the outside and surface meshes
            // For legend, include all the mesh's vertices even the filtered ones
            // For projectedSurfaces, they should not include the vertices outside of their filtering range
            var coloured_vertices = DigitalTerrainModelNode.getEntityForDataValuesWithFilter(this.OrigNode.getUnfilteredLocationsAndValues().ToList(), this.GeometryNode.GeomGraph.GlobalOffset, null, this.OrigNode.FilterMinMapValue, this.OrigNode.FilterMaxMapValue);
            if (coloured_vertices == null)
            {
                return;
            }
            // Cast requires every vertex to be a Point4D holding its value in W; the vertices are
            // already in the offset frame, so the projection is given a null offset.
            IList<Point4D> legendVertices = coloured_vertices.Vertices.Cast<Point4D>().ToList();
            var legendProjectedZValues = projectVerticesOntoSurface(legendVertices, externalCleanMesh, externalRTree, null);

            {
                Point3D[] projectedLegendVertices = new Point3D[legendVertices.Count];
                for (int i = 0; i < legendVertices.Count; i++)
                {
                    // Corners that did not project keep their own height, so the outer mesh leaves
                    // the shell where the data extends past it.
                    var z = Double.IsNaN(legendProjectedZValues[i]) ? legendVertices[i].Z : legendProjectedZValues[i];
                    projectedLegendVertices[i] = new Point4D(legendVertices[i].X, legendVertices[i].Y, z, legendVertices[i].W);
                }

                // Triangles are copied into new IndexTriangle objects, leaving the data mesh's own
                // triangles unchanged.
                var nonfilteredTriangles = new IndexTriangle[coloured_vertices.Triangles.Length];
                for (int i = 0; i < coloured_vertices.Triangles.Length; i++)
                {
                    nonfilteredTriangles[i] = new IndexTriangle(coloured_vertices.Triangles[i].V1, coloured_vertices.Triangles[i].V2, coloured_vertices.Triangles[i].V3);
                }

                var nonfilteredProjectedMesh = new Mesh(projectedLegendVertices.Length, nonfilteredTriangles.Length)
                {
                    Vertices = projectedLegendVertices,
                    Triangles = nonfilteredTriangles
                };
                // Regen fills the bounding box that initializeRTree reads when the retriangulation
                // indexes this mesh.
                nonfilteredProjectedMesh.Regen(0);

                Func<int, double> projectedLegendValueAtVertex = (int vi) =>
                {
                    var value = double.NaN;
                    if (nonfilteredProjectedMesh != null && nonfilteredProjectedMesh.Vertices != null && vi < nonfilteredProjectedMesh.Vertices.Length)
                    {
                        var point = nonfilteredProjectedMesh.Vertices[vi] as Point4D;
                        if (point != null)
                        {
                            value = point.W;
                        }
                    }
                    return value;
                };
                List<Point4D> retriangulatedProjectedLegendVertices;
                Mesh retriangulatedProjectedLegendMesh;
                reTriangulateProjectedSurface(externalCleanMesh, externalRTree, nonfilteredProjectedMesh, projectedLegendValueAtVertex, out retriangulatedProjectedLegendMesh, out retriangulatedProjectedLegendVertices);

                // The outer mesh is contoured whenever retriangulation returns a mesh.
                if (retriangulatedProjectedLegendMesh != null)
                {
                    Func<int, double> rtLegendValueAtVertex = (int vi) =>
                    {
                        return retriangulatedProjectedLegendVertices[vi].W;
                    };
                    ContourMeshFromRegularMesh(out _projectedOuterColouredMesh, retriangulatedProjectedLegendMesh, rtLegendValueAtVertex);
                }
            }

            // Both blocks start from the same vertices and projected heights and differ only in
            // which triangles they keep.
            IList<Point4D> filteredVertices = legendVertices;
            var filteredProjectedZValues = legendProjectedZValues;

            {
                Point3D[] projectedFilteredVertices = new Point3D[filteredVertices.Count];
                for (int i = 0; i < filteredVertices.Count; i++)
                {
                    var z = Double.IsNaN(filteredProjectedZValues[i]) ? filteredVertices[i].Z : filteredProjectedZValues[i];
                    projectedFilteredVertices[i] = new Point4D(filteredVertices[i].X, filteredVertices[i].Y, z, filteredVertices[i].W);
                }

                var nonfilteredTriangles = new List<IndexTriangle>();
                foreach (var tri in coloured_vertices.Triangles)
                {
                    // A NaN height marks a corner off the shell, so the whole triangle is left out
                    // of the surface mesh; its vertices stay in the array but no triangle refers
                    // to them.
                    if (double.IsNaN(filteredProjectedZValues[tri.V1]) ||
                        double.IsNaN(filteredProjectedZValues[tri.V2]) ||
                        double.IsNaN(filteredProjectedZValues[tri.V3]))
                    {
                        // one of triangle's corners has a filtered value, ignore this triangle
                        continue;
                    }
                    nonfilteredTriangles.Add(new IndexTriangle(tri.V1, tri.V2, tri.V3));
                }


                var nonfilteredProjectedMesh = new Mesh(projectedFilteredVertices.Length, nonfilteredTriangles.Count)
                {
                    Vertices = projectedFilteredVertices,
                    Triangles = nonfilteredTriangles.ToArray()
                };
                nonfilteredProjectedMesh.Regen(0);

                Func<int, double> projectedFilteredValueAtVertex = (int vi) =>
                {
                    var value = double.NaN;
                    if (nonfilteredProjectedMesh != null && nonfilteredProjectedMesh.Vertices != null && vi < nonfilteredProjectedMesh.Vertices.Length)
                    {
                        var point = nonfilteredProjectedMesh.Vertices[vi] as Point4D;
                        if (point != null)
                        {
                            value = point.W;
                        }
                    }
                    return value;
                };
                List<Point4D> retriangulatedProjectedFilteredVertices;
                Mesh retriangulatedProjectedFilteredMesh;
                reTriangulateProjectedSurface(externalCleanMesh, externalRTree, nonfilteredProjectedMesh, projectedFilteredValueAtVertex, out retriangulatedProjectedFilteredMesh, out retriangulatedProjectedFilteredVertices);

                // The vertex list is empty when no triangle survived, and
                // ContourMeshFromRegularMesh needs at least one vertex, so in that case
                // _projectedSurfaceColouredMesh stays unchanged.
                if (retriangulatedProjectedFilteredMesh != null && retriangulatedProjectedFilteredMesh.Vertices != null && retriangulatedProjectedFilteredMesh.Vertices.Any())
                {
                    Func<int, double> rtFilteredValueAtVertex = (int vi) =>
                    {
                        return retriangulatedProjectedFilteredVertices[vi].W;
                    };
                    ContourMeshFromRegularMesh(out _projectedSurfaceColouredMesh, retriangulatedProjectedFilteredMesh, rtFilteredValueAtVertex);
                }
            }
        }

        /// <summary>
        /// Builds both draped clouds from the projected lists, dropping W. The outer cloud holds
        /// the surface points followed by the outside points, so it shows every point, while the
        /// surface cloud holds only the surface points.
        /// </summary>
        private void createPointCloudForProjecting()
        {
            var surfaceVertices = ProjectedSurfaceColouredVertices;
            var outsideVertices = ProjectedOuterColouredVertices;

            IList<Point3D> outsideVerticesList = surfaceVertices.Concat(outsideVertices).Select(v => (Point3D)new PointRGB(v.X, v.Y, v.Z, v.R, v.G, v.B)).ToList();
            _projectedOuterColouredPointCloud = new PointCloud(outsideVerticesList);
            _projectedOuterColouredPointCloud.LineWeight = POINT_SIZE;
            _projectedOuterColouredPointCloud.LineWeightMethod = colorMethodType.byLayer;

            IList<Point3D> surfaceVerticesList = surfaceVertices.Select(v => (Point3D)new PointRGB(v.X, v.Y, v.Z, v.R, v.G, v.B)).ToList();
            _projectedSurfaceColouredPointCloud = new PointCloud(surfaceVerticesList);
            _projectedSurfaceColouredPointCloud.LineWeight = POINT_SIZE;
            _projectedSurfaceColouredPointCloud.LineWeightMethod = colorMethodType.byLayer;
        }

        // this overriden here means that this type of contour does not get textured
        protected override void apply_texture(Entity ent)
        {
            return;
        }

        /// <summary>
        /// Finds where the edges of one projected-surface triangle cross the edges of one shell
        /// triangle in XY. Each crossing takes the height of the shell edge at that spot, so the
        /// new vertex lies on the shell, and is returned paired with the projected triangle's
        /// index.
        /// </summary>
        private bool trianglesIntersect(int indexIntoProjectedSurfaceTriangles, Mesh projectedSurface, IndexTriangle externalTri, Mesh externalSurface, Dictionary<Tuple<int, int, int, int>, Point3D> edgesIntersected, out List<Tuple<int, Point3D>> intersectPoints)
        {
            bool intersected = false;
            intersectPoints = new List<Tuple<int, Point3D>>();

            var projTri = projectedSurface.Triangles[indexIntoProjectedSurfaceTriangles];
            var projTriIndeces = new int[] { projTri.V1, projTri.V2, projTri.V3 };
            var projTriVertices = new Point3D[3];
            var projTriVertices2d = new Point2D[3];
            // Clones keep the meshes' vertices untouched; only X and Y go into the 2D edges.
            for (int i = 0; i < 3; i++)
            {
                // retrieve the triangle indeces for projectedSurface and their associated points
                projTriVertices[i] = (Point3D)((Point2D)projectedSurface.Vertices[projTriIndeces[i]]).Clone();
                projTriVertices2d[i] = new Point2D(projTriVertices[i].X, projTriVertices[i].Y);;
            }

            // retrieve the triangle indeces for externalTri and their associated points
            var externalTriIndeces = new int[] { externalTri.V1, externalTri.V2, externalTri.V3 };
            var externalTriVertices = new Point3D[3];
            var externalTriVertices2d = new Point2D[3];
            for (int i = 0; i < 3; i++)
            {
                externalTriVertices[i] = (Point3D)((Point2D)externalSurface.Vertices[externalTriIndeces[i]]).Clone();
                externalTriVertices2d[i] = new Point2D(externalTriVertices[i].X, externalTriVertices[i].Y);
            }

            // The tolerance passed to Segment2D.Intersection is the diagonal of the shell's
            // bounding box.
            var segmentIntersectionTolerance = externalSurface.BoxSize.Diagonal;
            // go throuh all three edges of projTri and see if any intersect with any of externalTri
            // this is to find where an edge of externalTri intersects with an edge of projTri for retriangulation
            for (int projSide = 0; projSide < 3; projSide++)
            {
                var projEdge = new Segment2D(projTriVertices2d[projSide], projTriVertices2d[(projSide + 1) % 3]);
                if (projEdge.Length == 0)
                {
                    // occationally the RTree intersects a single vertex together with other triangles, this was causing segments of length 0 to be projEdge which causes errors further on, this fixes it
                    continue;
                }

                // Endpoint indexes are sorted so that an edge has one key whichever triangle lists
                // it; an edge from vertex 7 to vertex 3 is keyed as 3 then 7.
                int projTriIndex = projTriIndeces[projSide];
                int projNextTriIndex = projTriIndeces[(projSide + 1) % 3];
                if (projNextTriIndex < projTriIndex)
                {
                    var tmp = projTriIndex;
                    projTriIndex = projNextTriIndex;
                    projNextTriIndex = tmp;
                }

                for (int externalSize = 0; externalSize < 3; externalSize++)
                {
                    var externalEdge = new Segment2D(externalTriVertices2d[externalSize], externalTriVertices2d[(externalSize + 1) % 3]);

                    if (externalEdge.Length == 0)
                    {
                        // occationally the RTree intersects a single vertex together with other triangles, this was causing segments of length 0 to be projEdge which causes errors further on, this fixes it
                        continue;
                    }

                    int exTriIndex = externalTriIndeces[externalSize];
                    int exNextTriIndex = externalTriIndeces[(externalSize + 1) % 3];
                    if (exNextTriIndex < exTriIndex)
                    {
                        var tmp = exTriIndex;
                        exTriIndex = exNextTriIndex;
                        exNextTriIndex = tmp;
                    }

                    // intersections are recorded by the two vertex indeces of the proj triangle edge and the ex triangle edge
                    // Tuple(min(proj1, proj2), max(proj1,proj2), min(ex1,ex2) max(ex1,ex2))
                    // so that an intersection shared by neighbouring triangles is only computed once
                    var edgeKey = Tuple.Create(projTriIndex, projNextTriIndex, exTriIndex, exNextTriIndex);
                    Point3D edgesIntersection = null;
                    // TryGetValue leaves edgesIntersection null for a pair not seen before.
                    edgesIntersected.TryGetValue(edgeKey, out edgesIntersection);

                    // A crossing already found for the same pair of edges, from a neighbouring
                    // triangle on either mesh, is reused and still added to this triangle's list,
                    // so every triangle on that edge receives the point.
                    if (edgesIntersection != null)
                    {
                        intersected = true;
                    }
                    else
                    {
                        Point2D pointA, pointB;
                        var intersection = Segment2D.Intersection(projEdge, externalEdge, out pointA, out pointB, segmentIntersectionTolerance);

                        // Any result other than the default intersection type counts as a
                        // crossing, and pointA is taken as its location.
                        if (intersection != default(segmentIntersectionType))
                        {
                            //https://stackoverflow.com/a/5932112
                            //P = p0 + (p1 - p0) * (x - x0) / (x1 - x0)
                            //Q = q0 + (q1 - q0) * (x - x0) / (x1 - x0)
                            intersected = true;
                            var externalEdge3d = new Segment3D(externalTriVertices[externalSize], externalTriVertices[(externalSize + 1) % 3]);

                            // flattened edges so should not use Length2D()
                            double z;
                            // Interpolates along whichever axis the shell edge spans more, keeping
                            // the divisor away from zero. For an edge from (0,0,10) to (4,1,20), X
                            // spans 4 and Y spans 1, so X is used; at pointA.X = 2 the height is
                            // 10 + 10 * 2 / 4 = 15.
                            if (Math.Abs(externalEdge3d.P1.Y - externalEdge3d.P0.Y) < Math.Abs(externalEdge3d.P1.X - externalEdge3d.P0.X))
                            {
                                z = externalEdge3d.P0.Z + (externalEdge3d.P1.Z - externalEdge3d.P0.Z) * (pointA.X - externalEdge3d.P0.X) / (externalEdge3d.P1.X - externalEdge3d.P0.X);
                            }
                            else
                            {
                                z = externalEdge3d.P0.Z + (externalEdge3d.P1.Z - externalEdge3d.P0.Z) * (pointA.Y - externalEdge3d.P0.Y) / (externalEdge3d.P1.Y - externalEdge3d.P0.Y);
                            }

                            edgesIntersection = new Point3D(pointA.X, pointA.Y, z);
                            edgesIntersected.Add(edgeKey, edgesIntersection);
                        }
                    }

                    if (edgesIntersection != null)
                    {
                        intersectPoints.Add(Tuple.Create(indexIntoProjectedSurfaceTriangles, edgesIntersection));
                    }
                }
                
            }

            return intersected;
        }

        // given the external surface and the surface that will only conatin vertices from ProjectedColouredVertices go thourgh all the triangles and find where their edges project on top of each other
        // the location of the indeces are noted so that we can use it for retriangulation
        private List<Tuple<int, Point3D>> findIntersectingPointsOnTriangles(Mesh projectedSurface, Mesh externalSurface, RTree<IndexTriangle> externalRTree)
        {
            // Tests every projected triangle against each shell triangle whose box overlaps its
            // own; the crossing cache lives across the whole loop, so entries found for one
            // triangle serve later ones.
            var intersectedPoints = new List<Tuple<int, Point3D>>();

            // de-duplicate intersections of triangle edges
            var totalEdgesIntersected = new Dictionary<Tuple<int, int, int, int>, Point3D>();

            for (int i = 0; i < projectedSurface.Triangles.Length; i++)
            {
                var tri = projectedSurface.Triangles[i];

                var triVertices = new List<Point3D>(3);
                triVertices.Add((Point3D)((Point2D)projectedSurface.Vertices[tri.V1]).Clone());
                triVertices.Add((Point3D)((Point2D)projectedSurface.Vertices[tri.V2]).Clone());
                triVertices.Add((Point3D)((Point2D)projectedSurface.Vertices[tri.V3]).Clone());

                foreach (var p in triVertices)
                {
                    // givint the rectangle a z will not work properly, so we set it to 0
                    p.Z = 0;
                }

                var searchRect = RTreeUtility.PointsToRect(triVertices);
                var potentialSurfaceTriangles = externalRTree.Intersects(searchRect);

                // for a projected surface triangle, find all intersections with edges on the external surface
                for (int j = 0; j < potentialSurfaceTriangles.Count; j++)
                {
                    var surfaceTri = potentialSurfaceTriangles[j];

                    List<Tuple<int, Point3D>> moreIntersectedPoints;
                    var intersect = trianglesIntersect(i, projectedSurface, surfaceTri, externalSurface, totalEdgesIntersected, out moreIntersectedPoints);

                    if (moreIntersectedPoints != null)
                    {
                        intersectedPoints.AddRange(moreIntersectedPoints);
                    }
                }
            }

            return intersectedPoints;
        }


        // given an external surface whose points we know intersect our projected surface, find those points who lie in the 
        // area that the projected surface covers and record the index of the triangle in projectedSurface and te location of those points
        private List<Tuple<int, Point3D>> addExternalSurfacePoints(Mesh projectedSurface, Mesh externalSurface)
        {
            // Makes sure BoxSize is available for the tolerance below.
            if (externalSurface.BoxMin == null) { externalSurface.Regen(0); }

            // an arbitrary 10% of the entire mesh (in the z-direction)
            double zTol = 0.1 * externalSurface.BoxSize.Z;
            // Each shell vertex is assigned to at most one projected triangle: the first candidate
            // whose plane lies within 10% of the shell height and whose triangle contains the
            // vertex's projection. The shell vertex itself is recorded, not its projection.
            var addedPoints = new List<Tuple<int, Point3D>>();
            //USE INDICES
            Func<int, int> triangleIndexToID = (int triangleIndex) =>
            {
                // Tree ids are plain indexes into projectedSurface.Triangles; with discardBottom
                // false, every non-vertical triangle is indexed.
                return triangleIndex;
            };

            // build node for Rtree
            var surfaceRTree = initializeRTree(projectedSurface, false, triangleIndexToID);

            //foreach point in globaloffsetsurface find closest mesh index
            for (int i = 0; i < externalSurface.Vertices.Length; i++)
            {
                var point = externalSurface.Vertices[i];

                // search all projTriangles and see which ones might be relevant to point
                var searchPoint = new Rectangle(point.X, point.Y, point.X, point.Y, 0d, 0d);
                var potentialSurfaceTriangles = surfaceRTree.Intersects(searchPoint);

                // go through all the triangles and determine whether the point lies on the triangle vertically
                // which would mark the location of which triangle the point resides on
                foreach (var ti in potentialSurfaceTriangles)
                {
                    // given a projected surface triangle, determine if the point lies in the viccinity of the triangle

                    var point0 = (Point3D)((Point2D)projectedSurface.Vertices[projectedSurface.Triangles[ti].V1]).Clone();
                    var point1 = (Point3D)((Point2D)projectedSurface.Vertices[projectedSurface.Triangles[ti].V2]).Clone();
                    var point2 = (Point3D)((Point2D)projectedSurface.Vertices[projectedSurface.Triangles[ti].V3]).Clone();

                    var plane = new Plane(point0, point1, point2);

                    if ( Math.Abs(plane.DistanceTo(point)) < zTol)
                    {
                        // find point projected on surface and see if it is in triangle
                        var coords = plane.Project(point);
                        var projectedPoint = plane.PointAt(coords);
                        if (RTreeUtility.ArePointsInTriangle(new List<Point3D> { point0, point1, point2, projectedPoint }, plane, 1.0E-06d, 6, false, true))
                        {
                            addedPoints.Add(Tuple.Create(ti, point));
                            break;
                        }
                    }
                }
            }

            return addedPoints;
        }


        //USE INDEX HERE
        private void reTriangulateProjectedSurface(Mesh externalSurface, RTree<IndexTriangle> externalRTree, Mesh projectedSurface, Func<int, double> getProjectedSurfaceVertexValues, out Mesh retriangulatedProjectedSurface, out List<Point4D> retriangulatedProjectedSurfaceVertices)
        {
            // for the projectedSurface, goes throught all the triangles and find which have edges that project on top of a triangle in the external mesh
            // The result is a list of the indexes of the projectedSurface which intersect and the location of the intersection point
            var intersectingPoint = new List<Tuple<int, Point3D>>();

            // Produces a new mesh in which each projected triangle is split at its crossings with
            // shell edges and at shell vertices inside it, with values interpolated from its
            // corners. Each source triangle is triangulated separately, so the output does not
            // share vertices between source triangles.
            var trianglePoints = findIntersectingPointsOnTriangles(projectedSurface, externalSurface, externalRTree);
            if (trianglePoints != null)
            {
                intersectingPoint.AddRange(trianglePoints);
            }

            // for the externalSurface, goes through all the points and figures out if they lie within the region the projectedSurface covers,
            // and if so the index of which triangle they lie on, in the projectedSurface is recorded, and the point coordinate recorded as well
            var containedPoints = addExternalSurfacePoints(projectedSurface, externalSurface);
            if (containedPoints != null)
            {
                intersectingPoint.AddRange(containedPoints);
            }

            // given the intersection points found earlier, the intersecting projected surface'striangles are mapped to the coordinates
            // that intersects them
            var intersectPointsForTris = new Dictionary<int, List<Point4D>>();

            // The corner test uses a squared distance of about 1.5e-8, so points within roughly
            // 1.2e-4 units of a corner are skipped and that corner keeps its own value.
            foreach (var tup in intersectingPoint)
            {
                // we want to first filter out and ignore points that are on the vertex of the internal regular mesh
                // simply interpolatting them would make our find vertex different from the one they were before projections
                var projTriCorners = new Point3D[3];

                projTriCorners[0] = projectedSurface.Vertices[projectedSurface.Triangles[tup.Item1].V1];
                projTriCorners[1] = projectedSurface.Vertices[projectedSurface.Triangles[tup.Item1].V2];
                projTriCorners[2] = projectedSurface.Vertices[projectedSurface.Triangles[tup.Item1].V3];

                //broad check around the triangle to filter out points around the corners of regular mesh
                // wedging inbetween the quad 2 triangles
                if (Point3D.DistanceSquared(projTriCorners[0], tup.Item2) < 1.490116119385E-08 ||
                    Point3D.DistanceSquared(projTriCorners[1], tup.Item2) < 1.490116119385E-08 ||
                    Point3D.DistanceSquared(projTriCorners[2], tup.Item2) < 1.490116119385E-08)
                {
                    continue;
                }

                var interpolatedValues = new double[3];
                interpolatedValues[0] = getProjectedSurfaceVertexValues(projectedSurface.Triangles[tup.Item1].V1);
                interpolatedValues[1] = getProjectedSurfaceVertexValues(projectedSurface.Triangles[tup.Item1].V2);
                interpolatedValues[2] = getProjectedSurfaceVertexValues(projectedSurface.Triangles[tup.Item1].V3);

                // The result is clamped to the corner values: with corners 2, 4 and 6, an
                // interpolated 6.3 becomes 6 and -0.1 becomes 2.
                var intersectedPtValue = CommonInterpolator.interpolateInTri(interpolatedValues, projTriCorners, tup.Item2);

                //CommonInterpolator.interpolateInTri() does not garauntee a resulting value that is within the range of the inputs
                //it extrpolates sometimes
                var maxInterpolatedValue = Math.Max(Math.Max(interpolatedValues[0], interpolatedValues[1]), interpolatedValues[2]);
                intersectedPtValue = Math.Min(intersectedPtValue, maxInterpolatedValue);
                var minInterpolatedValue = Math.Min(Math.Min(interpolatedValues[0], interpolatedValues[1]), interpolatedValues[2]);
                intersectedPtValue = Math.Max(intersectedPtValue, minInterpolatedValue);

                List<Point4D> correspondingPoints;

                // Points are grouped under the index of the projected triangle they belong to.
                if (!intersectPointsForTris.TryGetValue(tup.Item1, out correspondingPoints))
                {
                    correspondingPoints = new List<Point4D>();
                    intersectPointsForTris.Add(tup.Item1, correspondingPoints);
                }

                correspondingPoints.Add(new Point4D(tup.Item2.X, tup.Item2.Y, tup.Item2.Z, intersectedPtValue));
            }

            // retriangulate all the triangles in the regular mesh, dropping the resulting triangles that are near vertical
            // which would otherwise create slivers that have negligible area but still exists

            var rvList = new List<IndexTriangle>();
            retriangulatedProjectedSurfaceVertices = new List<Point4D>();
            // Each projected triangle is triangulated from its extra points plus its three
            // corners; a triangle with no extra points is triangulated from its corners alone.
            for (int i = 0; i < projectedSurface.Triangles.Length; i++)
            {
                List<Point4D> toRetriangulate;

                if (!intersectPointsForTris.TryGetValue(i, out toRetriangulate))
                {
                    toRetriangulate = new List<Point4D>();
                }

                // add the vertices of the triangle itself
                int index0 = projectedSurface.Triangles[i].V1;
                var point0 = projectedSurface.Vertices[index0];
                toRetriangulate.Add(new Point4D(point0.X, point0.Y, point0.Z, getProjectedSurfaceVertexValues(index0)));

                int index1 = projectedSurface.Triangles[i].V2;
                var point1 = projectedSurface.Vertices[index1];
                toRetriangulate.Add(new Point4D(point1.X, point1.Y, point1.Z, getProjectedSurfaceVertexValues(index1)));

                int index2 = projectedSurface.Triangles[i].V3;
                var point2 = projectedSurface.Vertices[index2];
                toRetriangulate.Add(new Point4D(point2.X, point2.Y, point2.Z, getProjectedSurfaceVertexValues(index2)));

                // Triangulate has to return Point4D vertices, because the loop below casts each
                // vertex to Point4D to keep its value.
                var mesh = UtilityEx.Triangulate(toRetriangulate.Cast<Point3D>().ToList());
                // Local indexes are shifted by the number of vertices already collected: if
                // earlier triangles produced 4 vertices, local index 0 of this one becomes 4.
                int startIndex = retriangulatedProjectedSurfaceVertices.Count;
                foreach (var tri in mesh.Triangles)
                {
                    var normalVector = new Vector3D(mesh.Vertices[tri.V1], mesh.Vertices[tri.V2], mesh.Vertices[tri.V3]);
                    // Triangles whose corner-built Vector3D has a Z component of 0.01 or less are
                    // left out; their vertices are still appended, so the index offsets stay
                    // aligned.
                    if (0.01 < Math.Abs(normalVector.Z))
                    {
                        var neoTri = new IndexTriangle(tri.V1 + startIndex, tri.V2 + startIndex, tri.V3 + startIndex);
                        rvList.Add(neoTri);
                    }
                }

                foreach (Point4D p in mesh.Vertices)
                {
                    retriangulatedProjectedSurfaceVertices.Add(p);
                }
            }

            // for now, raise all vertices a minor pixel to avoid z-fighting, this has the unfortunate effect of not meeting up right in some cases
            var height = 0.001 * externalSurface.BoxSize.Z;
            // The lift is 0.1% of the shell's height, 0.05 for a shell 50 tall, and it changes the
            // Point4D objects in place, which are the same objects that become the new mesh's
            // vertices.
            for (int i = 0; i < retriangulatedProjectedSurfaceVertices.Count; i++)
            {
                retriangulatedProjectedSurfaceVertices[i].Z += height;
            }

            retriangulatedProjectedSurface = new Mesh(retriangulatedProjectedSurfaceVertices.Count, rvList.Count);
            retriangulatedProjectedSurface.Vertices = retriangulatedProjectedSurfaceVertices.Cast<Point3D>().ToArray();
            retriangulatedProjectedSurface.Triangles = rvList.ToArray();
            // Regen prepares the bounding box and display data before the mesh is contoured.
            retriangulatedProjectedSurface.Regen(0);
        }
        #endregion
    }
}
