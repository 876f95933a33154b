/*
 * Drives a box-shaped dragging object. Reset installs a new DraggingBox, and the Show and
 * SetCornersKeepAxes overloads seed its eight corners from two points and an optional rotation.
 * The read-only properties hand back copies of its current extents and its rotation. The members
 * that need a DraggingBox do nothing, or return null, while the current dragging object is of
 * another type.
 */
using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public class BoxDraggingControl : ObjectDraggingControl
    {
        public BoxDraggingControl( Render.BaseViewportLayout v ) : base( v )
        {
            // Eight coordinates, one per box corner.
            NumCoordinates = 8;
        }

        public void Reset( Render.BaseViewportLayout v, bool rotate = true )
        {
            DraggingObject = new DraggingBox( v, rotate );
        }

        public void Show( Entity ent )
        {
            // The box is shown only when the entity's bounding box could be updated; otherwise the
            // box is left as it was.
            if ( Geometer.UpdateBoundingBox( ent ) ) 
                Show( ent.BoxMin, ent.BoxMax );
        }

        public void Show( Point3D min, Point3D max, Transformation t = null )
        {
            if ( DraggingObject is DraggingBox db )
            {
                db?.Initialize( min, max, t);
                db?.Show( t );
            }
        }

        public void SetCornersKeepAxes( Point3D min, Point3D max, Transformation t = null )
        {
            if ( DraggingObject is DraggingBox db )
            {
                db?.InitializePointsMaintainAxes( min, max, t );
            }
        }

        public void Toggle2DTool()
        {
            if ( DraggingObject is DraggingBox db )
            {
                db?.Change2DToolAlign();
            }
        }

        public Point3D MaxPoint
        {
            get
            {
                var max = (DraggingObject as DraggingBox)?.MaxPoint;
                // A clone is returned, so changing the result cannot move the live corner.
                return max == null ? null : max.Clone() as Point3D;
            }
        }

        public Point3D MinPoint
        {
            get
            {
                var min = (DraggingObject as DraggingBox)?.MinPoint;
                return min == null ? null : min.Clone() as Point3D;
            }
        }

        public Transformation Rotation
        {
            get
            {
                Transformation xform = null;
                var rotation = DraggingObject?.RotationMatrix;
                if ( rotation != null )
                {
                    // Wraps the raw rotation matrix in a new Transformation. The result is null
                    // when there is no dragging object or no matrix.
                    xform = new Transformation( rotation );
                }
                return xform;
            }
        }
    }
}
