/*
 * Draws a small red cross at the active viewport's centre of rotation. It draws only while a 3D
 * rotation is in progress and the viewport's rotate settings are enabled and ask for the centre to
 * be shown.
 */
namespace Render
{
    using devDept.Eyeshot;
    using static devDept.Eyeshot.Environment;
    using OpenGL;
    using System.Drawing;

    public class CenterXDrawer : IViewportLayoutOverlayDrawer
    {
        public void draw(BaseViewportLayout viewport_layout, DrawSceneParams my_params)
        {
            // The index checks come first, so ActiveViewport is read only when it points at an
            // existing viewport.
            if (viewport_layout.ActiveViewportIndex < 0)
                return;
            if (viewport_layout.ActiveViewportIndex >= viewport_layout.Viewports.Count)
                return;
            if (!viewport_layout.ActiveViewport.Rotate.Enabled)
                return;
            if (viewport_layout.ActionMode != actionType.Rotate3D)
                return;
            if (!viewport_layout.ActiveViewport.Rotate.ShowCenter)
                return;

            var pt = viewport_layout.ActiveViewport.WorldToScreen(
                viewport_layout.ActiveViewport.CenterOfRotation);

            gl.Color3f(1, 0, 0);
            // The projected centre is truncated to whole pixels. The arms run from X-6 to X+5 and
            // from Y+6 to Y-5, so they are one pixel longer on one side.
            var p2d = new Point((int)pt.X, (int)pt.Y);
            gl.Begin(gl.GL_LINES);
            gl.Vertex2i(p2d.X - 6, p2d.Y);
            gl.Vertex2i(p2d.X + 5, p2d.Y);
            gl.Vertex2i(p2d.X, p2d.Y + 6);
            gl.Vertex2i(p2d.X, p2d.Y - 5);
            gl.End();
        }
    }
}
