/*
 * A WinForms 3D model control built on the Eyeshot Model arranges its viewports from a grid
 * layout, turns raw mouse events into a single InputEvent stream, and keeps custom toolbar buttons
 * in step with the current action mode. Adding the first viewport runs one-time setup: unlocking,
 * default layer, display settings, materials and lights. Each added viewport gets display-scaled
 * label fonts, and then the layout is recomputed. Drawing sorts entities for transparency when it
 * can, keeps a running average of draw time that reports slow frames, and draws overlays in the
 * order they were registered. Selection goes to a Selection object, which can reach the base Model
 * versions through public wrappers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using devDept.Eyeshot;
using ToolBarButton = devDept.Eyeshot.ToolBarButton;
using devDept.Eyeshot.Entities;
using static devDept.Eyeshot.Environment;
using devDept.Geometry;
using devDept.Graphics;
using Point = System.Drawing.Point;
using Color = System.Drawing.Color;
using Font = System.Drawing.Font;
using MouseButtons = System.Windows.Forms.MouseButtons;


namespace Render
{
    /// <summary>
    /// Works in control client coordinates throughout: viewport rectangles, the stored mouse
    /// position and the hit tests all use the control's ClientSize space.
    /// </summary>
    public class BaseViewportLayout : Model
    {
        public delegate void BaseViewportLayoutActionModeChangedEventHandler(BaseViewportLayout layout);
        public delegate void ViewportMouseEnteredEventHandler(object sender, int viewport_index);
        public delegate void LayoutInputEvent(object sender, MouseEventArgs args);
        public delegate void AnimationTimerEvent(object sender, int currentFrame);
        public delegate void PostProcessSortEntitiesEvent(IList<Entity> entities);

        public event BaseViewportLayoutActionModeChangedEventHandler ActionModeChanged;
        public event LayoutInputEvent InputEvent;
        public event ViewportMouseEnteredEventHandler ViewportMouseEntered;
        public event AnimationTimerEvent AnimationTimerTick;
        /// <summary>
        /// The handler gets the same list object that is then passed on to base.DrawViewport, so
        /// any reordering it does in place is what gets drawn.
        /// </summary>
        public event PostProcessSortEntitiesEvent PostProcessSortEntities;

        public const string EyeShotActivationSerialNumber = "YOUR-EYESHOT-SERIAL-NUMBER";

        public const int DEFAULT_MARGIN_SIZE = 25;
        /// <summary>
        /// Default margin for ZoomFitOnAllViewports, and so for the ZoomFit override.
        /// </summary>
        public const int StandardZoomFitMargin = 5;
        /// <summary>
        /// Static, so it is shared by every instance. It is used whenever no layout has been set,
        /// and because _layout stays null in that case, its Changed event is never subscribed here.
        /// </summary>
        public static readonly GridLayout DefaultLayout = GridLayout.One();

        /// <summary>
        /// Each access looks up the drawer by type in OverlayDrawerList, which returns the
        /// instances added in the constructor.
        /// </summary>
        public CursorLabel CursorLabel => OverlayDrawerList.get_overlay_drawer<CursorLabel>();
        public ScreenOverlayDrawer ScreenOverlayDrawer => OverlayDrawerList.get_overlay_drawer<ScreenOverlayDrawer>();
        public TextOverlayDrawer TextOverlayDrawer => OverlayDrawerList.get_overlay_drawer<TextOverlayDrawer>();

        public readonly ViewportLayoutActionList ActionList;

        public readonly CustomObjectManipulator CustomObjectManipulator = new CustomObjectManipulator();

        public readonly OverlayDrawerList OverlayDrawerList;

        /// <summary>
        /// Updated by the first MouseMove handler registered in the constructor, and read by
        /// get_viewport_with_mouse.
        /// </summary>
        public Point local_mouse_position { get; private set; } = new Point();

        private GridLayout _layout;
        public GridLayout Layout
        {
            get => _layout ?? DefaultLayout;
            set
            {
                // Assigning the layout that is already set does nothing, not even a recompute.
                if (_layout == value)
                    return;

                // The old layout is unsubscribed first so that its later changes no longer move
                // this control's viewports.
                if (_layout != null)
                {
                    _layout.Changed -= _on_layout_changed;
                }

                _layout = value;
                if (_layout != null)
                {
                    _layout.Changed += _on_layout_changed;
                }
                // Recomputes even when the value is null; the getter then falls back to
                // DefaultLayout.
                _on_layout_changed(this, EventArgs.Empty);
            }
        }

        private void _on_layout_changed(object sender, EventArgs e)
        {
            UpdateViewportsSizeAndLocation();
        }

        /// <summary>
        /// Stays -1 until a mouse move lands inside a viewport. _on_unhandled_input_event sets it
        /// only on a hit, so moving outside every viewport leaves the last index in place.
        /// </summary>
        private int _mouse_viewport_index =-1;
        public int mouse_viewport_index
        {
            get => _mouse_viewport_index;
            private set
            {
                // ViewportMouseEntered fires only when the index actually changes, not on every
                // move inside the same viewport.
                if (value == _mouse_viewport_index)
                    return;
                _mouse_viewport_index = value;
                ViewportMouseEntered?.Invoke(this, _mouse_viewport_index);
            }
        }

        /// <summary>
        /// Hides Model.ActionMode with 'new', so ActionModeChanged and the toolbar sync run only
        /// when the mode is set through a BaseViewportLayout reference; setting it through a Model
        /// reference skips them.
        /// </summary>
        public new actionType ActionMode {
            get => base.ActionMode;
            set
            {
                if (value == base.ActionMode)
                    return;

                base.ActionMode = value;
                ActionModeChanged?.Invoke(this);
            }
        }

        public bool ExplicitViewportPrintFlag { get; set; } = false;

        public string DefaultLayerName => _default_layer.GetKey();

        public readonly Selection Selection = new Selection();
        public BaseViewportLayout() : base()
        {
            // Handlers on one event run in the order they were added, so this one stores the
            // position before the next handler reads it through get_viewport_with_mouse.
            MouseMove += (sender, args) =>
            {
                local_mouse_position = args.Location;
            };

            MouseMove += (sender, args) =>
            {
                // With a button held, the move is left to dragging and the manipulator is not
                // redrawn.
                if(args.Button != MouseButtons.None) {
                    return;
                }
                this.CustomObjectManipulator.Draw(this, this.get_viewport_with_mouse());
            };


            // use to update the pushed state of custom buttons
            ActionModeChanged += _sync_pressed_button_on_all_viewports;
            // Called straight after subscribing, so the delegate is not null; it pushes the button
            // state for the initial mode.
            ActionModeChanged(this);

            OverlayDrawerList = new OverlayDrawerList();
            OverlayDrawerList.add<CursorLabel>();
            OverlayDrawerList.add<ScreenOverlayDrawer>();
            OverlayDrawerList.add<TextOverlayDrawer>();

            // We are simply adding an event to the standard mouse down event on eyeshot
            MouseDown += (sender, args) =>
            {
                // Down and up are told apart only by the pressed flag on MouseButtonEventArgs;
                // moves use the separate MouseMoveEventArgs type.
                InputEvent?.Invoke(sender, new MouseButtonEventArgs(args, true));
            };

            MouseUp += (sender, args) =>
            {
                InputEvent?.Invoke(sender, new MouseButtonEventArgs(args, false));
            };

            MouseMove += (sender, args) =>
            {
                InputEvent?.Invoke(sender, new MouseMoveEventArgs(args));
            };

            // Added here, so it runs before any InputEvent handler attached later by users of this
            // control.
            InputEvent += _on_unhandled_input_event;
            ActionList = new ViewportLayoutActionList(this);
            PredefinedTextures = new SystemDefeinedTextures(this);
        }

        /// <summary>
        /// Given a initial coordinate of the mouse
        /// check whether if mouse is over the toolbar drawn on the viewport
        /// Note: Only works for one viewpot at the moment
        /// This function relies on the toolbar being enabled
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public bool IsMouseOverToolBar(Point p)
        {
            var isMouseOverToolbar = false;
            if (ActiveViewport.ToolBar.Visible)
            {
                // The incoming point is shifted by the active viewport's location before the
                // toolbar bounds test, unlike IsMouseOverViewCubeIcon, which tests the point
                // unchanged.
                var loc = this.Viewports[ActiveViewportIndex].Location;
                var point = new Point2D(p.X, p.Y) + new Point2D(loc.X, loc.Y);
                var rect = ActiveViewport.ToolBar.GetBounds(Viewports[ActiveViewportIndex]);
                isMouseOverToolbar = Utility.IsPointInsideOrOntoBBox2D(point, new Point2D(rect.Left, rect.Top),
                    new Point2D(rect.Right, rect.Bottom));
            }

            return isMouseOverToolbar;
        }

        public bool IsMouseOverViewCubeIcon(Point p)
        {
            var is_mouse_over_view_cube_icon = false;
            if (this.ActiveViewport.ViewCubeIcon.Visible)
            {
                var point = new Point2D(p.X, p.Y);
                var rect = ActiveViewport.ViewCubeIcon.GetBounds(ActiveViewport);
                is_mouse_over_view_cube_icon = Utility.IsPointInsideOrOntoBBox2D(point, new Point2D(rect.Left, rect.Top),
                    new Point2D(rect.Right, rect.Bottom));
            }

            return is_mouse_over_view_cube_icon;
        }

        /// <summary>
        /// The viewport is themed, added, laid out and hooked to toolbar clicks by _add_viewport
        /// before it is returned.
        /// </summary>
        public Viewport3D add_viewport3d()
        {
            var viewport = new Viewport3D();
            _add_viewport(viewport);
            return viewport;
        }

        /// <summary>
        /// The layout gives fractions of the client area for cell i. Example: ClientSize 800x600,
        /// rect (0.5, 0, 0.5, 1), gap 2 gives location (402, 2) and size (396, 596), so each side
        /// is inset by the gap.
        /// </summary>
        public override void UpdateViewportsSizeAndLocation()
        {
            var layout = Layout;
            for (var i = 0; i < Viewports.Count; i++)
            {
                var (x, y, w, h) = layout.get_rect(i);

                var viewport = Viewports[i];
                viewport.Location = new Point((int)(ClientSize.Width * x + ViewportsGap),
                    (int)(ClientSize.Height * y + ViewportsGap));

                viewport.Size = new Size((int)(ClientSize.Width * w - (ViewportsGap * 2)),
                    (int)(ClientSize.Height * h - (ViewportsGap * 2)));
            }

            Invalidate();
        }

        /// <summary>
        /// Both edges count as inside. A viewport at (402, 2) sized (396, 596) accepts X from 402
        /// to 798 and Y from 2 to 598. Indexes out of range give false instead of throwing.
        /// </summary>
        public bool inside_viewport(Point point, int port)
        {
            if (port < 0)
                return false;

            if (port >= Viewports.Count)
                return false;

            if (point.X <= (Viewports[port].Size.Width + Viewports[port].Location.X) &&
                point.Y <= (Viewports[port].Size.Height + Viewports[port].Location.Y) &&
                point.X >= (Viewports[port].Location.X) && point.Y >= Viewports[port].Location.Y)
                return true;

            return false;
        }

        /// <summary>
        /// Returns the first viewport, by index, that contains the last stored mouse position, or
        /// -1 when none does.
        /// </summary>
        public int get_viewport_with_mouse()
        {
            for (var i = 0; i < Viewports.Count; i++)
            {
                if (inside_viewport(local_mouse_position, i))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Does nothing before the window handle exists.
        /// </summary>
        public void ZoomFitViewports(int margin, params int[] indices)
        {
            if (Viewports == null)
                return;

            if (!IsHandleCreated)
                return;

            // ToArray resolves every index once, up front, before any zooming.
            var vps = indices.Select(i => Viewports[i]).ToArray();
            // Two full passes over the chosen viewports; viewports that are 1 pixel wide or less
            // are skipped in both.
            for (var i = 0; i < 2; i++)
                foreach (var vp in vps)
                    if (vp.Size.Width > 1)
                        vp.ZoomFit(margin);
        }

        /// <summary>
        /// Covers every viewport index, 0 to Count-1.
        /// </summary>
        public void ZoomFitOnAllViewports(int margin = StandardZoomFitMargin)
        {
            var indices = Enumerable.Range(0, Viewports.Count).ToArray();

            ZoomFitViewports(margin, indices);
        }

        public void draw_image(int x, int y, Bitmap image) { DrawImage(x, y, image); }

        public void draw_text(int x, int y, string text, Font font, Color color, ContentAlignment alignment) {
            DrawText(x, y, text, font, color, alignment);
        }

        public void draw_text(int x, int y, string text, Font font, Color text_color, Color fill_color,
            ContentAlignment alignment, RotateFlipType flip_type)
        {
            DrawText(x, y, text, font, text_color, fill_color, alignment, flip_type);
        }

        /// <summary>
        /// Overlays draw in the order they were added in the constructor: CursorLabel, then
        /// ScreenOverlayDrawer, then TextOverlayDrawer.
        /// </summary>
        protected override void DrawOverlay(DrawSceneParams data)
        {
            OverlayDrawerList.draw_overlays_in_add_order(this, data);
        }

        /// <summary>
        /// Sealed, so subclasses can't change visible-only selection here. It goes to the Selection
        /// object, which can call base_process_visible_selection_visible_only to use Model's own
        /// version.
        /// </summary>
        public sealed override void ProcessSelectionVisibleOnly(Rectangle selectionBox, bool firstOnly, bool invert, SelectionChangedEventArgs eventArgs, bool selectableOnly = true, bool temporarySelection = false)
        {
            Selection.process_visible_selection(this, selectionBox, firstOnly, invert, eventArgs, selectableOnly, temporarySelection);

        }

        /// <summary>
        /// Back-buffer picking also goes to Selection; base_get_visible_entities_from_back_buffer
        /// exposes the Model version to it.
        /// </summary>
        protected sealed override int[] GetVisibleEntitiesFromBackBuffer(Viewport viewport, byte[] rgbValues, int stride, int bpp,
            Rectangle selectionBox, bool firstOnly) {
            return Selection.get_entities_from_back_buffer(this, viewport, rgbValues,
                stride, bpp, selectionBox, firstOnly);
        }

        /// <summary>
        /// Set by a tool that handles mouse drags in the layout itself (the section tool drags out a
        /// section line), so that the viewport's own drag handling (rotate, pan, zoom) is not wanted.
        /// The mouse events are still raised.
        /// </summary>
        public bool DisableEyeshotMouseDragHandler { get; set; } = false;
        /// <summary>
        /// When true, DrawViewport skips the transparency sort, as useSimpleTransparency does.
        /// </summary>
        public bool simple_drawing_enabled {get; set;} = false;

        public bool ShowEdgesDuringManipulation {get;set;} = false;

        protected override void DrawViewport(DrawSceneParams myParams)
        {
            // Times the whole draw, sorting included, for the running average used by
            // IsFrameRateSlow.
            var timer = System.Diagnostics.Stopwatch.StartNew();

            if (!simple_drawing_enabled && !useSimpleTransparency)
            {
                // sort entities transparency
                // Only bother sorting with transparency if all entity materials are defined
                bool areAllEntitiesCompiled = true;
                // Entities with a null or empty material name never block the sort; only a named
                // material missing from Materials does.
                foreach (Entity entity in myParams.Entities)
                {
                    if (!string.IsNullOrEmpty(entity.MaterialName) && !Materials.Contains(entity.MaterialName))
                    {
                        areAllEntitiesCompiled = false;
                        break;
                    }
                }

                if (areAllEntitiesCompiled)
                {
                    // The sorted sequence replaces myParams.Entities, so base.DrawViewport and the
                    // PostProcessSortEntities handler both see the new order.
                    myParams.Entities = SortEntitiesForTransparency(myParams.Viewport, myParams.Entities);
                    if (PostProcessSortEntities != null)
                        PostProcessSortEntities(myParams.Entities);
                }
            }

            base.DrawViewport(myParams);

            timer.Stop();
            // Running average weighted over 30 frames: remove a thirtieth of the average, then add
            // a thirtieth of this frame. Example: an average of 150 and a 60 ms frame give 150 - 5
            // + 2 = 147. Both steps use long integer division.
            _averageDrawTime -= (_averageDrawTime / numFramesToTrack);
            _averageDrawTime += timer.ElapsedMilliseconds / numFramesToTrack;
        }

        public bool useSimpleTransparency = false;

        // Number of frames we are present to tune the frame rate adjustment
        const int numFramesToTrack = 30;
        long _averageDrawTime;

        // These are constants that we may want to change if we want to tune the impact of efficient mode
        const int _slowFrameDrawTimeCutoff = 140;

        /// <summary>
        /// True when the running average is above 140 ms.
        /// </summary>
        public bool IsFrameRateSlow()
        {
            return _averageDrawTime > _slowFrameDrawTimeCutoff;
        }

        /// <summary>
        /// Setup order matters: theme, add, one-time _init on the first viewport, font scaling,
        /// then layout. The layout pass sizes every viewport, including the new one, from its index
        /// in Viewports.
        /// </summary>
        void _add_viewport(BaseViewport viewport)
        {
            LORRAVIA.ThemeControl3D.ThemeViewport(viewport);

            Viewports.Add(viewport);
            // Only the first added viewport triggers _init, so unlocking, default layer, line type
            // and display settings run once per control.
            if (Viewports.Count == 1)
                _init();

            _init_font(viewport);

            UpdateViewportsSizeAndLocation();

            // Every viewport's toolbar clicks go to the same handler, which changes the shared
            // ActionMode.
            viewport.ToolBarButtonPressed += _on_tool_bar_button_pressed;
        }

        void _on_unhandled_input_event(object sender, EventArgs e)
        {
            // Only move events update mouse_viewport_index; button events are ignored here.
            var me_args = e as MouseMoveEventArgs;
            if (me_args != null)
            {
                for (var i = 0; i < Viewports.Count; i++)
                {
                    if ((Viewports[i] as BaseViewport).get_rect().Contains(me_args.Location))
                    {
                        mouse_viewport_index = i;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Walks every viewport's toolbar, so all toolbars show the same pushed state. Buttons that
        /// aren't RFCToolBarButton are left untouched.
        /// </summary>
        void _sync_pressed_button_on_all_viewports(BaseViewportLayout _)
        {
            foreach (Viewport obj in Viewports)
            {
                foreach (var btn in obj.ToolBar.Buttons)
                {
                    var btnCustom = btn as RFCToolBarButton;
                    if (btnCustom == null)
                        continue;
                    var state = false;
                    // Modes not listed here, such as None, leave state false, so every custom
                    // button shows as released.
                    switch (ActionMode)
                    {
                        case actionType.Pan:
                            state = (btnCustom.kind == ButtonType.Pan);
                            break;
                        case actionType.Rotate:
                            state = (btnCustom.kind == ButtonType.Rotate);
                            break;
                        case actionType.Zoom:
                            state = (btnCustom.kind == ButtonType.Zoom);
                            break;
                        case actionType.ZoomWindow:
                            state = (btnCustom.kind == ButtonType.ZoomWindow);
                            break;
                        case actionType.MagnifyingGlass:
                            state = (btnCustom.kind == ButtonType.MagnifyingGlass);
                            break;
                    }

                    btnCustom.Pushed = state;
                }
            }
        }

        /// <summary>
        /// Each case toggles: pressing the button for the current mode returns to None, and any
        /// other listed button switches to its mode. Unlisted button types always reset to None.
        /// Every assignment goes through the ActionMode property, so ActionModeChanged fires and
        /// the buttons resync.
        /// </summary>
        void _on_tool_bar_button_pressed(ToolBarButton button, ButtonType button_type)
        {
            switch (button_type)
            {
                case ButtonType.Pan:
                    ActionMode = (ActionMode == actionType.Pan ? actionType.None : actionType.Pan);
                    break;
                case ButtonType.Rotate:
                    ActionMode = (ActionMode == actionType.Rotate ? actionType.None : actionType.Rotate);
                    break;
                case ButtonType.Zoom:
                    ActionMode = (ActionMode == actionType.Zoom ? actionType.None : actionType.Zoom);
                    break;
                case ButtonType.ZoomWindow:
                    ActionMode = (ActionMode == actionType.ZoomWindow ? actionType.None : actionType.ZoomWindow);
                    break;
                case ButtonType.MagnifyingGlass:
                    ActionMode = (ActionMode == actionType.MagnifyingGlass ? actionType.None : actionType.MagnifyingGlass);
                    break;
                default:
                    ActionMode = actionType.None;
                    break;
            }
        }

        /// <summary>
        /// Assigned only in _init, when the first viewport is added; DefaultLayerName reads it.
        /// </summary>
        Layer _default_layer;

        /// <summary>
        /// Fits every viewport with the standard margin rather than only the active one.
        /// </summary>
        public override void ZoomFit()
        {
            ZoomFitOnAllViewports();
        }

        void _init()
        {
            Unlock(EyeShotActivationSerialNumber);

            // Takes the first entry of Layers, or null if there is none.
            _default_layer = Layers.FirstOrDefault();

            // Registers a line type under a fixed name with an empty pattern array.
            LineTypes.Add("DefaultLineTypeName", new float[0]);

            // BeginInit and EndInit bracket the block of control and display properties set
            // between them.
            BeginInit();

            Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Cursor = Cursors.Cross;
            Dock = DockStyle.Fill;
            Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            Rendered = new DisplayModeSettingsRendered(true, edgeColorMethodType.SingleColor, Color.Black, 1f, 2f, silhouettesDrawingType.LastFrame,
                false, shadowType.None, null, false, false, 0f, realisticShadowQualityType.Low);
            Name = "default_viewport_layout";
            SelectionColor = Color.Green;
            // This gap is used by UpdateViewportsSizeAndLocation on every side of each viewport.
            ViewportsGap = 2;

            EndInit();

            _init_layout_font();
            _set_default_materials_and_lights();
            _set_accurate_transparency();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            try
            {
                // A NullReferenceException from the base mouse-move processing stops that
                // processing for this move and is not passed on.
                base.OnMouseMove(e);
            }
            catch (System.NullReferenceException)
            {
            }
        }

        bool _have_ui_label_fonts_been_scaled = false;

        void _init_layout_font()
        {
            if (System.Windows.Application.Current?.MainWindow == null)
                return;

            if (_have_ui_label_fonts_been_scaled)
                return; // we want to keep the scaling as is in case resolution changes late in execution.

            _have_ui_label_fonts_been_scaled = true;
        }

        /// <summary>
        /// Called for every added viewport. When there is no WPF main window, the scaling helper
        /// returns the same size, so the labels get equal-sized new Font objects.
        /// </summary>
        void _init_font(Viewport viewport)
        {
            System.Windows.Window window = System.Windows.Application.Current?.MainWindow;

            Font fontIn = viewport.CoordinateSystemIcon.LabelFont;
            Font fontOut = getFontForWindowsResolutionScaling(window, fontIn);
            viewport.CoordinateSystemIcon.LabelFont = fontOut;

            Font fontIn2 = viewport.OriginSymbol.LabelFont;
            Font fontOut2 = getFontForWindowsResolutionScaling(window, fontIn2);
            viewport.OriginSymbol.LabelFont = fontOut2;

            // Rebuilds the viewport's UI elements so the new label fonts take effect.
            CompileUserInterfaceElements(viewport);
        }

        /// <summary>
        /// Virtual, so subclasses can supply other defaults. Exceptions from setting
        /// DefaultMaterial are swallowed and the light setup still runs.
        /// </summary>
        protected virtual void _set_default_materials_and_lights()
        {

            try
            {
                DefaultMaterial.Ambient = Color.FromArgb(255, 64, 64, 64);
                DefaultMaterial.Diffuse = Color.FromArgb(255, 128, 128, 128);
                DefaultMaterial.Specular = Color.FromArgb(255, 128, 128, 128);
                DefaultMaterial.Shininess = 1;
            }
            catch (Exception) { }

            // Only Light1 keeps a grey specular term; Lights 2 to 8 get black, which gives them no
            // specular highlight.
            Light1.Specular = Color.FromArgb(255, 128, 128, 128);

            Light2.Specular = Color.FromArgb(255, 0, 0, 0);
            Light3.Specular = Color.FromArgb(255, 0, 0, 0);
            Light4.Specular = Color.FromArgb(255, 0, 0, 0);
            Light5.Specular = Color.FromArgb(255, 0, 0, 0);
            Light6.Specular = Color.FromArgb(255, 0, 0, 0);
            Light7.Specular = Color.FromArgb(255, 0, 0, 0);
            Light8.Specular = Color.FromArgb(255, 0, 0, 0);
        }

        protected void _set_accurate_transparency()
        {
            AccurateTransparency = false;
        }

        // Gives access to the base implementation of Model.GetVisibleEntitiesFromBackBuffer, which is protected
        public int[] base_get_visible_entities_from_back_buffer(Viewport viewport, byte[] rgbValues, int stride, int bpp,
            Rectangle selectionBox, bool firstOnly)
        {
            return base.GetVisibleEntitiesFromBackBuffer(viewport, rgbValues, stride, bpp, selectionBox, firstOnly);
        }

        // Gives access to the base implementation of Model.ProcessSelectionVisibleOnly, which is overridden here
        public void base_process_visible_selection_visible_only(Rectangle selectionBox, bool firstOnly, bool invert, SelectionChangedEventArgs eventArgs, bool selectableOnly = true, bool temporarySelection = false)
        {
            base.ProcessSelectionVisibleOnly(selectionBox, firstOnly, invert, eventArgs, selectableOnly, temporarySelection);
        }

        // We need this because Model.Moving is protected
        public bool Moving { get { return base.Moving; } }

        /// <summary>
        /// Return a Font scaled appropriately for Windows resolution scaling
        /// </summary>
        /// <param name="window">window to use for device context</param>
        /// <param name="fontIn">input font</param>
        /// <returns>new Font with scaled size</returns>

        public static Font getFontForWindowsResolutionScaling(System.Windows.Window window, Font fontIn)
        {
            float szOut;
            double sx, sy;

            if (getWindowsResolutionScaling(window, out sx, out sy) && 0 < sy)
            {
                float syFlt = Convert.ToSingle(sy);
                szOut = fontIn.Size / syFlt;
            }
            else
            {
                szOut = fontIn.Size;
            }
            return new Font(fontIn.FontFamily, szOut, fontIn.Style, fontIn.Unit, fontIn.GdiCharSet, fontIn.GdiVerticalFont);
        }

        /// <summary>
        /// Retrieve the windows resolution scaling ratio
        /// </summary>
        /// <param name="window">window to use for device context</param>
        /// <param name="scaleX">pass back the x scaling</param>
        /// <param name="scaleY">pass back the y scaling</param>
        /// <returns>true if successful</returns>

        public static bool getWindowsResolutionScaling(System.Windows.Window window, out double scaleX, out double scaleY)
        {
            bool isSuccess = true;
            scaleX = 1.0d;
            scaleY = 1.0d;
            try
            {
                if (null == window)
                {
                    isSuccess = false;
                }
                else
                {
                    var source = System.Windows.PresentationSource.FromVisual(window);
                    if (null == source)
                    {
                        isSuccess = false;
                    }
                    else
                    {
                        System.Windows.Media.Matrix m = source.CompositionTarget.TransformToDevice;
                        scaleX = m.M11;
                        scaleY = m.M22;
                    }
                }
            }
            catch
            {
                isSuccess = false;
                scaleX = 1.0d;
                scaleY = 1.0d;
            }
            return isSuccess;
        }

        /// <summary>
        /// Imitate getFontForWindowsResolutionScaling() for LineWeights
        /// </summary>
        /// <param name="window">window to use for device context</param>
        /// <param name="lineWeight">input line weight</param>
        /// <returns>new line weight scaled for windows resolution scaling</returns>

        public static float getLineWeightForWindowsResolutionScaling(System.Windows.Window window, float lineWeight)
        {
            float lineWeightOut;
            double dx, dy;

            if (getWindowsResolutionScaling(window, out dx, out dy) && 0 < dy)
            {
                lineWeightOut = lineWeight * (float)dy;
            }
            else
            {
                lineWeightOut = lineWeight;
            }

            return lineWeightOut;
        }
        public SystemDefeinedTextures PredefinedTextures { get; private set; }

        /// <summary>
        /// The base tick is queued to the UI thread with BeginInvoke, not run here. The frame
        /// number passed to AnimationTimerTick is read when this method runs, not when the queued
        /// base call executes.
        /// </summary>
        protected override void OnAnimationTimerTick(object stateInfo)
        {
            BeginInvoke(new Action(() => base.OnAnimationTimerTick(stateInfo)));
            var handler = AnimationTimerTick;
            if (handler != null)
                BeginInvoke(handler, this, AnimationFrameNumber);
        }
    }

    /// <summary>
    /// A separate type lets _on_unhandled_input_event and InputEvent subscribers tell moves from
    /// button events by type. Button, clicks, position and delta are copied from the original.
    /// </summary>
    public class MouseMoveEventArgs : MouseEventArgs
    {
        public MouseMoveEventArgs(MouseEventArgs args) : base(args.Button, args.Clicks, args.X, args.Y, args.Delta) { }
    }

    /// <summary>
    /// pressed is true for a MouseDown and false for a MouseUp, as set by the constructor handlers
    /// of BaseViewportLayout.
    /// </summary>
    public class MouseButtonEventArgs : MouseEventArgs
    {
        public bool pressed;

        public MouseButtonEventArgs(MouseEventArgs args,bool pressed_) : base(args.Button, args.Clicks, args.X, args.Y, args.Delta) {
            pressed = pressed_;
        }
    }
}
