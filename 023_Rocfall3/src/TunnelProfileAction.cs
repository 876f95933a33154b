using devDept.Eyeshot.Entities;
using devDept.Geometry;
using LORRAVIA;
using System;
using System.Collections.Generic;
using TunnelProfilerModel;

namespace Rocfall3
{
    /// <summary>
    /// Creates the tunnel model based off the profile model, inherits the undoable action
    /// </summary>
    public partial class TunnelProfileAction : UndoableAction
    {
        // Geometry graph where the profile will be added to
        private readonly CAD3DGraph _graph;

        // Property data that is to be applied to the rock fall objects
        private readonly PropertyData _appliedProperty;

        // Direction along which the tunnel profile is oriented
        private readonly LinearDirection orientation_;

        // Point about which the profile is rotated
        private readonly Point3D start_point_;

        // Point to which the profile is moved
        private readonly Point3D translation_;

        // The tunnel profile model data, containing most of the profiles needed to make a tunnel
        private readonly TunnelProfileModel _profile;

        // A list of the primitive nodes that are to be added
        private IList<PrimitiveGeomNode> _newNodes;

        /// <summary>
        /// start_points is the pivot for rotation. translation is where that pivot ends up.
        /// </summary>
        public TunnelProfileAction(CAD3DGraph graph, PropertyData appliedProperty, TunnelProfileModel profile, LinearDirection orientation, Point3D start_points, Point3D translation)
       : base("Add Tunnel Profile")
        {
            _graph = graph;
            _appliedProperty = appliedProperty;
            orientation_ = orientation;
            _profile = profile;
            _newNodes = null;
            start_point_ = start_points;
            translation_ = translation;

            Affects.Add("Mesh", true);
            Affects.Add("Results", true);
        }

        /// <summary>
        /// Converts non-linear curves to LinearPaths so that Rocfall can properly 
        /// and correctly use the entities
        /// Currently Rocfall will not create nodes for Curve or CompositeCurve
        /// </summary>
        /// <returns>
        /// Returns a tuple of LinearPaths.
        /// Item 1: Outer profile linear path
        /// Item 2: Top heading linear path
        /// </returns>
        public static Tuple<LinearPath, LinearPath> OrientProfileAsLinearPath(TunnelProfileModel _profile, LinearDirection orientation_, Point3D start_point, Point3D translation)
        {
            // Orients the Curve and CompositeCurve of the tunnel profiles
            Tuple<Curve, Curve> oriented_tuple = OrientProfileAsCurve(_profile, orientation_, start_point, translation);

            // Converts a curve or composite curve into a linear path
            // They share a common base class called curve so the casting is easier to manipulate
            LinearPath oriented_profile_outer_linear_path = null;

            // A null curve, whether missing or of an unexpected type, gives a null path.
            if (oriented_tuple.Item1 != null)
            {
                // Only the control points are kept, so curved segments are reduced to straight
                // lines between those points.
                Point3D[] tunnel_control_points = oriented_tuple.Item1.ControlPoints;

                // Strips the properties of the linear path leaving us with points that we can use
                // to create and draw linear path correctly
                // https://wiki.eyeshot.com/index.php/CompositeCurve_class_to_PolyLine
                oriented_profile_outer_linear_path = new LinearPath(tunnel_control_points);
            }

            LinearPath oriented_profile_top_linear_path = null;

            if (oriented_tuple.Item2 != null)
            {
                Point3D[] tunnel_control_points = oriented_tuple.Item2.ControlPoints;

                oriented_profile_top_linear_path = new LinearPath(tunnel_control_points);
            }

            // Create the new tuple with list of converted nodes
            return new System.Tuple<LinearPath, LinearPath>(
                oriented_profile_outer_linear_path,
                oriented_profile_top_linear_path
                );
        }

        /// <summary>
        /// Orients the Curve and CompositeCurve of the tunnel profiles
        /// </summary>
        /// <returns>
        /// Returns a tuple of Curves.
        /// Item 1: Outer profile curve
        /// Item 2: Top heading curve
        /// </returns>
        public static Tuple<Curve, Curve> OrientProfileAsCurve(TunnelProfileModel _profile, LinearDirection orientation_, Point3D start_point, Point3D translation)
        {
            // Orient the tunnel profile outer curve
            Entity oriented_profile_outer_curve = null;

            if (_profile.OuterCurve != null)
            {
                // The "as Curve" yields null when the converted entity is not a Curve.
                oriented_profile_outer_curve = OrientEntity(ConvertCurveEntity(_profile.OuterCurve), orientation_, start_point, translation) as Curve;
            }

            // Orient the tunnel profile top heading curve
            Entity oriented_profile_top_heading_curve = null;

            if (_profile.TopHeadingCurve != null)
            {
                oriented_profile_top_heading_curve = OrientEntity(ConvertCurveEntity(_profile.TopHeadingCurve), orientation_, start_point, translation) as Curve;
            }

            // Either item may be null.
            return new Tuple<Curve, Curve>((Curve)oriented_profile_outer_curve, (Curve)oriented_profile_top_heading_curve);
        }

        /// <summary>
        /// Orients the CompositeCurves of the tunnel profiles
        /// </summary>
        /// <returns>
        /// Returns a tuple of CompositeCurves.
        /// Item 1: Outer profile composite curve
        /// Item 2: Top heading composite curve
        /// </returns>
        public static Tuple<CompositeCurve, CompositeCurve> OrientProfileAsCompositeCurve(TunnelProfileModel _profile, LinearDirection orientation_, Point3D start_point, Point3D translation)
        {
            // Orient the tunnel profile outer curve
            Entity oriented_profile_outer_curve = null;

            if (_profile.OuterCompositeCurve != null)
            {
                oriented_profile_outer_curve = OrientEntity(ConvertCurveEntity(_profile.OuterCompositeCurve), orientation_, start_point, translation) as CompositeCurve;
            }

            // Orient the tunnel profile top heading curve
            Entity oriented_profile_top_heading_curve = null;

            if (_profile.TopHeadingCompositeCurve != null)
            {
                oriented_profile_top_heading_curve = OrientEntity(ConvertCurveEntity(_profile.TopHeadingCompositeCurve), orientation_, start_point, translation) as CompositeCurve;
            }

            return new Tuple<CompositeCurve, CompositeCurve>((CompositeCurve)oriented_profile_outer_curve, (CompositeCurve)oriented_profile_top_heading_curve);
        }

        /// <summary>
        /// The profile is drawn in the XY plane with Y up. This returns a copy turned a quarter turn
        /// about the X axis, so the profile stands in the XZ plane facing +Y, as OrientEntity
        /// expects; the profile's own curve is not changed.
        /// </summary>
        public static Entity ConvertCurveEntity(Entity e)
        {
            Entity re_val = (e.Clone() as Entity);
            re_val.Rotate(Math.PI / 2, Vector3D.AxisX, Point3D.Origin);
            return re_val;
        }

        /// <summary>
        /// Orients an entity and converts it from y_up to z_up
        /// https://help.eyeshot.com/flow-entity-rotations
        /// https://wiki.eyeshot.com/index.php/Rotation_and_Translation
        /// </summary>
        /// <param name="e">Entity to orient, left unchanged</param>
        /// <param name="orientation_">Direction the entity is rotated towards</param>
        /// <param name="start_point">Point the rotation is made about</param>
        /// <param name="translation">Point the entity is moved to</param>
        /// <returns>The oriented copy of the entity</returns>
        public static Entity OrientEntity(Entity e, LinearDirection orientation_, Point3D start_point, Point3D translation)
        {
            // Creates a copy of the entity as we do not want
            // to change the original one
            Entity e_temp = e.Clone() as Entity;

            // Example: an orientation of (1,0,0) is 90 degrees from +Y, and the rotation axis is Y
            // cross X, which is (0,0,-1). This turns the profile's +Y axis onto the orientation.
            double angle = 0;

            // Normalize is how you normalize a vector
            // Normalize makes the vector exactly 1.0
            // http://wiki.eyeshot.com/index.php/Vector3D_class#Normalize
            orientation_.Vector.Normalize();

            // Creates an intermediate vector 3d that we use to modify the trajectory
            Vector3D temp_orientation_ = new Vector3D(orientation_.Vector.X, orientation_.Vector.Y, orientation_.Vector.Z);

            // Get the angle between the original profile and the rotated version
            // http://wiki.eyeshot.com/index.php/Vector3D_class#AngleBetween
            angle = Vector3D.AngleBetween(temp_orientation_, new Vector3D(0, 1.0, 0));

            // Rotation axis perpendicular to the Y axis and the trajectory
            temp_orientation_ = Vector3D.Cross(new Vector3D(0.0, 1.0, 0.0), temp_orientation_);

            // Parallel to the Y axis gives no cross product, so rotate about the Z axis instead
            if (temp_orientation_.Length == 0)
            {
                temp_orientation_ = new Vector3D(0.0, 0.0, 1.0);
            }

            // https://help.eyeshot.com/flow-entity-rotations
            // https://wiki.eyeshot.com/index.php/Rotation_and_Translation
            e_temp.Rotate(angle, temp_orientation_, start_point);

            // https://help.eyeshot.com/translating-entities
            e_temp.Translate(translation.X - start_point.X, translation.Y - start_point.Y, translation.Z - start_point.Z);

            //https://help.eyeshot.com/regenerating-entities
            e_temp.RegenNoChanges(0.01);

            return e_temp;
        }

        public override bool Do()
        {
            Log = "";
            bool success;

            if (_newNodes == null)
            {
                success = true;
                _newNodes = new List<PrimitiveGeomNode>();

                System.Tuple<LinearPath, LinearPath> oriented_tunnel_tuple = OrientProfileAsLinearPath(_profile, orientation_, start_point_, translation_);

                // Handle the outer curve node
                LinearPath oriented_profile_outer_curve = oriented_tunnel_tuple.Item1;

                // The outer path is passed even when it is null. A null result from addPrimitive
                // fails the action.
                PrimitiveGeomNode tunnelProfile = _graph.addPrimitive(oriented_profile_outer_curve, null, _profile.Parameters.Name + " Tunnel Profile", CAD3DGraph.EXCAVATION_ROLE, _appliedProperty, requiresSubEntities: true, initializeLater: false);


                if (tunnelProfile == null)
                {
                    success = false;
                    Log = ("Failed to add outer curve");
                }
                else
                {
                    _newNodes.Add(tunnelProfile);
                }

                // Handle the top heading node
                Entity oriented_profile_top_heading = (Entity)oriented_tunnel_tuple.Item2;

                // If the heading is null then it is okay
                if (oriented_profile_top_heading != null && success)
                {
                    tunnelProfile = _graph.addPrimitive(oriented_profile_top_heading, null, _profile.Parameters.Name + " Tunnel Top Heading", CAD3DGraph.EXCAVATION_ROLE, _appliedProperty, requiresSubEntities: true, initializeLater: false);

                    if (tunnelProfile == null)
                    {
                        success = false;
                        Log = "Failed to add tunnel top heading";
                    }
                    else
                    {
                        _newNodes.Add(tunnelProfile);
                    }
                }
            }
            else // Otherwise, these objects already exists
            {
                success = true;
                Log = "";

                // Redo re-adds the nodes created by the first Do. A failure stops the loop and
                // leaves the earlier nodes added.
                foreach (var node in _newNodes)
                {
                    success &= _graph.addExistingNode(node);

                    // If something goes wrong, log it and break from the loop
                    if (!success)
                    {
                        Log = "Failed to add " + node.Name;
                        break;
                    }
                }
            }

            return success;
        }

        public override bool Undo()
        {
            bool success = true;
            Log = "";

            // Nodes are removed in creation order. A failure stops the loop and leaves the rest in
            // the graph. Throws if Do never ran.
            foreach (var node in _newNodes)
            {
                // If any of the nodes fails to remove, flag and break
                // from the loop
                success &= _graph.removeSubTreeFromGraph(node);

                if (!success)
                {
                    Log = "Failed to remove " + node.Name;
                    break;
                }
            }
            return success;
        }
    }
}
