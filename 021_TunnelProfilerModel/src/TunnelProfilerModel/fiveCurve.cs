/*
 * Builds the outline of a five-curve tunnel profile from its radii, overall height and width, and
 * centre, as one list of X and Y coordinates. The constructor runs createCoord, which finds the
 * centres of the crown, shoulder, sidewall, haunch and invert arcs from tangency conditions and
 * samples each arc into its own array. Only if that succeeds does combineCoord join the arrays
 * into fcCompleteX and fcCompleteY. On failure fail is true, warningMessage names the failed
 * check, and the lists stay empty. createTopHeadCoord can be called afterwards to fill
 * topHeadingX/Y and centreY with a flat or dished chord across the profile.
 */
using System;
using System.Collections.Generic;

namespace TunnelProfilerModel
{
    public class fiveCurve
    {
        private FiveCurveProp Props;
        public string warningMessage;
        public bool fail;

        public List<double> fcCompleteX = new List<double>();
        public List<double> fcCompleteY = new List<double>();

        /// <summary>
        /// Twenty-one top-heading points: both ends plus 19 interior points. Only
        /// createTopHeadCoord fills them.
        /// </summary>
        public double[] topHeadingX = new double[21];
        public double[] topHeadingY = new double[21];

        /// <summary>
        /// Segment arrays in outline order. With the closure point they give 141 entries in the
        /// combined lists. Each segment leaves out any angle that the segment before it already
        /// sampled, so no tangent point appears twice.
        /// </summary>
        public double[] crownX = new double[41];
        public double[] crownY = new double[41];
        public double[] rShoulderX = new double[10];
        public double[] rShoulderY = new double[10];
        public double[] rsideWallX = new double[19];
        public double[] rsideWallY = new double[19];
        public double[] rHaunchX = new double[11];
        public double[] rHaunchY = new double[11];
        public double[] invertX = new double[20];
        public double[] invertY = new double[20];
        public double[] lHaunchX = new double[10];
        public double[] lHaunchY = new double[10];
        public double[] lSideWallX = new double[20];
        public double[] lSideWallY = new double[20];
        public double[] lShoulderX = new double[9];
        public double[] lShoulderY = new double[9];
        private double closureX;
        private double closureY;

        /// <summary>
        /// Sixty candidate top-heading end points, filled by createTopHeadIndex.
        /// </summary>
        public double[] topHeadingIndexX = new double[60];
        public double[] topHeadingIndexY = new double[60];

        /// <summary>
        /// Y of the top-heading arc's centre, or the chord's own Y when the dish is flat.
        /// </summary>
        public double centreY;

        public fiveCurve(FiveCurveProp props)
        {
            Props = props;
            warningMessage = "";
            // createCoord fills the segment arrays, and combineCoord runs only when it succeeds.
            // After a failure, the arrays that were not yet reached still hold zeros.
            fail = !createCoord();
            if (!(fail))
            {
                combineCoord();
            }
        }

        private bool createCoord()
        {
            // Y of the invert arc's centre. CenterY + Crown is the crown top, the invert bottom
            // lies Height below that, and the centre is one invert radius above the bottom. For
            // example, CenterY 0, Crown 5, Height 9 and invert 12 give 0 + 5 - 9 + 12 = 8.
            double lCenterY = Props.CenterY + Props.Crown - Props.Height + Props.invert;

            // The same construction gives the height of the sidewall arcs' centres, using
            // SidewallAxis in place of the invert radius.
            double lsideCenterY = Props.CenterY + Props.Crown - Props.Height + Props.SidewallAxis;

            // X of a sidewall circle's centre, one Sidewall radius inside the edge at CenterX -
            // Width/2. OppSidewalTX mirrors it across CenterX.
            double SidewallTX = Props.CenterX - Props.Width / 2 + Props.Sidewall;

            double OppSidewalTX = Props.CenterX + Props.Width / 2 - Props.Sidewall;

            // For internally tangent circles the distance between centres is the difference of the
            // radii. The sidewall-to-shoulder distance is Sidewall - Shoulder, and the
            // crown-to-shoulder distance is Crown - Shoulder.
            double SOverC = Props.Sidewall - Props.Shoulder;

            double COverS = Props.Crown - Props.Shoulder;

            if ((Props.CenterX - SidewallTX) * (Props.CenterX - SidewallTX) + (Props.CenterY - lsideCenterY) * (Props.CenterY - lsideCenterY) < 0)
            {
                warningMessage = "FiveCurve Warning1: SQRT a negative.";
                return false;
            }

            // Distance from the crown centre to the sidewall centre at SidewallTX. Together with
            // the two radius differences, it gives the three sides of the crown–shoulder–sidewall
            // centre triangle.
            double lav3 = Math.Sqrt((Props.CenterX - SidewallTX) * (Props.CenterX - SidewallTX) + (Props.CenterY - lsideCenterY) * (Props.CenterY - lsideCenterY));

            // Rejects inputs that would put the cosine below outside [-1, 1], where Math.Acos
            // returns NaN, and inputs with a near-zero denominator.
            if (Math.Abs(COverS * COverS + lav3 * lav3 - SOverC * SOverC) > Math.Abs(2 * COverS * lav3) || Math.Abs(2 * COverS * lav3)<= 0.000000001)
            {
                warningMessage = "FiveCurve Warning2: Invalid Parameter.";
                return false;
            }
            if (Math.Abs(COverS * COverS + lav3 * lav3 - SOverC * SOverC) > Math.Abs(2 * COverS * lav3) || Math.Abs(2 * COverS * lav3) < 0.000000001)
            {
                warningMessage = "FiveCurve Warning3: Invalid Parameter.";
                return false;
            }

            // Law of cosines: the angle at the crown centre between the direction to the sidewall
            // centre and the direction to the shoulder centre.
            double lav1 = Math.Acos((COverS * COverS + lav3 * lav3 - SOverC * SOverC)/((2 * COverS) * lav3));

            // The azimuth from the crown centre to the sidewall centre, turned by lav1, points at
            // the shoulder centre.
            double lav2 = azimuth(SidewallTX - Props.CenterX, lsideCenterY - Props.CenterY) - lav1;

            double invHaunch = Props.invert - Props.Haunch;

            double sideHaunch = Props.Sidewall - Props.Haunch;

            if ((SidewallTX - Props.CenterX) * (SidewallTX - Props.CenterX) + (lsideCenterY - lCenterY) * (lsideCenterY - lCenterY) < 0)
            {
                warningMessage = "FiveCurve Warning4: SQRT a negative";
                return false;
            }

            // Distance from the sidewall centre to the invert centre. With sideHaunch and
            // invHaunch it forms the triangle that places the haunch centre.
            double lav4 = Math.Sqrt((SidewallTX - Props.CenterX) * (SidewallTX - Props.CenterX) + (lsideCenterY - lCenterY) * (lsideCenterY - lCenterY));

            if (sideHaunch * sideHaunch + lav4 * lav4 - invHaunch * invHaunch > 2 * sideHaunch * lav4 || Math.Abs(2 * sideHaunch * lav4) < 0.000000001)
            {
                warningMessage = "FiveCurve warning5: Invalid Parameter.";
                return false;
            }

            // Law of cosines again: the angle at the sidewall centre between the invert centre and
            // the haunch centre.
            double lav5 = Math.Acos((sideHaunch * sideHaunch + lav4 * lav4 - invHaunch * invHaunch)/((2 * sideHaunch) * lav4));

            // The azimuth from the sidewall centre to the invert centre, turned by lav5, points at
            // the haunch centre.
            double lav6 = azimuth(Props.CenterX - SidewallTX, lCenterY - lsideCenterY) - lav5;

            // Shoulder-arc centre: the crown centre moved Crown - Shoulder along lav2.
            // rShoulderBottomX mirrors it across CenterX, and both centres share rShoulderTopY.
            double rShoulderTopX = Props.CenterX + (Props.Crown - Props.Shoulder) * Math.Sin(lav2);

            double rShoulderTopY = Props.CenterY + (Props.Crown - Props.Shoulder) * Math.Cos(lav2);

            double rShoulderBottomX = 2 * Props.CenterX - rShoulderTopX;

            // Haunch-arc centre: the sidewall centre moved Sidewall - Haunch along lav6.
            // rHaunchInvertX is its mirror.
            double rSideHaunchX = SidewallTX + (Props.Sidewall - Props.Haunch) * Math.Sin(lav6);

            double rSideHaunchY = lsideCenterY + (Props.Sidewall - Props.Haunch) * Math.Cos(lav6);

            double rHaunchInvertX = 2 * Props.CenterX - rSideHaunchX;

            double[] crownXA = new double[41];

            // Determine rCrown Angle listed as azimuth
            double rCrownAngle = Math.Atan2(rShoulderTopX - Props.CenterX, rShoulderTopY - Props.CenterY);
            // The crown angles run evenly from rCrownAngle to -rCrownAngle in 40 steps, so the
            // crown is symmetric about the vertical through the centre. For rCrownAngle 0.4 the
            // step is 0.02, so index 39 is -0.38 and index 1 is 0.38.
            crownXA[0] = rCrownAngle;
            crownXA[40] = -rCrownAngle;
            for (int lcounter = 39; lcounter > 0; lcounter--)
            {
                crownXA[lcounter] = crownXA[lcounter + 1] - (crownXA[40] - rCrownAngle) / 40;
            }

            for (int li = 0; li < 41; li++)
            {
                crownX[li] = Props.CenterX + Props.Crown * Math.Sin(crownXA[li]);
                crownY[li] = Props.CenterY + Props.Crown * Math.Cos(crownXA[li]);
            }

            double[] r2A = new double[10];
            // Direction from the OppSidewalTX sidewall centre to the mirrored shoulder centre,
            // which gives the shoulder/sidewall tangency. The 10 samples step back toward
            // crownXA[40] but stop one step short, so the crown's last point is not repeated.
            double r2A1 = Math.Atan2(rShoulderBottomX - OppSidewalTX, rShoulderTopY - lsideCenterY);
            r2A[9] = r2A1;
            for(int lcounter = 8; lcounter >= 0; lcounter--)
            {
                r2A[lcounter] = r2A[lcounter + 1] - (r2A1 - crownXA[40]) / 10;
            }

            for(int li = 0; li < 10; li++)
            {
                rShoulderX[li] = rShoulderBottomX + Props.Shoulder * Math.Sin(r2A[li]);
                rShoulderY[li] = rShoulderTopY + Props.Shoulder * Math.Cos(r2A[li]);
            }

            // Angle of the sidewall/haunch tangency on the OppSidewalTX side. The 19 samples leave
            // out both ends: r3A[0] is r2A1 plus one twentieth of the span, and r3A[18] is r3A1
            // minus one twentieth.
            double r3A1 = Math.Atan2(rHaunchInvertX - OppSidewalTX, rSideHaunchY - lsideCenterY);
          
            double[] r3A = new double[19];
            r3A[18] = r3A1 - (r3A1 - r2A1) / 20;
            for (int lcounter = 17; lcounter >= 0; lcounter--)
            {
                r3A[lcounter] = r3A[lcounter + 1] - (r3A1 - r2A1) / 20;
            }

            for (int li = 0; li < 19; li++)
            {
                rsideWallX[li] = OppSidewalTX + Props.Sidewall * Math.Sin(r3A[li]);
                rsideWallY[li] = lsideCenterY + Props.Sidewall * Math.Cos(r3A[li]);
            }

            // Angle of the haunch/invert tangency, measured from the invert centre.
            double r4A1 = Math.Atan2(rHaunchInvertX - Props.CenterX, rSideHaunchY - lCenterY);

            double[] r4A = new double[11];

            // The first haunch point is the sidewall/haunch tangency taken on the sidewall circle.
            // The other ten lie on the haunch circle, from one tenth past r3A1 up to r4A1.
            r4A[0] = r3A1;
            r4A[10] = r4A1;
            for (int lcounter = 9; lcounter >= 1; lcounter--)
            {
                r4A[lcounter] = r4A[lcounter + 1] - (r4A1 - r3A1) / 10;
            }

            rHaunchX[0] = OppSidewalTX + Props.Sidewall * Math.Sin(r4A[0]);
            rHaunchY[0] = lsideCenterY + Props.Sidewall * Math.Cos(r4A[0]);
            for (int lcounter = 1; lcounter < 11; lcounter++)
            {
                rHaunchX[lcounter] = rHaunchInvertX + Props.Haunch * Math.Sin(r4A[lcounter]);
                rHaunchY[lcounter] = rSideHaunchY + Props.Haunch * Math.Cos(r4A[lcounter]);
            }

            // Mirroring an azimuth across the vertical gives -θ. Adding 2π keeps the result above
            // r4A1, so the invert steps through π along the bottom. For r4A1 = 2.8, lA1 is about
            // 3.483 and each of the 20 steps is about 0.034, with the first sample one step past
            // r4A1.
            double lA1 = 2 * Math.PI - r4A1;

            double[] lA = new double[20];
            lA[19] = lA1;
            for (int lcounter = 18; lcounter >= 0; lcounter--)
            {
                lA[lcounter] = lA[lcounter + 1] - (lA1 - r4A1) / 20;
            }

            for (int li = 0; li < 20; li++)
            {
                invertX[li] = Props.CenterX + Props.invert * Math.Sin(lA[li]);
                invertY[li] = lCenterY + Props.invert * Math.Cos(lA[li]);
            }

            // Mirror of r3A1. The left haunch runs on the circle around the haunch centre, from
            // one tenth past lA1 to l2A1.
            double l2A1 = Math.PI * 2 - r3A1;

            double[] l2A = new double[10];
            l2A[9] = l2A1;
            for (int lcounter = 8; lcounter >= 0; lcounter--)
            {
                l2A[lcounter] = l2A[lcounter + 1] - (l2A1 - lA1) / 10;
            }

            for (int li = 0; li < 10; li++)
            {
                lHaunchX[li] = rSideHaunchX + Props.Haunch * Math.Sin(l2A[li]);
                lHaunchY[li] = rSideHaunchY + Props.Haunch * Math.Cos(l2A[li]);
            }

            // Mirror of r2A1. The 20 left-sidewall samples lie on the circle at SidewallTX, from
            // one twentieth past l2A1 up to l3A1.
            double l3A1 = Math.PI * 2 - r2A1;
           
            double[] l3A = new double[20];
            l3A[19] = l3A1;
            for (int lcounter = 18; lcounter >= 0; lcounter--)
            {
                l3A[lcounter] = l3A[lcounter + 1] - (l3A1 - l2A1) / 20;
            }

            for (int li = 0; li < 20; li++)
            {
                lSideWallX[li] = SidewallTX + Props.Sidewall * Math.Sin(l3A[li]);
                lSideWallY[li] = lsideCenterY + Props.Sidewall * Math.Cos(l3A[li]);
            }

            // The crown's start angle is raised by 2π so it sits above l3A1 and the left shoulder
            // can step forward to it. The closure point is the left shoulder circle at this angle,
            // on the ray from the centre along which the crown's first point was placed.
            double lA1_1 = Math.PI * 2 + crownXA[0]; // corresponds to CrownXA[0]

            closureX = rShoulderTopX + Props.Shoulder * Math.Sin(lA1_1);
            closureY = rShoulderTopY + Props.Shoulder * Math.Cos(lA1_1);

            double[] lA3 = new double[9];
            // The nine samples leave out both l3A1 and lA1_1; the closure point supplies the end.
            lA3[8] = lA1_1 - (lA1_1 - l3A1) / 10;
            for (int lcounter = 7; lcounter >= 0; lcounter--)
            {
                lA3[lcounter] = lA3[lcounter + 1] - ((lA1_1 - l3A1) / 10);
            }

            for (int li = 0; li < 9; li++)
            {
                lShoulderX[li] = rShoulderTopX + Props.Shoulder * Math.Sin(lA3[li]);
                lShoulderY[li] = rShoulderTopY + Props.Shoulder * Math.Cos(lA3[li]);
            }

            return true;
        }

        private void combineCoord()
        {
            // Cleared first so that a repeated call does not append a second outline.
            fcCompleteX.Clear();
            fcCompleteY.Clear();

            for (int i = 0; i < 41; i++)
            {
                fcCompleteX.Add(crownX[i]);
                fcCompleteY.Add(crownY[i]);
            }

            for (int i = 0; i < 10; i++)
            {
                fcCompleteX.Add(rShoulderX[i]);
                fcCompleteY.Add(rShoulderY[i]);
            }

            for (int i = 0; i < 19; i++)
            {
                fcCompleteX.Add(rsideWallX[i]);
                fcCompleteY.Add(rsideWallY[i]);
            }

            for (int i = 0; i < 11; i++)
            {
                fcCompleteX.Add(rHaunchX[i]);
                fcCompleteY.Add(rHaunchY[i]);
            }

            for (int i = 0; i < 20; i++)
            {
                fcCompleteX.Add(invertX[i]);
                fcCompleteY.Add(invertY[i]);
            }

            for (int i = 0; i < 10; i++)
            {
                fcCompleteX.Add(lHaunchX[i]);
                fcCompleteY.Add(lHaunchY[i]);
            }

            for (int i = 0; i < 20; i++)
            {
                fcCompleteX.Add(lSideWallX[i]);
                fcCompleteY.Add(lSideWallY[i]);
            }

            for (int i = 0; i < 9; i++)
            {
                fcCompleteX.Add(lShoulderX[i]);
                fcCompleteY.Add(lShoulderY[i]);
            }

            // The closure point goes last, so the list ends where the outline comes back to the
            // crown.
            fcCompleteX.Add(closureX);
            fcCompleteY.Add(closureY);
        }

        /// <summary>
        /// Lays out 60 candidates walking up the OppSidewalTX side, each segment reversed. Haunch
        /// points 10 to 0 go at 0–10, sidewall 18 to 0 at 11–29, shoulder 9 to 0 at 30–39, and
        /// crown 40 to 21 at 40–59. The apex, crownX[20], is not included.
        /// </summary>
        private void createTopHeadIndex()
        {
            for (int li = 0; li < 11; li++)
            {
                topHeadingIndexX[li] = rHaunchX[10 - li];
                topHeadingIndexY[li] = rHaunchY[10 - li];
            }

            for (int li = 11; li < 30; li++)
            {
                topHeadingIndexX[li] = rsideWallX[29 - li];
                topHeadingIndexY[li] = rsideWallY[29 - li];
            }

            for (int li = 30; li < 40; li++)
            {
                topHeadingIndexX[li] = rShoulderX[39 - li];
                topHeadingIndexY[li] = rShoulderY[39 - li];
            }

            for (int li = 40; li < 60; li++)
            {
                topHeadingIndexX[li] = crownX[80 - li]; 
                topHeadingIndexY[li] = crownY[80 - li];
            }

        }
        /// <summary>
        /// topHeadingIndex is 1-based: 1 picks entry 0 and 60 picks the last entry, and any other
        /// value throws IndexOutOfRangeException. The index arrays are rebuilt from the segment
        /// arrays on each call, so the points are meaningful only when fail is false.
        /// </summary>
        public void createTopHeadCoord(int topHeadingIndex, double invertDish)
        {
            createTopHeadIndex();

            topHeadingX[20] = topHeadingIndexX[topHeadingIndex - 1];
            topHeadingY[20] = topHeadingIndexY[topHeadingIndex - 1];

            // The other end is mirrored across CenterX at the same height. lSideA1 is the signed
            // chord from index 0 to index 20.
            topHeadingX[0] = 2 * Props.CenterX - topHeadingX[20];
            topHeadingY[0] = topHeadingY[20];

            double lSideA1 = topHeadingX[20] - topHeadingX[0];

            // A dish below double epsilon gives a flat top heading.
            if (Math.Abs(invertDish) < 2.220446049250313E-16)
            {
                centreY = topHeadingY[0];

                for (int li = 1; li < 20; li++)
                {
                    topHeadingX[li] = topHeadingX[0] + lSideA1 * li / 20;
                    topHeadingY[li] = topHeadingY[0];
                }
                return;
            }

            // Radius of a circle through both ends with sag invertDish, from r = (c²/4 + d²)/(2d).
            // For example, chord 8 and dish 1 give (16 + 1)/2 = 8.5.
            double lR = (lSideA1 * lSideA1 / 4 + invertDish * invertDish)/(2 * invertDish);

            // The centre sits lR above the arc's lowest point, which lies invertDish below the two
            // ends.
            centreY = topHeadingY[0] - invertDish + lR;

            double[] lTA = new double[21];

            // End angles on that circle. Because sin(π + a) = -sin a, lTA0 gives the end at
            // CenterX - lSideA1/2, and lTA20 gives the other end.
            double lTA0 = Math.PI + Math.Asin((lSideA1 / 2)/lR);

            double lTA20 = Math.PI - Math.Asin((lSideA1 / 2)/lR);

            lTA[0] = lTA0;
            lTA[20] = lTA20;
            // Steps from lTA20 back toward lTA0 in twentieths. Only indices 1 to 19 are written,
            // so the two ends keep their exact copied coordinates.
            for (int li = 19; li >= 1; li--)
            {
                lTA[li] = lTA[li + 1] - (lTA[20] - lTA[0]) / 20;
            }

            for (int li = 1; li < 20; li++)
            {
                topHeadingX[li] = Props.CenterX + lR * Math.Sin(lTA[li]);
                topHeadingY[li] = centreY + lR * Math.Cos(lTA[li]);
            }
        }
        /// <summary>
        /// Atan2 already gives an azimuth from +Y. This shifts it by 2π in the upper-left
        /// quadrant, so results there lie outside (-π, π].
        /// </summary>
        public static double azimuth(double dX, double dY)
        {
            double Az = Math.Atan2(dX, dY);
            if (dX < 0 && dY > 0)
                Az += 2 * Math.PI;
            return Az;
        }
    }
}
