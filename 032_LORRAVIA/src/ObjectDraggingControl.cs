/*
 * Abstract base that wraps a DraggingObject and forwards viewport actions to it; with no
 * DraggingObject set, the commands do nothing and the getters return null or false. Snapping
 * projects each of the object's coordinates and its centre point to the screen, finds the one
 * nearest the mouse, and passes that index, or -1, to the manipulator. The value NumCoordinates
 * acts as the centre's index both in Center and in the snap search.
 */
using EntityOperators;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace LORRAVIA
{
    public abstract class ObjectDraggingControl
    {
        /// <summary>
        /// Layout whose active viewport camera decides how view-normal changes are handled.
        /// </summary>
        private Render.BaseViewportLayout _viewportlayout;

        public DraggingObject DraggingObject { get; protected set; }

        public int NumCoordinates { get; protected set; }

        public ObjectDraggingControl(Render.BaseViewportLayout v) 
        {
            _viewportlayout = v;
        }

        public void Hide()
        {
            DraggingObject?.Hide();
        }

        /*
         * Deals with changes in the parts being shown for rotation
         */
        private void on_view_normal_changed(object sender, EventArgs e) 
        {
            // Other EventArgs types are ignored.
            if(e is Eyeshot3DView.ViewNormalArgs) 
            {
                var v_e = e as Eyeshot3DView.ViewNormalArgs;

                // In orthographic projection the part properties are restored and the translation
                // parts are not reconfigured for the new normal.
                if (_viewportlayout.Viewports[_viewportlayout.ActiveViewportIndex].Camera.ProjectionMode == devDept.Graphics.projectionType.Orthographic)
                {
                    DraggingObject?.RestorePartProperties();
                    return;
                }

                DraggingObject?.ConfigureTranslationParts(v_e.ViewNormal);
            }
        }

        public void DefaultCorner()
        {
            // Location index 0 serves as the default corner.
            DraggingObject?.OverrideLocation(0);
        }

        public void NearestCornerOrCenter()
        {
            if(DraggingObject != null)
                DraggingObject.OverrideLocation(DraggingObject.NearestCornerOrCenter());
        }

        public void Center()
        {
            // NumCoordinates is the same index update_corner_or_center returns when it snaps to
            // the centre.
            DraggingObject?.OverrideLocation(NumCoordinates);
        }

        /*
         * Used to lock onto the a corner if we are close enough to it on the screen
         */
        public void UpdateCornerOrCenter(Render.BaseViewportLayout v, System.Drawing.Point pt)
        {
            DraggingObject?.ControlObjectManipulator(update_corner_or_center(v, pt));
        }

        private int update_corner_or_center(Render.BaseViewportLayout v, System.Drawing.Point pt)
        {
            int result = -1;

            if (DraggingObject != null)
            {
                List<double> distances = new List<double>();

                foreach (Point3D p_3D in DraggingObject.Coordinates)
                {
                    // Mouse Y is flipped against the layout height before it is compared with the
                    // point from WorldToScreen.
                    Point2D mouseCoord = new Point2D(pt.X, v.Size.Height - pt.Y);
                    Point2D worldCoord = v.Viewports[v.ActiveViewportIndex].WorldToScreen(p_3D);
                    double distance = CustomVector.AbsDist(mouseCoord, worldCoord);
                    distances.Add(distance); 
                }

                Point2D mouseCoordC = new Point2D(pt.X, v.Size.Height - pt.Y);
                Point2D worldCoordC = v.Viewports[v.ActiveViewportIndex].WorldToScreen(DraggingObject.CentrePoint);
                double distanceC = CustomVector.AbsDist(mouseCoordC, worldCoordC);

                // The centre distance goes last, so its index equals the number of coordinates.
                distances.Add(distanceC);

                double minDist = distances.Count() > 0 ? distances.Min() : double.MaxValue;
                // IndexOf returns the first minimum, so on a tie a corner wins over the centre.
                int index = distances.IndexOf(minDist);

                // The centre snaps within 20 pixels and corners within 10: a nearest centre 15
                // pixels away is chosen, while a nearest corner 15 pixels away gives -1.
                if(index == NumCoordinates && minDist < 20)
                {
                    result = index;
                }
                else if(minDist < 10)
                {
                    result = index;
                }
            }

            return result;
        }

        public Point3D CentrePoint
        {
            // Returns the result of Clone, not the object's own point.
            get { return DraggingObject?.CentrePoint?.Clone() as Point3D; }
        }

        public Entity Preview 
        { 
            get {  return DraggingObject?.Object; } 
        }

        public bool IndexLocked
        {
            // Reads false and ignores writes while no DraggingObject is set.
            get { return DraggingObject != null && DraggingObject.IndexLocked; }
            set 
            {
                if(DraggingObject != null) 
                {
                    DraggingObject.IndexLocked = value;
                }
            }
        }

        public bool IsRotating
        {
            get
            {
                if (DraggingObject != null)
                    return DraggingObject.IsRotating;
                else
                    return false;
            }
            set
            { 
                if (DraggingObject != null)
                    DraggingObject.IsRotating = value;
            }
        }
    }
}
