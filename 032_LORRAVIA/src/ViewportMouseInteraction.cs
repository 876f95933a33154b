/*
 * Turns mouse activity on a viewport layout into picked 3D points. While interaction is enabled,
 * each mouse move hit-tests the entity under the cursor, stores the face or curve point in
 * PointLocation and raises UpdatePreview; a left button release passes the last stored point to
 * the click handler, and Escape raises StopOperation. Setting isInteractionEnabled attaches or
 * detaches the handlers, and in one-click mode the first click turns interaction off.
 */
using Eyeshot3DView;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace LORRAVIA
{
    public class ViewportMouseInteraction
    {
        public delegate void ViewportMouseEventHandler(Point3D clickPoint);
        /// <summary>
        /// When true, the first accepted click disables interaction; the constructor argument
        /// overwrites this default.
        /// </summary>
        public bool isExpectingOneClick { get; set; } = true;
        public ViewportMouseInteraction(LORRAVIAViewportLayout vl_, ViewportMouseEventHandler eventHandler, bool isInteractionEnabled_, bool isExpectingOneClick_)
        {
            vl = vl_;
            isExpectingOneClick = isExpectingOneClick_;
            clickHandler = eventHandler;
            // Set last and through the property, so vl is already assigned when the setter
            // subscribes; passing true attaches the handlers at construction.
            isInteractionEnabled = isInteractionEnabled_;
        }
        public LORRAVIAViewportLayout vl;
        bool isInteractionEnabled_;
        public bool isInteractionEnabled
        {
            get
            {
                return isInteractionEnabled_;
            }
            set
            {
                if (isInteractionEnabled_ != value)
                {
                    isInteractionEnabled_ = value;
                    if (value)
                    {
                        SubscribeMouseEvents();
                    }
                    else
                    {
                        UnsubscribeMouseEvents();
                    }
                }
            }
        }
        private ViewportMouseEventHandler clickHandler;
        /// <summary>
        /// Guards against attaching the same handlers twice, which would fire each callback twice
        /// per event.
        /// </summary>
        private bool isSubscribed;
        public event EventHandler UpdatePreview;
        public event EventHandler StopOperation;

        public Point3D PointLocation { get; set; }
        private Point3D getHitPoint(LORRAVIAViewportLayout _vl, System.Windows.Forms.MouseEventArgs e)
        {
            int entityIndex = _vl.GetEntityUnderMouseCursor(e.Location, true);
            if (entityIndex >= 0 && entityIndex < _vl.Entities.Count)
            {
                var traget = _vl.Entities[entityIndex];
                if (traget != null)
                {
                    Point3D point = null;
                    if (traget is IFace)
                    {
                        int unused = -1;
                        _vl.FindClosestTriangle(traget as IFace, e.Location, out point, out unused);
                        // The triangle index output serves as the hit flag: if it stays -1, no
                        // point is returned.
                        point = unused == -1 ? null : point;
                        return point;
                    }
                    else if (traget is ICurve)
                    {
                        int unused = -1;
                        // Same rule for curves: an index left at -1 means no point.
                        _vl.FindClosestCurve(traget as ICurve, e.Location, out double distance, ref point, ref unused);
                        point = unused == -1 ? null : point;
                        return point;
                    }
                }
            }
            return null;
        }
        public void ViewportMouseMoved(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Moves with the middle button held are ignored and leave PointLocation unchanged.
            if (e.Button == System.Windows.Forms.MouseButtons.Middle)
            {
                return;
            }
            if (isInteractionEnabled)
            {
                if (sender is LORRAVIAViewportLayout vl)
                {
                    var point = getHitPoint(vl, e);
                    // A miss keeps the previous PointLocation, so a later click over empty space
                    // still reports the last hit point.
                    if (point != null)
                    {
                        PointLocation = point;
                        UpdatePreview?.Invoke(this, null);
                    }
                }
            }
        }
        private void ViewportMouseDown(object sender, EventArgs e)
        {
            System.Windows.Forms.MouseEventArgs arg;
            arg = e as System.Windows.Forms.MouseEventArgs;
            // Event args that are not mouse args pass through; only a non-left mouse button is
            // filtered out.
            if ((arg != null) && (arg.Button != System.Windows.Forms.MouseButtons.Left))
            {
                return;
            }
            if (isInteractionEnabled)
            {
                // Uses the point stored by the last mouse move rather than a fresh hit test; it is
                // null if no hit has happened yet.
                clickHandler?.Invoke(PointLocation);
                if (isExpectingOneClick)
                {
                    // The setter already unsubscribes, so this call finds isSubscribed false and
                    // does nothing.
                    isInteractionEnabled = false;
                    UnsubscribeMouseEvents();
                }
            }
        }
        private void ViewportKeyDown(object sender, EventArgs e)
        {
            KeyEventArgs arg = e as KeyEventArgs;
            if (arg != null && arg.KeyCode == Keys.Escape)
            {
                StopOperation?.Invoke(this, null);
            }
        }
        public void SubscribeMouseEvents()
        {
            if ((vl != null) && (!isSubscribed))
            {
                // The handler named for mouse down is wired to MouseUp, so clicks register on
                // release.
                vl.MouseUp += ViewportMouseDown;
                vl.MouseMove += ViewportMouseMoved;
                vl.KeyDown += ViewportKeyDown;
                isSubscribed = true;
            }
        }
        public void UnsubscribeMouseEvents()
        {
            if ((vl != null) && (isSubscribed))
            {
                vl.MouseUp -= ViewportMouseDown;
                vl.MouseMove -= ViewportMouseMoved;
                vl.KeyDown -= ViewportKeyDown;
                isSubscribed = false;
            }
        }
    }
}
