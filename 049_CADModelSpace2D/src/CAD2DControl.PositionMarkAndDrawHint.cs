/*
 * Draws the cursor mark used while picking points, and builds the help text shown for each draw
 * tool. DrawPositionMark draws a fixed-size screen cross at a world point, or a blue square at the
 * first picked point when the active curve reports closed. GetDrawHint returns a HintText keyed by
 * the current draw mode, with a title from the operation label and one line per input the tool
 * expects.
 */
using System;
using System.Drawing;
using System.Windows;

using devDept.Eyeshot;
using Environment = System.Environment;
using devDept.Geometry;
using devDept.Graphics;
using devDept.Eyeshot.Entities;
using static devDept.Eyeshot.Environment;

using CADModelSpace;
using Control = System.Windows.Controls.Control;

#pragma warning disable 1591 // disables XML Comment Warning

namespace CADModelSpace2D
{
    public partial class CAD2DControl : CADControl
    {
        #region Draw Mode...

        /// <summary>
        /// Draws the position mark.
        /// </summary>
        /// <param name="current">The current position.</param>
        /// <param name="crossSide">Half length of the cross arms, in pixels.</param>
        private void DrawPositionMark(Point3D current, double crossSide = 20.0)
        {
            // When IsActiveICurveClosed is true, the mark moves to the first picked point and is
            // drawn as a blue square instead of a cross, so the position passed in is not used.
            if (IsActiveICurveClosed())
            {
                current = _ActivePoints[0];

                renderContext.SetLineSize(2, true, false);
                renderContext.SetColorWireframe(Color.FromArgb(0, 0, 255), false);
                renderContext.SetState(depthStencilStateType.DepthTestFalse_DepthWriteFalse_StencilIgnore);

                Point2D onScreen = WorldToScreen(current);
                DrawQuad(new System.Drawing.Point((int)onScreen.X, (int)onScreen.Y));

                renderContext.SetLineSize(2, true, false);
                return;
            }

            // SnapToGrid moves current onto the grid; when it returns true, the cross is drawn
            // with 4 px lines to show the snap.
            if (GridSnapOn && SnapToGrid(ref current))
                renderContext.SetLineSize(4, true, false);

            Point2D center = WorldToScreen(current);

            // The arm direction comes from mapping a point one world unit along -X to the screen
            // and normalizing, so the arms follow the on-screen world axes while their length
            // stays crossSide pixels at any zoom; with the default of 20, the arm spans 40 px
            // through the centre.
            Point2D horizontalStart = WorldToScreen(current.X - 1, current.Y, 0);
            var horizontalDir = Vector2D.Subtract(horizontalStart, center);
            horizontalDir.Normalize();
            horizontalStart = center + horizontalDir * crossSide;
            Point2D horizontalEnd = center - horizontalDir * crossSide;
            renderContext.DrawLine(horizontalStart, horizontalEnd);

            // The vertical arm is built the same way, using one unit along -Y.
            Point2D verticalStart = WorldToScreen(current.X, current.Y - 1, 0);
            var verticalDir = Vector2D.Subtract(verticalStart, center);
            verticalDir.Normalize();
            verticalStart = center + verticalDir * crossSide;
            Point2D verticalEnd = center - verticalDir * crossSide;
            renderContext.DrawLine(verticalStart, verticalEnd);

            // The line size goes back to 2 so a 4 px snap width does not carry into later drawing.
            renderContext.SetLineSize(2, true, false);
        }

        /// <summary>
        /// Gets the draw hint.
        /// </summary>
        /// <returns></returns>
        private HintText GetDrawHint()
        {
            // The hint id is the draw mode's numeric value.
            var ht = new HintText(Convert.ToInt32(_DrawMode));

            ht.Title = GetActiveOperationLabel() + " Tool";

            // Each case adds one line per input the tool expects; modes not listed get only the
            // trailing blank line and the done/cancel text.
            var body = "";

            switch (_DrawMode)
            {
                case DrawMode.POINT:
                    // Environment here is the System.Environment alias, so NewLine is the platform
                    // line break rather than a member of the static devDept.Eyeshot.Environment
                    // import.
                    body += "Click or enter point location." + Environment.NewLine;
                    break;

                case DrawMode.LINE:
                    body += "Click or enter 2 distinct locations." + Environment.NewLine;
                    break;

                case DrawMode.CIRCLE:
                    body += "Click or enter:" + Environment.NewLine;
                    body += "  (1) circle centre" + Environment.NewLine;
                    body += "  (2) radius." + Environment.NewLine;
                    break;

                case DrawMode.ARC:
                    body += "Click or enter:" + Environment.NewLine;
                    body += "  (1) arc centre" + Environment.NewLine;
                    body += "  (2) start point" + Environment.NewLine;
                    body += "  (3) end point/angle (deg)." + Environment.NewLine;
                    break;

                case DrawMode.ARC3:
                    body += "Click or enter:" + Environment.NewLine;
                    body += "  (1) start point" + Environment.NewLine;
                    body += "  (2) second point" + Environment.NewLine;
                    body += "  (3) end point." + Environment.NewLine;
                    break;

                case DrawMode.ELLIPSE:
                    body += "Click or enter:" + Environment.NewLine;
                    body += "  (1) focal 1" + Environment.NewLine;
                    body += "  (2) focal 2" + Environment.NewLine;
                    body += "  (3) ellipse end point/radius (y)." + Environment.NewLine;
                    break;

                case DrawMode.ELLIPTICAL_ARC:
                    body += "Click or enter:" + Environment.NewLine;
                    body += "  (1) focal 1" + Environment.NewLine;
                    body += "  (2) focal 2" + Environment.NewLine;
                    body += "  (3) ellipse end point/radius (y)" + Environment.NewLine;
                    body += "  (4) arc end point/angle (deg)." + Environment.NewLine;
                    break;

                case DrawMode.POLYLINE:
                    body += "Click or enter distinct locations" + Environment.NewLine;
                    body += Environment.NewLine;
                    body += "Right click menu options:" + Environment.NewLine;
                    body += "  (1) Edit - table of values" + Environment.NewLine;
                    body += "  (2) Close - create polygon." + Environment.NewLine;
                    break;

                case DrawMode.CURVE:
                    body += "Click or enter distinct locations" + Environment.NewLine;
                    body += "Close in right click menu closes curve." + Environment.NewLine;
                    break;
            }

            body += Environment.NewLine;
            body += DoneCancelHint;

            ht.Body = body;

            return ht;
        }

        #endregion
    }
}
