/*
 * Hosts an Eyeshot viewport layout with five 3D viewports inside a WinForms control, and gives
 * each viewport a zoom/pan/rotate toolbar whose icons come from WPF pack resources.
 * InitializeComponent builds the layout and caches each viewport's view cube, coordinate system
 * icon and toolbar in the numbered fields. ChangeTheme later rewrites the three icon-path
 * dictionaries for light or dark mode. It then restyles the cached icons of each viewport and
 * installs a freshly built toolbar. getToolbarButton turns a button kind into a button with
 * normal, hover and pressed images, and wires its click to a handler that switches the layout's
 * ActionMode.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LORRAVIA;
using LORRAVIA.UserInterface;
using System.Drawing;
using System.Windows;
using System.Collections.Concurrent;
using devDept.Geometry;

namespace Eyeshot3DView
{
    public class EyeshotUserControl : UserControl
    {
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// These three dictionaries map each toolbar button kind to the pack URI of its normal,
        /// hover or pressed icon. ChangeTheme overwrites them in place.
        /// </summary>
        protected Dictionary<Render.ButtonType, string> normal_icons;
        protected Dictionary<Render.ButtonType, string> hover_icons;
        protected Dictionary<Render.ButtonType, string> selected_icons;
        /// <summary>
        /// These are taken from the viewports in InitializeComponent; suffix 1–5 matches viewport
        /// index 0–4 as used by ChangeTheme.
        /// </summary>
        private devDept.Eyeshot.ViewCubeIcon viewCubeIcon1;
        private devDept.Eyeshot.ViewCubeIcon viewCubeIcon2;
        private devDept.Eyeshot.ViewCubeIcon viewCubeIcon3;
        private devDept.Eyeshot.ViewCubeIcon viewCubeIcon4;
        private devDept.Eyeshot.ViewCubeIcon viewCubeIcon5;
        private devDept.Eyeshot.CoordinateSystemIcon coordinateSystemIcon1;
        private devDept.Eyeshot.CoordinateSystemIcon coordinateSystemIcon2;
        private devDept.Eyeshot.CoordinateSystemIcon coordinateSystemIcon3;
        private devDept.Eyeshot.CoordinateSystemIcon coordinateSystemIcon4;
        private devDept.Eyeshot.CoordinateSystemIcon coordinateSystemIcon5;
        private devDept.Eyeshot.ToolBar toolBar1;
        private devDept.Eyeshot.ToolBar toolBar2;
        private devDept.Eyeshot.ToolBar toolBar3;
        private devDept.Eyeshot.ToolBar toolBar4;
        private devDept.Eyeshot.ToolBar toolBar5;
        private LORRAVIAViewportLayout viewportLayout;

        public EyeshotUserControl()
        {
            InitializeComponent();
            // This must follow InitializeComponent, because viewportLayout is only created there.
            viewportLayout.Unlock("YOUR-EYESHOT-LICENSE-KEY");
        }

        /// <summary>
        /// The current WPF Application must be a RFCApp. InitializeComponent calls this before
        /// the layout's BeginInit.
        /// </summary>
        protected bool IsHardwareAccelerationEnabled()
        {
            RFCApp app = System.Windows.Application.Current as RFCApp;
            return app.HardwareAccelerationEnabledOnStartup;
        }

        public LORRAVIAViewportLayout ViewportLayout
        {
            get { return viewportLayout; }
        }

        protected override void Dispose( bool disposing )
        {
            if( disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Builds each URI as prefix, optional darktheme/, name, suffix and .ico. For example, Pan
        /// with Hover in dark mode gives .../eyeshot/darktheme/pan-hover.ico. Any Type other than
        /// Hover or Selected, including Normal, gets no suffix. Entries are assigned by key, so a
        /// later call replaces the previous theme's paths instead of adding new ones.
        /// </summary>
        private void EditIconPath(Dictionary<Render.ButtonType, string> Icons, string Type, bool DarkMode)
        {
            string path_prefix = "pack://application:,,,/ScientificComputing;component/Icons/eyeshot/";

            if (DarkMode)
            {
                path_prefix = path_prefix + "darktheme/";
            }

            string icon_hover = "";
            if (Type == "Hover")
            {
                icon_hover = "-hover";
            }
            else if (Type == "Selected")
            {
                icon_hover = "-selected";
            }
 
            Icons[Render.ButtonType.ZoomWindow] = path_prefix + "zoomwindow" + icon_hover + ".ico";
            Icons[Render.ButtonType.Zoom] = path_prefix + "zoom" + icon_hover + ".ico";
            Icons[Render.ButtonType.Pan] = path_prefix + "pan" + icon_hover + ".ico";
            Icons[Render.ButtonType.Rotate] = path_prefix + "rotate" + icon_hover + ".ico";
            Icons[Render.ButtonType.ZoomFit] = path_prefix + "zoomfit" + icon_hover + ".ico";
        }

        /// <summary>
        /// Fills the dictionaries with light-theme paths. ChangeTheme only edits existing
        /// dictionaries and getToolbarButton reads them, so this must run before either.
        /// </summary>
        protected void initIconDictionaries()
        {
            normal_icons = new Dictionary<Render.ButtonType, string>();
            hover_icons = new Dictionary<Render.ButtonType, string>();
            selected_icons = new Dictionary<Render.ButtonType, string>();

            EditIconPath(normal_icons, "Normal", false);
            EditIconPath(hover_icons, "Hover", false);
            EditIconPath(selected_icons, "Selected", false);
        }

        /// <summary>
        /// Builds a button whose images come from the three dictionaries; ZoomFit is a push button
        /// and every other kind is a toggle. If anything in the try block throws, such as a missing
        /// resource or a kind with no dictionary entry, any partly built button is dropped.
        /// Eyeshot's own button for that kind is then returned straight from the catch, so the
        /// enabled argument only reaches buttons built in the try block. A kind with no dictionary
        /// entry and no fallback case yields null.
        /// </summary>
        protected devDept.Eyeshot.ToolBarButton getToolbarButton(Render.ButtonType kind, string tooltip, bool enabled = true)
        {
            devDept.Eyeshot.ToolBarButton btn = null;

            try
            {
                devDept.Eyeshot.ToolBarButton.styleType style = (kind == Render.ButtonType.ZoomFit) ? devDept.Eyeshot.ToolBarButton.styleType.PushButton : devDept.Eyeshot.ToolBarButton.styleType.ToggleButton;

                // GetResourceStream resolves the pack URI against the application's resources. The
                // Icon is then converted with ToBitmap for the Eyeshot button.
                System.Drawing.Icon icon = new System.Drawing.Icon(System.Windows.Application.GetResourceStream(
                    new Uri(normal_icons[kind])).Stream);

                if (icon != null)
                {
                    btn = new Render.RFCToolBarButton(kind, tooltip, style);
                    btn.Image = icon.ToBitmap();
                }

                System.Drawing.Icon hover_icon = new System.Drawing.Icon(System.Windows.Application.GetResourceStream(
                    new Uri(hover_icons[kind])).Stream);

                if (btn != null && hover_icon != null)
                {
                    btn.HoverImage = hover_icon.ToBitmap();
                }

                System.Drawing.Icon selected_icon = new System.Drawing.Icon(System.Windows.Application.GetResourceStream(
                    new Uri(selected_icons[kind])).Stream);

                if (btn != null && selected_icon != null)
                {
                    btn.DownImage = selected_icon.ToBitmap();
                }

                // Only the custom buttons built above get these handlers; the fallbacks returned
                // from the catch are not wired to them.
                switch (kind)
                {
                    case Render.ButtonType.Pan:
                        btn.Click += PanButtonClick;
                        break;
                    case Render.ButtonType.Rotate:
                        btn.Click += RotateButtonClick;
                        break;
                    case Render.ButtonType.Zoom:
                        btn.Click += ZoomButtonClick;
                        break;
                    case Render.ButtonType.ZoomWindow:
                        btn.Click += ZoomWindowButtonClick;
                        break;
                    case Render.ButtonType.ZoomFit:
                        btn.Click += ZoomFitButtonClick;
                        break;
                }
            }
            catch
            {
                switch (kind)
                {
                    case Render.ButtonType.Pan: return new devDept.Eyeshot.PanToolBarButton(tooltip, devDept.Eyeshot.ToolBarButton.styleType.ToggleButton, true, true);
                    case Render.ButtonType.Rotate: return new devDept.Eyeshot.RotateToolBarButton(tooltip, devDept.Eyeshot.ToolBarButton.styleType.ToggleButton, true, true);
                    case Render.ButtonType.Zoom: return new devDept.Eyeshot.ZoomToolBarButton(tooltip, devDept.Eyeshot.ToolBarButton.styleType.ToggleButton, true, true);
                    case Render.ButtonType.ZoomWindow: return new devDept.Eyeshot.ZoomWindowToolBarButton(tooltip, devDept.Eyeshot.ToolBarButton.styleType.ToggleButton, true, true);
                    case Render.ButtonType.ZoomFit: return new devDept.Eyeshot.ZoomFitToolBarButton(tooltip, devDept.Eyeshot.ToolBarButton.styleType.PushButton, true, true);
                }
            }

            if (btn != null)
            {
                btn.Enabled = enabled;
            }

            return btn;
        }

        /// <summary>
        /// Clicking while the layout is already in Pan returns it to None; otherwise Pan replaces
        /// whatever mode was active. The Rotate, Zoom and ZoomWindow handlers follow the same
        /// toggle pattern.
        /// </summary>
        private void PanButtonClick(Object sender, EventArgs e)
        {
            if (viewportLayout.ActionMode == devDept.Eyeshot.actionType.Pan)
            {
                viewportLayout.ActionMode = devDept.Eyeshot.actionType.None;
            }
            else
            {
                viewportLayout.ActionMode = devDept.Eyeshot.actionType.Pan;
            }
        }

        private void RotateButtonClick(Object sender, EventArgs e)
        {
            if (viewportLayout.ActionMode == devDept.Eyeshot.actionType.Rotate)
            {
                viewportLayout.ActionMode = devDept.Eyeshot.actionType.None;
            }
            else
            {
                viewportLayout.ActionMode = devDept.Eyeshot.actionType.Rotate;
            }
        }

        /// <summary>
        /// This is a one-shot action: it fits all viewports and leaves ActionMode unchanged.
        /// </summary>
        private void ZoomFitButtonClick(Object sender, EventArgs e)
        {
            viewportLayout.ZoomFitOnAllViewports(5);
        }

        private void ZoomButtonClick(Object sender, EventArgs e)
        {
            if (viewportLayout.ActionMode == devDept.Eyeshot.actionType.Zoom)
            {
                viewportLayout.ActionMode = devDept.Eyeshot.actionType.None;
            }
            else
            {
                viewportLayout.ActionMode = devDept.Eyeshot.actionType.Zoom;
            }
        }

        private void ZoomWindowButtonClick(Object sender, EventArgs e)
        {
            if (viewportLayout.ActionMode == devDept.Eyeshot.actionType.ZoomWindow)
            {
                viewportLayout.ActionMode = devDept.Eyeshot.actionType.None;
            }
            else
            {
                viewportLayout.ActionMode = devDept.Eyeshot.actionType.ZoomWindow;
            }
        }

        /// <summary>
        /// The icon dictionaries are rewritten first because EditOneViewportColor builds new
        /// buttons that read them. Any mode other than DARK_THEME selects the light paths. Indices
        /// 0–4 assume the five viewports created in InitializeComponent.
        /// </summary>
        public void ChangeTheme(ThemeControl.eThemeModes themeMode)
        {
            EditIconPath(normal_icons, "Normal", ThemeControl.eThemeModes.DARK_THEME == themeMode);
            EditIconPath(hover_icons, "Hover", ThemeControl.eThemeModes.DARK_THEME == themeMode);
            EditIconPath(selected_icons, "Selected", ThemeControl.eThemeModes.DARK_THEME == themeMode);

            EditOneViewportColor(viewCubeIcon1, coordinateSystemIcon1, toolBar1, 0);
            EditOneViewportColor(viewCubeIcon2, coordinateSystemIcon2, toolBar2, 1);
            EditOneViewportColor(viewCubeIcon3, coordinateSystemIcon3, toolBar3, 2);
            EditOneViewportColor(viewCubeIcon4, coordinateSystemIcon4, toolBar4, 3);
            EditOneViewportColor(viewCubeIcon5, coordinateSystemIcon5, toolBar5, 4);
        }

        /// <summary>
        /// Applies the current theme colours to the given view cube and coordinate icon, and builds
        /// five new buttons into a vertical bottom-right toolbar. It installs that toolbar as
        /// ToolBars[0] of viewport viewportNumber, together with the two icons. Colours are read
        /// from ThemeControl when called, so the theme must already be switched. The toolBar1–5
        /// fields keep the toolbars cached at startup.
        /// </summary>
        private void EditOneViewportColor(devDept.Eyeshot.ViewCubeIcon viewCubeIcon, devDept.Eyeshot.CoordinateSystemIcon coordinateSystemIcon, devDept.Eyeshot.ToolBar toolBar, int viewportNumber)
        {
            devDept.Eyeshot.ToolBarButton zoomWindowButton = getToolbarButton(Render.ButtonType.ZoomWindow, "Zoom Window", true);
            devDept.Eyeshot.ToolBarButton zoomButton = getToolbarButton(Render.ButtonType.Zoom, "Zoom", true);
            devDept.Eyeshot.ToolBarButton panButton = getToolbarButton(Render.ButtonType.Pan, "Pan", true);
            devDept.Eyeshot.ToolBarButton rotateButon = getToolbarButton(Render.ButtonType.Rotate, "Rotate", true);
            devDept.Eyeshot.ToolBarButton zoomfitButton = getToolbarButton(Render.ButtonType.ZoomFit, "Zoom Fit", true);

            viewCubeIcon.BackColor = ThemeControl.GetViewportColor("ViewCubeFace");
            viewCubeIcon.FrontColor = ThemeControl.GetViewportColor("ViewCubeFace");
            viewCubeIcon.TopColor = ThemeControl.GetViewportColor("ViewCubeFace");
            viewCubeIcon.LeftColor = ThemeControl.GetViewportColor("ViewCubeFace");
            viewCubeIcon.RightColor = ThemeControl.GetViewportColor("ViewCubeFace");
            viewCubeIcon.BottomColor = ThemeControl.GetViewportColor("ViewCubeFace");
            viewCubeIcon.TextColor = ThemeControl.GetViewportColor("ViewCubeText");
            viewCubeIcon.EdgeColor = ThemeControl.GetViewportColor("ViewCubeEdges");

            viewCubeIcon.FrontRingColor = ThemeControl.GetViewportColor("ViewCubeRingText");
            viewCubeIcon.BackRingColor = ThemeControl.GetViewportColor("ViewCubeRingText");
            viewCubeIcon.LeftRingColor = ThemeControl.GetViewportColor("ViewCubeRingText");
            viewCubeIcon.RightRingColor = ThemeControl.GetViewportColor("ViewCubeRingText");

            //Color when hovering
            viewCubeIcon.HighlightColor = ThemeControl.GetViewportColor("ViewCubeHighlight");

            // The coordinate labels reuse the ring-text colour, so one theme key drives both.
            coordinateSystemIcon.LabelColor = ThemeControl.GetViewportColor("ViewCubeRingText");
            coordinateSystemIcon.ArrowColorX = ThemeControl.GetViewportColor("CoordinateArrowX");
            coordinateSystemIcon.ArrowColorY = ThemeControl.GetViewportColor("CoordinateArrowY");
            coordinateSystemIcon.ArrowColorZ = ThemeControl.GetViewportColor("CoordinateArrowZ");

            // Buttons appear in array order: zoom window, zoom, pan, rotate, zoom fit.
            toolBar = new devDept.Eyeshot.ToolBar(
                devDept.Eyeshot.ToolBar.positionType.VerticalBottomRight,
                true,
                new devDept.Eyeshot.ToolBarButton[] { 
                    zoomWindowButton, 
                    zoomButton, 
                    panButton, 
                    rotateButon, 
                    zoomfitButton }
            );

            viewportLayout.Viewports[viewportNumber].ToolBars[0] = toolBar;
            viewportLayout.Viewports[viewportNumber].ViewCubeIcon = viewCubeIcon;
            viewportLayout.Viewports[viewportNumber].CoordinateSystemIcon = coordinateSystemIcon;
        }

        /// <summary>
        /// Hardware acceleration is requested before BeginInit. Five 3D viewports are then added,
        /// each with all five toolbar buttons and a ball origin symbol, and their view cube,
        /// coordinate icon and toolbar are cached into the numbered fields. BeginInit/EndInit and
        /// Suspend/ResumeLayout bracket the setup so the property changes are applied together.
        /// initIconDictionaries runs first so icon paths exist before any toolbar is built.
        /// </summary>
        private void InitializeComponent()
        {
            initIconDictionaries();
            devDept.Eyeshot.OriginSymbol originSymbol1 = new devDept.Eyeshot.OriginSymbol(10, devDept.Eyeshot.originSymbolStyleType.Ball, System.Drawing.Color.Black, System.Drawing.Color.Red, System.Drawing.Color.Green, System.Drawing.Color.Blue, "Origin", "X", "Y", "Z", false, null, true);
            devDept.Eyeshot.OriginSymbol originSymbol2 = new devDept.Eyeshot.OriginSymbol(10, devDept.Eyeshot.originSymbolStyleType.Ball, System.Drawing.Color.Black, System.Drawing.Color.Red, System.Drawing.Color.Green, System.Drawing.Color.Blue, "Origin", "X", "Y", "Z", false, null, true);
            devDept.Eyeshot.OriginSymbol originSymbol3 = new devDept.Eyeshot.OriginSymbol(10, devDept.Eyeshot.originSymbolStyleType.Ball, System.Drawing.Color.Black, System.Drawing.Color.Red, System.Drawing.Color.Green, System.Drawing.Color.Blue, "Origin", "X", "Y", "Z", false, null, true);
            devDept.Eyeshot.OriginSymbol originSymbol4 = new devDept.Eyeshot.OriginSymbol(10, devDept.Eyeshot.originSymbolStyleType.Ball, System.Drawing.Color.Black, System.Drawing.Color.Red, System.Drawing.Color.Green, System.Drawing.Color.Blue, "Origin", "X", "Y", "Z", false, null, true);
            devDept.Eyeshot.OriginSymbol originSymbol5 = new devDept.Eyeshot.OriginSymbol(10, devDept.Eyeshot.originSymbolStyleType.Ball, System.Drawing.Color.Black, System.Drawing.Color.Red, System.Drawing.Color.Green, System.Drawing.Color.Blue, "Origin", "X", "Y", "Z", false, null, true);
            
            viewportLayout = new LORRAVIAViewportLayout();
            viewportLayout.OverlayDrawerList.add<Render.CenterXDrawer>(false);
            viewportLayout.AskForHardwareAcceleration = IsHardwareAccelerationEnabled();
            ((System.ComponentModel.ISupportInitialize)(viewportLayout)).BeginInit();
            this.SuspendLayout();

            this.viewportLayout.Cursor = System.Windows.Forms.Cursors.Default;
            this.viewportLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            this.viewportLayout.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.viewportLayout.IsLineCrossing = false;
            this.viewportLayout.Location = new System.Drawing.Point(0, 0);
            this.viewportLayout.Mouse3D = new devDept.Eyeshot.Mouse3DSettings(1D, 1D, 1D, false);
            this.viewportLayout.Name = "viewportLayout";
            this.viewportLayout.Rendered = new devDept.Eyeshot.DisplayModeSettingsRendered(true, devDept.Eyeshot.edgeColorMethodType.SingleColor, System.Drawing.Color.Black, 1F, 2F, devDept.Eyeshot.silhouettesDrawingType.LastFrame, false, devDept.Graphics.shadowType.None, null, false, false, 0F, devDept.Graphics.realisticShadowQualityType.Low);
            this.viewportLayout.ResetCursor = System.Windows.Forms.Cursors.Cross;
            this.viewportLayout.SelectionColor = System.Drawing.Color.FromArgb(((byte)(192)), ((byte)(0)), ((byte)(0)));
            this.viewportLayout.Size = new System.Drawing.Size(800, 600);
            this.viewportLayout.TabIndex = 0;
            this.viewportLayout.Text = "viewportLayout";


            var viewport1 = viewportLayout.add_viewport3d();
            viewport1.set_toolbar(
                Render.ButtonType.Pan |
                Render.ButtonType.Rotate |
                Render.ButtonType.Zoom |
                Render.ButtonType.ZoomFit |
                Render.ButtonType.ZoomWindow);
            coordinateSystemIcon1 = viewport1.CoordinateSystemIcon;

            var viewport2 = viewportLayout.add_viewport3d();
            viewport2.set_toolbar(
                Render.ButtonType.Pan |
                Render.ButtonType.Rotate |
                Render.ButtonType.Zoom |
                Render.ButtonType.ZoomFit |
                Render.ButtonType.ZoomWindow);
            coordinateSystemIcon2 = viewport2.CoordinateSystemIcon;

            var viewport3 = viewportLayout.add_viewport3d();
            viewport3.set_toolbar(
                Render.ButtonType.Pan |
                Render.ButtonType.Rotate |
                Render.ButtonType.Zoom |
                Render.ButtonType.ZoomFit |
                Render.ButtonType.ZoomWindow);
            coordinateSystemIcon3 = viewport3.CoordinateSystemIcon;

            var viewport4 = viewportLayout.add_viewport3d();
            viewport4.set_toolbar(
                Render.ButtonType.Pan |
                Render.ButtonType.Rotate |
                Render.ButtonType.Zoom |
                Render.ButtonType.ZoomFit |
                Render.ButtonType.ZoomWindow);
            coordinateSystemIcon4 = viewport4.CoordinateSystemIcon;

            var viewport5 = viewportLayout.add_viewport3d();
            viewport5.set_toolbar(
                Render.ButtonType.Pan |
                Render.ButtonType.Rotate |
                Render.ButtonType.Zoom |
                Render.ButtonType.ZoomFit |
                Render.ButtonType.ZoomWindow);
            coordinateSystemIcon5 = viewport5.CoordinateSystemIcon;

            viewCubeIcon1 = viewport1.ViewCubeIcon;
            this.viewCubeIcon1.Visible = true;

            viewCubeIcon2 = viewport2.ViewCubeIcon;
            this.viewCubeIcon2.Visible = true;

            viewCubeIcon3 = viewport3.ViewCubeIcon;
            this.viewCubeIcon3.Visible = true;

            viewCubeIcon4 = viewport4.ViewCubeIcon;
            this.viewCubeIcon4.Visible = true;

            viewCubeIcon5 = viewport5.ViewCubeIcon;
            this.viewCubeIcon5.Visible = true;

            toolBar1 = viewport1.ToolBar;
            toolBar2 = viewport2.ToolBar;
            toolBar3 = viewport3.ToolBar;
            toolBar4 = viewport4.ToolBar;
            toolBar5 = viewport5.ToolBar;

            viewport1.CoordinateSystemIcon = this.coordinateSystemIcon1;
            viewport1.OriginSymbols = new devDept.Eyeshot.OriginSymbol[] {
                originSymbol1};
            
            viewport1.ViewCubeIcon = this.viewCubeIcon1;

            viewport2.CoordinateSystemIcon = this.coordinateSystemIcon2;
            viewport2.OriginSymbols = new devDept.Eyeshot.OriginSymbol[] {
                originSymbol2};
            viewport2.ViewCubeIcon = this.viewCubeIcon2;
            
            viewport3.CoordinateSystemIcon = this.coordinateSystemIcon3;
            viewport3.OriginSymbols = new devDept.Eyeshot.OriginSymbol[] {
                originSymbol3};
            viewport3.ViewCubeIcon = this.viewCubeIcon3;
            
            viewport4.CoordinateSystemIcon = this.coordinateSystemIcon4;
            viewport4.OriginSymbols = new devDept.Eyeshot.OriginSymbol[] {
                originSymbol4};
            viewport4.ViewCubeIcon = this.viewCubeIcon4;

            viewport5.CoordinateSystemIcon = this.coordinateSystemIcon5;
            viewport5.OriginSymbols = new devDept.Eyeshot.OriginSymbol[] {
                originSymbol5};
            viewport5.ViewCubeIcon = this.viewCubeIcon5;

            viewportLayout.ViewportsGap = 2;

            this.Controls.Add(this.viewportLayout);
            this.Name = "EyeshotUserControl";
            this.Size = new System.Drawing.Size(800, 600);
            ((System.ComponentModel.ISupportInitialize)(this.viewportLayout)).EndInit();
            this.ResumeLayout(false);
        }

    }
}
