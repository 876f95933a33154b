/*
 * Builds a closed circle as polyline points. Start seeds one definition point. Each BuiltPoints
 * read pads the definition points to three and maps them to a start, an opposite point and an end
 * equal to the start. BCGeometry then runs its three-point arc through them. Unlike ArcHelper, the
 * output does not include poly_before.
 */
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class CircleHelper : ArcCircleHelper
    {
        public CircleOptions options { get; set; } = new CircleOptions();

        public override void Start(IList<LORRAVIA2DPoint> pts)
        {
            base.Start(pts);
            // An empty list gets a default point, so the definition list is never empty.
            if (pts.Any())
            {
                definitionPoints.Add(new LORRAVIA2DPoint(pts[pts.UpperBound()]));
            }
            else
            {
                definitionPoints.Add(new LORRAVIA2DPoint());
            }
        }

        protected override bool _checkCompletion()
        {
            // && binds before ||, so center-and-radius is complete with one point and
            // center-and-point with two.
            if (options.circleMethod == CircleOptions.circleDefinitionMethod.CENTER_AND_RADIUS && definitionPoints.Count == 1 ||
                definitionPoints.Count == 2)
            {
                return true;
            }
            return false;
        }

        protected override void _regeneratePoints()
        {
            _pts.Clear();
            if(definitionPoints.Count == 0)
            {
                return;
            }
            List<LORRAVIA2DPoint> circlePts = new List<LORRAVIA2DPoint>();
            LORRAVIA2DPoint[] newPts = new LORRAVIA2DPoint[3];
            int i = 0;
            for(i = 0; i < definitionPoints.Count; i++)
            {
                newPts[i] = new LORRAVIA2DPoint(definitionPoints[i]);
            }
            // Pads with copies of the entry at UpperBound(); with one point, all three slots hold
            // it.
            for(; i < 3; i++)
            {
                newPts[i] = new LORRAVIA2DPoint(definitionPoints[definitionPoints.UpperBound()]);
            }
            switch (options.circleMethod)
            {
                case CircleOptions.circleDefinitionMethod.CENTER_AND_POINT:
                    {
                        LORRAVIA2DPoint start = new LORRAVIA2DPoint(newPts[2]);
                        // Mirrors the second point through the center. Center (0,0) and point
                        // (3,4) give start (3,4), middle (-3,-4) and end (3,4), a full turn.
                        LORRAVIA2DPoint reflect = new LORRAVIA2DPoint(2 * newPts[0].X - newPts[1].X, 2 * newPts[0].Y - newPts[1].Y);
                        LORRAVIA2DPoint end = new LORRAVIA2DPoint(newPts[2]);
                        newPts[0] = start;
                        newPts[1] = reflect;
                        newPts[2] = end;
                        break;
                    }
                case CircleOptions.circleDefinitionMethod.CENTER_AND_RADIUS:
                    {
                        // With one definition point, newPts[1] is a copy of it. Center (5,2) and
                        // radius 10 give start (-5,2), middle (15,2) and end (-5,2).
                        LORRAVIA2DPoint start = new LORRAVIA2DPoint(newPts[1].X - options.circleRadius, newPts[1].Y);
                        LORRAVIA2DPoint reflect = new LORRAVIA2DPoint(newPts[1].X + options.circleRadius, newPts[1].Y);
                        LORRAVIA2DPoint end = new LORRAVIA2DPoint(start);
                        newPts[0] = start;
                        newPts[1] = reflect;
                        newPts[2] = end;
                        break;
                    }
            }
            if (options.conversionMethod == ArcCircleOptions.polyConversionMethod.NUM_SEGMENTS)
            {
                BCGeometry.GenerateArcFrom3Points(newPts, options.numSegments, circlePts);
            }
            else
            {
                BCGeometry.GenerateArcFrom3PointsArcLength(newPts, options.segmentLength, circlePts);
            }
            _pts.AddRange(circlePts);
        }
    }
}
