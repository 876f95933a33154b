/*
 * Adds a configurable navigation toolbar and a set of default display settings to an Eyeshot
 * viewport. set_toolbar builds a single toolbar from ButtonType flags and then swaps the icons of
 * the custom buttons for the current theme's icons. The custom toggle buttons report clicks
 * through the ToolBarButtonPressed event, so the owner carries out their action. Standardize is a
 * static setup routine that applies the background, toolbar, grid, mouse bindings, overlay icons
 * and starting camera to a viewport in one pass.
 */
using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Graphics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Render
{
    public class BaseViewport : Viewport
    {
        /// <summary>
        /// Raised with the clicked button and its ButtonType, but only by buttons made in
        /// _create_custom_tool_bar_toggle_button (Pan, Rotate, Zoom, ZoomWindow). Home, ZoomFit and
        /// MagnifyingGlass are library buttons that never raise it.
        /// </summary>
        public event ToolBarButtonPressedEventHandler ToolBarButtonPressed;

        #region Private helpers

        ToolBarButton _create_custom_tool_bar_toggle_button(ButtonType button_type, string name)
        {
            RFCToolBarButton button = new(button_type, name, ToolBarButton.styleType.ToggleButton);
            // The handler captures both the button and button_type, so each button reports its own
            // kind no matter how many buttons share the event.
            button.Click += (sender, args) =>
            {
                ToolBarButtonPressed?.Invoke(button, button_type);
            };

            return button;
        }

        /// <summary>
        /// Only RFCToolBarButton instances are re-iconed, so the library Home, ZoomFit and
        /// MagnifyingGlass buttons keep their built-in icons. Any kind not listed falls to default
        /// and is left unchanged.
        /// </summary>
        void _update_tool_bar_button_icon_for_themes()
        {
            foreach (object button in ToolBar.Buttons)
            {
                if (button is not RFCToolBarButton toolbar_button)
                    continue;

                switch (toolbar_button.kind)
                {
                    case ButtonType.Pan:
                        _set_toolbar_button_custom_icons(toolbar_button, "Pan");
                        break;
                    case ButtonType.Rotate:
                        _set_toolbar_button_custom_icons(toolbar_button, "Rotate");
                        break;
                    case ButtonType.Zoom:
                        _set_toolbar_button_custom_icons(toolbar_button, "Zoom");
                        break;
                    case ButtonType.ZoomFit:
                        _set_toolbar_button_custom_icons(toolbar_button, "ZoomFit");
                        break;
                    case ButtonType.ZoomWindow:
                        _set_toolbar_button_custom_icons(toolbar_button, "ZoomWindow");
                        break;
                    default:
                        break;
                }
            }
        }

        void _set_toolbar_button_custom_icons(devDept.Eyeshot.ToolBarButton button, string icon_resource_name)
        {
            System.Drawing.Image _create_icon(string path)
            {
                return new System.Drawing.Icon(
                    System.Windows.Application.GetResourceStream(
                        new Uri("pack://application:,,," + path, UriKind.Absolute)
                    ).Stream
                ).ToBitmap();
            }

            // For example, "Pan" looks up "Pan_Normal_ViewportButton", "Pan_Hover_ViewportButton"
            // and "Pan_Selected_ViewportButton".
            string normal_key = icon_resource_name + "_Normal_ViewportButton";
            string hover_key = icon_resource_name + "_Hover_ViewportButton";
            string selected_key = icon_resource_name + "_Selected_ViewportButton";

            // Each of the three lookups is independent. A key missing from the current theme
            // leaves that image as it was, without raising an error.
            if (LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary.TryGetValue(normal_key, out string normal_path))
                button.Image = _create_icon(normal_path);

            if (LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary.TryGetValue(hover_key, out string hover_path))
                button.HoverImage = _create_icon(hover_path);

            if (LORRAVIA.UserInterface.ThemeControl.CurrentIconDictionary.TryGetValue(selected_key, out string down_path))
                button.DownImage = _create_icon(down_path);
        }

        #endregion

        /// <summary>
        /// Built from the viewport's current Location and Size, so it has to be called again after
        /// the viewport moves or is resized.
        /// </summary>
        public Rectangle get_rect()
        {
            return new Rectangle(Location, Size);
        }

        /// <summary>
        /// Each flag is checked on its own, and the toolbar order is always Home, Pan, Rotate,
        /// Zoom, ZoomFit, ZoomWindow, MagnifyingGlass, whatever order the flags are combined in.
        /// For example, Home | Pan | Zoom gives three buttons in that order.
        /// </summary>
        public void set_toolbar(ButtonType flags)
        {
            // Appending builds a lazy sequence; nothing is materialised until ToArray is called
            // when the toolbar is created.
            IEnumerable<devDept.Eyeshot.ToolBarButton> buttons = Enumerable.Empty<devDept.Eyeshot.ToolBarButton>();
            if (flags.HasFlag(ButtonType.Home))
            {
                devDept.Eyeshot.HomeToolBarButton home = new(
                    "Home",
                    devDept.Eyeshot.ToolBarButton.styleType.PushButton,
                    true,
                    true
                );
                buttons = buttons.Append(home);
            }
            if (flags.HasFlag(ButtonType.Pan))
            {
                devDept.Eyeshot.ToolBarButton pan = _create_custom_tool_bar_toggle_button(ButtonType.Pan, "Pan");
                buttons = buttons.Append(pan);
            }

            if (flags.HasFlag(ButtonType.Rotate))
            {
                devDept.Eyeshot.ToolBarButton rotate = _create_custom_tool_bar_toggle_button(ButtonType.Rotate, "Rotate");
                buttons = buttons.Append(rotate);
            }

            if (flags.HasFlag(ButtonType.Zoom))
            {
                devDept.Eyeshot.ToolBarButton zoom = _create_custom_tool_bar_toggle_button(ButtonType.Zoom, "Zoom");
                buttons = buttons.Append(zoom);
            }

            if (flags.HasFlag(ButtonType.ZoomFit))
            {
                devDept.Eyeshot.ToolBarButton zoom_fit = new devDept.Eyeshot.ZoomFitToolBarButton(
                    "Zoom Fit",
                    devDept.Eyeshot.ToolBarButton.styleType.PushButton,
                    true,
                    true
                );
                buttons = buttons.Append(zoom_fit);
            }

            if (flags.HasFlag(ButtonType.ZoomWindow))
            {
                devDept.Eyeshot.ToolBarButton zoom_window = _create_custom_tool_bar_toggle_button(ButtonType.ZoomWindow, "Zoom Window");
                buttons = buttons.Append(zoom_window);
            }

            if (flags.HasFlag(ButtonType.MagnifyingGlass))
            {
                devDept.Eyeshot.ToolBarButton magnifying_glass = new devDept.Eyeshot.MagnifyingGlassToolBarButton(
                    "MagnifyingGlass",
                    devDept.Eyeshot.ToolBarButton.styleType.ToggleButton,
                    true,
                    true
                );
                buttons = buttons.Append(magnifying_glass);
            }

            // Keeps the position and visibility of any existing toolbar; if there is none, it
            // falls back to top-centre and visible.
            ToolBar toolbar = new(
                ToolBar?.Position ?? ToolBar.positionType.HorizontalTopCenter,
                ToolBar?.Visible ?? true,
                buttons.ToArray()
            );

            // Replaces the whole ToolBars array, so any earlier toolbars and their buttons are
            // discarded on every call.
            ToolBars = new[] { toolbar };
            // Runs after the assignment so that the icon pass walks the buttons just created
            // rather than the old ones.
            _update_tool_bar_button_icon_for_themes();
        }

        /// <summary>
        /// Changes only the projection mode of the current camera. A later Standardize call
        /// replaces the camera with a perspective one.
        /// </summary>
        public void make_orthographic()
        {
            Camera.ProjectionMode = projectionType.Orthographic;
        }

        /// <summary>
        /// Takes the given viewport and sets the default viewport settings
        /// </summary>
        /// <param name="viewport">The viewport to override above settings</param>
        public static void Standardize(BaseViewport viewport)
        {
            // Set background colors to use the application's settings
            viewport.Background = new BackgroundSettings
            (
                backgroundStyleType.LinearGradient,
                Color.FromArgb(245, 245, 245),
                Color.White,
                Color.White,
                0.75,
                null,
                colorThemeType.Auto,
                0.3
            );
            // Both ends of the gradient take the same theme colour, which overrides the colours
            // given to the BackgroundSettings constructor, so the background shows as one flat
            // colour.
            viewport.Background.BottomColor = LORRAVIA.UserInterface.ThemeControl.GetViewportColor("ViewportBackgroundColor");
            viewport.Background.TopColor = LORRAVIA.UserInterface.ThemeControl.GetViewportColor("ViewportBackgroundColor");

            // Setup normal ToolBar for navigation
            viewport.set_toolbar(ButtonType.Home | ButtonType.Pan | ButtonType.Zoom);

            // Set general viewport settings
            Grid grid = new(
                new Point3D(-100, -100, 0),
                new Point3D(100, 100, 0),
                10,
                new Plane(new Point3D(0, 0, 0), new Vector3D(0, 0, 1)),
                Color.FromArgb(100, 128, 128, 128),
                Color.FromArgb(100, 0, 0, 0),
                Color.FromArgb(100, 0, 0, 0),
                false,
                true,
                false,
                false,
                10,
                100,
                10,
                Color.FromArgb(127, 90, 90, 90),
                Color.Transparent,
                false
            );
            // Replaces all grids with one grid on the XY plane spanning -100 to 100, which is then
            // hidden at the end of this method.
            viewport.Grids = new[] { grid };

            // Rotation uses the middle button with no modifier and turns about the point under the
            // cursor.
            viewport.Rotate = new RotateSettings(
                new MouseButton(mouseButtonsZPR.Middle, modifierKeys.None),
                10.0,
                true,
                1.0,
                rotationType.Trackball,
                rotationCenterType.CursorLocation,
                new Point3D(0, 0, 0)
            );

            // Zoom and pan share the middle button with rotation and are told apart only by Shift
            // and Ctrl. Changing any of these three bindings can therefore clash with the others.
            viewport.Zoom = new ZoomSettings(
                new MouseButton(mouseButtonsZPR.Middle, modifierKeys.Shift),
                25,
                true,
                zoomStyleType.AtCursorLocation,
                false,
                1,
                Color.DeepSkyBlue
            );

            viewport.Pan = new PanSettings(
                new MouseButton(mouseButtonsZPR.Middle, modifierKeys.Ctrl),
                25,
                true
            );

            // The left button drives Examine navigation, with the navigation range set from -1000
            // to 1000 on each axis.
            viewport.Navigation = new NavigationSettings(
                Camera.navigationType.Examine,
                new MouseButton(mouseButtonsZPR.Left, modifierKeys.None),
                new Point3D(-1000, -1000, -1000),
                new Point3D(1000, 1000, 1000),
                8.0,
                50,
                50
            );

            // Any saved views the viewport had are discarded by this fresh manager.
            viewport.SavedViews = new Viewport.SavedViewsManager(8);

            viewport.CoordinateSystemIcon = new CoordinateSystemIcon(
                Color.Black,
                Color.Red,
                Color.Green,
                Color.Blue,
                "Origin",
                "X",
                "Y",
                "Z",
                true,
                coordinateSystemPositionType.BottomLeft,
                20,
                true
            );

            // The origin symbol is fully styled here but hidden at the end of this method, so
            // these values only take effect if it is later made visible.
            viewport.OriginSymbol.Size = 10;
            viewport.OriginSymbol.StyleMode = originSymbolStyleType.Ball;
            viewport.OriginSymbol.LabelColor = Color.Black;
            viewport.OriginSymbol.ArrowColorX = Color.Red;
            viewport.OriginSymbol.ArrowColorY = Color.Green;
            viewport.OriginSymbol.ArrowColorZ = Color.Blue;
            viewport.OriginSymbol.LabelOrigin = "Origin";
            viewport.OriginSymbol.LabelAxisX = "X";
            viewport.OriginSymbol.LabelAxisY = "Y";
            viewport.OriginSymbol.LabelAxisZ = "Z";
            viewport.OriginSymbol.Visible = true;
            viewport.OriginSymbol.Lighting = false;

            // The view cube is likewise configured here but hidden at the end, so it only appears
            // if it is made visible later.
            viewport.ViewCubeIcon = new ViewCubeIcon(
                coordinateSystemPositionType.TopRight,
                true,
                Color.FromArgb(255, 69, 0),
                true,
                "FRONT",
                "BACK",
                "LEFT",
                "RIGHT",
                "TOP",
                "BOTTOM",
                Color.FromArgb(240, 77, 77, 77),
                Color.FromArgb(240, 77, 77, 77),
                Color.FromArgb(240, 77, 77, 77),
                Color.FromArgb(240, 77, 77, 77),
                Color.FromArgb(240, 77, 77, 77),
                Color.FromArgb(240, 77, 77, 77),
                'S',
                'N',
                'W',
                'E',
                true,
                Color.White,
                Color.Black,
                120,
                true, // Show Popup
                true, // Enable Top Bottom popup swapping
                null, // Optional custom bitmap for front view
                null, // Optional custom bitmap for right view
                null, // Optional custom bitmap for back view
                null, // Optional custom bitmap for left view
                null, // Optional custom bitmap for top view
                null, // Optional custom bitmap for bottom view
                true // Draw the buttons
            );

            // A fixed perspective starting camera, which overrides whatever camera the viewport
            // had before.
            viewport.Camera = new devDept.Eyeshot.Camera(
                new Point3D(-1718.545927555881, 2976.608861667371, -585.072849724155),
                147.11380000000003,
                new Quaternion(0.12940952255126034, 0.2241438680420134, 0.4829629131445341, 0.8365163037378079),
                projectionType.Perspective,
                50,
                0.8099470839903009
            );

            // These visibility settings are applied last, so among the overlays only the
            // coordinate system icon is shown by default.
            viewport.OriginSymbol.Visible = false;
            viewport.Grid.Visible = false;
            viewport.ViewCubeIcon.Visible = false;
            viewport.CoordinateSystemIcon.Visible = true;
        }
    }
}
