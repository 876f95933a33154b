/*
 * Turns tunnel profile parameters into display curves. A TunnelProfileModel yields an outer curve
 * and a top heading in 2D, which are styled, regenerated and measured, then rotated into 3D. With
 * parameters alone, both curves get a quarter turn about the X axis around the centre of the outer
 * curve's box, taking the XY profile into the XZ plane; this rotation is recorded as
 * InitialOrientation. With supplied orientations, that default pass runs first and the 3D step is
 * then redone: the given rotation is applied, then Geometer.OrientEntity with the custom
 * orientation. The copy constructor rebuilds everything from cloned parameters instead of copying
 * curves.
 */
using LORRAVIA;
using System;
using System.Drawing;
using TunnelProfilerModel;
using devDept.Geometry;
using devDept.Eyeshot.Entities;

namespace TunnelDesigner
{
    public class TunnelProfileDefinition
    {
        /// <summary>
        /// Replaced by a new model on each Initialize2D call.
        /// </summary>
        public TunnelProfileModel Profile { get; private set; }
        public ProfileProperties Parameters { get; }
        public Point3D BoxMin { get; private set; }
        public Point3D BoxMax { get; private set; }
        public CompositeCurve OuterCurve2D { get; private set; }
        public CompositeCurve TopHeading2D { get; private set; }
        /// <summary>
        /// Holds the angle, axis and pivot of the rotation applied to the 2D curves before any
        /// custom orientation.
        /// </summary>
        public Tuple<double, Vector3D, Point3D> InitialOrientation { get; private set; }
        public Tuple<LinearDirection, Point3D, Point3D> CustomOrientation { get; private set; }
        public CompositeCurve OuterCurve { get; private set; }
        public CompositeCurve TopHeading { get; private set; }


        public TunnelProfileDefinition(ProfileProperties profile)
        {
            Parameters = profile;
            Initialize2D();
            // This default pass also sets InitialOrientation from the box centre.
            Initialize3D(true);
        }

        public TunnelProfileDefinition(ProfileProperties profile, Tuple<double, Vector3D, Point3D> init_orientation, Tuple<LinearDirection, Point3D, Point3D> custom_orientation) : this(profile)
        {
            // Overwrites the quarter-turn orientation set by the chained constructor, then
            // rebuilds the 3D curves from the stored 2D ones. Both tuples are dereferenced
            // whenever a 2D curve exists.
            InitialOrientation = init_orientation;
            CustomOrientation = custom_orientation;
            Initialize3D();
        }

        /// <summary>
        /// Reads the source's orientation tuples item by item, so both must be set. The items are
        /// reused, not cloned.
        /// </summary>
        public TunnelProfileDefinition(TunnelProfileDefinition t) : this(t.Parameters.Clone() as ProfileProperties, Tuple.Create(t.InitialOrientation.Item1, t.InitialOrientation.Item2, t.InitialOrientation.Item3), Tuple.Create(t.CustomOrientation.Item1, t.CustomOrientation.Item2, t.CustomOrientation.Item3)) { }

        private void Initialize2D()
        {
            //Create tunnel profiles from processing arguments...
            Profile = new TunnelProfileModel();
            // Regenerates the profile geometry from Parameters; the curves below are cloned out of
            // this model.
            Profile.useParameters(Parameters, out string msg);
            //Accumulate the overall two-dimensional extents of the tunnel profile; notice this is being done before any rotation takes its place (they're used to find the rotation pivot)...
            CompositeCurve tempOuterCurve2D = null, tempTopHeading2D = null;
            //...for the outer curve
            if (Profile.OuterCompositeCurve != null)
            {
                // Rebuilds the model's curve colour as a System.Drawing colour from its ARGB
                // components.
                var outer_color = Color.FromArgb(Profile.OuterCurveColor.A, Profile.OuterCurveColor.R, Profile.OuterCurveColor.G, Profile.OuterCurveColor.B);
                tempOuterCurve2D = Profile.OuterCompositeCurve.Clone() as CompositeCurve;
                tempOuterCurve2D.Color = outer_color;
                tempOuterCurve2D.ColorMethod = colorMethodType.byEntity;
                tempOuterCurve2D.LineWeight = 2;
                tempOuterCurve2D.LineWeightMethod = colorMethodType.byEntity;
                // Regen precedes reading the box, so BoxMin and BoxMax describe the unrotated 2D
                // outer curve; these extents locate the pivot. The top heading does not contribute
                // to the box.
                Aux.Regen(tempOuterCurve2D);
                BoxMin = tempOuterCurve2D.BoxMin.Clone() as Point3D;
                BoxMax = tempOuterCurve2D.BoxMax.Clone() as Point3D;
                OuterCurve2D = tempOuterCurve2D;
            }
            //...for the top heading
            if (Profile.TopHeadingCompositeCurve != null)
            {
                var top_color = Color.FromArgb(Profile.TopHeadingCurveColor.A, Profile.TopHeadingCurveColor.R, Profile.TopHeadingCurveColor.G, Profile.TopHeadingCurveColor.B);
                tempTopHeading2D = Profile.TopHeadingCompositeCurve.Clone() as CompositeCurve;
                tempTopHeading2D.Color = top_color;
                tempTopHeading2D.ColorMethod = colorMethodType.byEntity;
                tempTopHeading2D.LineWeight = 2;
                tempTopHeading2D.LineWeightMethod = colorMethodType.byEntity;
                Aux.Regen(tempTopHeading2D);
                TopHeading2D = tempTopHeading2D;
            }
        }

        //Orients the tunnel from 2D into 3D
        private void Initialize3D(bool XY2XZ = false)
        {
            // Both are reset first, so a curve whose 2D source is missing ends up null rather than
            // stale.
            OuterCurve = null;
            TopHeading = null;
            //A tunnel from a 2D definition will use a pure pi-half counterclockwise rotation around the X-axis
            if (XY2XZ)
            {
                InitialOrientation = null;
                CustomOrientation = null;
                // The pivot is the box centre. For a box from (-5,0,0) to (5,8,0) it is (0,4,0),
                // and the quarter turn about X then maps the crown point (0,8,0) to (0,4,4).
                Point3D pivot = (BoxMin + BoxMax) / 2.0;
                InitialOrientation = Tuple.Create(Math.PI / 2.0, new Vector3D(1.0, 0.0, 0.0), pivot.Clone() as Point3D);
                if (OuterCurve2D != null)
                {
                    // The rotation works on a clone, so the 2D curves stay in the XY plane for
                    // later rebuilds.
                    var tempOuterCurve = OuterCurve2D.Clone() as CompositeCurve;
                    tempOuterCurve.Rotate(Math.PI / 2.0, new Vector3D(1.0, 0.0, 0.0), pivot);
                    Aux.Regen(tempOuterCurve);
                    OuterCurve = tempOuterCurve;
                }
                if (TopHeading2D != null)
                {
                    var tempTopHeading = TopHeading2D.Clone() as CompositeCurve;
                    tempTopHeading.Rotate(Math.PI / 2.0, new Vector3D(1.0, 0.0, 0.0), pivot);
                    Aux.Regen(tempTopHeading);
                    TopHeading = tempTopHeading;
                }
            }
            //A tunnel from a 3D definition is brought into the 3D regional plane; this involves two operations...
            else
            {
                //...first, re-positioning this tunnel in the centre of the scene...
                if (OuterCurve2D != null)
                {
                    // The clone is first turned by the stored initial rotation, and OrientEntity
                    // then places the result using the custom direction and the two points.
                    Entity moved = OuterCurve2D.Clone() as CompositeCurve;
                    moved.Rotate(InitialOrientation.Item1, InitialOrientation.Item2, InitialOrientation.Item3);
                    //...and then orienting it "flat" against a regional plane
                    Entity orientedOuterCurve = Geometer.OrientEntity(moved, CustomOrientation.Item1, CustomOrientation.Item2, CustomOrientation.Item3);
                    Aux.Regen(orientedOuterCurve);
                    OuterCurve = orientedOuterCurve as CompositeCurve;
                    // Colour and line weight are copied back from the 2D curve, so the oriented
                    // curve is drawn the same way.
                    OuterCurve.Color = OuterCurve2D.Color;
                    OuterCurve.ColorMethod = OuterCurve2D.ColorMethod;
                    OuterCurve.LineWeight = OuterCurve2D.LineWeight;
                    OuterCurve.LineWeightMethod = OuterCurve2D.LineWeightMethod;
                }
                if (TopHeading2D != null)
                {
                    Entity moved = TopHeading2D.Clone() as CompositeCurve;
                    moved.Rotate(InitialOrientation.Item1, InitialOrientation.Item2, InitialOrientation.Item3);
                    // The top heading goes through the same two steps as the outer curve, so both
                    // stay aligned.
                    Entity orientedTopHeadingCurve = Geometer.OrientEntity(moved, CustomOrientation.Item1, CustomOrientation.Item2, CustomOrientation.Item3);
                    Aux.Regen(orientedTopHeadingCurve);
                    TopHeading = orientedTopHeadingCurve as CompositeCurve;
                    // The same style copy is done for the top heading.
                    TopHeading.Color = TopHeading2D.Color;
                    TopHeading.ColorMethod = TopHeading2D.ColorMethod;
                    TopHeading.LineWeight = TopHeading2D.LineWeight;
                    TopHeading.LineWeightMethod = TopHeading2D.LineWeightMethod;
                }
            }
        }

    }
}
