/*
 * Edits the vertex list of a polyline in a grid-based point editor, and can label each vertex with
 * its 1-based index in every viewport of a layout. The LinearPath constructor first runs
 * GetPolylineVertices, which drops the repeated closing vertex and records closure in a static
 * flag. The main constructor then copies that flag into the instance, and Okay uses it to append
 * the first point again. okayButtonHandler rejects empty or non-numeric input before the base
 * class accepts it. AddVertexIndexLabels rebuilds the labels from the current grid strings, and
 * RemoveVertexIndexLabels takes them out of every viewport.
 */
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;
using devDept.Eyeshot.Labels;
using devDept.Geometry;
using DevExpress.Xpf.Grid;
using EntityOperators;
using Eyeshot3DView;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LORRAVIA.UserInterface;
using ToggleButton = System.Windows.Controls.Primitives.ToggleButton;
using Label = devDept.Eyeshot.Labels.Label;

namespace LORRAVIA
{
    /// <summary>
    /// Interaction logic for PolylineEditWindow.xaml
    /// </summary>
    public partial class PolylineEditWindow : Point3DDataGridEditWindow
    {
        /// <summary>
        /// Static, so it is shared by every instance; GetPolylineVertices sets it before the base
        /// constructor runs, and the constructor copies it to _reclose and resets it.
        /// </summary>
        private static bool _is_closed = false;

        /// <summary>
        /// Per-window copy of _is_closed; Okay reads it to decide whether to reclose the line.
        /// </summary>
        private bool _reclose = false;

        /// <summary>
        /// Layout whose viewports receive the vertex labels; when it is null, both label methods do
        /// nothing.
        /// </summary>
        private LORRAVIAViewportLayout _viewportlayout;

        /// <summary>
        /// The labels this window created, kept so they can be found and removed from the viewports
        /// later; it is created only when a layout is passed, otherwise it stays null.
        /// </summary>
        private List<LeaderAndText> _vertex_labels;
        private static System.Drawing.Font _font = new System.Drawing.Font("Arial", 8);
        /// <summary>
        /// Resolved once from the theme when the type is initialized; AddVertexIndexLabels later
        /// reassigns the label colour from the theme for each label.
        /// </summary>
        private static System.Drawing.Color _text_color = ThemeControl.GetViewportColor("NodeTextColor");


        /// <summary>
        /// Gets whether the 2D mode is enabled.
        /// </summary>
        protected override bool UVModeEnabled => Toggle2D?.IsChecked == true;


        /// <summary>
        /// Constructor for polyline edit window.
        /// </summary>
        /// <param name="parent">parent window</param>
        /// <param name="offset">offset vector</param>
        /// <param name="vertices">polyline vertices</param>
        /// <param name="is_planar">planar or 3D point data</param>
        /// <param name="drawing_plane">drawing plane</param>
        public PolylineEditWindow(Window parent, Vector3D offset, List<Point3D> vertices, bool is_planar, Plane drawing_plane, LORRAVIAViewportLayout v = null, bool hide2DButton = false,
            string customColumn1Header = "", string customColumn2Header = "", string customColumn3Header = "")
            : base(parent, offset, "Edit Polyline", vertices, is_planar, drawing_plane)
        {
            // Resetting the static flag right after copying it means a window built directly from
            // a vertex list reads false, rather than inheriting the closure of the last polyline.
            _reclose = _is_closed;
            _is_closed = false;

            CustomColumn1Header = customColumn1Header;
            CustomColumn2Header = customColumn2Header;
            CustomColumn3Header = customColumn3Header;

            // The data context is set before InitializeComponent so XAML bindings resolve against
            // this window as soon as they are created.
            DataContext = this;
            InitializeComponent();
            InitializeComponentInternal(VertexDataGrid);

            // Set command bindings that can't be specified in xaml
            DataGridCopyButton.Command = VertexTableDataGrid.CopyCommand;
            DataGridPasteButton.Command = VertexTableDataGrid.PasteCommand;

            // The 2D toggle is shown only when a UV plane exists and the caller did not ask to
            // hide it; Hidden keeps its layout space. The next line gives IsChecked and IsEnabled
            // the same value, so without UV support the toggle is unchecked and disabled, and
            // UVModeEnabled is false.
            Toggle2D.Visibility = UVPlane != null && !hide2DButton ? Visibility.Visible : Visibility.Hidden;
            Toggle2D.IsChecked = Toggle2D.IsEnabled = EnableUVMode && UVPlane != null;

            _viewportlayout = v;

            // Labels exist only when a layout is given, because the label methods also test
            // _vertex_labels for null.
            if (v != null)
            {
                _vertex_labels = new List<LeaderAndText>();
                AddVertexIndexLabels();
            }
        }

        /// <summary>
        /// Constructor for polyline edit window.
        /// </summary>
        /// <param name="parent">parent window</param>
        /// <param name="offset">offset vector</param>
        /// <param name="polyline">polyline object</param>
        /// <param name="is_planar">planar or 3D point data</param>
        /// <param name="drawing_plane">drawing plane</param>
        public PolylineEditWindow(Window parent, Vector3D offset, LinearPath polyline, bool is_planar, 
            Plane drawing_plane, LORRAVIAViewportLayout v = null, bool hide2DButton = false,
            string customColumn1Header = "", string customColumn2Header = "", string customColumn3Header = "")
            : this(parent, offset, GetPolylineVertices(polyline), is_planar, drawing_plane, v, hide2DButton,
                  customColumn1Header, customColumn2Header, customColumn3Header)
        {
            
        }


        /// <summary>
        /// Example: a closed path A,B,C,D,A has 5 vertices and gives _is_closed true, l = 4, and
        /// returns A,B,C,D. An open path A,B,C returns all 3. A null path returns null and leaves
        /// the flag untouched.
        /// </summary>
        private static List<Point3D> GetPolylineVertices(LinearPath polyline)
        {
            if (polyline != null)
            {
                // The Length > 1 test stops a single-vertex path from ever counting as closed.
                _is_closed = polyline.Vertices.Length > 1 && polyline.IsClosedICurve();
                int l = _is_closed ? polyline.Vertices.Length - 1 : polyline.Vertices.Length;

                List<Point3D> points = new List<Point3D>(l);
                for (int i = 0; i < l; i++)
                    points.Add(polyline.Vertices[i]);

                return points;
            }

            return null;
        }

        public override void okayButtonHandler(object sender, RoutedEventArgs args)
        {
            // Keeps the window open when the grid has no rows or the IsAnyPointNumerical check
            // fails; the base handler runs only on valid input.
            if (PointStrings.Count == 0 || !IsAnyPointNumerical())
            {
                MessageBox.Show("Polyline must have at least one vertex, and they must be numerical.");
                return;
            }

            base.okayButtonHandler(sender, args);
        }

        public override void Okay()
        {

            // base.Okay runs first so that Points holds the final edited list. With _reclose set,
            // A,B,C becomes A,B,C,A; if the last point already matches the first, nothing is
            // added.
            base.Okay();
            
            if (_reclose && !Points[0].AreTheSame(Points[Points.Count - 1]))
                Points.Add(Points[0]);
        }

        /// <summary>
        /// Updates the vertex index labels shown at each vertex.
        /// </summary>
        public void AddVertexIndexLabels()
        {
            if (_viewportlayout != null && _vertex_labels != null)
            {
                // Old labels are taken out before new ones are made, so repeated calls do not
                // stack duplicate labels in the viewports.
                if (_vertex_labels.Count > 0)
                {
                    RemoveVertexIndexLabels();
                }

                // Re-parses the grid strings and replaces Points, so the labels follow the current
                // grid contents.
                Points = GetPointsFromPointStrings(true);

                if (Points != null && Points.Count > 0)
                {
                    for (int i = 0; i < Points.Count; i++)
                    {
                        Point3D p = Points[i];

                        // The label text is i + 1, so the first vertex reads "1". A zero offset
                        // puts the text at the vertex itself.
                        LeaderAndText label = new LeaderAndText(p, (i + 1).ToString(), _font, _text_color, new Vector2D(0, 0));
                        label.Color = ThemeControl.GetViewportColor("NodeTextColor");
                        label.FillColor = ThemeControl.GetViewportColor("ViewportBackgroundColor");
                       
                        // Not selectable, so picking in the viewport ignores the labels.
                        label.Selectable = false;
                        _vertex_labels.Add(label);

                        // The same label object is added to each viewport of the layout.
                        foreach (Viewport vp in _viewportlayout.Viewports)
                            vp.Labels.Add(label);
                    }
                }

                // Regeneration and invalidation run even when no points remain, so removed labels
                // disappear from the screen.
                foreach (Viewport vp in _viewportlayout.Viewports)
                    vp.Labels.Regen();

                _viewportlayout.Invalidate();
            }
        }

        /// <summary>
        /// Clears all vertex labels.
        /// </summary>
        public void RemoveVertexIndexLabels()
        {
            if (_viewportlayout != null && _vertex_labels != null)
            {
                foreach (LeaderAndText label in _vertex_labels)
                {
                    foreach (Viewport vp in _viewportlayout.Viewports)
                    {
                        // Contains is checked first because a label may be absent from a viewport,
                        // and removal only applies where it is present.
                        if (vp.Labels.Contains(label))
                            vp.Labels.Remove(label);
                    }
                }

                foreach (Viewport vp in _viewportlayout.Viewports)
                    vp.Labels.Regen();

                _viewportlayout.Invalidate();
            }
        }
    }

}
