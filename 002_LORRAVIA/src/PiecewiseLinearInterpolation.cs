using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class PiecewiseLinearInterpolation
    {
        /// <summary>
        /// Points must be ordered along X, ascending or descending; the direction comes from the
        /// first and last X. Outside the range the end segment is extended, e.g. points (0,0),(1,2)
        /// at x=2 give 4. Fewer than two points return 0; equal neighbouring X values divide by
        /// zero.
        /// </summary>
        public static double interpolatePieceWiseLinearFunction<T>(IList<T> allSamplePoints, double x) where T : ISamplePoint
        {
            if (allSamplePoints.Count() >= 2)
            {
                double pointXmax = allSamplePoints.Last().getX();

                double pointX0 = allSamplePoints[0].getX();  //X value for the first point
                double pointY0 = allSamplePoints[0].getY();  //Y value for the first point

                double pointX1 = pointX0; //initialize to the first point in case no bracketing samples are found
                double pointY1 = pointY0; //initialize to the first point in case no bracketing samples are found

                // Equal first and last X counts as decreasing.
                bool isPointXaxisIncreasing = pointX0 < pointXmax;

                //extrapolate linearly if we are outside X range
                if ((isPointXaxisIncreasing && x < pointX0) || (!isPointXaxisIncreasing && x > pointX0))
                {
                    pointX1 = allSamplePoints[1].getX();  //X value for the second point
                    pointY1 = allSamplePoints[1].getY();  //Y value for the second point
                }
                else if ((isPointXaxisIncreasing && x > pointXmax) || (!isPointXaxisIncreasing && x < pointXmax))
                {
                    pointX0 = allSamplePoints[allSamplePoints.Count() - 2].getX();
                    pointY0 = allSamplePoints[allSamplePoints.Count() - 2].getY();

                    pointX1 = pointXmax;
                    pointY1 = allSamplePoints[allSamplePoints.Count()-1].getY();
                }
                else
                {
                    // find the interval that X should be on
                    for (int i = 1; i < allSamplePoints.Count(); i++)
                    {
                        pointX0 = allSamplePoints[i - 1].getX();  //X value for the first point
                        pointY0 = allSamplePoints[i - 1].getY();  //Y value for the first point

                        pointX1 = allSamplePoints[i].getX();  //X value for the second point
                        pointY1 = allSamplePoints[i].getY();  //Y value for the second point

                        if (pointX0 <= x && x <= pointX1 ||
                                (pointX1 <= x && x <= pointX0) )
                            break;
                    }
                }
                return ((pointY1 - pointY0) * (x - pointX0) / (pointX1 - pointX0)) + pointY0;
            }
            return 0;
        }
 
   }
}
