/*
 * Builds a closed 2D slope cross-section from the wizard's heights, runs and angles, then places
 * it in 3D and extrudes it. get_slope_polyline walks from the origin up the left side, along three
 * angled segments, down to the base and back to the start. It returns null when an angle's cosine
 * or sine that a segment needs is exactly zero. construct_slope rotates that outline by a matrix
 * built from the extrusion direction, shifts it by the model origin and extrudes it into one body.
 * It then turns each material plane into a line across the same width, applies the same rotation
 * and extrudes it, so the layers stay aligned with the body.
 */
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using System.Collections.Generic;
using System;
using devDept.Eyeshot;

namespace LORRAVIA
{
    public class SlopeWizardView
    {
        /// <summary>
        /// The vertices are: pt0 at the origin, pt1 straight up by h2, pt2 along angle a2, pt3
        /// along a1, pt4 along a3, pt5 straight below pt4 at y=0, and finally the first vertex
        /// again, seven in all. construct_slope reads index 4 as the top-right corner.
        /// </summary>
        public static Polyline2 get_slope_polyline(SlopeWizardModel data)
        {
            //Origin at 0,0
            Point3D pt0 = new Point3D(0, 0);
            Polyline2 slopePolyline = new Polyline2("Polyline", CAD3DGraph.CONSTRUCTION_ROLE);
            slopePolyline.Vertices.Add(pt0);

            //construct the other points
            Point3D pt1 = new Point3D(pt0.X, pt0.Y + data.h2);
            slopePolyline.Vertices.Add(pt1);

            double th1 = data.a2rad();
            double x = Math.Cos(th1), y = Math.Sin(th1);
            // A vertical direction cannot cover a horizontal run, so null is returned and
            // construct_slope then yields an empty list.
            if (x == 0) return null;
            // Dividing the run by the cosine makes the horizontal part of the segment equal l1.
            // For example, l1=4 at 60° gives L=8, so pt2 is 4 to the right and about 6.93 up.
            double L = data.l1 / x;
            Point3D pt2 = new Point3D(pt1.X + L * x, pt1.Y + L * y);
            slopePolyline.Vertices.Add(pt2);

            double th2 = data.a1rad();
            x = Math.Cos(th2);
            y = Math.Sin(th2);
            if (y == 0) return null;
            // Dividing the rise by the sine makes the vertical part equal h1. For example, h1=3 at
            // 30° gives L=6 and a horizontal step of about 5.2.
            L = data.h1 / y;
            Point3D pt3 = new Point3D(pt2.X + L * x, pt2.Y + L * y);
            slopePolyline.Vertices.Add(pt3);

            double th3 = data.a3rad();
            x = Math.Cos(th3);

            y = Math.Sin(th3);
            if (x == 0) return null;
            // Same rule as the first angled segment: the horizontal part of this step equals l2.
            L = data.l2 / x;
            Point3D pt4 = new Point3D(pt3.X + L * x, pt3.Y + L * y);
            slopePolyline.Vertices.Add(pt4);

            //Final point must have the same x as the first point
            Point3D pt5 = new Point3D(pt4.X, pt0.Y);
            // pt5 takes pt4's X and the base height, so the right side drops vertically to y=0.
            slopePolyline.Vertices.Add(pt5);

            //Make closed profile
            slopePolyline.Vertices.Add(slopePolyline.Vertices[0]);


            // The first vertex object is appended a second time, so the outline is closed by a
            // shared reference.
            return slopePolyline;
        }

        /// <summary>
        /// Construct the slope profile extruded by the extrusion distance, together with the extruded material planes.
        /// </summary>
        public static List<Entity> construct_slope(SlopeWizardModel data, out Point3D top_center, out Point3D bottom_center, bool extend_planes = false, bool constructAsMesh = false)
        {
            // This list is returned empty if the outline cannot be built.
            List<Entity> l = new List<Entity>();
            top_center = new Point3D(); bottom_center = new Point3D();

            Polyline2 polyline = get_slope_polyline(data);
            if (polyline == null) return l;

            // Because pt0 sits at x=0, pt4.X is the full width of the slope. Each material-plane
            // line is drawn over that width. top_center lies halfway across at pt4's height, and
            // bottom_center lies at the same X on y=0.
            double extrusionLength = polyline.Vertices[4].X;
            top_center.X = polyline.Vertices[4].X / 2;
            top_center.Y = polyline.Vertices[4].Y;
            top_center.Z = 0;

            bottom_center.X = top_center.X;
            bottom_center.Y = 0;
            bottom_center.Z = 0;


            Vector3D extrusionVector = null;
            switch (data.extrusion_type)
            {
                case SlopeWizardModel.SlopeWizardExtrusionType.X_AXIS:
                    extrusionVector = Vector3D.AxisX;
                    break;
                case SlopeWizardModel.SlopeWizardExtrusionType.Y_AXIS:
                    extrusionVector = Vector3D.AxisY;
                    break;
                case SlopeWizardModel.SlopeWizardExtrusionType.Z_AXIS:
                    extrusionVector = Vector3D.AxisZ;
                    break;
                case SlopeWizardModel.SlopeWizardExtrusionType.VECTOR:
                case SlopeWizardModel.SlopeWizardExtrusionType.TREND:
                    extrusionVector = data.extrusion_vector;
                    break;
            }
            // Unlike the empty-outline case, this returns null, so callers must handle both null
            // and an empty list. Extrusion types the switch doesn't list also end here.
            if (extrusionVector == null || extrusionVector.IsZero) return null;

            //rotate yz dir about x by same amount, so you do not know whether the rotation angle should be relative to y or z. Thus you have to evalaute before calling
            double v_angle = Vector2D.SignedAngleBetween(Vector2D.AxisY, new Vector2D(extrusionVector.X, extrusionVector.Y));
            var z_axis = - extrusionVector.AngleFromXY;
            
            var transMat2 = new Rotation(Math.PI / 2 - z_axis, Vector3D.AxisX);

            var rotMat = new Rotation(v_angle, Vector3D.AxisZ) * transMat2;

            for (int i = 0; i < polyline.Vertices.Count; i++)
            {
                Point3D tmpPt = new Point3D(polyline.Vertices[i].X, polyline.Vertices[i].Y);
                tmpPt.TransformBy(rotMat);
                polyline.Vertices[i].X = tmpPt.X;
                polyline.Vertices[i].Y = tmpPt.Y;
                polyline.Vertices[i].Z = tmpPt.Z;
            }

            {
                Point3D tmp = new Point3D(top_center.X, top_center.Y);
                tmp.TransformBy(rotMat);
                top_center.X = tmp.X;
                top_center.Y = tmp.Y;
                top_center.Z = tmp.Z;
            }
            {
                Point3D tmp = new Point3D(bottom_center.X, bottom_center.Y);
                tmp.TransformBy(rotMat);
                bottom_center.X = tmp.X;
                bottom_center.Y = tmp.Y;
                bottom_center.Z = tmp.Z;
            }
            

            LinearPath neg_norm_pline = new LinearPath(2);
            neg_norm_pline.Vertices[0] = new Point3D(0, 0, 0);
            neg_norm_pline.Vertices[1] = new Point3D(extrusionVector.X, extrusionVector.Y, extrusionVector.Z);

            Vector3D new_dir = new Vector3D(neg_norm_pline.Vertices[0], neg_norm_pline.Vertices[1]);

            // acount for the zero length vector option
            if (neg_norm_pline.Vertices[0] == neg_norm_pline.Vertices[1])
            {
                new_dir = new Vector3D(0,1,0);
            }

            // The direction is scaled to extrusion_distance. Example: direction (0,3,4) with
            // distance 10 becomes (0,6,8), and both centres move by (0,3,4) to the middle of the
            // extruded body.
            new_dir.Normalize();
            new_dir = new_dir * data.extrusion_distance;
            // re-calculate the extruded top_center and bottom_center
            top_center = top_center + new_dir / 2;
            bottom_center = bottom_center + new_dir / 2;


            // Only the outline receives data.origin here; top_center and bottom_center are
            // returned without it.
            for(int i = 0; i < polyline.Vertices.Count; i++)
            {
                polyline.Vertices[i] += data.origin;
            }

            
            // The outline becomes a planar profile, then a mesh, and is extruded by new_dir. The
            // constructAsMesh flag decides whether the body is kept as a mesh or converted to a
            // solid.
            var poly = Geometer.ProfileEntity(polyline.DrawnPolyline, true);
            try
            {
                var body = Geometer.ConvertToMesh(poly);
                if(body != null)
                {
                    body.ExtrudePlanar(new_dir);

                    // note the difference between convert to mesh or solid
                    l.Add(constructAsMesh ? body : body.ConvertToSolid());
                }
                

                //now the stratified layers...
                data.material_planes.Sort(new SlopeWizard_MatPlaneComparator());

                // Sort reorders the caller's material_planes list in place. Each plane is a line
                // from x=0 at elevation_left to the slope width at elevation_right, rotated like
                // the outline.
                foreach (var d in data.material_planes)
                {
                    LinearPath tempPline = new LinearPath(2);
                    tempPline.Vertices[0] = new Point3D(0, d.elevation_left, 0);
                    tempPline.Vertices[1] = new Point3D(extrusionLength, d.elevation_right, 0);

                    tempPline.Vertices[0].TransformBy(rotMat);
                    tempPline.Vertices[1].TransformBy(rotMat);

                    Vector3D extr_vec = new_dir.Clone() as Vector3D;

                    // Each end of the line is pushed 1 unit outward along the line and 0.1 back
                    // against the unit extrusion direction. The extrusion then grows to 1.1 ×
                    // new_dir. With distance 10, the sheet spans from -0.1 to 10.9 along the
                    // direction, overhanging the body at both faces.
                    if (extend_planes)
                    {
                        extr_vec.Normalize();

                        // extend the line both ways (for cut to work)
                        Vector3D d0 = new Vector3D(tempPline.Vertices[1], tempPline.Vertices[0]);
                        Vector3D d1 = new Vector3D(tempPline.Vertices[0], tempPline.Vertices[1]);
                        d0.Normalize(); d1.Normalize();
                        tempPline.Vertices[0] = tempPline.Vertices[0] + d0;
                        tempPline.Vertices[1] = tempPline.Vertices[1] + d1;
                        tempPline.Vertices[0] = tempPline.Vertices[0] - extr_vec * 0.1;
                        tempPline.Vertices[1] = tempPline.Vertices[1] - extr_vec * 0.1;

                        // also extend the direction (for cut to work)
                        extr_vec = new_dir * 1.1;
                    }

                    tempPline.Vertices[0] = tempPline.Vertices[0] + data.origin;
                    tempPline.Vertices[1] = tempPline.Vertices[1] + data.origin;

                    // The tolerance is derived from the path itself and used as the mesh extrusion
                    // tolerance.
                    double tolerance = Geometer.getTolerance(tempPline);
                    var mesh = tempPline.GetNurbsForm().ExtrudeAsMesh(extr_vec, tolerance, Mesh.natureType.Smooth);

                    l.Add(constructAsMesh ? mesh : mesh.ConvertToSolid());
                }
            }
            catch (Exception)
            {

            }

            // If an exception occurs, the list holds only the entities added before it.
            return l;
        }
    }
}
