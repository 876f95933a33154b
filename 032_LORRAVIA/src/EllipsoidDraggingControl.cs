/*
 * Wraps a DraggingEllipsoid behind the generic dragging control so that callers can show, rotate,
 * resize and query an ellipsoid without casting. Reset creates the dragging object, and Show then
 * initializes it and either starts manipulation or only draws the centre ball. Each member checks
 * that DraggingObject is an ellipsoid. If it is not, getters return neutral values (1.0, false or
 * null) and setters and actions do nothing.
 */
using Render;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using static devDept.Eyeshot.ObjectManipulator;

namespace LORRAVIA
{
    public class EllipsoidDraggingControl : ObjectDraggingControl
    {
        public EllipsoidDraggingControl(BaseViewportLayout v) : base(v)
        {
            // An ellipsoid is tracked by a single coordinate, its centre.
            this.NumCoordinates = 1;
        }
        public void Reset(BaseViewportLayout v)
        {
            // Replaces any previous dragging object, so earlier radii and mesh are discarded.
            this.DraggingObject = new DraggingEllipsoid(v);
        }
        public void Show(Point3D center, double[] radii, Entity ent, bool begin = false, Transformation t = null)
        {
            if (this.DraggingObject is DraggingEllipsoid e)
            {
                // Initialize always runs, so centre and radii update even when manipulation does
                // not start.
                e.Initialize(center, radii, ent);

                if (begin)
                {
                    // The axes are set from t only when t is given; otherwise the manipulator
                    // keeps default axes.
                    e.Show(t);

                    if (t != null)
                        e.SetTransformationAndAxes(t);
                }
                else
                    e.DrawCenterBall();
            }
        }
        public void SetTransformationFromEnteredValues(Transformation t)
        {
            if (this.DraggingObject is DraggingEllipsoid e)
            {
                e.SetTransformationAndAxes(t);
            }
        }

        public double XRadius
        {
            get
            {
                if (this.DraggingObject is DraggingEllipsoid e)
                {
                    return e.XRadius;
                }
                else
                    return 1.0;
            }
            set
            {
                // Zero or negative values are ignored, e.g. setting -2 leaves the radius
                // unchanged; the ellipsoid setter divides by the old radius, so it must stay
                // positive.
                if (this.DraggingObject is DraggingEllipsoid e && value > 0)
                {
                    e.XRadius = value;
                }
            }
        }
        public double YRadius
        {
            get
            {
                if (this.DraggingObject is DraggingEllipsoid e)
                {
                    return e.YRadius;
                }
                else
                    return 1.0;
            }
            set
            {
                if (this.DraggingObject is DraggingEllipsoid e && value > 0)
                {
                    e.YRadius = value;
                }
            }
        }
        public double ZRadius
        {
            get
            {
                if (this.DraggingObject is DraggingEllipsoid e)
                {
                    return e.ZRadius;
                }
                else
                    return 1.0;
            }
            set
            {
                if (this.DraggingObject is DraggingEllipsoid e && value > 0)
                {
                    e.ZRadius = value;
                }
            }
        }

        public Transformation Rotation
        {
            get
            {
                Transformation r = null;
                // Returns null when there is no dragging object or no rotation matrix; otherwise
                // it returns a new Transformation built from the matrix.
                var matrix = this.DraggingObject?.RotationMatrix;
                if (matrix != null)
                {
                    r = new Transformation(matrix);
                }
                return r;
            }
        }

        public bool UsingInteractive
        {
            get
            {
                if (this.DraggingObject is DraggingEllipsoid e)
                {
                    return e.UsingInteractive;
                }
                else
                    return false;
            }
            set
            {
                if (this.DraggingObject is DraggingEllipsoid e)
                {
                    e.UsingInteractive = value;
                }
            }
        }
        public void ToggleAndUpdateHint(bool radiusScale)
        {
            if (this.DraggingObject is DraggingEllipsoid e)
            {
                e.ToggleAndUpdateHint(radiusScale);
            }
        }
        public void UpdateInteractiveCenter()
        {
            if (this.DraggingObject is DraggingEllipsoid e)
            {
                e.UpdateInteractiveCenter();
            }
        }

        /// <summary>
        /// Null when no ellipsoid is being dragged; otherwise it is the ellipsoid's own mesh, not a
        /// copy.
        /// </summary>
        public Mesh UnRotated
        {
            get
            {
                if (this.DraggingObject is DraggingEllipsoid dragging)
                {
                    return dragging.UnRotated;
                }
                return null;
            }
        }
    }
}
