/*
 * Collects and draws the screen polyline for multi-plane cutting, then previews the resulting cut
 * lines in the viewport. While DrawMultiPlaneAction is enabled, each pressed left click appends a
 * viewport pixel position to a shared point list. DrawMultiPlaneLine reads that list every frame
 * and draws it, plus the live cursor, as an OpenGL overlay. The preview actions only hold lists
 * and a model middle point that outside code supplies through setters. The matching preview
 * drawers compare those list references with the ones they cached, and on a change they replace
 * their LinearPath entities in the viewport; PreviewMultiPlaneLine first projects screen positions
 * onto a horizontal plane, while PreviewWorldMultiPlaneLine uses world coordinates as given.
 */
using System;
using System.Collections.Generic;
using LORRAVIA.UserInterface;
using System.Linq;
using System.Windows.Input;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using MouseButtons = System.Windows.Forms.MouseButtons;
using Colors = System.Windows.Media.Colors;
using Cursors = System.Windows.Forms.Cursors;
using Point = System.Drawing.Point;

namespace LORRAVIA
{
    public class DrawMultiPlaneAction : Render.ViewportLayoutAction
    {
        public DrawMultiPlaneAction(Render.ViewportLayoutActionList action_list) : base(action_list)
        {
        }

        protected override void _on_enabled()
        {
            // Removing the handler before adding it keeps a second enable from subscribing it
            // twice, which would add every click twice.
            viewport_layout.InputEvent -= _on_input_event;
            viewport_layout.InputEvent += _on_input_event;

            // These menu handlers are unsubscribed in _on_disabled, so Done and Cancel only react
            // while this action is enabled.
            CommandList.DoneMenuEventHandler += DoneMenuHandler;
            CommandList.CancelMenuEventHandler += CancelMenuHandler;

            viewport_layout.Cursor = Cursors.Cross;
        }

        protected override void _on_disabled()
        {
            viewport_layout.InputEvent -= _on_input_event;
            CommandList.DoneMenuEventHandler -= DoneMenuHandler;
            CommandList.CancelMenuEventHandler -= CancelMenuHandler;
            // After disabling, get_points returns null until the next pressed mouse event creates
            // a fresh list; DrawMultiPlaneLine treats null as nothing to draw.
            _points = null;

            viewport_layout.Cursor = Cursors.Default;
        }

        void _on_input_event(object sender, MouseEventArgs args)
        {

            // Only MouseButtonEventArgs with pressed set count, so button releases and other input
            // events are ignored.
            var correct_args = args as Render.MouseButtonEventArgs;
            if (correct_args == null) { return; }
            if (!correct_args.pressed) { return; }

            if(_points == null)
            {
                _points = new List<Point>();
            }

            // The right and left checks are independent: a press that carries both flags opens the
            // menu and also adds a point.
            if (args.Button.HasFlag(MouseButtons.Right))
            {
                ShowContextMenu?.Invoke(sender, args);
            }

            if (args.Button.HasFlag(MouseButtons.Left))
            {
                // Stored in viewport-local pixels with the origin at the top left, which is why
                // DrawMultiPlaneLine flips Y before drawing.
                _points.Add(viewport_layout.local_mouse_position);
            }
        }

        /// <summary>
        /// Returns the live list, not a copy; it can be null after the action has been disabled.
        /// </summary>
        public List<Point> get_points()
        {
            return _points;
        }
        private List<Point> _points = new List<Point>();

        /// <summary>
        /// The command is created on first access and then cached; its can-execute predicate always
        /// returns true.
        /// </summary>
        public ICommand DoneCommand
        {
            get
            {
                return _doneCommand ??
                (_doneCommand = new RelayCommand(p => Done(),
                                                 p => true));
            }
        }

        public void DoneMenuHandler(Object sender, DoneCancelMenuEventArgs e)
        {
            Done();
        }

        public void Done()
        {
            // LineFinished is raised before the action is disabled, so listeners can still read
            // the collected points from get_points.
            LineFinished?.Invoke(this, EventArgs.Empty);
            base.disable();
        }

        public ICommand CancelSelectPointCommand
        {
            get
            {
                return _cancelCommand ??
                       (_cancelCommand = new RelayCommand(p => Cancel(),
                                                          p => true));
            }
        }

        public void CancelMenuHandler(Object sender, DoneCancelMenuEventArgs e)
        {
            Cancel();
        }

        public void Cancel()
        {
            // Cancel swaps in an empty list before raising LineFinished, so listeners see zero
            // points and can tell a cancel from a finished line.
            _points = new List<Point>();
            LineFinished?.Invoke(this, EventArgs.Empty);
            base.disable();
        }


        RelayCommand _doneCommand;
        RelayCommand _cancelCommand;

        public event EventHandler<EventArgs> LineFinished;

        public event EventHandler ShowContextMenu;

    }

    public class DrawMultiPlaneLine : Render.IViewportLayoutOverlayDrawer
    {
        public void draw(Render.BaseViewportLayout viewport_layout, devDept.Eyeshot.Environment.DrawSceneParams my_params)
        {
            DrawMultiPlaneAction action = viewport_layout.ActionList.get<DrawMultiPlaneAction>();

            if (action == null)
            {
                return;
            }

            List<Point> points = action.get_points();
            // Only a null list gives no value here: on an empty list FirstOrDefault yields
            // Point(0,0), and the strip then has just the cursor vertex, which draws no segment.
            Point? firstPoint = points?.FirstOrDefault();

            if (!firstPoint.HasValue)
            {
                return;
            }

            Point line_p2 = viewport_layout.local_mouse_position;

            // Media colour bytes are scaled to the 0 to 1 range that Color3f expects, e.g. a
            // channel of 255 becomes 1.0.
            OpenGL.gl.Color3f(Colors.Fuchsia.R / 255f, Colors.Fuchsia.G / 255f, Colors.Fuchsia.B / 255f);
            OpenGL.gl.Begin(OpenGL.BeginMode.LINE_STRIP);

            for (int i = 0; i < points.Count; i++)
            {
                // OpenGL window coordinates start at the bottom left, so Y is flipped: with a
                // height of 600, a click at Y 100 is drawn at 500.
                OpenGL.gl.Vertex2i(points[i].X, viewport_layout.Viewports[0].Size.Height - points[i].Y);
            }

            // The last vertex is the current cursor, so the final segment stretches from the last
            // click to the mouse.
            OpenGL.gl.Vertex2i(line_p2.X, viewport_layout.Viewports[0].Size.Height - line_p2.Y);
            OpenGL.gl.End();
            // Requests another redraw so the segment keeps following the mouse.
            viewport_layout.Invalidate();
        }

    }

    // base class for actions that are used to preview a plane being cut between two points
    public abstract class BaseMultiPlaneAction : Render.ViewportLayoutAction
    {
        /// <summary>
        /// Each pair holds the two endpoints of one cut line; PreviewMultiPlaneLine reads their X
        /// and Y as screen pixels, and PreviewWorldMultiPlaneLine reads them as world points.
        /// </summary>
        protected List<Tuple<Point3D, Point3D>> _output_points = new List<Tuple<Point3D, Point3D>>();
        protected List<Tuple<Point3D, Point3D>> _invalid_points = new List<Tuple<Point3D, Point3D>>();
        /// <summary>
        /// Defines the horizontal plane, with a Z normal, that screen points are projected onto.
        /// </summary>
        protected Point3D _model_middle = new ();

        public BaseMultiPlaneAction(Render.ViewportLayoutActionList action_list) : base(action_list)
        {
        }

        /// <summary>
        /// Nulling the lists makes the getters return null; the drawers treat null output as
        /// nothing to show.
        /// </summary>
        protected override void _on_disabled()
        {
            _output_points = null;
            _invalid_points = null;
        }

        /// <summary>
        /// The list is stored by reference. The drawers detect a change only by comparing
        /// references, so passing a new list triggers a rebuild and mutating the current one does
        /// not.
        /// </summary>
        public void set_output_points(List<Tuple<Point3D, Point3D>> new_points)
        {
            _output_points = new_points;
        }

        public List<Tuple<Point3D, Point3D>> get_output_points()
        {
            return _output_points;
        }

        public void set_invalid_points(List<Tuple<Point3D, Point3D>> new_points)
        {
            _invalid_points = new_points;
        }

        public List<Tuple<Point3D, Point3D>> get_invalid_points()
        {
            return _invalid_points;
        }

        public void set_model_middle(Point3D model_middle)
        {
            _model_middle = model_middle;
        }
        public Point3D get_model_middle()
        {
            return _model_middle;
        }
    }

    // renders a preview of the plane cut lines that would be created by the current set of points
    public class PreviewMultiPlaneAction : BaseMultiPlaneAction
    {
        public PreviewMultiPlaneAction(Render.ViewportLayoutActionList action_list) : base(action_list)
        {
        }

        protected override void _on_disabled()
        {
            _input_points = null;
            _output_points = null;
            _invalid_points = null;
        }

        /// <summary>
        /// Stored by reference for the same change detection as the output points.
        /// </summary>
        public void set_input_points(List<Point> new_points)
        {
            _input_points = new_points;
        }

        public List<Point> get_input_points()
        {
            return _input_points;
        }

        private List<Point> _input_points = new List<Point>();
    }

    public class PreviewMultiPlaneLine : Render.IViewportLayoutOverlayDrawer
    {
        /// <summary>
        /// References to the lists seen on the last rebuild, compared by identity on each draw.
        /// </summary>
        List<Point> input_points;
        List<Tuple<Point3D, Point3D>> output_points;
        List<Tuple<Point3D, Point3D>> invalid_points;

        /// <summary>
        /// The entities this drawer added to the viewport, kept so they can be removed on the next
        /// change.
        /// </summary>
        List<LinearPath> path_entities = new List<LinearPath>();

        public void draw(Render.BaseViewportLayout viewport_layout, devDept.Eyeshot.Environment.DrawSceneParams my_params)
        {
            PreviewMultiPlaneAction action = viewport_layout.ActionList.get<PreviewMultiPlaneAction>();

            if (action == null)
            {
                return;
            }

            // A rebuild starts only when both the input and the output references differ from the
            // cached ones; replacing just one of them keeps the current paths.
            if(input_points != action.get_input_points() && output_points != action.get_output_points())
            {
                input_points = action.get_input_points();
                output_points = action.get_output_points();
                invalid_points = action.get_invalid_points();

                // The old entities must leave the viewport before the tracking list is cleared, or
                // they would stay in the scene with nothing left to remove them.
                CollectionUtil.RemoveRange(viewport_layout.Entities, path_entities);
                path_entities.Clear();

                // With no output lines the old paths are only removed, and the invalidate makes
                // them disappear.
                if (output_points == null || output_points.Count < 1)
                {
                    viewport_layout.Invalidate();
                    return;
                }
            }

            if (output_points == null || output_points.Count < 1)
            {
                return;
            }

            // Paths are built once per change; later frames find path_entities non-empty and skip
            // this block.
            if(!path_entities.Any())
            {
                List<LinearPath> temp_paths = new List<LinearPath>();

                if (input_points != null)
                {
                    List<Point3D> world_points = new List<Point3D>();
                    for (int i = 0; i < input_points.Count; i++)
                    {
                        // Each pixel position is projected onto the horizontal plane through the
                        // model middle, and the resulting world point becomes a vertex of the
                        // outline.
                        viewport_layout.ScreenToPlane(new Point(input_points[i].X, input_points[i].Y), new PlaneEquation(action.get_model_middle(), Vector3D.AxisZ), out var new_point);
                        world_points.Add(new_point);
                    }
                    var linear_path = new LinearPath(world_points);
                    linear_path.LineWeight = 2f;
                    // byEntity makes the colour and weight set here apply instead of the layer's.
                    linear_path.ColorMethod = colorMethodType.byEntity;
                    linear_path.LineWeightMethod = colorMethodType.byEntity;
                    linear_path.Color = ColourManagement.ConvertColour(Colors.Fuchsia);
                    temp_paths.Add(linear_path);

                    viewport_layout.Entities.Add(linear_path);
                }

                // When the list is null, i < null evaluates to false, so the loop is skipped.
                for (int i = 0; i < output_points?.Count; i++)
                {
                    LinearPath path = get_linear_path_from_line(viewport_layout, output_points[i], action.get_model_middle());
                    path.Color = ColourManagement.ConvertColour(Colors.CadetBlue);
                    temp_paths.Add(path);

                    viewport_layout.Entities.Add(path);
                }

                for (int i = 0; i < invalid_points?.Count; i++)
                {
                    LinearPath path = get_linear_path_from_line(viewport_layout, invalid_points[i], action.get_model_middle());
                    path.Color = ColourManagement.ConvertColour(Colors.Red);
                    temp_paths.Add(path);

                    viewport_layout.Entities.Add(path);
                }

                // The new entities replace the tracked set, so they are the ones removed on the
                // next change.
                path_entities = temp_paths;

                viewport_layout.Invalidate();
            }

        }

        /// <summary>
        /// Endpoint X and Y are truncated to whole pixels (12.7 becomes 12) and Z is ignored; each
        /// end is then projected onto the plane through model_middle.
        /// </summary>
        private LinearPath get_linear_path_from_line(Render.BaseViewportLayout viewport_layout, Tuple<Point3D, Point3D> line, Point3D model_middle)
        {
            var point_1 = new Point((int)line.Item1.X, (int)line.Item1.Y);
            viewport_layout.ScreenToPlane(point_1, new PlaneEquation(model_middle, Vector3D.AxisZ), out var world_point_1);

            var point_2 = new Point((int)line.Item2.X, (int)line.Item2.Y);
            viewport_layout.ScreenToPlane(point_2, new PlaneEquation(model_middle, Vector3D.AxisZ), out var world_point_2);

            return MultiSectionPlaneNodeViewModel.GetMultiLineLinearPathFromPoints(world_point_1, world_point_2);
        }
    }

    /// <summary>
    /// Same holder as PreviewMultiPlaneAction, but the input polyline is kept as world points.
    /// </summary>
    public class PreviewWorldMultiPlaneAction : BaseMultiPlaneAction
    {
        public PreviewWorldMultiPlaneAction(Render.ViewportLayoutActionList action_list) : base(action_list)
        {
        }

        protected override void _on_disabled()
        {
            _input_points = null;
            _output_points = null;
            _invalid_points = null;
        }

        public void set_input_points(List<Point3D> new_points)
        {
            _input_points = new_points;
        }

        public List<Point3D> get_input_points()
        {
            return _input_points;
        }

        private List<Point3D> _input_points = new List<Point3D>();
    }

    public class PreviewWorldMultiPlaneLine : Render.IViewportLayoutOverlayDrawer
    {
        List<Point3D> input_points;
        List<Tuple<Point3D, Point3D>> output_points;
        List<Tuple<Point3D, Point3D>> invalid_points;

        List<LinearPath> path_entities = new List<LinearPath>();

        public void draw(Render.BaseViewportLayout viewport_layout, devDept.Eyeshot.Environment.DrawSceneParams my_params)
        {
            PreviewWorldMultiPlaneAction action = viewport_layout.ActionList.get<PreviewWorldMultiPlaneAction>();

            if (action == null)
            {
                return;
            }

            // The same rule as the screen version: both references must change to trigger a
            // rebuild.
            if (input_points != action.get_input_points() && output_points != action.get_output_points())
            {
                input_points = action.get_input_points();
                output_points = action.get_output_points();
                invalid_points = action.get_invalid_points();

                // get rid of the path entities from the previous calculation
                CollectionUtil.RemoveRange(viewport_layout.Entities, path_entities);
                path_entities.Clear();

                if (output_points == null || output_points.Count < 1)
                {
                    viewport_layout.Invalidate();
                    return;
                }
            }

            if (output_points == null || output_points.Count < 1)
            {
                return;
            }

            if (!path_entities.Any())
            {
                List<LinearPath> temp_paths = new List<LinearPath>();

                if (input_points != null)
                {
                    // Input points are already world coordinates, so they are used as vertices
                    // without projection.
                    var linear_path = new LinearPath(input_points);
                    linear_path.LineWeight = 2f;
                    linear_path.ColorMethod = colorMethodType.byEntity;
                    linear_path.LineWeightMethod = colorMethodType.byEntity;
                    linear_path.Color = ColourManagement.ConvertColour(Colors.Fuchsia);

                    temp_paths.Add(linear_path);
                    viewport_layout.Entities.Add(linear_path);
                }

                for (int i = 0; i < output_points?.Count; i++)
                {
                    // Output endpoints are passed straight through as world points, unlike the
                    // screen version, which projects them first.
                    var path = MultiSectionPlaneNodeViewModel.GetMultiLineLinearPathFromPoints(output_points[i].Item1, output_points[i].Item2);
                    path.Color = ColourManagement.ConvertColour(Colors.CadetBlue);

                    temp_paths.Add(path);
                    viewport_layout.Entities.Add(path);
                }

                for (int i = 0; i < invalid_points?.Count; i++)
                {
                    var path = MultiSectionPlaneNodeViewModel.GetMultiLineLinearPathFromPoints(invalid_points[i].Item1, invalid_points[i].Item2);
                    path.Color = ColourManagement.ConvertColour(Colors.Red);

                    temp_paths.Add(path);
                    viewport_layout.Entities.Add(path);
                }

                path_entities = temp_paths;

                viewport_layout.Invalidate();
            }
        }
    }
}
