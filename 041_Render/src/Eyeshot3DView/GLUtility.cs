/*
 * Static helpers that issue immediate-mode OpenGL calls for flat overlay drawing. They draw a line
 * segment of a given width and a faint filled rectangle, and both take their colours from the
 * current viewport theme.
 */
using OpenGL;
using LORRAVIA.UserInterface;
using System.Windows.Forms;
using devDept.Geometry;
using devDept.Eyeshot;

namespace Eyeshot3DView
{
    public static class GLUtility
    {
        public static void DrawLine(double x1, double y1, double x2, double y2, float line_width)
        {
            // Line width has to be set before Begin, because OpenGL does not accept glLineWidth
            // between Begin and End.
            OpenGL.gl.LineWidth(line_width);
            OpenGL.gl.Begin(OpenGL.gl.GL_LINES);
            OpenGL.gl.Vertex2d(x1, y1);
            OpenGL.gl.Vertex2d(x2, y2);
            OpenGL.gl.Color4d(ThemeControl.GetViewportColor("NodeTextColor").R / 255.0, ThemeControl.GetViewportColor("NodeTextColor").G / 255.0, ThemeControl.GetViewportColor("NodeTextColor").B / 255.0, 1.0);
            OpenGL.gl.End();
        }

        public static void DrawBox(Point2D point1, Point2D point2)
        {
            // Theme colour channels are bytes (0–255) scaled to the 0–1 range OpenGL expects. The
            // 0.1 alpha makes the fill faint only when GL blending is enabled.
            gl.Color4d(ThemeControl.GetViewportColor("ViewportBackgroundColor").R / 255.0, ThemeControl.GetViewportColor("ViewportBackgroundColor").G / 255.0, ThemeControl.GetViewportColor("ViewportBackgroundColor").B / 255.0, 0.1);
            gl.Rectd(point1.X, point1.Y, point2.X, point2.Y);
            // Resets the current colour to the theme's text colour, so lines drawn after the box
            // use it instead of the faint fill colour.
            gl.Color4d(ThemeControl.GetViewportColor("NodeTextColor").R / 255.0, ThemeControl.GetViewportColor("NodeTextColor").G / 255.0, ThemeControl.GetViewportColor("NodeTextColor").B / 255.0, 1.0);
        }
    }
}
