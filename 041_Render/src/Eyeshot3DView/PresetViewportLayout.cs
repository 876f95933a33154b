/*
 * Draws a preset 3D viewport on the Eyeshot Model base, adding screen-space overlay text and
 * images, DPI-aware label fonts and a running draw-time average. The constructor and
 * InitializeViewport set up fonts, default material, lights and transparency. On each frame,
 * DrawViewport may sort entities for transparency and times the draw. DrawOverlay then places and
 * draws the visible overlay text and images kept in the ScreenText and ScreenImage lists. Overlay
 * positions come from either a percentage of the viewport size or an alignment anchor plus a pixel
 * offset. The static helpers read the window's device scale to adjust fonts and line weights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot;
using static devDept.Eyeshot.Environment;

// Supress naming convention warnings.
#pragma warning disable IDE1006

namespace Eyeshot3DView
{
    public class PresetViewportLayout : Model
    {
        /// <summary>
        /// Created on first read of ScreenText; stays null until then.
        /// </summary>
        private List<OverlayText> _screenText;
        private List<OverlayImage> _screenImages;
        protected bool simple_drawing_enabled = false;
        /// <summary>
        /// Set once the label fonts have been rescaled, so setUILabelFonts divides font sizes only
        /// once per instance.
        /// </summary>
        private bool _haveUILabelFontsBeenScaled = false;
        public bool useSimpleTransparency;

        public PresetViewportLayout()
            : base()
        {
            Unlock("YOUR-EYESHOT-LICENSE-KEY");
            // Takes the first layer present at construction, or null if there is none.
            DefaultLayer = Layers.FirstOrDefault();
            // Registers a line type with an empty pattern array under this name.
            LineTypes.Add("DefaultLineTypeName", new float[] { });
        }

        /// <summary>
        /// Runs four setup steps in order: label fonts, default material and lights, transparency
        /// mode, then the overridable setMaterialReferences hook, which runs last.
        /// </summary>
        public void InitializeViewport()
        {
            setUILabelFonts();
            setDefaultMaterialAndLights();
            setAccurateTransparency();
            setMaterialReferences();
        }

        public string DefaultLayerName { get { return DefaultLayer.GetKey(); } }
        protected Layer DefaultLayer { get; set; }
        /// <summary>
        /// Never returns null: the list is created lazily, and callers add entries to the returned
        /// list directly for DrawOverlay to pick up.
        /// </summary>
        public List<OverlayText> ScreenText
        {
            get
            {
                if (_screenText == null)
                {
                    _screenText = new List<OverlayText>();
                }
                return _screenText;
            }

        }
        /// <summary>
        /// Same lazy creation as ScreenText; OffsetVisibleImages and DrawAllOverlayImages work on
        /// entries held here.
        /// </summary>
        public List<OverlayImage> ScreenImage
        {
            get
            {
                if (_screenImages == null)
                {
                    _screenImages = new List<OverlayImage>();
                }
                return _screenImages;
            }
        }

        /// <summary>
        /// Rescales the label fonts only when the application has a main window and no earlier call
        /// has scaled them. If no window exists yet, the flag stays false, so a later call can
        /// still do the work.
        /// </summary>
        public void setUILabelFonts()
        {
            // Intitialize UI Element Label Fonts.

            var window = System.Windows.Application.Current?.MainWindow;
            if (window != null && this._haveUILabelFontsBeenScaled == false)
            {
                // The flag is set before the loop, so a second call cannot shrink fonts that were
                // already divided by the scale.
                this._haveUILabelFontsBeenScaled = true;
                // Adjust label fonts for scaling, so they look right. (No reason to do this every time the duration changes.)

                foreach (Viewport viewport in base.Viewports)
                {
                    System.Drawing.Font coordinateSystem_LabelFont_prev = viewport.CoordinateSystemIcon.LabelFont;
                    // Divides the point size by the vertical device scale; for example, a 12-point
                    // font at scale 1.5 becomes 8 points.
                    System.Drawing.Font coordinateSystem_LabelFont_prev_adjusted = getFontForWindowsResolutionScaling(window, coordinateSystem_LabelFont_prev);
                    viewport.CoordinateSystemIcon.LabelFont = coordinateSystem_LabelFont_prev_adjusted;

                    System.Drawing.Font originSymbol_LabelFont_prev = viewport.OriginSymbol.LabelFont;
                    System.Drawing.Font originSymbol_LabelFont_prev_adjusted = getFontForWindowsResolutionScaling(window, originSymbol_LabelFont_prev);
                    viewport.OriginSymbol.LabelFont = originSymbol_LabelFont_prev_adjusted;

                    // Recompiles the viewport's UI elements so the new label fonts are used.
                    CompileUserInterfaceElements(viewport);
                }
            }
        }

        /// <summary>
        /// Gives the default material a dark grey ambient, mid grey diffuse and specular, and
        /// shininess 1. Only Light1 keeps a grey specular highlight; Light2 through Light8 get
        /// black specular.
        /// </summary>
        protected void setDefaultMaterialAndLights()
        {
            // Any exception while setting the material is caught and ignored, so the light
            // settings below still run; the light assignments themselves have no such guard.
            try
            {
                DefaultMaterial.Ambient = System.Drawing.Color.FromArgb(255, 64, 64, 64);
                DefaultMaterial.Diffuse = System.Drawing.Color.FromArgb(255, 128, 128, 128);
                DefaultMaterial.Specular = System.Drawing.Color.FromArgb(255, 128, 128, 128);
                DefaultMaterial.Shininess = 1.0f;

            }
            catch (Exception) { }


            Light1.Specular = System.Drawing.Color.FromArgb(255, 128, 128, 128);
            Light2.Specular = System.Drawing.Color.FromArgb(255, 0, 0, 0);
            Light3.Specular = System.Drawing.Color.FromArgb(255, 0, 0, 0);
            Light4.Specular = System.Drawing.Color.FromArgb(255, 0, 0, 0);
            Light5.Specular = System.Drawing.Color.FromArgb(255, 0, 0, 0);
            Light6.Specular = System.Drawing.Color.FromArgb(255, 0, 0, 0);
            Light7.Specular = System.Drawing.Color.FromArgb(255, 0, 0, 0);
            Light8.Specular = System.Drawing.Color.FromArgb(255, 0, 0, 0);
        }

        /// <summary>
        /// Empty hook that subclasses override; InitializeViewport calls it after the material and
        /// lights are set.
        /// </summary>
        protected virtual void setMaterialReferences()
        {
        }

        protected void setAccurateTransparency()
        {
            AccurateTransparency = false;
        } // setAccurateTransparency

        /// <summary>
        /// Divisor for the exponential smoothing in DrawViewport, giving a window of roughly 30
        /// frames.
        /// </summary>
        private const int numFramesToTrack = 30;
        /// <summary>
        /// Smoothed draw time in milliseconds; compared with the cutoff by IsFrameRateSlow.
        /// </summary>
        private long _averageDrawTime = 0;
        private const int _slowFrameDrawTimeCutoff = 140; //ms... e.g. 140 ms. min. per 30 frames would be ~< 4.2 fps

        /// <summary>
        /// Times each viewport draw. Entities are reordered for transparency only when neither
        /// simple drawing nor simple transparency is on, and only if every entity that names a
        /// material has that material in Materials. Otherwise the entities are drawn in their given
        /// order.
        /// </summary>
        protected override void DrawViewport(DrawSceneParams myParams)
        {
            var time = System.Diagnostics.Stopwatch.StartNew();

            if (!this.simple_drawing_enabled && !this.useSimpleTransparency)
            {
                var allMaterialsAreSet = true;

                foreach (var entity in myParams.Entities)
                {
                    // An empty or null material name counts as set; only a named material that is
                    // absent from Materials stops the sort.
                    var isMaterialMissing = !string.IsNullOrEmpty(entity.MaterialName) && !Materials.Contains(entity.MaterialName);

                    if (isMaterialMissing)
                    {
                        allMaterialsAreSet = false;
                        break;
                    }
                }

                if (allMaterialsAreSet)
                {
                    myParams.Entities = base.SortEntitiesForTransparency(myParams.Viewport, myParams.Entities);
                }
            }
            base.DrawViewport(myParams);

            time.Stop();
            // Exponential smoothing to track frame rate.
            _averageDrawTime -= _averageDrawTime / numFramesToTrack;
            _averageDrawTime += (time.ElapsedMilliseconds / numFramesToTrack);
        }

        /// <summary>
        /// Reports slow when the smoothed draw time is above 140 ms; a value of exactly 140 is not
        /// slow.
        /// </summary>
        public bool IsFrameRateSlow()
        {
            if (_averageDrawTime > _slowFrameDrawTimeCutoff)
                return true;
            return false;
        }


        /// <summary>
        /// A NullReferenceException from the base mouse-move handling is caught and dropped here,
        /// so it does not leave this method; other exceptions still do.
        /// </summary>
        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            try
            {
                base.OnMouseMove(e);
            }
            catch (NullReferenceException) { }
        }

        /// <summary>
        /// The base overlay is drawn first, then the images, then the text, so text is drawn after
        /// images.
        /// </summary>
        protected override void DrawOverlay(DrawSceneParams myParams)
        {
            base.DrawOverlay(myParams);

            if (this.ScreenImage.Count() > 0)
            {
                DrawAllOverlayImages(myParams);
            }

            if (this.ScreenText.Count() > 0)
            {
                DrawAllOverlayText(myParams);
            }

        }
        /// <summary>
        /// Draws each visible text whose ViewportIndex is below the viewport count.
        /// </summary>
        protected virtual void DrawAllOverlayText(DrawSceneParams myParams)
        {            
            foreach (var ot in ScreenText)
            {
                if (ot.ViewportIndex < this.Viewports.Count)
                    {
                    if (ot.visible)
                    {
                        DrawOverlayText(ot, true);
                    }
                }
            }
        }
        /// <summary>
        /// Works out a screen point in top-down coordinates and draws only when that point lies
        /// inside the target viewport. If the position type is neither PERCENTAGE nor ALIGNMENT,
        /// the point stays at (0,0).
        /// </summary>
        protected void DrawOverlayText(OverlayText ot, bool is_draw_right_viewport)
        {
            Viewport viewport = this.Viewports[ot.ViewportIndex];
            System.Drawing.Point screenPoint = new System.Drawing.Point();
            
            if (ot.OverlayPositionType == OverlayElement.PositionType.PERCENTAGE)
            {
                // Percentage placement: on a viewport at (0,0) sized 800x600, fractions (0.5,
                // 0.25) give (400, 150); the pt offset is not added in this mode.
                screenPoint.X = viewport.Location.X + (int)(ot.pt_percentage.X * viewport.Size.Width);
                screenPoint.Y = viewport.Location.Y + (int)(ot.pt_percentage.Y * viewport.Size.Height);
            }
            else if (ot.OverlayPositionType == OverlayElement.PositionType.ALIGNMENT)
            {
                // The viewport alignment is split into a horizontal band and a vertical band;
                // exactly one of left, center and right, and one of top, middle and bottom, match
                // a given ContentAlignment value.
                bool left = (ot.viewportAlignment == System.Drawing.ContentAlignment.TopLeft || ot.viewportAlignment == System.Drawing.ContentAlignment.MiddleLeft || ot.viewportAlignment == System.Drawing.ContentAlignment.BottomLeft);
                bool center = (ot.viewportAlignment == System.Drawing.ContentAlignment.TopCenter || ot.viewportAlignment == System.Drawing.ContentAlignment.MiddleCenter || ot.viewportAlignment == System.Drawing.ContentAlignment.BottomCenter);
                bool right = (ot.viewportAlignment == System.Drawing.ContentAlignment.TopRight || ot.viewportAlignment == System.Drawing.ContentAlignment.MiddleRight || ot.viewportAlignment == System.Drawing.ContentAlignment.BottomRight);
                bool top = (ot.viewportAlignment == System.Drawing.ContentAlignment.TopLeft || ot.viewportAlignment == System.Drawing.ContentAlignment.TopCenter || ot.viewportAlignment == System.Drawing.ContentAlignment.TopRight);
                bool middle = (ot.viewportAlignment == System.Drawing.ContentAlignment.MiddleLeft || ot.viewportAlignment == System.Drawing.ContentAlignment.MiddleCenter || ot.viewportAlignment == System.Drawing.ContentAlignment.MiddleRight);
                bool bottom = (ot.viewportAlignment == System.Drawing.ContentAlignment.BottomLeft || ot.viewportAlignment == System.Drawing.ContentAlignment.BottomCenter || ot.viewportAlignment == System.Drawing.ContentAlignment.BottomRight);
                if (left)
                {
                    screenPoint.X = viewport.Location.X;
                }
                else if (center)
                {
                    screenPoint.X = viewport.Location.X + ((int)viewport.Size.Width / 2);
                }
                else if (right)
                {
                    screenPoint.X = viewport.Location.X + viewport.Size.Width;
                }
                if (top)
                {
                    screenPoint.Y = viewport.Location.Y;
                }
                else if (middle)
                {
                    screenPoint.Y = viewport.Location.Y + ((int)viewport.Size.Height / 2);
                }
                else if (bottom)
                {
                    screenPoint.Y = viewport.Location.Y + viewport.Size.Height;
                }

                // The text's pt is a pixel offset added to the chosen anchor.
                screenPoint.X += ot.pt.X;
                screenPoint.Y += ot.pt.Y;
            }
            if (InsideViewports(screenPoint, ot.ViewportIndex) && is_draw_right_viewport)
            {
                // DrawText takes y from the bottom of the control, so the top-down Y is flipped
                // against the control height, after 10 pixels are added to it.
                DrawText(screenPoint.X, this.Size.Height - (screenPoint.Y + 10) , ot.text, ot.font, ot.colour, ot.contentAlignment);
            }
        }
        /// <summary>
        /// Collects the visible images whose ViewportIndex is below the viewport count, including
        /// -1. An image with index -1 is drawn once in every viewport by setting its index to each
        /// viewport in turn, then restoring -1.
        /// </summary>
        protected virtual void DrawAllOverlayImages(DrawSceneParams myParams)
        {
            List<OverlayImage> images_visible_in_viewports = new List<OverlayImage>();
            foreach (var s in ScreenImage)
            {
                if (s.ViewportIndex < this.Viewports.Count)
                {
                    if (s.visible)
                    {
                        images_visible_in_viewports.Add(s);
                    }
                }
            }
            for (int i = 0; i < images_visible_in_viewports.Count; i++)
            {
                if (images_visible_in_viewports[i].ViewportIndex == -1)
                {
                    for (int z = 0; z < this.Viewports.Count; z++)
                    {
                        images_visible_in_viewports[i].ViewportIndex = z;
                        DrawOverlayImage(images_visible_in_viewports[i], true, z);
                    }
                    images_visible_in_viewports[i].ViewportIndex = -1;
                    
                }
                else
                {
                    // The position comes from the image's own ViewportIndex; the third argument is
                    // not used by GetOverlayImagePoint.
                    DrawOverlayImage(images_visible_in_viewports[i], true, 0);
                }
            }


        }
        /// <summary>
        /// Stacks aligned images that share a viewport, viewport alignment and content alignment,
        /// so they do not overlap. Each later matching image is shifted by the height of every
        /// earlier visible one, which makes the shifts add up. For example, three top-left images
        /// with heights 20, 30 and 40 end with pt.Y of 0, 20 and 50.
        /// </summary>
        public void OffsetVisibleImages(List<OverlayImage> images, bool reset_offsets = true)
        {
            // Zeroing the offsets first lets repeated calls start fresh. With reset_offsets false,
            // the new shifts are added to whatever offsets are already set.
            if (reset_offsets)
            {
                foreach (OverlayImage overlayImage in images)
                {
                    if (overlayImage.OverlayPositionType == OverlayElement.PositionType.ALIGNMENT)
                    {
                        overlayImage.pt.X = 0;
                        overlayImage.pt.Y = 0;
                    }
                }
            }
            for (int i = 0; i < images.Count();i++)
                {
                if (images[i].visible && images[i].image != null && images[i].OverlayPositionType == OverlayElement.PositionType.ALIGNMENT)
                {
                    //Account for starting point of the images in the Y position.
                    int offset = images[i].Height;
                    for (int z = i + 1; z < images.Count(); z++)
                    {
                        //if in same viewport and same alignment
                        if (images[z].image != null && images[z].visible && images[z].ViewportIndex == images[i].ViewportIndex && images[z].viewportAlignment == images[i].viewportAlignment && images[z].contentAlignment == images[i].contentAlignment)
                        {
                            bool bottom = (images[z].viewportAlignment == System.Drawing.ContentAlignment.BottomLeft ||  images[z].viewportAlignment == System.Drawing.ContentAlignment.BottomCenter || images[z].viewportAlignment == System.Drawing.ContentAlignment.BottomRight);
                            bool middle = (images[z].viewportAlignment == System.Drawing.ContentAlignment.MiddleLeft || images[z].viewportAlignment == System.Drawing.ContentAlignment.MiddleCenter || images[z].viewportAlignment == System.Drawing.ContentAlignment.MiddleRight);

                            //if in same horizontal band, then create offset for height of image
                            if (bottom)
                            {
                                // Bottom-aligned stacks grow upward, so the Y offset is reduced.
                                images[z].pt.Y -= offset;
                            }
                            else if (middle)
                            {
                                // Middle-aligned stacks move by half the sum of the two heights;
                                // for example, offset 20 and height 30 give +25.
                                images[z].pt.Y += (offset + images[z].Height) / 2;
                            }
                            else
                            {
                                // Top-aligned stacks, and any other alignment, grow downward.
                                images[z].pt.Y += offset;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the anchor point in top-down screen coordinates for the image's ViewportIndex.
        /// Alignment placement keeps a 7-pixel inset from the left, right, top and bottom edges;
        /// centered placements have no inset. The image's pt offset is then added.
        /// </summary>
        public System.Drawing.Point GetOverlayImagePoint(OverlayImage oi, int index)
        {
            Viewport viewport = this.Viewports[oi.ViewportIndex];

            System.Drawing.Point screenPoint = new System.Drawing.Point();

            if (oi.OverlayPositionType == OverlayElement.PositionType.PERCENTAGE)
            {
                screenPoint.X = viewport.Location.X + (int)(oi.pt_percentage.X * viewport.Size.Width);
                screenPoint.Y = viewport.Location.Y + (int)(oi.pt_percentage.Y * viewport.Size.Height);
            }
            else if (oi.OverlayPositionType == OverlayElement.PositionType.ALIGNMENT)
            {
                bool left = (oi.viewportAlignment == System.Drawing.ContentAlignment.TopLeft || oi.viewportAlignment == System.Drawing.ContentAlignment.MiddleLeft || oi.viewportAlignment == System.Drawing.ContentAlignment.BottomLeft);
                bool center = (oi.viewportAlignment == System.Drawing.ContentAlignment.TopCenter || oi.viewportAlignment == System.Drawing.ContentAlignment.MiddleCenter || oi.viewportAlignment == System.Drawing.ContentAlignment.BottomCenter);
                bool right = (oi.viewportAlignment == System.Drawing.ContentAlignment.TopRight || oi.viewportAlignment == System.Drawing.ContentAlignment.MiddleRight || oi.viewportAlignment == System.Drawing.ContentAlignment.BottomRight);
                bool top = (oi.viewportAlignment == System.Drawing.ContentAlignment.TopLeft || oi.viewportAlignment == System.Drawing.ContentAlignment.TopCenter || oi.viewportAlignment == System.Drawing.ContentAlignment.TopRight);
                bool middle = (oi.viewportAlignment == System.Drawing.ContentAlignment.MiddleLeft || oi.viewportAlignment == System.Drawing.ContentAlignment.MiddleCenter || oi.viewportAlignment == System.Drawing.ContentAlignment.MiddleRight);
                bool bottom = (oi.viewportAlignment == System.Drawing.ContentAlignment.BottomLeft || oi.viewportAlignment == System.Drawing.ContentAlignment.BottomCenter || oi.viewportAlignment == System.Drawing.ContentAlignment.BottomRight);
                int offset_x = 7;
                int offset_y = 7;
                if (left)
                {
                    screenPoint.X = viewport.Location.X + offset_x;
                  
                }
                else if (center)
                {
                    screenPoint.X = viewport.Location.X + ((int)viewport.Size.Width / 2);
                }
                else if (right)
                {
                    screenPoint.X = viewport.Location.X + viewport.Size.Width - offset_x;
                }
                if (top)
                {
                    screenPoint.Y = viewport.Location.Y + offset_y;
                }
                else if (middle)
                {
                    screenPoint.Y = viewport.Location.Y + ((int)viewport.Size.Height / 2);
                }
                else if (bottom)
                {
                    screenPoint.Y = viewport.Location.Y + viewport.Size.Height - offset_y;
                }

                screenPoint.X += oi.pt.X;
                screenPoint.Y += oi.pt.Y;
            }

            return screenPoint;

        }

        /// <summary>
        /// Moves the anchor by the image size according to the content alignment. For example, a
        /// 40x20 image with TopRight alignment at (500,100) becomes (460,120). Left and bottom
        /// alignments leave the axis unchanged.
        /// </summary>
        public System.Drawing.Point GetFinalScreenPoint(OverlayImage oi, System.Drawing.Point screenPoint)
        {
            bool left = (oi.contentAlignment == System.Drawing.ContentAlignment.TopLeft || oi.contentAlignment == System.Drawing.ContentAlignment.MiddleLeft || oi.contentAlignment == System.Drawing.ContentAlignment.BottomLeft);
            bool center = (oi.contentAlignment == System.Drawing.ContentAlignment.TopCenter || oi.contentAlignment == System.Drawing.ContentAlignment.MiddleCenter || oi.contentAlignment == System.Drawing.ContentAlignment.BottomCenter);
            bool right = (oi.contentAlignment == System.Drawing.ContentAlignment.TopRight || oi.contentAlignment == System.Drawing.ContentAlignment.MiddleRight || oi.contentAlignment == System.Drawing.ContentAlignment.BottomRight);
            bool top = (oi.contentAlignment == System.Drawing.ContentAlignment.TopLeft || oi.contentAlignment == System.Drawing.ContentAlignment.TopCenter || oi.contentAlignment == System.Drawing.ContentAlignment.TopRight);
            bool middle = (oi.contentAlignment == System.Drawing.ContentAlignment.MiddleLeft || oi.contentAlignment == System.Drawing.ContentAlignment.MiddleCenter || oi.contentAlignment == System.Drawing.ContentAlignment.MiddleRight);
            bool bottom = (oi.contentAlignment == System.Drawing.ContentAlignment.BottomLeft || oi.contentAlignment == System.Drawing.ContentAlignment.BottomCenter || oi.contentAlignment == System.Drawing.ContentAlignment.BottomRight);
            if (!left)
            {
                if (center)
                {
                    screenPoint.X -= oi.image.Width / 2;
                }
                else if (right)
                {
                    screenPoint.X -= oi.image.Width;
                }
            }
            if (top)
            {
                screenPoint.Y += oi.image.Height;
            }
            else if (middle)
            {
                screenPoint.Y += oi.image.Height / 2;
            }
            return screenPoint;
        }
        /// <summary>
        /// Records the computed anchor on the image even when it is not drawn. The inside test uses
        /// that anchor, before the content-alignment shift. Percentage-placed images skip the
        /// shift, and DrawImage gets Y flipped against the control height.
        /// </summary>
        protected void DrawOverlayImage(OverlayImage oi, bool is_draw_right_viewport, int viewportIndex)
        {
            System.Drawing.Point screenPoint = GetOverlayImagePoint(oi, viewportIndex);
            oi.screenPoint = screenPoint;
            if (InsideViewports(screenPoint, oi.ViewportIndex) && is_draw_right_viewport)
            {
                if (oi.OverlayPositionType == OverlayElement.PositionType.ALIGNMENT)
                {
                    screenPoint = GetFinalScreenPoint(oi, screenPoint);
                }
                DrawImage(screenPoint.X, this.Size.Height - (screenPoint.Y), oi.image);
            }
        }

        /// <summary>
        /// Bounds are inclusive on all four edges. An index at or beyond the viewport count gives
        /// false instead of an indexing error.
        /// </summary>
        protected bool InsideViewports(System.Drawing.Point pt, int portNumber)
        {
            if (portNumber < this.Viewports.Count)
            {
                if (pt.X <= Viewports[portNumber].Size.Width + Viewports[portNumber].Location.X)
                    if (pt.Y <= Viewports[portNumber].Size.Height + Viewports[portNumber].Location.Y)
                        if (pt.X >= Viewports[portNumber].Location.X)
                            if (pt.Y >= Viewports[portNumber].Location.Y)
                                return (true);
                return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the x and y values of window scaling.
        /// </summary>
        /// <param name="window">Window.</param>
        /// <param name="scaleX">Scale x.</param>
        /// <param name="scaleY">Scale y.</param>
        /// <returns>True if success.</returns>
        public static bool getWindowsResolutionScaling(System.Windows.Window window, out double scaleX, out double scaleY)
        {
            // Stays true only when a device transform was read. Failure on a null window, a
            // missing presentation source or any exception returns false with both scales at 1.0.
            bool returnBool = true;
            scaleX = 1.0; scaleY = 1.0;
            try
            {
                if (window == null)
                {
                    //if window is null, abort
                    returnBool = false;
                }
                else
                {
                    //Get scaling from window and set scale values
                    var m_pSource = System.Windows.PresentationSource.FromVisual(window);
                    if (m_pSource == null)
                    {
                        //if m_pSource is null, abort
                        returnBool = false;
                    }
                    else
                    {
                        // M11 and M22 of the device transform are the horizontal and vertical
                        // scale factors, for example 1.25 at 125% display scaling.
                        var m = m_pSource.CompositionTarget.TransformToDevice;
                        scaleX = m.M11;
                        scaleY = m.M22;
                    }
                }
            }
            catch
            {
                returnBool = false;
                scaleX = 1.0;
                scaleY = 1.0;
            }
            return (returnBool);
        }
        
        /// <summary>
        /// Gets the adjusted font according to Window / Screen Pixel Scaling.
        /// </summary>
        /// <param name="window">Window.</param>
        /// <param name="fontIn">Font in.</param>
        /// <returns>The font for windows resolution scaling.</returns>
        public static System.Drawing.Font getFontForWindowsResolutionScaling(System.Windows.Window window,
            System.Drawing.Font fontIn)
        {
            float returningFontSize;
            // Uses only the vertical scale; when it cannot be read or is not positive, the font
            // size is kept as is.
            if (getWindowsResolutionScaling(window, out double scrnScaleX, out double scrnScaleY) && 0 < scrnScaleY)
            {
                float fScaleRatioY = System.Convert.ToSingle(scrnScaleY);
                returningFontSize = fontIn.Size / fScaleRatioY;
            }
            else
            {
                returningFontSize = fontIn.Size;
            }
            // Returns a new Font with the same family, style, unit and character set, so the input
            // font is left as it was.
            return new System.Drawing.Font(fontIn.FontFamily, returningFontSize, fontIn.Style, fontIn.Unit, fontIn.GdiCharSet, fontIn.GdiVerticalFont);
        }

        /// <summary>
        /// Adjusts a line weight according to Window / Screen Pixel Scaling.
        /// </summary>
        /// <param name="window">Window.</param>
        /// <param name="lineWeight">Line weight.</param>
        /// <returns>The line weight for windows resolution scaling.</returns>
        public static float getLineWeightForWindowsResolutionScaling(System.Windows.Window window, float lineWeight)
        {
            float returnLineWeight;
            // Scales the opposite way from fonts: weight 2 at a scale of 1.25 gives 2.5.
            if (getWindowsResolutionScaling(window, out double scrnScaleX, out double scrnScaleY) && 0 < scrnScaleY)
            {
                returnLineWeight = lineWeight * (float)scrnScaleY;
            }
            else
            {
                returnLineWeight = lineWeight;
            }
            return returnLineWeight;
        }

    } // class PresetViewportLayout
} // namespace Eyeshot3DView
