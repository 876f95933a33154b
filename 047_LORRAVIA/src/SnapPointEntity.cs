using LORRAVIA;
using LORRAVIA.UserInterface;
using System.Windows;
using System.Windows.Media;

namespace LORRAVIA
{
    /// <summary>
    /// This entity represents the transient, always-there snap-marker reflecting where
    /// the current cursor location is.
    /// </summary>
    public class SnapPointEntity : RFC2DNonIntersectableEntity
    {
        
        /// <summary>
        /// All sizes here are in device units, so the marker keeps the same on-screen size at any
        /// zoom.
        /// </summary>
        private const double ENTITY_LARGER_CIRCLE_RADIUS = 13.5;
        private const double ENTITY_CIRCLE_RADIUS = 10d;
        private const double ENTITY_CROSSHAIRS_ARM_SIZE = 15d;
        private const double ENTITY_X_BOX_SIZE = 15d;
        /// <summary>
        /// The ortho icon sits this far right and down of the cursor so it does not cover the snap
        /// marker.
        /// </summary>
        private const double ORTHO_MARKER_TL_OFFSET = 15;
        private const double ORTHO_MARKER_ANGLE_ARM_SIZE = 4;
        private const double ORTHO_MARKER_ARM_SIZE = 10;

        private LORRAVIA2DPoint? _wTrackPoint;//the coordinate in 2D world space representing where the mouse is


        /// <summary>
        /// Represents how the snap point is drawn.
        /// </summary>
        private eSnapPointEntityType _entityType;

        /// <summary>
        /// Whether the snap entity will display the ortho icon and be drawn in ortho coordinates.
        /// </summary>
        private bool _isOrtho;


        /// <summary>
        /// Pens are looked up on every draw, so a theme change takes effect on the next redraw
        /// without rebuilding the entity.
        /// </summary>
        private Pen DrawPen { get { return ThemeControl.CurrentModePenDictionary[nameof(SnapPointEntity)]; } }
        private Pen DrawPenHighlight { get { return ThemeControl.CurrentModePenDictionary[nameof(SnapPointEntity) + "Highlight"]; } }
        /// <summary>
        /// Constructor for the snap entity, can customize how it is drawn.
        /// </summary>
        public SnapPointEntity() : base()
        {
            // A new entity draws crosshairs without ortho, and draws nothing until a track point
            // is set.
            _entityType = eSnapPointEntityType.CROSSHAIRS;
            _isOrtho = false;
            _wTrackPoint = null;
        }

        /// <summary>
        /// Forces a redraw of the snap entity
        /// </summary>
        public void ForceRedraw()
        {
            EntityVisualizationChanged(this);
        }

        /// <summary>
        /// Sets where the server thinks the user's mouse is.
        /// </summary>
        /// <param name="wtrackPoint">The location in world coordinates as an LORRAVIA2DPoint</param>
        /// <param name="triggerRedraw">Whether to queue a redraw when completed.</param>
        public void SetTrackPoint(LORRAVIA2DPoint? wtrackPoint, bool triggerRedraw = false)
        {
            // Setting the same point again does nothing, so repeated mouse updates at one spot
            // queue no redraw.
            if(_wTrackPoint != wtrackPoint)
            {
                // A copy is stored so later changes to the caller's point cannot move the marker.
                _wTrackPoint = wtrackPoint == null ? null : new LORRAVIA2DPoint(wtrackPoint);
                if (triggerRedraw)
                {
                    ForceRedraw();
                }
            }
        }

        /// <summary>
        /// Sets the snap entity's visual appearance.
        /// </summary>
        /// <param name="type">Type of snap entity</param>
        /// <param name="triggerRedraw">Whether to queue a redraw when completed.</param>
        public void SetEntityType(eSnapPointEntityType type, bool triggerRedraw = false)
        {
            // With triggerRedraw false the new look only shows once something else calls
            // ForceRedraw or redraws the view.
            if (_entityType != type)
            {
                _entityType = type;
                if (triggerRedraw)
                {
                    ForceRedraw();
                }
            }
        }

        /// <summary>
        /// Sets the snap entity's ortho mode display
        /// </summary>
        /// <param name="isOrtho">Whether ortho mode is true</param>
        /// <param name="triggerRedraw">Whether to queue a redraw when done</param>
        public void SetOrtho(bool isOrtho, bool triggerRedraw = false)
        {
            if(_isOrtho != isOrtho)
            {
                _isOrtho = isOrtho;
                if (triggerRedraw)
                {
                    ForceRedraw();
                }
            }
        }

        //Very minor helper functions
        private void DrawCircle(DrawingContext context, DBTransform transform)
        {
            context.DrawCircle(null, DrawPen, _wTrackPoint.GetDevicePoint(transform), ENTITY_CIRCLE_RADIUS);
        }
        private void DrawLargerCircle(DrawingContext context, DBTransform transform)
        {
            context.DrawCircle(null, DrawPen, _wTrackPoint.GetDevicePoint(transform), ENTITY_LARGER_CIRCLE_RADIUS);
        }
        private void DrawCrosshairs(DrawingContext context, DBTransform transform)
        {
            var devicePoint = _wTrackPoint.GetDevicePoint(transform);
            context.DrawLine(DrawPen, devicePoint.GetOffsetPoint(0, -ENTITY_CROSSHAIRS_ARM_SIZE), devicePoint.GetOffsetPoint(0, ENTITY_CROSSHAIRS_ARM_SIZE));
            context.DrawLine(DrawPen, devicePoint.GetOffsetPoint(-ENTITY_CROSSHAIRS_ARM_SIZE, 0), devicePoint.GetOffsetPoint(ENTITY_CROSSHAIRS_ARM_SIZE, 0));
        }
        private void DrawX(DrawingContext context, DBTransform transform)
        {
            var devicePoint = _wTrackPoint.GetDevicePoint(transform);
            context.DrawLine(DrawPen, devicePoint.GetOffsetPoint(-ENTITY_X_BOX_SIZE, -ENTITY_X_BOX_SIZE), devicePoint.GetOffsetPoint(ENTITY_X_BOX_SIZE, ENTITY_X_BOX_SIZE));
            context.DrawLine(DrawPen, devicePoint.GetOffsetPoint(-ENTITY_X_BOX_SIZE, ENTITY_X_BOX_SIZE), devicePoint.GetOffsetPoint(ENTITY_X_BOX_SIZE, -ENTITY_X_BOX_SIZE));
        }
        private void DrawOrthoMarker(DrawingContext context, DBTransform transform)
        {
            // The icon's origin is the cursor's device point plus 15 in both X and Y, so with a
            // cursor at (100, 100) it starts at (115, 115).
            var devicePoint = _wTrackPoint.GetDevicePoint(transform).GetOffsetPoint(ORTHO_MARKER_TL_OFFSET, ORTHO_MARKER_TL_OFFSET);

            var Point1 = devicePoint;
            var Point2 = devicePoint.GetOffsetPoint(0, ORTHO_MARKER_ARM_SIZE);
            var Point3 = devicePoint.GetOffsetPoint(ORTHO_MARKER_ARM_SIZE, ORTHO_MARKER_ARM_SIZE);

            // The inner highlight corner sits at 60% of the arm length, which is 6 units down for
            // an arm of 10, and 4 units across.
            var Point4 = devicePoint.GetOffsetPoint(0, .6 * ORTHO_MARKER_ARM_SIZE);
            var Point5 = devicePoint.GetOffsetPoint(ORTHO_MARKER_ANGLE_ARM_SIZE, .6 * ORTHO_MARKER_ARM_SIZE);
            var Point6 = devicePoint.GetOffsetPoint(ORTHO_MARKER_ANGLE_ARM_SIZE, ORTHO_MARKER_ARM_SIZE);

            context.DrawLine(DrawPen, Point1, Point2);
            context.DrawLine(DrawPen, Point2, Point3);

            context.DrawLine(DrawPenHighlight, Point4, Point5);
            context.DrawLine(DrawPenHighlight, Point5, Point6);
        }

        /// <summary>
        /// Draw the SnapEntity where it should be.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="transform"></param>
        public override void DrawEntity(DrawingContext? context, DBTransform? transform = null)
        {
            // With no track point nothing is drawn, not even the ortho icon.
            if (_wTrackPoint != null)
            {
                //Draw where the current track point is according to how we want it drawn.
                switch (_entityType)
                {
                    case eSnapPointEntityType.CIRCLE:
                        DrawCircle(context, transform);
                        break;
                    case eSnapPointEntityType.LARGER_CIRCLE:
                        DrawLargerCircle(context, transform);
                        break;
                    case eSnapPointEntityType.CROSSHAIRS:
                        DrawCrosshairs(context, transform);
                        break;
                    case eSnapPointEntityType.X:
                        DrawX(context, transform);
                        break;
                    // Any other type draws no marker shape, but the ortho icon is still drawn when
                    // ortho is on.
                    default:
                        break;
                }
                //Additionally draw ortho if needed.
                if (_isOrtho)
                {
                    DrawOrthoMarker(context, transform);
                }
            }
            
        }
    }
}
