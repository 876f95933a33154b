/*
 * Draws the translucent orange rectangle of an active box selection. It runs only while the
 * layout's BoxSelect action reports a selection in progress. The drag start point and current
 * mouse position are flipped into bottom-up coordinates, ordered into min and max corners and
 * clamped inside the active viewport's frame. The rectangle is then filled as one quad.
 */
namespace Render
{
    using devDept.Eyeshot;
    using static devDept.Eyeshot.Environment;
    using devDept.Graphics;
    using OpenGL;
    using System;
    using System.Drawing;
    using System.Linq;

    public class SelectBoxDrawer : IViewportLayoutOverlayDrawer
    {
        public void draw(BaseViewportLayout viewport_layout, DrawSceneParams my_params)
        {
            BoxSelect action = viewport_layout.ActionList.get<BoxSelect>();
            if (action == null)
                return;

            if (!action.is_selecting)
                return;

            System.Drawing.Color boxColor = System.Drawing.Color.Orange;

            // The frame is read as x, y, width, height with y at the bottom: left = x, bottom = y,
            // right = x + width, top = y + height.
            int[] framVector = viewport_layout.ActiveViewport.GetViewFrame();
            int left = framVector[0];
            int top = framVector[1] + framVector[3];
            int right = left + framVector[2];
            int bottom = framVector[1];

            Point p1 = action.start_point;
            Point p2 = viewport_layout.local_mouse_position;
            // Mouse Y runs top-down, so it is flipped against the layout height: with Height 600,
            // a mouse Y of 100 becomes 500.
            p1.Y = viewport_layout.Height - p1.Y;
            p2.Y = viewport_layout.Height - p2.Y;

            normalize_box(ref p1, ref p2);

            // After ordering, only the max corner can exceed right or top and only the min corner
            // can fall below left or bottom. Each is kept one pixel inside the frame.
            if (p2.X > right - 1)
                p2.X = right - 1;
            if (p2.Y > top - 1)
                p2.Y = top - 1;
            if (p1.X < left + 1)
                p1.X = left + 1;
            if (p1.Y < bottom + 1)
                p1.Y = bottom + 1;


            // fill
            viewport_layout.renderContext.SetState(
                blendStateType.Transparency);

            // Alpha 40 of 255 keeps the fill mostly see-through over the scene.
            viewport_layout.renderContext.SetColorWireframe(
                 Color.FromArgb(40,
                 boxColor.R,
                 boxColor.G,
                 boxColor.B)
                 , false);

            // antialias lines
            viewport_layout.renderContext.SetState(
                rasterizerStateType.AntialiasedLineSmooth |
                rasterizerStateType.ScissorEnabled);


            int w = (p2.X - p1.X);
            int h = (p2.Y - p1.Y);

            // The quad is inset by one pixel on each side of the clamped box.
            viewport_layout.renderContext.DrawQuad(
                new RectangleF(p1.X + 1, p1.Y + 1, w - 1, h - 1));

            // reset state
            viewport_layout.renderContext.SetState(
                blendStateType.Default);
        }

        /// <summary>
        /// Reorders the two corners so p1 holds both minimums and p2 both maximums, whichever way
        /// the drag went.
        /// </summary>
        private static void normalize_box(ref Point p1, ref Point p2)
        {
            int minX = Math.Min(p1.X, p2.X);
            int minY = Math.Min(p1.Y, p2.Y);
            int maxX = Math.Max(p1.X, p2.X);
            int maxY = Math.Max(p1.Y, p2.Y);
            p1.X = minX; p1.Y = minY;
            p2.X = maxX; p2.Y = maxY;
        }
    }
}
