/*
 * Builds the outline of a cavern with a circular crown arc over vertical walls and a flat floor,
 * from SquareCavernProp's centre, radius, width and height. The constructor runs createCoord,
 * which checks the radius and width and fills the crown, left wall, invert and right wall pieces.
 * Only on success does it run combineCoord, which joins them into sqcCompleteX and sqcCompleteY.
 * On failure, fail is true, warningMessage is set and the combined lists stay empty. Angles are
 * measured from +Y with x = sin and y = cos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static System.Math;

namespace TunnelProfilerModel
{
    public class squareCavern
    {
        SquareCavernProp Props;

        //output lists
        public List<double> sqcCompleteX = new List<double>(), sqcCompleteY = new List<double>();
        public string warningMessage;
        public bool fail;

        //variables for parameters auxiliary to range of values within individual functions
        public List<double> scCrownXV = new List<double>(), scCrownYV = new List<double>(),
            scBreakPointXV = new List<double>(), scInvertYV = new List<double>(), scRWallXV = new List<double>();

        /// <summary>
        /// The fixed sizes match the 14 wall and 20 invert points, and createCoord writes every
        /// slot.
        /// </summary>
        public double[] scBreakPointYV = new double[14], scInvertXV = new double[20], scRWallYV = new double[14];

        public squareCavern(SquareCavernProp props)
        {
            Props = props;
            warningMessage = "";
            fail = !createCoord();
            if (!fail)
            {
                combineCoord();
            }

        }

        //function allowing to calculate square cavern's crown, its break point, the invert and the right wall fragment 
        //output is the parts of the final square cavern shape 
        private bool createCoord()
        {
            scCrownXV.Clear();
            scCrownYV.Clear();
            scBreakPointXV.Clear();
            scInvertYV.Clear();
            scRWallXV.Clear();

            // A zero radius would divide by zero, and a width beyond the diameter would push
            // Asin's argument outside −1..1.
            if (Abs(Props.Radius) <= 0.000000001 || Abs(Props.displayWidth) > Abs(2 * Props.Radius))
            {
                warningMessage = "SquareCavern Warning1: Invalid Radius or Width Parameter";
                return false;
            }

            // This is half the crown's angular span, chosen so the crown ends lie exactly width/2
            // either side of CenterX; width 10 and radius 10 give 30°.
            double topHeadingAngle = Asin(Props.displayWidth / (2 * Props.Radius));

            List<double> crownAngleV = new List<double>();

            crownAngleV.Add(topHeadingAngle);

            // 41 points step down by a twentieth of the angle, from +angle on the right to −angle
            // on the left.
            for (int i = 1; i < 41; i++)
            {
                crownAngleV.Add(crownAngleV[i - 1] - topHeadingAngle / 20);
            }

            for (int i = 0; i < crownAngleV.Count; i++)
            {
                scCrownXV.Add(Props.CenterX + Props.Radius * Sin(crownAngleV[i]));
                scCrownYV.Add(Props.CenterY + Props.Radius * Cos(crownAngleV[i]));
            }


            // The left wall hangs straight down from the crown's last, left-hand point.
            for (int i = 0; i < 14; i++)
            {
                scBreakPointXV.Add(scCrownXV.Last());
            }

            // Floor level is the crown top, CenterY + Radius, minus the overall height.
            scBreakPointYV[13] = Props.CenterY + Props.Radius - Props.displayHeight;

            // With D as the drop from the crown end to the floor, points 4 to 13 are D/10 apart
            // and points 0 to 3 are D/50 apart, so the wall is denser just below the crown. Point
            // 4 is set first because the following lines use it. For D = 10 the points lie 0.2,
            // 0.4, 0.6, 0.8, 1, 2, … 10 below the crown end.
            scBreakPointYV[4] = scCrownYV.Last() + (scBreakPointYV[13] - scCrownYV.Last()) / 10;

            for (int i = 5; i < 13; i++)
            {
                scBreakPointYV[i] = scBreakPointYV[i - 1] + (scBreakPointYV[13] - scCrownYV.Last()) / 10;
            }

            scBreakPointYV[0] = scCrownYV.Last() + (scBreakPointYV[4] - scCrownYV.Last()) / 5;

            for (int i = 1; i < 4; i++)
            {
                scBreakPointYV[i] = scBreakPointYV[i - 1] + (scBreakPointYV[4] - scCrownYV.Last()) / 5;
            }

            for (int i = 0; i < 20; i++)
            {
                scInvertYV.Add(scBreakPointYV[13]);
            }

            // The end is fixed at CenterX + width/2. The points advance in twentieths of the span
            // from the left wall, starting one step in so the left corner is not repeated.
            scInvertXV[19] = Props.CenterX + Props.displayWidth / 2;

            scInvertXV[0] = scBreakPointXV.Last() + (scInvertXV[19] - scBreakPointXV.Last()) / 20;

            for (int i = 1; i < 20; i++)
            {
                scInvertXV[i] = scInvertXV[i-1] + ((scInvertXV[19] - scBreakPointXV.Last()) / 20);
            }

            for(int i = 0; i < 14; i++)
            {
                scRWallXV.Add(scInvertXV[19]);
            }

            // The right wall climbs from the floor to the crown's first point, so the last pair
            // returns to where the polyline starts.
            scRWallYV[13] = scCrownYV[0];

            // This mirrors the left wall's spacing: nine steps of a tenth of the rise, then steps
            // of a fiftieth up to the top.
            scRWallYV[0] = scInvertYV.Last() + (scRWallYV[13] - scInvertYV.Last()) / 10;

            for(int i = 1; i < 9; i++)
            {
                scRWallYV[i] = scRWallYV[i - 1] + (scRWallYV[13] - scInvertYV.Last()) / 10;
            }

            for (int i = 9; i < 13; i++)
            {
                scRWallYV[i] = scRWallYV[i - 1] + (scRWallYV[13] - scRWallYV[8]) / 5;
            }

            return true;
        }
        //Function combines the 4 sections that make up individual areas of the cavern's shape
        //The sections are arranged from crown -> left -> invert -> right
        //Output is single list of x and y value pairs that craft a polyline creating the entire cavern
        private void combineCoord()
        {
            // The order is crown right to left, left wall down, invert left to right, then right
            // wall up: 41 + 14 + 20 + 14 = 89 points.
            sqcCompleteX.Clear();
            sqcCompleteY.Clear();

            for (int i = 0; i < scCrownXV.Count; i++)
            {
                sqcCompleteX.Add(scCrownXV[i]);
                sqcCompleteY.Add(scCrownYV[i]);
            }

            for (int i = 0; i < scBreakPointXV.Count; i++)
            {
                sqcCompleteX.Add(scBreakPointXV[i]);
                sqcCompleteY.Add(scBreakPointYV[i]);
            }

            for (int i = 0; i < scInvertYV.Count; i++)
            {
                sqcCompleteX.Add(scInvertXV[i]);
                sqcCompleteY.Add(scInvertYV[i]);
            }

            for (int i = 0; i < scRWallXV.Count; i++)
            {
                sqcCompleteX.Add(scRWallXV[i]);
                sqcCompleteY.Add(scRWallYV[i]);
            }

        }


    }
}
