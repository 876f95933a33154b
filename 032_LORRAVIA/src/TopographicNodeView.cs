/*
 * Displays a topographic surface mesh in the CAD viewport, either as a single shader-drawn
 * TopographicMesh or, when shaders are not allowed, as coloured contour polylines cut from the
 * mesh at regular heights. The mesh comes from a provider; each new mesh goes through SetMesh,
 * which fits the contour range to the mesh heights, rebuilds the viewed geometry and regenerates
 * height labels. Changes to view options or to the viewport layout go through ViewOptionsChanged,
 * which rebuilds only the contour lines or shader data, the labels and the colour legend panel.
 * The current mesh, the label list and the shared contour range are the state these paths share,
 * and detach undoes every subscription made in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using LORRAVIA.UserInterface;

namespace LORRAVIA
{
    public class TopographicNodeView : GeometryNodeView
    {
        /// <summary>
        /// Signature of the provider's mesh-changed event; SetMesh matches it and is subscribed in
        /// the constructor.
        /// </summary>
        public delegate void ElementForTopographicChanged(Mesh mesh);

        /// <summary>
        /// Legend panel view model, bound to the same contour range that colours the mesh and
        /// lines.
        /// </summary>
        LegendLitePanelViewModel _llpvm;
        IElementForTopographicChangedProvider _elementForTopographicChangedProvider;
        Mesh _currentMesh;
        ContourRange _contourRange;
        /// <summary>
        /// Labels currently generated for this view; GenerateLabelsFromSections appends to it, so
        /// callers remove the old labels first.
        /// </summary>
        List<LabelModel> _labels = new List<LabelModel>();
        /// <summary>
        /// Read once at construction, so switching shader support later does not change how this
        /// view draws.
        /// </summary>
        readonly bool _renderWithShaders;

        public TopoGraphicAnnotationViewOptions ViewOptions
        {
            get
            {
                return _topographicNode.ViewOptions;
            }
        }

        TopographicNode _topographicNode
        {
            get
            {
                return GeometryNode as TopographicNode;
            }
        }

        public TopographicNodeView(TopographicNode geometry, CADProjectViewContext context, ILabelFactory labelFactory, IElementForTopographicChangedProvider ElementForTopographicChangedProvider, ContourRange contourRangeToUse) : base(geometry, context, context, labelFactory, true)
        {
            // Fixes which of the two drawing paths every later rebuild uses.
            _renderWithShaders = ((CAD3DWorkspace)Workspace.This).IsShaderAllowed;
            _contourRange = contourRangeToUse;
            context.ViewportLayoutChanged += ViewPortLayoutChangedHandler;
            ViewOptions.PropertyChanged += ViewOptionsChanged;
            _elementForTopographicChangedProvider = ElementForTopographicChangedProvider;
            _currentMesh = ElementForTopographicChangedProvider.GetMesh();

            ElementForTopographicChangedProvider.ElementForTopographicChangedEvent += SetMesh;

            // Builds the initial geometry and labels from the provider's mesh.
            SetMesh(_currentMesh);

            _llpvm = new LegendLitePanelViewModel()
            {
                LegendContourRange = _contourRange,
            };
        }

        void ViewPortLayoutChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            // Layout changes reuse the full option-refresh path; ViewOptionsChanged ignores its
            // arguments, so nulls are fine.
            ViewOptionsChanged(null, null);
        }

        void ViewOptionsChanged(object sender, PropertyChangedEventArgs e)
        {
            List<ZLevelSection> sections = new List<ZLevelSection>();
            // Slices are only needed for labels or for the non-shader line drawing; minor levels
            // only matter when lines are drawn without shaders.
            if (ViewOptions.ShowLabels || !_renderWithShaders)
            {
                sections = GetZlevelSections(!_renderWithShaders && ViewOptions.UseMinorLines);
            }
            // In shader mode the sections are ignored here and only the mesh's own non-geometric
            // elements are refreshed.
            ResetNonGeometricData(sections);

            // Old labels are removed first because GenerateLabels appends to the list rather than
            // replacing it.
            RemoveCurrentLabelsFromView();

            if (ViewOptions.ShowLabels)
            {
                if (StageContext?.StagedProject is Project activeProject)
                {
                    activeProject.LongActionHandler.SetupLongAction("Adding Labels", false, false, null);
                    activeProject.LongActionHandler.DoLongAction((object a, DoWorkEventArgs c) =>
                    {
                        GenerateLabels(sections);
                    }, null);
                    using (var cursor = new WaitCursor())
                        PushCurrentLablsToView();
                }
            }

            if (ViewOptions.ShowColors && ViewOptions.ShowColorsLegend)
            {
                // The panel is shown and hooked only when it is not already on screen, so Closing
                // gets a single LegendClosing subscription.
                if (!RFCApp.CurrentRFCApp.DialogLauncher.IsViewModelInstanceShowing(_llpvm))
                {
                    RFCApp.CurrentRFCApp.DialogLauncher.ShowPanel(_llpvm);
                    _llpvm.Closing += LegendClosing;
                }
            }
            else if (RFCApp.CurrentRFCApp.DialogLauncher.IsViewModelInstanceShowing(_llpvm))
            {
                // Unhooked before closing from code, so this close does not go through
                // LegendClosing and switch ShowColorsLegend off.
                _llpvm.Closing -= LegendClosing;
                _llpvm.Close();
            }

            // Newly pushed labels pick up the node's current visibility here.
            updateViewedEntityVisibility();

            if (CADContext.ViewportLayout != null)
            {
                //Updating non-geometric does not actually mark as dirty,
                //so we supply that here to make sure the update goes through
                //in a timely manner
                CADContext.ViewportLayout.InvalidateViewport();
            }
        }

        void ResetNonGeometricData (List<ZLevelSection> sections)
        {
            if (_renderWithShaders)
            {
                (ViewedGeometry?.Entity as TopographicMesh)?.RefreshNonGeometricElements();
            }
            else
            {
                setViewedGeometryEntityList(GenerateLinearPathEntityFromSections(sections));
            }
        }

        /// <summary>
        /// Runs when the legend panel closes through its own Closing event, keeping the
        /// ShowColorsLegend option in line with what is on screen.
        /// </summary>
        void LegendClosing(object sender, EventArgs e)
        {
            _llpvm.Closing -= LegendClosing;
            ViewOptions.ShowColorsLegend = false;
        }

        void SetMesh(Mesh mesh)
        {
            // Stored first because SetUpContour, GetZlevelSections and GenerateLabels all read
            // _currentMesh.
            _currentMesh = mesh;

            List<ZLevelSection> sections = new List<ZLevelSection>();

            if (ViewOptions.ShowLabels || !_renderWithShaders)
            {
                if (StageContext?.StagedProject is Project activeProject)
                {
                    activeProject.LongActionHandler.SetupLongAction("Generating Labels", false, false, null);
                    activeProject.LongActionHandler.DoLongAction((object sender, DoWorkEventArgs e) =>
                    {
                        // Assigns the captured local, so MakeNodeFromMesh below receives whatever
                        // sections this action produced; without a staged Project the list stays
                        // empty.
                        sections = GetZlevelSections(!_renderWithShaders && ViewOptions.UseMinorLines);
                    }, null);
                }
            }

            MakeNodeFromMesh(sections);

            if (ViewOptions.ShowLabels)
            {
                // Clears the previous mesh's labels before new ones are appended.
                RemoveCurrentLabelsFromView();
                GenerateLabels(sections);
                using (var cursor = new WaitCursor())
                    PushCurrentLablsToView();
            }
        }

        /// <summary>
        /// Fits the contour range to the heights of the current mesh's vertices, so the colours run
        /// from the surface's lowest to its highest point.
        /// </summary>
        void SetUpContour()
        {
            var stats = new SummaryStatistics();
            if (_currentMesh?.Vertices != null && _currentMesh.Vertices.Length > 0)
            {
                stats.data = _currentMesh.Vertices.Select(v => v.Z).ToList();
                stats.num_data = stats.data.Count;
                stats.min = stats.data.Min();
                stats.max = stats.data.Max();
                stats.mean = stats.data.Average();
                // Population standard deviation of the heights: for Z values 1, 2 and 3 the mean
                // is 2, the variance is (1 + 0 + 1) / 3 and stdv is about 0.816.
                stats.stdv = Math.Sqrt(stats.data.Sum(z => (z - stats.mean) * (z - stats.mean)) / stats.num_data);
            }

            // With no vertices the stats object is passed with whatever values it was constructed
            // with.
            _contourRange?.updateStageRanges(stats.min, stats.max, stats, _contourRange.Units);
        }

        void MakeNodeFromMesh(List<ZLevelSection> sections)
        {
            if (_currentMesh != null)
            {
                // Runs before either drawing path so the colours use this mesh's height range.
                SetUpContour();

                if (_renderWithShaders)
                {
                    TopographicMesh mesh = new TopographicMesh(ViewOptions, _contourRange);
                    // The shader mesh takes the source mesh's vertices and triangles directly
                    // instead of slicing them.
                    mesh.Vertices = _currentMesh.Vertices;
                    mesh.Triangles = _currentMesh.Triangles;
                    setViewedGeometryEntity(mesh);
                }
                else
                {
                    setViewedGeometryEntityList(GenerateLinearPathEntityFromSections(sections));
                }
            }
            else
            {
                // A null mesh clears the viewed geometry.
                setViewedGeometryEntityList(null);
            }
        }

        /// <summary>
        /// One horizontal slice of the mesh: its height, whether it is a major level, and the
        /// curves the plane cut from the mesh.
        /// </summary>
        class ZLevelSection
        {
            public ZLevelSection(double ZHeight, bool IsMajor, ICurve[] IntersectingCurves)
            {
                this.ZHeight = ZHeight;
                this.IsMajor = IsMajor;
                this.IntersectingCurves = IntersectingCurves;
            }

            public double ZHeight { get; private set; }
            public bool IsMajor { get; private set; }
            public ICurve[] IntersectingCurves { get; private set; }
        }

        /// <summary>
        /// Line weight is set on each contour entity in GenerateLinearPathEntityFromSections, so
        /// the base behaviour is skipped.
        /// </summary>
        protected override void applyLineWeight()
        {
            //Does Nothing
        }

        /// <summary>
        /// Colours are set on each contour entity in GenerateLinearPathEntityFromSections, so the
        /// base behaviour is skipped.
        /// </summary>
        protected override void applyPropertyColour()
        {
            //Does Nothing
        }

        void GenerateLabels(List<ZLevelSection> sections)
        {
            if (_currentMesh != null)
            {
                GenerateLabelsFromSections(sections);
            }
            else
            {
                // With no mesh there is nothing to label, so existing labels are removed.
                RemoveCurrentLabelsFromView();
            }
        }

        List<ZLevelSection> GetZlevelSections(bool GenerateMinorLines)
        {
            List<ZLevelSection> result = new List<ZLevelSection>();

            if (_currentMesh != null)
            {
                Point3D bottom = _currentMesh.BoxMin;
                Point3D top = _currentMesh.BoxMax;

                Point3D middle = bottom + top / 2;

                // First level: bottom.Z cut down to a multiple of Spacing, one more Spacing lower,
                // then shifted by Offset; with bottom.Z 107, Spacing 10 and Offset 0 it is 107 - 7
                // - 10 = 90. C# % keeps the sign, so bottom.Z -7 gives -7 + 7 - 10 = -10.
                double offset = bottom.Z - (bottom.Z % ViewOptions.Spacing) - ViewOptions.Spacing + ViewOptions.Offset;

                // The plane normal is the Z axis, so only the Z of this point decides which slice
                // is taken.
                Point3D currentPoint = new Point3D(middle.X, bottom.Y, offset);

                double spacing;
                if (GenerateMinorLines)
                {
                    // With Spacing 10 and NumMinorBetweenMajor 5, levels are 2 apart.
                    spacing = ViewOptions.Spacing / ViewOptions.NumMinorBetweenMajor;
                }
                else
                {
                    spacing = ViewOptions.Spacing;
                }

                int index = 0;

                // Levels stop once they reach the top of the bounding box; a level equal to top.Z
                // is not sliced.
                while (currentPoint.Z < top.Z)
                {
                    var planeSliceResult = _currentMesh.Section(new PlaneEquation(currentPoint, Vector3D.AxisZ), null);

                    bool major = true;
                    if (GenerateMinorLines)
                        major = index % ViewOptions.NumMinorBetweenMajor == 0;

                    result.Add(new ZLevelSection(currentPoint.Z, major, planeSliceResult));
                    currentPoint.Z += spacing;
                    index++;
                }
            }

            return result;
        }

        void GenerateLabelsFromSections(List<ZLevelSection> sections)
        {
            foreach (var section in sections)
            {
                foreach (var curve in section.IntersectingCurves)
                {
                    // Only major levels get labels.
                    if (section.IsMajor)
                    {
                        // Short cut pieces of five or fewer vertices are skipped, and the label
                        // sits at the path's start point.
                        if (curve is LinearPath linePath && linePath.StartPoint != null && linePath.Vertices.Length > 5)
                        {
                            Color color;

                            if (ViewOptions.ColorLabelText)
                            {
                                // Label text takes the same contour colour as its height, so it
                                // matches the surface colouring.
                                color = _contourRange.getColourForValue(section.ZHeight).ToDrawingColor();
                            }
                            else
                            {
                                color = Color.Black;
                            }

                            TextOnly label = new TextOnly(linePath.StartPoint, section.ZHeight.ToString(), new System.Drawing.Font("Arial", 12), color);

                            if (ViewOptions.ShowLabelBackGround)
                                label.FillColor = Color.White;

                            // Each label gets a new GUID as its identifier.
                            AnnotationLabelModel labelModel = new AnnotationLabelModel(Guid.NewGuid().ToString(), label.AnchorPoint, label);
                            _labels.Add(labelModel);
                        }
                    }
                }
            }
        }

        List<Entity> GenerateLinearPathEntityFromSections(List<ZLevelSection> sections)
        {
            List<Entity> entities = new List<Entity>();

            foreach (var section in sections)
            {
                Color color = ViewOptions.ShowColors ? _contourRange.getColourForValue(section.ZHeight).ToDrawingColor() : Color.Black;
                foreach (var curve in section.IntersectingCurves)
                {
                    if (curve is LinearPath c)
                    {
                        // A new LinearPath is built from the cut vertices, and byEntity makes the
                        // colour and weight set here take effect.
                        var lp = new LinearPath(c.Vertices)
                        {
                            ColorMethod = colorMethodType.byEntity,
                            Color = color,
                            LineWeightMethod = colorMethodType.byEntity,
                        };
                        if (section.IsMajor)
                        {
                            // Major levels draw twice as heavy as minor ones.
                            lp.LineWeight = 2;
                        }
                        else
                        {
                            lp.LineWeight = 1;
                        }
                        entities.Add(lp);
                    }
                }
            }

            return entities;
        }

        void PushCurrentLablsToView()
        {
            // Without a viewport layout nothing is drawn, and the labels stay in the list.
            if (CADContext.ViewportLayout != null)
            {
                foreach (var label in _labels)
                {
                    LabelFactory.addLabelToViewportLayout(label, CADContext, CADContext);
                }
            }
        }

        void RemoveCurrentLabelsFromView()
        {
            if (CADContext.ViewportLayout != null)
            {
                foreach (var label in _labels)
                {
                    LabelFactory.removeLabelFromViewportLayout(label, CADContext.ViewportLayout);
                }
                // The list is cleared only when a layout exists, so without one the old labels
                // remain.
                _labels.Clear();
            }
        }

        protected override void updateViewedEntityVisibility()
        {
            base.updateViewedEntityVisibility();

            foreach (LabelModel label in _labels)
            {
                ((label as AnnotationLabelModel).Label as TextOnly).Visible = IsVisible;
                LabelFactory.setLabelVisibility(IsVisible, (label as AnnotationLabelModel), CADContext.ViewportLayout);
            }
        }

        public override void detach()
        {
            base.detach();

            // Removes every handler the constructor added, so the context, provider and options no
            // longer call into this view after detach.
            CADContext.ViewportLayoutChanged -= ViewPortLayoutChangedHandler;
            _elementForTopographicChangedProvider.ElementForTopographicChangedEvent -= SetMesh;
            ViewOptions.PropertyChanged -= ViewOptionsChanged;
            RemoveCurrentLabelsFromView();
            // Cleared again because RemoveCurrentLabelsFromView leaves the list as is when there
            // is no viewport layout.
            _labels.Clear();
            // Unhooked before closing so detaching does not switch the ShowColorsLegend option
            // off.
            _llpvm.Closing -= LegendClosing;
            _llpvm.Close();
        }

        /// <summary>
        /// Whether or not a texture is applicable to be applied to this piece of geometry.
        /// </summary>
        /// <param name="stage">The <see cref="Stage"/>.</param>
        /// <returns>True or false, depending on if a texture is applicable.</returns>
        public override bool IsTextureApplicable(Stage stage)
        {
            return false;
        }
    }
}
