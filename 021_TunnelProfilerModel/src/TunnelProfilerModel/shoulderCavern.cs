/*
 * Builds the outline of a cavern made of vertical walls and a flat floor, topped by a crown arc
 * that joins the walls through two smaller arcs of radius SRadius. The constructor runs
 * createCoord, which validates the radii and the width and fills one list or array per section.
 * Only if that succeeds does it run combineCoord, which joins the sections clockwise into
 * scCompleteX and scCompleteY. On failure, fail is true, warningMessage names the reason and the
 * combined lists stay empty. Angles are measured from +Y with x = sin and y = cos, so they grow
 * clockwise.
 */
using static System.Math;
using System.Linq;
using System.Collections.Generic;
using System;

namespace TunnelProfilerModel
{
    public class shoulderCavern
    {
        ShoulderCavernProp Props;

        //output lists
        public List<double> scCompleteX = new List<double>(), scCompleteY = new List<double>();
        public string warningMessage;
        public bool fail;

        //variables for parameters auxiliary to range of values within individual functions
        public List<double> lHXV = new List<double>(), lHYV = new List<double>(), rHXV = new List<double>(), rHYV = new List<double>(), cXV = new List<double>(),
                    cYV = new List<double>(), rWallXV = new List<double>(), invertXV = new List<double>(), invertYV = new List<double>(),
                    lWallXV = new List<double>();

        /// <summary>
        /// The fixed sizes match the 15 right-wall and 14 left-wall points, and createCoord writes
        /// every slot.
        /// </summary>
        public double[] rWallYV = new double[15], lWallYV = new double[14];

        public shoulderCavern(ShoulderCavernProp props)
        {
            Props = props;
            warningMessage = "";
            fail = !createCoord();
            if (!fail)
            {
                combineCoord();
            }
        }
        //Function allowing creation of the cavern's coordinates - left and right haunch, crown, walls and invert
        //Output is lists of x and y values for the cavern's shape
        private bool createCoord()
        {
            lHXV.Clear();
            lHYV.Clear();
            rHXV.Clear();
            rHYV.Clear();
            cXV.Clear();
            cYV.Clear();
            rWallXV.Clear();
            invertXV.Clear();
            invertYV.Clear();
            lWallXV.Clear();

            // Rejects equal radii, which would divide by zero below, and a half-width offset
            // larger than CRadius − SRadius, which would push Asin's argument past 1. Example:
            // width 10, SRadius 2 and CRadius 8 give (5 − 2)/(8 − 2) = 0.5, so angleHaunchMax is
            // 30°.
            if (Abs(Props.CRadius - Props.SRadius) <= 0.00000001 || Abs(Props.displayWidth / 2 - Props.SRadius) > Abs(Props.CRadius - Props.SRadius))
            {
                warningMessage = "ShoulderCavern Warning1: Invalid Parameter";
                return false;
            }

            //angle separating left and right haunch windows
            double angleHaunchMax = Asin((((Props.displayWidth / 2) - Props.SRadius) / (Props.CRadius - Props.SRadius)));

            //centre of the left haunch circle
            double lHCentreX = Props.CenterX - ((Props.displayWidth / 2) - Props.SRadius);

            // Each small circle's centre lies CRadius − SRadius from the crown centre at
            // angleHaunchMax from vertical, so it touches the crown circle from inside. In the
            // example the centres sit at CenterX ∓ 3 and CenterY + 6·cos30° ≈ CenterY + 5.196.
            double lHCentreY = Props.CenterY + (Props.CRadius - Props.SRadius) * Cos(angleHaunchMax);

            // This is the sweep from the left side of the left circle up to its tangent point with
            // the crown: π/2 − 30° = 60° in the example.
            double lHAngleEnd = ((Math.PI / 2) - angleHaunchMax);

            //centre of the right haunch circle
            double rHCentreX = Props.CenterX + ((Props.displayWidth / 2) - Props.SRadius);

            double rHCentreY = Props.CenterY + (Props.CRadius - Props.SRadius) * Cos(angleHaunchMax);

            double rHAngleBegin = ((Math.PI / 2) - angleHaunchMax);


            //left haunch section
            List<double> lHAngleV = new List<double>();

            // 3π/2 points along −X, so the first point is at CenterX − width/2, level with the
            // circle centre, which is where the left wall ends.
            double lHAngleBegin = 3 * Math.PI / 2;

            lHAngleV.Add(lHAngleBegin);

            // Eleven points, with the last at 2π − angleHaunchMax, the tangent point with the
            // crown.
            for (int i = 1; i < 11; i++)
            {
                lHAngleV.Add(lHAngleV[i - 1] + lHAngleEnd / 10);
            }

            for (int i = 0; i < lHAngleV.Count; i++)
            {
                lHXV.Add(lHCentreX + Props.SRadius * Sin(lHAngleV[i]));
                lHYV.Add(lHCentreY + Props.SRadius * Cos(lHAngleV[i]));
            }

            //right haunch section
            List<double> rHAngleV = new List<double>();

            // The right arc starts at its tangent point, angleHaunchMax. Its ten points stop one
            // step short of π/2, and the right wall supplies that last point.
            double rHAngleEnd = angleHaunchMax;

            rHAngleV.Add(rHAngleEnd);

            for (int i = 1; i < 10; i++)
            {
                rHAngleV.Add(rHAngleV[i - 1] + rHAngleBegin / 10);
            }

            for (int i = 0; i < rHAngleV.Count; i++)
            {
                rHXV.Add(rHCentreX + Props.SRadius * Sin(rHAngleV[i]));
                rHYV.Add(rHCentreY + Props.SRadius * Cos(rHAngleV[i]));
            }

            //crown section
            List<double> cAngleV = new List<double>();

            // The crown starts a tenth of angleHaunchMax past the left tangent point so that point
            // is not repeated, and its 19 points run from −0.9 to +0.9 of angleHaunchMax. The
            // modulo only keeps stored angles within 0..2π as the sweep passes straight up.
            double cAngleBegin = (lHAngleV[lHAngleV.Count - 1] + angleHaunchMax / 10) % (2 * Math.PI);

            cAngleV.Add(cAngleBegin);

            for (int i = 1; i <= 18; i++)
            {
                cAngleV.Add((cAngleV[i - 1] + angleHaunchMax / 10) % (2 * Math.PI));
            }

            for (int i = 0; i < cAngleV.Count; i++)
            {
                cXV.Add(Props.CenterX + Props.CRadius * Sin(cAngleV[i]));
                cYV.Add(Props.CenterY + Props.CRadius * Cos(cAngleV[i]));
            }

            //right wall section
            double rWallBeginX = rHCentreX + Props.SRadius * Sin(rHAngleV[rHAngleV.Count - 1] + rHAngleBegin / 10);

            // One more step puts the angle at π/2, so the wall starts at CenterX + width/2, level
            // with the circle centre.
            double rWallBeginY = rHCentreY + Props.SRadius * Cos(rHAngleV[rHAngleV.Count - 1] + rHAngleBegin / 10);

            for (int i = 0; i < 15; i++)
            {
                rWallXV.Add(rWallBeginX);
            }

            rWallYV[0] = rWallBeginY;

                // Floor level is the crown top, CenterY + CRadius, minus the overall height.
                rWallYV[14] = Props.CenterY + Props.CRadius - Props.displayHeight;

            // With D as the wall drop, points 5 to 14 are D/10 apart and points 1 to 4 are D/100
            // apart, so the wall is denser just below the arc. For D = 10 the points lie 0, 0.1,
            // 0.2, 0.3, 0.4, 1, 2, … 10 below the top. Point 5 is set first because both loops
            // read it.
            rWallYV[5] = rWallYV[0] - (rWallYV[0] - rWallYV[14]) / 10;

            for (int i = 1; i < 9; i++)
            {
                rWallYV[i + 5] = rWallYV[i + 4] - ((rWallYV[0] - rWallYV[14]) / 10);
            }

            for (int i = 1; i < 5; i++)
            {
                rWallYV[i] = rWallYV[i - 1] - ((rWallYV[0] - rWallYV[5]) / 10);
            }

            //invert section
            for (int i = 0; i < 20; i++)
            {
                invertYV.Add(rWallYV[14]);
            }

            // Twenty points at width/20 spacing start one step left of the wall, so the last lands
            // at CenterX − width/2 without repeating the right corner.
            double invertBeginX = rWallXV[rWallXV.Count - 1] - Props.displayWidth / 20;

            invertXV.Add(invertBeginX);

            for (int i = 1; i < 20; i++)
            {
                invertXV.Add(invertXV[i - 1] - Props.displayWidth / 20);
            }

            //left wall section
            double lWallBeginX = invertXV[invertXV.Count - 1];

            for (int i = 0; i < 14; i++)
            {
                lWallXV.Add(lWallBeginX);
            }

            // The left wall climbs in D/10 steps from one step above the floor up to 0.9·D.
            double lWallBeginY = invertYV[invertXV.Count - 1] + (rWallYV[0] - rWallYV[14]) / 10;

            lWallYV[0] = lWallBeginY;

            for (int i = 1; i < 9; i++)
            {
                lWallYV[i] = lWallYV[i - 1] + (rWallYV[0] - rWallYV[14]) / 10;
            }

            // Fixing the end at D above the floor lets the next loop step by (lWallYV[8] −
            // lWallYV[13])/5 = −D/50. Subtracting that climbs in D/50 steps back to the height and
            // x of the first left-arc point, closing the outline.
            lWallYV[13] = lWallYV[8] + (rWallYV[0] - rWallYV[14]) / 10;

            for (int i = 9; i < 14; i++)
            {
                lWallYV[i] = lWallYV[i - 1] - (lWallYV[8] - lWallYV[13]) / 5;
            }

            return true;
        }

        //Function combines the 6 sections that make up individual areas of the cavern's shape
        //The sections are arranged  (clockwise) from left haunch -> crown - > right- > invert - > left
        //Output is single list of x and y value pairs that craft a smooth polyline creating the entire cavern
        private void combineCoord()
        {
            // The order is left arc, crown, right arc, right wall downwards, invert right to left,
            // then left wall upwards: 11 + 19 + 10 + 15 + 20 + 14 = 89 points.
            scCompleteX.Clear();
            scCompleteY.Clear();

            for (int i = 0; i < lHXV.Count; i++)
            {
                scCompleteX.Add(lHXV[i]);
                scCompleteY.Add(lHYV[i]);
            }

            for (int i = 0; i < cXV.Count; i++)
            {
                scCompleteX.Add(cXV[i]);
                scCompleteY.Add(cYV[i]);
            }

            for (int i = 0; i < rHXV.Count; i++)
            {
                scCompleteX.Add(rHXV[i]);
                scCompleteY.Add(rHYV[i]);
            }

            for (int i = 0; i < rWallXV.Count; i++)
            {
                scCompleteX.Add(rWallXV[i]);
                scCompleteY.Add(rWallYV[i]);
            }

            for (int i = 0; i < invertXV.Count; i++)
            {
                scCompleteX.Add(invertXV[i]);
                scCompleteY.Add(invertYV[i]);
            }


            for (int i = 0; i < lWallXV.Count; i++)
            {
                scCompleteX.Add(lWallXV[i]);
                scCompleteY.Add(lWallYV[i]);
            }

        }

    }
}
