/*
 * Draws the translucent orange fill of an active lasso selection. It runs only while the layout's
 * LassoSelect action reports a selection in progress. Lasso points are flipped into bottom-up
 * coordinates, clamped inside the active viewport frame, closed back to the first point and
 * stripped of repeated neighbours. The polygon, which may be concave or self-crossing, is filled
 * with a two-pass stencil parity method. The first pass marks pixels covered an odd number of
 * times by a triangle fan. The second pass paints colour only on those pixels.
 */
namespace Render
{
    using devDept.Eyeshot;
    using static devDept.Eyeshot.Environment;
    using devDept.Geometry;
    using devDept.Graphics;
    using OpenGL;
    using System.Drawing;
    using System.Linq;
    using LORRAVIA;
    using System.Windows.Forms;

    public class SelectPolygonDrawer : IViewportLayoutOverlayDrawer
    {
        public void draw(BaseViewportLayout viewport_layout, DrawSceneParams my_params)
        {
            LassoSelect action = viewport_layout.ActionList.get<LassoSelect>();

            if (action == null)
                return;

            if (!action.is_selecting)
                return;

            System.Drawing.Color polyColor = System.Drawing.Color.Orange;

            // Mouse Y runs top-down, so each point is flipped against the layout height, as the
            // box drawer does.
            var coords = action.points.Select(
                p => new Point(p.X, viewport_layout.Height - p.Y)).ToArray();

            int[] framVector = viewport_layout.ActiveViewport.GetViewFrame();
            int left = framVector[0];
            int top = framVector[1] + framVector[3];
            int right = left + framVector[2];
            int bottom = framVector[1];

            // Points are kept one pixel inside the frame, read as left = x, bottom = y, right = x
            // + width, top = y + height.
            var truepoly = coords.Select(
                p =>
                {
                    Point2D res = new Point2D(p.X, p.Y);
                    res.X = res.X.Clip(left + 1, right - 1);
                    res.Y = res.Y.Clip(bottom + 1, top - 1);
                    return res;
                });

            // closing the area
            var arr = truepoly.Append(truepoly.First()).ToArray();

            // making sure all points are unique
            System.Collections.Generic.List<Point2D> list = new System.Collections.Generic.List<Point2D>();
            // Only consecutive duplicates are removed, so a repeated point later in the path is
            // kept.
            foreach (var item in arr)
            {
                if (list.Count == 0)
                    list.Add(item);
                else
                {
                    if (!list.Last().X.IsEqualTo(item.X) ||
                        !list.Last().Y.IsEqualTo(item.Y))
                        list.Add(item);
                }
            }
            arr = list.ToArray();

            // fill
            viewport_layout.renderContext.SetState(
                blendStateType.Transparency);

            viewport_layout.renderContext.SetColorWireframe(
                 Color.FromArgb(40,
                 polyColor.R,
                 polyColor.G,
                 polyColor.B)
                 , false);

            // antialias lines
            viewport_layout.renderContext.SetState(
                rasterizerStateType.AntialiasedLineSmooth);

            // Fewer than three points after closing cannot make a triangle, so nothing is drawn.
            if (arr.Length < 3)
                return;

            // prepare stencil bit
            gl.Clear(gl.GL_STENCIL_BUFFER_BIT);
            // Colour writes are off while the stencil is built. With StencilFunc ALWAYS, each
            // fragment that passes flips bit 1 through INVERT.
            gl.Enable(gl.GL_STENCIL_TEST);
            gl.ColorMask(false, false, false, false);
            gl.StencilOp(gl.GL_REPLACE, gl.GL_REPLACE, gl.GL_INVERT);
            gl.StencilFunc(gl.GL_ALWAYS, 1, 1);

            // draw triangle using stencil bit

            gl.Begin(gl.GL_TRIANGLES);
            // A fan from arr[0] covers every pixel inside the polygon an odd number of times and
            // every pixel outside an even number, so bit 1 ends up set only inside.
            for (int i = 1; i < arr.Length - 1; i++)
            {
                gl.Vertex2d(arr[0].X, arr[0].Y);
                gl.Vertex2d(arr[i].X, arr[i].Y);
                gl.Vertex2d(arr[i + 1].X, arr[i + 1].Y);
            }
            gl.End();

            viewport_layout.renderContext.SetColorWireframe(
                 Color.FromArgb(40,
                 polyColor.R,
                 polyColor.G,
                 polyColor.B)
                 , false);

            // draw the filled polygon

            gl.ColorMask(true, true, true, true);
            // Colour is drawn only where the bit is 1. ZERO clears the bit on each drawn pixel, so
            // overlapping fan triangles blend the translucent colour once per pixel.
            gl.StencilFunc(gl.GL_EQUAL, 1, 1);
            gl.StencilOp(gl.GL_KEEP, gl.GL_KEEP, gl.GL_ZERO);

            gl.Begin(gl.GL_TRIANGLES);
            for (int i = 1; i < arr.Length - 1; i++)
            {
                gl.Vertex2d(arr[0].X, arr[0].Y);
                gl.Vertex2d(arr[i].X, arr[i].Y);
                gl.Vertex2d(arr[i + 1].X, arr[i + 1].Y);
            }
            gl.End();

            // Only the stencil test is switched off; the blend state set earlier is left as it is.
            gl.Disable(gl.GL_STENCIL_TEST);
        }
    }
}
