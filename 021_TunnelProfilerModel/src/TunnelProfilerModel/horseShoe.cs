/*
 * Builds a horseshoe tunnel outline from a circular crown of radius Radius, two straight walls
 * down to the invert corners, and a flat or dished invert. The segments are joined into hCompleteX
 * and hCompleteY. The constructor runs createCoord and, only if it succeeds, combineCoord and
 * createTopHeadIndex; on failure fail is set and warningMessage holds the reason.
 * createTopHeadCoord then places a top-heading chord between a point chosen from
 * hTopHeadingIndexX/Y and its mirror.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TunnelProfilerModel
{
    public class horseShoe
    {
        private HorseshoeProp Props;
        public string warningMessage;
        public bool fail;
        
        public List<double> hCompleteX = new List<double>();
        public List<double> hCompleteY = new List<double>();

        public double[] hTopHeadingX = new double[21];
        public double[] hTopHeadingY = new double[21];

        public double[] hTopHeadingIndexX = new double[31];
        public double[] hTopHeadingIndexY = new double[31];

        public List<double> hCrownXV = new List<double>();
        public List<double> hCrownYV = new List<double>();
        public double[] hLWallX = new double[10];
        public double[] hLWallY = new double[10];
        public double[] hInvertX = new double[20];
        public double[] hInvertY = new double[20];
        public double[] hRWallX = new double[10];
        public double[] hRWallY = new double[10];

        public double centreY;

        public horseShoe(HorseshoeProp props)
        {
            Props = props;
            warningMessage = "";
            // The combined lists and index arrays are filled only after a successful createCoord;
            // otherwise they stay empty or zero.
            fail = !createCoord();
            if (!(fail))
            {
                combineCoord();
                createTopHeadIndex();
            }
        }



        private bool createCoord()
        {
            hCrownXV.Clear();
            hCrownYV.Clear();

            // Guards the square root and the division in the half-angle expression for the crown's
            // end angle.
            if (4 * Props.displayHeight * Props.displayHeight - 8 * Props.Radius * Props.displayHeight + Props.displayWidth * Props.displayWidth < 0)
            {
                warningMessage = "Horseshoe Warning1: SQRT a negative";
                return false;
            }
    
            if (Math.Abs(2 * Props.Radius + Props.displayWidth) <= 0.000000001)
            {
                warningMessage = "Horseshoe Warning2: Invalid Parameter";
                return false;
            }

            double lang1 = -2 * Math.Atan((2 * Props.Radius - 2 * (Props.displayHeight) + Math.Sqrt(4 * Props.displayHeight * Props.displayHeight - 8 * Props.Radius * Props.displayHeight + Props.displayWidth * Props.displayWidth)) / ((2 * Props.Radius + Props.displayWidth)));
         
            // lAngle, which is π/2 plus lang1, is used as the crown's starting azimuth measured
            // from +Y.
            double lAngle = (Math.PI / 2 + lang1);

            List<double> lCA = new List<double>();

            lCA.Add(lAngle);

            // Each step subtracts lAngle/20, so the 41 angles run from lAngle to -lAngle,
            // symmetric about the top. For lAngle 2.0 the step is 0.1 and index 20 is 0, the apex.
            // The C# % operator keeps the dividend's sign, so negative angles stay negative.
            for (int li = 1; li < 41; li++)
            {
                lCA.Add((lCA[li - 1] - lAngle / 20) % (2 * Math.PI));
            }

            for (int li = 0; li < 41; li++)
            {
                hCrownXV.Add(Props.CenterX + Props.Radius * Math.Sin(lCA[li]));
            }

            for (int li = 0; li < 41; li++)
            {
                hCrownYV.Add(Props.CenterY + Props.Radius * Math.Cos(lCA[li]));
            }

            // Left invert corner: half the width left of CenterX and displayHeight below the crown
            // top at CenterY + Radius.
            hLWallX[9] = Props.CenterX - Props.displayWidth / 2;
            hLWallY[9] = Props.CenterY + Props.Radius - Props.displayHeight;

            // Ten equal steps from the crown's last point to the corner. The crown point itself is
            // left out, and the loop lands index 9 on the corner again.
            hLWallX[0] = hCrownXV.Last() + ((hLWallX[9] - hCrownXV.Last()) / 10);
            hLWallY[0] = hCrownYV.Last() + ((hLWallY[9] - hCrownYV.Last()) / 10);

            for (int li = 1; li < 10; li++)
            {
                hLWallX[li] = hLWallX[li - 1] + ((hLWallX[9] - hCrownXV.Last()) / 10);
                hLWallY[li] = hLWallY[li - 1] + ((hLWallY[9] - hCrownYV.Last()) / 10);
            }

            // A dish below double epsilon gives a flat invert: 20 points at the corner height,
            // from one twentieth past the left corner to the right corner.
            if (Math.Abs(Props.displayDish) < 2.220446049250313E-16)
            {
                hInvertX[19] = Props.CenterX + Props.displayWidth / 2;

                for (int li = 0; li < 20; li++)
                {
                    hInvertY[li] = hLWallY[9];
                }

                double temp = hLWallX[9] + ((hInvertX[19] - hLWallX[9]) / 20);

                hInvertX[0] = temp;

                for (int li = 1; li < 19; li++)
                {
                    hInvertX[li] = hInvertX[li - 1] + ((hInvertX[19] - hLWallX[9]) / 20);
                }
            }
            else
            {
                // A circle through both corners with sag displayDish, using the same (c²/4 +
                // d²)/(2d) formula as the top heading. Its centre is lR above the invert's lowest
                // point.
                double lR = (Props.displayWidth * Props.displayWidth / 4 + Props.displayDish * Props.displayDish) / (2 * Props.displayDish);

                double versineCenterY = Props.CenterY + Props.Radius - Props.displayHeight - Props.displayDish + lR;

                double tangentAz1 = Math.PI + Math.Asin(Props.displayWidth / 2 / lR);

                List<double> ivAngle = new List<double>();

                ivAngle.Add(tangentAz1);

                // Twenty steps of a/10, where a = asin(W/2/lR), run from π + a to π - a. Storing
                // ivAngle[1..20] skips the left corner, which already ends the left wall.
                for (int li = 1; li < 21; li++)
                {
                    ivAngle.Add(ivAngle[li - 1] - (tangentAz1 - Math.PI) / 10);
                }

                
                for (int li = 0; li < 20; li++)
                {
                    hInvertX[li] = Props.CenterX + lR * Math.Sin(ivAngle[li + 1]);
                    hInvertY[li] = versineCenterY + lR * Math.Cos(ivAngle[li + 1]);
                }
            }

            // The right wall runs straight from the invert's last point back to the crown's first
            // point. Index 0 is one tenth of the way along and index 9 is the crown start, so the
            // outline closes by repeating that point.
            hRWallX[9] = hCrownXV[0];

            hRWallY[9] = hCrownYV[0];

            hRWallX[0] = (hInvertX[19] + (hRWallX[9] - hInvertX[19]) / 10);

            hRWallY[0] = (hInvertY[19] + (hRWallY[9] - hInvertY[19]) / 10);

            for (int li = 1; li < 9; li++)
            {
                hRWallX[li] = hRWallX[li - 1] + (hRWallX[9] - hInvertX[19]) / 10;
                hRWallY[li] = hRWallY[li - 1] + (hRWallY[9] - hInvertY[19]) / 10;
            }

            return true;
        }

        /// <summary>
        /// Gives 81 points: 41 crown, 10 left wall, 20 invert and 10 right wall.
        /// </summary>
        private void combineCoord()
        {
            hCompleteX.Clear();
            hCompleteY.Clear();
            for (int i = 0; i < hCrownXV.Count; i++)
            {
                hCompleteX.Add(hCrownXV[i]);
                hCompleteY.Add(hCrownYV[i]);
            }

            for (int i = 0; i < 10; i++)
            {
                hCompleteX.Add(hLWallX[i]);
                hCompleteY.Add(hLWallY[i]);
            }

            for (int i = 0; i < 20; i++)
            {
                hCompleteX.Add(hInvertX[i]);
                hCompleteY.Add(hInvertY[i]);
            }

            for (int i = 0; i < 10; i++)
            {
                hCompleteX.Add(hRWallX[i]);
                hCompleteY.Add(hRWallY[i]);
            }
        }

        /// <summary>
        /// Orders 31 candidates upward: the corner up to near the crown end at 0–9, then crown
        /// points 40 down to 20 at 10–30, ending at the apex.
        /// </summary>
        private void createTopHeadIndex()
        {
            for(int li= 0; li < 10; li++)
            {
                hTopHeadingIndexX[li] = hLWallX[9 - li];
                hTopHeadingIndexY[li] = hLWallY[9 - li];
            }

            for (int li = 10; li < 31; li++)
            {
                hTopHeadingIndexX[li] = hCrownXV[50 - li];
                hTopHeadingIndexY[li] = hCrownYV[50 - li];
            }


        }

        /// <summary>
        /// topHeadingIndex is 0-based here, from 0 to 30, and picks entry 0 of the chord; entry 20
        /// is its mirror across CenterX. It relies on the index arrays, which the constructor fills
        /// only on success.
        /// </summary>
        public void createTopHeadCoord(int topHeadingIndex, double invertDish)
        {
            hTopHeadingX[0] = hTopHeadingIndexX[topHeadingIndex];
            hTopHeadingY[0] = hTopHeadingIndexY[topHeadingIndex];

            hTopHeadingX[20] = 2 * Props.CenterX - hTopHeadingX[0];
            hTopHeadingY[20] = hTopHeadingY[0];

            double lSideA1 = hTopHeadingX[20] - hTopHeadingX[0];

            // A dish below double epsilon gives a flat top heading.
            if (Math.Abs(invertDish) < 2.220446049250313E-16)
            {
                centreY = hTopHeadingY[0];

                for (int li = 1; li < 20; li++)
                {
                    hTopHeadingX[li] = hTopHeadingX[0] + lSideA1 * li / 20;
                    hTopHeadingY[li] = hTopHeadingY[0];
                }
                return;
            }

            // Same sag-circle construction as the invert. centreY ends up lR above the arc's
            // lowest point.
            double lR = (lSideA1 * lSideA1 / 4 + invertDish * invertDish) / (2 * invertDish);

            centreY = hTopHeadingY[0] - invertDish + lR;

            double[] lTA = new double[21];

            // Angles run from π + a down to π - a in 20 steps of a/10. Only indices 1 to 19 are
            // written, so the two ends keep their copied coordinates.
            lTA[0] = Math.PI + Math.Asin(lSideA1 / 2 / lR);

            for (int li = 1; li < 21; li++)
            {
                lTA[li] = lTA[li - 1] - (lTA[0] - Math.PI) / 10;
            }

            for (int li = 1; li < 20; li++)
            {
                hTopHeadingX[li] = Props.CenterX + lR * Math.Sin(lTA[li]);
                hTopHeadingY[li] = centreY + lR * Math.Cos(lTA[li]);
            }
        }
    }
}
