/*
 * Builds an arc that is appended to an existing polyline. Start seeds two copies of the polyline's
 * final point. Each read of BuiltPoints regenerates the whole list as poly_before followed by arc
 * points from BCGeometry, chosen by options.arcMethod and options.conversionMethod.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class ArcHelper : ArcCircleHelper
    {
        public ArcOptions options { get; set; } = new ArcOptions();

        public override void Start(IList<LORRAVIA2DPoint> pts)
        {
            base.Start(pts);
            // pts must not be empty, which StartAdding ensures. Two separate copies are needed
            // because MoveLastPoint edits the second one in place.
            definitionPoints.Add(new LORRAVIA2DPoint(pts[pts.UpperBound()]));
            definitionPoints.Add(new LORRAVIA2DPoint(pts[pts.UpperBound()]));
        }

        protected override bool _checkCompletion()
        {
            // && binds before ||, so start-center-angle is complete with 2 points and the other
            // methods need 3.
            if(options.arcMethod == ArcOptions.arcDefinitionMethod.START_CENTER_ANGLE && definitionPoints.Count == 2 ||
                definitionPoints.Count == 3)
            {
                return true;
            }
            return false;
        }

        protected override void _regeneratePoints()
        {
            // Cleared and refilled from poly_before on each call, so repeated reads do not stack
            // arcs.
            _pts.Clear();
            _pts.AddRange(poly_before);
            if(definitionPoints.Count == 0)
            {
                return;
            }
            List<LORRAVIA2DPoint> arcPts = new List<LORRAVIA2DPoint>();
            bool reset2Pointer = false;
            // START_CENTER_END reads arr[2] and THREE_POINTS passes the whole array. With two
            // points the last is duplicated for this pass and removed again below, which leaves
            // definitionPoints unchanged.
            if (definitionPoints.Count == 2)
            {
                reset2Pointer = true;
                definitionPoints.Add(new LORRAVIA2DPoint(definitionPoints[definitionPoints.UpperBound()]));
            }
            LORRAVIA2DPoint[] arr = definitionPoints.ToArray();
            switch (options.arcMethod)
            {
                case ArcOptions.arcDefinitionMethod.START_CENTER_ANGLE:
                    if(options.conversionMethod == ArcCircleOptions.polyConversionMethod.NUM_SEGMENTS)
                    {
                        BCGeometry.GenerateArcFromStartCenterAngle(arr[0], arr[1], options.arcAngle, options.numSegments, arcPts);
                    }
                    else
                    {
                        BCGeometry.GenerateArcFromStartCenterAngleArcLength(arr[0], arr[1], options.arcAngle, options.segmentLength, arcPts);
                    }
                    break;
                case ArcOptions.arcDefinitionMethod.START_CENTER_END:
                    if (options.conversionMethod == ArcCircleOptions.polyConversionMethod.NUM_SEGMENTS)
                    {
                        // The third definition point is passed before the second here, unlike in
                        // the start-center-angle call.
                        BCGeometry.GenerateArcFromStartEndCenter(arr[0], arr[2], arr[1], options.numSegments, arcPts, options.arcCCW);
                    }
                    else
                    {
                        BCGeometry.GenerateArcFromStartEndCenterArcLength(arr[0], arr[2], arr[1], options.segmentLength, arcPts, options.arcCCW);
                    }
                    break;
                case ArcOptions.arcDefinitionMethod.THREE_POINTS:
                    if (options.conversionMethod == ArcCircleOptions.polyConversionMethod.NUM_SEGMENTS)
                    {
                        BCGeometry.GenerateArcFrom3Points(arr, options.numSegments, arcPts);
                    }
                    else
                    {
                        BCGeometry.GenerateArcFrom3PointsArcLength(arr, options.segmentLength, arcPts);
                    }
                    break;
            }
            if(reset2Pointer)
            {
                definitionPoints.RemoveAt(definitionPoints.UpperBound());
            }
            if(arcPts.Count > 0)
            {
                // The first generated point is dropped, so only the rest follow the poly_before
                // points.
                arcPts.RemoveAt(0);
            }
            _pts.AddRange(arcPts);
        }
    }
}
