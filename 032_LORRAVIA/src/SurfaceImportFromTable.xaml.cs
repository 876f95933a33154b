/*
 * A modeless window that shows the Eyeshot mesh ent in a hosted WinForms viewport and lets the
 * user lower its triangle count. Any change to CurrentItem marks the preview outdated.
 * updatePreview clones ent and either keeps the clone as it is (Standard) or passes it to the
 * library simplifier with a target triangle count, then shows the result in light green. On the
 * first page, OK moves a mesh of more than 5000 triangles to the second page instead of closing.
 * Otherwise it stores simplified_mesh, falling back to a clone of ent, and calls Okay. On close,
 * the host and viewport go to a cleanup helper.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Runtime.InteropServices.ComTypes;
using devDept.Geometry;
using devDept.Graphics;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using System.Drawing;
using Point = System.Windows.Point;

namespace LORRAVIA {
    public partial class LoadAndSimplifyMeshWindow : LORRAVIA.UserInterface.ModelessWindow {
        /// <summary>
        /// Target counts for Fine and Coarse; the Coarse value is also the size above which the
        /// first page shows "Next &gt;" and OK moves on to the second page.
        /// </summary>
        const int more_details_threshold = 10000;
        const int less_details_threshold = 5000;
        private Project proj;
        private Units units;
        /// <summary>
        /// Set on every CurrentItem change; simplify reuses simplified_mesh only while this is
        /// false.
        /// </summary>
        private bool _is_outdated = false;
        private devDept.Eyeshot.Model viewport;
        private Viewport svp;
        /// <summary>
        /// Read by the caller after Okay; null until a preview succeeds or OK falls back to a clone
        /// of ent.
        /// </summary>
        public devDept.Eyeshot.Entities.Mesh simplified_mesh;
        public devDept.Eyeshot.Entities.Entity ent { get; set; }

        public GeometryImportData CurrentItem { get; set; }

        /// <summary>
        /// The initial resolution is set before the PropertyChanged handler is attached, so it does
        /// not raise it; IsOutdated starts true so the first preview builds a new mesh.
        /// </summary>
        public LoadAndSimplifyMeshWindow(System.Windows.Window parent, Project proj_, devDept.Eyeshot.Entities.Entity ent___) : base(parent, true) {
            this.DataContext = this;
            proj = proj_;
            units = proj.Units;
            CurrentItem = new GeometryImportData();
            CurrentItem.simplification_resolution = SurfaceResolutionType.Standard;
            ent = ent___;
            InitializeComponent();
            // The window opens on the second page (index 1), where the button reads "OK".
            this.tab_control.SelectedIndex = 1;
            IsOutdated = true;
            this.CurrentItem.PropertyChanged += CurrentItem_PropertyChanged;
            this.Loaded += GeometryImportFromTableWindow_Loaded1;
            CollapseTabHeaders();
            InitializeEyeshotControl();
        }

        /// <summary>
        /// The first preview is built on Loaded, after the viewport has been placed in its host.
        /// </summary>
        private void GeometryImportFromTableWindow_Loaded1(object sender, RoutedEventArgs e) {
            updatePreview();
        }

        private void LoadAndSimplifyMeshWindow_Loaded1(object sender, RoutedEventArgs e) {
            updatePreview();
        }

        public bool IsOutdated {
            get { return this._is_outdated; }
            // Raising the dependent names lets bindings on them read their values again.
            set {
                this._is_outdated = value;
                NotifyPropertyChanged("IsOutdated");
                NotifyPropertyChanged("points_exist");
                NotifyPropertyChanged("can_add_corners");
            }
        }

        public bool points_exist__dxf_read {
            get { return true; }
        }

        public bool can_add_corners {
            get { return false; }
        }

        public bool points_exist {
            get { return false; }
        }

        // UI
        private void UpdateButtonTitle() {
            // Example: on page 0 with a 6000-triangle ent the button reads "Next >"; with 4000
            // triangles, or on page 1, it reads "OK".
            if (this.tab_control.SelectedIndex != 1
                && ent != null
                && ((Mesh)ent).Triangles.Count() > less_details_threshold) {
                this.okayButton.Content = "Next >";
            }
            else {
                this.okayButton.Content = "OK";
            }
        }

        private void CurrentItem_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            IsOutdated = true;
        }

        /// <summary>
        /// All tab headers are hidden, so only Define_Click and okayButton_Click change the page.
        /// </summary>
        private void CollapseTabHeaders() {
            var collapsedStyle = new System.Windows.Style();
            collapsedStyle.Setters.Add(new System.Windows.Setter(UIElement.VisibilityProperty, Visibility.Collapsed));
            this.tab_control.ItemContainerStyle = collapsedStyle;
        }

        private void LoadAndSimplifyMeshWindow_Loaded(object sender, RoutedEventArgs e) {
            updatePreview();
        }

        private void InitializeEyeshotControl() {
            viewport = new devDept.Eyeshot.Model();
            viewport.Unlock("EYESHOT-LICENSE-KEY-PLACEHOLDER");

            svp = new Viewport();
            viewport.Rendered = new DisplayModeSettingsRendered(true, edgeColorMethodType.EntityColor, Color.Black, 1f, 2f);

            svp.DisplayMode = displayType.Rendered;
            svp.Camera = new Camera(new devDept.Geometry.Point3D(1.4210854715202004E-14, -4.9338976292365258E-15, 72.220299999999881), 147.11380000000003, new devDept.Geometry.Quaternion(0, 0, 0.70710678118654691, 0.70710678118654802), projectionType.Orthographic, 50, 0.34669467710839948, false);
            svp.Rotate.Enabled = true;
            svp.ViewCubeIcon.Visible = true;
            svp.CoordinateSystemIcon.Visible = true;
            svp.ToolBar.Visible = true;
            viewport.Viewports.Add(svp);
            viewport.ActiveViewport.Background.BottomColor = Color.White;
            viewport.ActiveViewport.Background.TopColor = Color.White;
            viewport.ActiveViewport.Grid.Visible = false;
            viewport.ActiveViewport.ToolBar.Position = ToolBar.positionType.VerticalBottomRight;
            viewport.ActiveViewport.OriginSymbol.Visible = true;

            viewport.Zoom.Enabled = true;
            viewport.Rotate.Enabled = true;

            viewport.Dock = System.Windows.Forms.DockStyle.Fill;

            // Only the zoom-fit and pan buttons stay visible on the toolbar.
            foreach (var button in svp.ToolBar.Buttons) {
                if (button is ZoomFitToolBarButton || button is PanToolBarButton) {
                    button.Visible = true;
                }
                else {
                    button.Visible = false;
                }
            }

            svp.InitialView = viewType.Top;
            svp.Camera.ProjectionMode = projectionType.Orthographic;

            // The Eyeshot Model is a WinForms control, so it is shown through GeometryImportHost
            // as its Child.
            GeometryImportHost.Child = viewport;
        }

        /// <summary>
        /// Switches between the two pages; the preview is rebuilt only when moving to page 0.
        /// </summary>
        private void Define_Click(object sender, RoutedEventArgs e) {
            if (this.tab_control.SelectedIndex == 1) {
                this.tab_control.SelectedIndex = 0;
                this.tab_control.SelectedItem = Page1;
                this.Page1.IsSelected = true;
                updatePreview();
            }
            else {
                this.tab_control.SelectedIndex = 1;
                this.tab_control.SelectedItem = Page2;
                this.Page2.IsSelected = true;
            }
            this.UpdateButtonTitle();
        }

        public void okayButton_Click(object sender, RoutedEventArgs args) {
            // Short-circuit: the preview is rebuilt only when outdated, and a failed rebuild keeps
            // the window open.
            if (this.IsOutdated && !updatePreview()) {
                this.IsOutdated = true;
                return;
            }
            // A large mesh on page 0 is not accepted directly: None is checked, the window moves
            // to page 1 and the preview is rebuilt.
            if (this.tab_control.SelectedIndex == 0 && ((Mesh)ent).Triangles.Count() > less_details_threshold) {
                this.None.IsChecked = true;
                this.tab_control.SelectedIndex = 1;
                this.tab_control.SelectedItem = Page2;
                this.Page2.IsSelected = true;
                updatePreview();
                UpdateButtonTitle();
                return;
            }

            // Without a successful preview the result is an unchanged clone of ent.
            if (simplified_mesh == null) simplified_mesh = ent.Clone() as devDept.Eyeshot.Entities.Mesh;
            Okay();
        }

        private void cancelButton_Click(object sender, System.Windows.RoutedEventArgs e) {
            Cancel();
        }

        private bool validateData() {
            return true;
        }

        private void construct() {
            if (!IsOutdated && (ent != null)) {
                viewport.Entities.Clear();
                viewport.Entities.Add(this.ent);
            }
            viewport.Entities.Regen();
            viewport.ZoomFit();
            viewport.Invalidate();
            ent = viewport.Entities[0];
            UpdateButtonTitle();
        }

        /// <summary>
        /// Copies the project geometry settings with an absolute target count. A mesh is returned
        /// only when the simplifier yields a new Mesh that differs from the original; unchanged
        /// geometry or any exception gives null, which updatePreview reports as a failure.
        /// </summary>
        private Mesh simplify(Mesh toSimplify, int max_num_triangles) {
            GeometrySettings gs = new GeometrySettings(((ICAD3DProject)proj).GeomGraph.GeomSettings);
            gs.SimplifySettings.TargetTriangleCountSpecification = SimplificationTargetCountSource.Absolute;
            gs.SimplifySettings.TargetTriangleCountAbsolute = max_num_triangles;

            EntityToFix edge = new EntityToFix(toSimplify, CAD3DGraph.CONSTRUCTION_ROLE);

            List<EntityToFix> arr = new List<EntityToFix>() { edge };
            
            Mesh result = null;
            try {
                GeometrySimplify.simplify(gs, arr, null);
                if (edge.FixedEntity != null && edge.FixedEntity is Mesh && edge.FixedEntity != edge.getOriginalGeometry()) {
                    result = edge.FixedEntity as Mesh;
                }
            }
            catch (Exception) {
                result = null;
            }
            return result;
        }

        private void simplify() {
            // When nothing has changed since the last build, the stored mesh is shown again.
            if (!IsOutdated && (simplified_mesh != null)) {
                viewport.Entities.Clear();
                viewport.Entities.Add(this.simplified_mesh);
            }
            else {
                IsOutdated = false;
                // Work is done on a clone, so ent keeps its triangles for stats and for later
                // rebuilds.
                Mesh good_mesh = ent.Clone() as Mesh;
                good_mesh.Regen(0);
                if (CurrentItem.simplification_resolution == SurfaceResolutionType.Standard) {
                    simplified_mesh = good_mesh;
                }
                else {
                    // Example: Coarse targets 5000 and Fine 10000, while Custom with 40 is raised
                    // to 100; any other resolution stays at 100.
                    int num_triangles_to_target = 100;
                    if (CurrentItem.simplification_resolution == SurfaceResolutionType.Coarse) num_triangles_to_target = less_details_threshold;
                    else if (CurrentItem.simplification_resolution == SurfaceResolutionType.Fine) num_triangles_to_target = more_details_threshold;
                    else if (CurrentItem.simplification_resolution == SurfaceResolutionType.Custom) num_triangles_to_target = CurrentItem.custom_simplification_var;
                    if (num_triangles_to_target < 100) num_triangles_to_target = 100;
                    simplified_mesh = simplify(good_mesh, num_triangles_to_target);
                }
            }

            // A null result leaves the viewport showing its earlier content.
            if (simplified_mesh is null) return;
            simplified_mesh.ColorMethod = colorMethodType.byLayer;
            simplified_mesh.Color = System.Drawing.Color.LightGreen;

            viewport.Entities.Clear();
            viewport.Entities.Add(this.simplified_mesh);

            viewport.Entities.Regen();
            viewport.ZoomFit();
            viewport.Invalidate();
        }

        private void updatePreviewClick(object sender, RoutedEventArgs e) {
            updatePreview();
        }

        /// <summary>
        /// simplified_mesh is cleared first, so okay reflects only this attempt. An exception
        /// clears both meshes, and stats then returns an empty string.
        /// </summary>
        bool updatePreview() {
            var okay = false;
            try {
                simplified_mesh = null;
                simplify();
                okay = simplified_mesh != null;
            }
            catch (Exception) {
                this.ent = null;
                this.simplified_mesh = null;
            }
            // Bindings read stats again only on this notification, since it is computed in its
            // getter.
            NotifyPropertyChanged("stats");
            NotifyPropertyChanged("points_exist__dxf_read");
            if (!okay) {
                MessageBox.Show("Surface Reconstruction failed.");
                IsOutdated = true;
            }
            return okay;
        }

        /// <summary>
        /// Example: with 8000 triangles simplified to 5000, two lines with the counts, separated by
        /// tabs, follow two leading newlines.
        /// </summary>
        public string stats {
            get {
                string result = "";
                if (ent != null) {
                    result += "\n\nNumber of Triangles before simplification:\t"
                    + ((Mesh)ent).Triangles.Count().ToString() + "\n";

                }
                if (simplified_mesh != null) {
                    result += "Number of Triangles after simplification:\t"
                    + simplified_mesh.Triangles.Count().ToString() + "\n";
                }
                return result;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // The hosted WinForms viewport is handed to the cleanup helper before the base close
            // handling runs.
            DialogUtilities.CleanupWinformsViewport(ref GeometryImportHost, viewport);
            base.OnClosed(e);
        }
    }
}
