/*
 * Turns the blank shape from the wizard parameters into an auxiliary mesh and wraps it in a new
 * primitive node. In the two plane modes the flat region is meshed as it is. In other modes it is
 * extruded along the chosen view direction far enough to pass through the bounding box of the
 * project's external shell. The result is moved by the graph's global offset and, when requested,
 * added hidden to the scene through addSurfaceImprintWritable. is_on_side is a separate helper
 * that tests whether a point lies near any of a list of contours.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Media3D;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Point3D = devDept.Geometry.Point3D;
using Vector3D = devDept.Geometry.Vector3D;
using Size3D = devDept.Geometry.Size3D;

namespace LORRAVIA
{
    public class BCApplicationWizard
    {

        /// <summary>
        /// Returns null when the shape is invalid or when any step throws, so callers must check
        /// for null before using the node.
        /// </summary>
        public static GeometryNode CreatePrimitiveForWizard(ICAD3DProject proj,
            BCApplicationWizardParameters params_,
            bool addToGraph = true)
        {
            CAD3DGraph scene = proj.GeomGraph;

            BCGeometryApplicationDirection view = params_.view;
            GeometryNode recent_produt = null;

            if (!params_.isValidShape())
            {
                return null;
            }
            //! I'm aware that lot of if statements are expensive but it is much more readable than a ternary operator spree
            try
            {
                Entity raw_entity = params_.getBlankEntity();
                raw_entity.Regen(0);
                
                Entity new_ent = raw_entity;
                
                // Both plane modes only mesh the flat region. The `as Region` casts here and below
                // give null for any other entity type, and the call that follows then throws and
                // ends in the catch.
                if (params_.bc_application_mode == BCGeometryProjectionMode.ArbitraryPlane ||
                    params_.bc_application_mode == BCGeometryProjectionMode.HorizontalPlaneElevation)
                {
                    new_ent = (raw_entity as Region).ConvertToMesh(0, Mesh.natureType.Smooth);
                }
                else
                {
                    Point3D min;
                    Point3D max;
                    // If no bounding box is found, or the view matches none of the branches,
                    // new_ent stays the unmeshed raw entity and is still translated and wrapped
                    // below.
                    if (proj.GeomGraph.BoundingBoxOfExternalShell(out min, out max))
                    {
                        Size3D bb = new Size3D(min, max);

                        // Each axis branch extrudes 1.2 times the box size on that axis and then
                        // shifts the result back against the extrusion by 0.1 of that size. For
                        // example, with bb.Z = 50 a Top region at height z0 is extruded 60 down to
                        // z0−60, then lifted by 5, so it spans z0+5 to z0−55 and starts just
                        // outside the region's plane.
                        const double disp = 0.1;
                        if (view == BCGeometryApplicationDirection.Top)
                        {
                            double height = bb.Z * 1.2;
                            
                            new_ent = (raw_entity as Region).ExtrudeAsMesh(
                                new Vector3D(0, 0, -height), 0, Mesh.natureType.MulticolorSmooth);
                            new_ent.Translate(0, 0, bb.Z * disp);
                        }
                        else if (view == BCGeometryApplicationDirection.Bottom)
                        {
                            double height = bb.Z * 1.2;
                            
                            new_ent = (raw_entity as Region).ExtrudeAsMesh(
                                new Vector3D(0, 0, height), 0,
                                Mesh.natureType.MulticolorSmooth);
                            new_ent.Translate(0, 0, -bb.Z * disp);
                        }
                        else if (view == BCGeometryApplicationDirection.Front)
                        {
                            // Front and Back, and Left and Right, mirror each other: the extrusion
                            // vector and the back-shift swap signs.
                            double distance = bb.Y * 1.2;
                            
                            new_ent = (raw_entity as Region).ExtrudeAsMesh(
                                new Vector3D(0, distance, 0), 0,
                                Mesh.natureType.MulticolorSmooth);
                            new_ent.Translate(0, -bb.Y * disp, 0);
                        }
                        else if (view == BCGeometryApplicationDirection.Back)
                        {
                            double distance = bb.Y * 1.2;
                            
                            new_ent = (raw_entity as Region).ExtrudeAsMesh(
                                new Vector3D(0, -distance, 0), 0,
                                Mesh.natureType.MulticolorSmooth);
                            new_ent.Translate(0, bb.Y * disp, 0);
                        }
                        else if (view == BCGeometryApplicationDirection.Left)
                        {
                            double distance = bb.X * 1.2;
                            
                            new_ent = (raw_entity as Region).ExtrudeAsMesh(
                                new Vector3D(distance, 0, 0), 0,
                                Mesh.natureType.MulticolorSmooth);
                            new_ent.Translate(-bb.X * disp, 0, 0);
                        }
                        else if (view == BCGeometryApplicationDirection.Right)
                        {
                            double distance = bb.X * 1.2;
                            
                            new_ent = (raw_entity as Region).ExtrudeAsMesh(
                                new Vector3D(-distance, 0, 0), 0,
                                Mesh.natureType.MulticolorSmooth);
                            new_ent.Translate(bb.X * disp, 0, 0);
                        }
                        else if (view == BCGeometryApplicationDirection.Custom)
                        {
                            // Custom has no back-shift. The extrusion length is twice the box
                            // diagonal times the direction components, so a direction that is not
                            // unit length scales the length.
                            new_ent = (raw_entity as Region).ExtrudeAsMesh(
                                new Vector3D(bb.Diagonal*2.0 * params_.conter_serach_direction.X,
                                    bb.Diagonal*2.0 * params_.conter_serach_direction.Y,
                                    bb.Diagonal*2.0 * params_.conter_serach_direction.Z),
                                0,
                                Mesh.natureType.MulticolorSmooth);
                        }
                    }
                }

                // Every path applies the global offset, including the unmeshed fallback.
                new_ent.Translate(proj.GeomGraph.GlobalOffset);

                new_ent.Regen(0);
                recent_produt =
                    new PrimitiveGeomNode(Guid.NewGuid().ToString(), "Auxiliary Geometry", new_ent, null, scene, true, false);

                // The hidden flags are set only when the node is added. A node returned with
                // addToGraph false keeps the constructor's settings.
                if (addToGraph)
                {
                    recent_produt.hide_from_visibility_tree = true;

                    recent_produt.IsVisibleOverride = false;

                    scene.addSurfaceImprintWritable(recent_produt);
                }
            }
            catch
            {
                return null; // Assume error is user input
            }

            return recent_produt;
        }

        /// <summary>
        /// Returns true at the first contour whose nearest point is within tol of p. An empty list
        /// gives false.
        /// </summary>
        public static bool is_on_side(List<ICurve> faceContours, Point3D p, double tol = 0.01)
        {
            foreach (var c in faceContours)
            {
                if (c.NearestPointTo(p).AreTheSame(p, tol))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
