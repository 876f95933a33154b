using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using DevExpress.Xpf.Core;
using LORRAVIA;
using LORRAVIA.UserInterface;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace LORRAVIA
{
        /// <summary>
        /// This dialog is used to simplify a mesh.
        /// </summary>
        public partial class GeometryImportSimplification : ModelessWindow
        {
            #region Members Variables

            Project proj;
            Units units;

            /// <summary>
            /// This is the 3d graphics window to view the solid
            /// </summary>
            private devDept.Eyeshot.Model viewport;
            private devDept.Eyeshot.Viewport svp;

            #endregion

            #region private methods
            private Mesh simplify(Mesh solid)
            {
                // Flat buffers: three doubles per vertex and three indices per triangle, the
                // layout passed to the simplifier.
                var indices = new List<int>();
                var doubles = new List<double>();
                // Convert mesh to arrays
                foreach (var vert in solid.Vertices)
                {
                doubles.Add(vert.X);
                doubles.Add(vert.Y);
                doubles.Add(vert.Z);
                }
                foreach (var tri in solid.Triangles)
                {
                    indices.Add(tri.V1);
                    indices.Add(tri.V2);
                    indices.Add(tri.V3);
                }

                // The simplifier works on the two lists in place; the results are read back from
                // those same lists afterwards.
                mesh_simplifier.DoWork(doubles, indices, max_number_triangles);

                // Capacities assume the lists still hold whole triples; for example 300 doubles
                // give 100 points.
                var points = new List<Point3D>(doubles.Count / 3);
                var tris = new List<IndexTriangle>(indices.Count / 3);

                for (int i = 0; i < doubles.Count; i += 3)
                {
                points.Add(new Point3D(doubles[i], doubles[i + 1], doubles[i + 2]));
                }
                // Each run of three indices becomes one triangle, so the list length must be a
                // multiple of three.
                for (int i = 0; i < indices.Count; i += 3)
                {
                    tris.Add(new IndexTriangle(indices[i], indices[i + 1], indices[i + 2]));
                }
                // build the mesh
                var m = new Mesh(Mesh.natureType.Smooth) { Vertices = points.ToArray(), Triangles = tris.ToArray() };
                // Regen must run before FixNormals so the new vertices and triangles are built
                // into the entity first.
                m.Regen(0.0);
                m.FixNormals();
                return m;
            }
            #endregion

            #region Public Properties
            /// <summary>
            /// This is the simplified entity.
            /// </summary>
            /// 
            public Entity ent { get; set; }
            /// <summary>
            /// The imported mesh; simplify always starts from it, so refreshing again never
            /// compounds an earlier reduction.
            /// </summary>
            public Entity original_ent { get; set; }
            public GeometryImportData CurrentItem { get; set; }
            #endregion

            #region public members
            /// <summary>
            /// This is the mesh simplification dialog
            /// </summary>
            /// <param name="parent"></param>
            /// <param name="proj_"></param>
            /// <param name="original"></param>
            public GeometryImportSimplification(Window parent, Project proj_, Entity original)
                :
                base(parent, true)
            {
                // Fields are set before InitializeComponent so bindings against this DataContext
                // see them at creation.
                this.original_ent = original;
                this.proj = proj_;
                this.units = proj.Units;
                this.CurrentItem = new GeometryImportData();

                DataContext = this;

                // Must come before InitializeEyeshotControl, which assigns GeometryImportHost
                // created by the XAML.
                InitializeComponent();

                InitializeEyeshotControl();
                // The original is added on Loaded so ZoomFit runs once the hosted control exists
                // and has a size.
                Loaded += GeometryImportFromTableWindow_Loaded;
            }

                /// <summary>
                /// sets up the 3D view
                /// </summary>
                void InitializeEyeshotControl()
                {
                    viewport = new devDept.Eyeshot.Model();
                    viewport.Unlock("YOUR-EYESHOT-LICENSE-KEY");

                    // Adding a new specialized viewport
                    svp = new devDept.Eyeshot.Viewport();

                    // Rendered mode with single-colour black edges and no silhouettes or shadows.
                    viewport.Rendered = new DisplayModeSettingsRendered(true, edgeColorMethodType.SingleColor, System.Drawing.Color.Black, 1.0f, 2.0f, silhouettesDrawingType.Never, false, devDept.Graphics.shadowType.None, null, false, false);

                    svp.DisplayMode = devDept.Eyeshot.displayType.Rendered;
                    svp.Camera = new Camera(new devDept.Geometry.Point3D(1.4210854715202004E-14, -4.933897629236526E-15, 72.22029999999998), 147.11380000000003, new devDept.Geometry.Quaternion(0, 0, 0.70710678118654746, 0.70710678118654757), devDept.Graphics.projectionType.Orthographic, 50, 0.34669467710839949, false);
                    svp.Rotate.Enabled = true;
                    svp.ViewCubeIcon.Visible = false;
                    svp.CoordinateSystemIcon.Visible = true;
                    svp.ToolBar.Visible = true;
                    // Themes the cube and axis icons; the cube itself is hidden just above, so
                    // only the axis colours show.
                    ThemeControl3D.ThemeViewport(svp);

                    // The themed viewport is added before ActiveViewport is used below, so those
                    // settings are meant for it.
                    viewport.Viewports.Add(svp);

                    viewport.ActiveViewport.Background.BottomColor = ThemeControl.GetViewportColor("ViewportBackgroundColor");
                    viewport.ActiveViewport.Background.TopColor = ThemeControl.GetViewportColor("ViewportBackgroundColor");
                    viewport.ActiveViewport.Grid.Visible = false;
                    viewport.ActiveViewport.ToolBar.Position = devDept.Eyeshot.ToolBar.positionType.BottomLeft;
                    viewport.ActiveViewport.OriginSymbol.Visible = true;

                    viewport.Zoom.Enabled = true;
                    viewport.Rotate.Enabled = true;
                    viewport.Dock = System.Windows.Forms.DockStyle.Fill;

                    // Only zoom-fit and pan stay on the toolbar; every other button is hidden.
                    foreach (ToolBarButton tb in svp.ToolBar.Buttons)
                    {
                        if (tb is ZoomFitToolBarButton || tb is PanToolBarButton)
                        {
                            tb.Visible = true;
                        }
                        else
                        {
                            tb.Visible = false;
                        }
                    }

                    svp.InitialView = (devDept.Eyeshot.viewType)36;
                    // Forces orthographic again after the initial view has been assigned.
                    svp.Camera.ProjectionMode = devDept.Graphics.projectionType.Orthographic;
                    // Hosting the WinForms control in the WPF window is the last step, once setup
                    // is complete.
                    GeometryImportHost.Child = viewport;
                }


                #endregion

                #region dialog buttons
                /// <summary>
                /// if the okay button is clicked this will set the data for the geometry as being imported
                /// </summary>
                /// <param name="sender"></param>
                /// <param name="args"></param>
                public void okayButton_Click(object sender, RoutedEventArgs args)
                {
                    // Validation runs first and returns without changing ent when it fails; the
                    // simplification then runs so ent holds the result on confirm.
                    if (!validateData())
                    {
                        return;
                    }
                    updatePreview(null, null);
                    Okay();
                }

                /// <summary>
                /// If clicked cancels operation and prevents the geometry from being imported
                /// </summary>
                /// <param name="sender"></param>
                /// <param name="e"></param>
                private void cancelButton_Click(object sender, RoutedEventArgs e)
                {
                    Cancel();
                }

                /// <summary>
                /// Asks for confirmation before the wizard is cancelled
                /// </summary>
                /// <param name="sender"></param>
                /// <param name="e"></param>
                private void Wizard_Cancel(object sender, System.ComponentModel.CancelEventArgs e)
                {
                    e.Cancel = DXMessageBox.Show("Cancel installation and close wizard?", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.No;
                }

                #endregion

                #region update preview and mesh generation

                /// <summary>
                /// Validates the data in the window
                /// </summary>
                /// <returns></returns>
                bool validateData()
                {
                    // Only CurrentItem's point list is checked, not the mesh; fewer than three
                    // points cannot form a triangle.
                    if (CurrentItem.points == null || CurrentItem.points.Count < 3)
                    {
                        MessageBox.Show("Data is not valid.");
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }

                /// <summary>
                /// If the operation is successful: updates the preview window with latest visuals
                /// </summary>
                /// <param name="sender"></param>
                /// <param name="e"></param>
                void updatePreview(object sender, RoutedEventArgs e)
                {
                    if (!validateData())
                    {
                        return;
                    }
                    // Clears first so the view shows only the new result and never sits on top of
                    // the original or an earlier one.
                    viewport.Entities.Clear();
                    // Needs original_ent to be a Mesh; any other entity type gives null here.
                    ent = this.simplify(original_ent as Mesh);

                    viewport.Entities.Add(ent);
                }

                /// <summary>
                /// Clean up 3D control
                /// </summary>
                /// <param name="e"></param>
                protected override void OnClosed(EventArgs e)
                {
                    // The hosted WinForms viewport is torn down before the base close handling
                    // runs.
                    DialogUtilities.CleanupWinformsViewport(ref GeometryImportHost, viewport);
                    //*** Note: You must call this for winforms ***
                    base.OnClosed(e);
                }
                void GeometryImportFromTableWindow_Loaded(object sender, RoutedEventArgs e)
                {
                    viewport.Entities.Clear();
                    viewport.Entities.Add(original_ent);
                    viewport.Entities.Regen();
                    viewport.ZoomFit();
                }

                Mesh3DInterop.MeshSimplifier mesh_simplifier = new Mesh3DInterop.MeshSimplifier();
                /// <summary>
                /// This holds the maximum number of triangles that the mesh can have.
                /// </summary>
                /// 
                public int max_number_triangles { get; set; }

                #endregion

            }
        }
