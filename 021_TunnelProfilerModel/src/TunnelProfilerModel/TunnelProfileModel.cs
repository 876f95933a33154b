/*
 * Builds the closed outline and optional top heading of a tunnel cross-section from a
 * ProfileProperties object. useParameters hands the properties to getProfileSampling, which calls
 * generateRawSamples; that method picks one of seven samplers by profile name. Each sampler builds
 * a geometry object, copies its coordinate arrays into ordered sections and returns that object's
 * warning message. getProfileSampling joins the sections, rotates the loop to start at its highest
 * point, closes it, and reverses it when its first non-straight turn is clockwise. useParameters
 * then fits curves within a tolerance from getTolerance and stores the curves, composite curves
 * and vertex tuples in public properties, whose curves Dispose releases.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;


namespace TunnelProfilerModel
{
    /// <summary>
    /// Holds the curves built by the latest useParameters call; an instance owns those curve
    /// entities until Dispose.
    /// </summary>
    public class TunnelProfileModel : IDisposable
    {
        /// <summary>
        /// Fraction of the profile's extent that getTolerance returns as the fitting tolerance; for
        /// a 12 m extent it gives 0.024.
        /// </summary>
        public const double RELATIVE_EPSILON = 0.002;

        // Variables to store the actual geometric properties of the 
        // Model for all the available tunnel profiles
        public Curve OuterCurve { get; private set; } = null;
        /// <summary>
        /// Vertex coordinates of the regenerated outer curve as (X, Y, Z) tuples, filled by
        /// useParameters after a successful sampling.
        /// </summary>
        public IList<Tuple<double, double, double>> OuterPoints { get; private set; } = null;
        /// <summary>
        /// Segments of the outer curve split at its discontinuities, grouped as one composite
        /// curve.
        /// </summary>
        public CompositeCurve OuterCompositeCurve { get; private set; } = null;
        public Curve TopHeadingCurve { get; private set; } = null;
        public CompositeCurve TopHeadingCompositeCurve { get; private set; } = null;
        public IList<Tuple<double, double, double>> TopHeadingPoints { get; private set; } = null;
        /// <summary>
        /// The properties last passed to useParameters; stored before sampling, so they are set
        /// even when sampling reports an error.
        /// </summary>
        public ProfileProperties Parameters { get; private set; }

        public Color OuterCurveColor { get { return Colors.DarkRed; } }
        public Color TopHeadingCurveColor { get { return Colors.Blue; } }


        
        /// <summary>
        /// Drops the four curve references; OuterPoints, TopHeadingPoints and Parameters keep their
        /// values.
        /// </summary>
        public void reset()
        {
            TopHeadingCurve = null;
            OuterCurve = null;
            OuterCompositeCurve = null;
            TopHeadingCompositeCurve = null;
        }

        #region rawsamplers
        // There are 7 different tunnel profiles available each needs to be handled different

        private static string squarecav(SquareCavernProp props, out List<List<Point3D>> rawSamples, out List<Point3D> topHeadingSamples)
        {
            // Every sampler returns the geometry object's warningMessage. When fail is set it
            // returns before adding sections, so rawSamples stays an empty list and
            // topHeadingSamples stays null.
            rawSamples = new List<List<Point3D>>();
            topHeadingSamples = null;

            squareCavern cav = new squareCavern(props);

            if(cav.fail)
                return cav.warningMessage;

            // Four sections from the crown, break-point, invert and right-wall arrays in that
            // order.
            for (int i = 0; i < 4; i++)
                rawSamples.Add(new List<Point3D>());

            for (int i = 0; i < cav.scCrownXV.Count; i++)
                rawSamples[0].Add(new Point3D(cav.scCrownXV[i], cav.scCrownYV[i], 0));

            // Each section after the first starts with the last point of the section before, so
            // adjacent sections share their joining point.
            rawSamples[1].Add(new Point3D(cav.scCrownXV.Last(), cav.scCrownYV.Last(), 0));
            for (int i = 0; i < cav.scBreakPointXV.Count; i++)
                rawSamples[1].Add(new Point3D(cav.scBreakPointXV[i], cav.scBreakPointYV[i], 0));

            rawSamples[2].Add(new Point3D(cav.scBreakPointXV.Last(), cav.scBreakPointYV.Last(), 0));
            for (int i = 0; i < cav.scInvertXV.Length; i++)
                rawSamples[2].Add(new Point3D(cav.scInvertXV[i], cav.scInvertYV[i], 0));

            rawSamples[3].Add(new Point3D(cav.scInvertXV.Last(), cav.scInvertYV.Last(), 0));
            for (int i = 0; i < cav.scRWallXV.Count; i++)
                rawSamples[3].Add(new Point3D(cav.scRWallXV[i], cav.scRWallYV[i], 0));

            return cav.warningMessage;
        }

        private static string shouldercav(ShoulderCavernProp props, out List<List<Point3D>> rawSamples, out List<Point3D> topHeadingSamples)
        {
            rawSamples = new List<List<Point3D>>();
            topHeadingSamples = null;

            shoulderCavern cav = new shoulderCavern(props);

            if (cav.fail)
                return cav.warningMessage;

            // Six sections. Some joins are made differently here: sections 1 and 2 end with the
            // first point of the next array instead of the next section starting with the previous
            // last point. Either way, each join point appears at the end of one section and the
            // start of the next.
            for (int i = 0; i < 6; i++)
                rawSamples.Add(new List<Point3D>());

            for (int i = 0; i < cav.lHXV.Count; i++)
                rawSamples[0].Add(new Point3D(cav.lHXV[i], cav.lHYV[i], 0));

            rawSamples[1].Add(new Point3D(cav.lHXV.Last(), cav.lHYV.Last(), 0));
            for (int i = 0; i < cav.cXV.Count; i++)
                rawSamples[1].Add(new Point3D(cav.cXV[i], cav.cYV[i], 0));
            // Ends the section at the first right-haunch point, which section 2 also starts with.
            rawSamples[1].Add(new Point3D(cav.rHXV[0], cav.rHYV[0], 0));

            for (int i = 0; i < cav.rHXV.Count; i++)
                rawSamples[2].Add(new Point3D(cav.rHXV[i], cav.rHYV[i], 0));
            rawSamples[2].Add(new Point3D(cav.rWallXV[0], cav.rWallYV[0], 0));

            for (int i = 0; i < cav.rWallXV.Count; i++)
                rawSamples[3].Add(new Point3D(cav.rWallXV[i], cav.rWallYV[i], 0));

            rawSamples[4].Add(new Point3D(cav.rWallXV.Last(), cav.rWallYV.Last(), 0));
            for (int i = 0; i < cav.invertXV.Count; i++)
                rawSamples[4].Add(new Point3D(cav.invertXV[i], cav.invertYV[i], 0));

            rawSamples[5].Add(new Point3D(cav.invertXV.Last(), cav.invertYV.Last(), 0));
            for (int i = 0; i < cav.lWallXV.Count; i++)
                rawSamples[5].Add(new Point3D(cav.lWallXV[i], cav.lWallYV[i], 0));

            return cav.warningMessage;
        }

        private static string horseshoe(HorseshoeProp props, out List<List<Point3D>> rawSamples, out List<Point3D> topHeadingSamples)
        {
            rawSamples = new List<List<Point3D>>();
            topHeadingSamples = null;

            horseShoe cav = new horseShoe(props);

            if (cav.fail)
                return cav.warningMessage;

            for (int i = 0; i < 4; i++)
                rawSamples.Add(new List<Point3D>());

            for (int i = 0; i < cav.hCrownXV.Count; i++)
                rawSamples[0].Add(new Point3D(cav.hCrownXV[i], cav.hCrownYV[i], 0));

            rawSamples[1].Add(new Point3D(cav.hCrownXV.Last(), cav.hCrownYV.Last(), 0));
            for (int i = 0; i < cav.hLWallX.Length; i++)
                rawSamples[1].Add(new Point3D(cav.hLWallX[i], cav.hLWallY[i], 0));

            rawSamples[2].Add(new Point3D(cav.hLWallX.Last(), cav.hLWallY.Last(), 0));
            for (int i = 0; i < cav.hInvertX.Length; i++)
                rawSamples[2].Add(new Point3D(cav.hInvertX[i], cav.hInvertY[i], 0));

            rawSamples[3].Add(new Point3D(cav.hInvertX.Last(), cav.hInvertY.Last(), 0));
            for (int i = 0; i < cav.hRWallX.Length; i++)
                rawSamples[3].Add(new Point3D(cav.hRWallX[i], cav.hRWallY[i], 0));

            // The top heading is built only when ShowTop is set. An exception from
            // createTopHeadCoord becomes a fixed message, which getProfileSampling treats as an
            // error even though rawSamples is already filled.
            if (props.ShowTop)
            {
                try
                {
                    cav.createTopHeadCoord(props.topHeadElev, props.topHeadDish);
                }
                catch(Exception)
                {
                    return "Error creating topheading section";
                }

                // Top heading points are kept as one separate list, not merged into the outer
                // sections.
                topHeadingSamples = new List<Point3D>();
                for (int i = 0; i < cav.hTopHeadingX.Length; i++)
                    topHeadingSamples.Add(new Point3D(cav.hTopHeadingX[i], cav.hTopHeadingY[i], 0));
            }


            return cav.warningMessage;
        }

        private static string circhorse(CircularHorseshoeProp props, out List<List<Point3D>> rawSamples, out List<Point3D> topHeadingSamples)
        {
            rawSamples = new List<List<Point3D>>();
            topHeadingSamples = null;

            circularHorseShoe cav = new circularHorseShoe(props);

            if (cav.fail)
                return cav.warningMessage;

            // Only two sections: the crown, then the invert prefixed with the crown's last point.
            for (int i = 0; i < 2; i++)
                rawSamples.Add(new List<Point3D>());

            for (int i = 0; i < cav.ciCrownXV.Count; i++)
                rawSamples[0].Add(new Point3D(cav.ciCrownXV[i], cav.ciCrownYV[i], 0));

            rawSamples[1].Add(new Point3D(cav.ciCrownXV.Last(), cav.ciCrownYV.Last(), 0));
            for (int i = 0; i < cav.ciInvertXV.Count; i++)
                rawSamples[1].Add(new Point3D(cav.ciInvertXV[i], cav.ciInvertYV[i], 0));

            if (props.ShowTop)
            {
                try
                {
                    cav.createTopHeadCoord(props.topHeadElev, props.topHeadDish);
                }
                catch (Exception)
                {
                    return "Error creating topheading section";
                }


                topHeadingSamples = new List<Point3D>();
                for (int i = 0; i < cav.ciTopHeadingX.Length; i++)
                    topHeadingSamples.Add(new Point3D(cav.ciTopHeadingX[i], cav.ciTopHeadingY[i], 0));
            }

            return cav.warningMessage;
        }

        private static string curvedhorse(CurvedHorseshoeProp props, out List<List<Point3D>> rawSamples, out List<Point3D> topHeadingSamples)
        {
            rawSamples = new List<List<Point3D>>();
            topHeadingSamples = null;

            curvedHorseShoe cav = new curvedHorseShoe(props);

            if (cav.fail)
                return cav.warningMessage;

            // Four sections from the crown, left side wall, invert and right wall, linked by
            // repeating each section's last point.
            for (int i = 0; i < 4; i++)
                rawSamples.Add(new List<Point3D>());

            for (int i = 0; i < cav.chCrownXV.Count; i++)
                rawSamples[0].Add(new Point3D(cav.chCrownXV[i], cav.chCrownYV[i], 0));

            rawSamples[1].Add(new Point3D(cav.chCrownXV.Last(), cav.chCrownYV.Last(), 0));
            for (int i = 0; i < cav.chLSideWallXV.Count; i++)
                rawSamples[1].Add(new Point3D(cav.chLSideWallXV[i], cav.chLSideWallYV[i], 0));

            rawSamples[2].Add(new Point3D(cav.chLSideWallXV.Last(), cav.chLSideWallYV.Last(), 0));
            for (int i = 0; i < cav.chInvertXV.Length; i++)
                rawSamples[2].Add(new Point3D(cav.chInvertXV[i], cav.chInvertYV[i], 0));

            rawSamples[3].Add(new Point3D(cav.chInvertXV.Last(), cav.chInvertYV.Last(), 0));
            for (int i = 0; i < cav.chRWallXV.Count; i++)
                rawSamples[3].Add(new Point3D(cav.chRWallXV[i], cav.chRWallYV[i], 0));

            if (props.ShowTop)
            {
                try
                {
                    cav.createTopHeadCoord(props.topHeadElev, props.topHeadDish);
                }
                catch (Exception)
                {
                    return "Error creating topheading section";
                }

                topHeadingSamples = new List<Point3D>();
                for (int i = 0; i < cav.chTopHeadingX.Length; i++)
                    topHeadingSamples.Add(new Point3D(cav.chTopHeadingX[i], cav.chTopHeadingY[i], 0));
            }


            return cav.warningMessage;
        }

        private static string threecurve(ThreeCurveProp props, out List<List<Point3D>> rawSamples, out List<Point3D> topHeadingSamples)
        {
            rawSamples = new List<List<Point3D>>();
            topHeadingSamples = null;

            threeCurve cav = new threeCurve(props);

            if (cav.fail)
                return cav.warningMessage;

            // No section here is prefixed with the previous section's last point, so the joins
            // depend only on the arrays' own endpoints.
            for (int i = 0; i < 4; i++)
                rawSamples.Add(new List<Point3D>());

            for (int i = 0; i < cav.tcCrownX.Length; i++)
                rawSamples[0].Add(new Point3D(cav.tcCrownX[i], cav.tcCrownY[i], 0));

            for (int i = 0; i < cav.tcLHaunchX.Length; i++)
                rawSamples[1].Add(new Point3D(cav.tcLHaunchX[i], cav.tcLHaunchY[i], 0));

            for (int i = 0; i < cav.tcInvertX.Length; i++)
                rawSamples[2].Add(new Point3D(cav.tcInvertX[i], cav.tcInvertY[i], 0));

            for (int i = 0; i < cav.tcRHaunchX.Length; i++)
                rawSamples[3].Add(new Point3D(cav.tcRHaunchX[i], cav.tcRHaunchY[i], 0));

            if (props.ShowTop)
            {
                try
                {
                    cav.createTopHeadCoord(props.topHeadElev, props.topHeadDish);
                }
                catch (Exception)
                {
                    return "Error creating topheading section";
                }

                topHeadingSamples = new List<Point3D>();
                for (int i = 0; i < cav.tcTopHeadingX.Length; i++)
                    topHeadingSamples.Add(new Point3D(cav.tcTopHeadingX[i], cav.tcTopHeadingY[i], 0));
            }


            return cav.warningMessage;
        }

        private static string fivecurve(FiveCurveProp props, out List<List<Point3D>> rawSamples, out List<Point3D> topHeadingSamples)
        {
            rawSamples = new List<List<Point3D>>();
            topHeadingSamples = null;

            fiveCurve cav = new fiveCurve(props);

            if (cav.fail)
                return cav.warningMessage;

            // Eight sections from the crown, right shoulder, right side wall, right haunch,
            // invert, left haunch, left side wall and left shoulder. Each section after the first
            // begins with the previous array's last point.
            for (int i = 0; i < 8; i++)
                rawSamples.Add(new List<Point3D>());

            for (int i = 0; i < cav.crownX.Length; i++)
                rawSamples[0].Add(new Point3D(cav.crownX[i], cav.crownY[i], 0));

            rawSamples[1].Add(new Point3D(cav.crownX.Last(), cav.crownY.Last(), 0));
            for (int i = 0; i < cav.rShoulderX.Length; i++)
                rawSamples[1].Add(new Point3D(cav.rShoulderX[i], cav.rShoulderY[i], 0));

            rawSamples[2].Add(new Point3D(cav.rShoulderX.Last(), cav.rShoulderY.Last(), 0));
            for (int i = 0; i < cav.rsideWallX.Length; i++)
                rawSamples[2].Add(new Point3D(cav.rsideWallX[i], cav.rsideWallY[i], 0));

            rawSamples[3].Add(new Point3D(cav.rsideWallX.Last(), cav.rsideWallY.Last(), 0));
            for (int i = 0; i < cav.rHaunchX.Length; i++)
                rawSamples[3].Add(new Point3D(cav.rHaunchX[i], cav.rHaunchY[i], 0));

            rawSamples[4].Add(new Point3D(cav.rHaunchX.Last(), cav.rHaunchY.Last(), 0));
            for (int i = 0; i < cav.invertX.Length; i++)
                rawSamples[4].Add(new Point3D(cav.invertX[i], cav.invertY[i], 0));
            rawSamples[5].Add(new Point3D(cav.invertX.Last(), cav.invertY.Last(), 0));

            for (int i = 0; i < cav.lHaunchX.Length; i++)
                rawSamples[5].Add(new Point3D(cav.lHaunchX[i], cav.lHaunchY[i], 0));
            rawSamples[6].Add(new Point3D(cav.lHaunchX.Last(), cav.lHaunchY.Last(), 0));

            for (int i = 0; i < cav.lSideWallX.Length; i++)
                rawSamples[6].Add(new Point3D(cav.lSideWallX[i], cav.lSideWallY[i], 0));
            rawSamples[7].Add(new Point3D(cav.lSideWallX.Last(), cav.lSideWallY.Last(), 0));

            for (int i = 0; i < cav.lShoulderX.Length; i++)
                rawSamples[7].Add(new Point3D(cav.lShoulderX[i], cav.lShoulderY[i], 0));

            // Appending the crown's first point makes the joined list end where it starts, so
            // getProfileSampling drops this point when the two coincide.
            rawSamples[7].Add(new Point3D(cav.crownX[0], cav.crownY[0], 0));

            if (props.ShowTop)
            {
                try
                {
                    cav.createTopHeadCoord(props.topHeadElev, props.topHeadDish);
                }
                catch (Exception)
                {
                    return "Error creating topheading section";
                }

                topHeadingSamples = new List<Point3D>();
                for (int i = 0; i < cav.topHeadingX.Length; i++)
                    topHeadingSamples.Add(new Point3D(cav.topHeadingX[i], cav.topHeadingY[i], 0));
            }


            return cav.warningMessage;
        }

        #endregion

        #region Sampling
        /// <summary>
        /// Selects the sampler by the exact Name string. The as cast yields null when the object's
        /// runtime type does not match the sampler that Name selects.
        /// </summary>
        protected static void generateRawSamples(ProfileProperties props, out List<List<Point3D>> rawSamples, out List<Point3D> topHeadingSamples, out string errMsg)
        {
            rawSamples = null;
            topHeadingSamples = null;
            errMsg = "";
            switch (props.Name)
            {
                case "Square Cavern":
                    errMsg = squarecav(props as SquareCavernProp, out rawSamples, out topHeadingSamples);
                    break;
                case "Shoulder Cavern":
                    errMsg = shouldercav(props as ShoulderCavernProp, out rawSamples, out topHeadingSamples);
                    break;
                case "Curved Horseshoe":
                    errMsg = curvedhorse(props as CurvedHorseshoeProp, out rawSamples, out topHeadingSamples);
                    break;
                case "Circular Horseshoe":
                    errMsg = circhorse(props as CircularHorseshoeProp, out rawSamples, out topHeadingSamples);
                    break;
                case "Horseshoe":
                    errMsg = horseshoe(props as HorseshoeProp, out rawSamples, out topHeadingSamples);
                    break;
                case "Three Curve":
                    errMsg = threecurve(props as ThreeCurveProp, out rawSamples, out topHeadingSamples);
                    break;
                case "Five Curve":
                    errMsg = fivecurve(props as FiveCurveProp, out rawSamples, out topHeadingSamples);
                    break;
            }
        }

        /// <summary>
        /// Turns the raw sections into one closed loop: joined, rotated to start at its highest
        /// point, closed with a copy of that point, and reversed when needed. samples stays null
        /// when errMsg is not empty, and a sampler's non-empty warning counts as an error here.
        /// </summary>
        protected static void getProfileSampling(ProfileProperties props, out List<Point3D> samples, out List<Point3D> topHeadingSamples, out string errMsg)
        {
            samples = null;

            generateRawSamples(props, out List<List<Point3D>> rawSamples, out topHeadingSamples, out errMsg);

            if (errMsg == "")
            {

                //assemble all subsections into one list of Points, dropping the last point if it repeats the first
                samples = new List<Point3D>();
                // Points shared between adjacent sections are kept, so such joins appear twice in
                // a row.
                foreach (var section in rawSamples)
                    samples.AddRange(section);

                // double.Epsilon is the smallest positive double, so the last point is removed
                // only when it coincides exactly with the first.
                if (Math.Abs(samples.First().DistanceTo(samples.Last())) < double.Epsilon)
                    samples.RemoveAt(samples.Count - 1);

                //Find index of the highest coordinate
                List <int> lowest = new List<int>();

                // lowest collects the indices with the greatest Y: a greater Y restarts the list
                // and an equal Y appends. For Y values 1, 3, 2, 3 it ends as [1, 3].
                for (int i = 0; i < samples.Count; i++)
                {
                    if (lowest.Count == 0)
                        lowest.Add(i);
                    else if (Math.Abs(samples[lowest[0]].Y - samples[i].Y) < double.Epsilon)
                        lowest.Add(i);
                    else if (samples[lowest[0]].Y < samples[i].Y)
                    {
                        lowest.Clear();
                        lowest.Add(i);
                    }
                }


                // Rotation and explicit closing start at the first highest point; with a flat top
                // the first of the tied points is used.
                if (lowest.Count > 0)
                {
                    //Permutate list so that highest coordinate is first
                    List<Point3D> permutated = new List<Point3D>(samples.Count);
                    // Rotates by lowest[0]. With 5 points and lowest[0] = 3 the order becomes 3,
                    // 4, 0, 1, 2, and the closing append makes it 3, 4, 0, 1, 2, 3.
                    for (int i = 0; i < samples.Count; i++)
                        permutated.Add(samples[(lowest[0] + i) % samples.Count]);

                    samples = permutated;
                    //Add first point to the end of the list to act as loop closing point
                    samples.Add(samples.First());
                }

                //Sampling Clockwise?
                //Vectors don't tell you orentation so we need to do some calcualtions.
                Vector3D vec1 = null;
                // Crosses each pair of consecutive edges, wrapping indices with %, and stops at
                // the first product with a nonzero Z. All points lie in the XY plane, so only Z
                // can be nonzero, and its sign is the turn at the middle point. For (0,1), (1,0),
                // (0,-1) the edges are (1,-1) and (-1,-1), giving Z = -2.
                for (int i = 0; i < samples.Count; i++)
                {
                    vec1 = Vector3D.Cross(new Vector3D(samples[i], samples[(i + 1) % samples.Count]),
                                            new Vector3D(samples[(i + 1) % samples.Count], samples[(i + 2) % samples.Count]));

                    if (Math.Abs(vec1.Z) > double.Epsilon)
                        break;
                }
                // A negative Z is a clockwise turn, so the list is reversed. Because the first and
                // last points are the same top point, the reversed list still starts and ends
                // there. If every turn is straight, the last product has Z = 0 and the order is
                // kept.
                if (vec1.Z < 0)
                    samples.Reverse();
            }
        }

        #endregion

        #region TunnelProfileModel

        /// <summary>
        /// Clears the four curves first, so they stay null when sampling returns an error; the
        /// point lists are only rewritten on success.
        /// </summary>
        public void useParameters(ProfileProperties props, out string errMsg)
        {
            OuterCurve = null;
            TopHeadingCurve = null;
            OuterCompositeCurve = null;
            TopHeadingCompositeCurve = null;


            Parameters = props;
            getProfileSampling(props, out List<Point3D> samples, out List<Point3D> topHeadingSamples, out errMsg);

            if (errMsg == "")
            {
                //Calculating Tolerance
                double tolerance = getTolerance(samples);
      

                // Fits a curve to the closed sample list with the computed tolerance. Regen,
                // splitting and vertex reading run on a clone, so OuterCurve itself is left as
                // fitted.
                OuterCurve = Curve.GlobalApproximation(samples, 1, tolerance);
                Curve outcp = OuterCurve.Clone() as Curve; outcp.Regen(0);
                // The segments between discontinuities of the regenerated clone become
                // OuterCompositeCurve.
                ICurve[] outSegments = outcp.SplitAtDiscontinuities(false);
                OuterCompositeCurve = new CompositeCurve(outSegments);

                // The vertex list is presized to the clone's vertex count and filled with plain
                // tuples.
                OuterPoints = new List<Tuple<double, double, double>>(outcp.Vertices.Count());
                foreach (var p in outcp.Vertices)
                    OuterPoints.Add(System.Tuple.Create(p.X, p.Y, p.Z));

                // The top heading reuses the outer profile's tolerance. Its samples are fitted
                // without the rotation, closing or reversal applied to the outer samples.
                if (topHeadingSamples != null)
                {
                    TopHeadingCurve = Curve.GlobalApproximation(topHeadingSamples, 1, tolerance);
                    Curve htcp = TopHeadingCurve.Clone() as Curve; htcp.Regen(0);
                    ICurve[] htSegments = htcp.SplitAtDiscontinuities(false);
                    TopHeadingCompositeCurve = new CompositeCurve(htSegments);

                    TopHeadingPoints = new List<Tuple<double, double, double>>(htcp.Vertices.Count());
                    foreach (var p in htcp.Vertices)
                        TopHeadingPoints.Add(System.Tuple.Create(p.X, p.Y, p.Z));
                }
                else
                    TopHeadingPoints = null;
            }
        }

        /// <summary>
        /// Measures only from the first vertex, not between all pairs. For vertices (0,0), (4,0),
        /// (4,3) the largest distance is 5, giving 0.01. An empty sequence makes First throw.
        /// </summary>
        public static double getTolerance(IEnumerable<Point3D> verts)
        {
            double max = 0;
            Point3D p = verts.First();
            foreach(var v in verts)
            {
                double dist = p.DistanceTo(v);
                max = Math.Max(max, dist);
            }

            return RELATIVE_EPSILON * max;
        }

        /// <summary>
        /// Disposes whichever of the four curves are set. The properties keep their references
        /// afterwards, and the tuple lists need no disposal.
        /// </summary>
        public void Dispose()
        {
            if (TopHeadingCurve != null)
                TopHeadingCurve.Dispose();
            if (OuterCurve != null)
                OuterCurve.Dispose();
            if (OuterCompositeCurve != null)
                OuterCompositeCurve.Dispose();
            if (TopHeadingCompositeCurve != null)
                TopHeadingCompositeCurve.Dispose();

        }
        #endregion
    }
}
