/*
 * Declares toolbar button kinds as bit flags, an overlay drawing contract given a viewport layout
 * and scene draw parameters, and a delegate reporting a pressed toolbar button with its kind.
 */
using devDept.Eyeshot;
using devDept.Geometry;
using devDept.Graphics;

using Eyeshot3DView;

using System;
using System.Windows.Forms;

namespace Render
{
    /// <summary>
    /// Each value is a distinct power of two, so kinds combine with OR; for example Pan | Zoom is
    /// 10.
    /// </summary>
    [Flags]
    public enum ButtonType
    {
        None = 0,
        Home = 1,
        Pan = 2,
        Rotate = 4,
        Zoom = 8,
        ZoomFit = 16,
        ZoomWindow = 32,
        MagnifyingGlass = 64
    }

    public interface IViewportLayoutOverlayDrawer
    {
        void draw(BaseViewportLayout viewport_layout, devDept.Eyeshot.Environment.DrawSceneParams my_params);
    }

    public delegate void ToolBarButtonPressedEventHandler(devDept.Eyeshot.ToolBarButton button, ButtonType type);
}
