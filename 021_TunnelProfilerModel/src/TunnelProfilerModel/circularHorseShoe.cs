/*
 * Builds closed point outlines of two horseshoe tunnel profiles as parallel X and Y lists: a
 * circle cut off at a floor height with a flat or dished invert, and a crown arc joined by two
 * tangent wall arcs to a flat or dished invert. Each constructor runs createCoord, which checks
 * the parameters and on failure sets fail and warningMessage and stops; only on success does it
 * merge the segments into the Complete lists and fill the top-heading candidate table. A caller
 * then picks a candidate index and a dish depth for createTopHeadCoord, which fills a 21-point
 * top-heading line and sets centreY. Arcs use x = centre + r·sin(t), y = centre + r·cos(t), so t =
 * 0 is the top of a circle and t = π its bottom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace TunnelProfilerModel
{
    public class circularHorseShoe
    {
        CircularHorseshoeProp Props;

        public string warningMessage;
        public bool fail;

        /// <summary>
        /// Set by createTopHeadCoord: the Y of the dish circle's centre, or the Y of the line when
        /// the heading is flat.
        /// </summary>
        public double centreY;


        /// <summary>
        /// Crown points followed by invert points; the last invert point coincides with the first
        /// crown point, closing the outline.
        /// </summary>
        public List<double> ciCompleteX = new List<double>();
        public List<double> ciCompleteY = new List<double>();

        /// <summary>
        /// Filled by createTopHeadCoord with 21 points from the chosen candidate to its mirror.
        /// </summary>
        public double[] ciTopHeadingX = new double[21];
        public double[] ciTopHeadingY = new double[21];

        public List<double> ciCrownXV = new List<double>();
        public List<double> ciCrownYV = new List<double>();

        public List<double> ciInvertXV = new List<double>();//component of vector of the arc for the invert
        public List<double> ciInvertYV = new List<double>();


        /// <summary>
        /// createTopHeadIndex fills entries 0 to 19 from the left side of the crown; entries 20 to
        /// 30 stay 0.
        /// </summary>
        public double[] ciTopHeadingIndexX = new double[1 + 2 * 10 + 10];
        public double[] ciTopHeadingIndexY = new double[1 + 2 * 10 + 10];

        public circularHorseShoe(CircularHorseshoeProp props)
        {
            Props = props;
            warningMessage = "";
            // On failure the crown and invert lists are left empty and the combined and candidate
            // arrays are not filled.
            fail = !createCoord();
            if (!fail)
            {
                combineCoord();
                createTopHeadIndex();
            }
        }
        private bool createCoord()
        {
            ciCrownXV.Clear();
            ciCrownYV.Clear();

            ciInvertXV.Clear();
            ciInvertYV.Clear();

            // Keeps (R − H)/R inside [−1, 1] for Acos and R away from 0; for positive R this means
            // 0 ≤ H ≤ 2R.
            if (Math.Abs(Props.CRadius - Props.displayHeight) > Math.Abs(Props.CRadius) || Math.Abs(Props.CRadius) < 1e-9)
            {
                warningMessage = "CircularHorseShoe Warning1: Invalid Parameter";
                return false;
            }
            // theta1 is the angle from the top to where the floor cuts the circle, since y at
            // theta1 is CenterY + R − H. Example R = 5, H = 7.5: cosine −0.5, theta1 = 120
            // degrees, floor 2.5 below the centre, half-width 5·sin 120° ≈ 4.33.
            double theta1 = Math.Acos((Props.CRadius - Props.displayHeight) / Props.CRadius);
            double theta0 = theta1;
            List<double> timv = new List<double>();
            timv.Add(theta0);
            // 41 angles from theta1 down to −theta1 in steps of theta1/20: with 120 degrees, steps
            // of 6 degrees and index 20 at the top. The % keeps negative values negative, which
            // Sin and Cos accept.
            for (int i = 1; i <= 40; i++)
            {
                timv.Add((timv[i - 1] - theta0 / 20) % (2 * Math.PI));
            }
            for (int i = 0; i <= 40; i++)
            {
                // Positive angles lie right of CenterX, so the crown runs from the right floor
                // point over the top to the left one.
                ciCrownXV.Add(Props.CenterX + Props.CRadius * Math.Sin(timv[i]));
                ciCrownYV.Add(Props.CenterY + Props.CRadius * Math.Cos(timv[i]));
            }

            if (Math.Abs(Props.displayDish) < 2.220446049250313e-16)
            {
                for (int i = 0; i < 21; i++)
                {
                    ciInvertYV.Add(ciCrownYV[ciCrownYV.Count - 1]);
                }
                double xmax = ciCrownXV[0];
                // X steps by a twentieth of the floor width starting after the left floor point,
                // so the 20th point lands on the right floor point, crown[0]; with width 8.66 each
                // step is about 0.433.
                ciInvertXV.Add(ciCrownXV[ciCrownXV.Count - 1] + (xmax - ciCrownXV[ciCrownXV.Count - 1]) / 20);
                for (int i = 1; i < 20; i++)
                {
                    ciInvertXV.Add(ciInvertXV[i - 1] + (xmax - ciCrownXV[ciCrownXV.Count - 1]) / 20);
                }
            }
            else
            {
                // Radius of the circle through both floor ends that sags displayDish below them, r
                // = (c²/4 + d²)/(2d) with c the floor width. Example c = 8.66, d = 1: r ≈ (18.75 +
                // 1)/2 ≈ 9.87.
                double rad = ((2 * Props.CRadius * Math.Sin(theta1) * (2 * Props.CRadius * Math.Sin(theta1)) / 4 + Props.displayDish * Props.displayDish) / (2 * Props.displayDish));
                // The centre sits r above the dish bottom, which is d below the floor.
                double y = Props.CenterY + Props.CRadius - Props.displayHeight - Props.displayDish + rad;
                double temp1 = (2 * Props.CRadius * Math.Sin(theta1));
                // Angles from π + asin(c/2r), the left floor end, down in 20 equal steps to π −
                // asin(c/2r), the right end; theta[10] = π is the lowest point.
                double temp2 = (3.14159265358979311599796346854418516159057617187500 + Math.Asin((temp1 / 2) / rad));
                double[] theta = new double[21];
                theta[0] = temp2;
                for (int i = 1; i < 21; i++)
                {
                    theta[i] = theta[i - 1] - (temp2 - 3.14159265358979311599796346854418516159057617187500) / 10;
                }
                // theta[0] is skipped because the left end is already the crown's last point;
                // theta[20] gives the right end, which lands on crown[0].
                for (int i = 0; i < 20; i++)
                {
                    ciInvertXV.Add(Props.CenterX + rad * Math.Sin(theta[i + 1]));
                    ciInvertYV.Add(y + rad * Math.Cos(theta[i + 1]));
                }
            }

            return true;
        }
        private void combineCoord()
        {
            // Crown first, then invert: the outline runs from the right floor point over the top
            // to the left one, then along the invert back to the right.
            ciCompleteX.Clear();
            ciCompleteY.Clear();
            for (int i = 0; i < ciCrownXV.Count; i++)
            {
                ciCompleteX.Add(ciCrownXV[i]);
                ciCompleteY.Add(ciCrownYV[i]);
            }
            for (int i = 0; i < ciInvertXV.Count; i++)
            {
                ciCompleteX.Add(ciInvertXV[i]);
                ciCompleteY.Add(ciInvertYV[i]);
            }
        }

        private void createTopHeadIndex()
        {
            // Candidate 0 is crown[40], the left floor point, and candidate 19 is crown[21], one
            // step left of the apex; candidates climb the left side.
            for (int i = 0; i < 20; i++)
            {
                ciTopHeadingIndexX[i] = ciCrownXV[40 - i];
                ciTopHeadingIndexY[i] = ciCrownYV[40 - i];
            }
        }
        /// <summary>
        /// topHeadingIndex must point to a filled candidate. The end points are mirrored about
        /// CenterX, and the 19 interior points follow the dish arc between them, or a straight
        /// line when invertDish is zero.
        /// </summary>
        public void createTopHeadCoord(int topHeadingIndex, double invertDish)
        {
            ciTopHeadingX[0] = ciTopHeadingIndexX[topHeadingIndex];
            ciTopHeadingY[0] = ciTopHeadingIndexY[topHeadingIndex];
            ciTopHeadingX[20] = 2 * Props.CenterX - ciTopHeadingX[0];
            ciTopHeadingY[20] = ciTopHeadingY[0];

            // Heading width, positive when the start lies left of CenterX.
            double cx_ = (ciTopHeadingX[20] - ciTopHeadingX[0]);
            // A dish below double epsilon gives a flat top heading.
            if (Math.Abs(invertDish) < 2.220446049250313e-16)
            {
                centreY = ciTopHeadingY[0];
                for (int i = 1; i < 20; i++)
                {
                    ciTopHeadingX[i] = ciTopHeadingX[0] + cx_ * i / 20;
                    ciTopHeadingY[i] = ciTopHeadingY[0];
                }
                return;
            }
            // Same sagitta radius as the invert: width 8 and dish 1 give rad = (16 + 1)/2 = 8.5
            // and centreY 7.5 above the ends, so the lowest point, at CenterX, is 1 below them.
            double rad = ((cx_ * cx_ / 4 + invertDish * invertDish) / (2 * invertDish));
            centreY = ciTopHeadingY[0] - invertDish + rad;

            double[] theta = new double[21];
            // theta runs from π + asin(cx_/2/rad) down to π − asin(cx_/2/rad) with π at theta[10];
            // only indices 1 to 19 are written, since 0 and 20 hold the fixed end points.
            theta[0] = 3.14159265358979311599796346854418516159057617187500 + Math.Asin((cx_ / 2) / rad);
            for (int i = 1; i < 21; i++)
            {
                theta[i] = theta[i - 1] - (theta[0] - 3.14159265358979311599796346854418516159057617187500) / 10;
            }
            for (int i = 1; i < 20; i++)
            {
                ciTopHeadingX[i] = Props.CenterX + rad * Math.Sin(theta[i]);
                ciTopHeadingY[i] = centreY + rad * Math.Cos(theta[i]);
            }
        }

    }

    /// <summary>
    /// Same workflow as circularHorseShoe, but the crown circle meets, on each side, a wall arc of
    /// radius SRadius whose centre is SRadius − CRadius from the crown centre, so the two circles
    /// are tangent, and each wall ends at a floor of width displayWidth.
    /// </summary>
    public class curvedHorseShoe
    {
        private CurvedHorseshoeProp Props;

        public string warningMessage;
        public bool fail;

        public double centreY;

        /// <summary>
        /// 81 points: 41 crown, 10 left wall, 20 invert, 10 right wall; the last coincides with the
        /// first crown point.
        /// </summary>
        public List<double> chCompleteX = new List<double>();
        public List<double> chCompleteY = new List<double>();

        public double[] chTopHeadingX = new double[21];
        public double[] chTopHeadingY = new double[21];

        public List<double> chCrownXV = new List<double>();// component of vector of the arc
        public List<double> chCrownYV = new List<double>();

        public List<double> chLSideWallXV = new List<double>();// component of vector of the arc
        public List<double> chLSideWallYV = new List<double>();

        public List<double> chInvertYV = new List<double>();
        /// <summary>
        /// A fixed 20-slot array, while chInvertYV is a list; combineCoord pairs them by the Y
        /// count.
        /// </summary>
        public double[] chInvertXV = new double[1 * 20];


        public List<double> chRWallXV = new List<double>();// component of vector of the arc
        public List<double> chRWallYV = new List<double>();

        /// <summary>
        /// createTopHeadIndex fills all 31 entries, from the left floor point up to the apex.
        /// </summary>
        public double[] chTopHeadingIndexX = new double[1 + 2 * 10 + 10];
        public double[] chTopHeadingIndexY = new double[1 + 2 * 10 + 10];

        public curvedHorseShoe(CurvedHorseshoeProp props)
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
        

        private bool createCoord()
        {
            chCrownXV.Clear();
            chCrownYV.Clear();

            chLSideWallXV.Clear();
            chLSideWallYV.Clear();

            chInvertYV.Clear();

            chRWallXV.Clear();
            chRWallYV.Clear();

            // (ltx, lty) is the left floor point: half the width left of the centre, at height
            // CenterY + R − H.
            double ltx = Props.CenterX - Props.displayWidth / 2;
            double lty = Props.CenterY + Props.CRadius - Props.displayHeight;
            double temp = ((Props.CenterX - ltx) * (Props.CenterX - ltx) + (Props.CenterY - lty) * (Props.CenterY - lty));
            // A sum of squares, so this branch is not taken for finite inputs.
            if (temp < 0)
            {
                warningMessage = "CurvedHorseshoe Warning1: SQRT a negative";
                return false;
            }
            // magnitude is the distance from the crown centre to the left floor point; angle is
            // the slope of the line from that point to the centre, found with Atan over the run
            // W/2.
            double magnitude = Math.Sqrt((Props.CenterX - ltx) * (Props.CenterX - ltx) + (Props.CenterY - lty) * (Props.CenterY - lty));
            double angle = Math.Atan((Props.CenterY - lty) / (Props.CenterX - ltx));
            // Law of cosines in the triangle crown centre, wall centre, left floor point with
            // sides magnitude, S − R and S: the cosine of the angle at the crown centre must lie
            // in [−1, 1] before Acos.
            if (Math.Abs(magnitude * magnitude + (Props.SRadius - Props.CRadius) * (Props.SRadius - Props.CRadius) - Props.SRadius * Props.SRadius) > Math.Abs(2 * magnitude * (Props.SRadius - Props.CRadius)))
            {
                warningMessage = "CurvedHorseshoe Warning2: Invalid Parameter";
                return false;
            }
            double temp1 = Math.Acos((magnitude * magnitude + (Props.SRadius - Props.CRadius) * (Props.SRadius - Props.CRadius) - Props.SRadius * Props.SRadius) / (2 * magnitude * (Props.SRadius - Props.CRadius)));
            double temp2 = -1 * (3.14159265358979311599796346854418516159057617187500 - angle - temp1);
            // These angles put the left-wall centre at centre + (S − R)(cos temp2, sin temp2); the
            // right-wall centre is its mirror about CenterX at the same height.
            double antilytemp = 1.57079632679489655799898173427209258079528808593750 - temp2;
            double antiltytemp = 4.71238898038468967399694520281627774238586425781250 + temp2;
            double antiltx = Props.CenterX + (Props.SRadius - Props.CRadius) * Math.Sin(antilytemp);
            double antilty = Props.CenterY + (Props.SRadius - Props.CRadius) * Math.Cos(antilytemp);

            double antirtx = Props.CenterX + (Props.SRadius - Props.CRadius) * Math.Sin(antiltytemp);
            double antirty = Props.CenterY + (Props.SRadius - Props.CRadius) * Math.Cos(antiltytemp);

            List<double> timv = new List<double>();
            // The crown spans ±temp5 with temp5 = π/2 + temp2: crown[0] at +temp5 is the tangent
            // point with the right wall arc and crown[40] at −temp5 the one with the left, in 40
            // steps of temp5/20.
            double temp5 = (1.57079632679489655799898173427209258079528808593750 + temp2);
            timv.Add(temp5);
            for (int i = 1; i < 41; i++)
            {
                timv.Add((timv[i - 1] - temp5 / 20) % (2 * Math.PI));
            }

            // parameterized arch of the crown, [0,(totlal number of points =41) -1]
            for (int i = 0; i <= 40; i++)
            {
                chCrownXV.Add(Props.CenterX + Props.CRadius * Math.Sin(timv[i]));
            }
            for (int i = 0; i <= 40; i++)
            {
                chCrownYV.Add(Props.CenterY + Props.CRadius * Math.Cos(timv[i]));
            }

            // Same law of cosines for the angle at the wall centre between the crown centre and
            // the floor point; it also rejects a denominator 2S(S − R) near 0.
            if (Math.Abs(Props.SRadius * Props.SRadius + (Props.SRadius - Props.CRadius) * (Props.SRadius - Props.CRadius) - magnitude * magnitude) > Math.Abs(2 * Props.SRadius * (Props.SRadius - Props.CRadius)) || Math.Abs(2 * Props.SRadius * (Props.SRadius - Props.CRadius)) <= 1e-9)
            {
                warningMessage = "CurvedHorseShoe Warning3: Invalid Parameter";
                return false;
            }
            // bxv is a tenth of that angle, so the wall arc from tangent point to floor takes 10
            // steps.
            double bxv = Math.Acos((Props.SRadius * Props.SRadius + (Props.SRadius - Props.CRadius) * (Props.SRadius - Props.CRadius) - magnitude * magnitude) / (2 * Props.SRadius * (Props.SRadius - Props.CRadius))) / 10;
            // The tangent point lies on the line through both centres, so the same angle gives it
            // on both circles and the left wall continues from timv.Last(): 9 arc points from
            // −temp5 − bxv to −temp5 − 9·bxv.
            double ltyp = timv.Last() - bxv;
            List<double> stimv = new List<double>();
            stimv.Add(ltyp);
            for (int i = 1; i < 9; i++)
            {
                stimv.Add(stimv[i - 1] - bxv);
            }

            // parameterized arch of the left side wall, [0,(9) -1]
            for (int i = 0; i < 9; i++)
            {
                chLSideWallXV.Add(antiltx + Props.SRadius * Math.Sin(stimv[i]));
                chLSideWallYV.Add(antilty + Props.SRadius * Math.Cos(stimv[i]));
            }
            // the point at which the left wall meets the floor
            chLSideWallXV.Add(ltx);
            chLSideWallYV.Add(lty);


            //parameterized invert arch: for simplicity when dish = 0, we have repeated points
            if (Math.Abs(Props.displayDish) < 2.220446049250313e-16)
            {
                for (int i = 0; i < 20; i++)
                {
                    chInvertYV.Add(chLSideWallYV.Last());
                }

                // Flat invert: 20 X values in steps of displayWidth/20, from one step right of the
                // left floor point to the right floor point at CenterX + W/2, all at the floor
                // height.
                chInvertXV[20 - 1] = Props.CenterX + Props.displayWidth / 2;
                chInvertXV[0] = ltx + (chInvertXV[20 - 1] - ltx) / 20;
                for (int i = 1; i < 20 - 1; i++)
                {
                    chInvertXV[i] = chInvertXV[i - 1] + (chInvertXV[20 - 1] - ltx) / 20;
                }
            }
            else
            {
                // Radius of the circle through both floor points that sags displayDish below them;
                // y is its centre, rad above the dish bottom.
                double rad = ((Props.displayWidth * Props.displayWidth / 4 + Props.displayDish * Props.displayDish) / (2 * Props.displayDish));
                double y = rad + Props.CenterY + Props.CRadius - Props.displayHeight - Props.displayDish;
                // Guards Asin, which needs W/2 ≤ |rad|, and the division by rad.
                if (Math.Abs(Props.displayWidth / 2) > Math.Abs(rad) || Math.Abs(rad) < 1e-9)
                {
                    warningMessage = "CurvedHorseShoe Warning4: Invalid Parameter";
                    return false;
                }

                double temp6 = 3.14159265358979311599796346854418516159057617187500 + Math.Asin((Props.displayWidth / 2) / rad);
                double[] theta = new double[21];
                theta[0] = temp6;
                for (int i = 1; i < 21; i++)
                {
                    theta[i] = theta[i - 1] - (temp6 - 3.14159265358979311599796346854418516159057617187500) / 10;
                }
                // theta[1] to theta[20]: the left floor point is skipped, being the wall's last
                // point, and the arc ends on the right floor point.
                for (int i = 0; i < 20; i++)
                {
                    chInvertXV[i] = Props.CenterX + rad * Math.Sin(theta[i + 1]);
                    chInvertYV.Add(y + rad * Math.Cos(theta[i + 1]));
                }
            }
            
            double[] stimv2 = new double[10];
            // The right wall mirrors the left: stimv2[9] = temp5, the angle of crown[0], and
            // stimv2[0] = temp5 + 9·bxv, one step above the right floor point. Entries 0 to 8
            // become arc points rising toward the crown, and crown[0] is appended to close the
            // wall.
            stimv2[10 - 1] = timv.First();
            for (int i = 8; i >= 0; i--)
            {
                stimv2[i] = stimv2[i + 1] + bxv;
            }

            // parameterized arch of the right side wall: [0, (9)-1]
            for (int i = 0; i < 9; i++)
            {
                chRWallXV.Add(antirtx + Props.SRadius * Math.Sin(stimv2[i]));
                chRWallYV.Add(antirty + Props.SRadius * Math.Cos(stimv2[i]));
            }
            // the point at which the right wall meets the crown
            chRWallXV.Add(chCrownXV[ 0]);
            chRWallYV.Add(chCrownYV[0]);

            return true;
        }
        private void combineCoord()
        {
            chCompleteX.Clear();
            chCompleteY.Clear();
            // Order: crown from the right tangent point over the apex to the left, left wall down
            // to the floor, invert from left to right, right wall up to crown[0].
            for (int i = 0; i < chCrownXV.Count; i++)
            {
                chCompleteX.Add(chCrownXV[i]);
                chCompleteY.Add(chCrownYV[i]);
            }
            for (int i = 0; i < chLSideWallXV.Count; i++)
            {
                chCompleteX.Add(chLSideWallXV[i]);
                chCompleteY.Add(chLSideWallYV[i]);
            }
            for (int i = 0; i < chInvertYV.Count; i++)
            {
                chCompleteX.Add(chInvertXV[i]);
                chCompleteY.Add(chInvertYV[i]);
            }
            for (int i = 0; i < chRWallXV.Count; i++)
            {
                chCompleteX.Add(chRWallXV[i]);
                chCompleteY.Add(chRWallYV[i]);
            }
        }

        private void createTopHeadIndex()
        {
            // Candidates 0 to 9 are the left wall reversed, from the floor point (wall index 9)
            // upward; 10 to 30 are crown[40] down to crown[20], from the left tangent point up to
            // the apex.
            for (int i = 0; i < 20 - 10; i++)
            {
                chTopHeadingIndexX[i] = chLSideWallXV[20 - 10 - 1 - i];
                chTopHeadingIndexY[i] = chLSideWallYV[20 - 10 - 1 - i];
            }
            for (int i = 20 - 10; i < 31; i++)
            {
                chTopHeadingIndexX[i] = chCrownXV[40 + 10 - i];
                chTopHeadingIndexY[i] = chCrownYV[40 + 10 - i];
            }
        }
        /// <summary>
        /// topHeadingIndex must be within 0 to 30. A zero invertDish gives a straight top heading.
        /// </summary>
        public void createTopHeadCoord(int topHeadingIndex, double invertDish)
        {
            chTopHeadingX[0] = chTopHeadingIndexX[topHeadingIndex];
            chTopHeadingY[0] = chTopHeadingIndexY[topHeadingIndex];
            chTopHeadingX[20] = 2 * Props.CenterX - chTopHeadingX[0];
            chTopHeadingY[20] = chTopHeadingY[0];

            // Heading width; at candidate 30, the apex, the mirror is the same point and the width
            // is 0.
            double cx_ = (chTopHeadingX[20] - chTopHeadingX[0]);
            // A dish below double epsilon gives a flat top heading.
            if (Math.Abs(invertDish) < 2.220446049250313e-16)
            {
                centreY = chTopHeadingY[0];
                for (int i = 1; i < 20; i++)
                {
                    chTopHeadingX[i] = chTopHeadingX[0] + cx_ * i / 20;
                    chTopHeadingY[i] = chTopHeadingY[0];
                }
                return;
            }
            // Sagitta radius for this width and dish, with centreY rad above the dish bottom,
            // which lies invertDish below the end points.
            double rad = ((cx_ * cx_ / 4 + invertDish * invertDish) / (2 * invertDish));
            centreY = chTopHeadingY[0] - invertDish + rad;
            double[] theta = new double[21];
            // π sits at theta[10], the lowest point at CenterX; only indices 1 to 19 are written,
            // since 0 and 20 are the fixed end points.
            theta[0] = 3.14159265358979311599796346854418516159057617187500 + Math.Asin((cx_ / 2) / rad);
            for (int i = 1; i < 21; i++)
            {
                theta[i] = theta[i - 1] - (theta[0] - 3.14159265358979311599796346854418516159057617187500) / 10;
            }
            for (int i = 1; i < 20; i++)
            {
                chTopHeadingX[i] = Props.CenterX + rad * Math.Sin(theta[i]);
                chTopHeadingY[i] = centreY + rad * Math.Cos(theta[i]);
            }
        }
    }
}
