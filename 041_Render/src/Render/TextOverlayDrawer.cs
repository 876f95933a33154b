/*
 * Draws a caller-filled list of text labels over a viewport layout. Each visible label names the
 * viewport it belongs to. Its pixel anchor is found either as a fraction of that viewport's size
 * or from an alignment to an edge or centre plus a pixel offset. The label is drawn only if the
 * point lies inside its viewport. When the layout prints viewports one at a time, a label is drawn
 * only during the pass for its own viewport.
 */
namespace Render
{
    using devDept.Eyeshot;
    using static devDept.Eyeshot.Environment;
    using System;
    using System.Collections.Generic;

    public class TextOverlayDrawer : IViewportLayoutOverlayDrawer
    {
        /// <summary>
        /// Callers add, edit and remove labels here; the list is walked on every draw.
        /// </summary>
        public List<Eyeshot3DView.OverlayText> Texts { get; } = new List<Eyeshot3DView.OverlayText>();
        public void draw(BaseViewportLayout viewport_layout, DrawSceneParams my_params)
        {
            foreach (Eyeshot3DView.OverlayText ot in Texts)
            {
                // Labels whose viewport index is past the end of Viewports, or that are not
                // visible, are skipped.
                if (ot.ViewportIndex < viewport_layout.Viewports.Count && ot.visible)
                {
                    Viewport port = viewport_layout.Viewports[ot.ViewportIndex];
                    // With ExplicitViewportPrintFlag set, the scene is drawn per viewport, so the
                    // label is drawn only when my_params.Viewport is its own viewport. Otherwise
                    // the flag is always true.
                    bool is_draw_right_viewport =
                        viewport_layout.ExplicitViewportPrintFlag ?
                        my_params.Viewport.Equals(port) : true;
                    _draw_overlay_text(viewport_layout, ot, is_draw_right_viewport);
                }
            }
        }

        /// <summary>
        /// Builds the anchor point in top-down layout pixels, starting from (0, 0). A position type
        /// other than the two handled ones leaves the point at (0, 0).
        /// </summary>
        private void _draw_overlay_text(
            BaseViewportLayout viewport_layout, Eyeshot3DView.OverlayText ot, bool is_draw_right_viewport)
        {
            Viewport port = viewport_layout.Viewports[ot.ViewportIndex];
            System.Drawing.Point point = new System.Drawing.Point();

            if (ot.OverlayPositionType == Eyeshot3DView.OverlayElement.PositionType.PERCENTAGE)
            {
                // Fractions are measured from the viewport's location: at Location (100, 0) and
                // Size 400x300, pt_percentage (0.5, 0.1) gives (300, 30).
                point.X = port.Location.X + (int)(ot.pt_percentage.X * port.Size.Width);
                point.Y = port.Location.Y + (int)(ot.pt_percentage.Y * port.Size.Height);

            }
            else if (ot.OverlayPositionType == Eyeshot3DView.OverlayElement.PositionType.ALIGNMENT)
            {
                // ALIGNMENT anchors to an edge or centre of the viewport chosen by the alignment,
                // then adds ot.pt as a pixel offset.
                bool isLeft =
                    ot.viewportAlignment == System.Drawing.ContentAlignment.TopLeft ||
                    ot.viewportAlignment == System.Drawing.ContentAlignment.MiddleLeft ||
                    ot.viewportAlignment == System.Drawing.ContentAlignment.BottomLeft;

                bool isCenter =
                    ot.viewportAlignment == System.Drawing.ContentAlignment.TopCenter ||
                    ot.viewportAlignment == System.Drawing.ContentAlignment.MiddleCenter ||
                    ot.viewportAlignment == System.Drawing.ContentAlignment.BottomCenter;

                bool isRight =
                    ot.viewportAlignment == System.Drawing.ContentAlignment.TopRight ||
                    ot.viewportAlignment == System.Drawing.ContentAlignment.MiddleRight ||
                    ot.viewportAlignment == System.Drawing.ContentAlignment.BottomRight;

                bool isTop =
                    ot.viewportAlignment == System.Drawing.ContentAlignment.TopLeft ||
                    ot.viewportAlignment == System.Drawing.ContentAlignment.TopCenter ||
                    ot.viewportAlignment == System.Drawing.ContentAlignment.TopRight;

                bool isMiddle =
                    ot.viewportAlignment == System.Drawing.ContentAlignment.MiddleLeft ||
                    ot.viewportAlignment == System.Drawing.ContentAlignment.MiddleCenter ||
                    ot.viewportAlignment == System.Drawing.ContentAlignment.MiddleRight;

                bool isBottom =
                    ot.viewportAlignment == System.Drawing.ContentAlignment.BottomLeft ||
                    ot.viewportAlignment == System.Drawing.ContentAlignment.BottomCenter ||
                    ot.viewportAlignment == System.Drawing.ContentAlignment.BottomRight;

                // Each ContentAlignment value belongs to one column group and one row group. For
                // example, BottomCenter sets X to the middle of the width and Y to the bottom
                // edge.
                if (isLeft)
                    point.X = port.Location.X;
                else if (isCenter)
                    point.X = port.Location.X + (port.Size.Width / 2);
                else if (isRight)
                    point.X = port.Location.X + (port.Size.Width);

                if (isTop)
                    point.Y = port.Location.Y;
                else if (isMiddle)
                    point.Y = port.Location.Y + (port.Size.Height / 2);
                else if (isBottom)
                    point.Y = port.Location.Y + (port.Size.Height);

                // The offset is added after anchoring, so a right or bottom anchor needs a
                // negative offset to stay inside the viewport.
                point.X = point.X + (ot.pt.X);
                point.Y = point.Y + (ot.pt.Y);
            }

            // Text whose anchor falls outside its viewport is not drawn.
            if (viewport_layout.inside_viewport(point, ot.ViewportIndex) && is_draw_right_viewport)
            {
                // draw_text takes Y from the bottom, so the top-down Y is flipped and moved 10
                // pixels: with layout height 600 and point.Y 30, Y becomes 560.
                viewport_layout.draw_text(point.X, viewport_layout.Size.Height - (point.Y + 10), ot.text, ot.font, ot.colour, ot.contentAlignment);
            }
        }
    }
}
