/*
 * Shows a point set node as a fast point cloud. Each point is stored relative to the geometry
 * graph's global offset and is coloured either with the set's single colour or from a contour
 * range over its CommonValue. The constructor builds the cloud from the first stage's
 * PWPPointSetData and seeds the view options from the entity and the contour range. It then
 * subscribes to changes in the view options, the context and the contour range. Most of these
 * changes run UpdatePWPViewFromViewOptions, which recolours the points, applies point size and
 * multi-colour mode, and shows or hides the shared viewport legend; detach undoes the
 * subscriptions and removes the legend.
 */
using devDept.Eyeshot.Entities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using UnitParsingConverter;
using System.Windows.Media;
using devDept.Geometry;
using System.Linq;

namespace LORRAVIA
{
    public partial class PWPPointSetNodeView : WaterNodeView, IGenericViewOptionsProvider
    {
        /// <summary>
        /// One stride serves both arrays: three floats (X, Y, Z) per point in the coordinate array
        /// and three bytes (R, G, B) per point in the colour array, so point 2 occupies indices 6,
        /// 7 and 8 of each.
        /// </summary>
        private const int POINT_RGB_OFFSET = 3;
        /// <summary>
        /// Starting interval count for the contour range; ViewOptions.ContourIntervals is seeded
        /// from it and can replace it later.
        /// </summary>
        private const int CONTOUR_INTERVALS_COUNT = 20;
        /// <summary>
        /// Every instance uses this same legend key, so drawLegend also records which node
        /// currently owns the legend.
        /// </summary>
        private const string POINT_DATA_VIEWPORT_LEGEND_ID = "point_data_viewport_legend_id";
        /// <summary>
        /// Property names that make OnViewOptionPropertyChanged refresh the whole point cloud view.
        /// </summary>
        private static HashSet<string> ViewOptionsProperties = new HashSet<string>()
        {
            "DrawColourPoints",
            "PointSize",
            "ContourIntervals"
        };
        /// <summary>
        /// Stays null until the last step of the constructor; updateViewedEntityVisibility leaves
        /// the legend alone while it is null.
        /// </summary>
        private ViewportLegendDrawArgs _legendArgs = null;

        public PWPPointSetNodeView(GeometryNode selected_geometry, CADProjectViewContext context, ILabelFactory labelFactory) : 
            base(selected_geometry, context, context, labelFactory, (Entity)null)
        {
            // Must exist before getViewedGeometry runs, because GetColour reads DrawColourPoints
            // while the cloud's colours are built.
            ViewOptions = new PWPPointSetViewOptions();
            var entity = getViewedGeometry(context, selected_geometry);
            setViewedGeometryEntity(entity);
            // UpdatePWPViewFromViewOptions writes PointSize back to the entity's LineWeight, so
            // the option starts at the entity's current value.
            ViewOptions.PointSize = ViewedGeometry.Entity.LineWeight;
            // CRange is assigned inside getViewedGeometry, so at this point it holds
            // CONTOUR_INTERVALS_COUNT (20).
            ViewOptions.ContourIntervals = CRange.IntervalCount;
            applyPropertyColour();
            // The handler is attached after seeding, so the seeding assignments above never reach
            // OnViewOptionPropertyChanged.
            ViewOptions.PropertyChanged += OnViewOptionPropertyChanged;

            if(CADContext != null)
                CADContext.PropertyChanged += OnSlideContextPropertyChange;

            CRange.PropertyChangedExtended += ListenContourRangePropertyChanged;
            InitLegendArguments();
        }

        public override void detach()
        {
            base.detach();
            ViewOptions.PropertyChanged -= OnViewOptionPropertyChanged;

            // Removes the legend by its shared key, whichever node last drew it.
            CADContext.CADViewContext.RemoveViewportLegend(POINT_DATA_VIEWPORT_LEGEND_ID);
            CADContext.PropertyChanged -= OnSlideContextPropertyChange;
            CRange.PropertyChangedExtended -= ListenContourRangePropertyChanged;
        }

        protected Entity getViewedGeometry(CADProjectViewContext context, GeometryNode selected_geometry)
        {
            IEnumerable<Stage> allStages = context.StagedProject.Stages;
            Stage firstStage = context.StagedProject.Stages.First();
            // Reads the first stage's data, whatever stage is current; the `as` cast gives null
            // when the applied property is not PWPPointSetData.
            PWPPointSetData pwp_data = selected_geometry.AppliedProperties[firstStage] as PWPPointSetData;
            // Must run before the loop, because GetColour looks up colours in CRange.
            setupContourRange(pwp_data);

            // Coordinates are stored as floats relative to the global offset; for example, X
            // 1000.5 with offset X 1000 is stored as 0.5f.
            double glob_offset_x = (double)(this.GeometryNode.GeomGraph.GlobalOffset.X);
            double glob_offset_y = (double)(this.GeometryNode.GeomGraph.GlobalOffset.Y);
            double glob_offset_z = (double)(this.GeometryNode.GeomGraph.GlobalOffset.Z);

            float[] pt_coords = new float[POINT_RGB_OFFSET * pwp_data.points.Count];
            byte[] raw_rgb_colour_array = new byte[pwp_data.points.Count * POINT_RGB_OFFSET];

            for ( int i = 0; i < pwp_data.points.Count; ++i )
            {
                var pt = pwp_data.points[i];
                pt_coords[POINT_RGB_OFFSET * i] = (float)(pt.point.X - glob_offset_x);
                pt_coords[POINT_RGB_OFFSET * i + 1] = (float)(pt.point.Y - glob_offset_y);
                pt_coords[POINT_RGB_OFFSET * i + 2] = (float)(pt.point.Z - glob_offset_z);
                SetColourByOffset(i * POINT_RGB_OFFSET, GetColour(pt.CommonValue, pwp_data.Colour), ref raw_rgb_colour_array);
            }

            // The colour array is both passed to the constructor and set as ColorArray; RegenMode
            // None leaves regeneration to explicit Regen calls.
            return new RFCFastPointCloud(pt_coords, raw_rgb_colour_array)
            {
                ColorArray = raw_rgb_colour_array,
                RegenMode = devDept.Eyeshot.Entities.regenType.None
            };
        }

        /// <summary>
        /// Builds the contour range over the values of the point set's points (their CommonValue),
        /// with CONTOUR_INTERVALS_COUNT intervals and its sample locations and colours. With no
        /// points the range spans 0 to 0.
        /// </summary>
        private void setupContourRange(PWPPointSetData pwp_data)
        {
            var stats = new SummaryStatistics();
            if (pwp_data?.points != null && pwp_data.points.Count > 0)
            {
                stats.data = pwp_data.points.Select(p => p.CommonValue).ToList();
                stats.num_data = stats.data.Count;
                stats.min = stats.data.Min();
                stats.max = stats.data.Max();
                stats.mean = stats.data.Average();
                // Population standard deviation (divides by the count): values 1 and 3 give mean
                // 2, squared deviations summing to 2, 2 / 2 = 1, so stdv is 1.
                stats.stdv = Math.Sqrt(stats.data.Sum(v => (v - stats.mean) * (v - stats.mean)) / stats.num_data);
            }

            // Without points the statistics keep their initial values, and the range is built from
            // those.
            CRange = new ContourRange(stats.min, stats.max, stats, new ColourTable(ColourTable.BuiltInTable.ByHue));
            // The interval count is set before the sample locations and colours are generated.
            CRange.IntervalCount = CONTOUR_INTERVALS_COUNT;
            CRange.generateSampleLocations();
            CRange.generateSampleColours();
        }

        private System.Windows.Media.Color GetColour(double point_val, System.Windows.Media.Color point_set_colour)
        {
            // With colour points off, every point gets the set's single colour and the contour
            // range is not consulted.
            if (!ViewOptions.DrawColourPoints)
                return point_set_colour;
            return CRange.getColourForValue(point_val);
        }

        /// <summary>
        /// Runs as the DoWork handler of the project's long action. It rebuilds the per-point
        /// colours from the first stage, as getViewedGeometry does, and pushes them into the
        /// existing cloud instead of creating a new entity.
        /// </summary>
        protected void UpdateMultiColours(object sender, DoWorkEventArgs e)
        {
            var firstStage = CADContext.StagedProject.Stages.First();
            PWPPointSetData pwp_data = (this.GeometryNode as PWPPointSetNode).AppliedProperties[firstStage] as PWPPointSetData;

            byte[] raw_rgb_colour_array = new byte[pwp_data.points.Count * POINT_RGB_OFFSET];
            for (int i = 0; i < pwp_data.points.Count; ++i)
            {
                var pt = pwp_data.points[i];
                var color = GetColour(pt.CommonValue, pwp_data.Colour);
                SetColourByOffset(i * POINT_RGB_OFFSET, color, ref raw_rgb_colour_array);
            }

            var entity = ViewedGeometry?.Entity as RFCFastPointCloud;
            entity.UpdateColours(raw_rgb_colour_array);
            // Regenerates the cloud explicitly, because it was created with RegenMode None.
            entity.Regen(0);
        }

        /// <summary>
        /// Writes R, G and B at offset, offset + 1 and offset + 2; alpha is not stored.
        /// </summary>
        private static void SetColourByOffset(int offset, System.Windows.Media.Color colour, ref byte[] rgb_array)
        {
            rgb_array[offset] = colour.R;
            rgb_array[offset + 1] = colour.G;
            rgb_array[offset + 2] = colour.B;
        }

        private void OnViewOptionPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // Copied into CRange before the refresh below, so the recolouring uses the new
            // interval count.
            if (args.PropertyName == "ContourIntervals")
                CRange.IntervalCount = ViewOptions.ContourIntervals;

            if (ViewOptionsProperties.Contains(args.PropertyName))
            {
                UpdatePWPViewFromViewOptions();
            }
        }

        protected void OnSlideContextPropertyChange(object sender, PropertyChangedEventArgs args)
        {
            // A change of view mode re-evaluates whether the legend is drawn or hidden.
            if (args.PropertyName == "CurrentViewMode")
            {
                updateLegend();
            }
        }

        protected void ListenContourRangePropertyChanged(object sender, PropertyChangedExtendedEventArgs args)
        {
            // Only the range's "ContourUpdate" notification triggers a recolour; other range
            // property changes are ignored.
            if (args.PropertyName == "ContourUpdate")
            {
                UpdatePWPViewFromViewOptions();
            }
        }

        protected override void updateViewedEntityVisibility()
        {
            base.updateViewedEntityVisibility();

            if (IsLegendArgumentsInited())
                updateLegend();
        }

        private bool IsLegendArgumentsInited()
        {
            return _legendArgs != null;
        }

        private void updateLegend()
        {
            // The legend is visible only while points are coloured by the contour range; otherwise
            // it is hidden, not removed.
            if (ViewOptions.DrawColourPoints)
                drawLegend();
            else
                CADContext?.CADViewContext.SetViewportLegendVisibleByID(POINT_DATA_VIEWPORT_LEGEND_ID, false);
        }

        private void drawLegend()
        {
            if (CADContext is CADProjectViewContext cadContext)
            {
                // The legend key is shared, so this records this node's UID as the legend's
                // current owner.
                cadContext.pointDataViewportLegendAssociatedNodeID = this.GeometryNode.UID.ToString();

                cadContext.CADViewContext.UpdateViewportLegend(POINT_DATA_VIEWPORT_LEGEND_ID, CRange, _legendArgs);
                cadContext.CADViewContext.SetViewportLegendVisibleByID(POINT_DATA_VIEWPORT_LEGEND_ID, true);
            }
        }

        /// <summary>
        /// Returns early if the viewed entity is not an RFCFastPointCloud. Otherwise it recolours
        /// through a long action, then applies multi-colour mode and point size, updates the
        /// legend, and regenerates and redraws the viewport.
        /// </summary>
        public void UpdatePWPViewFromViewOptions()
        {
            var pt_cloud = ViewedGeometry?.Entity as RFCFastPointCloud;
            if (pt_cloud == null)
                return;

            var currentProject = CADContext.CADProject as Project;
            DoWorkEventArgs args = new DoWorkEventArgs(null);
            currentProject.LongActionHandler.SetupLongAction("Applying Contour Settings", true, false, null);
            currentProject.LongActionHandler.DoLongAction(UpdateMultiColours, args);

            // Multi-colour display follows DrawColourPoints, the same flag GetColour uses to
            // choose per-point colours.
            pt_cloud.UseMultiColour = ViewOptions.DrawColourPoints;
            pt_cloud.LineWeight = ViewOptions.PointSize;

            updateLegend();

            CADContext.ViewportLayout.Entities.Regen();
            CADContext.ViewportLayout.Invalidate();
        }

        public enum AxisDirection
        {
            /// <summary>
            /// The Description text is the display label for each restraint option.
            /// </summary>
            [Description("Free in XYZ")]
            FREE,
            [Description("Restrain X")]
            X,
            [Description("Restrain Y")]
            Y,
            [Description("Restrain Z")]
            Z,
            [Description("Restrain XY")]
            XY,
            [Description("Restrain XZ")]
            XZ,
            [Description("Restrain YZ")]
            YZ,
            [Description("Restrain XYZ")]
            XYZ,
            [Description("Restrain In Normal")]
            NORMAL,
            [Description("Restrain Perpendicular to Normal")]
            PERPENDICULAR_TO_NORMAL
        }

        public ViewOptionsBase ViewOptionsAsBase { get => ViewOptions; }
        public PWPPointSetViewOptions ViewOptions { get; private set; }
        /// <summary>
        /// Always reports 1.0 and forces the base value to 1.0, whatever value is assigned.
        /// </summary>
        public override double Transparency
        {
            get
            {
                return 1.0;
            }
            set
            {
                base.Transparency = 1.0;
            }
        }
        public ContourRange CRange { get; private set; }

        private Stage CurrentStage
        {
            get
            {
                return StageContext?.CurrentStage;
            }
        }

        /// <summary>
        /// Null when there is no current stage or when the node has no property applied for that
        /// stage.
        /// </summary>
        private PropertyData CurrentProperty
        {
            get
            {
                if (CurrentStage == null)
                {
                    return null;
                }
                PropertyData property;
                if(!GeometryNode.AppliedProperties.TryGetValue(CurrentStage, out property))
                {
                    return null;
                }
                return property;
            }
        }
        /// <summary>
        /// Active only when the current stage's applied property is PWPPointSetData, although the
        /// cloud itself is built from the first stage.
        /// </summary>
        protected override bool is_water_active => CurrentProperty is PWPPointSetData;

        public static AxisDirection DisplacementTypeToAxisDirection(DisplacementType type)
        {
            // The checks run in order; any value not matched below maps to
            // PERPENDICULAR_TO_NORMAL.
            if (type.Equals(DisplacementType.RESTRAIN_X)) return AxisDirection.X;
            if (type.Equals(DisplacementType.RESTRAIN_Y)) return AxisDirection.Y;
            if (type.Equals(DisplacementType.RESTRAIN_Z)) return AxisDirection.Z;
            if (type.Equals(DisplacementType.RESTRAIN_XY)) return AxisDirection.XY;
            if (type.Equals(DisplacementType.RESTRAIN_XZ)) return AxisDirection.XZ;
            if (type.Equals(DisplacementType.RESTRAIN_YZ)) return AxisDirection.YZ;
            if (type.Equals(DisplacementType.RESTRAIN_XYZ)) return AxisDirection.XYZ;
            if (type.Equals(DisplacementType.RESTRAIN_NORMAL)) return AxisDirection.NORMAL;
            if (type.Equals(DisplacementType.FREE_XYZ)) return AxisDirection.FREE;
            else return AxisDirection.PERPENDICULAR_TO_NORMAL;
        }

        private void InitLegendArguments()
        {
            // The title is taken from the node's Name at construction; the legend is 250 long,
            // unflipped, anchored top-left at offset (35, 10).
            _legendArgs = new ViewportLegendDrawArgs()
            {
                title = GeometryNode.Name,
                legendLength = 250.0,
                flipped = false,
                viewportAlignment = System.Drawing.ContentAlignment.TopLeft,
                startOffset = new System.Drawing.Point(35, 10)
            };
        }


    }
}
