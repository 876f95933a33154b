/*
 * Specialises ObjectDraggingControl for a plane. Reset puts a DraggingPlane on the given viewport
 * layout, Show and SetPlaneKeepAxes load plane parameters into it, and PlanarParameters reads the
 * dragged result back as new PrimitivePlaneParameters. Call Reset before the others: each of them
 * casts DraggingObject to DraggingPlane and silently does nothing if the cast fails.
 */
using Render;
using LORRAVIA;

namespace LORRAVIA
{
    public class PlaneDraggingControl : ObjectDraggingControl
    {
        public PlaneDraggingControl(BaseViewportLayout v) : base(v)
        {
            NumCoordinates = 5;
        }

        public void Reset(BaseViewportLayout v)
        {
            DraggingObject = new DraggingPlane(v);
        }

        public void Show(PrimitivePlaneParameters planeParameters, devDept.Geometry.Vector3D offset)
        {
            var draggingPlane = DraggingObject as DraggingPlane;
            draggingPlane?.Initialize(planeParameters, offset);
            draggingPlane?.Show(planeParameters.GetRotationWithAroundNormal().Clone() as devDept.Geometry.Transformation);
        }
        public void SetPlaneKeepAxes(PrimitivePlaneParameters planeParameters, devDept.Geometry.Vector3D offset)
        {
            var draggingPlane = DraggingObject as DraggingPlane;
            draggingPlane?.InitializePointsMaintainAxes(planeParameters, offset);
        }

        public PrimitivePlaneParameters PlanarParameters()
        {
            PrimitivePlaneParameters output = new PrimitivePlaneParameters();
            var draggingPlane = DraggingObject as DraggingPlane;
            if (draggingPlane != null)
            {
                // The origin comes from the base control's CentrePoint, not from the plane;
                // without a DraggingPlane a default-constructed parameters object is returned.
                output.Origin = CentrePoint.Clone() as devDept.Geometry.Point3D;
                output.Width = draggingPlane.Width;
                output.Height = draggingPlane.Height;
                output.PlanarDirectionData.NormalDirection = draggingPlane.ZAxis.Clone() as devDept.Geometry.Vector3D;
                output.PlanarDirectionData.RotationAroundNormal = draggingPlane.AroundNormal;
            }
            return output;
        }
    }
}
