using System.Collections.Generic;
using devDept.Geometry;
using static System.Math;

namespace TunnelProfilerModel
{
    /// <summary>
    /// Builds a three-curve outline from crown, haunch and invert arcs; the top-heading floor is
    /// added afterwards through createTopHeadCoord.
    /// </summary>
    public class threeCurve
    {
        ThreeCurveProp Props;

        //output lists
        public List<double> tcCompleteX = new List<double>(), tcCompleteY = new List<double>();
        public double centreY;
        public string warningMessage;
        public bool fail;

        //variables for parameters auxiliary to range of values within individual functions
        public double[] tcTopHeadingX = new double[21], tcTopHeadingY = new double[21],
            tcCrownX = new double[41], tcCrownY = new double[41], tcLHaunchX = new double[15], tcLHaunchY = new double[15],
            tcInvertX = new double[21], tcInvertY = new double[21], tcRHaunchX = new double[15], tcRHaunchY = new double[15],
            tcTopHeadingIndexX = new double[35], tcTopHeadingIndexY = new double[35];


        /// <summary>
        /// The top-heading index is built only from valid curves, since it copies haunch and crown
        /// points.
        /// </summary>
        public threeCurve(ThreeCurveProp props)
        {
            Props = props;
            warningMessage = "";
            fail = !createCoord();
            if (!fail)
            {
                combineCoord();
                createTopHeadIndex();
            }
        }

        //function allowing creation of the three centre's coordinates - crown, left and right haunch, invert
        private bool createCoord()
        {
            double[] crownAngleV = new double[41];

            // Crown spans ±Arc/2 about vertical; 190 degrees gives ±95 degrees in forty steps.
            double crownAngleBegin = Utility.DegToRad(Props.Arc / 2);

            crownAngleV[0] = crownAngleBegin;

            for (int i = 1; i < 41; i++)
            {
                crownAngleV[i] = crownAngleV[i - 1] - crownAngleBegin / 20;
            }

            for (int i = 0; i < 41; i++)
            {
                tcCrownX[i] = Props.CenterX + Props.Radius * Sin(crownAngleV[i]);
                tcCrownY[i] = Props.CenterY + Props.Radius * Cos(crownAngleV[i]);
            }

            // The haunch centre sits on the crown's end radius, Haunch inward, so the arcs meet
            // tangentially.
            double lHCentreX = Props.CenterX + (Props.Radius - Props.Haunch) * Sin(crownAngleV[40]);
            double lHCentreY = Props.CenterY + (Props.Radius - Props.Haunch) * Cos(crownAngleV[40]);
            double[] lHAngleV = new double[15];

            // Rejects a haunch offset wider than the invert-minus-haunch radius (Asin out of
            // range) and equal invert and haunch radii (division by zero).
            if (Abs(lHCentreX - Props.CenterX) > Abs(Props.invert - Props.Haunch) || Abs(Props.invert - Props.Haunch) <= 0.000000001)
            {
                warningMessage = "ThreeCurve Warning1: Invalid Parameter";
                return false;
            }

            lHAngleV[0] = crownAngleV[40];
            lHAngleV[14] = -PI - Asin((lHCentreX - Props.CenterX) / (Props.invert - Props.Haunch));

            for (int i = 1; i < 14; i++)
            {
                lHAngleV[i] = lHAngleV[i - 1] + (lHAngleV[14] - lHAngleV[0]) / 14;
            }

            for (int i = 0; i < 15; i++)
            {
                tcLHaunchX[i] = lHCentreX + Props.Haunch * Sin(lHAngleV[i]);
                tcLHaunchY[i] = lHCentreY + Props.Haunch * Cos(lHAngleV[i]);
            }


            // The invert centre height needs a square root, so a negative radicand is rejected
            // here.
            if ((Props.invert - Props.Haunch) * (Props.invert - Props.Haunch) - (lHCentreX - Props.CenterX) * (lHCentreX - Props.CenterX) < 0)
            {
                warningMessage = "ThreeCurve Warning2: SQRT a negative";
                return false;
            }

            double iCentreX = Props.CenterX;
            double iCentreY = lHCentreY + Sqrt((Props.invert - Props.Haunch) * (Props.invert - Props.Haunch) - (lHCentreX - Props.CenterX)
                * (lHCentreX - Props.CenterX));
            double[] iAngleV = new double[21];

            iAngleV[0] = lHAngleV[14];

            for (int i = 1; i < 21; i++)
            {
                // Ten steps of (π + start angle)/10 reach −π−start after twenty steps, mirroring
                // the left haunch end.
                iAngleV[i] = iAngleV[i - 1] - (PI + iAngleV[0]) / 10;
            }

            for (int i = 0; i < 21; i++)
            {
                tcInvertX[i] = iCentreX + Props.invert * Sin(iAngleV[i]);
                tcInvertY[i] = iCentreY + Props.invert * Cos(iAngleV[i]);
            }

            // The right haunch is the left mirrored about CenterX.
            double rHCentreX = 2 * Props.CenterX - lHCentreX;
            double rHCentreY = lHCentreY;
            double[] rHAngleV = new double[15];

            // 2π is added so the right haunch angles climb continuously up to the crown start
            // angle.
            rHAngleV[0] = 2 * PI + iAngleV[20];
            rHAngleV[14] = crownAngleV[0];

            for (int i = 1; i < 14; i++)
            {
                rHAngleV[i] = rHAngleV[i - 1] + (rHAngleV[14] - rHAngleV[0]) / 14;
            }
            for (int i = 0; i < 15; i++)
            {
                tcRHaunchX[i] = rHCentreX + Props.Haunch * Sin(rHAngleV[i]);
                tcRHaunchY[i] = rHCentreY + Props.Haunch * Cos(rHAngleV[i]);
            }
            return true;
        }
        //Function combines the 4 sections that make up individual areas of the three centre's shape
        //The sections are arranged from crown -> left haunch -> invert -> right haunch
        //Output is single list of x and y value pairs that craft a smooth polyline creating the shape
        private void combineCoord()
        {
            tcCompleteX.Clear();
            tcCompleteY.Clear();

            for (int i = 0; i < 41; i++)
            {
                tcCompleteX.Add(tcCrownX[i]);
                tcCompleteY.Add(tcCrownY[i]);
            }

            for (int i = 0; i < 15; i++)
            {
                tcCompleteX.Add(tcLHaunchX[i]);
                tcCompleteY.Add(tcLHaunchY[i]);
            }

            for (int i = 0; i < 21; i++)
            {
                tcCompleteX.Add(tcInvertX[i]);
                tcCompleteY.Add(tcInvertY[i]);
            }

            for (int i = 0; i < 15; i++)
            {
                tcCompleteX.Add(tcRHaunchX[i]);
                tcCompleteY.Add(tcRHaunchY[i]);
            }
        }
        //Function that creates index used for completing the final part of the three centre's coordinates - top heading index
        private void createTopHeadIndex()
        {
            for (int i = 0; i < 15; i++)
            {
                tcTopHeadingIndexX[i] = tcLHaunchX[14 - i];
                tcTopHeadingIndexY[i] = tcLHaunchY[14 - i];
            }
            for (int i = 15; i < 35; i++)
            {
                // Indexes 15–34 take crown points 39 down to 20, so the list runs from the left
                // haunch bottom up to the crown top.
                tcTopHeadingIndexX[i] = tcCrownX[54 - i];
                tcTopHeadingIndexY[i] = tcCrownY[54 - i];
            }
        }
        //Function used for creating the final part of the three centre's coordinates - top heading index
        //It is executed by the user during the geometry function, before the construction of the shape
        public void createTopHeadCoord(int topHeadingIndex, double invertDish)
        {
            //value for topHeadingIndex is determined based on the invert dish value provided by the user
            tcTopHeadingX[0] = tcTopHeadingIndexX[topHeadingIndex - 1];
            tcTopHeadingY[0] = tcTopHeadingIndexY[topHeadingIndex - 1];

            tcTopHeadingX[tcTopHeadingX.Length - 1] = 2 * Props.CenterX - tcTopHeadingX[0];
            tcTopHeadingY[tcTopHeadingY.Length - 1] = tcTopHeadingY[0];

            double h = tcTopHeadingX[tcTopHeadingX.Length - 1] - tcTopHeadingX[0];
            // A dish below double epsilon gives a flat top heading.
            if (Abs(invertDish) < 2.220446049250313E-16)
            {
                centreY = tcTopHeadingY[0];
                for (int i = 1; i < tcTopHeadingX.Length - 1; i++)
                {
                    tcTopHeadingX[i] = tcTopHeadingX[0] + h * i / (tcTopHeadingX.Length - 1);
                    tcTopHeadingY[i] = tcTopHeadingY[0];
                }
                return;
            }
            // Radius of the dish arc through both ends with sag invertDish: r = (h²/4 + d²)/(2d);
            // span 8 and dish 1 give r = 8.5.
            double r2 = (((h * h) / 4) + (invertDish * invertDish)) / (2 * invertDish);

            centreY = tcTopHeadingY[0] - invertDish + r2;

            double[] tcTopHeadAngleV = new double[tcTopHeadingX.Length];

            // The arc spans ±Asin(h/2r) about π, split into twenty steps; only interior points are
            // computed, as the ends are already set.
            tcTopHeadAngleV[0] = (PI) + Asin(h / 2 / r2);

            for (int i = 1; i < tcTopHeadingX.Length; i++)
            {
                tcTopHeadAngleV[i] = tcTopHeadAngleV[i - 1] - ((tcTopHeadAngleV[0] - PI) / 10);
            }

            for (int i = 1; i < tcTopHeadingX.Length - 1; i++)
            {
                tcTopHeadingX[i] = Props.CenterX + r2 * Sin(tcTopHeadAngleV[i]);
                tcTopHeadingY[i] = centreY + r2 * Cos(tcTopHeadAngleV[i]);
            }

        }
    }
}
