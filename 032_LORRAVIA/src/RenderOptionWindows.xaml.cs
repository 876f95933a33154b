/*
 * Lets the user edit a copy of a render preset's lights, shading, edges and viewport settings,
 * with a live preview in the 3D viewport. SyncPresetToSettings copies the working preset into the
 * project display settings and reapplies them to the CAD view; each data-changed handler goes
 * through it. SetupWindow subscribes to viewport and ObjectManipulator events and adds overlay
 * images, and EndWindow, run from OnClosing, takes the same handlers and images back off. Movable
 * lights are shown as arrows or spheres with text labels, and dragging one with the manipulator
 * writes its position back into the preset. Stationary lights appear instead as 2D arrow overlays,
 * and Cancel restores the preset to its starting values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using devDept.Eyeshot;
using System.Windows;
using LORRAVIA.UserInterface;
using LORRAVIA;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using devDept.Graphics;
using System.Collections.ObjectModel;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for RenderOptionWindows.xaml
    /// </summary>
    public partial class RenderOptionWindows : ModelessWindow
    {
        /**Public Members**/
        /// <summary>
        /// Event for observers to subscribe to Rendering Preview Setup to
        /// </summary>
        public EventHandler PreviewRenderSetup;

        /// <summary>
        /// Project level display settings.
        /// </summary>
        private CADDisplaySettings _p_Disp;
        /// <summary>
        /// Target of SyncPresetToSettings: the preset's render parameters are copied into its
        /// ViewportLayoutParams, and the light, label and overlay previews read their light counts
        /// and shading flag from there.
        /// </summary>
        public CADDisplaySettings p_Disp
        {
            get { return _p_Disp; }
            set { _p_Disp = value; }
        }

        /// <summary>
        /// Values for Light's Type options e.g. Directional or Point
        /// </summary>
        public ObservableCollection<String> LightTypeData { get; private set; }

        /// <summary>
        /// Supplies the viewport layout, geometry graph, label factory and interaction events that
        /// every preview and handler here works through.
        /// </summary>
        private CADProjectViewContext viewContext;

        /// <summary>
        /// Created in SetupWindow. Its isManipBeingUsed flag is true between manipulator mouse down
        /// and mouse up, and hover, light-data and shading handlers check it so they do not move or
        /// switch the manipulator mid-drag.
        /// </summary>
        private RenderWindowObjectManipulatorManager _objManipManager;

        /// <summary>
        /// Name of the light preview last hovered, in the "LightN" form used by light_entry_map.
        /// While it is empty the manipulator is hidden in SyncObjectManipulatorToLight.
        /// </summary>
        private String CurrentEditLight = "";

        /// <summary>
        /// Maps a preview name to its zero-based light index, e.g. "Light2" to 1. It is rebuilt by
        /// updateLight3DPreview, so it holds only lights that passed that method's filter, and
        /// hover and drag handlers ignore any name missing from it.
        /// </summary>
        private Dictionary<String, int> light_entry_map = new Dictionary<string, int>();

        /// <summary>
        /// Working copy that the XAML bindings edit through LightOptions, MaterialShadingOptions,
        /// EdgeSettings and ViewportSettings.
        /// </summary>
        private RenderPreset _preset;

        public RenderPreset Preset
        {
            get { return this._preset; }
        }

        /// <summary>
        /// Snapshot of the incoming preset's settings, used only by Cancel to put _preset back.
        /// </summary>
        private RenderPreset _og_preset = new RenderPreset();

        /// <summary>
        /// Everything the XAML binds to (DataContext, the preset copies, LightPositionViewModels,
        /// LightTypeData) is set before InitializeComponent, so the bindings already find values
        /// when the window's controls are built.
        /// </summary>
        public RenderOptionWindows(Window parent, CADDisplaySettings proj_Disp,CADProjectViewContext viewContext,RenderPreset preset) : base(parent,true)
        {
            this.DataContext = this; //bind data from this window to itself.
            this.viewContext = viewContext;
            this.p_Disp = proj_Disp;

            // Edits go to this separate RenderPreset object rather than to the caller's preset,
            // and _og_preset is filled from the same source for Cancel.
            this._preset = new RenderPreset();
            _preset.CopySettings(preset);
            _og_preset.CopySettings(preset);

            // Must follow the preset copy, since LightOptions reads _preset.RenderParams.Lights.
            setLightPositionViewModels();

            initializeLightTypeValues();
            SetupWindow();
            InitializeComponent();
        }

        /// <summary>
        /// Pushes the working preset into p_Disp, applies its light, shading, edge and viewport
        /// settings to the CAD view, then rebuilds all light previews. SyncObjectManipulatorToLight
        /// also calls it, so one UI event can run it more than once.
        /// </summary>
        protected void SyncPresetToSettings()
        {
            p_Disp.ViewportLayoutParams.Copy(this.Preset.RenderParams);
            p_Disp.setPropertiesToLightSettings(this.viewContext.CADViewContext,this.viewContext.GetGeometryBoundaries());
            p_Disp.setShadedMode();

            viewContext.ForceUpdateGeometryNodeViews();

            p_Disp.setPropertiesToEdgeSettings(viewContext.CADViewContext);
            p_Disp.setPropertiesToViewportSettings(viewContext.CADViewContext);

            updateLightPreview();
        }

        /// <summary>
        /// Reapplies the lights already in p_Disp to the view without copying the preset first.
        /// </summary>
        public void SetLightViewToModel()
        {
            this.p_Disp.setPropertiesToLightSettings(this.viewContext.CADViewContext, this.viewContext.GetGeometryBoundaries());
        }

        /// <summary>
        /// Invokes the delegate directly, so a PreviewRenderSetup handler has to be attached before
        /// the preview button is used.
        /// </summary>
        public void previewButtonHandler(object sender, RoutedEventArgs args)
        {
            this.PreviewRenderSetup.Invoke(sender, args);
        }

        /// <summary>
        /// The working preset is restored from the snapshot before the base Cancel runs.
        /// </summary>
        public override void Cancel()
        {
            _preset.CopySettings(this._og_preset);
            base.Cancel();
        }

        /// <summary>
        /// Running EndWindow here detaches every handler and removes every preview on each close,
        /// whether or not Cancel was used.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            this.EndWindow();

            base.OnClosing(e);
        }

        /// <summary>
        /// Attaches the hover, double-click and manipulator handlers and creates one
        /// FollowPreview2D per light in p_Disp. Each preview's images are drawn and added to the
        /// viewport's overlay drawer, and the same objects stay in follow_light_previews so
        /// EndWindow can remove them.
        /// </summary>
        public void SetupWindow()
        {
            CADViewInteractionEvents attachments = LORRAVIA.CADViewInteractionAttachmentSource.GetInteractionEvents(viewContext.CAD3DProject);
            attachments.MouseMove += OnViewportMouseMove;
            viewContext.ViewportLayout.MouseDoubleClick += OnEyeshotViewportMouseDoubleClick;

            this._objManipManager = new RenderWindowObjectManipulatorManager(viewContext.ViewportLayout);
            ObjectManipulator objectManipulator = viewContext.ViewportLayout.ObjectManipulator;
            objectManipulator.MouseDrag += OnDraggingObjectManipulator;
            objectManipulator.MouseDown += OnMouseDownObjectManipulator;
            objectManipulator.MouseUp += OnMouseUpObjectManipulator;

            // The overlay list length comes from p_Disp's light count, and
            // updateFollowLightPreviews later indexes follow_light_previews with that same count.
            ViewportLayoutParameters parameters = this.p_Disp.ViewportLayoutParams;

            this.follow_light_previews = new List<FollowPreview2D>();
            for (int i = 0; i < parameters.Lights.Length; i++)
            {
                this.follow_light_previews.Add(new FollowPreview2D());
                List<Eyeshot3DView.OverlayImage> previews = this.follow_light_previews[i].VPImages;
                for (int j = 0; j < previews.Count; j++)
                {
                    Eyeshot3DView.OverlayImage vpimage = previews[j];
                    // j is passed as the viewport index, so VPImages[j] is drawn for Viewports[j]
                    // and needs a matching viewport.
                    vpimage.image = this.drawDirectionLight(30, 30, vpimage.pt_percentage.X, vpimage.pt_percentage.Y, j);
                    viewContext.ViewportLayout.ScreenOverlayDrawer.Images.Add(vpimage);
                }
            }
        }

        /// <summary>
        /// Reverses SetupWindow with the same handler references so the -= removals match. It also
        /// restores part properties, hides the manipulator, removes the labels, ends the temporary
        /// light geometry and removes each overlay image.
        /// </summary>
        public void EndWindow()
        {
            CADViewInteractionEvents attachments = LORRAVIA.CADViewInteractionAttachmentSource.GetInteractionEvents(viewContext.CAD3DProject);
            attachments.MouseMove -= OnViewportMouseMove;
            viewContext.ViewportLayout.MouseDoubleClick -= OnEyeshotViewportMouseDoubleClick;

            this._objManipManager.RestorePartProperties();
            ObjectManipulator objectManipulator = viewContext.ViewportLayout.ObjectManipulator;
            objectManipulator.MouseDrag -= OnDraggingObjectManipulator;
            objectManipulator.MouseDown -= OnMouseDownObjectManipulator;
            objectManipulator.MouseUp -= OnMouseUpObjectManipulator;
            objectManipulator.Visible = false;

            this.ClearLightPreviewLabels();
            this.viewContext.CADProject.GeomGraph.TemporaryGeom.EndPreview();
            foreach (FollowPreview2D fp in this.follow_light_previews)
            {
                foreach (Eyeshot3DView.OverlayImage overlay in fp.VPImages)
                {
                    viewContext.ViewportLayout.ScreenOverlayDrawer.Images.Remove(overlay);
                }
            }

        }

        /// <summary>
        /// Stationary-light corrections go into the preset before the sync, so p_Disp receives the
        /// corrected type and position. The manipulator is only moved when no drag is in progress.
        /// </summary>
        public void OnLightDataChanged(object sender, RoutedEventArgs e)
        {
            this.updateFollowLightSettings();
            this.SyncPresetToSettings();

            if (!this._objManipManager.isManipBeingUsed)
            {
                this.SyncObjectManipulatorToLight();
            }

            this.updateLightPreview();
        }

        /// <summary>
        /// Shading changes only need a settings sync and a redraw.
        /// </summary>
        public void OnMaterialShadingChanged(object sender, RoutedEventArgs e)
        {
            SyncPresetToSettings();
            this.viewContext.ViewportLayout.Invalidate();
        }

        /// <summary>
        /// Also resyncs the manipulator, because its visibility depends on EnableShadingMode.
        /// </summary>
        public void OnEnableShadingCheck(object sender, RoutedEventArgs e)
        {
            SyncPresetToSettings();
            if (!this._objManipManager.isManipBeingUsed)
            {
                this.SyncObjectManipulatorToLight();
            }
            this.viewContext.ViewportLayout.Invalidate();
        }

        public void OnEdgeDataChanged(object sender, RoutedEventArgs e)
        {
            SyncPresetToSettings();
            this.viewContext.ViewportLayout.Invalidate();
        }

        public void OnViewportDataChanged(object sender, RoutedEventArgs e)
        {
            SyncPresetToSettings();
            this.viewContext.ViewportLayout.Invalidate();
        }

        /// <summary>
        /// Picks the light to edit by hovering. While a drag is under way it returns at once, so
        /// the light being dragged stays selected.
        /// </summary>
        private void OnViewportMouseMove(object sender, System.Windows.Forms.MouseEventArgs args)
        {
            if(this._objManipManager.isManipBeingUsed)
            {
                //if we are using the ObjectManipulator, we don't want to switch which light's manipulator we are using!
                return;
            }

            ActivePieces ap = this.viewContext.CADProject.GeomGraph.GeometryDisplayControl;
            if (ap.HitNode != null )
            {
                // Evaluated lazily inside the foreach below. Each assignment keeps one of the two
                // preview roles, so the filter still matches the same nodes.
                IEnumerable<CAD3DNode> preview_nodes = this.viewContext.CADProject.GeomGraph.Nodes.Where(x => x.Role == CAD3DGraph.PREVIEW_ROLE || x.Role == CAD3DGraph.PREVIEW_ROLE_SELECTABLE);
                // Hits on ordinary geometry, or on lights without an entry, leave the current
                // selection unchanged.
                if(this.light_entry_map.ContainsKey(ap.HitNode.Name))
                {
                    this.CurrentEditLight = string.Copy(ap.HitNode.Name);

                    this.SyncObjectManipulatorToLight();
                    foreach (CAD3DNode n in preview_nodes)
                    {
                        // The hovered light gets PREVIEW_ROLE and every other preview node gets
                        // PREVIEW_ROLE_SELECTABLE.
                        n.Role = ((n.Name == ap.HitNode.Name)? CAD3DGraph.PREVIEW_ROLE:CAD3DGraph.PREVIEW_ROLE_SELECTABLE);
                    }
                }
            }
        }

        /// <summary>
        /// A double-click in the viewport only rebuilds the light previews.
        /// </summary>
        private void OnEyeshotViewportMouseDoubleClick(object sender,System.Windows.Forms.MouseEventArgs e)
        {
            this.updateLightPreview();
        }

        /// <summary>
        /// One entry per light index, created in SetupWindow and emptied of its overlays in
        /// EndWindow.
        /// </summary>
        private List<FollowPreview2D> follow_light_previews;

        /// <summary>
        /// Listener for ObjectManipulator##MouseDrag handler. Updates the RenderOptionsWindow's light preview UI based on the changes recorded by the ObjectManipulator
        /// </summary>
        public void OnDraggingObjectManipulator(Object sender, ObjectManipulator.ObjectManipulatorEventArgs e)
        {
            // The translation column of the manipulator transform, elements [0,3], [1,3] and
            // [2,3], becomes the light position. For example, a drag ending at translation (5, 2,
            // 0) puts the light at (5, 2, 0). setLightSettingsFromProject then reads the view's
            // lights into the preset, and the sync pushes them back out and redraws.
            Eyeshot3DView.LORRAVIAViewportLayout model = viewContext.ViewportLayout;
            ObjectManipulator manipulator = sender as ObjectManipulator;
            if (this.light_entry_map.ContainsKey(this.CurrentEditLight))
            {
                int index = this.light_entry_map[this.CurrentEditLight];
                LightSettings lightSettings = CADDisplaySettings.EyeshotLightSettingsFromIndex(index, model);
                
                lightSettings.Position.X = manipulator.Transformation[0, 3];
                lightSettings.Position.Y = manipulator.Transformation[1, 3];
                lightSettings.Position.Z = manipulator.Transformation[2, 3];

                this.p_Disp.setLightSettingsFromProject(viewContext, this.Preset.RenderParams, viewContext.GetGeometryBoundaries());
                this.SyncPresetToSettings();
            }
        }

        /// <summary>
        /// Marks a drag as started, so hover and light-data handlers leave the manipulator alone.
        /// </summary>
        public void OnMouseDownObjectManipulator(Object sender, ObjectManipulator.ObjectManipulatorEventArgs e)
        {
            this._objManipManager.isManipBeingUsed = true;
        }

        /// <summary>
        /// The manipulator is snapped to the light's final position before the flag is cleared.
        /// </summary>
        public void OnMouseUpObjectManipulator(Object sender, ObjectManipulator.ObjectManipulatorEventArgs e)
        {
            this.SyncObjectManipulatorToLight();
            this._objManipManager.isManipBeingUsed = false;
        }

        /// <summary>
        /// Updates the ObjectManipulator to match the light-emitter selected on screen
        /// </summary>
        public void SyncObjectManipulatorToLight()
        {
            // The manipulator is shown only while shading is enabled and a light has been picked.
            Eyeshot3DView.LORRAVIAViewportLayout model = viewContext.ViewportLayout;
            ObjectManipulator manipulator = model.ObjectManipulator;
            bool isVisible = this.Preset.RenderParams.MaterialShading.EnableShadingMode && (this.CurrentEditLight != "");
            manipulator.Visible = isVisible;

            if (this.light_entry_map.ContainsKey(this.CurrentEditLight))
            {
                int index = this.light_entry_map[this.CurrentEditLight];

                LightSettings lightSettings = CADDisplaySettings.EyeshotLightSettingsFromIndex(index,model);
                // Positions are compared exactly, and the manipulator is re-enabled at the light
                // only when they differ. Its axes are the identity, so only the translation is
                // set.
                if (manipulator.Position.X != lightSettings.Position.X || manipulator.Position.Y != lightSettings.Position.Y || manipulator.Position.Z != lightSettings.Position.Z)
                {
                    devDept.Geometry.Point3D pos = lightSettings.Position;
                    manipulator.Enable(new Transformation(pos, new Vector3D(1, 0, 0), new Vector3D(0, 1, 0), new Vector3D(0, 0, 1)), true);
                }
                this.SyncPresetToSettings();
            }

        }

        /// <summary>
        /// The 3D previews run first because they rebuild light_entry_map. The overlays and labels
        /// follow, and the viewport is invalidated once at the end.
        /// </summary>
        public void updateLightPreview()
        {
            Eyeshot3DView.LORRAVIAViewportLayout model = viewContext.ViewportLayout;
            this.updateLight3DPreview();
            this.updateFollowLightPreviews();
            
            this.updateLightPreviewLabels();
            model.Invalidate();
        }

        public void updateLight3DPreview()
        {
            Eyeshot3DView.LORRAVIAViewportLayout model = viewContext.ViewportLayout;
            CAD3DGraph currantGeom = viewContext.CADProject.GeomGraph;
            List<Tuple<Entity, string, PropertyData, LabelModel>> preview_light_settings = null;
            // Without a bounding box there is nothing to size the previews from, so the previous
            // preview and map are left as they were.
            if (currantGeom.BoxMax == null || currantGeom.BoxMin == null)
            {
                return;
            }

            preview_light_settings = new List<Tuple<Entity, string, PropertyData, LabelModel>>(1);
            // Cleared and refilled on each call, so a light that becomes inactive or stationary
            // also drops out of hover and drag.
            this.light_entry_map.Clear();
            ViewportLayoutParameters vlp = this.p_Disp.ViewportLayoutParams;
            for (int i = 0; i < vlp.Lights.Length; i++)
            {
                var lightSettings = CADDisplaySettings.EyeshotLightSettingsFromIndex(i, model);
                // Lights are skipped when inactive, when stationary (those get 2D overlays
                // instead), or for every light when shading is off.
                if ((!lightSettings.Active) || (lightSettings.Stationary) || (!vlp.MaterialShading.EnableShadingMode))
                {
                    continue;
                }
                // Names are one-based: index 0 becomes "Light1". updateLightPreviewLabels builds
                // the same names.
                string name = "Light" + (i + 1).ToString();
                switch (lightSettings.Type)
                {
                    case lightType.Directional:
                        // Arrow size is 7% of the bounding-box diagonal, at least 1. A diagonal of
                        // 100 gives length 7, so a cylinder of radius 0.7 and length 2.8 and a
                        // cone of radius and height 1.4. A diagonal of 10 gives 0.7, which is
                        // raised to 1.
                        double arrowLength = Math.Max(currantGeom.BoxMax.DistanceTo(currantGeom.BoxMin) * 0.07f, 1);
                        Mesh directionalArrow = null;
                        double arrowHeadRadiusRatio = 0.1;
                        double arrowLengthRatio = 0.4;
                        directionalArrow = Mesh.CreateArrow(lightSettings.Position,
                                                            lightSettings.Direction,
                                                            arrowLength * arrowHeadRadiusRatio, //cylinder radius
                                                            arrowLength * arrowLengthRatio, //cylinder length
                                                            arrowLength * 0.2, //cone radius
                                                            arrowLength * 0.2, //cone height
                                                            10,
                                                            Mesh.natureType.RichSmooth,
                                                            Mesh.edgeStyleType.Overlay);

                        preview_light_settings.Add(new Tuple<Entity, string, PropertyData, LabelModel>(directionalArrow, name, null, null));
                        break;
                    case lightType.Point:
                        // Sphere radius is 1% of the diagonal, at least 0.1; a diagonal of 100
                        // gives radius 1. The sphere is built at the origin and then moved by the
                        // vector from the origin to the light position.
                        Solid pointLightSphere = Solid.CreateSphere(Math.Max(Math.Abs(currantGeom.BoxMax.DistanceTo(currantGeom.BoxMin)) * 0.01f, 0.1f), 16, 16);
                        pointLightSphere.Translate(new Vector3D(Point3D.Origin, lightSettings.Position));
                        pointLightSphere.Selectable = true;

                        preview_light_settings.Add(new Tuple<Entity, string, PropertyData, LabelModel>(pointLightSphere, name, null, null));
                        break;
                    // Other light types get no geometry but still get a map entry below.
                    default:
                        break;
                }
                
                this.light_entry_map.Add(name, i);
            }
            
            currantGeom.TemporaryGeom.SetPreview(preview_light_settings, false, true, null, true, null, false, false, 0.15, false, 2.0);
        }

        /// <summary>
        /// Keeps one label per light, named like the 3D previews. A label is created on first use
        /// and re-anchored on later calls, and its visibility uses the same active, non-stationary,
        /// shading-on test as updateLight3DPreview.
        /// </summary>
        public void updateLightPreviewLabels()
        {

            ViewportLayoutParameters vlp = this.p_Disp.ViewportLayoutParams;
            Eyeshot3DView.LORRAVIAViewportLayout model = viewContext.ViewportLayout;

            for (int i = 0; i < vlp.Lights.Length; i++)
            {
                LightSettings lightSettings = CADDisplaySettings.EyeshotLightSettingsFromIndex(i, model);
                

                string name = "Light" + (i + 1).ToString();

                bool shouldBeVisible = (lightSettings.Active) && (!lightSettings.Stationary) && (vlp.MaterialShading.EnableShadingMode);
                AnnotationLabelModel label = null;
                TextLabelWithOffset textlabel;
                if (!this.preview_labels.ContainsKey(name))
                {
                    // Font and theme colours are looked up only when a label is first created.
                    System.Drawing.Font textFont = new System.Drawing.Font("Arial", 8, System.Drawing.FontStyle.Bold);
                    System.Drawing.Color labelColor = ThemeControl.GetViewportColor("NodeTextColor");
                    System.Drawing.Color labelTextColor = ThemeControl.GetViewportColor("ViewCubeText");

                    textlabel = new TextLabelWithOffset(lightSettings.Position, name,textFont,labelColor, labelTextColor);
                    label = new AnnotationLabelModel(Guid.NewGuid().ToString(), lightSettings.Position, textlabel);
                    this.preview_labels.Add(name, label);

                    this.viewContext.LabelFactory.addLabelToViewportLayout(label, viewContext,viewContext);
                }
                else
                {
                    label = this.preview_labels[name];
                    textlabel = label.Label as TextLabelWithOffset;
                    // The anchor gets its own Point3D from Clone rather than the light's Position
                    // object.
                    textlabel.AnchorPoint = lightSettings.Position.Clone() as Point3D;

                    this.viewContext.LabelFactory.removeLabelFromViewportLayout(label, viewContext.ViewportLayout);
                    this.viewContext.LabelFactory.UpdateLabels(label, viewContext, viewContext);
                }
                this.viewContext.LabelFactory.setLabelVisibility(shouldBeVisible, label, viewContext.ViewportLayout);
            }

            
        }

        /// <summary>
        /// The dictionary is emptied as well, so the next updateLightPreviewLabels creates new
        /// labels instead of reusing removed ones.
        /// </summary>
        public void ClearLightPreviewLabels()
        {
            foreach (LabelModel lm in this.preview_labels.Values)
            {
                this.viewContext.LabelFactory.removeLabelFromViewportLayout(lm, viewContext.ViewportLayout);
            }
            this.preview_labels.Clear();
        }

        /// <summary>
        /// Keyed by "LightN" names; the values are the labels added to the viewport layout.
        /// </summary>
        private Dictionary<String, AnnotationLabelModel> preview_labels = new Dictionary<string, AnnotationLabelModel>();

        /// <summary>
        /// Forces stationary lights to the Directional type and sets Y to 0 through their position
        /// view model. Other lights are left as they are.
        /// </summary>
        public void updateFollowLightSettings()
        {
            for (int i = 0; i < this.LightOptions.Length; i++)
            {
                if (this.LightOptions[i].Stationary)
                {
                    //for stationary lights, reset the Y position
                    this.LightPositionViewModels[i].Y = 0;

                    //also ensure our light type is only directional
                    this.LightOptions[i].Type = lightType.Directional;
                }
            }
        }

        /// <summary>
        /// Updates the follow light preview UI. The follow light preview UI is a Screen Overlay with static texture, which appears when a directional light follows the camera.
        /// </summary>
        public void updateFollowLightPreviews()
        {
            // Shows an overlay only for lights that are active, stationary and shaded, the reverse
            // of the 3D preview's stationary test. The preset light's X and Z are read as viewport
            // fractions, with Z flipped, so Z = 0.25 puts the arrow at 75% of the viewport height.
            // The image is redrawn each time because its direction depends on that position.
            ViewportLayoutParameters parameters = this.p_Disp.ViewportLayoutParams;
            Eyeshot3DView.LORRAVIAViewportLayout model = viewContext.ViewportLayout;
            for (int i = 0; i < parameters.Lights.Length; i++)
            {
                CADLightSettings managerSettings = this.Preset.RenderParams.Lights[i];
                LightSettings lightSettings = CADDisplaySettings.EyeshotLightSettingsFromIndex(i, model);

                FollowPreview2D followPreview = this.follow_light_previews[i];
                for (int j = 0; j < followPreview.VPImages.Count(); j++)
                {
                    Eyeshot3DView.OverlayImage vp_preview = followPreview.VPImages[j];
                    bool shouldBeVisible = lightSettings.Active && lightSettings.Stationary && parameters.MaterialShading.EnableShadingMode;
                    vp_preview.visible = shouldBeVisible;
                    vp_preview.pt_percentage.X = (float)managerSettings.Position.X;
                    vp_preview.pt_percentage.Y = 1.0f - (float)managerSettings.Position.Z;

                    vp_preview.image = this.drawDirectionLight(30, 30, vp_preview.pt_percentage.X, vp_preview.pt_percentage.Y, j);
                }
            }
        }

        /// <summary>
        /// Draws a semi-transparent green filled circle of the given size on a WPF canvas and
        /// converts it to a bitmap through CanvasImages.
        /// </summary>
        public System.Drawing.Bitmap drawCircleLight(double width,double height)
        {
            CanvasImages imageMaker = new CanvasImages(System.Windows.Media.Brushes.AliceBlue, System.Windows.Media.Brushes.AliceBlue);
            Canvas canvas = new Canvas();
            System.Windows.Shapes.Ellipse el = new System.Windows.Shapes.Ellipse();
            el.Width = width;
            el.Height = height;
            el.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(127,40,239,129));
            el.Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(127, 40, 239, 129));
            el.StrokeThickness = 6;
            canvas.Width = width;
            canvas.Height = height;
            canvas.Children.Add(el);
            return (System.Drawing.Bitmap)imageMaker.convert(canvas);
        }

        /// <summary>
        /// Draws a width-by-height arrow pointing from the overlay position toward the centre of
        /// the given viewport. For a 30x30 image in an 800x600 viewport at (0.25, 0.5), the point
        /// is (200,300) and the centre (400,300), so the direction is (1,0) and the normal (0,-1).
        /// The shaft runs from (0,15) to (30,15), and both head strokes start at (30,15) and end at
        /// (15,0) and (15,30).
        /// </summary>
        public System.Drawing.Bitmap drawDirectionLight(double width, double height,double xPercent,double yPercent,int viewport_index)
        {
            Viewport vp = viewContext.ViewportLayout.Viewports[viewport_index];
            CanvasImages imageMaker = new CanvasImages(System.Windows.Media.Brushes.AliceBlue, System.Windows.Media.Brushes.AliceBlue);
            Canvas canvas = new Canvas();

            Vector2D point_center = new Vector2D(vp.Size.Width/2, vp.Size.Height/2);
            Vector2D point = new Vector2D(vp.Size.Width * xPercent, vp.Size.Height * yPercent);
            Vector2D p_c_difference = point_center - point;
            // Perpendicular to the direction, used for the two head strokes.
            Vector2D p_c_difference_normal = new Vector2D(p_c_difference.Y, -p_c_difference.X);

            double l1 = width;

            p_c_difference_normal.Normalize();
            p_c_difference.Normalize();

            // Shaft endpoints lie half the width either side of the image centre along the
            // direction; upper_right_line is the end nearer the viewport centre, where the head is
            // drawn.
            Vector2D upper_left_line = new Vector2D(width / 2, height / 2) - (p_c_difference * (l1 / 2));
            Vector2D upper_right_line = new Vector2D(width / 2, height / 2)  + (p_c_difference * (l1 / 2));


            System.Windows.Shapes.Line middle_line = new System.Windows.Shapes.Line();
            middle_line.Width = width;
            middle_line.Height = height;
            middle_line.X1 = upper_left_line.X;
            middle_line.Y1 = upper_left_line.Y;
            middle_line.X2 = upper_right_line.X;
            middle_line.Y2 = upper_right_line.Y;
            middle_line.Stroke= new SolidColorBrush(System.Windows.Media.Color.FromArgb(127,40,239,129));
            middle_line.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            middle_line.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            middle_line.StrokeThickness = 6;

            System.Windows.Shapes.Line upper_left_arrow = new System.Windows.Shapes.Line();
            upper_left_arrow.Width = width;
            upper_left_arrow.Height = height;
            upper_left_arrow.X1 = upper_right_line.X;
            upper_left_arrow.Y1 = upper_right_line.Y;
            // One head stroke runs from the tip to the image centre plus half a width along the
            // normal; the other, below, ends the same distance along the opposite normal.
            Vector2D arrow_left_end = new Vector2D(width / 2, height / 2) + (p_c_difference_normal * (l1 / 2));
            upper_left_arrow.X2 = arrow_left_end.X;
            upper_left_arrow.Y2 = arrow_left_end.Y;
            upper_left_arrow.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(127, 40, 239, 129));
            upper_left_arrow.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            upper_left_arrow.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            upper_left_arrow.StrokeThickness = 6;

            System.Windows.Shapes.Line right_arrow = new System.Windows.Shapes.Line();
            right_arrow.Width = width;
            right_arrow.Height = height;
            right_arrow.X1 = upper_right_line.X;
            right_arrow.Y1 = upper_right_line.Y;
            Vector2D arrow_right_end = new Vector2D(width / 2, height / 2) - (p_c_difference_normal * (l1 / 2));
            right_arrow.X2 = arrow_right_end.X;
            right_arrow.Y2 = arrow_right_end.Y;
            right_arrow.Stroke = new SolidColorBrush(System.Windows.Media.Color.FromArgb(127, 40, 239, 129));
            right_arrow.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            right_arrow.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            right_arrow.StrokeThickness = 6;


            // The canvas is given the image size before conversion, so the bitmap matches width
            // and height.
            canvas.Width = width;
            canvas.Height = height;

            canvas.Children.Add(middle_line);
            canvas.Children.Add(upper_left_arrow);
            canvas.Children.Add(right_arrow);

            return (System.Drawing.Bitmap)imageMaker.convert(canvas);
        }



        /// <summary>
        /// Sets which type of lights are available for the user's choices
        /// </summary>
        private void initializeLightTypeValues()
        {
            // These strings feed the light type choice, listed with "Point" first.
            this.LightTypeData = new ObservableCollection<String>();
            this.LightTypeData.Add("Point");
            this.LightTypeData.Add("Directional");
        }

        /// <summary>
        /// Nice shortcut function to update Light settings in the preset.
        /// 
        /// NOTE: since this function returns array values and setters can't be used on return values, we opted to create a public
        /// member that is the array itself, instead of this property.
        /// </summary>
        public CADLightSettings[] LightOptions
        {
            // Returns the working preset's own array, so bindings that edit its elements change
            // _preset directly.
            get { return this._preset.RenderParams.Lights; }
        }

        public CADMaterialShadingSettings MaterialShadingOptions
        {
            get { return this._preset.RenderParams.MaterialShading; }
        }

        public CADEdgeSettings EdgeSettings
        {
            get { return this._preset.RenderParams.EdgeSettings; }
        }

        public CADViewportSettings ViewportSettings
        {
            get { return this._preset.RenderParams.ViewportSettings; }
        }

        /// <summary>
        /// Holds one view model per light, each replaced whenever that light's Position property
        /// changes. It is null when the preset has no light array.
        /// </summary>
        public Point3DViewModel[] LightPositionViewModels { get; private set; } = null;

        /// <summary>
        /// Creates a new array of viewmodels which update each time the light's settings within the preset update. If we are using
        /// the right Model-View-Viewmodel pattern, this should probably be a property of the Preset rather than of this window.
        /// </summary>
        private void setLightPositionViewModels()
        {
            // With no light array there is nothing to bind, so no view models are created.
            if (this.LightOptions == null)
            {
                this.LightPositionViewModels = null;
                return;
            }

            this.LightPositionViewModels = new Point3DViewModel[this.LightOptions.Length];
            for (int i = 0; i < this.LightOptions.Length; i++)
            {
                //close over index value for persistence - otherwise it becomes array reference, meaning we would only be interacting with the last index
                int lightIndexInClosure = i;
                // Only "Position" changes rebuild a view model; other property changes on the
                // light are ignored here.
                this.LightOptions[i].PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == "Position")
                    {
                        this.setLightPositionViewModel(lightIndexInClosure);
                    }
                };

                // Fills the entry at once, so the array is complete before InitializeComponent
                // runs.
                this.setLightPositionViewModel(i);
            }
        }

        private void setLightPositionViewModel(int lightIndex)
        {
            // Replaces the array element with a new view model built from the light's current
            // position.
            this.LightPositionViewModels[lightIndex] = new Point3DViewModel(this.LightOptions[lightIndex].Position);
        }
    }
}
